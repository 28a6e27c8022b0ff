using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Diagnostics;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Analysis;
using Autodesk.Revit.DB.ExternalService;
using Autodesk.Revit.DB.DirectContext3D;
using System.Collections.Concurrent;
using static NavisworksDrawing.NavisworksDrawing;
using Autodesk.CoordinationModelDB.ForgeUtils;
using Autodesk.CoordinationModelDB.Analytics;


namespace Autodesk.CoordinationModelDB
{
    /// <summary>
    /// Static helpers reach the live instance through GetBIM360ExternalDataTypeServer, so they act
    /// on whichever server the ExternalDataTypeService holds under Id rather than on a particular
    /// object.
    /// </summary>
    public class BIM360ExternalDataTypeServer : IExternalDataTypeServer
    {
        /// <summary>
        /// Lower bound for the pick tolerance: Pick uses Math.Max(pickEps * 1e-4, DOUBLE_EPS), so
        /// PickBox, which passes 0, gets 1e-9, while PickPoint with pickEps 5 gets 5e-4.
        /// </summary>
        private const double DOUBLE_EPS = 1e-09;

        /// <summary>
        /// Result of trying to build a drawing for a data source. NotSet (-1) marks a CacheData
        /// whose creation has not been tried; GetOrSetupNWCDrawing tries only while the status is
        /// NotSet and no drawing exists, so NotFound or Error stay until the entry is removed or
        /// ForceReloadCloudLink runs. GetStatus reports NotFound as ExternalDataTypeStatus.NotFound
        /// and Error as InvalidData, and GetMissingCloudLinks lists cloud sources left in Error.
        /// </summary>
        public enum DrawingCreateStatus
        {
            NotSet = -1,
            Success,
            NotFound,
            Error,
        }

        /// <summary>
        /// Optional UI bridge; while it is null GetNewExternalDataType cannot obtain a type from
        /// the user and returns an empty ExternalDataType with Guid.Empty ids.
        /// </summary>
        public static IBIM360ModelBrowserUIProxy UIProxy { get; set; } = null;

        /// <summary>
        /// Server identity returned by GetServerId and used to find this server in the external
        /// service registry and this server's types and instances in a document.
        /// </summary>
        public static Guid Id { get { return _id; } }

        /// <summary>
        /// Hook used after a link moves to newer data: UpdateToLatestExternalData commits through
        /// it only when it is set, and ReloadLatestExternalDataAndCheckForChangesAsync posts a
        /// debug warning instead when it is null.
        /// </summary>
        public ILightboxProxy LightboxProxy { get; set; } = null;

        /// <summary>
        /// Member names, via ToString(), are the keys in each ExternalDataType property dictionary,
        /// so renaming a member changes the key that is written and looked up and stops existing
        /// properties from being found. CreateExternalDataInstanceFromDataSource and
        /// CheckVersionsForNewerData also use the literal strings "ProjectId", "ItemId" and
        /// "ViewName", which must keep matching these names.
        /// </summary>
        public enum LinkProperties 
        {
            ModelName,
            ViewName,
            Status,
            Path,
            PathType,
            Size,
            Count,

            Version,
            DisplayVersion,
            VersionUrn,
            ProjectId,
            ItemId,
            ModelViewUrl,
            ProjectRegion
        }

        /// <summary>
        /// Everything held for one data source, as an entry of _loadedDrawings: the drawing and its
        /// creation status, previous-version labels mapped to local svf paths, the labels whose
        /// colours Draw should render, the per-document drawing state, and the maps between integer
        /// object keys, lmv ids and external ids. Keys are handed out from 0 upward by
        /// getOrAddIdMapping and are only meaningful for this entry; removing the entry drops them.
        /// </summary>
        private class CacheData
        {
            // extDataType ID is unique per Revit Link Instance.
            // NWC drawing is unique per cloud model view/svf file.

            public Guid extDataTypeId;
            /// <summary>
            /// Null until GetOrSetupNWCDrawing or ForceReloadCloudLink creates it or takes it from
            /// _drawingsDataCache; a drawing taken from that cache is the same object stored there.
            /// </summary>
            public NavisworksDrawing.NavisworksDrawing drawing;
            public string DataSource { get; set; }
            /// <summary>
            /// Starts at NotSet; GetOrSetupNWCDrawing writes the result of its single creation
            /// attempt here, and a drawing reused from _drawingsDataCache leaves it at NotSet.
            /// </summary>
            public DrawingCreateStatus DrawingStatus { get; set; } = DrawingCreateStatus.NotSet;
            /// <summary>
            /// Previous-version label (the display version string given to
            /// AddLocalPathToModelViewVersionInCache) to local svf path; the path is also the key
            /// of that version's drawing in _drawingsDataCache. The writes and the lookup in
            /// GetLocalPathToModelViewVersionFromCache happen under _prevVersionLock.
            /// </summary>
            public Dictionary<string, string> previousVersionsDataSources = new Dictionary<string, string>();
            /// <summary>
            /// Labels that OverrideGraphicsColor has coloured; Draw renders a previous version only
            /// when its label is here, and ResetGraphicsColorOverride with a null view empties the
            /// set.
            /// </summary>
            public HashSet<string> previousModelVersionsToRender = new HashSet<string>();

            // Looks like this value is not per link/model but per document.
            public Dictionary<Document, Dictionary<ElementId, ExternalDataInstanceViewDrawingInfo>> EDIDocViewObjectColorInfo
            {
                // Outer key is the Document, inner key the link instance element id. Draw and the
                // colour, selection and preselection methods recreate the outer dictionary when it
                // is null, and they store the inner map and the instance info back after changing
                // them because a newly created one is not yet in the dictionary.
                get; set;
            } = new Dictionary<Document, Dictionary<ElementId, ExternalDataInstanceViewDrawingInfo>>();

            // object keeping methods
            private int nextObjectKey = -1;
            /// <summary>
            /// Object key to lmv id; getLmvId(int) reads it and returns 0 for a key it does not
            /// hold.
            /// </summary>
            private Dictionary<int, ulong> objKey2objlmvId = new Dictionary<int, ulong>();
            /// <summary>
            /// Reverse of objKey2objlmvId, used to give an lmv id the same key every time it is
            /// picked or mapped.
            /// </summary>
            private Dictionary<ulong, int> objLmvId2objKey = new Dictionary<ulong, int>();
            /// <summary>
            /// External id to object key; filled only by getOrAddIdMapping, so an external id has a
            /// key only after its object was picked or passed through UpdateExternalIdsMapping.
            /// </summary>
            private Dictionary<string, int> objExternalId2objKey = new Dictionary<string, int>();
            /// <summary>
            /// Current-version cache of external id to lmv id, filled by addExtId2LmvIdMapping
            /// without assigning keys; FindLmvIds reads it before asking the drawing.
            /// </summary>
            private Dictionary<string, ulong> objExternalId2LmvId = new Dictionary<string, ulong>();
            /// <summary>
            /// Same cache per previous-version label; the inner dictionary is created on the first
            /// write for a label.
            /// </summary>
            private Dictionary<string, Dictionary<string, ulong>> objPrevExternalId2LmvId = new Dictionary<string, Dictionary<string, ulong>>();

            /// <summary>
            /// Pre-increment makes the first key 0. Once the counter passes int.MaxValue in an
            /// unchecked context the result turns negative, which getOrAddIdMapping treats as no
            /// key left.
            /// </summary>
            public int getNextKey()
            {
                return ++nextObjectKey;
            }

            /// <summary>
            /// The external ids are copied before the maps are cleared so the caller still gets the
            /// ids that had keys. nextObjectKey is not reset, so keys issued afterwards continue
            /// from the old counter and do not reuse earlier values.
            /// </summary>
            public IList<string> clearMapping()
            {
                IList<string> extIdsList = objExternalId2objKey.Keys.AsEnumerable().ToList();
                
                objKey2objlmvId.Clear();
                objLmvId2objKey.Clear();
                objExternalId2objKey.Clear();
                objExternalId2LmvId.Clear();
                objPrevExternalId2LmvId.Clear();

                return extIdsList;
            }

            /// <summary>
            /// A key that was never issued yields 0; Selected, Preselected and
            /// ResetGraphicsColorOverride skip lmv id 0, and OverrideGraphicsColor drops it.
            /// </summary>
            public ulong getLmvId(int key)
            {
                ulong lmvId = 0;
                objKey2objlmvId.TryGetValue(key, out lmvId);
                return lmvId;
            }

            /// <summary>
            /// A null or empty label reads the current-version cache, any other label that
            /// version's cache. On a miss lmvId is left at 0 and false is returned, e.g. an unknown
            /// label "3" gives false even if the id is cached for the current version.
            /// </summary>
            public bool getLmvId(string externalId, out ulong lmvId, string prevVersionLabel = null)
            {
                lmvId = 0;

                if (string.IsNullOrEmpty(prevVersionLabel))
                {
                    if (objExternalId2LmvId.TryGetValue(externalId, out lmvId)) { return true; }
                }
                else
                {
                    Dictionary<string, ulong> lmvIds;
                    if (objPrevExternalId2LmvId.TryGetValue(prevVersionLabel, out lmvIds) &&
                        lmvIds.TryGetValue(externalId, out lmvId)) 
                    { 
                        return true; 
                    }
                }

                return false;
            }

            /// <summary>
            /// Later calls overwrite the lmv id stored for the same external id and label, so the
            /// latest mapping read from a drawing wins.
            /// </summary>
            public void addExtId2LmvIdMapping(string externalId, ulong lmvId, string prevVersionLabel = null)
            {
                if (string.IsNullOrEmpty(prevVersionLabel))
                {
                    objExternalId2LmvId[externalId] = lmvId;
                }
                else
                {
                    Dictionary<string, ulong> lmvIds;
                    if (!objPrevExternalId2LmvId.TryGetValue(prevVersionLabel, out lmvIds))
                    {
                        lmvIds = new Dictionary<string, ulong>();
                        objPrevExternalId2LmvId[prevVersionLabel] = lmvIds;
                    }
                    lmvIds[externalId] = lmvId;
                }
            }

            /// <summary>
            /// Returns -1 for an lmv id that has no key yet.
            /// </summary>
            public int getObjectKey(ulong lmvId)
            {
                int key = -1;
                if (!objLmvId2objKey.TryGetValue(lmvId, out key))
                {
                    key = -1;
                }
                return key;
            }

            /// <summary>
            /// An lmv id that already has a key keeps it, and the externalId argument is then
            /// ignored. Otherwise the next key is recorded in both directions and, when no external
            /// id is given, it is read from the drawing, so that branch needs drawing to be set.
            /// For example, picking lmv ids 42 and 7 in turn gives keys 0 and 1, and picking 42
            /// again returns 0.
            /// </summary>
            public int getOrAddIdMapping(ulong lmvId, string externalId = null)
            {
                int key = getObjectKey(lmvId);

                if (key < 0)
                {
                    key = getNextKey();
                    if(key >= 0) // valid next object key
                    {
                        if (!objLmvId2objKey.ContainsKey(lmvId)) { objLmvId2objKey.Add(lmvId, key); }
                        if (!objKey2objlmvId.ContainsKey(key)) { objKey2objlmvId.Add(key, lmvId); }

                        if (string.IsNullOrEmpty(externalId))
                        {
                            externalId = drawing.GetObjectExternalId(lmvId);
                        }

                        // When two lmv ids report the same external id, the first keeps the
                        // external id entry; the second still gets its own key, but
                        // getObjectKey(string) returns the first.
                        if (!string.IsNullOrEmpty(externalId) && !objExternalId2objKey.ContainsKey(externalId))
                        {
                            objExternalId2objKey.Add(externalId, key);
                        }
                    }
                    else
                    {
                        // No mapping is stored and the negative key is returned; Pick adds only
                        // keys of 0 or more.
                        string errMsg = "BIM360ExternalDataTypeServer: Maxium number of object keys was reached!";
                        Application.PostInHouseDbgWarn(errMsg, "Lee Harrow", "2021/07/22");
                    }
                }

                return key;
            }

            /// <summary>
            /// Returns -1 for an external id without a key, which GetObjectKey and FindObjectKeys
            /// use to trigger or report a mapping.
            /// </summary>
            public int getObjectKey(string externalId)
            {
                int key;
                if(!objExternalId2objKey.TryGetValue(externalId, out key))
                {
                    key = -1;
                }

                return key;
            }

            /// <summary>
            /// Returns the camera and clipping that Draw stored for this document, view and
            /// instance, or null before such a Draw, for a null doc or view, or for an invalid
            /// instance id. Pick, AddObjectSnaps and AdjustLocalPointForMirroring rely on it, so
            /// they do nothing until the instance has been drawn in that view.
            /// </summary>
            public DrawInfo GetDrawInfo(Document doc, View view, ElementId instanceId)
            {
                DrawInfo drawInf = null;

                if(doc == null || view == null || ElementId.InvalidElementId == instanceId)
                {
                    return drawInf;
                }

                if (EDIDocViewObjectColorInfo != null)
                {
                    Dictionary<ElementId, ExternalDataInstanceViewDrawingInfo> mapOfInfo = null;
                    if (EDIDocViewObjectColorInfo.TryGetValue(doc, out mapOfInfo))
                    {
                        ExternalDataInstanceViewDrawingInfo edi = null;
                        if (mapOfInfo.TryGetValue(instanceId, out edi))
                        {
                            drawInf = edi.GetDrawInfo(view.Id);
                        }
                    }
                }

                return drawInf;
            }

        }

        /// <summary>
        /// Returns null when the external data type service is not a MultiServerService or holds no
        /// server of this type under Id; callers that chain a member onto the result need the
        /// server to be registered.
        /// </summary>
        public static BIM360ExternalDataTypeServer GetBIM360ExternalDataTypeServer()
        {
            BIM360ExternalDataTypeServer bim360Server = null;

            MultiServerService serviceCenter = ExternalServiceRegistry.GetService(ExternalServices.BuiltInExternalServices.ExternalDataTypeService) as MultiServerService;
            if (serviceCenter != null)
            {
                bim360Server = serviceCenter.GetServer(Id) as BIM360ExternalDataTypeServer;
            }

            return bim360Server;
        }

        // server name with ID_COORDINATION_MODEL need to be localized
        private string _title = Properties.Resources.String_ExternalDataTypeServerName;
        /// <summary>
        /// Filled once by the constructor and returned as the same list by GetTypePropertiesNames.
        /// </summary>
        private IList<ExternalDataPropertyInfo> _propertiesInfo = new List<ExternalDataPropertyInfo>();
        /// <summary>
        /// Stored as ServerId on types made by CreateExternalDataTypeFromSourceId and used to find
        /// this server's types in documents, so it has to stay the same for links already saved.
        /// </summary>
        private static Guid _id = new Guid("4BA88162-E72E-4901-B446-1E25081AD74A");

        /// <summary>
        /// Both switches follow the same debug mode: DumpPerfInJournal adds timing journal comments
        /// in Draw and GetAllParameters, and DumpParamsInFile writes a model's parameter list to a
        /// file in GetAllParameters.
        /// </summary>
        private bool DumpPerfInJournal = Application.IsDebugModeSet( "Lightbox_InternalUtilities");
        private bool DumpParamsInFile = Application.IsDebugModeSet("Lightbox_InternalUtilities");

        /// <summary>
        /// Replaced as a whole by CacheSelectedRevitElementIds; Draw renders instances listed here
        /// without colour overrides so that colours do not cover the selection shown in the
        /// Lightbox inspector.
        /// </summary>
        private ISet<ElementId> _selectedElementIds = new HashSet<ElementId>();
        /// <summary>
        /// Keyed by the exact DataSource string with the default case-sensitive comparer;
        /// ForceReloadCloudLink is the one place that matches a source ignoring case.
        /// </summary>
        private Dictionary<string, CacheData> _loadedDrawings = new Dictionary<string, CacheData>();
        /// <summary>
        /// Shared store of drawings keyed by data source or local svf path, plus a queue of svf
        /// paths waiting for a drawing. AddData, GetData, RemoveData and the queue methods take
        /// _dataLock, so AddLocalPathToModelViewVersionInCache can queue paths and
        /// CreateOrUpdateDrawingsForLocalSvfFiles drain them.
        /// </summary>
        class NWCDrawingsDataCache
        {
            private readonly object _dataLock = new object();
            private Dictionary<string, NavisworksDrawing.NavisworksDrawing> _mapDataSource2DwgData = new Dictionary<string, NavisworksDrawing.NavisworksDrawing>();
            private Queue<string> _queueNavisDwgsToCreate = new Queue<string>();

            /// <summary>
            /// The first drawing stored for a key stays; a later AddData for the same key is
            /// ignored, so a caller that built a second drawing keeps it outside the cache.
            /// </summary>
            public void AddData(string dataSrc, NavisworksDrawing.NavisworksDrawing dwgData)
            {
                lock (_dataLock)
                {
                    if (!_mapDataSource2DwgData.ContainsKey(dataSrc))
                    {
                        _mapDataSource2DwgData.Add(dataSrc, dwgData);
                    }
                }
            }

            /// <summary>
            /// Returns null for an unknown key.
            /// </summary>
            public NavisworksDrawing.NavisworksDrawing GetData(string dataSrc)
            {
                NavisworksDrawing.NavisworksDrawing dwgData = null;
                lock (_dataLock)
                {
                    _mapDataSource2DwgData.TryGetValue(dataSrc, out dwgData);
                }
                return dwgData;
            }

            public void RemoveData(string dataSrc)
            {
                lock (_dataLock)
                {
                    _mapDataSource2DwgData.Remove(dataSrc);
                }
            }

            public void RemoveAllData()
            {
                _mapDataSource2DwgData.Clear();
            }

            /// <summary>
            /// Duplicates are allowed; when a path is queued twice the drain finds the drawing made
            /// for the first entry in the cache and reuses it.
            /// </summary>
            public void EnqueNavisDwgToCreate(string svfLocalPath)
            {
                lock (_dataLock)
                {
                    _queueNavisDwgsToCreate.Enqueue(svfLocalPath);
                }
            }

            /// <summary>
            /// Returns false once the queue is empty, which ends the drain loop in
            /// CreateOrUpdateDrawingsForLocalSvfFiles.
            /// </summary>
            public bool DequeueNavisDwgToCreate(out string svfPath)
            {
                bool res = false;
                lock (_dataLock)
                {
                    res = _queueNavisDwgsToCreate.TryDequeue(out svfPath);
                }
                return res;
            }
        }
        /// <summary>
        /// Holds previous-version drawings and drawings built by
        /// ReloadLatestExternalDataAndCheckForChangesAsync; GetOrSetupNWCDrawing reuses an entry
        /// whose key equals the DataSource instead of building a new drawing.
        /// </summary>
        private NWCDrawingsDataCache _drawingsDataCache = new NWCDrawingsDataCache();

        /// <summary>
        /// Drawings closed by RemoveDataFromCache wait here until RemoveDataCache destroys them.
        /// </summary>
        private List<NavisworksDrawing.NavisworksDrawing> _drw2BeDestroyed = new List<NavisworksDrawing.NavisworksDrawing>();

        // Use the ModelViewObjects
        private ModelViewObjects _modelViewObjects = new ModelViewObjects();
        /// <summary>
        /// Category and object lookups for cloud model views, used for visibility overrides, object
        /// categories on new and updated types, and GetObjectCategory.
        /// </summary>
        public ModelViewObjects ModelViewObjects { get { return _modelViewObjects; } }

        /// <summary>
        /// Version lists of cloud items keyed by project id and item id; SetData replaces a list
        /// and GetData returns null for an item not cached. The lock guards the single-key methods.
        /// </summary>
        class CloudModelVersionsDataCache
        {
            private readonly object _dataLock = new object();
            private Dictionary<string, List<ForgeUtils.BIMVersion>> _mapModel2VersionsData = 
                new Dictionary<string, List<ForgeUtils.BIMVersion>>();

            private string GetInternalKey(string strProjectId, string strItemId)
            {
                // Example: project "p1" and item "i9" give the key "p1:i9".
                return string.Format("{0}:{1}", strProjectId, strItemId);
            }

            public void SetData(string strProjectId, string strItemId, List<ForgeUtils.BIMVersion> versions)
            {
                string key = GetInternalKey(strProjectId, strItemId);

                lock (_dataLock)
                {
                    _mapModel2VersionsData[key] = versions;
                }
            }

            public List<ForgeUtils.BIMVersion> GetData(string strProjectId, string strItemId)
            {
                List<ForgeUtils.BIMVersion> versions = null;
                string key = GetInternalKey(strProjectId, strItemId);
                lock (_dataLock)
                {
                    _mapModel2VersionsData.TryGetValue(key, out versions);
                }
                return versions;
            }

            public void RemoveData(string strProjectId, string strItemId)
            {
                string key = GetInternalKey(strProjectId, strItemId);
                lock (_dataLock)
                {
                    _mapModel2VersionsData.Remove(key);
                }
            }

            public void RemoveAllData()
            {
                _mapModel2VersionsData.Clear();
            }
        }
        /// <summary>
        /// Filled when CheckVersionsForNewerData finds a newer version and by
        /// GetAllVersionsForCloudCoordinationModel, and invalidated per item by
        /// GetNewExternalDataType for cloud links.
        /// </summary>
        private CloudModelVersionsDataCache _cloudModelVersionsDataCache = new CloudModelVersionsDataCache();

        /// <summary>
        /// Id mappings collected by CollectChangedObjectsIdsMapping and applied later by
        /// ProcessCollectedChangedObjectsIdsMapping.
        /// </summary>
        ChangedObjectsIdMappingQueue _changedObjectsIdMappingQueue = new ChangedObjectsIdMappingQueue();

        // Key = Navisworks resource root (without this part 'manifest/<version>/<filename>' !!!), Value = Region
        private Dictionary<string, string> _dataSourcesRegions = new Dictionary<string, string>();


        /// <summary>
        /// Serialises file copying and drawing creation in CreateNWCDrawingData.
        /// </summary>
        private readonly object _NWCDwgCreateLock = new object();
        /// <summary>
        /// Guards previousVersionsDataSources in GetLocalPathToModelViewVersionFromCache and
        /// AddLocalPathToModelViewVersionInCache.
        /// </summary>
        private object _prevVersionLock = new object();

        /// <summary>
        /// The seven entries are the properties listed for a type, in this order; ViewName,
        /// Version, VersionUrn, ProjectId, ItemId, ModelViewUrl and ProjectRegion are stored on
        /// types but not listed.
        /// </summary>
        public BIM360ExternalDataTypeServer()
        {
            _propertiesInfo.Add(new ExternalDataPropertyInfo() { KeyName = LinkProperties.ModelName.ToString(), DisplayName = Properties.Resources.String_ExternalDataModelNameColumnHeader });
            _propertiesInfo.Add(new ExternalDataPropertyInfo() { KeyName = LinkProperties.Status.ToString(), DisplayName = Properties.Resources.String_ExternalDataStatusColumnHeader });
            _propertiesInfo.Add(new ExternalDataPropertyInfo() { KeyName = LinkProperties.Path.ToString(), DisplayName = Properties.Resources.String_ExternalDataPathColumnHeader });
            _propertiesInfo.Add(new ExternalDataPropertyInfo() { KeyName = LinkProperties.PathType.ToString(), DisplayName = Properties.Resources.String_ExternalDataPathTypeColumnHeader });
            _propertiesInfo.Add(new ExternalDataPropertyInfo() { KeyName = LinkProperties.Size.ToString(), DisplayName = Properties.Resources.String_ExternalDataSizeColumnHeader });
            _propertiesInfo.Add(new ExternalDataPropertyInfo() { KeyName = LinkProperties.Count.ToString(), DisplayName = Properties.Resources.String_ExternalDataCountColumnHeader });
            _propertiesInfo.Add(new ExternalDataPropertyInfo() { KeyName = LinkProperties.DisplayVersion.ToString(), DisplayName = Properties.Resources.String_ExternalDataVersionColumnHeader });
        }

        /// <summary>
        /// Fixed strings that identify this server to the external service.
        /// </summary>
        public string GetTopicId()
        {
            return "ID_COORDINATION_MODEL";
        }

        public string GetVendorId()
        {
            return "Autodesk";
        }

        public string GetDescription()
        {
            return "Cloud models views links provider";
        }

        /// <summary>
        /// Asks UIProxy for the user's choice, then makes sure a CacheData exists for the chosen
        /// DataSource and gives the returned type the id stored there, so picking the same source
        /// again yields the same type id. Without a UIProxy or a choice an empty type is returned.
        /// </summary>
        public ExternalDataType GetNewExternalDataType(Document doc, bool isLocal, ExternalDataType curData)
        {
            ExternalDataType newType = null;

            if (UIProxy != null)
            {
                newType = UIProxy.GetNewExternalDataType(doc, Id, isLocal, curData);
                if (newType != null)
                {
                    CacheData cacheData = null;
                    _loadedDrawings.TryGetValue(newType.DataSource, out cacheData);
                    if (cacheData == null)
                    {
                        // Every time we pick a new external data source from Browser, the 
                        // id of it is stored in the cache data. This is to ensure that changes
                        // in selected external data source must be consistent.
                        // We still need to load all components from this source only once.
                        _loadedDrawings.Add(newType.DataSource, new CacheData() { extDataTypeId = newType.Id, drawing = null, DataSource = newType.DataSource });
                    }
                    else
                    {
                        // consistent id
                        newType.Id = cacheData.extDataTypeId;
                    }

                    if (isLocal == false)
                    {
                        // In case new Cloud model link type (or even existing model link type) has been created, 
                        // invalidate chached versions for that model : we need to pick the previous coordination model 
                        // version's view based on this datasource (that will be set later, in DataReloaded callback).
                        // What can happen before :
                        // - previous version was also not local; there was a link created to it but it was deleted
                        // - previous version was also not local; there was no link created to it and we don't have it in cache
                        // In both cases, the cached versions we have for this model (if any) might not contain any info about the version of that link.
                        string strProjectId = newType.GetProperty(LinkProperties.ProjectId.ToString());
                        // Both ids must be present; local links, whose ids are stored as empty
                        // strings, leave the versions cache untouched.
                        string strItemId = newType.GetProperty(LinkProperties.ItemId.ToString());

                        if (!string.IsNullOrEmpty(strProjectId) && !string.IsNullOrEmpty(strItemId))
                        {
                            _cloudModelVersionsDataCache.RemoveData(strProjectId, strItemId);
                        }
                    }
                }
            }

            // If newType is still null return an empty one...
            if (newType == null)
            {
                // Callers always get a non-null type; this one has Guid.Empty as id and server id
                // and no properties.
                newType = new ExternalDataType(Guid.Empty, Guid.Empty, new Dictionary<string, string>());
            }

            return newType;
        }

        // This method must be called only when we remove the Coordination Model Link for this instance,
        // not when use Conver to Local/Reload From/Unload/Reload functionalities.
        private void RemoveDataFromCache(Document doc, ExternalDataType data)
        {
            // A null type or DataSource leaves every cache as it is. Otherwise the main drawing
            // and each previous-version drawing found in _drawingsDataCache are closed and queued
            // for destruction, the CacheData entry and the matching _drawingsDataCache entries are
            // removed, and a rooted source's local copy is deleted.
            if (data != null && data.DataSource != null)
            {
                HashSet<string> dataSources = new HashSet<string>() { data.DataSource };

                CacheData cd = null;
                _loadedDrawings.TryGetValue(data.DataSource, out cd);
                if (cd != null)
                {
                    if (cd.drawing != null)
                    {
                        try
                        {
                            // Queued before Close so the drawing is still destroyed by
                            // RemoveDataCache when Close throws.
                            _drw2BeDestroyed.Add(cd.drawing);
                            cd.drawing.Close();
                        }
                        catch (Exception e)
                        {
                            Application.PostInHouseDbgWarn(e.Message, "Dana Whitfield", "15-Jun-2022");
                        }
                        // Cleared whether or not Close succeeded, so nothing draws with a closed
                        // drawing through this entry.
                        cd.drawing = null;
                    }

                    // Purge also all the previous model view versions Navis drawings.
                    if (cd.previousVersionsDataSources.Any())
                    {
                        // Labels whose path has no drawing in _drawingsDataCache are skipped and
                        // not added to dataSources.
                        foreach (var dataSrc in cd.previousVersionsDataSources)
                        {
                            NavisworksDrawing.NavisworksDrawing prevWerDwg = _drawingsDataCache.GetData(dataSrc.Value);
                            if (prevWerDwg != null)
                            {
                                dataSources.Add(dataSrc.Value);
                                try
                                {
                                    _drw2BeDestroyed.Add(prevWerDwg);
                                    prevWerDwg.Close();
                                }
                                catch (Exception e)
                                {
                                    Application.PostInHouseDbgWarn(e.Message, "Dana Whitfield", "15-Jun-2022");
                                }
                            }
                        }
                    }
                }

                // After removal the next setup call builds a fresh CacheData with status NotSet,
                // object keys starting again at 0 and no colour or selection state.
                _loadedDrawings.Remove(data.DataSource);

                // Removes the main source from _drawingsDataCache too, in case
                // ReloadLatestExternalDataAndCheckForChangesAsync stored it there.
                foreach (string dataSrc in dataSources)
                {
                    _drawingsDataCache.RemoveData(dataSrc);
                }

                // If external data source is a cached coordination model file local copy,
                // that local copy is no longer used by anything at this point and needs to 
                // be deleted.
                if (PathUtilities.IsPathRooted(data.DataSource))
                {
                    FileCache fc = CoordinationModelDBApplication.GetFileCache();
                    if (fc != null)
                    {
                        fc.DeleteCopy(data.DataSource);
                    }
                }
            }
        }

        /// <summary>
        /// Called when export is done on the ExternalDataType, after being deleted.
        /// In External Browser, removing a selected item should invalidate the cache.
        /// In dropdown list, loading and unloading should keep the cache.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="data"></param>
        public void DataRemoved(Document doc, ExternalDataType data)
        {
            RemoveDataFromCache(doc, data);
        }

        /// <summary>
        /// Call this when link type instance is created
        /// </summary>
        private DrawingCreateStatus CreateNWCDrawingData(string dataSource, string dataRegion, out NavisworksDrawing.NavisworksDrawing drawing)
        {
            // Builds a drawing for dataSource under _NWCDwgCreateLock and reports the outcome. A
            // ".svf" path is opened as it is; another rooted path is first replaced by a new copy
            // from the FileCache. The extension test is case-sensitive, so ".SVF" also takes the
            // copy branch. The status is Success when Create returns a drawing, Error when it
            // returns null or anything throws, and NotFound when no usable path remains; the out
            // parameter is set on every path.
            DrawingCreateStatus status = DrawingCreateStatus.Success;
            NavisworksDrawing.NavisworksDrawing newNWCDrawing = null;

            string localPath = dataSource;

            try
            {
                Stopwatch sw = Stopwatch.StartNew();

                lock (_NWCDwgCreateLock)
                {
                    bool isFileConversionNeeded = Path.GetExtension(localPath) != ".svf";
                    if (isFileConversionNeeded)
                    {
                        // If the path is an absolute one, that means we are dealing with a cached copy of
                        // the actual source (i.e. Cloud Coordination Model file).
                        // When this happens, the 'extracted' subfolder (if not already existing) must
                        // be created using a new directory that is not part of the project.
                        // This way, local copies are free to be deleted without side effects.
                        if (PathUtilities.IsPathRooted(localPath))
                        {
                            FileCache fc = CoordinationModelDBApplication.GetFileCache();
                            if(fc != null)
                            {
                                // Without a FileCache the original path is used.
                                localPath = fc.ProvideNewCopy(dataSource);
                            }
                        }
                    }

                    // NotFound arises only when dataSource is empty or whitespace or
                    // ProvideNewCopy returned such a value.
                    if (!string.IsNullOrWhiteSpace(localPath))
                    {
                        // Keep track of the region of the source and use it if we need to fetch metadata.
                        // This is useful only for cloud models.
                        if (!string.IsNullOrWhiteSpace(dataRegion))
                        {
                            // The region is keyed by the resource root of the original dataSource,
                            // not the copied path, so GetRegionOfDataSource can find it from the
                            // same source string. A source without "manifest" yields the root "",
                            // so all such sources share that entry.
                            string resourceRoot = GetResourceRootFromDataSource(dataSource);
                            _dataSourcesRegions[resourceRoot] = dataRegion;
                        }

                        newNWCDrawing = NavisworksDrawing.NavisworksDrawing.Create(localPath);
                        // Create returning null is recorded as Error rather than NotFound.
                        status = (newNWCDrawing != null) ? DrawingCreateStatus.Success : DrawingCreateStatus.Error;
                    }
                    else
                    {
                        status = DrawingCreateStatus.NotFound;
                    }
                }

                // The measured time includes waiting for _NWCDwgCreateLock.
                sw.Stop();

                // collect usage info
                Guid extDataTypeId = Guid.Empty;
                // Sources without a CacheData, such as previous-version svf paths, are reported
                // with Guid.Empty.
                CacheData cd;
                if(_loadedDrawings.TryGetValue(dataSource, out cd))
                {
                    extDataTypeId = cd.extDataTypeId;
                }
                InstrumentNWCDrawingCreation(extDataTypeId, dataSource, status, sw.ElapsedMilliseconds);

                // don't reset stopwatch for total time measurements.
                CoordinationModelDBApplication.WriteJournalComment(string.Format("BIM360ExternalDataTypeServer: Time to add {0} : {1} seconds.", dataSource, sw.ElapsedMilliseconds / 1000));
            }
            catch (Exception e)
            {
                // Any exception, including one from the usage reporting after creation, makes the
                // status Error.
                status = DrawingCreateStatus.Error;
                string errMsg = "Exception during svf access: \n" + e.Message;
                Application.PostInHouseDbgWarn(errMsg, "Lee Harrow", "2021/07/22");
            }

            drawing = newNWCDrawing;

            return status;
        }
        #region ADP
        /// <summary>
        /// The data source is sent only as a hash from ADPUtils.HashAttribute, and the time as
        /// whole seconds by integer division, e.g. 2500 ms is sent as "2 seconds.".
        /// </summary>
        internal void InstrumentNWCDrawingCreation(Guid edtId, string dataSource, DrawingCreateStatus dcs, long elapsedMilliseconds)
        {
            Dictionary<string, string> ADPData = new Dictionary<string, string>();
            ADPData[ADPUtils.GetCoordinationModalAttributeName("DataSource")] = ADPUtils.HashAttribute(dataSource);
            ADPData[ADPUtils.GetCoordinationModalAttributeName("Status")] = dcs.ToString();
            ADPData[ADPUtils.GetCoordinationModalAttributeName("Guid")] = edtId.ToString();
            ADPData[ADPUtils.GetCoordinationModalAttributeName("ElapsedTime_createNWCDrawing")] = string.Format("{0} seconds.", elapsedMilliseconds / 1000);

            CoordinationModelADPAnalytics.Instance.CollectADPData("CoordModelTypeDrawingCreated", ADPData, true);
        }

        /// <summary>
        /// Gets the value of ‘Source Application Name’ parameter associated with a given coordination model file.
        /// </summary>
        /// <param name="drawingData">Navis drawing associated with the coordination model file.</param>
        /// <param name="modelExtension"> The file extension of the coordination model.</param>
        /// <returns></returns>
        internal static string GetSourceApplicationAttributeValue(NavisworksDrawing.NavisworksDrawing drawingData, string modelExtension)
        {
            //'ifc' currently is the only file extension where 'Source Application Name' parameter is read in Revit
            if (modelExtension == "ifc")
            {
                // Only the exact value "ifc" is read; any other value, including "IFC" or ".ifc",
                // yields an empty string.
                IList<ExternalDataPropertyInfo> modelParams = new List<ExternalDataPropertyInfo>();
                drawingData.GetModelParametersInfo(Autodesk.CoordinationModelDB.Properties.Resources.String_NameCategoryTitle, ref modelParams);

                // The parameter is found by its exact display name; when the model has none the
                // method returns an empty string.
                ExternalDataPropertyInfo sourceAppNameParam = modelParams.FirstOrDefault(info => info.DisplayName == "IFC Application Name");
                if (sourceAppNameParam != null)
                {
                    // a Navis drawing must already be registered to read parameter value
                    return drawingData.GetModelParameterValue(sourceAppNameParam.CategoryName, sourceAppNameParam.KeyName);
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// Reports the model file extension and the value of the ‘Source Application Name’ parameter
        /// read from the Navis drawing of a coordination model.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="drawingData">Navis drawing associated with the coordination model file.</param>
        internal static void CollectSourceApplicationData(ExternalDataType data, NavisworksDrawing.NavisworksDrawing drawingData)
        {
            // Called after each first setup attempt; when creation failed the drawing is null and
            // nothing is sent.
            if (data == null || drawingData == null)
            {
                return;
            }

            Dictionary<string, string> ADPData = new Dictionary<string, string>();
            string modelExtension = ADPUtils.TryGetModelExtensionFromExternalDataTypeProps(data.GetPropertiesInformation());
            ADPData[ADPUtils.GetCoordinationModalAttributeName("ModelExtension")] = modelExtension;
            ADPData[ADPUtils.GetCoordinationModalAttributeName("SourceApplication")] = GetSourceApplicationAttributeValue(drawingData, modelExtension);

            CoordinationModelADPAnalytics.Instance.CollectADPData("CoordinationModelSourceApplication", ADPData);
        }

        #endregion
        /// <summary>
        /// Call this when drfawing action like draw or pick is needed.
        /// </summary>
        private CacheData GetOrSetupNWCDrawing(ExternalDataType data, bool bSetup = true)
        {
            // Finds the CacheData for data.DataSource; with bSetup false that is all it does and
            // it may return null. With bSetup true it creates a missing entry and, on the first
            // attempt only, fills drawing from _drawingsDataCache or by CreateNWCDrawingData. A
            // null DataSource makes the dictionary lookup throw ArgumentNullException.
            CacheData value = null;
            _loadedDrawings.TryGetValue(data.DataSource, out value);
            if (bSetup == true)
            {
                if (value == null)
                {
                    // Create a simple drawing data ready to be filled with resources. The resources will be added when
                    // the actual draw takes place.
                    value = new CacheData() { extDataTypeId = data.Id != Guid.Empty ? data.Id : Guid.NewGuid(), DataSource = data.DataSource };
                    _loadedDrawings.Add(data.DataSource, value);
                }

                // Runs once per entry: after a failed attempt the status is no longer NotSet, so
                // later draws do not try again.
                if(value.drawing == null && value.DrawingStatus == DrawingCreateStatus.NotSet)
                {
                    // Try looking for something already existing in the cache...
                    NavisworksDrawing.NavisworksDrawing nd = _drawingsDataCache.GetData(data.DataSource);
                    if (nd == null)
                    {
                        string dataRegion = data.GetProperty(LinkProperties.ProjectRegion.ToString());
                        value.DrawingStatus = CreateNWCDrawingData(data.DataSource, dataRegion, out value.drawing);
                    }
                    else
                    {
                        value.drawing = nd;
                    }

                    // Reports once per entry, on the first setup attempt, whether the drawing was
                    // reused or built.
                    CollectSourceApplicationData(data, value.drawing);
                }
            }

            return value;
        }

        /// <summary>
        /// Lookup only: isInCache tells whether an entry exists, and the result whether it also has
        /// a drawing.
        /// </summary>
        private bool isNWCDrawingLoaded(ExternalDataType data, out bool isInCache)
        {
            CacheData value = GetOrSetupNWCDrawing(data, false);
            isInCache = (value != null);

            return (isInCache && value.drawing != null);
        }

        /// <summary>
        /// Main Draw entry point : called whenever the CoordinationModel is rendered
        /// e.g. when view is changed; visibility settings for the selected view are changed
        /// or for each model updates for any reason.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="view"></param>
        /// <param name="displayStyle"></param>
        /// <param name="data"></param>
        /// <param name="instanceId"></param>
        public void Draw(Document doc, View view, DisplayStyle displayStyle, ExternalDataType data, ElementId instanceId)
        {
            // Renders one link instance. The drawing is created if needed; then, when the document
            // has state, is neither saving nor synchronising, and a view is given, the view's
            // instance and object overrides, stored colours, reveal-hidden mode and selection are
            // combined into hidden ids and material colours, and the current camera and clipping
            // are saved for later picks and snaps. The main model is rendered, followed by any
            // previous versions that have colours to show. Otherwise the scene renders with
            // nothing hidden and no colours.
            CacheData value = GetOrSetupNWCDrawing(data);
            if(value != null && value.drawing != null)
            {
                Dictionary<ulong, Color> materialColors = null;
                HashSet<ulong> hiddenObjects = new HashSet<ulong>();
                Dictionary<string, Dictionary<ulong, Color>> prevModelVersionsElemColors = null;
                Color defaultColor = null;

                bool bSelected = false;
                bool bPreselected = false;

                if (RvtDocumentState.GetState(doc) != null &&
                    false == RvtDocumentState.GetState(doc).DocSaving &&
                    false == RvtDocumentState.GetState(doc).DocSynchronizingWithCentral &&
                    view != null)
                {
                    bool bVisible = true;
                    Color instanceOverrideColor = null;

                    GetInstanceVisibilityGraphicsOverrides(doc, view, instanceId, out bVisible, out instanceOverrideColor);

                    // Applied on every draw, so the drawing's instance colour follows the current
                    // view settings, including a null when there is no override.
                    value.drawing.OverrideColor(instanceOverrideColor);


                    Dictionary<ulong, Color> objectColorsVGOverrides = null;

                    // Replaces hiddenObjects with the set computed from the view's per-object
                    // settings, already mapped to lmv ids.
                    GetObjectsVisibilityGraphicsOverrides(doc, view, data, instanceId, out hiddenObjects, out objectColorsVGOverrides);

                    // Color settings
                    if (value.EDIDocViewObjectColorInfo == null)
                    {
                        value.EDIDocViewObjectColorInfo = new Dictionary<Document, Dictionary<ElementId, ExternalDataInstanceViewDrawingInfo>>();
                    }

                    Dictionary<ElementId, ExternalDataInstanceViewDrawingInfo> mapOfViewColorInfo = null;
                    if (!value.EDIDocViewObjectColorInfo.TryGetValue(doc, out mapOfViewColorInfo))
                    {
                        mapOfViewColorInfo = new Dictionary<ElementId, ExternalDataInstanceViewDrawingInfo>();
                    }

                    ExternalDataInstanceViewDrawingInfo info = null;
                    if (!mapOfViewColorInfo.TryGetValue(instanceId, out info))
                    {
                        info = new ExternalDataInstanceViewDrawingInfo(instanceId);
                    }

                    if (info != null)
                    {
                        // The view's colour entry is reset before this draw's overrides are added.
                        info.RemoveObjectColors(view.Id);

                        // Don't discard previous values if new sets aren't provided.
                        if (info.DefaultTemporaryColor == null)
                        {
                            // Hidden objects lose their override colour, e.g. overrides {5: red,
                            // 9: blue} with 9 hidden leave {5: red}. While a default temporary
                            // colour is set, view overrides are not added at all.
                            objectColorsVGOverrides = RemoveColoredHiddenObjects(objectColorsVGOverrides, hiddenObjects);
                            if(objectColorsVGOverrides != null && objectColorsVGOverrides.Count > 0)
                            {
                                info.AddObjectColors(view.Id, objectColorsVGOverrides);
                                // Each distinct colour is registered as a material before
                                // rendering.
                                foreach (var c in objectColorsVGOverrides.Values.ToHashSet())
                                {
                                    value.drawing.RegisterMaterial(c);
                                }
                            }
                        }

                        // A copy, so the reveal-hidden colours and the selection-time Clear below
                        // do not change what info keeps.
                        materialColors = new Dictionary<ulong, Color>(info.GetObjectsColoringForDraw(view.Id));
                        // Colours for previous versions come from all views, since
                        // OverrideGraphicsColor stores them per version label rather than per
                        // view.
                        prevModelVersionsElemColors = info.GetObjectsPerVersionColoredInAllViews();

                        // Hidden elements handling : if the element is hidden and we enable temporary hide/isolate
                        // render the element with a different color as per user request.
                        if(hiddenObjects.Count > 0)
                        {
                            // When the view reveals hidden elements, hidden objects are drawn in
                            // the reveal colour instead of being hidden; TryAdd keeps a colour an
                            // object already has, and clearing hiddenObjects makes them all
                            // render.
                            TemporaryViewModes tvm = view.TemporaryViewModes;
                            if(tvm != null && tvm.RevealHiddenElements == true)
                            {
                                Color revealHiddenColor = Utilities.GetRevealHiddenElementsColor_AdjustedForBackground();
                                foreach (var ho in hiddenObjects)
                                {
                                    materialColors.TryAdd(ho, revealHiddenColor);
                                }
                                value.drawing.RegisterMaterial(revealHiddenColor);
                                hiddenObjects.Clear();
                            }
                        }

                        if (info.DefaultTemporaryColor != null)
                        {
                            // A new Color with the same components is passed to RenderScene.
                            defaultColor = new Color(info.DefaultTemporaryColor.Red, info.DefaultTemporaryColor.Green, info.DefaultTemporaryColor.Blue);
                        }

                        // Captured at render time so Pick, AddObjectSnaps and
                        // AdjustLocalPointForMirroring later work with the camera and clipping
                        // this view actually used.
                        DrawInfo drawInf = new DrawInfo()
                        {
                            camera = new Camera(DrawContext.GetCamera()),
                            clipRect = new Rectangle(DrawContext.GetClipRectangle()),
                            clipPlanes = new List<ClipPlane>(DrawContext.GetClipPlanes())
                        };

                        info.AddDrawInfo(view.Id, drawInf);

                        mapOfViewColorInfo[instanceId] = info;
                        value.EDIDocViewObjectColorInfo[doc] = mapOfViewColorInfo;

                        // Selection is stored per instance and not tied to a view, preselection
                        // per view, where 0 means no preselected object.
                        bSelected = info.GetSelectedObjects().Any();

                        bPreselected = info.GetPreselectedObject(view.Id) != 0;
                    }
                }


                try
                {
                    Stopwatch sw = null;
                    if (DumpPerfInJournal)
                    {
                        sw = System.Diagnostics.Stopwatch.StartNew();
                    }                 

                    if (bSelected == true)
                    {
                        // Selection and preselection colours are registered before rendering
                        // whenever the instance has such objects.
                        value.drawing.RegisterMaterial(ColorOptions.GetColorOptions().SelectionColor);
                    }

                    if (bPreselected == true)
                    {
                        value.drawing.RegisterMaterial(ColorOptions.GetColorOptions().PreselectionColor);
                    }

                    if(_selectedElementIds.Contains(instanceId))
                    {
                        // Avoid overriding colors in Lightbox Inspector's selection
                        materialColors?.Clear();
                        defaultColor = null;
                    }

                    // Render the MAIN MODEL
                    value.drawing.RenderScene(displayStyle, hiddenObjects.ToList(), null, materialColors, defaultColor);

                    if (sw != null)
                    {
                        sw.Stop();
                        CoordinationModelDBApplication.WriteJournalComment(string.Format("BIM360ExternalDataTypeServer: Time to render objects for {0} : {1} seconds.", value.DataSource, sw.ElapsedMilliseconds / 1000));
                    }

                    // Render prev model versions if any
                    if (value.previousModelVersionsToRender.Count > 0 &&
                        value.previousVersionsDataSources.Count > 0 &&
                        prevModelVersionsElemColors != null && prevModelVersionsElemColors.Count > 0)
                    {
                        // A label is rendered only when it has a local path, its drawing exists in
                        // _drawingsDataCache (built by CreateOrUpdateDrawingsForLocalSvfFiles) and
                        // it has at least one coloured object; other labels are skipped silently.
                        foreach (var curPreVersionKey in value.previousModelVersionsToRender)
                        {
                            string prevWerDataSource;
                            if(value.previousVersionsDataSources.TryGetValue(curPreVersionKey, out prevWerDataSource))
                            {
                                NavisworksDrawing.NavisworksDrawing prevWerDrwData = _drawingsDataCache.GetData(prevWerDataSource);
                                if(prevWerDrwData != null)
                                {
                                    Dictionary<ulong, Color> prevVerElColors;
                                    if(prevModelVersionsElemColors.TryGetValue(curPreVersionKey, out prevVerElColors) &&
                                        prevVerElColors.Count > 0)
                                    {
                                        // We need to take into consideration 'temporary hide/isolate'
                                        if (sw != null)
                                        {
                                            sw.Restart();
                                        }

                                        // Only the coloured objects of a previous version are
                                        // handed to its RenderScene call, in the third argument
                                        // (the one that is null for the main model), with their
                                        // colours as materials.
                                        HashSet<ulong> prevHidden = new HashSet<ulong>(prevVerElColors.Keys);
                                        Dictionary<ulong, Color> prevMatr = prevVerElColors;
                                        // As for the main model, an instance selected in the
                                        // inspector is drawn without colours.
                                        if (_selectedElementIds.Contains(instanceId))
                                        {
                                            // Avoid overriding colors in Lightbox Inspector's selection
                                            prevMatr = null;
                                        }

                                        prevWerDrwData.RenderScene(displayStyle, null, prevHidden.ToList(), prevMatr, null);

                                        if (sw != null)
                                        {
                                            sw.Stop();
                                            CoordinationModelDBApplication.WriteJournalComment(string.Format("BIM360ExternalDataTypeServer: Time to render objects for {0} : {1} seconds.",
                                                prevWerDataSource, sw.ElapsedMilliseconds / 1000));
                                        }
                                    }
                                }

                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // An exception stops the rest of this draw, including any previous versions
                    // not yet rendered, and is only reported as a debug warning.
                    string errMsg = "BIM360ExternalDataTypeServer Draw exception: \n" + e.Message;
                    Application.PostInHouseDbgWarn(errMsg, "Lee Harrow", "2021/07/22");
                }
            }
        }

        /// <summary>
        /// Returns null for a null or empty input and otherwise a copy without the hidden ids, so
        /// the caller's dictionary is not changed.
        /// </summary>
        private Dictionary<ulong, Color> RemoveColoredHiddenObjects(Dictionary<ulong, Color> objectColorsVGOverrides, HashSet<ulong> hiddenObjects)
        {
            Dictionary<ulong, Color> res = null;
            if (objectColorsVGOverrides != null && objectColorsVGOverrides.Count > 0)
            {
                res = new Dictionary<ulong, Color>(objectColorsVGOverrides);
                if (hiddenObjects != null && hiddenObjects.Count > 0)
                {
                    foreach (var ho in hiddenObjects)
                    {
                        res.Remove(ho);
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Uses the setup path, so asking for the outline creates the drawing if needed.
        /// </summary>
        public Outline GetOutline(Document doc, View view, ExternalDataType data)
        {
            Outline bb = null;
            var drawValue = GetOrSetupNWCDrawing(data);
            if(drawValue != null && drawValue.drawing != null)
            {
                bb = drawValue.drawing.GetBoundingBox();
            }

            if (bb == null)
            {
                // Fallback without a drawing or box: the first corner is (1e20, 1e20, 1e20) and
                // the second its negation.
                XYZ potentiallyInfiniteMax = new XYZ(1e20, 1e20, 1e20);
                bb = new Outline(potentiallyInfiniteMax, -potentiallyInfiniteMax);
            }

            return bb;
        }

        public string GetName()
        {
            return _title;
        }

        public IList<ExternalDataPropertyInfo> GetTypePropertiesNames()
        {
            return _propertiesInfo;
        }

        /// <summary>
        /// Runs the asynchronous check on the thread pool and blocks until it finishes; the result
        /// is null when the type has no project or item id, nothing newer or changed was found, or
        /// the check failed.
        /// </summary>
        public ExternalDataType GetLatestExternalData(ElementId handleTypeId, ExternalDataType currData)
        {
            ExternalDataType latestData = Task.Run(async () => 
            {
                return await GetLatestExternalDataAsync(currData);
            }).Result;

            return latestData;
        }

        /// <summary>
        /// True means a newer type was found, even if EndUpdateLinkToLatestExternalData then
        /// reports no change; the Lightbox commit and the usage report happen only when that update
        /// reports a change.
        /// </summary>
        public bool UpdateToLatestExternalData(Document doc, ElementId handleTypeId, ExternalDataType data)
        {
            bool updatedToLatest = false;
            ExternalDataType latestData = GetLatestExternalData(handleTypeId, data);
            if (latestData != null)
            {
                updatedToLatest = true;

                bool updatedVal = ExternalDataTypeManager.EndUpdateLinkToLatestExternalData(doc, handleTypeId, latestData);
                if (updatedVal)
                {
                    if (LightboxProxy != null)
                    {
                        LightboxProxy.CheckForChangesAndCommit(doc, handleTypeId, latestData);
                    }

                    #region ADP
                    // Usage attributes are taken from the newer type and the document.
                    Dictionary<string, string> lAdditional = ADPUtils.ExtractAttributesFromExternalDataType(latestData, doc);
                    CoordinationModelADPAnalytics.Instance.CollectADPData("CoordModelTypeUpdatedToLatestExternalData", lAdditional);
                    #endregion
                }
            }

            return updatedToLatest;
        }

        /// <summary>
        /// The task is not awaited, so this returns at once and the caller receives no result.
        /// </summary>
        public void RequestUpdateToLatestExternalData(Document doc, ElementId handleTypeId, ExternalDataType data)
        {
            Task.Run(async () =>
            {
                await ReloadLatestExternalDataAndCheckForChangesAsync(data, doc, handleTypeId);
            });
        }

        /// <summary>
        /// Looks for newer data and hands either it or, when there is none, the current data to
        /// LightboxProxy for change checking. For newer data it first tries to have a drawing in
        /// _drawingsDataCache, so the next setup for that DataSource reuses it.
        /// </summary>
        async private Task ReloadLatestExternalDataAndCheckForChangesAsync(ExternalDataType currData, Document doc, ElementId handleTypeId)
        {
            ExternalDataType newerData;

            ExternalDataType latestData = await GetLatestExternalDataAsync(currData);
            newerData = latestData;

            // If there is no more recent version of data source the the existing one, go ahead and reload the current one
            if (newerData == null)
            {
                newerData = currData;
            }
            else
            {
                // Make sure we call CreateNWCDrawingData when we are unloaded and reset
                // the drawing value so that next Draw will call it.
                NavisworksDrawing.NavisworksDrawing drawing = _drawingsDataCache.GetData(newerData.DataSource);
                if (drawing == null)
                {
                    // We need to try once again to read the metadata, we may have a longer cache now
                    string dataRegion = newerData.GetProperty(LinkProperties.ProjectRegion.ToString());
                    // The status is ignored; a null drawing just skips caching.
                    CreateNWCDrawingData(newerData.DataSource, dataRegion, out drawing);
                }

                if (drawing != null)
                {
                    _drawingsDataCache.AddData(newerData.DataSource, drawing);
                }
            }

            if (LightboxProxy != null)
            {
                await LightboxProxy.CheckForChangesAsync(doc, handleTypeId, newerData);
            }
            else
            {
                Application.PostInHouseDbgWarn("Lightbox proxy is missing. Reload latest graphics will fail !", "Lee Harrow", "2021/08/12");
            }
        }

        async private Task<ExternalDataType> GetLatestExternalDataAsync(ExternalDataType currData)
        {
            ExternalDataType newerData = null;

            // Both ids are needed; links made from a local file store them as empty strings, so
            // for them the method returns null without a request.
            IDictionary<string, string> currProps = currData.GetPropertiesInformation();
            if (currProps != null)
            {
                string in_strProjectId;
                currProps.TryGetValue(LinkProperties.ProjectId.ToString(), out in_strProjectId);

                string in_strItemId;
                currProps.TryGetValue(LinkProperties.ItemId.ToString(), out in_strItemId);

                if (!string.IsNullOrWhiteSpace(in_strProjectId) && !string.IsNullOrWhiteSpace(in_strItemId))
                {
                    try
                    {
                        newerData = await CheckItemForNewerData(currData, in_strProjectId, in_strItemId);
                    }
                    catch (Exception ex)
                    {
                        // Failures from the service calls end here and turn into a null result.
                        Application.PostInHouseDbgWarn("BIM360ExternalDataTypeServer exception on GetLatestExternalData: \n" + ex.Message, "Lee Harrow", "2021/07/22");
                    }
                }
            }

            return newerData;
        }

        /// <summary>
        /// Returns a type describing the item's newer version or corrected properties, or null when
        /// neither applies. With getLatestVersion set, CheckVersionsForNewerData looks for a newer
        /// version first; then file name, path, version urn, model view href and object categories
        /// are recomputed from that or the current type, and a new ExternalDataType is built only
        /// when one of them changed. Otherwise the newer-version type, if any, is returned as is.
        /// </summary>
        public async Task<ExternalDataType> CheckItemForNewerData(ExternalDataType edt, string strProjectId, string strItemId, bool getLatestVersion = true)
        {
            ExternalDataType newerData = null;
            ExternalDataType ret = edt;
            IList<string> objCategories = edt.GetObjectCategories();

            if (ret == null || string.IsNullOrEmpty(strProjectId) || string.IsNullOrEmpty(strItemId))
            {
                return newerData;
            }

            // Lighty does not provides a native API to check for newer version of an item.
            LightboxCore.DM.Versions versions = await new LightboxCoreImpl.DMApiProxy(ForgeAddresses.Environment, Authenticator.GetToken).GetItemVersionsAsync(strProjectId, strItemId);
            // The version list is fetched once and serves both the newer-version search and the
            // file name lookup below; an exception from the fetch propagates to the caller.
            List<LightboxCore.DM.VersionData> itemVersionsData = versions?.Data;

            if (getLatestVersion) 
            {
                newerData = await CheckVersionsForNewerData(versions, ret);
            }

            IDictionary<string, string> currProps = ret.GetPropertiesInformation();
            // Read from the current type, not the newer one, to decide below whether the href must
            // be fetched again.
            string strModelView = string.Empty;
            if (currProps != null)
                currProps.TryGetValue(LinkProperties.ModelViewUrl.ToString(), out strModelView);

            if (newerData != null)
                ret = newerData;

            IDictionary<string, string> retProps = ret.GetPropertiesInformation();

            if (retProps != null)
            {
                string strModelName = null;
                string strCurrVersion = null;
                string strDisplayVersion = null;
                string strViewName = null;
                string strExternalDataTypeVersionUrn = null;

                retProps.TryGetValue(LinkProperties.ModelName.ToString(), out strModelName);
                retProps.TryGetValue(LinkProperties.Version.ToString(), out strCurrVersion);
                retProps.TryGetValue(LinkProperties.ViewName.ToString(), out strViewName);
                retProps.TryGetValue(LinkProperties.DisplayVersion.ToString(), out strDisplayVersion);

                Dictionary<string, string> newProps = new Dictionary<string, string>(retProps);
                string strUpdatedFullPath = null;
                string strNewFileName = null;
                string strNewModelView = null;
                string strNewVersionUrn = null;
                HashSet<string> newObjCategories = null;

                // versions can be null if link is not local and no new version was found and
                // we don't have any version info in that link so we can't get the item name.
                if (itemVersionsData != null && !string.IsNullOrEmpty(strCurrVersion))
                {
                    // The model name is replaced when the file name recorded for the version
                    // differs, e.g. after the item was renamed.
                    string strFileName = Utils.GetFileNameForVersion(itemVersionsData, strCurrVersion);
                    if (!string.IsNullOrEmpty(strFileName) && !strFileName.Equals(strModelName))
                    {
                        strNewFileName = strFileName;
                    }
                }

                try
                {
                    string strCurrPath = null;
                    retProps.TryGetValue(LinkProperties.Path.ToString(), out strCurrPath);
                    // A missing path is only reported; the path update below then yields null.
                    if (string.IsNullOrEmpty(strCurrPath)) { Application.PostInHouseDbgWarn("Invalid Path property for Cloud Coordination Model!", "Dana Whitfield", "16-Nov-2023"); }

                    string strRelFullPath = await Utils.GetItemProjectPath(strProjectId, strItemId);
    
                    // Null when the item's folder path in the project is unchanged.
                    strUpdatedFullPath = UpdateFullPathWithPathInProject(strCurrPath, strRelFullPath);

                    if (itemVersionsData != null && !string.IsNullOrEmpty(strCurrVersion))
                    {                        
                        retProps.TryGetValue(LinkProperties.VersionUrn.ToString(), out strExternalDataTypeVersionUrn);
                        // A version urn is computed only when the type has none, and the computed
                        // one is also used for the href and categories.
                        if (string.IsNullOrEmpty(strExternalDataTypeVersionUrn))
                        {
                            strNewVersionUrn = Utils.GetModelVersionUrn(strProjectId, strCurrVersion, itemVersionsData);
                            strExternalDataTypeVersionUrn = strNewVersionUrn;
                        }

                        string strRegion;
                        retProps.TryGetValue(LinkProperties.ProjectRegion.ToString(), out strRegion);

                        // We should get the latestVersion manifest but more important, we should also preserve the latest HrefForModelView if the model did not change.
                        if (string.IsNullOrEmpty(strModelView) || newerData != null || strUpdatedFullPath != null)
                        {
                            // Fetched when there is no href yet, a newer version was found or the
                            // path changed; otherwise the stored href stays.
                            strNewModelView = await Utils.GetModelViewVersionHref(strProjectId, strRegion, strExternalDataTypeVersionUrn, strViewName);
                        }

                        // Categories are read from, or stored in, the ModelViewObjects cache for
                        // this version and view.
                        newObjCategories = await ModelViewObjects.GetOrCacheAllObjectCategories(strProjectId, strRegion, strItemId, strExternalDataTypeVersionUrn, strDisplayVersion, strViewName);
                    }
                }
                catch(Exception inner)
                {
                    // A failure in this block keeps whatever values were computed before it.
                    Application.PostInHouseDbgWarn(inner.Message, "Dana Whitfield", "16-Nov-2023");
                }

                bool bUpdatedProps = false;
                if (!string.IsNullOrEmpty(strUpdatedFullPath))
                {
                    newProps[LinkProperties.Path.ToString()] = strUpdatedFullPath;
                    bUpdatedProps = true;
                }
                if(!string.IsNullOrEmpty(strNewModelView))
                {
                    newProps[LinkProperties.ModelViewUrl.ToString()] = strNewModelView;
                    bUpdatedProps = true;
                }
                if (!string.IsNullOrEmpty(strNewFileName))
                {
                    newProps[LinkProperties.ModelName.ToString()] = strNewFileName;
                    bUpdatedProps = true;
                }
                if (!string.IsNullOrEmpty(strNewVersionUrn))
                {
                    newProps[LinkProperties.VersionUrn.ToString()] = strNewVersionUrn;
                    bUpdatedProps = true;
                }

                // We need to check object categories since they might have changed.
                if (newObjCategories != null)
                {
                    // Category rules: no current categories means update; with no newer version
                    // only a change from an empty to a non-empty set counts, so a set that merely
                    // differs does not; with a newer version any difference counts.
                    if (objCategories == null)
                    {
                        bUpdatedProps = true;
                    }
                    else if (newerData == null)
                    {
                        if (objCategories.Count == 0 && newObjCategories.Count > 0)
                        {
                            bUpdatedProps = true;
                        }
                    }
                    else if (!newObjCategories.SetEquals(objCategories))
                    {
                        bUpdatedProps = true;
                    }
                }

                if (bUpdatedProps == true)
                {
                    // The rebuilt type keeps the id, server id and DataSource of the type it is
                    // based on; an empty or missing new category set keeps the old one.
                    newerData = new ExternalDataType(ret.Id, ret.ServerId, newProps);
                    newerData.DataSource = ret.DataSource;

                    if (newObjCategories != null && newObjCategories.Count > 0)
                    {
                        newerData.SetObjectCategories(newObjCategories.ToList());
                    }
                    else
                    {
                        newerData.SetObjectCategories(objCategories);
                    }

                    // Example: Path "Hub/Proj/Folder", new file "model.ifc" and view "3D" give the
                    // display name "Hub/Proj/Folder/model.ifc (3D)"; the path read is the updated
                    // one if it changed.
                    if (!string.IsNullOrEmpty(strNewFileName))
                    {
                        string strOldViewName;
                        string strExistingPath;
                        newProps.TryGetValue(LinkProperties.ViewName.ToString(), out strOldViewName);
                        newProps.TryGetValue(LinkProperties.Path.ToString(), out strExistingPath);

                        if (!string.IsNullOrEmpty(strOldViewName) && !string.IsNullOrEmpty(strExistingPath))
                        {
                            string strNewModelDisplayName = GetLinkModelNameDisplayString(strNewFileName, strOldViewName);
                            newerData.DisplayName = string.Format("{0}/{1}", strExistingPath, strNewModelDisplayName);
                        }
                    }
                }
            }

            return newerData;
        }

        /// <summary>
        /// Finds the first version, in list order, that qualifies and whose manifest holds an svf
        /// resource with the same file name as the current DataSource, and builds a type pointing
        /// at that resource with updated Version, DisplayVersion and VersionUrn. On a match the
        /// version list is cached for the item. Returns null when no version qualifies.
        /// </summary>
        private async Task<ExternalDataType> CheckVersionsForNewerData(LightboxCore.DM.Versions versions, ExternalDataType currData)
        {
            ExternalDataType ret = null;

            if (versions != null && versions.Data != null && currData != null)
            {
                List<ForgeUtils.BIMVersion> versionsItems = ForgeUtils.BIMVersion.GetItems(versions.Data);
                IDictionary<string, string> currProps = currData.GetPropertiesInformation();

                if (versionsItems != null && currProps != null)
                {
                    string strViewName;
                    // The literal key matches LinkProperties.ViewName.ToString().
                    currProps.TryGetValue("ViewName", out strViewName);

                    string strCurrVersion;
                    currProps.TryGetValue(LinkProperties.Version.ToString(), out strCurrVersion);

                    if (!string.IsNullOrWhiteSpace(strViewName) && !string.IsNullOrWhiteSpace(strCurrVersion))
                    {
                        string strDisplayVersion;
                        currProps.TryGetValue(LinkProperties.DisplayVersion.ToString(), out strDisplayVersion);

                        string strRegion;
                        currProps.TryGetValue(LinkProperties.ProjectRegion.ToString(), out strRegion);

                        int nCurrVersion = 0;
                        // A version string that does not parse counts as 0, so every version
                        // numbered above 0 qualifies.
                        int.TryParse(strCurrVersion, out nCurrVersion);
                        foreach (ForgeUtils.BIMVersion ver in versionsItems)
                        {
                            int nThisVersion = ver.VersionNumber;
                            int nThisDisplayVersion = ver.DisplayVersion;

                            // Display version of the model is not available unless the model has been loaded in some project
                            // (either locally or in cloud).
                            // In case of not local we check with versions (DM API) nThisVersion > nCurrVersion
                            if (string.IsNullOrEmpty(strDisplayVersion) || nThisVersion > nCurrVersion)
                            {
                                // Without a DisplayVersion every version qualifies, older ones
                                // included; otherwise, e.g. for current Version "3", only versions
                                // 4 and above.
                                string strBase64VersionId = ver.Base64VersionId;
                                if(!string.IsNullOrWhiteSpace(strBase64VersionId))
                                {
                                    LightboxCore.Derivatives.Manifest manifest = null;
                                    try
                                    {
                                        // Region parameter is used to fetch the item's manifest : this must be set depending on where the item was migrated to (US, EMEA, COE etc).
                                        manifest = await LightboxCore.Engine.ForgeGateway.GetVersionManifest(strBase64VersionId, strRegion);
                                    }
                                    catch (Exception e)
                                    {
                                        // A failed manifest request is reported and the version is
                                        // skipped.
                                        string errMsg = "Error obtaining coordination model manifest: \n" + e.Message;
                                        Application.PostInHouseDbgWarn(errMsg, "Robin Vale", "2024/05/27");
                                    }

                                    if (manifest != null)
                                    {
                                        bool bDumpFiles = false;
                                        if (bDumpFiles)
                                        {
                                            int i = 0;
                                            Utils.SaveToFile<LightboxCore.Derivatives.Manifest>(manifest, string.Format("d:\\temp\\manifest{0}.txt", i));
                                        }

                                        List<LightboxCore.Derivatives.DerivativeResourceInfo> foundDerivativeResources = DerivativeManifestsUtils.FindRelevantResources(manifest);
                                        if (foundDerivativeResources != null && foundDerivativeResources.Any())
                                        {
                                            // The name is URL-decoded before comparing, e.g.
                                            // "My%20Model.svf" becomes "My Model.svf"; both the
                                            // ".svf" check and the file name comparison ignore
                                            // case.
                                            string strLocalFileName = Path.GetFileName(currData.DataSource);
                                            strLocalFileName = System.Web.HttpUtility.UrlDecode(strLocalFileName);
                                            int count = foundDerivativeResources.Count();
                                            foreach (LightboxCore.Derivatives.DerivativeResourceInfo deriv in foundDerivativeResources)
                                            {
                                                string curExt = Path.GetExtension(deriv.LocalFileName);
                                                string curFileName = Path.GetFileName(deriv.LocalFileName);

                                                if (string.Compare(curExt, ".svf", true) == 0 &&
                                                    string.Compare(curFileName, strLocalFileName, true) == 0)
                                                {
                                                    Dictionary<string, string> newProps = new Dictionary<string, string>(currProps);
                                                    newProps[LinkProperties.Version.ToString()] = nThisVersion.ToString();
                                                    newProps[LinkProperties.DisplayVersion.ToString()] = nThisDisplayVersion.ToString();
                                                    newProps[LinkProperties.VersionUrn.ToString()] = ver.Id;
                                                    ret = new ExternalDataType(currData.Id, currData.ServerId, newProps);
                                                    ret.DisplayName = currData.DisplayName;
                                                    // The new DataSource is the derivative base path for
                                                    // the manifest region, the base64 version id,
                                                    // "/manifest/" and the resource urn, which is the
                                                    // shape GetResourceRootFromDataSource cuts at
                                                    // "manifest". A null base path adds nothing to the
                                                    // string.
                                                    ret.DataSource = ForgeAddresses.GetModelDerivativeBasePath(manifest.Region)?.ToString() + strBase64VersionId + "/manifest/" + deriv.Urn;

                                                    // Only leaves the resource loop; the version loop
                                                    // ends below.
                                                    break;
                                                }
                                            }
                                        }
                                    }

                                    manifest = null;
                                }
                            }

                            // The first match ends the version loop whether or not ids are present
                            // for caching.
                            if (ret != null)
                            {
                                string strProjectId, strItemId;
                                currProps.TryGetValue(LinkProperties.ProjectId.ToString(), out strProjectId);
                                currProps.TryGetValue(LinkProperties.ItemId.ToString(), out strItemId);
                                if (string.IsNullOrWhiteSpace(strProjectId) || string.IsNullOrWhiteSpace(strItemId))
                                {
                                    break;
                                }
                                _cloudModelVersionsDataCache.SetData(strProjectId, strItemId, versionsItems);
                                break;
                            }
                        }
                    }
                }
            }

            return ret;
        }

        public ExternalDataTypeStatus GetStatus(Document doc, ElementId handleTypeId, ExternalDataType edt)
        {
            // Not loaded gives Invalid. A loaded link is Loaded unless its entry records NotFound
            // or Error; NotSet, Success or no entry also give Loaded. This is lookup only and
            // creates no drawing.
            bool bLoaded = IsLinkLoaded(doc, handleTypeId);
            ExternalDataTypeStatus ret = bLoaded ? ExternalDataTypeStatus.Loaded : ExternalDataTypeStatus.Invalid;

            if (bLoaded)
            {
                CacheData pdCache = GetOrSetupNWCDrawing(edt, false);
                if (pdCache != null)
                {
                    switch (pdCache.DrawingStatus)
                    {
                        case DrawingCreateStatus.NotFound:
                            ret = ExternalDataTypeStatus.NotFound;
                            break;
                        case DrawingCreateStatus.Error:
                            ret = ExternalDataTypeStatus.InvalidData;
                            break;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Check to see if the external file referred to by parameterData was loaded at the time the link instance
        /// </summary>
        public static bool IsLinkLoaded(Document doc, ElementId handleTypeId)
        {
            // Loaded means the type element's external data status parameter holds an integer
            // above 0; an invalid id or a missing element gives false.
            bool bLoaded = false;

            // Note that when external data instance is created, the handleTypeId must be valid
            if (ElementId.InvalidElementId != handleTypeId)
            {
                Element elem = doc.GetElement(handleTypeId);
                if (elem != null)
                {
                    bLoaded = elem.get_Parameter(BuiltInParameter.ELEM_EXTERNAL_DATA_STATUS_PARAM).AsInteger() > 0;
                }
            }

            return bLoaded;
        }

        #region External service interface
        public ExternalServiceId GetServiceId()
        {
            return ExternalServices.BuiltInExternalServices.ExternalDataTypeService;
        }

        public Guid GetServerId()
        {
            return Id;
        }

        public IList<int> PickPoint(Document doc, View view, ExternalDataType data, ElementId instanceId, int xCoord, int yCoord, double pickEps)
        {
            // A point pick is a box of zero size at the cursor with the caller's tolerance.
            return Pick(doc, view, data, instanceId, xCoord, yCoord, xCoord, yCoord, pickEps);
        }

        public IList<int> PickBox(Document doc, View view, ExternalDataType data, ElementId instanceId, int xCoordMin, int yCoordMin, int xCoordMax, int yCoordMax)
        {
            // A box pick passes tolerance 0, which Pick raises to DOUBLE_EPS.
            return Pick(doc, view, data, instanceId, xCoordMin, yCoordMin, xCoordMax, yCoordMax, 0.0);
        }

        private IList<int> Pick(Document doc, View view, ExternalDataType data, ElementId instanceId, int xCoordMin, int yCoordMin, int xCoordMax, int yCoordMax, double pickEps)
        {
            // Picks in the camera and clipping saved by the last Draw of this instance in this
            // view; before that, or without a drawing, the list is empty. Each hit lmv id is
            // turned into a key, new ones getting the next free key.
            IList<int> objectKeys = new List<int>();
            CacheData drawValue = GetOrSetupNWCDrawing(data, false);
            if (drawValue != null && drawValue.drawing != null)
            {
                // Example: pickEps 2 gives 2e-4, while pickEps 1e-6 gives 1e-10, which is raised
                // to 1e-9.
                double pickTol = Math.Max(pickEps * 1e-4, DOUBLE_EPS);
                DrawInfo di = drawValue.GetDrawInfo(doc, view, instanceId);

                if (di != null)
                {
                    IList<ulong> lmvIds = drawValue.drawing.Pick(di.camera, di.clipRect, di.clipPlanes, xCoordMin, yCoordMin, xCoordMax, yCoordMax, pickTol);
                    foreach (ulong lmvId in lmvIds)
                    {
                        int key = drawValue.getOrAddIdMapping(lmvId);
                        if (key >= 0)
                        {
                            objectKeys.Add(key);
                        }
                    }
                }
            }

            return objectKeys;
        }

        /// <summary>
        /// Called when the selected elements in the main UI are override colored
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="data"></param>
        /// <param name="instanceId"></param>
        /// <param name="objectKeyIds"></param>
        /// <param name="color"></param>
        /// <returns></returns>
        public bool OverrideGraphicsColor(Document doc, View view, ExternalDataType data, ElementId instanceId, IList<int> objectKeyIds, Color color)
        {
            // Turns keys into lmv ids and forwards them with the colour; keys never issued become
            // 0, which the other overload drops, and ToHashSet collapses repeated ids.
            bool bColorChanged = false;
            var drawValue = GetOrSetupNWCDrawing(data, false);
            if (drawValue != null)
            {
                HashSet<ulong> lmvIds = objectKeyIds.Select(objKey => drawValue.getLmvId(objKey)).ToHashSet();
                bColorChanged = OverrideGraphicsColor(doc, view, data, instanceId, lmvIds, new GraphicsData() { overrideColor = color }, null);
            }

            return bColorChanged;
        }

        /// <summary>
        /// Called when color override must be applied
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="data"></param>
        /// <param name="instanceId"></param>
        /// <param name="objectLmvIds"></param>
        /// <param name="gd"></param>
        /// <returns></returns>
        public bool OverrideGraphicsColor(Document doc, View view, ExternalDataType data, ElementId instanceId, HashSet<ulong> objectLmvIds, GraphicsData gd, string prevModelVersionLabel = null)
        {
            // Stores colours for the given lmv ids under a previous-version label or under the
            // view, records the default colour and transparencies, and registers the needed
            // materials; Draw applies them on the next render. Nothing happens without an entry, a
            // drawing, GraphicsData, ids or an override colour. The instance info is stored back
            // even when AddObjectColors reports no change.
            bool success = false;

            var drawValue = GetOrSetupNWCDrawing(data, false);
            if (drawValue == null) return success;

            if (drawValue.drawing == null)
            {
                return success;
            }

            if(gd == null)
            {
                return success;
            }

            Color color = gd.overrideColor;

            if (objectLmvIds == null || !objectLmvIds.Any() || color == null)
            {
                return success;
            }

            // Color settings
            if (drawValue.EDIDocViewObjectColorInfo == null)
            {
                drawValue.EDIDocViewObjectColorInfo = new Dictionary<Document, Dictionary<ElementId, ExternalDataInstanceViewDrawingInfo>>();
            }

            Dictionary<ElementId, ExternalDataInstanceViewDrawingInfo> mapOfViewColorInfo = null;
            if (!drawValue.EDIDocViewObjectColorInfo.TryGetValue(doc, out mapOfViewColorInfo))
            {
                mapOfViewColorInfo = new Dictionary<ElementId, ExternalDataInstanceViewDrawingInfo>();
            }

            ExternalDataInstanceViewDrawingInfo info = null;
            if (!mapOfViewColorInfo.TryGetValue(instanceId, out info))
            {
                info = new ExternalDataInstanceViewDrawingInfo(instanceId);
            }

            // Don't discard previous values if new sets aren't provided.
            Dictionary<ulong, Color> objColors = new Dictionary<ulong, Color>();
            foreach (ulong objLmvId in objectLmvIds)
            {
                // Lmv id 0 stands for an unknown object and is skipped.
                if (objLmvId > 0) { objColors[objLmvId] = color; }
            }

            if (!string.IsNullOrEmpty(prevModelVersionLabel))
            {
                // Version colours always count as success, whether or not that label has a
                // drawing.
                info.AddObjectColorsForVersion(objColors, prevModelVersionLabel);
                success = true;
            }
            else
            {
                // Without a view the colours are stored under InvalidElementId.
                ElementId viewId = (view != null) ? view.Id : ElementId.InvalidElementId;
                success = info.AddObjectColors(viewId, objColors);
            }

            // Associate the default color of the navis drawing to the instance that we are colorign
            if (gd.defaultColor != null)
            {
                info.DefaultTemporaryColor = gd.defaultColor;
                // Transparency values outside 0 to 1, such as -1, leave the stored value
                // unchanged.
                if (gd.defaultColorTransparency >= 0.0 && gd.defaultColorTransparency <= 1.0)
                {
                    info.DefaultTemporaryTransparency = gd.defaultColorTransparency;
                }
            }

            if (gd.overrideColorTransparency >= 0.0 && gd.overrideColorTransparency <= 1.0)
            {
                info.TemporaryTransparency = gd.overrideColorTransparency;
            }

            mapOfViewColorInfo[instanceId] = info;
            drawValue.EDIDocViewObjectColorInfo[doc] = mapOfViewColorInfo;
 
            if(success == true)
            {
                if(string.IsNullOrEmpty(prevModelVersionLabel))
                {
                    // Materials are registered with the stored transparency, which may still be a
                    // value set by an earlier call.
                    drawValue.drawing.RegisterMaterial(color, info.TemporaryTransparency);
                    if (info.DefaultTemporaryColor != null)
                    {
                        drawValue.drawing.RegisterMaterial(info.DefaultTemporaryColor, info.DefaultTemporaryTransparency);
                    }
                }
                else
                {
                    string prevModelVersionLocalPath;
                    if (drawValue.previousVersionsDataSources.TryGetValue(prevModelVersionLabel, out prevModelVersionLocalPath))
                    {
                        NavisworksDrawing.NavisworksDrawing prevWerDrlData = _drawingsDataCache.GetData(prevModelVersionLocalPath);
                        if(prevWerDrlData != null)
                        {
                            // For the time being, prev model versions don't support setting default color from Navis Drawing API, so we treat differently for 
                            // now and don't set the default color.
                            prevWerDrlData.RegisterMaterial(color, info.TemporaryTransparency);
                        }
                        // The label is marked for rendering only when it has a local path; its
                        // colours are stored either way.
                        drawValue.previousModelVersionsToRender.Add(prevModelVersionLabel);
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Called when the color overrides associated with objects must be reseted. Use objectKeyIds to identify
        /// objects from the model for which to remove the color override.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="view"></param>
        /// <param name="data"></param>
        /// <param name="instanceId"></param>
        /// <param name="objectKeyIds"></param>
        /// <returns></returns>
        public bool ResetGraphicsColorOverride(Document doc, View view, ExternalDataType data, ElementId instanceId, IList<int> objectKeyIds)
        {
            // Removes colours of the given keys for the view, passing null when no keys are given;
            // with a null view it also removes every previous-version colour and stops rendering
            // previous versions. The default colour and both transparencies are reset whenever
            // instance info exists.
            bool success = false;

            var drawValue = GetOrSetupNWCDrawing(data, false);
            if (drawValue == null) return success;

            if (drawValue.drawing == null)
            {
                return success;
            }

            // Once we have external data instance object pairs and some sets of coloring we will need a method
            // for accessing that data.
            if (drawValue.EDIDocViewObjectColorInfo == null) { return success; }

            Dictionary<ElementId, ExternalDataInstanceViewDrawingInfo> mapOfObjColor = null;
            if (drawValue.EDIDocViewObjectColorInfo.TryGetValue(doc, out mapOfObjColor))
            {
                ExternalDataInstanceViewDrawingInfo info = null;
                if (mapOfObjColor.TryGetValue(instanceId, out info))
                {
                    List<ulong> objLmvIds = null;
                    if (objectKeyIds != null && objectKeyIds.Count > 0)
                    {
                        objLmvIds = new List<ulong>();
                        foreach (int objKey in objectKeyIds)
                        {
                            ulong objLmvId = drawValue.getLmvId(objKey);
                            if (objLmvId > 0) { objLmvIds.Add(objLmvId); }
                        }
                    }

                    // A null view is passed on as a null id, which also triggers the version reset
                    // below.
                    ElementId viewId = (view != null) ? view.Id : null;
                    success = info.RemoveObjectColors(viewId, objLmvIds);
                    if(null == viewId)
                    {
                        success |= info.RemoveAllObjectColorsForAllVersions();
                        drawValue.previousModelVersionsToRender.Clear();
                    }
                    info.DefaultTemporaryColor = null;
                    // -1 lies outside the 0 to 1 range OverrideGraphicsColor accepts, so it marks
                    // the transparency as not set.
                    info.DefaultTemporaryTransparency = -1.0;
                    info.TemporaryTransparency = -1.0;
                }
            }

            return success;
        }

        /// <summary>
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="data"></param>
        /// <param name="instanceId"></param>
        /// <param name="objectKeyIds"></param>
        /// <returns></returns>
        public bool Selected(bool selected, Document doc, ExternalDataType data, ElementId instanceId, IList<int> objectKeyIds)
        {
            // Selecting needs at least one key and adds the lmv ids to the instance's selection,
            // registering the selection colour when something was added. Deselecting removes the
            // given ids, or passes null when no keys are given; keys never issued map to 0 and are
            // skipped.
            bool success = false;

            var drawValue = GetOrSetupNWCDrawing(data, false);
            if (drawValue == null) return success;

            if (drawValue.drawing == null) { return success; }

            if(selected == true)
            {
                if (objectKeyIds == null || objectKeyIds.Count < 1) { return success; }

                if (drawValue.EDIDocViewObjectColorInfo == null)
                {
                    drawValue.EDIDocViewObjectColorInfo = new Dictionary<Document, Dictionary<ElementId, ExternalDataInstanceViewDrawingInfo>>();
                }

                Dictionary<ElementId, ExternalDataInstanceViewDrawingInfo> mapOfViewColorInfo = null;
                if (!drawValue.EDIDocViewObjectColorInfo.TryGetValue(doc, out mapOfViewColorInfo))
                {
                    mapOfViewColorInfo = new Dictionary<ElementId, ExternalDataInstanceViewDrawingInfo>();
                }

                ExternalDataInstanceViewDrawingInfo info = null;
                if (!mapOfViewColorInfo.TryGetValue(instanceId, out info))
                {
                    info = new ExternalDataInstanceViewDrawingInfo(instanceId);
                }

                // Don't discard previous values if new sets aren't provided.
                HashSet<ulong> objLmvIds = new HashSet<ulong>();
                foreach (int objKey in objectKeyIds)
                {
                    ulong objLmvId = drawValue.getLmvId(objKey);
                    if (objLmvId > 0) { objLmvIds.Add(objLmvId); }
                }

                success = info.AddSelectedObjects(objLmvIds);

                mapOfViewColorInfo[instanceId] = info;
                drawValue.EDIDocViewObjectColorInfo[doc] = mapOfViewColorInfo;

                if(success == true)
                {
                    drawValue.drawing.RegisterMaterial(ColorOptions.GetColorOptions().SelectionColor);
                }
            }
            else
            {
                if (drawValue.EDIDocViewObjectColorInfo == null) { return success; }

                Dictionary<ElementId, ExternalDataInstanceViewDrawingInfo> mapOfViewColorInfo = null;
                if (drawValue.EDIDocViewObjectColorInfo.TryGetValue(doc, out mapOfViewColorInfo))
                {
                    ExternalDataInstanceViewDrawingInfo info = null;
                    if (mapOfViewColorInfo.TryGetValue(instanceId, out info))
                    {
                        HashSet<ulong> objLmvIds = null;
                        if (objectKeyIds != null && objectKeyIds.Count > 0)
                        {
                            objLmvIds = new HashSet<ulong>();
                            foreach (int objKey in objectKeyIds)
                            {
                                ulong objLmvId = drawValue.getLmvId(objKey);
                                if (objLmvId > 0) { objLmvIds.Add(objLmvId); }
                            }
                        }

                        success = info.RemoveSelectedObjects(objLmvIds);
                    }
                }
            }

            return success;
        }

        public bool Preselected(bool preselected, Document doc, View view, ExternalDataType data, ElementId instanceId, int objectKeyId)
        {
            // Works like Selected but per view with one key; a null view or an invalid view id
            // returns false, and a key that maps to lmv id 0 changes nothing.
            bool success = false;

            var drawValue = GetOrSetupNWCDrawing(data, false);
            if (drawValue == null) return success;

            if (drawValue.drawing == null || view == null || ElementId.InvalidElementId == view.Id) { return success; }

            if (preselected == true)
            {
                if (drawValue.EDIDocViewObjectColorInfo == null)
                {
                    drawValue.EDIDocViewObjectColorInfo = new Dictionary<Document, Dictionary<ElementId, ExternalDataInstanceViewDrawingInfo>>();
                }

                Dictionary<ElementId, ExternalDataInstanceViewDrawingInfo> mapOfViewColorInfo = null;
                if (!drawValue.EDIDocViewObjectColorInfo.TryGetValue(doc, out mapOfViewColorInfo))
                {
                    mapOfViewColorInfo = new Dictionary<ElementId, ExternalDataInstanceViewDrawingInfo>();
                }

                ExternalDataInstanceViewDrawingInfo info = null;
                if (!mapOfViewColorInfo.TryGetValue(instanceId, out info))
                {
                    info = new ExternalDataInstanceViewDrawingInfo(instanceId);
                }

                // Don't discard previous values if new sets aren't provided.
                ulong objLmvId = 0;
                objLmvId = drawValue.getLmvId(objectKeyId);

                if (objLmvId > 0)
                {
                    success = info.AddPreselectedObject(view.Id, objLmvId);
                }

                mapOfViewColorInfo[instanceId] = info;
                drawValue.EDIDocViewObjectColorInfo[doc] = mapOfViewColorInfo;

                if (success == true)
                {
                    drawValue.drawing.RegisterMaterial(ColorOptions.GetColorOptions().PreselectionColor);
                }
            }
            else
            {
                if (drawValue.EDIDocViewObjectColorInfo == null) { return success; }

                Dictionary<ElementId, ExternalDataInstanceViewDrawingInfo> mapOfViewColorInfo = null;
                if (drawValue.EDIDocViewObjectColorInfo.TryGetValue(doc, out mapOfViewColorInfo))
                {
                    ExternalDataInstanceViewDrawingInfo info = null;
                    if (mapOfViewColorInfo.TryGetValue(instanceId, out info))
                    {
                        ulong objLmvId = drawValue.getLmvId(objectKeyId);
                        if (objLmvId > 0)
                        {
                            success = info.RemovePreselectedObject(view.Id, objLmvId);
                        }
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Uses the setup path, so this creates the drawing if needed.
        /// </summary>
        public IList<ExternalDataPropertyInfo> GetAllParameters(ExternalDataType data)
        {
            IList<ExternalDataPropertyInfo> paramsInfo = new List<ExternalDataPropertyInfo>();
            CacheData drawValue = GetOrSetupNWCDrawing(data);
            if (drawValue != null && drawValue.drawing != null)
            {
                Stopwatch sw = null;
                if (DumpPerfInJournal)
                {
                    sw = Stopwatch.StartNew();
                }

                drawValue.drawing.GetAllParametersInfo(Properties.Resources.String_NameCategoryTitle, ref paramsInfo);

                if (sw != null)
                {
                    sw.Stop();
                    CoordinationModelDBApplication.WriteJournalComment(string.Format("BIM360ExternalDataTypeServer: Time to get {0} parameters information : {1} seconds.", paramsInfo?.Count, sw.ElapsedMilliseconds / 1000));
                }

                // Writes "params_" plus the SHA-256 hex of the item id and ".txt" into the
                // process's current directory, one line per parameter with category, key, category
                // display name and display name in brackets.
                if (DumpParamsInFile)
                {
                    IDictionary<string, string> props = data.GetPropertiesInformation();
                    string strItemId;
                    props.TryGetValue(LinkProperties.ItemId.ToString(), out strItemId);
                    string itemIdHash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(strItemId)));
                    string path = string.Format("params_{0}.txt", itemIdHash);
                    using (StreamWriter writer = new StreamWriter(path))
                    {
                        foreach (ExternalDataPropertyInfo info in paramsInfo)
                        {
                            writer.WriteLine(string.Format("[{0}]_[{1}]_[{2}]_[{3}]", info.CategoryName, info.KeyName, info.CategoryDisplayName, info.DisplayName));
                        }
                    }
                }
            }

            return paramsInfo;
        }

        public IList<ExternalDataPropertyInfo> GetObjectParameters(ExternalDataType data, int objectKey)
        {
            // A key never issued is passed to the drawing as lmv id 0.
            IList<ExternalDataPropertyInfo> paramsInfo = new List<ExternalDataPropertyInfo>();
            CacheData drawValue = GetOrSetupNWCDrawing(data, false);
            if (drawValue != null && drawValue.drawing != null)
            {
                ulong lmvId = drawValue.getLmvId(objectKey);
                drawValue.drawing.GetObjectParametersInfo(lmvId, Properties.Resources.String_NameCategoryTitle, ref paramsInfo);
            }

            return paramsInfo;
        }

        public string GetParameterValue(ExternalDataType data, int objectKey, string paramCategory, string paramInternalName)
        {
            string paramValue = string.Empty;
            CacheData drawValue = GetOrSetupNWCDrawing(data, false);
            if (drawValue != null && drawValue.drawing != null)
            {
                ulong lmvId = drawValue.getLmvId(objectKey);
                paramValue = drawValue.drawing.GetObjectParameterValue(lmvId, paramCategory, paramInternalName);
            }

            return paramValue;
        }

        public string GetExternalObjectId(ExternalDataType data, int objectKey)
        {
            // Returns the lmv id as decimal text, "0" for a key never issued, and an empty string
            // without a drawing.
            string externalId = string.Empty;
            CacheData drawValue = GetOrSetupNWCDrawing(data, false);
            if (drawValue != null && drawValue.drawing != null)
            {
                externalId = drawValue.getLmvId(objectKey).ToString();
            }

            return externalId;
        }

        public string GetExternalObjectOriginalId(ExternalDataType data, int objectKey)
        {
            // Unlike GetExternalObjectId, this asks the drawing for the object's own external id.
            string externalId = string.Empty;
            CacheData drawValue = GetOrSetupNWCDrawing(data, false);
            if (drawValue != null && drawValue.drawing != null)
            {
                ulong lmvId = drawValue.getLmvId(objectKey);
                externalId = drawValue.drawing.GetObjectExternalId(lmvId);
            }

            return externalId;
        }

        public int GetObjectKey(ExternalDataType data, string originalExternalId)
        {
            // On a miss the id is mapped through the drawing, which creates the drawing if needed,
            // and looked up again; -1 means the drawing does not know the id.
            int key = -1;
            CacheData drawValue = GetOrSetupNWCDrawing(data, false);
            if (drawValue != null)
            {
                key = drawValue.getObjectKey(originalExternalId);
                if (key == -1)
                {
                    UpdateExternalIdsMapping(data, new List<string>() { originalExternalId }, null);
                    key = drawValue.getObjectKey(originalExternalId);
                }
            }

            return key;
        }

        public Dictionary<string, int> FindObjectKeys(ExternalDataType data, HashSet<string> originalExternalIds, string prevVersionLabel = null)
        {
            // Maps all ids first, which creates the drawing if needed, then keeps those that
            // received a key; ids without a key are written to the journal and left out.
            Dictionary<string, int> objectKeys = new Dictionary<string, int>();
            CacheData drawValue = GetOrSetupNWCDrawing(data, false);
            if (drawValue != null)
            {
                UpdateExternalIdsMapping(data, new List<string>(originalExternalIds), prevVersionLabel);
                foreach (string extId in originalExternalIds)
                {
                    int key = drawValue.getObjectKey(extId);
                    if (key != -1)
                    {
                        objectKeys.Add(extId, key);
                    }
                    else
                    {
                        CoordinationModelDBApplication.WriteJournalComment("BIM360ExternalDataTypeServer: Could not map external object id  " + extId + " to subelement key.");
                    }
                }
            }

            return objectKeys;
        }

        public Dictionary<string, ulong> FindLmvIds(ExternalDataType data, HashSet<string> originalExternalIds, string prevVersionLabel = null)
        {
            // Cached mappings for the label are used first and only the rest are asked of the
            // drawing; ids the drawing does not know are absent from the result.
            Dictionary<string, ulong> objExtIds2LmvIds = new Dictionary<string, ulong>();
            CacheData drawValue = GetOrSetupNWCDrawing(data, false);
            if (drawValue != null)
            {
                HashSet<string> unmappedExtIds = new HashSet<string>();
                foreach (string extId in originalExternalIds)
                {
                    ulong lmvId;
                    if (drawValue.getLmvId(extId, out lmvId, prevVersionLabel))
                    {
                        objExtIds2LmvIds[extId] = lmvId;
                    }
                    else
                    {
                        unmappedExtIds.Add(extId);
                    }
                }

                if (unmappedExtIds.Any())
                {
                    Dictionary<string, ulong> foundLmvIds = GetLmvIdsFromNavisDrawing(drawValue, unmappedExtIds, prevVersionLabel);
                    foundLmvIds.ToList().ForEach(e => objExtIds2LmvIds[e.Key] = e.Value);
                }
            }

            return objExtIds2LmvIds;
        }

        private Dictionary<string, ulong> GetLmvIdsFromNavisDrawing(CacheData cd, HashSet<string> externalIds, string prevVersionLabel = null)
        {
            // Uses the main drawing for an empty label, otherwise the label's drawing from
            // _drawingsDataCache; with no drawing the result is empty. Found pairs are cached in
            // the entry, and the time is always written to the journal.
            Dictionary<string, ulong> res = new Dictionary<string, ulong>();
            Stopwatch sw = Stopwatch.StartNew();

            NavisworksDrawing.NavisworksDrawing drawing = null;
            if (string.IsNullOrEmpty(prevVersionLabel))
            {
                drawing = cd.drawing;
            }
            else
            {
                string prevVerDataSource;
                if (cd.previousVersionsDataSources.TryGetValue(prevVersionLabel, out prevVerDataSource))
                {
                    drawing = _drawingsDataCache.GetData(prevVerDataSource);
                }
            }

            if (drawing != null)
            {
                IDictionary<string, ulong> idsMapping = new Dictionary<string, ulong>();
                drawing.GetExternalIdsMapping(externalIds.ToList(), ref idsMapping);
                foreach (var kvp in idsMapping)
                {
                    cd.addExtId2LmvIdMapping(kvp.Key, kvp.Value, prevVersionLabel);
                    res[kvp.Key] = kvp.Value;
                }
            }

            sw.Stop();
            CoordinationModelDBApplication.WriteJournalComment(string.Format("BIM360ExternalDataTypeServer: Time to build id mapping for {0} external ids : {1} seconds.", externalIds?.Count, sw.ElapsedMilliseconds / 1000));

            return res;
        }

        internal void UpdateExternalIdsMapping(string dataSource, Dictionary<string, ulong> mapExtIds2LmvIds, string prevVersionLabel = null)
        {
            // Only updates an existing entry and needs no drawing; it fills the external id to lmv
            // id caches that FindLmvIds reads, without assigning keys.
            CacheData cd = null;
            _loadedDrawings.TryGetValue(dataSource, out cd);
            if (cd != null)
            {
                foreach (var kvp in mapExtIds2LmvIds)
                {
                    cd.addExtId2LmvIdMapping(kvp.Key, kvp.Value, prevVersionLabel);
                }
            }
        }

        public void UpdateExternalIdsMapping(ExternalDataType data, IList<string> externalObjectIds, string prevVersionLabel = null)
        {
            // Assigns keys to external ids that have none by asking the main drawing, or the
            // labelled previous version's drawing, for their lmv ids. Keys from either drawing
            // share this entry's key maps, and ids the drawing does not return stay without a key.
            CacheData cd = GetOrSetupNWCDrawing(data);
            if (cd != null)
            {
                // Ids that already have a key are not asked again.
                IList<string> unmappedIds = externalObjectIds.Where(x => cd.getObjectKey(x) == -1).ToList();
                if (unmappedIds.Count > 0)
                {
                    Stopwatch sw = Stopwatch.StartNew();
                    IDictionary<string, ulong> idsMapping = new Dictionary<string, ulong>();
                    if (string.IsNullOrEmpty(prevVersionLabel))
                    {
                        if (cd.drawing != null)
                        {
                            cd.drawing.GetExternalIdsMapping(unmappedIds.ToList(), ref idsMapping);
                            foreach (var kvp in idsMapping)
                            {
                                cd.getOrAddIdMapping(kvp.Value, kvp.Key);
                            }
                        }
                    }
                    else
                    {
                        string prevVerDataSource;
                        if (cd.previousVersionsDataSources.TryGetValue(prevVersionLabel, out prevVerDataSource))
                        {
                            NavisworksDrawing.NavisworksDrawing prevVerDrawing = _drawingsDataCache.GetData(prevVerDataSource);
                            if (prevVerDrawing != null)
                            {
                                idsMapping = new Dictionary<string, ulong>();
                                prevVerDrawing.GetExternalIdsMapping(unmappedIds.ToList(), ref idsMapping);
                                foreach (var kvp in idsMapping)
                                {
                                    cd.getOrAddIdMapping(kvp.Value, kvp.Key);
                                }
                            }
                        }
                    }
                    sw.Stop();

                    CoordinationModelDBApplication.WriteJournalComment(string.Format("BIM360ExternalDataTypeServer: Time to build id mapping for {0} : {1} seconds.", unmappedIds?.Count, sw.ElapsedMilliseconds / 1000));
                }
            }
        }

        /// <summary>
        /// When external data source changes i.e. editing coordination model is selected from IBMBrowser (External Resources Browser),
        /// all cached information must be deleted. This means that we need to delete local copy (svf file associated with Navis drawing)
        /// and Navis drawing too (additional factor is if same source has many instances with different transforms in the same project
        /// context).
        /// These are addressed now in RemoveDataFromCache when file source changes.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="handleTypeId"></param>
        /// <param name="data"></param>
        public void DataUnloaded(Document doc, ElementId handleTypeId, ExternalDataType data)
        {
        }

        /// <summary>
        /// Note the difference here between create file source in BIM360 ExternalDataTypeServer and this one : here, just link instance must change transforms
        /// while in BIM ExternalDataTypeServer newly link instance must pick different source and new link instance is created.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="handleTypeId"></param>
        /// <param name="curData"></param>
        /// <param name="newData"></param>
        public void DataReloaded(Document doc, ElementId handleTypeId, ExternalDataType curData, ExternalDataType newData)
        {
            // A different DataSource forces a new drawing for newData; a rooted new source first
            // removes curData's cache, including its local copy, and always forces one. The same
            // source is updated to the latest data. Example: a cloud link reloaded with the same
            // source only updates, while switching to another cloud source builds the new drawing
            // and leaves the old entry cached.
            bool sameData = (curData.DataSource == newData.DataSource);
            bool forceNavisDrawRecreate = !sameData;

            if (PathUtilities.IsPathRooted(newData.DataSource))
            {
                RemoveDataFromCache(doc, curData);
                forceNavisDrawRecreate = true;
            }

            if (sameData)
            {
                // The result is not used here.
                UpdateToLatestExternalData(doc, handleTypeId, curData);
            }

            // In case user has changed Coordination Model displayed data source, the call chain ends up here with newData that has
            // original and destination (existing and new) attributes and we use this to create the new requested file data.
            if (forceNavisDrawRecreate)
            {
                // Builds the drawing now rather than at the next draw.
                GetOrSetupNWCDrawing(newData);
            }
        }

        public void UpdateOnDocumentOpened(Document doc)
        {
            // Sends usage data for every type of this server in the document, then rewrites a
            // rooted DataSource from a relative Path stored on the type so it is resolved against
            // the opened document. Each type is handled in its own try block, so one failure only
            // skips that type.
            IDictionary<ElementId, ExternalDataType> existingTypes = ExternalDataTypeManager.GetExternalDataTypes(doc, Id);
            foreach (KeyValuePair<ElementId, ExternalDataType> typePair in existingTypes)
            {
                try
                {
                    if (null == typePair.Value)
                    {
                        continue;
                    }

                    IDictionary<string, string> props = typePair.Value.GetPropertiesInformation();
                    Dictionary<string, string> ADPData = ADPUtils.ExtractAttributesFromExternalDataTypeProps(props, doc);
                    // Status is lookup only here, so a loaded type not drawn yet reports Loaded.
                    var status = BIM360ExternalDataTypeServer.GetBIM360ExternalDataTypeServer().GetStatus(doc, typePair.Key, typePair.Value);
                    ADPData[ADPUtils.GetCoordinationModalAttributeName("Status")] = status.ToString();
                    ADPData[ADPUtils.GetCoordinationModalAttributeName("DataSource")] = ADPUtils.HashAttribute(typePair.Value.DataSource);
                    ADPData[ADPUtils.GetCoordinationModalAttributeName("Guid")] = typePair.Value.Id.ToString();
                    ADPData[ADPUtils.GetCoordinationModalAttributeName("InstancesCount")] = ExternalDataTypeManager.GetInstancesOfExternalDataType(doc, typePair.Value).Count.ToString();
                    CoordinationModelADPAnalytics.Instance.CollectADPData("CoordModelTypeOnDocOpened", ADPData);

                    // For old version of the coordination model, we need to update the datasource to the one being created
                    // when the pointed model is local; This means to update the DataSource attribute to be an absolute path.
                    if (!PathUtilities.IsPathRooted(typePair.Value.DataSource))
                    {
                        continue;
                    }

                    string strRelPath;
                    props.TryGetValue(LinkProperties.Path.ToString(), out strRelPath);
                    // Example: a relative Path "models/a.ifc" is made absolute against the
                    // document's location; the type is updated only when the result differs, and
                    // its DisplayName becomes the new DataSource, "/" and the file name.
                    if(!string.IsNullOrEmpty(strRelPath) && !PathUtilities.IsPathRooted(strRelPath))
                    {
                        string newdatasrc = PathUtilities.MakeAbsolutePathFromDocument(doc, strRelPath);
                        if(newdatasrc != typePair.Value.DataSource)
                        {
                            typePair.Value.DataSource = PathUtilities.MakeAbsolutePathFromDocument(doc, strRelPath);
                            string modelName = Path.GetFileName(typePair.Value.DataSource);
                            typePair.Value.DisplayName = string.Format("{0}/{1}", typePair.Value.DataSource, modelName);
                            ExternalDataTypeManager.UpdateExternalDataTypeForLink(doc, typePair.Key, typePair.Value);
                        }
                    }
                }
                catch (Exception innerException)
                {
                    string errMsg = "Exception during external type update: \n" + innerException.Message;
                    Application.PostInHouseDbgWarn(errMsg, "Robin Vale", "2022/05/18");
                }
            }
        }

        /// <summary>
        /// Called when creating an ExternalDataType instance from source id string value.
        /// 
        /// Return an external resource.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="sourceId"></param>
        /// <returns></returns>
        public ExternalDataType CreateExternalDataTypeFromSourceId(Document doc, string sourceId)
        {
            // Source ids are treated as file paths and become local links owned by this server.
            ViewData viewData = CreateViewData(doc, sourceId);
            return CreateExternalDataInstanceFromDataSource(doc, _id, viewData);
        }
        /// <summary>
        /// Called when creating a ExternalDataType instance from source id string value.
        /// </summary>
        /// <returns></returns>
        public static ViewData CreateViewData(Document doc, string filePath)
        {
            // Local file link data: versions "-1", an empty display version and view name, the
            // path as given for the folder chain, the absolute path as DataSource, and PathType
            // "Absolute" or "Relative" by the given form. Project and item ids are not set here,
            // so the created type stores them as empty strings.
            string absoluteFilePath = PathUtilities.MakeAbsolutePathFromDocument(doc, filePath);
            string strSize = Utilities.GetFormattedFileSize(absoluteFilePath);

            ViewData viewData = new ViewData()
            {
                CurrentVersion = "-1",
                LatestVersion = "-1",

                DisplayVersion = "",
                ModelName = Path.GetFileName(filePath),
                ViewName = "",
                FolderChain = filePath,
                DataSource = absoluteFilePath,
                PathType = (PathUtilities.IsPathRooted(filePath))? "Absolute" : "Relative",
                Size = strSize,
                InstancesCount = 1
            };

            return viewData;
        }

        public void RemoveDataCache()
        {
            // Destroys every drawing held by an entry, clears all three caches, then destroys
            // drawings closed earlier by RemoveDataFromCache. Failures are reported and do not
            // stop the loops.
            if (_loadedDrawings != null)
            {
                foreach (var c in _loadedDrawings)
                {
                    var extData = c.Key;
                    var data = c.Value;
                    if (data != null && data.drawing != null)
                    {
                        try
                        {
                            data.drawing.Destroy();
                        }
                        catch (Exception e)
                        {
                            Application.PostInHouseDbgWarn(e.Message, "Dana Whitfield", "15-Jun-2022");
                        }
                        data.drawing = null;
                    }
                }
                _loadedDrawings.Clear();
                _drawingsDataCache.RemoveAllData();
                _cloudModelVersionsDataCache.RemoveAllData();
            }

            if (_drw2BeDestroyed != null)
            {
                foreach (var drw in _drw2BeDestroyed)
                {
                    try
                    {
                        drw.Destroy();
                    }
                    catch (Exception e)
                    {
                        Application.PostInHouseDbgWarn(e.Message, "Dana Whitfield", "15-Jun-2022");
                    }
                }

                _drw2BeDestroyed.Clear();
            }
        }

        /// <summary>
        /// This method is called when new link instance to coordination model is created. The following metadata is present
        /// on the ExternalDataType instance associated with this (for display purposes):
        /// - model name
        /// - model displayed version
        /// - view name
        /// - path to external resource; it's actually the path that mirrors folder structure of the model
        /// - relative/absolute path depending on where the model is
        /// - size of model
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="serverId"></param>
        /// <param name="viewData"></param>
        /// <returns></returns>
        public static ExternalDataType CreateExternalDataInstanceFromDataSource(Document doc, Guid serverId, ViewData viewData)
        {
            // Builds a new type with a fresh id from ViewData, or returns null when the data or
            // its DataSource is missing or any step throws, in which case the message goes to the
            // journal. The model view href and, for "Cloud" links, the object categories are
            // fetched synchronously, blocking until the service calls finish.
            ExternalDataType edt = null;

            if (viewData != null && !string.IsNullOrEmpty(viewData.DataSource))
            {
                try
                {
                    Dictionary<string, string> props = new Dictionary<string, string>();
                    // These literal keys equal the LinkProperties.ProjectId and ItemId names that
                    // the rest of the class reads.
                    props["ProjectId"] = viewData.ProjectId ?? "";
                    props["ItemId"] = viewData.ItemId ?? "";
                    props[LinkProperties.ModelName.ToString()] = viewData.ModelName ?? "";
                    props[LinkProperties.ViewName.ToString()] = viewData.ViewName ?? "";
                    props[LinkProperties.Path.ToString()] = viewData.FolderChain ?? "";
                    props[LinkProperties.PathType.ToString()] = viewData.PathType ?? "";
                    props[LinkProperties.Size.ToString()] = viewData.Size ?? "";

                    props[LinkProperties.Version.ToString()] = viewData.CurrentVersion ?? "";
                    props[LinkProperties.DisplayVersion.ToString()] = viewData.DisplayVersion ?? "";
                    props[LinkProperties.VersionUrn.ToString()] = viewData.VersionUrn ?? "";
                    props[LinkProperties.ProjectRegion.ToString()] = viewData.ProjectRegion ?? "";

                    // The modelView parameter is the href for the view in the model (derivative document model).
                    string modelView = Task.Run(async () => 
                        { string res = await Utils.GetModelViewVersionHref(viewData.ProjectId, viewData.ProjectRegion, viewData.VersionUrn, viewData.ViewName); return res; }).Result;
                    // Fetched for local links too, with whatever ids the ViewData holds.
                    props[LinkProperties.ModelViewUrl.ToString()] = modelView;

                    edt = new ExternalDataType(Guid.NewGuid(), serverId, props);
                    edt.DataSource = viewData.DataSource;

                    string modelViewDisplayString = GetLinkModelNameDisplayString(viewData.ModelName, viewData.ViewName);
                    // Example: folder chain "Hub/Proj", model "a.ifc" and view "3D" give
                    // "Hub/Proj/a.ifc (3D)".
                    edt.DisplayName = string.Format("{0}/{1}", viewData.FolderChain, modelViewDisplayString);

                    // Positioning 1 places the model by the project position; any other value uses
                    // the identity transform.
                    Transform positioning = viewData.Positioning == 1 ? GetProjectPositionTransform(doc) : Transform.Identity;
                    edt.SetInitialTransform(positioning);

                    HashSet<string> objCategories = null;
                    if (viewData.PathType == "Cloud")
                    {
                        // Fetch all External ids (to be used as Category names) from this model.
                        // Note that this is synchronous, and that might take a while if this is the first time we use this model.
                        objCategories = Task.Run(async () =>
                        {
                            // Goes through the registered server instance, so it needs that
                            // registration.
                            var res = await GetBIM360ExternalDataTypeServer().ModelViewObjects.GetOrCacheAllObjectCategories(
                                            viewData.ProjectId, viewData.ProjectRegion, viewData.ItemId, viewData.VersionUrn, viewData.DisplayVersion, viewData.ViewName);
                            return res;
                        }).Result;
                    }

                    // An empty or missing category set leaves the type without categories.
                    if (objCategories != null && objCategories.Count > 0)
                    {
                        edt.SetObjectCategories(objCategories.ToList());
                    }

                    #region Usage info
                    Dictionary<string, string> ADPData = ADPUtils.ExtractAttributesFromExternalDataTypeProps(props, doc);
                    CoordinationModelADPAnalytics.Instance.CollectADPData("CoordModelInstanceCreated", ADPData);
                    #endregion
                }
                catch (Exception ex)
                {
                    doc.Application.WriteJournalComment("BIM360ExternalDataType: " + ex.Message, true);
                    edt = null;
                }
            }

            return edt;
        }

        public static Transform GetProjectPositionTransform(Document doc)
        {
            // The translation by the negated east-west, north-south and elevation offsets applies
            // first, then the rotation by the negated angle about Z. Example: EastWest 10,
            // NorthSouth 0, Elevation 0 and Angle 90 degrees map the point (10, 5, 0) to (0, 5, 0)
            // and then to (5, 0, 0).
            ProjectPosition projectPosition = doc.ActiveProjectLocation.GetProjectPosition(XYZ.Zero);
            Transform transform = Transform.CreateRotation(XYZ.BasisZ, -projectPosition.Angle).Multiply(
                Transform.CreateTranslation(new XYZ(-projectPosition.EastWest, -projectPosition.NorthSouth, -projectPosition.Elevation)));

            return transform;
        }

        public static string GetLinkModelNameDisplayString(string modelName, string viewName)
        {
            // Example: "a.ifc" and "3D" give "a.ifc (3D)"; a blank view name gives just "a.ifc".
            string str = modelName;
            if (!string.IsNullOrWhiteSpace(viewName))
            {
                str = string.Format("{0} ({1})", modelName, viewName);
            }

            return str;
        }

        /// <summary>
        /// Update full path based on model's path in the project
        /// </summary>
        /// <param name="currFullPath">Full path : same as Path tag</param>
        /// <param name="newPathInProject">Path to the file within the project; contains ProjectName/SubFolderName/ModelFile</param>
        public static string UpdateFullPathWithPathInProject(string currFullPath, string newPathInProject)
        {
            // Returns a new path made of the first two segments of currFullPath followed by the
            // segments of newPathInProject, or null when an input is empty, currFullPath has fewer
            // than three segments, or the remaining segments already match. Example:
            // "A/B/Proj/Old/m.ifc" with "/Proj/New/m.ifc" gives "A/B/Proj/New/m.ifc".
            string strNewFullPath = null;
            if (!string.IsNullOrEmpty(currFullPath) && !string.IsNullOrEmpty(newPathInProject))
            {
                List<string> lPathFolders = newPathInProject.Split('/').ToList();
                // Drops empty segments such as the one a leading '/' produces, so "/Proj/New"
                // compares as Proj, New.
                for (int index = 0; index < lPathFolders.Count; index++)
                {
                    if (string.IsNullOrEmpty(lPathFolders[index]))
                    {
                        lPathFolders.RemoveAt(index);
                    }
                }

                List<string> newFolders = new List<string>();
                List<string> lFolders = currFullPath.Split('/').ToList();

                // The full path has minimum 3 entries
                if (lFolders.Count() >= 3)
                {
                    newFolders.Add(lFolders[0]);

                    // This token contains both 'container type' and 'hub id'
                    newFolders.Add(lFolders[1]);

                    // Remove first two tokens
                    lFolders.RemoveRange(0, 2);
                    // If the paths has changed, update and send back the new full path.
                    if (!lFolders.SequenceEqual(lPathFolders))
                    {
						newFolders = newFolders.Concat(lPathFolders).ToList();
                        strNewFullPath = string.Join("/", newFolders);
                    }
                }
                else
                {
                    Application.PostInHouseDbgWarn("BIM360ExternalDataTypeServer: Invalid item path!", "Dana Whitfield", "16-Nov-2023");
                }
            }

            return strNewFullPath;
        }
        #endregion

        #region Object Snaps
        /// <summary>
        /// Called when calculating snap points
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="view"></param>
        /// <param name="instanceId"></param>
        /// <param name="refPoint"></param>
        /// <param name="snapLines"></param>
        /// <param name="snapPoints"></param>
        public void AddObjectSnaps(Document doc, View view, ElementId instanceId, XYZ refPoint, ref List<XYZ> snapLines, ref List<XYZ> snapPoints)
        {
            // Works only for a DirectShape instance whose type has external data, a drawing and a
            // saved DrawInfo. Snap geometry comes back in model space and is mapped to world space
            // with the DirectShape's direct context transform. When useNWCEPick is true the
            // reference point and view directions are first moved into model space, and resulting
            // points outside an active 3D crop box are dropped, while lines are added unclipped.
            DirectShape ds = doc.GetElement(instanceId) as DirectShape;
            if (ds != null)
            {
                ExternalDataType data = ExternalDataTypeManager.GetExternalDataType(doc, ds.GetTypeId());
                if (data != null)
                {
                    var drawValue = GetOrSetupNWCDrawing(data, false);
                    if (drawValue != null && drawValue.drawing != null)
                    {
                        DrawInfo drawInf = drawValue.GetDrawInfo(doc, view, instanceId);
                        if (drawInf != null)
                        {
                            bool useNWCEPick = !UseNWCEPickForSnapPoints();
                            Transform directContextTransform = ds.GetDirectContextTransform();

                            List<XYZ> drawingSnapLines = null;
                            List<XYZ> drawingSnapPoints = null;

                            if (useNWCEPick == true)
                            {
                                // Snap points calculation with Pick : transform all data as required - for geometry and for pick point.
                                Transform containerInverse = directContextTransform.Inverse;
                                XYZ modelRefPoint = containerInverse.OfPoint(refPoint);
                                // The view direction is negated before being moved into model
                                // space.
                                XYZ dir = containerInverse.OfVector(-view.ViewDirection);
                                XYZ up = containerInverse.OfVector(view.UpDirection);

                                List<Plane> clipPlanes = new List<Plane>();
                                foreach (ClipPlane cp in drawInf.clipPlanes)
                                {
                                    // Clip planes are converted as stored, without the inverse
                                    // transform applied to the point and directions.
                                    clipPlanes.Add(Plane.CreateByNormalAndOrigin(cp.Normal, cp.Origin));
                                }

                                drawValue.drawing.GetSnaps(modelRefPoint, dir, up, clipPlanes, ref drawingSnapLines, ref drawingSnapPoints);
                            }
                            else
                            {
                                drawValue.drawing.GetSnaps(refPoint, drawInf.camera, drawInf.clipRect, drawInf.clipPlanes, ref drawingSnapLines, ref drawingSnapPoints);
                            }

                            int curSnapLinesCnt = drawingSnapLines.Count;
                            int curSnapPointsCnt = drawingSnapPoints.Count;

                            if (curSnapLinesCnt > 0 || curSnapPointsCnt > 0)
                            {
                                // Transform from model to world
                                for (int i = 0; i < curSnapLinesCnt; ++i)
                                {
                                    drawingSnapLines[i] = directContextTransform.OfPoint(drawingSnapLines[i]);
                                }

                                for (int i = 0; i < curSnapPointsCnt; ++i)
                                {
                                    drawingSnapPoints[i] = directContextTransform.OfPoint(drawingSnapPoints[i]);
                                }

                                if(useNWCEPick == true)
                                {
                                    // Cloud model domain is different so we need to clip in the Revit side.
                                    BoundingBoxXYZ _cropBox = null;
                                    // Only a 3D view with an active crop box clips points here;
                                    // other views keep all points.
                                    if (view is View3D && view.CropBoxActive)
                                    {
                                        _cropBox = view.CropBox;
                                    }

                                    foreach (XYZ pt in drawingSnapPoints)
                                    {
                                        // CropBox test .
                                        bool passesClipTest = true;

                                        if (_cropBox != null && !_cropBox.IsPointInside(pt))
                                        {
                                            passesClipTest = false;
                                        }

                                        if (passesClipTest == true)
                                            snapPoints.Add(pt);
                                    }

                                    snapLines.AddRange(drawingSnapLines);
                                }
                                else
                                {
                                    snapLines.AddRange(drawingSnapLines);
                                    snapPoints.AddRange(drawingSnapPoints);
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Called for mirroring when there is a point graphic or another element selected in the picture plane.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="view"></param>
        /// <param name="instanceId"></param>
        /// <param name="inPoint"></param>
        /// <param name="adjustedPoint"></param>
        /// <returns></returns>
        public bool AdjustLocalPointForMirroring(Document doc, View view, ElementId instanceId, XYZ inPoint, out XYZ adjustedPoint)
        {
            // The output starts as a copy of the input and stays so, with false returned, unless
            // the instance's transform has a reflection and a camera from the last Draw is
            // available. Then the point goes into the camera frame placed by that transform,
            // through the transform, back through the inverse of a copy whose X basis is negated,
            // and back out of the camera frame.
            bool success = false;
            adjustedPoint = new XYZ(inPoint.X, inPoint.Y, inPoint.Z);

            DirectShape ds = doc.GetElement(instanceId) as DirectShape;
            if (ds != null)
            {
                Transform tf = ds.GetDirectContextTransform();
                if (tf.HasReflection)
                {
                    Camera camera = null;

                    // Instances of this server's types are looked up by instance id, and the entry
                    // is taken from the registered server instance.
                    IDictionary<ElementId, ExternalDataType> dicSelDataType = ExternalDataTypeManager.GetExternalDataTypeInstances(doc, Id);
                    ExternalDataType data;
                    if (dicSelDataType.TryGetValue(instanceId, out data))
                    {
                        CacheData cd = BIM360ExternalDataTypeServer.GetBIM360ExternalDataTypeServer().GetOrSetupNWCDrawing(data, false);
                        if (cd != null && cd.drawing != null)
                        {
                            DrawInfo drawInf = cd.GetDrawInfo(doc, view, instanceId);
                            if (drawInf != null)
                            {
                                camera = drawInf.camera;
                            }
                        }
                    }

                    if (camera != null)
                    {
                        // Camera frame: origin at the eye, Y up, Z along the view direction and X
                        // = Z × Y.
                        Transform tfCamera = new Transform();
                        tfCamera.Origin = camera.EyePosition;
                        tfCamera.BasisY = camera.UpDirection;
                        tfCamera.BasisZ = camera.ViewDirection;
                        tfCamera.BasisX = tfCamera.BasisZ.CrossProduct(tfCamera.BasisY);

                        Transform tfCameraInContext = tf * tfCamera;


                        Transform tfSpinReflection = new Transform(tf);
                        // spin (i.e. rotation around y-axis) mirroring
                        tfSpinReflection.BasisX = -tfSpinReflection.BasisX;

                        adjustedPoint = tfCameraInContext.Inverse.OfPoint(adjustedPoint);
                        adjustedPoint = tf.OfPoint(adjustedPoint);
                        adjustedPoint = tfSpinReflection.Inverse.OfPoint(adjustedPoint);
                        adjustedPoint = tfCameraInContext.OfPoint(adjustedPoint);

                        success = true;
                    }
                }
            }

            return success;
        }

        public static bool UseNWCEPickForSnapPoints()
        {
            // True when either snap debug mode is set.
            bool useNWCEPick = (Application.IsDebugModeSet("ExternalDataSnapPointsFromPrimitives") == true || Application.IsDebugModeSet("ExternalDataSnapPointsFromNWCEPickBox") == true);

            return useNWCEPick;
        }
        #endregion

        // Access to the cached cloud model versions.
        private List<ForgeUtils.BIMVersion> GetCloudModelCachedVersions(string strProjectId, string strItemId)
        {
            // Thin accessors so the static GetAllVersionsForCloudCoordinationModel can reach the
            // instance cache.
            return _cloudModelVersionsDataCache.GetData(strProjectId, strItemId);
        }

        private void SetCloudModelCachedVersions(string strProjectId, string strItemId, List<ForgeUtils.BIMVersion> allVersions)
        {
            _cloudModelVersionsDataCache.SetData(strProjectId, strItemId, allVersions);
        }

        /// <summary>
        /// Returns the versions of a cloud coordination model, from the cache if available, otherwise
        /// queried from the service and then cached.
        /// </summary>
        /// <param name="strProjectId"></param>
        /// <param name="strItemId"></param>
        /// <param name="versions"></param>
        /// <returns></returns>
        public static QueryResult GetAllVersionsForCloudCoordinationModel(string strProjectId, string strItemId, out List<ForgeUtils.BIMVersion> versions)
        {
            // A cached list is returned with eOk; otherwise the versions are fetched synchronously
            // and cached only on eOk. On failure versions holds the empty list from
            // GetVersionsAsync.
            QueryResult retVal = QueryResult.eOk;

            List<ForgeUtils.BIMVersion> allVersions = GetBIM360ExternalDataTypeServer().GetCloudModelCachedVersions(strProjectId, strItemId);

            if (allVersions == null)
            {
                (QueryResult tmpResult, List<ForgeUtils.BIMVersion> versionsFromDM) = Task.Run(async () => { (QueryResult, List<ForgeUtils.BIMVersion>) ret = await GetVersionsAsync(strProjectId, strItemId); return ret; }).Result;
                allVersions = versionsFromDM;
                retVal = tmpResult;

                if (retVal == QueryResult.eOk)
                {
                    // Add it to cache
                    GetBIM360ExternalDataTypeServer().SetCloudModelCachedVersions(strProjectId, strItemId, allVersions);
                }
            }

            versions = allVersions;

            return retVal;
        }

        private static async Task<(QueryResult, List<ForgeUtils.BIMVersion>)> GetVersionsAsync(string strProjectId, string strItemId)
        {
            // HTTP 401 and 403 map to eUnauthorized, 404 to eNotFound, and other request failures
            // and any other exception to eUndefined; the list stays empty on failure.
            QueryResult retVal = QueryResult.eOk;

            LightboxCore.DM.Versions versions = null;
            List<ForgeUtils.BIMVersion> allVersions = new List<ForgeUtils.BIMVersion>();
            try
            {
                versions = await new LightboxCoreImpl.DMApiProxy(ForgeAddresses.Environment, Authenticator.GetToken).GetItemVersionsAsync(strProjectId, strItemId);
                List<LightboxCore.DM.VersionData> itemVersionsData = versions?.Data;

                allVersions = ForgeUtils.BIMVersion.GetItems(itemVersionsData);
            }
            catch (LightboxCoreImpl.ApiRequestException e)
            {
                switch ((int)e.StatusCode)
                {
                    case 401:
                    case 403:
                        retVal = QueryResult.eUnauthorized;
                        break;

                    case 404:
                        retVal = QueryResult.eNotFound;
                        break;

                    default:
                        retVal = QueryResult.eUndefined;
                        break;
                }
            }
            catch (Exception)
            {
                retVal = QueryResult.eUndefined;
            }

            return (retVal, allVersions);
        }

        /// <summary>
        /// Called from UI after DM api was called and reloads the data for a specific viewer/navis drawing.
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        public bool ForceReloadCloudLink(string src)
        {
            bool ret = false;

            // Finds the first entry whose DataSource matches ignoring case and builds a drawing
            // straight from that path, without the copy step, the create lock or a region; the
            // status becomes Success or Error and true means success. Without a match a debug
            // warning is posted and false returned.
            CacheData drawingData = _loadedDrawings.Where(e => string.Compare(src, e.Value.DataSource, true) == 0).Select(e => e.Value).FirstOrDefault();
            if (drawingData != null)
            {
                drawingData.drawing = NavisworksDrawing.NavisworksDrawing.Create(drawingData.DataSource);
                drawingData.DrawingStatus = (drawingData.drawing != null) ? DrawingCreateStatus.Success : DrawingCreateStatus.Error;
                ret = (drawingData.DrawingStatus == DrawingCreateStatus.Success);
            }
            else
            {
                Application.PostInHouseDbgWarn("Why do we try to reload a valid link ?", "Lee Harrow", "2023/04/07");
            }

            return ret;
        }

        /// <summary>
        /// Find all currently missing Cloud link local svf file name
        /// </summary>
        /// <returns></returns>
        public IEnumerable<string> GetMissingCloudLinks()
        {
            // The query is deferred, so it reads _loadedDrawings when enumerated; it lists
            // non-rooted sources whose creation ended in Error, not NotFound.
            var missingClouduLinksQuery = _loadedDrawings
                .Where(e => e.Value.DrawingStatus == DrawingCreateStatus.Error)
                .Select(e => e.Value.DataSource)
                .Where(e => PathUtilities.IsPathRooted(e) == false);

            return missingClouduLinksQuery;
        }

        /// <summary>
        /// Called from Draw API to get the local path to the new version data source if any.
        /// </summary>
        /// <param name="dataSource"></param>
        /// <param name="previousDisplayVersion"></param>
        /// <returns></returns>
        public string GetLocalPathToModelViewVersionFromCache(string dataSource, string previousDisplayVersion)
        {
            string ret = null;

            // Null when the source has no entry or the label has no path.
            lock (_prevVersionLock)
            {
                CacheData cacheData;
                if (_loadedDrawings.TryGetValue(dataSource, out cacheData) && cacheData != null)
                {
                    cacheData.previousVersionsDataSources.TryGetValue(previousDisplayVersion, out ret);
                }
            }

            return ret;
        }

        /// <summary>
        /// Register a previous coordination model version from a document
        /// </summary>
        /// <param name="dataSource"></param>
        /// <param name="previousDisplayVersion"></param>
        /// <param name="localPathToSvf"></param>
        public void AddLocalPathToModelViewVersionInCache(string dataSource, string previousDisplayVersion, string localPathToSvf)
        {
            // Records the label's svf path on an existing entry and queues the path for drawing
            // creation; missing arguments are reported and ignored, and a source without an entry
            // is ignored silently. A later call for the same label replaces the path.
            if (string.IsNullOrEmpty(dataSource))
            {
                Application.PostInHouseDbgWarn("Invalid data source for coordination model link.", "Lee Harrow", "2024/01/10");
                return;
            }

            if (string.IsNullOrEmpty(previousDisplayVersion))
            {
                Application.PostInHouseDbgWarn("Invalid version string for coordination model link.", "Lee Harrow", "2024/01/10");
                return;
            }

            if (string.IsNullOrEmpty(localPathToSvf))
            {
                Application.PostInHouseDbgWarn("Invalid local path for svf file.", "Lee Harrow", "2024/01/10");
                return;
            }

            lock (_prevVersionLock)
            {
                CacheData cacheData;
                if (_loadedDrawings.TryGetValue(dataSource, out cacheData) && cacheData != null)
                {
                    cacheData.previousVersionsDataSources[previousDisplayVersion] = localPathToSvf;
                    _drawingsDataCache.EnqueNavisDwgToCreate(localPathToSvf);
                }
            }
        }

        public bool CreateOrUpdateDrawingsForLocalSvfFiles()
        {
            // Drains the queue, reusing a cached drawing for a path or creating one from the svf
            // file, and stores it under the path. Returns true when anything was dequeued, even if
            // creation failed.
            bool res = false;

            string localPath;
            while(_drawingsDataCache.DequeueNavisDwgToCreate(out localPath) == true)
            {
                res = true;

                if (!string.IsNullOrEmpty(localPath))
                {
                    // Try to find Navis drawing first because this function is called
                    // mainly for existing Navis drawings that recently fetched their aditional
                    // versions from SVF files.
                    NavisworksDrawing.NavisworksDrawing nd = _drawingsDataCache.GetData(localPath);
                    if (nd == null)
                    {
                        // An svf path needs no copy, and the empty region records nothing in
                        // _dataSourcesRegions.
                        CreateNWCDrawingData(localPath, string.Empty, out nd);
                    }
                    if (nd != null)
                    {
                        _drawingsDataCache.AddData(localPath, nd);
                    }
                    else
                    {
                        Application.PostInHouseDbgWarn("Cannot create Navis drawing from local svf file.", "Lee Harrow", "2024/01/12");
                    }
                }
            }

            return res;
        }

        internal void CollectCoordinationModelDocStatistics(Document doc)
        {
            if (doc != null)
            {
                CoordinationModelDocStatistics cms = new CoordinationModelDocStatistics(doc);
                cms.ProcessAndSendADPData();
            }
        }
        /// <summary>
        /// Called after computing new versions for a given model.
        /// </summary>
        public void CollectChangedObjectsIdsMapping(string dataSource, Dictionary<string, ulong> mapExtIds2LmvIdsCurVer, string prevVersion, 
            Dictionary<string, ulong> mapExtIds2LmvIdsPrevVer)
        {
            // Queued and applied later by ProcessCollectedChangedObjectsIdsMapping.
            _changedObjectsIdMappingQueue.Enqueue(new ChangedObjectsIdMapping(dataSource, mapExtIds2LmvIdsCurVer, prevVersion, mapExtIds2LmvIdsPrevVer));
        }
        /// <summary>
        /// Applies the collected ids mappings of the changed objects to the loaded models.
        /// </summary>
        /// <returns></returns>
        public bool ProcessCollectedChangedObjectsIdsMapping()
        {
            // Applies each queued mapping to the current-version cache and to the previous
            // version's cache; mappings for sources without an entry are dropped. Returns true
            // when anything was dequeued.
            bool ret = false;

            ChangedObjectsIdMapping chObjsIdMapping;
            while(_changedObjectsIdMappingQueue.Dequeue(out chObjsIdMapping) == true)
            {
                ret = true;

                // Note that both current and prev version external ids might be the same for objects not changed.
                UpdateExternalIdsMapping(chObjsIdMapping.DataSource, chObjsIdMapping.IdMapCurVer);
                UpdateExternalIdsMapping(chObjsIdMapping.DataSource, chObjsIdMapping.IdMapPrevVer, chObjsIdMapping.PrevVersion);
            }

            return ret;
        }
        // Imports an exchange file as DirectShape elements.
        internal static void ImportFdx(Document doc, string exchangeFileUrn, string exchangeId)
        {
            // Imports the exchange as new DirectShape types without creating levels, with a fresh
            // ExternalDataGUID per import; only the element count is used, for the journal.
            if (doc == null || string.IsNullOrEmpty(exchangeFileUrn) || string.IsNullOrEmpty(exchangeId))
            {
                return;
            }

            Stopwatch sw = Stopwatch.StartNew();

            FDXImportOptions fdxImportOpt = new FDXImportOptions();
            fdxImportOpt.CreationMode = ElementCreationModeForImport.CreateNewDirectShapeTypes;
            fdxImportOpt.CreateLevels = false;
            fdxImportOpt.ExchangeId = exchangeId;
            fdxImportOpt.ExternalDataGUID = Guid.NewGuid();

            IList<ElementId> elems = doc.Import(exchangeFileUrn, fdxImportOpt);
            sw.Stop();

            CoordinationModelDBApplication.WriteJournalComment(string.Format("Coordination Model: Time to create {0} DirectShape elements: {1} seconds.", elems.Count, sw.ElapsedMilliseconds / 1000));
        }

        /// <summary>
        /// Simple functionality for getting the Region from the data source - needed for access to computed resources i.e. metadata.
        /// </summary>
        /// <param name="dataSource"></param>
        /// <returns></returns>
        public string GetRegionOfDataSource(string dataSource)
        {
            // Returns "" for a source without a root, and null when the root has no recorded
            // region, since TryGetValue resets its out value on a miss.
            string dataSourceRegion = string.Empty;
            
            string resourceRoot = GetResourceRootFromDataSource(dataSource);
            if (!string.IsNullOrEmpty(resourceRoot))
            {
                _dataSourcesRegions.TryGetValue(resourceRoot, out dataSourceRegion);
            }

            return dataSourceRegion;
        }

        private static string GetResourceRootFromDataSource(string dataSource)
        {
            // Cuts the source before the last "manifest", e.g. "root/v1/manifest/a.svf" gives
            // "root/v1/". Without "manifest", LastIndexOf gives -1 and Substring throws, and a
            // null source throws too; both are reported and "" is returned.
            string resourceRoot = "";
            try
            {
                // Used as key string in the dictionary _dataSourcesRegions
                resourceRoot = dataSource.Substring(0, dataSource.LastIndexOf("manifest"));
            }
            catch (Exception ex)
            {
                Application.PostInHouseDbgWarn(ex.Message, "Robin Vale", "2024/06/12");
            }
            return resourceRoot;
        }


        #region Object Category identification and usage in filter rules etc.
        /// <summary>
        /// Reads the view's DirectContext3D settings for the link type and turns them into lmv ids
        /// to hide and colours per lmv id. Category entries expand through the ModelViewObjects
        /// cache to every external id listed under them, element entries name one external id. The
        /// outputs are created before any check, so an early return leaves them empty.
        /// </summary>
        private void GetObjectsVisibilityGraphicsOverrides(
            Document doc, View view, ExternalDataType edt, ElementId instanceId,
            out HashSet<ulong> hiddenObjectsVGOverrides, out Dictionary<ulong, Color> objectsColorsVGOverrides)
        {
            // Object visibility
            hiddenObjectsVGOverrides = new HashSet<ulong>();
            objectsColorsVGOverrides = new Dictionary<ulong, Color>();

            // Extract all data from Revit'view settings
            Dictionary<string, ulong> dic = new Dictionary<string, ulong>();
            HashSet<string> intObjIds = new HashSet<string>();
            HashSet<string> intHiddenIds = new HashSet<string>();
            Dictionary< string, Color> intColoredIds = new Dictionary<string, Color>();

            if (doc == null || view == null || edt == null || ElementId.InvalidElementId == instanceId)
            {
                // Ignore invalid parameters
                return;
            }

            Element elem = doc.GetElement(instanceId);
            if (elem == null)
            {
                // Revit element not found in provided doc
                return;
            }

            DirectContext3DHandleOverrides mdho = view.GetDirectContext3DHandleOverrides();
            if (mdho == null)
            {
                // View DirectContext3D Overrides not found
                return;
            }

            // Get some settings for the link, so that settings for individual objects can be extracted
            DirectContext3DHandleSettings dhs = mdho.GetDirectContext3DHandleSettings(doc, elem.GetTypeId());
            if (dhs == null)
            {
                // No valid DirectContext3D Handle Settings
                return;
            }

            string strProjId = null;
            string strItemId = null;
            string strRegion = null;
            string strVersion = null; //< display version;
            string strViewName = null;

            // Get external data service's information
            IDictionary<string, string> dicProp = edt.GetPropertiesInformation();
            if (dicProp != null)
            {
                dicProp.TryGetValue(LinkProperties.ProjectId.ToString(), out strProjId);

                // Region is critical for model derivative api calls and for metadata requests.
                dicProp.TryGetValue(LinkProperties.ProjectRegion.ToString(), out strRegion);
                
                dicProp.TryGetValue(LinkProperties.DisplayVersion.ToString(), out strVersion);
                dicProp.TryGetValue(LinkProperties.ViewName.ToString(), out strViewName);
                dicProp.TryGetValue(LinkProperties.ItemId.ToString(), out strItemId);
            }

            // Object paths and visibility overrides retrieved from Revit
            IDictionary<DirectContext3DGraphicsData, DirectContext3DGraphicsSettings> mapObjectOverrides = dhs.GetAllDirectContext3DGraphicsSettings();
            
            if (mapObjectOverrides.Count > 0)
            {
                foreach (var go in mapObjectOverrides)
                {
                    DirectContext3DGraphicsData graphicsData = go.Key;
                    DirectContext3DGraphicsSettings gs = go.Value;

                    // Visibility
                    bool bObjectHidden = !gs.Visibility;

                    // Coloring
                    Color overrideColor = null;
                        
                    if (gs.Color != null && gs.Color.IsValid == true)
                    {
                        overrideColor = gs.Color;
                    }

                    if (bObjectHidden == true || overrideColor != null)
                    {
                        // A category entry hides or colours every object the cache lists under it.
                        // A single-element entry is hidden or coloured according to its own settings.
                        if (graphicsData.GraphicsType == DirectContext3DGraphicsType.eCategory)
                        {
                            // Only cached category contents are used; a category not in the cache
                            // contributes nothing.
                            HashSet<string> objExtIdInCat = ModelViewObjects.GetObjectExternalIdsInCategoryFromCache(strProjId, strRegion, strItemId, strVersion, strViewName, graphicsData.GraphicsId);

                            if (objExtIdInCat != null)
                            {
                                foreach (var objExtIdInCatQueryResult in objExtIdInCat)
                                {
                                    if (bObjectHidden == true)
                                    {
                                        intHiddenIds.Add(objExtIdInCatQueryResult);
                                    }
                                    // TryAdd keeps the first category colour for an object, while
                                    // an element entry below always overwrites, so an element's
                                    // own colour wins over any category colour whatever order the
                                    // entries come in.
                                    if (overrideColor != null)
                                    {
                                        // Remember the color for this object.
                                        intColoredIds.TryAdd(objExtIdInCatQueryResult, overrideColor);
                                    }

                                    intObjIds.Add(objExtIdInCatQueryResult);
                                }
                            }
                        }
                        else if(graphicsData.GraphicsType == DirectContext3DGraphicsType.eCategoryElement)
                        {
                            intObjIds.Add(graphicsData.GraphicsId);
                            if (bObjectHidden == true)
                            {
                                intHiddenIds.Add(graphicsData.GraphicsId);
                            }
                            if (overrideColor != null)
                            {
                                intColoredIds[graphicsData.GraphicsId] = overrideColor;
                            }
                        }
                    }
                }
            }

            // ...and pass them back to Navis in order to limit the impact on the performance of any draw calls
            if (intObjIds != null)
            {
                // Resolves the collected ids for the current version through the cache and then
                // the drawing; ids it cannot resolve are neither hidden nor coloured.
                dic = FindLmvIds(edt, intObjIds.ToHashSet());
            }

            // Translate External IDs to LMV ids so we can return them as hidden/colored object
            if (dic.Count > 0)
            {
                if (intHiddenIds.Count > 0)
                {
                    // Collect objects to hide
                    foreach (string key in intHiddenIds)
                    {
                        if (dic.TryGetValue(key, out ulong objId))
                        {
                            hiddenObjectsVGOverrides.Add(objId);
                        }
                    }
                }

                if (intColoredIds.Count > 0)
                {
                    // Collect objects to color
                    foreach (var colKvp in intColoredIds)
                    {
                        if (dic.TryGetValue(colKvp.Key, out ulong colObjId))
                        {
                            objectsColorsVGOverrides.Add(colObjId, colKvp.Value);
                        }
                    }
                }
            }
        }
        
        public string GetObjectCategory(ExternalDataType data, int objectKey)
        {
            // Finds the category of the object behind a key through its external id and the
            // ModelViewObjects cache for the type's project, item, display version and view.
            string objCat = string.Empty;

            if (data != null)
            {
                string strProjectId = null;
                string strProjRegion = null;
                string strDispVersion = null;
                string strViewName = null;
                string strItemId = null;

                // Get external data service's information
                IDictionary<string, string> props = data.GetPropertiesInformation();
                if (props != null)
                {
                    props.TryGetValue(LinkProperties.ProjectId.ToString(), out strProjectId);
                    props.TryGetValue(LinkProperties.ProjectRegion.ToString(), out strProjRegion);
                    props.TryGetValue(LinkProperties.DisplayVersion.ToString(), out strDispVersion);
                    props.TryGetValue(LinkProperties.ViewName.ToString(), out strViewName);
                    props.TryGetValue(LinkProperties.ItemId.ToString(), out strItemId);
                }

                string strExternalId = GetExternalObjectOriginalId(data, objectKey);

                objCat = ModelViewObjects.GetObjectCategory(strProjectId, strProjRegion, strItemId, strDispVersion, strViewName, strExternalId);
            }

            return objCat;
        }
        #endregion

        #region ModelView object visibility
        /// <summary>
        /// Type-level settings give visibility and colour; instance-level settings are read only
        /// when the type is visible and can only change visibility. A hidden result in
        /// reveal-hidden mode gets the reveal colour.
        /// </summary>
        private void GetInstanceVisibilityGraphicsOverrides(Document doc, View view, ElementId instanceId, out bool visible, out Color overrideColor)
        {
            // Instance visibility (i.e. hide/unhide)
            visible = true;
            
            // Instance color overrides
            overrideColor = null;

            if (doc == null || view == null || ElementId.InvalidElementId == instanceId)
            {
                // Ignore invalid parameters
                return;
            }

            Element elem = doc.GetElement(instanceId);
            if (elem == null)
            {
                // Revit element not found in provided doc
                return;
            }

            DirectContext3DHandleOverrides mdho = view.GetDirectContext3DHandleOverrides();
            if (mdho == null)
            {
                // View DirectContext3D Overrides not found
                return;
            }

            // Get some settings for the link type
            DirectContext3DHandleSettings hsType = mdho.GetDirectContext3DHandleSettings(doc, elem.GetTypeId());

            if (hsType != null)
            {
                // Check if there is a visibility override for this link type
                visible = hsType.Visibility;
                Color DHScolor = hsType.GetColor();

                // An invalid colour counts as no override.
                overrideColor = (DHScolor != null && DHScolor.IsValid == true) ? DHScolor : null;
            }

            if (visible == true)
            {
                // Check if there is a visibility override for this link instance
                DirectContext3DHandleSettings hsDirect = mdho.GetDirectContext3DHandleSettings(doc, elem.Id);
                if (hsDirect != null)
                {
                    visible = hsDirect.Visibility;
                }
            }

            if (visible == false)
            {
                // If element is not visible, but we have Revit view enabled the TemporaryHide, then we need to show it
                TemporaryViewModes tvm = view.TemporaryViewModes;
                if (tvm != null && tvm.RevealHiddenElements == true)
                {
                    overrideColor = Utilities.GetRevealHiddenElementsColor_AdjustedForBackground();
                }
            }
        }
        #endregion

        public void CacheSelectedRevitElementIds(ISet<ElementId> elemIds)
        {
            // A null set keeps the previous snapshot; otherwise a copy is stored, so later changes
            // to the caller's set have no effect.
            if(elemIds != null)
            {
                _selectedElementIds = new HashSet<ElementId>(elemIds);
            }
        }
    }
}
