/*
 * Shows a property window for the one selected Revit element and, in editable mode after the user
 * presses OK, writes changed values back to the element, its type and its materials. Execute
 * passes editable mode to the static ShowElementProperties entry point. That method checks the
 * selection, opens a manual transaction and brackets the work with the type-coding disable and
 * enable calls. The private overload fills one PropertyTable for the element, one for its type and
 * one per material with read-only computed rows plus collected parameters, then hands them to
 * ElementPropertiesForm. SetParameterValuesFromGrid later matches writable parameters to table
 * entries by definition name, and material tables are matched back by the order GetMaterialIds
 * returns.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;

using Ralvavan.Windows.Forms;

using A = Autodesk.Revit.DB.Architecture;

namespace AlviRia.Sigma.Integrations.Revit2020.ElementProperties
{
    /// <summary>
    /// With manual transaction mode Revit opens no transaction for the command, so
    /// ShowElementProperties starts and ends its own, and parameter Set calls need it.
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    [Autodesk.Revit.Attributes.Regeneration(Autodesk.Revit.Attributes.RegenerationOption.Manual)]
    class ElementPropertiesCommand : IExternalCommand
    {
        /// <summary>
        /// Revit entry point that always runs in editable mode, so the form is modal and confirmed
        /// edits are written back; message and elements are not used.
        /// </summary>
        public Autodesk.Revit.UI.Result Execute(Autodesk.Revit.UI.ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            return ElementPropertiesCommand.ShowElementProperties(commandData, false);
        }

        /// <summary>
        /// isReadOnly chooses between a modal editable dialog and a modeless view-only form.
        /// Returns Cancelled when the selection count isn't one and Failed after showing the
        /// message of any escaping exception. Otherwise it returns Succeeded, even when the user
        /// cancels the dialog, because the inner boolean result is ignored.
        /// </summary>
        internal static Autodesk.Revit.UI.Result ShowElementProperties(Autodesk.Revit.UI.ExternalCommandData commandData, bool isReadOnly)
        {
            try
            {
                // With no active document the resulting exception is caught by the outer handler
                // and reported as Failed.
                Document document = commandData.Application.ActiveUIDocument.Document;

                //  Make sure that this parameter is in all Revit Project files.
                RevitUtilities.RetrieveProjectParameters(document);

                //  Make sure only one element is selected.
                ICollection<ElementId> elementIds = commandData.Application.ActiveUIDocument.Selection.GetElementIds();

                // Zero or several selected elements both end here before any transaction is
                // started, so nothing has to be rolled back.
                if (elementIds.Count != 1)
                {
                    System.Windows.Forms.MessageBox.Show("Please select exactly one element in the model.", "Element Properties (Sigma)", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                    return Autodesk.Revit.UI.Result.Cancelled;
                }

                //  Create a transaction since this code may change parameter values of Revit Elements.
                Transaction transaction = new Transaction(document, "Show Element Properties");
                // The transaction is started before the dialog so that any parameter writes made
                // after OK belong to this one named undo step.
                transaction.Start();

                try
                {
                    // Disable and Enable are called as a pair around the dialog; if an exception
                    // occurs between them, Enable is skipped and the rollback path runs instead.
                    RevitUtilities.DisableTypeCoding(commandData.Application);

                    Element element = null;

                    // The collection holds exactly one id at this point, so the loop just extracts
                    // it. If GetElement returns null, no form is shown and the transaction commits
                    // with nothing changed.
                    foreach (ElementId id in elementIds)
                    {
                        element = document.GetElement(id);
                    }

                    if (element != null)
                    {
                        // The boolean result, true only after OK in editable mode, is discarded,
                        // and the transaction commits either way.
                        ElementPropertiesCommand.ShowElementProperties(commandData.Application, element, isReadOnly);
                    }


                    RevitUtilities.EnableTypeCoding(commandData.Application);

                    transaction.Commit();
                }
                catch (Exception)
                {
                    // Rethrowing after the rollback hands the error to the outer catch, which
                    // shows its message and returns Failed.
                    transaction.RollBack();
                    throw;
                }

                return Autodesk.Revit.UI.Result.Succeeded;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
                return Autodesk.Revit.UI.Result.Failed;
            }
        }

        /// <summary>
        /// Builds the tables, shows the form and, only in editable mode after OK, writes changes
        /// back. Returns true only in that case; read-only mode returns false as soon as the
        /// modeless form is shown.
        /// </summary>
        private static bool ShowElementProperties(Autodesk.Revit.UI.UIApplication uiApp, Element element, bool isReadOnly)
        {
            PropertyTable propertyTableElement = new PropertyTable("Element");

            // Category can be null for some elements, so an empty string is shown in its place.
            ElementPropertiesCommand.AddReadOnlyPropertyToTable(propertyTableElement, "General", "Category", element.Category == null ? "" : element.Category.Name);
            ElementPropertiesCommand.AddReadOnlyPropertyToTable(propertyTableElement, "General", "Id", element.Id.IntegerValue.ToString());
            ElementPropertiesCommand.AddReadOnlyPropertyToTable(propertyTableElement, "General", "Name", element.Name);
            // Type shows the .NET class name of the API object, for example Autodesk.Revit.DB.Wall
            // for a wall.
            ElementPropertiesCommand.AddReadOnlyPropertyToTable(propertyTableElement, "General", "Type", element.GetType().FullName);


            // Family, Host and room rows are added only for family instances; the Family row shows
            // the symbol's Name.
            FamilyInstance familyInstance = element as FamilyInstance;
            if (familyInstance != null)
            {
                ElementPropertiesCommand.AddReadOnlyPropertyToTable(propertyTableElement, "General", "Family", familyInstance.Symbol == null ? "" : familyInstance.Symbol.Name);
                ElementPropertiesCommand.AddReadOnlyPropertyToTable(propertyTableElement, "General", "Host", familyInstance.Host == null ? "" : familyInstance.Host.Name);
                
                // sometimes errors are thrown here:
                // Autodesk.Revit.Exceptions.InvalidOperationException: Can't get the target space : targetFaceIndex
                try
                {
                    // Each room lookup has its own empty catch, so an exception from one property
                    // skips only that row and the remaining rows are still added.
                    if (familyInstance.Room != null)
                        ElementPropertiesCommand.AddReadOnlyPropertyToTable(propertyTableElement, "General", "Room", familyInstance.Room.Name);
                }
                catch { }
                try
                {
                    if (familyInstance.FromRoom != null)
                        ElementPropertiesCommand.AddReadOnlyPropertyToTable(propertyTableElement, "General", "FromRoom", familyInstance.FromRoom.Name);
                }
                catch { }
                try
                {
                    if (familyInstance.ToRoom != null)
                        ElementPropertiesCommand.AddReadOnlyPropertyToTable(propertyTableElement, "General", "ToRoom", familyInstance.ToRoom.Name);
                }
                catch { }
            }

            // The Direction row is added only when the helper returns something other than
            // Unknown.
            RevitUtilities.ElementDirection rDirection = RevitUtilities.GetDirectionForElement(uiApp.ActiveUIDocument.Document, element);
            if (rDirection != RevitUtilities.ElementDirection.Unknown)
                ElementPropertiesCommand.AddReadOnlyPropertyToTable(propertyTableElement, "General", "Direction", rDirection.ToString());

            // For rooms, two text rows are built from the room's boundary loops, using the
            // boundary location set for rooms in the document's area and volume settings.
            A.Room revitRoom = element as A.Room;

            if (revitRoom != null)
            {
                StringBuilder sb = new StringBuilder();

                AreaVolumeSettings avSettings = AreaVolumeSettings.GetAreaVolumeSettings(element.Document);
                SpatialElementBoundaryOptions boundary_Options = new SpatialElementBoundaryOptions();
                boundary_Options.SpatialElementBoundaryLocation = avSettings.GetSpatialElementBoundaryLocation(SpatialElementType.Room);

                // The Boundaries row lists each bounding element as "Name Id", separated by ", ".
                // It skips segments with no or an invalid element id, and ids that resolve to no
                // element. For example, walls "Basic Wall" 101 and 102 give "Basic Wall 101, Basic
                // Wall 102". An element that bounds several segments appears once per segment.
                foreach (IList<BoundarySegment> list in revitRoom.GetBoundarySegments(boundary_Options))
                {
                    foreach (BoundarySegment boundarySegment in list)
                    {
                        if (boundarySegment.ElementId == null || boundarySegment.ElementId == ElementId.InvalidElementId) continue;
                        Element param = uiApp.ActiveUIDocument.Document.GetElement(boundarySegment.ElementId);
                        if (param == null)
                        {
                            continue;
                        }
                        if (sb.Length != 0) sb.AppendFormat(", ");

                        sb.AppendFormat("{0} {1}", param.Name, param.Id.IntegerValue);
                    }
                }

                ElementPropertiesCommand.AddReadOnlyPropertyToTable(propertyTableElement, "General", "Boundaries", sb.ToString());

                sb = new StringBuilder();

                // Segments are fetched again for the Walls row. The loop index plus one gives the
                // loop number, and wallNo_Lines, reset for each loop, numbers the resolved
                // segments within it. So "Neighbour 2:3" is the third resolved segment of the
                // second loop.
                IList<IList<BoundarySegment>> lists = revitRoom.GetBoundarySegments(boundary_Options);

                int wallNo_Lines = 0;

                foreach (IList<BoundarySegment> list in lists)
                {
                    wallNo_Lines = 0;

                    foreach (BoundarySegment boundarySegment in list)
                    {
                        // Segments whose element can't be resolved are skipped and don't advance
                        // the numbering.
                        Element param = uiApp.ActiveUIDocument.Document.GetElement(boundarySegment.ElementId);

                        if (param == null)
                        {
                            continue;
                        }

                        // The length stays 0 when the segment has no curve; Revit's internal
                        // lengths are in feet and are converted to metres before printing.
                        double centrelineLength_InFeet = 0;

                        Curve curve = boundarySegment.GetCurve();

                        if (curve != null)
                            centrelineLength_InFeet = curve.Length;

                        wallNo_Lines++;

                        sb.AppendFormat("Neighbour {0}:{1} {2} has {3} m adjacent to room.\n", lists.IndexOf(list) + 1, wallNo_Lines, param == null ? "(null)" : param.Name,
                                                                                                Calculator.ConvertRevitQuantityToRealQuantity(centrelineLength_InFeet, DisplayUnitType.DUT_METERS));

                        // For walls, a second line gives the wall's whole location-curve length
                        // and its computed area in metres and square metres. These can exceed the
                        // adjacent segment length when the wall also bounds other spaces.
                        if (param is Wall)
                        {
                            Wall wall = param as Wall;
                            Parameter parameter = wall.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED);

                            double parameterValue = parameter.AsDouble();

                            LocationCurve locationCurve = wall.Location as LocationCurve;

                            double curveLength = locationCurve.Curve.Length;

                            curveLength = Calculator.ConvertRevitQuantityToRealQuantity(curveLength, DisplayUnitType.DUT_METERS);
                            parameterValue = Calculator.ConvertRevitQuantityToRealQuantity(parameterValue, DisplayUnitType.DUT_SQUARE_METERS);

                            sb.AppendFormat("This wall has a total length and area of {0} m and {1} m2.\n", curveLength, parameterValue);
                        }
                    }
                }

                ElementPropertiesCommand.AddReadOnlyPropertyToTable(propertyTableElement, "General", "Walls", sb.ToString());
            }

            // For curtain systems, the area sums the solids in the fine-detail geometry, each
            // adding half its surface area converted to square metres. For example, a solid with
            // 20 ft² of surface adds 10 ft², about 0.929 m².
            CurtainSystem curtainSystem = element as CurtainSystem;

            if (curtainSystem != null)
            {
                Options opts = uiApp.Application.Create.NewGeometryOptions();

                opts.DetailLevel = ViewDetailLevel.Fine;
                opts.ComputeReferences = true;

                double curtainArea = 0;

                GeometryElement geoElement = element.get_Geometry(opts);
                
                IEnumerator<GeometryObject> geoObjectsEnumerator = geoElement.GetEnumerator();
                geoObjectsEnumerator.Reset();

                // Current is read only after each MoveNext, so every geometry object is visited.
                if (geoElement != null)
                {
                    while (geoObjectsEnumerator.MoveNext())
                    {
                        GeometryObject obj = geoObjectsEnumerator.Current;
                        Solid obj2 = obj as Solid;

                        if (obj2 != null)
                            curtainArea += Calculator.ConvertRevitQuantityToRealQuantity(obj2.SurfaceArea / 2, DisplayUnitType.DUT_SQUARE_METERS);
                    }
                }

                // A zero total, for example when the geometry holds no solids, adds no Area row.
                if (curtainArea != 0)
                    ElementPropertiesCommand.AddReadOnlyPropertyToTable(propertyTableElement, "Geometry", "Area", string.Format("{0:0.####} m2", curtainArea));
            }

            // For elements whose category id equals this built-in value, a Length row sums the
            // lengths of Line objects found directly in the geometry. The total uses the project's
            // display length unit rather than fixed metres. Other curve types are not counted, and
            // the row is added even when the total is 0, unlike the area row.
            if (element.Category != null && element.Category.Id.IntegerValue == -2001330)
            {
                Options opt = uiApp.Application.Create.NewGeometryOptions();

                opt.DetailLevel = ViewDetailLevel.Fine;
                opt.ComputeReferences = true;

                double curtainLength = 0;

                GeometryElement geometryElement = element.get_Geometry(opt);

                // The unit is read from the project's length format options, and the helper
                // supplies the unit name appended to the value.
                DisplayUnitType rDisplayUnitType = uiApp.ActiveUIDocument.Document.GetUnits().GetFormatOptions(UnitType.UT_Length).DisplayUnits;

                IEnumerator<GeometryObject> geoObjectsEnumerator = geometryElement.GetEnumerator();
                geoObjectsEnumerator.Reset();

                if (geometryElement != null)
                {
                    while (geoObjectsEnumerator.MoveNext())
                    {
                        GeometryObject obj = geoObjectsEnumerator.Current;

                        Line line = obj as Line;

                        if (line != null)
                        {
                            curtainLength += Calculator.ConvertRevitQuantityToRealQuantity(line.Length, rDisplayUnitType);
                        }
                    }
                }

                ElementPropertiesCommand.AddReadOnlyPropertyToTable(propertyTableElement, "Geometry", "Length", string.Format("{0:0.####} {1}", curtainLength, RevitUtilities.GetFriendlyDisplayUnitTypeName(rDisplayUnitType)));
            }

            // Element parameters go into the same table as the computed rows, and
            // SetParameterValuesFromGrid later reads this table by parameter definition name.
            RevitUtilities.CollectParameters(element.Parameters, propertyTableElement);


            //  Get any 'Element Type' properties
            ElementType eType = element.Document.GetElement(element.GetTypeId()) as ElementType;

            PropertyTable propertyTableObjectType = new PropertyTable("ObjectType");

            // An element without a resolvable type leaves the ObjectType table empty, and that
            // table is then never written back.
            if (eType != null)
            {
                ElementPropertiesCommand.AddReadOnlyPropertyToTable(propertyTableObjectType, "General", "Name", eType.Name);

                RevitUtilities.CollectParameters(eType.Parameters, propertyTableObjectType);
            }

            //  Get any material properties
            List<RevitMaterial> elementMaterials = new List<RevitMaterial>();

            // One RevitMaterial is built per id that resolves to a Material; the write-back loop
            // skips the same ids, so positions in elementMaterials line up with the materials
            // found there.
            foreach (ElementId materialClassId in element.GetMaterialIds(false))
            {
                Material material = element.Document.GetElement(materialClassId) as Material;

                if (material != null)
                {
                    RevitMaterial revitMaterial = new RevitMaterial(material.Name);

                    // Area uses the project's area display unit, and volume uses the volume
                    // display unit; dutArea is reused for the volume unit.
                    double matArea = element.GetMaterialArea(materialClassId, false);
                    DisplayUnitType dutArea = uiApp.ActiveUIDocument.Document.GetUnits().GetFormatOptions(UnitType.UT_Area).DisplayUnits;

                    string areaString = string.Format("{0:0.####} {1}", Calculator.ConvertRevitQuantityToRealQuantity(matArea, dutArea), RevitUtilities.GetFriendlyDisplayUnitTypeName(dutArea));
                    ElementPropertiesCommand.AddReadOnlyPropertyToTable(revitMaterial.Properties, "Geometry", "Area", areaString);

                    double matVolume = element.GetMaterialVolume(materialClassId);
                    dutArea = uiApp.ActiveUIDocument.Document.GetUnits().GetFormatOptions(UnitType.UT_Volume).DisplayUnits;

                    string volString = string.Format("{0:0.####} {1}", Calculator.ConvertRevitQuantityToRealQuantity(matVolume, dutArea), RevitUtilities.GetFriendlyDisplayUnitTypeName(dutArea));

                    ElementPropertiesCommand.AddReadOnlyPropertyToTable(revitMaterial.Properties, "Geometry", "Volume", volString);

                    RevitUtilities.CollectParameters(material.Parameters, revitMaterial.Properties);

                    elementMaterials.Add(revitMaterial);
                }
            }

            ElementPropertiesForm elementPropertiesForm = new ElementPropertiesForm(propertyTableElement, propertyTableObjectType, elementMaterials);
            elementPropertiesForm.Text = string.Format("Element Properties - {0}", element.Name);

            // In read-only mode OK is disabled and the form is shown modeless and topmost. The
            // method returns at once and nothing is written back, and the caller commits its
            // transaction while the form may still be open.
            if (isReadOnly)
            {
                elementPropertiesForm.DisableOkButton();
                elementPropertiesForm.TopMost = true;
                elementPropertiesForm.Show();
                return false;
            }
            else
            {
                // ShowDialog blocks until the form closes; only OK triggers the write-back, and
                // any other result falls through to return false.
                if (elementPropertiesForm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    //  Check all of the element parameters for any changed properties and save the new values.
                    ElementPropertiesCommand.SetParameterValuesFromGrid(element.Parameters, propertyTableElement);

                    if (eType != null)
                        ElementPropertiesCommand.SetParameterValuesFromGrid(eType.Parameters, propertyTableObjectType);

                    int elementMaterialNo = 0;

                    // Material ids are enumerated again and matched to elementMaterials by
                    // position, so this relies on GetMaterialIds returning the same ids in the
                    // same order as when the tables were built.
                    foreach (ElementId materialClassId in element.GetMaterialIds(false))
                    {
                        Material material = element.Document.GetElement(materialClassId) as Material;

                        if (material != null)
                        {
                            ElementPropertiesCommand.SetParameterValuesFromGrid(material.Parameters, elementMaterials[elementMaterialNo].Properties);
                            elementMaterialNo++;
                        }
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Make a property is lock and useable in standard PropertyGrid. Set default value.
        /// </summary>
        /// <param name="category">Category property.</param>
        /// <param name="name">Name property.</param>
        /// <param name="value">Value property.</param>
        /// <returns>Return build property.</returns>
        private static PropertySpec AddReadOnlyPropertyToTable(PropertyTable propertyTable, string category, string name, string value)
        {
            //  Make a property is lock and useable in standard PropertyGrid.
            PropertySpec ps = new PropertySpec(name, typeof(string));
            // Every computed row is a string property with the given category, so rows group under
            // headings such as "General" or "Geometry" in the grid.
            ps.Category = category;
            // ReadOnlyAttribute.Yes lets the grid display the row while refusing edits to it.
            ps.Attributes = new Attribute[] { ReadOnlyAttribute.Yes };
            // The value is used both as the spec's default and, below, as the table's current
            // value, so the row shows it on first display.
            ps.DefaultValue = value;

            //  Add to Property list.
            propertyTable.Properties.Add(ps);

            //  Add to Property Value.
            propertyTable[name] = ps.DefaultValue;

            return ps;
        }

        /// <summary>
        /// For each writable parameter, the table entry with the parameter's definition name is
        /// read, and a null entry is skipped. Parameters sharing a definition name read the same
        /// entry. A value is written only when it differs from the parameter's current value, so
        /// unchanged parameters are left untouched.
        /// </summary>
        private static void SetParameterValuesFromGrid(Autodesk.Revit.DB.ParameterSet parameters, PropertyTable propertyTable)
        {
            System.Globalization.CultureInfo enUs = new System.Globalization.CultureInfo("en-us");

            foreach (Autodesk.Revit.DB.Parameter p in parameters)
            {
                if (!p.IsReadOnly)
                {
                    object o = propertyTable[p.Definition.Name];

                    if (o != null)
                    {
                        //  A bool will be returned if it was represented as a bool in the Grid.
                        //  Any other data type in the Data Grid will be a string.

                        if (o is bool)
                        {
                            // A checked box gives true and so 1; comparing with AsInteger means a
                            // Yes/No parameter that is already 1 is not set again.
                            int i = (bool)o ? 1 : 0;

                            //  Don't do anything if the data against the Revit element has not changed.
                            if (i != p.AsInteger())
                                p.Set(i);
                        }
                        else
                        {
                            string newValue = (string)o;

                            switch (p.StorageType)
                            {
                                // Text parameters are compared and set as raw strings with no unit
                                // handling.
                                case StorageType.String:
                                    //  Don't do anything if the data against the Revit element has not changed.
                                    if (p.AsString() != newValue)
                                        p.Set(newValue);
                                    break;

                                // For other storage types the text is compared with the formatted
                                // display string, such as "3000 mm" against AsValueString, and
                                // written through SetValueString, which parses it as a display
                                // value.
                                default:
                                    //  Don't do anything if the data against the Revit element has not changed.
                                    if (p.AsValueString() != newValue)
                                        p.SetValueString(newValue);
                                    break;
                            }
                        }
                    }
                }
            }
        }
    }
}
