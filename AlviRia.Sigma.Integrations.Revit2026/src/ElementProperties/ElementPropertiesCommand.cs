/*
 * Shows the properties of the one selected Revit element in a property grid dialog and, after OK,
 * writes edited values back into the model. The public entry validates the selection, opens a
 * transaction, switches type coding off around the work and hands the element to the private
 * overload. That overload fills one PropertyTable for the element (computed read-only rows plus
 * its parameters), one for its type and one per material, then shows the form. After OK in
 * editable mode, SetParameterValuesFromGrid pushes each table back into the matching writable
 * parameters by definition name, inside the caller's still-open transaction.
 */
#region Namespaces
using System;
using System.Text;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Globalization;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using Ralvavan.Windows.Forms;
using AlviRia.Sigma.Utilities;
using AlviRia.Sigma.Connector;
#endregion

namespace AlviRia.Sigma.Integrations.Revit2026.ElementProperties
{
    /// <summary>
    /// Manual transaction mode means Revit opens no transaction for this command, which is why
    /// ShowElementProperties starts and commits its own around every parameter write.
    /// </summary>
    [TransactionAttribute(TransactionMode.Manual), RegenerationAttribute(RegenerationOption.Manual)]
    class ElementPropertiesCommand : IExternalCommand
    {
        #region IExternalCommand Members Implementation

        /// <summary>
        /// Revit's entry point; it always runs the editable variant by passing false for
        /// isReadOnly.
        /// </summary>
        public Result Execute(ExternalCommandData commandData,
          ref string message, ElementSet elements)
        {
            return ShowElementProperties(commandData, false);
        }

        #endregion

        #region Main Implementation

        /// <summary>
        /// Returns Cancelled when the selection is not exactly one element, Failed after any
        /// exception (its message is shown in a box), and Succeeded otherwise, including when the
        /// user cancels the dialog, since the inner overload's bool result is not used here.
        /// </summary>
        internal static Result ShowElementProperties(ExternalCommandData commandData, bool isReadOnly)
        {
            try
            {
                Document doc = commandData.Application.ActiveUIDocument.Document;
                // This runs before the selection check, so it happens even when the command then
                // cancels.
                RevitUtilities.RetrieveProjectParameters(doc);

                // Check selection.
                ICollection<ElementId> selectedIds = commandData.Application.ActiveUIDocument.Selection.GetElementIds();

                // Zero or several selected ids end the command here, before any transaction is
                // started.
                if (selectedIds.Count != 1)
                {
                    MessageBox.Show("Please select exactly one element in the model.", "Element Properties (Sigma)", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return Result.Cancelled;
                }

                // Important: The methods in the utility classes may add elements to the database as part of updating shared parameter values, so we need to do all our work within a transaction.
                Transaction t = new Transaction(doc, "Show Element Properties");
                t.Start();
                try
                {
                    // Type coding stays off for the whole dialog session and is switched back on
                    // in both the success path and the catch block, so an exception cannot leave
                    // it disabled.
                    RevitUtilities.DisableTypeCoding(commandData.Application);

                    Element element = null;
                    // With the count checked as one, the loop only picks that single id; if
                    // GetElement returns null no dialog appears but the empty transaction still
                    // commits.
                    foreach (ElementId id in selectedIds)
                    {
                        element = doc.GetElement(id);
                    }

                    if (element != null)
                        ShowElementProperties(commandData.Application, element, isReadOnly);

                    // Re-enabled before Commit, so it is back on whether or not the commit
                    // succeeds.
                    RevitUtilities.EnableTypeCoding(commandData.Application);

                    t.Commit();
                }
                catch (Exception e)
                {
                    // Rolling back discards any parameter writes and added elements from this
                    // session; the rethrow sends the error to the outer handler, which shows it
                    // and returns Failed.
                    t.RollBack();
                    RevitUtilities.EnableTypeCoding(commandData.Application);
                    throw;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                return Result.Failed;
            }
            return Result.Succeeded;
        }

        /// <summary>
        /// Builds the element, type and material tables, shows the form, and returns true only when
        /// OK was pressed and the values were written back.
        /// </summary>
        private static bool ShowElementProperties(UIApplication uiApp, Element element, bool isReadOnly)
        {
            // Set up the property tables with all the element properties.
            PropertyTable propertyTable = new PropertyTable("Element");
            // Elements without a category get an empty Category row instead of a null dereference.
            AddReadOnlyPropertyToTable(propertyTable, "General", "Category", element.Category == null ? "" : element.Category.Name);
            // ElementId.Value is the 64-bit id, shown as plain text.
            AddReadOnlyPropertyToTable(propertyTable, "General", "Id", element.Id.Value.ToString());
            AddReadOnlyPropertyToTable(propertyTable, "General", "Name", element.Name);
            AddReadOnlyPropertyToTable(propertyTable, "General", "Type", element.GetType().FullName);

            FamilyInstance familyInstance = element as FamilyInstance;
            if (familyInstance != null)
            {
                AddReadOnlyPropertyToTable(propertyTable, "General", "Family", familyInstance.Symbol == null ? "" : familyInstance.Symbol.Name);
                AddReadOnlyPropertyToTable(propertyTable, "General", "Host", familyInstance.Host == null ? "" : familyInstance.Host.Name);
                // Reading these room properties is wrapped in empty catches, so a throwing
                // property or a null room simply omits that row.
                try { if (familyInstance.Room != null) AddReadOnlyPropertyToTable(propertyTable, "General", "Room", familyInstance.Room.Name); } catch { }
                try { if (familyInstance.FromRoom != null) AddReadOnlyPropertyToTable(propertyTable, "General", "FromRoom", familyInstance.FromRoom.Name); } catch { }
                try { if (familyInstance.ToRoom != null) AddReadOnlyPropertyToTable(propertyTable, "General", "ToRoom", familyInstance.ToRoom.Name); } catch { }
            }

            // The Direction row appears only when the utility resolves a direction other than
            // Unknown.
            RevitUtilities.ElementDirection dir = RevitUtilities.GetDirectionForElement(uiApp.ActiveUIDocument.Document, element);
            if (dir != RevitUtilities.ElementDirection.Unknown)
            {
                AddReadOnlyPropertyToTable(propertyTable, "General", "Direction", dir.ToString());
            }

            Room room = element as Room;
            if (room != null)
            {
                // First pass: a comma-separated "Name Id" list of boundary elements, e.g. "Wall A
                // 101, Wall B 102"; invalid ids and ids that resolve to no element are skipped.
                StringBuilder roomBoundaries = new StringBuilder();
                // Determine room boundaries
                AreaVolumeSettings areaVolSettings = AreaVolumeSettings.GetAreaVolumeSettings(element.Document);
                SpatialElementBoundaryOptions spatialElementBoundaryOptions = new SpatialElementBoundaryOptions();
                // Boundary location is read from the project's area/volume settings for rooms, so
                // the segments follow the same rule the document uses to compute rooms.
                spatialElementBoundaryOptions.SpatialElementBoundaryLocation = areaVolSettings.GetSpatialElementBoundaryLocation(SpatialElementType.Room);
                foreach (IList<BoundarySegment> boundarySegmentList in room.GetBoundarySegments(spatialElementBoundaryOptions))
                {
                    foreach (BoundarySegment boundarySegment in boundarySegmentList)
                    {
                        if (boundarySegment.ElementId != null && boundarySegment.ElementId != ElementId.InvalidElementId)
                        {
                            Element boundaryElement = uiApp.ActiveUIDocument.Document.GetElement(boundarySegment.ElementId);
                            if (boundaryElement != null)
                            {
                                if (roomBoundaries.Length != 0)
                                {
                                    roomBoundaries.AppendFormat(", ");
                                }
                                roomBoundaries.AppendFormat("{0} {1}", boundaryElement.Name, boundaryElement.Id.Value);
                            }
                        }
                    }
                }
                AddReadOnlyPropertyToTable(propertyTable, "General", "Boundaries", roomBoundaries.ToString());

                // For each room boundary, determine external walls and their surface area and length
                roomBoundaries = new StringBuilder();
                int roomBoundaryCount = 0;
                // Second pass over the same boundaries: each outer list is one boundary loop,
                // numbered from 1 by roomBoundaryCount.
                IList<IList<BoundarySegment>> roomBoundarySegmentList = room.GetBoundarySegments(spatialElementBoundaryOptions);
                foreach (IList<BoundarySegment> boundarySegmentList in roomBoundarySegmentList)
                {
                    roomBoundaryCount++;
                    // boundaryIndex counts only segments whose element resolves, so "Neighbour
                    // 1:3" is the third resolved segment of the first loop.
                    int boundaryIndex = 0;
                    foreach (BoundarySegment boundarySegment in boundarySegmentList)
                    {
                        Element boundaryElement = uiApp.ActiveUIDocument.Document.GetElement(boundarySegment.ElementId);
                        if (boundaryElement != null)
                        {
                            double length = 0.0;
                            // The segment curve gives the length shared with the room; a missing
                            // curve leaves it at 0, and the internal value is converted to meters.
                            Curve curve = boundarySegment.GetCurve();
                            if (curve != null)
                                length = curve.Length;

                            boundaryIndex++;
                            roomBoundaries.AppendFormat("Neighbour {0}:{1} {2} has {3} m adjacent to room.\n", roomBoundaryCount, boundaryIndex, boundaryElement == null ? "(null)" : boundaryElement.Name, Calculator.ConvertRevitQuantityToRealQuantity(length, UnitTypeId.Meters));

                            if (boundaryElement is Wall)
                            {
                                Wall wall = boundaryElement as Wall;
                                // These are whole-wall totals from the wall's computed area and
                                // location curve, not just the part bordering this room, so they
                                // can exceed the adjacent length above.
                                double wallArea = wall.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble();
                                double wallLength = (wall.Location as LocationCurve).Curve.Length;
                                wallLength = Calculator.ConvertRevitQuantityToRealQuantity(wallLength, UnitTypeId.Meters);
                                wallArea = Calculator.ConvertRevitQuantityToRealQuantity(wallArea, UnitTypeId.SquareMeters);
                                roomBoundaries.AppendFormat("This wall has a total length and area of {0} m and {1} m2.\n", wallLength, wallArea);
                            }
                        }
                    }
                }
                // The text holds one line per neighbour (plus one per wall), separated by newline
                // characters.
                AddReadOnlyPropertyToTable(propertyTable, "General", "Walls", roomBoundaries.ToString());
            }

            // Curtain System area is used as an approximated surface area for wall finishes.
            if (element is CurtainSystem)
            {
                // Fine detail level is requested so the solids summed below carry full geometry.
                Options gOptions = uiApp.Application.Create.NewGeometryOptions();
                gOptions.DetailLevel = ViewDetailLevel.Fine;
                gOptions.ComputeReferences = true;
                double area = 0.0;
                GeometryElement gElem = element.get_Geometry(gOptions);
                IEnumerator<GeometryObject> gElemIterator = gElem.GetEnumerator();
                gElemIterator.Reset();
                if (gElem != null)
                {
                    while (gElemIterator.MoveNext())
                    {
                        Solid o = gElemIterator.Current as Solid;
                        if (o != null)
                        {
                            // Half of each solid's surface area approximates one side of a thin
                            // solid, whose two large faces dominate its total; e.g. a solid with
                            // 20.4 m2 of surface adds 10.2 m2.
                            area += Calculator.ConvertRevitQuantityToRealQuantity(o.SurfaceArea / 2, UnitTypeId.SquareMeters);
                        }
                    }
                }
                // A zero total adds no Area row.
                if (area != 0.0)
                {
                    AddReadOnlyPropertyToTable(propertyTable, "Geometry", "Area", string.Format("{0:0.####} m2", area));
                }
            }

            // Area reinforcements length may have a host wall and it may not directly affect its volume. Thus, we use length as the quantity.
            if (element.Category.Id.Value == (long) BuiltInCategory.OST_AreaRein)
            {
                Options gOptions = uiApp.Application.Create.NewGeometryOptions();
                gOptions.DetailLevel = ViewDetailLevel.Fine;
                gOptions.ComputeReferences = true;
                double length = 0.0;
                GeometryElement gElem = element.get_Geometry(gOptions);
                // Unlike the curtain system area, this length uses the project's display unit for
                // lengths rather than fixed meters, and the unit name is shown with the value.
                ForgeTypeId unit = uiApp.ActiveUIDocument.Document.GetUnits().GetFormatOptions(SpecTypeId.Length).GetUnitTypeId();
                IEnumerator<GeometryObject> gElemIterator = gElem.GetEnumerator();
                gElemIterator.Reset();
                if (gElem != null)
                {
                    while (gElemIterator.MoveNext())
                    {
                        Line o = gElemIterator.Current as Line;
                        if (o != null)
                        {
                            // Only Line objects in the geometry are summed; other curve types add
                            // nothing.
                            length += Calculator.ConvertRevitQuantityToRealQuantity(o.Length, unit);
                        }
                    }
                }
                // The Length row is added even when the total is zero.
                AddReadOnlyPropertyToTable(propertyTable, "Geometry", "Length", string.Format("{0:0.####} {1}", length, RevitUtilities.GetFriendlyDisplayUnitTypeName(unit)));
            }

            // The element's own parameters are appended to the same table after the computed
            // read-only rows.
            RevitUtilities.CollectParameters(element.Parameters, propertyTable);

            // When the type id does not resolve to an ElementType, the type table stays empty but
            // is still passed to the form.
            ElementType elementType = element.Document.GetElement(element.GetTypeId()) as ElementType;

            PropertyTable typePropertyTable = new PropertyTable("ObjectType");
            if (elementType != null)
            {
                AddReadOnlyPropertyToTable(typePropertyTable, "General", "Name", elementType.Name);
                RevitUtilities.CollectParameters(elementType.Parameters, typePropertyTable);
            }

            List<RevitMaterial> materials = new List<RevitMaterial>();
            // Passing false requests the element's non-paint materials; this same collection is
            // walked again during write-back.
            ICollection<ElementId> materialIds = element.GetMaterialIds(false);
            foreach (ElementId matId in materialIds)
            {
                Material mat = element.Document.GetElement(matId) as Material;

                if (mat != null)
                {
                    RevitMaterial revitMaterial = new RevitMaterial(mat.Name);

                    double area = element.GetMaterialArea(matId, false);
                    // Area and volume are converted into the project's display units for those
                    // quantities, so the strings match what the project shows, e.g. "12.5 m²".
                    ForgeTypeId unitIdArea = uiApp.ActiveUIDocument.Document.GetUnits().GetFormatOptions(SpecTypeId.Area).GetUnitTypeId();
                    string areaString = string.Format("{0:0.####} {1}", Calculator.ConvertRevitQuantityToRealQuantity(area, unitIdArea), RevitUtilities.GetFriendlyDisplayUnitTypeName(unitIdArea));
                    AddReadOnlyPropertyToTable(revitMaterial.Properties, "Geometry", "Area", areaString);

                    double volume = element.GetMaterialVolume(matId);
                    ForgeTypeId unitIdVolume = uiApp.ActiveUIDocument.Document.GetUnits().GetFormatOptions(SpecTypeId.Volume).GetUnitTypeId();
                    string volumeString = string.Format("{0:0.####} {1}", Calculator.ConvertRevitQuantityToRealQuantity(volume, unitIdVolume), RevitUtilities.GetFriendlyDisplayUnitTypeName(unitIdVolume));
                    AddReadOnlyPropertyToTable(revitMaterial.Properties, "Geometry", "Volume", volumeString);

                    RevitUtilities.CollectParameters(mat.Parameters, revitMaterial.Properties);

                    // Only ids that resolve to a Material reach this list, in collection order;
                    // the write-back loop depends on that order.
                    materials.Add(revitMaterial);
                }
            }

            // Show the dialog.
            ElementPropertiesForm f = new ElementPropertiesForm(propertyTable, typePropertyTable, materials);
            f.Text = string.Format("Element Properties - {0}", element.Name);

            // Read-only mode shows the form modeless and on top with OK disabled, returns at once,
            // and never writes values back; the caller then commits the transaction.
            if (isReadOnly)
            {
                f.DisableOkButton();
                f.TopMost = true;
                f.Show();
                return false;
            }
            else if (f.ShowDialog() == DialogResult.OK)
            {
                // Write-back order is element, then type, then materials, all inside the caller's
                // open transaction.
                SetParameterValuesFromGrid(element.Parameters, propertyTable);
                if (elementType != null)
                {
                    SetParameterValuesFromGrid(elementType.Parameters, typePropertyTable);
                }

                // i advances only for ids that resolve to a Material, the same filter used when
                // building the list, so materials[i] stays matched to its material.
                int i = 0;
                foreach (ElementId matId in materialIds)
                {
                    Material mat = element.Document.GetElement(matId) as Material;
                    if (mat != null)
                    {
                        SetParameterValuesFromGrid(mat.Parameters, materials[i].Properties);
                        i++;
                    }
                }
                return true; // Values updated, no need to refresh all.
            }
            else
            {
                return false; // Cancel button.
            }
        }

        /// <summary>
        /// Adds a string row marked ReadOnlyAttribute.Yes so the grid refuses edits, stores the
        /// value as both default and current value under its name, and returns the spec.
        /// </summary>
        private static PropertySpec AddReadOnlyPropertyToTable(PropertyTable propertyTable, string category, string name, string value)
        {
            PropertySpec pd = new PropertySpec(name, typeof(string))
            {
                Category = category,
                Attributes = new Attribute[] { ReadOnlyAttribute.Yes },
                DefaultValue = value
            };

            propertyTable.Properties.Add(pd);
            propertyTable[name] = pd.DefaultValue;
            return pd;
        }

        /// <summary>
        /// Copies table values into the writable parameters of the set, matched by definition name,
        /// and calls Set only when the value really changed.
        /// </summary>
        private static void SetParameterValuesFromGrid(ParameterSet parameters, PropertyTable propertyTable)
        {
            CultureInfo culture = new CultureInfo("en-us");
            foreach (Autodesk.Revit.DB.Parameter p in parameters)
            {
                if (!p.IsReadOnly)
                {
                    // A parameter with no entry in the table reads null and is skipped; two
                    // parameters sharing a definition name both read the same entry.
                    object value = propertyTable[p.Definition.Name];
                    if (value != null)
                    {
                        if (value is bool)
                        {
                            bool b = (bool)value;
                            // Booleans from the grid map to the integers 1 and 0 that Revit uses
                            // for yes/no parameters.
                            int requestedValue = (b == true ? 1 : 0);
                            if (requestedValue != p.AsInteger())
                            {
                                p.Set(requestedValue);
                            }
                        }
                        else
                        {
                            // Any non-bool value must be a string; another type throws here, and
                            // the caller then rolls back the whole transaction.
                            string valueString = (string)value;
                            if (p.StorageType == StorageType.String)
                            {
                                if (p.AsString() != valueString)
                                {
                                    p.Set(valueString);
                                }
                            }
                            else
                            {
                                // Non-string parameters are compared and set through their
                                // display-formatted text, so SetValueString parses the edited text
                                // in the project's units.
                                if (p.AsValueString() != valueString)
                                {
                                    p.SetValueString(valueString);
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion

    }
}
