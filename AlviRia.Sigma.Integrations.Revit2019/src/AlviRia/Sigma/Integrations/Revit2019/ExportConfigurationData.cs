/*
 * Builds and writes back an export configuration from the open Revit model. Elements are gathered
 * through GetFilteredElementCollector, which keeps only non-type elements outside three excluded
 * categories. The populate methods then skip elements with no category and, except in two category
 * ids, elements with no geometry. InsertElement merges one element into the configuration as a
 * tree: category, then object type keyed by the element's type id, then materials, plus adjacent
 * wall and floor entries for rooms. Existing nodes are reused, so repeated calls add up. The
 * lookup-form methods build "Group.Name" parameter keys, and UpdateModelElements copies codes and
 * descriptions from the configuration back onto type and material parameters.
 */
using Autodesk.Revit.DB;
using AlviRia.Sigma.Integrations.Revit2019.ExportConfiguration;
using AlviRia.Sigma.Integrations.Revit2019.ElementProperties;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Forms;

namespace AlviRia.Sigma.Integrations.Revit2019
{
    public class ExportConfigurationData : IExportConfigurationData
    {
        private Document _document;
        /// <summary>
        /// The storage object given to the constructor; this class only holds it and does not call
        /// it.
        /// </summary>
        public SigmaExtensibleStorage ExtensibleStorage { get; set; }

        public ExportConfigurationData(Document document, SigmaExtensibleStorage extensibleStorage)
        {
            // Only the document is checked; a null storage object is accepted.
            if (document == null) throw new ArgumentNullException("document");
            _document = document;
            ExtensibleStorage = extensibleStorage;
        }

        /// <summary>
        /// Adds one ElementCategoryFilter for each distinct category found on qualifying elements,
        /// in the order the categories are first met.
        /// </summary>
        public void PopulateFiltersFromModel(IList<ElementCategoryFilter> categoryFilters)
        {
            var foundElementIds = new List<ElementId>();
            var collector = GetFilteredElementCollector(_document);
            var options = _document.Application.Create.NewGeometryOptions();
            foreach (var element in collector.ToElements())
            {
                if (element.Category == null) continue;
                // Elements in these two category ids are kept even if they have no geometry; all
                // others need non-null geometry.
                if ((element.Category.Id.IntegerValue != -2000160 && element.Category.Id.IntegerValue != -2003200)
                    && element.get_Geometry(options) == null) continue;
                // Skips categories already recorded, so each category yields a single filter
                // however many elements it has.
                if (foundElementIds.Contains(element.Category.Id)) continue;
                foundElementIds.Add(element.Category.Id);
            }
            foreach (var id in foundElementIds)
            {
                categoryFilters.Add(new ElementCategoryFilter(id));    
            }
        }

        /// <summary>
        /// Runs every qualifying element through InsertElement and marks what it touches as present
        /// in the model.
        /// </summary>
        public void PopulateCategoriesFromModel(ExportConfiguration.ExportConfiguration config)
        {
            var collector = GetFilteredElementCollector(_document);
            var options = _document.Application.Create.NewGeometryOptions();
            // New categories are itemized from config.ItemizeElements only when the configuration
            // has no categories yet; for a configuration that already has categories, newly met
            // categories start with itemize false.
            var itemize = config.Categories.Count == 0 ? config.ItemizeElements : false;
            foreach (var element in collector.ToElements())
            {
                if (element.Category == null) continue;
                if ((element.Category.Id.IntegerValue != -2000160 && element.Category.Id.IntegerValue != -2003200)
                    && element.get_Geometry(options) == null) continue;
                InsertElement(element, config, itemize, true);
            }
        }

        public static FilteredElementCollector GetFilteredElementCollector(Document document)
        {
            // Passing true to ElementCategoryFilter inverts it, so each WherePasses removes one
            // category instead of keeping it.
            var collector = new FilteredElementCollector(document).WhereElementIsNotElementType()
                // get rid of unused categories
                .WherePasses(new ElementCategoryFilter((BuiltInCategory)(-2000576), true))
                .WherePasses(new ElementCategoryFilter((BuiltInCategory)(-2000055), true))
                .WherePasses(new ElementCategoryFilter((BuiltInCategory)(-2000500), true));
            return collector;
        }

        /// <summary>
        /// Gives the name of the quantity parameter used by default for a category: "" when the
        /// category is null, "Pcs" for any id not listed.
        /// </summary>
        private string GetDefaultQuantityParameterForCategory(Category category)
        {
            if (category == null) return "";
            switch (category.Id.IntegerValue)
            {
                case -2000160:
                case -2000035:
	            case -2000011:
	            case -2000032:
	            case -2003200:
                    return "Area";
	            case -2001330:
                    return "Volume";
                case -2001320:
                case -2000181:
                    return "Length";
                default:
                    return "Pcs";
            }
        }

        /// <summary>
        /// Shortcut that does not itemize new nodes and marks them present in the model.
        /// </summary>
        public void InsertElement(Element revitElement, ExportConfiguration.ExportConfiguration config)
        {
            InsertElement(revitElement, config, false, true);
        }

        /// <summary>
        /// Finds or creates the category, object type and material nodes for the element, then
        /// refreshes names, descriptions, codes and available units on every call. Settings already
        /// chosen, such as the export quantity field, are kept.
        /// </summary>
        public void InsertElement(Element revitElement, ExportConfiguration.ExportConfiguration config, bool itemize, bool SetIsPresentInModel)
        {
            #region Categories
            // categories
            var categoryIntegerValue = revitElement.Category == null ? -1 : revitElement.Category.Id.IntegerValue;
            // Elements without a category are grouped under key -1, named "(No category)".
            ExportCategory exportCategory = null;
            if (config.Categories.ContainsKey(categoryIntegerValue))
            {
                exportCategory = config.Categories[categoryIntegerValue];
            }
            else
            {
                exportCategory = new ExportCategory(categoryIntegerValue, revitElement.Category == null ? "(No category)" : revitElement.Category.Name);
                exportCategory.Itemize = itemize;
                config.Categories.Add(exportCategory);
            }
            // set present in model
            if (SetIsPresentInModel)
            {
                exportCategory.IsPresentInModel = true;
            }
            #endregion

            #region Object types
            var elementType = revitElement.Document.GetElement(revitElement.GetTypeId()) as ElementType;
            var objectTypeIntegerValue = elementType == null ? -1 : elementType.Id.IntegerValue;

            ExportObjectType exportObjectType = null;
            if (exportCategory.ObjectTypes.ContainsKey(objectTypeIntegerValue))
            {
                exportObjectType = exportCategory.ObjectTypes[objectTypeIntegerValue];
            }
            else
            {
                exportObjectType = new ExportObjectType(objectTypeIntegerValue, exportCategory);
                // A new object type is itemized if either its category or the caller asks for it.
                exportObjectType.Itemize = exportCategory.Itemize | itemize;
                exportCategory.ObjectTypes.Add(exportObjectType);
            }
            // set present in model
            if (SetIsPresentInModel)
            {
                exportObjectType.IsPresentInModel = true;
            }

            // Name, description and code are overwritten from the model each time, so model values
            // replace earlier edits to these fields.
            exportObjectType.Name = elementType == null ? "Default " + revitElement.Category.Name : elementType.Name;
            exportObjectType.Description = elementType == null ? "" : RevitUtilities.GetParameterValue(elementType.Parameters, "Description");
            // The code is read from the type parameter named by the configuration's cost reference
            // parameter.
            exportObjectType.Code = elementType == null ? "" : RevitUtilities.GetParameterValue(elementType.Parameters, config.ObjectTypeCostReferenceParameter.ToString());

            // The default quantity field is chosen only while none is set. Its unit is taken from
            // the element's parameter of that name, if the element has one.
            if (string.IsNullOrEmpty(exportObjectType.ExportQuantityField))
            {
                exportObjectType.ExportQuantityField = GetDefaultQuantityParameterForCategory(revitElement.Category);
                var param = RevitUtilities.GetParameterByName(revitElement, exportObjectType.ExportQuantityField);
                if (param != null)
                    exportObjectType.ExportUnit = RevitUtilities.GetExportUnitForRevitUnit(param.DisplayUnitType);
            }
            #endregion

            // A category marked for export switches its object types on, but a category that is
            // not exported never switches them off here.
            if (exportCategory.Export)
            {
                exportObjectType.Export = true;
            }

            #region Pcs, CurtainSystem Area, Curtain wall / grid Length

            // quantity fields available at the category level
            ExportParameter p = exportObjectType.AvailableParameters["Pcs"];
            p.AvailableUnits.Add(ExportUnits.Default);
            p.AvailableUnits.Add(ExportUnits.Pcs);
            config.QuantityFields.Add(p.Name, DisplayUnitType.DUT_GENERAL);
            p = exportObjectType.AvailableParameters["Formula"];
            p.AvailableUnits.Add(ExportUnits.Default);
            p.AvailableUnits.Add(ExportUnits.Formula);
            config.QuantityFields.Add(p.Name, exportObjectType.ExportFormula);
            #endregion

            #region Element parameters
            foreach (Parameter parameter in revitElement.Parameters)
            {
                if (parameter.Definition == null) continue;
                p = exportObjectType.AvailableParameters[parameter.Definition.Name];
                p.AvailableUnits.Add(ExportUnits.Default);
                switch (parameter.Definition.ParameterType)
                {
                    case ParameterType.Area:
                        p.AvailableUnits.Add(ExportUnits.mm2);
                        p.AvailableUnits.Add(ExportUnits.SquareFeet);
                        p.AvailableUnits.Add(ExportUnits.m2);
                        break;
                    case ParameterType.Length:
                        p.AvailableUnits.Add(ExportUnits.mm);
                        p.AvailableUnits.Add(ExportUnits.Feet);
                        p.AvailableUnits.Add(ExportUnits.m);
                        break;
                    case ParameterType.Volume:
                        p.AvailableUnits.Add(ExportUnits.mm3);
                        p.AvailableUnits.Add(ExportUnits.CubicFeet);
                        p.AvailableUnits.Add(ExportUnits.CubicYards);
                        p.AvailableUnits.Add(ExportUnits.m3);
                        break;
                }
                // Area, length and volume parameters, plus the parameter type with raw value 198,
                // are recorded as quantity fields; any other type only gets the Default unit
                // above.
                if (parameter.Definition.ParameterType == ParameterType.Area
                    || parameter.Definition.ParameterType == ParameterType.Length
                    || (int)parameter.Definition.ParameterType == 198
                    || parameter.Definition.ParameterType == ParameterType.Volume
)
                {
                    config.QuantityFields.Add(parameter);
                }
            }
            #region Pcs, CurtainSystem Area, Curtain wall / grid Length
            // One category id gets a Length field, and curtain systems get an Area field, beyond
            // their own parameters.
            if (categoryIntegerValue == -2001330)
            {
                p = exportObjectType.AvailableParameters["Length"];
                p.AvailableUnits.Add(ExportUnits.Default);
                p.AvailableUnits.Add(ExportUnits.mm);
                p.AvailableUnits.Add(ExportUnits.Feet);
                p.AvailableUnits.Add(ExportUnits.m);
            }
            else if (revitElement is CurtainSystem)
            {
                p = exportObjectType.AvailableParameters["Area"];
                p.AvailableUnits.Add(ExportUnits.Default);
                p.AvailableUnits.Add(ExportUnits.mm2);
                p.AvailableUnits.Add(ExportUnits.SquareFeet);
                p.AvailableUnits.Add(ExportUnits.m2);
            }
            #endregion
            #endregion

            #region Materials

            ICollection<ElementId> materialIds = null;
            try
            {
                // Any exception from GetMaterialIds is swallowed, and the element is then treated
                // as having no materials.
                materialIds = revitElement.GetMaterialIds(false);
            }
            catch
            {
            }
            if (materialIds != null)
            {
                foreach (var materialId in materialIds)
                {
                    var material = revitElement.Document.GetElement(materialId) as Material;
                    if (material != null)
                    {
                        ExportMaterial exportMaterial = null;
                        if (exportObjectType.Materials.ContainsKey(material.Id.IntegerValue))
                            exportMaterial = exportObjectType.Materials[material.Id.IntegerValue];
                        else
                        {
                            exportMaterial = new ExportMaterial(material.Id.IntegerValue);
                            exportObjectType.Materials.Add(exportMaterial);
                        }

                        // A material that has no quantity field yet measures by area; a choice
                        // already made is kept.
                        if (exportMaterial.ExportQuantityField == ExportMaterialQuantityFields.Undefined)
                            exportMaterial.ExportQuantityField = ExportMaterialQuantityFields.Area;

                        // set present in model
                        if (SetIsPresentInModel)
                        {
                            exportMaterial.IsPresentInModel = true;
                        }

                        exportMaterial.Name = material.Name;
                        exportMaterial.Description = RevitUtilities.GetParameterValue(material.Parameters, "Description");
                        exportMaterial.Code = RevitUtilities.GetParameterValue(material.Parameters, "Keynote");

                        // available parameters / quantity fields
                        p = exportMaterial.AvailableParameters.Add("Area");
                        p.AvailableUnits.Add(ExportUnits.Default);
                        p.AvailableUnits.Add(ExportUnits.mm2);
                        p.AvailableUnits.Add(ExportUnits.SquareFeet);
                        p.AvailableUnits.Add(ExportUnits.m2);
                        p = exportMaterial.AvailableParameters.Add("Volume");
                        p.AvailableUnits.Add(ExportUnits.Default);
                        p.AvailableUnits.Add(ExportUnits.mm3);
                        p.AvailableUnits.Add(ExportUnits.CubicFeet);
                        p.AvailableUnits.Add(ExportUnits.CubicYards);
                        p.AvailableUnits.Add(ExportUnits.m3);
                    }
                }
            }
            #endregion

            #region Adjacent Elements
            #region Rooms

            // Rooms get two fixed adjacent entries: key 1, walls measured by length, and key 2,
            // floor measured by area. Their quantity field and unit are set only when created,
            // while name and description are reset on every call.
            if (revitElement is Autodesk.Revit.DB.Architecture.Room)
            {
                // Walls
                ExportAdjacentElement adj;
                if (exportObjectType.AdjacentElements.ContainsKey(1))
                    adj = exportObjectType.AdjacentElements[1];
                else
                {
                    adj = new ExportAdjacentElement(1);
                    adj.Code = "";
                    adj.ExportQuantityField = ExportAdjacentElementQuantityFields.Length;
                    adj.ExportUnit = ExportUnits.Default;
                    exportObjectType.AdjacentElements.Add(adj);
                }
                adj.Name = "Walls";
                adj.Description = "Adjacent walls for room";
                // set present in model
                if (SetIsPresentInModel)
                {
                    adj.IsPresentInModel = true;
                }
                
                // Floor
                if (exportObjectType.AdjacentElements.ContainsKey(2))
                    adj = exportObjectType.AdjacentElements[2];
                else
                {
                    adj = new ExportAdjacentElement(2);
                    adj.Code = "";
                    adj.ExportQuantityField = ExportAdjacentElementQuantityFields.Area;
                    adj.ExportUnit = ExportUnits.Default;
                    exportObjectType.AdjacentElements.Add(adj);
                }
                adj.Name = "Floor";
                adj.Description = "Floor area";
                // set present in model
                if (SetIsPresentInModel)
                {
                    adj.IsPresentInModel = true;
                }
            }
            #endregion
            #endregion
        }

        public string GetLookupSigmaFileName(ExportObjectType objectType, GroupByParameter groupByParameter)
        {
            // objectType.Id holds the Revit id of the element type, so it can be turned back into
            // an ElementId.
            var elementId = new ElementId(objectType.Id);
            var element = _document.GetElement(elementId);
            var parameter = RevitUtilities.GetParameterByName(element, groupByParameter.ToString());
            if (parameter == null) return "";
            // build Sigma related lookup parameter
            var paramName = string.Format("ObjectType.{0}.{1}", RevitUtilities.GetFriendlyParameterGroupName(parameter.Definition.ParameterGroup.ToString()), parameter.Definition.Name);
            var fileName = LookupFileForm.GetLookupSigmaFileName(paramName);
            return fileName;
        }

        /// <summary>
        /// Shows a message box and returns null when the parameter is missing. Otherwise it builds,
        /// but does not show, a lookup form whose choices are every parameter of the type written
        /// as "Group.Name".
        /// </summary>
        public LookupFileForm DisplayElementPropertyLookupForm(ExportObjectType objectType, GroupByParameter groupByParameter, string value)
        {
            var elementId = new ElementId(objectType.Id);
            var element = _document.GetElement(elementId);
            var parameter = RevitUtilities.GetParameterByName(element, groupByParameter.ToString());
            if (parameter == null)
            {
                MessageBox.Show(string.Format("Could not find parameter named '{0}'", groupByParameter.ToString()), "Sigma Revit Integration", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return null;
            }
            // build Sigma related lookup parameter
            var paramName = string.Format("{0}.{1}", RevitUtilities.GetFriendlyParameterGroupName(parameter.Definition.ParameterGroup.ToString()), parameter.Definition.Name);
            var lookupFileParameterName = string.Format("ObjectType.{0}", paramName);
            var projectParameterNames = new StringCollection();
            foreach (Parameter param in element.Parameters)
            {
                string parameterGroup = RevitUtilities.GetFriendlyParameterGroupName(param.Definition.ParameterGroup.ToString());
                projectParameterNames.Add(string.Format("{0}.{1}", parameterGroup, param.Definition.Name));
            }
            var form = new LookupFileForm(lookupFileParameterName, paramName, value, projectParameterNames);
            return form;
        }

        /// <summary>
        /// Same as the object type version, except that it always uses the material's "Keynote"
        /// parameter and a "Material." prefix.
        /// </summary>
        public LookupFileForm DisplayElementPropertyLookupForm(ExportMaterial material, string value)
        {
            var elementId = new ElementId(material.Id);
            var element = _document.GetElement(elementId);
            var parameter = RevitUtilities.GetParameterByName(element, "Keynote");
            if (parameter == null)
            {
                MessageBox.Show(string.Format("Could not find keynote parameter for material '{0}'", material.Name), "Sigma Revit Integration", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return null;
            }
            // build Sigma related lookup parameter
            var paramName = string.Format("{0}.{1}", RevitUtilities.GetFriendlyParameterGroupName(parameter.Definition.ParameterGroup.ToString()), parameter.Definition.Name);
            var lookupFileParameterName = string.Format("Material.{0}", paramName);
            var projectParameterNames = new StringCollection();
            foreach (Parameter param in element.Parameters)
            {
                string parameterGroup = RevitUtilities.GetFriendlyParameterGroupName(param.Definition.ParameterGroup.ToString());
                projectParameterNames.Add(string.Format("{0}.{1}", parameterGroup, param.Definition.Name));
            }
            var form = new LookupFileForm(lookupFileParameterName, paramName, value, projectParameterNames);
            return form;
        }

        /// <summary>
        /// Writes the configuration back into the model. Each element's type gets the object type's
        /// code and description, and each of its materials gets the keynote and description.
        /// Elements whose category or type is not in the configuration are skipped.
        /// </summary>
        public void UpdateModelElements(ExportConfiguration.ExportConfiguration _config)
        {
            var collector = GetFilteredElementCollector(_document);
            IEnumerator enumer = collector.GetEnumerator();
            while (enumer.MoveNext())
            {
                var element = enumer.Current as Element;
                var objType = element.Document.GetElement(element.GetTypeId()) as ElementType;
                if (element == null || element.Category == null || objType == null)
                    continue;
                int elementObjectCategoryId = element.Category.Id.IntegerValue;
                if (!_config.Categories.ContainsKey(elementObjectCategoryId))
                    continue;
                var category = _config.Categories[elementObjectCategoryId];
                int objType_Id = objType.Id.IntegerValue;
                if (!category.ObjectTypes.ContainsKey(objType_Id))
                    continue;
                var objectType = category.ObjectTypes[objType_Id];
                // Values go onto the shared type, so every element of the same type writes the
                // same values again.
                RevitUtilities.SetParameterValue(objType, _config.ObjectTypeCostReferenceParameter, objectType.Code);
                RevitUtilities.SetParameterValue(objType, new GroupByParameter("Description"), objectType.Description);

                ICollection<ElementId> materialIds = null;
                try
                {
                    materialIds = element.GetMaterialIds(false);
                }
                catch
                {
                }
                // Elements whose material query failed or returned null keep their type updates
                // but get no material writes.
                if (materialIds == null) continue;
                foreach (var materialId in materialIds)
                {
                    var material = element.Document.GetElement(materialId) as Material;
                    if (material == null) continue;
                    int materialintValue = material.Id.IntegerValue;
                    var exportMaterial = objectType.Materials[materialintValue];
                    if (exportMaterial == null) continue;
                    RevitUtilities.SetParameterValue(material, new GroupByParameter("Keynote"), exportMaterial.Code);
                    RevitUtilities.SetParameterValue(material, new GroupByParameter("Description"), exportMaterial.Description);
                }
            }
        }
    }
}
