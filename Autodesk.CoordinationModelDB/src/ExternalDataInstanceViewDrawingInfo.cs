using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.CoordinationModelDB
{
    /// <summary>
    /// This class encapsulates temporary colors information the client gets from the back end service.
    /// This information is stored in the per ExternalDataInstance scope
    /// Different instances of the same External data type can have different color maps for the same elements (Ids)
    /// </summary>
    class ExternalDataInstanceViewDrawingInfo
    {
        /// <summary>
        /// The instance id is stored here but not read anywhere in this class.
        /// </summary>
        private ElementId _rvtInstanceId;
        // Revit Color that is used during creation of color map in the implementation of ExternalDataDrawer
        public Color DefaultTemporaryColor { get; set; }

        // color map per view (per client), to save the request server time and cash usage, not server
        private Dictionary<ElementId, Dictionary<ulong, Color>> _viewsObjectColors = new Dictionary<ElementId, Dictionary<ulong, Color>>();

        // preselected element (element that is highlighted when a mouse is over the element)
        private Dictionary<ElementId, ulong> _viewPreselectedObjects = new Dictionary<ElementId, ulong>();

        // selected object(s)
        private HashSet<ulong> _selectedObjects = new HashSet<ulong>();

        // color map per server side version of the model
        private Dictionary<ElementId, Dictionary<string, Dictionary<ulong, Color>>> _modelVersion2ColoredObjects = new Dictionary<ElementId, Dictionary<string, Dictionary<ulong, Color>>>();

        // server side view's render informations (transparency, overdraw etc.) 
        private Dictionary<ElementId, DrawInfo> ViewsDrawInfo = new Dictionary<ElementId, DrawInfo>();
        // default temporary transparency for this instance
        public double DefaultTemporaryTransparency { get; set; } = -1.0;

        // temporary transparency for this instance
        public double TemporaryTransparency { get; set; } = -1.0;

        /// <summary>
        /// A new instance starts empty: no colours, no selection, no preselection, and both
        /// transparencies at -1.0.
        /// </summary>
        public ExternalDataInstanceViewDrawingInfo(ElementId instanceId)
        {
            _rvtInstanceId = instanceId;
        }

        /// <summary>
        /// It removes color map for provided objects in a view or all objects colormap in a view
        /// </summary>
        /// <param name="viewId"></param>
        /// <param name="objectIds"></param>
        /// <returns></returns>
        public bool RemoveObjectColors(ElementId viewId = null, List<ulong> objectIds = null)
        {
            // isChanged is always true, so every "retVal |= isChanged" sets retVal to true.
            bool isChanged = true;
            bool retVal = false;

            // With no per-view colours stored there is nothing to remove, so false comes back even
            // when a clear was asked for.
            if (_viewsObjectColors == null || _viewsObjectColors.Count < 1)
                return retVal;

            // remove all object Ids coloring information from all views
            if (viewId == null && objectIds == null)
            {
                // Clearing everything reports a change, because the guard above has already shown
                // at least one view entry exists.
                retVal |= isChanged;
                _viewsObjectColors.Clear();
                return retVal;
            }
            if (viewId == null)
            {
                // With no view given, each listed id is removed from every view, including the
                // InvalidElementId entry that holds colours for all views.
                foreach (var viewval in _viewsObjectColors)
                {
                    foreach (var id in objectIds)
                    {
                        retVal |= viewval.Value.Remove(id);
                    }
                }
            }
            else if (objectIds != null)
            {
                Dictionary<ulong, Color> colors = null;
                if (_viewsObjectColors.TryGetValue(viewId, out colors))
                {
                    foreach (var id in objectIds)
                    {
                        retVal |= colors.Remove(id);
                    }
                }
            }
            else
            {
                // A view given with no object ids empties that view's map but keeps its key, and
                // it reports a change only if the map had entries.
                Dictionary<ulong, Color> colors = null;
                if (_viewsObjectColors.TryGetValue(viewId, out colors))
                {
                    retVal |= colors.Count > 0;
                    _viewsObjectColors[viewId].Clear();
                }
            }
            return retVal;

        }
        /// <summary>
        /// Saves/Adds object color associated with The view
        /// </summary>
        /// <param name="viewId"></param>
        /// <returns></returns>
        public bool AddObjectColors(ElementId viewId, Dictionary<ulong, Color> objectColors)
        {
            bool isChanged = true;
            bool retVal = false;
            if (objectColors == null || objectColors.Count < 1)
                return retVal;
            // for save purposes
            if (_viewsObjectColors == null)
            {
                _viewsObjectColors = new Dictionary<ElementId, Dictionary<ulong, Color>>();
            }
            if (null != viewId)
            {
                Dictionary<ulong, Color> objectColorsPerView = null;
                if (!_viewsObjectColors.TryGetValue(viewId, out objectColorsPerView))
                {
                    // The first colours for a view are copied into a new dictionary, so later
                    // changes to the caller's map do not reach this one.
                    _viewsObjectColors[viewId] = new Dictionary<ulong, Color>(objectColors);
                    retVal |= isChanged;
                }
                else
                {
                    foreach (var objCol in objectColors)
                    {
                        Color test = null;
                        objectColorsPerView.TryGetValue(objCol.Key, out test);
                        // Only new ids or ids with a different colour count as a change, so
                        // sending the same map twice returns false the second time.
                        if ((test == null) || (test != objCol.Value))
                        {
                            objectColorsPerView[objCol.Key] = objCol.Value;
                            retVal = true;
                        }
                    }
                }
            }
            // this is for test purposes
            else
            {
                // With no view given, colours go under InvalidElementId when nothing is stored
                // yet; otherwise they are merged into every view already present.
                ElementId viewIdTest = ElementId.InvalidElementId;
                if (_viewsObjectColors.Count == 0)
                {
                    _viewsObjectColors[viewIdTest] = new Dictionary<ulong, Color>(objectColors);
                    retVal |= isChanged;
                }
                else
                {
                    foreach (var viewval in _viewsObjectColors)
                    {
                        Dictionary<ulong, Color> objs = viewval.Value;
                        if (objs == null || objs.Count < 1)
                        {
                            // A key's value is replaced while the dictionary is being enumerated,
                            // even though the key set itself stays the same.
                            _viewsObjectColors[viewval.Key] = new Dictionary<ulong, Color>(objectColors);
                            retVal |= isChanged;
                        }
                        else
                        {
                            foreach (var objCol in objectColors)
                            {
                                Color test = null;
                                objs.TryGetValue(objCol.Key, out test);
                                if (test == null || test != objCol.Value)
                                {
                                    objs[objCol.Key] = objCol.Value;
                                    retVal |= isChanged;
                                }
                            }
                        }
                    }
                }
            }
            return retVal;

        }
        /// <summary>
        /// Saves/Adds object color associated with the server side version
        /// </summary>
        /// <param name="objectColors"></param>
        /// <param name="prevVersionLabel"></param>
        /// <returns></returns>
        public bool AddObjectColorsForVersion(Dictionary<ulong, Color> objectColors, string prevVersionLabel)
        {
            bool retVal = false;
            if (objectColors == null || objectColors.Count < 1)
                return retVal;
            // A colour map without a version label is ignored, because the label is the key it
            // would be stored under.
            if (string.IsNullOrEmpty(prevVersionLabel))
                return retVal;

            // for save purposes
            if (_modelVersion2ColoredObjects == null)
            {
                _modelVersion2ColoredObjects = new Dictionary<ElementId, Dictionary<string, Dictionary<ulong, Color>>>();
            }
            // Version colour maps are always kept under InvalidElementId, so they apply to all
            // views rather than to one.
            ElementId viewIdTest = ElementId.InvalidElementId;
            Dictionary<string, Dictionary<ulong, Color>> objectsVersion = null;
            if (!_modelVersion2ColoredObjects.TryGetValue(viewIdTest, out objectsVersion))
            {
                _modelVersion2ColoredObjects[viewIdTest] = new Dictionary<string, Dictionary<ulong, Color>>();
                _modelVersion2ColoredObjects[viewIdTest][prevVersionLabel] = new Dictionary<ulong, Color>(objectColors);
                retVal = true;
            }
            else
            {
                Dictionary<ulong, Color> objColorsPerVersion = null;
                if (!objectsVersion.TryGetValue(prevVersionLabel, out objColorsPerVersion))
                {
                    _modelVersion2ColoredObjects[viewIdTest][prevVersionLabel] = new Dictionary<ulong, Color>(objectColors);
                    retVal = true;
                }
                else
                {
                    foreach (var objCol in objectColors)
                    {
                        Color test = null;
                        objColorsPerVersion.TryGetValue(objCol.Key, out test);
                        if ((test == null) || (test != objCol.Value))
                        {
                            objColorsPerVersion[objCol.Key] = objCol.Value;
                            retVal = true;
                        }
                    }
                }
            }
            return retVal;

        }
        /// <summary>
        /// It removes color map for objects associated with the server side version of models
        /// </summary>
        /// <returns></returns>
        public bool RemoveAllObjectColorsForAllVersions()
        {
            bool retVal = false;

            if (_modelVersion2ColoredObjects == null || _modelVersion2ColoredObjects.Count == 0)
                return retVal;
            // This scan only decides the return value: true if any version held at least one
            // colour. The whole map is cleared either way.
            foreach (var dictForAllViews in _modelVersion2ColoredObjects)
            {
                // version2Objectscolors
                if (dictForAllViews.Value != null)
                {
                    foreach (var objVersion2colors in dictForAllViews.Value)
                    {
                        if (objVersion2colors.Value != null && objVersion2colors.Value.Count > 0)
                        {
                            retVal = true;
                            break;
                        }
                    }
                    if (retVal)
                        break;
                }
            }
            _modelVersion2ColoredObjects.Clear();
            return retVal;

        }

        /// <summary>
        /// It provides color map for object in all views
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, Dictionary<ulong, Color>> GetObjectsPerVersionColoredInAllViews()
        {
            Dictionary<string, Dictionary<ulong, Color>> objectsColorMap = null;
            // This returns the stored dictionary itself, or null when no version colours were ever
            // added.
            _modelVersion2ColoredObjects.TryGetValue(ElementId.InvalidElementId, out objectsColorMap);
            return objectsColorMap;
        }
        /// <summary>
        /// Saves given selection set
        /// </summary>
        /// <param name="objectIds"></param>
        /// <returns></returns>
        public bool AddSelectedObjects(HashSet<ulong> objectIds)
        {
            bool retVal = false;
            if (objectIds == null || objectIds.Count < 1)
                return retVal;
            if (_selectedObjects == null)
            {
                _selectedObjects = new HashSet<ulong>();
            }
            foreach (var id in objectIds)
            {
                bool itemset = _selectedObjects.Add(id);
                retVal |= itemset;
                if (itemset)
                {
                    // A newly selected id is dropped from hover in at most one view; the loop
                    // stops at the first view where it was removed. The keys are copied to an
                    // array because removal changes the dictionary.
                    foreach (var k in _viewPreselectedObjects.Keys.ToArray())
                    {
                        if (RemovePreselectedObject(k, id))
                            break;
                    }
                }
            }
            return retVal;
        }
        /// <summary>
        /// Removes given objects from the selection set, or the whole selection if none are given
        /// </summary>
        /// <param name="objectIds"></param>
        /// <returns></returns>
        public bool RemoveSelectedObjects(HashSet<ulong> objectIds)
        {
            bool retVal = false;
            if (objectIds == null || objectIds.Count < 1)
            {
                // An empty or null set clears the whole selection, and it reports a change only if
                // something was selected.
                retVal = _selectedObjects != null && _selectedObjects.Count > 0;
                if (retVal)
                    _selectedObjects.Clear();
            }
            else if (_selectedObjects != null && _selectedObjects.Count > 0)
            {
                foreach (var id in objectIds)
                {
                    retVal |= _selectedObjects.Remove(id);
                }
            }
            return retVal;
        }

        /// <summary>
        /// It returns selected objects for this server side instance
        /// </summary>
        /// <returns></returns>
        public HashSet<ulong> GetSelectedObjects()
        {
            // This returns the live set, so a caller that changes it changes the selection here
            // too.
            return _selectedObjects;
        }
        /// <summary>
        /// Save peselected view object
        /// </summary>
        /// <param name="viewId"></param>
        /// <param name="objectId"></param>
        /// <returns></returns>
        public bool AddPreselectedObject(ElementId viewId, ulong objectId)
        {
            if (null == viewId)
                return false;
            if (_viewPreselectedObjects == null)
                _viewPreselectedObjects = new Dictionary<ElementId, ulong>();
            // Each view holds at most one preselected object, and a new one replaces the old.
            _viewPreselectedObjects[viewId] = objectId;
            return true;
        }
        /// <summary>
        /// removes preselected object from the view 
        /// </summary>
        /// <param name="viewId"></param>
        /// <param name="objectId"></param>
        /// <returns></returns>
        public bool RemovePreselectedObject(ElementId viewId, ulong objectId)
        {
            bool retVal = false;
            if (null != viewId)
            {
                ulong objId = 0;
                if (_viewPreselectedObjects.TryGetValue(viewId, out objId))
                {
                    // The view's entry is removed only when the stored id matches, so clearing
                    // hover for some other object leaves the current hover in place.
                    if (objId == objectId)
                        retVal = _viewPreselectedObjects.Remove(viewId);
                }
            }
            return retVal;
        }
        /// <summary>
        /// It returns Id of preselected object (0 if nothing is preselected)
        /// </summary>
        /// <param name="viewId"></param>
        /// <returns></returns>
        public ulong GetPreselectedObject(ElementId viewId)
        {
            // A null viewId would make TryGetValue throw, unlike in the other methods, which check
            // for null first.
            if (_viewPreselectedObjects.TryGetValue(viewId, out var objId))
                return objId;
            return 0;
        }
        /// <summary>
        /// It computes and returns color map per given view from saved information
        /// The saved information consist of:
        ///  color map per view,
        ///  color map per objects in all views
        ///  view's preselected object
        ///  selected objects in all views
        /// </summary>
        /// <param name="viewId"></param>
        /// <returns></returns>
        public Dictionary<ulong, Color> GetObjectsColoringForDraw(ElementId viewId)
        {
            // Priority is: preselection, then selection, then this view's own colours, then the
            // colours for all views. An id gets the first colour it meets; for example, a hovered
            // id that is also selected is drawn in the preselection colour.
            Dictionary<ulong, Color> colors = new Dictionary<ulong, Color>();

            if (_viewPreselectedObjects != null && null != viewId)
            {
                ulong preselectedObject = 0;
                if (_viewPreselectedObjects.TryGetValue(viewId, out preselectedObject))
                {
                    Color color = ColorOptions.GetColorOptions().PreselectionColor;
                    colors.Add(preselectedObject, color);
                }
            }
            if (_selectedObjects != null && _selectedObjects.Count > 0)
            {
                Color color = ColorOptions.GetColorOptions().SelectionColor;
                foreach (var objId in _selectedObjects)
                {
                    if (!colors.ContainsKey(objId))
                        colors.Add(objId, color);
                }
            }
            if (_viewsObjectColors != null && _viewsObjectColors.Count > 0)
            {
                if (viewId != null && viewId != ElementId.InvalidElementId)
                {
                    Dictionary<ulong, Color> objColorsInview = null;
                    if (_viewsObjectColors.TryGetValue(viewId, out objColorsInview))
                    {
                        foreach (var objColor in objColorsInview)
                        {
                            if (!colors.ContainsKey(objColor.Key))
                                colors.Add(objColor.Key, objColor.Value);
                        }
                    }
                    Dictionary<ulong, Color> objColorsInAll = null;
                    if (_viewsObjectColors.TryGetValue(ElementId.InvalidElementId, out objColorsInAll))
                    {
                        foreach (var objColor in objColorsInAll)
                        {
                            if (!colors.ContainsKey(objColor.Key))
                            {
                                // This check repeats the ContainsKey test above, because every id
                                // of the view map was already added to colors.
                                if (objColorsInview == null || (objColorsInview != null && !objColorsInview.ContainsKey(objColor.Key)))
                                    colors.Add(objColor.Key, objColor.Value);
                            }
                        }
                    }
                }
                else
                {
                    Dictionary<ulong, Color> objColorsInAll = null;
                    if (_viewsObjectColors.TryGetValue(ElementId.InvalidElementId, out objColorsInAll))
                    {
                        foreach (var objColor in objColorsInAll)
                        {
                            if (!colors.ContainsKey(objColor.Key))
                                colors.Add(objColor.Key, objColor.Value);
                        }
                    }
                }
            }

            return colors;
        }
        /// <summary>
        /// updates server side view render informations
        /// </summary>
        /// <param name="viewId"></param>
        /// <param name="drawInfo"></param>
        public void AddDrawInfo(ElementId viewId, DrawInfo drawInfo)
        {
            if (ViewsDrawInfo == null)
                ViewsDrawInfo = new Dictionary<ElementId, DrawInfo>();
            // A null viewId passes this check, and the indexer would then throw.
            if (viewId != ElementId.InvalidElementId && drawInfo != null)
            {
                ViewsDrawInfo[viewId] = drawInfo;
            }
        }
        /// <summary>
        /// It returns server side view's render informations
        /// </summary>
        /// <param name="viewId"></param>
        /// <returns></returns>
        public DrawInfo GetDrawInfo(ElementId viewId)
        {
            DrawInfo info = null;
            if (viewId != ElementId.InvalidElementId && ViewsDrawInfo != null)
            {
                ViewsDrawInfo.TryGetValue(viewId, out info);
            }
            return info;
        }
    }
}
