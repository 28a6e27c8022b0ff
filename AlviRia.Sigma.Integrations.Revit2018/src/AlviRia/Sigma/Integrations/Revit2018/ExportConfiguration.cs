/*
 * Builds and maintains the Sigma export configuration from a Revit model, and runs the command
 * that edits it. ExportConfigurationData takes non-type elements from one shared collector. It
 * turns each element's category, type, parameters, materials and room neighbours into
 * ExportCategory, ExportObjectType, ExportMaterial and ExportAdjacentElement entries keyed by
 * integer ids. It can also write codes and descriptions back to types and materials.
 * CommandExportToSigmaSettings loads the stored configuration and shows ExportConfigurationForm
 * with an ExportConfigurationData over the same document. On OK it copies the form back into the
 * configuration and saves it. Category, type, material and room-neighbour entries are looked up
 * before being created, so repeated passes update existing entries.
 */
using System;
using System.Linq;
using System.Collections;
using System.Windows.Forms;
using System.Collections.Specialized;
using System.Collections.Generic;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;

using Sigma;
using AlviRia.Sigma.Integrations.Revit2018.ExportConfiguration;
using AlviRia.Sigma.Utilities;

namespace AlviRia.Sigma.Integrations.Revit2018
{
    /// <summary>
    /// Every model read and write goes through the document given to the constructor;
    /// ExtensibleStorage is kept for callers, and no method in this class reads it.
    /// </summary>
    public class ExportConfigurationData : IExportConfigurationData
    {
        private Document _document;

        public SigmaExtensibleStorage ExtensibleStorage { get; set; }

        public ExportConfigurationData(Document document, SigmaExtensibleStorage extensibleStorage)
        {
            // Only the document is rejected when null, because every method dereferences it; a
            // null extensibleStorage is accepted and stored as is.
            if (document == null) { throw new ArgumentNullException("document"); }
            this._document = document;
            ExtensibleStorage = extensibleStorage;
        }

        /// <summary>
        /// Appends one ElementCategoryFilter per distinct category, in order of first occurrence,
        /// to the caller's list without clearing it. For elements in walls, doors, walls, two
        /// filters are added, and a second call adds two more.
        /// </summary>
        public void PopulateFiltersFromModel(IList<ElementCategoryFilter> categoryFilters)
        {
            List<ElementId> usedCategories = new List<ElementId>();
            var collector = GetFilteredElementCollector(_document);
            var geometryOptions = _document.Application.Create.NewGeometryOptions();
            foreach (Element e in collector.ToElements())
            {
                if (e.Category == null) { continue; }

                // Rooms and areas are kept even when get_Geometry returns null; any other element
                // must yield geometry to count.
                if (e.Category.Id.IntegerValue != (int)BuiltInCategory.OST_Rooms && e.Category.Id.IntegerValue != (int)BuiltInCategory.OST_Areas && e.get_Geometry(geometryOptions) == null) { continue; }

                // Deduplicates with List.Contains, a linear scan per element, so the cost grows
                // with elements times distinct categories.
                if (!usedCategories.Contains(e.Category.Id))
                {
                    usedCategories.Add(e.Category.Id);
                }
            }
            foreach(ElementId eid in usedCategories)
            {
                categoryFilters.Add(new ElementCategoryFilter(eid));
            }
        }

        /// <summary>
        /// Uses the same element selection as PopulateFiltersFromModel, but sends each element
        /// through InsertElement, marking all touched entries as present in the model.
        /// </summary>
        public void PopulateCategoriesFromModel(ExportConfiguration.ExportConfiguration config)
        {
            var collector = GetFilteredElementCollector(_document);
            var geometryOptions = _document.Application.Create.NewGeometryOptions();
            // Itemize is inherited only when the configuration has no categories yet. For example,
            // an empty config with ItemizeElements true passes true, while a config with any
            // category passes false, so later passes never change itemization.
            bool itemize = config.Categories.Count == 0 ? config.ItemizeElements : false;
            foreach (Element e in collector.ToElements())
            {
                if (e.Category == null) { continue; }

                if (e.Category.Id.IntegerValue != (int)BuiltInCategory.OST_Rooms && e.Category.Id.IntegerValue != (int)BuiltInCategory.OST_Areas &&  e.get_Geometry(geometryOptions) == null) { continue; }
                this.InsertElement(e, config, itemize, true);
            }            
        }

        /// <summary>
        /// Returns a new collector of element instances on each call. The three
        /// ElementCategoryFilter objects use the inverted flag, and the chained WherePasses calls
        /// must all pass, so an element in any of the three raw category ids is dropped.
        /// </summary>
        public static FilteredElementCollector GetFilteredElementCollector(Document document)
        {
            FilteredElementCollector fec = new FilteredElementCollector(document)
                .WhereElementIsNotElementType()
                .WherePasses(new ElementCategoryFilter(new ElementId(-2000576), true))
                .WherePasses(new ElementCategoryFilter(new ElementId(-2000055), true))
                .WherePasses(new ElementCategoryFilter(new ElementId(-2000500), true));
            return fec;
        }

        /// <summary>
        /// Maps a category to the name of its default quantity parameter. The raw id -2000181 also
        /// maps to "Length", unlisted categories fall back to "Pcs", and a null category gives an
        /// empty string.
        /// </summary>
        private string GetDefaultQuantityParameterForCategory(Autodesk.Revit.DB.Category category)
        {
            if (category == null) { return ""; }

            switch (category.Id.IntegerValue)
            {
                case (int)BuiltInCategory.OST_Areas:
                case (int)BuiltInCategory.OST_Rooms:
                case (int)BuiltInCategory.OST_Roofs:
                case (int)BuiltInCategory.OST_Floors:
                case (int)BuiltInCategory.OST_Walls:
                    return "Area";
                case (int)BuiltInCategory.OST_StructuralColumns:
                    return "Volume";
                case (int)BuiltInCategory.OST_StructuralFraming:
                case -2000181:
                    return "Length";
                default:
                    return "Pcs";
            }
        }

        /// <summary>
        /// Shorthand for a normal insert: no itemization, and the entries are marked as present in
        /// the model.
        /// </summary>
        public void InsertElement(Element revitElement, ExportConfiguration.ExportConfiguration config)
        {
            InsertElement(revitElement, config, false, true);
        }

        /// <summary>
        /// Adds or updates the category, object type, parameters, materials and, for rooms,
        /// adjacent elements for one element. Lookups by id come before creation, so calling it for
        /// many elements of one type fills a single ExportObjectType. SetIsPresentInModel only ever
        /// sets flags to true and never clears them.
        /// </summary>
        public void InsertElement(Element revitElement, ExportConfiguration.ExportConfiguration config, bool itemize, bool SetIsPresentInModel)
        {
            // Elements without a category share the key -1 and the name "(No category)".
            int catId = revitElement.Category == null ? -1 : revitElement.Category.Id.IntegerValue;
            ExportCategory exportCategory = null;
            if (config.Categories.ContainsKey(catId))
            {
                exportCategory = config.Categories[catId];
            }
            else
            {
                // Only a newly created category takes the itemize argument; an existing category
                // keeps its own Itemize.
                exportCategory = new ExportCategory(catId, revitElement.Category == null ? "(No category)" : revitElement.Category.Name);
                exportCategory.Itemize = itemize;
                config.Categories.Add(exportCategory);
            }
            if (SetIsPresentInModel)
            {
                exportCategory.IsPresentInModel = true;
            }

            ElementType elementType = revitElement.Document.GetElement(revitElement.GetTypeId()) as ElementType;
            // Elements with no ElementType are grouped under type key -1 within their category.
            int elementTypeId = elementType == null ? -1 : elementType.Id.IntegerValue;
            ExportObjectType exportObject = null;
            if (exportCategory.ObjectTypes.ContainsKey(elementTypeId))
            {
                exportObject = exportCategory.ObjectTypes[elementTypeId];
            }
            else
            {
                exportObject = new ExportObjectType(elementTypeId, exportCategory);
                // A new type is itemized if either its category or the argument asks for it. With
                // category Itemize false and itemize true, the type is itemized; with both false,
                // it is not.
                exportObject.Itemize = exportCategory.Itemize | itemize;
                exportCategory.ObjectTypes.Add(exportObject);
            }
            if (SetIsPresentInModel)
            {
                exportObject.IsPresentInModel = true;
            }
            // Name, description and code are refreshed from the model on every call, overwriting
            // values from earlier passes or saved settings.
            exportObject.Name = elementType == null ? "Default " + revitElement.Category.Name : elementType.Name;
            exportObject.Description = elementType == null ? "" : RevitUtilities.GetParameterValue(elementType.Parameters, "Description");
            // The code is read from the parameter named by ObjectTypeCostReferenceParameter, which
            // is the same parameter UpdateModelElements writes Code back to.
            exportObject.Code = elementType == null ? "" : RevitUtilities.GetParameterValue(elementType.Parameters, config.ObjectTypeCostReferenceParameter.ToString());
            // A quantity field is chosen only when none is set, so a saved or user-picked field
            // survives repopulation. ExportUnit stays unchanged when the element has no parameter
            // of that name.
            if (string.IsNullOrEmpty(exportObject.ExportQuantityField))
            {
                exportObject.ExportQuantityField = GetDefaultQuantityParameterForCategory(revitElement.Category);
                var item = RevitUtilities.GetParameterByName(revitElement, exportObject.ExportQuantityField);
                if (item != null) exportObject.ExportUnit = RevitUtilities.GetExportUnitForRevitUnit(item.DisplayUnitType);
            }
            // An exported category switches its types on, but this never switches a type off.
            if (exportCategory.Export)
            {
                exportObject.Export = true;
            }

            // "Pcs" and "Formula" are quantity choices added for every type, whatever parameters
            // the element has.
            var defaultPcsField = exportObject.AvailableParameters["Pcs"];
            defaultPcsField.AvailableUnits.Add(ExportUnits.Default);
            defaultPcsField.AvailableUnits.Add(ExportUnits.Pcs);
            config.QuantityFields.Add(defaultPcsField.Name, DisplayUnitType.DUT_GENERAL);

            var defaultFormulaField = exportObject.AvailableParameters["Formula"];
            defaultFormulaField.AvailableUnits.Add(ExportUnits.Default);
            defaultFormulaField.AvailableUnits.Add(ExportUnits.Formula);
            config.QuantityFields.Add(defaultFormulaField.Name, exportObject.ExportFormula);

            // Each parameter with a definition gets Default as a unit choice. Area, length and
            // volume parameters also get their metric and imperial units, and all other types get
            // only Default.
            foreach (Parameter p in revitElement.Parameters)
            {
                if (p.Definition == null) { continue; }

                var param = exportObject.AvailableParameters[p.Definition.Name];
                param.AvailableUnits.Add(ExportUnits.Default);
                switch (p.Definition.ParameterType)
                {
                    case ParameterType.Area:
                        param.AvailableUnits.Add(ExportUnits.mm2);
                        param.AvailableUnits.Add(ExportUnits.SquareFeet);
                        param.AvailableUnits.Add(ExportUnits.m2);
                        break;
                    case ParameterType.Length:
                        param.AvailableUnits.Add(ExportUnits.mm);
                        param.AvailableUnits.Add(ExportUnits.Feet);
                        param.AvailableUnits.Add(ExportUnits.m);
                        break;
                    case ParameterType.Volume:
                        param.AvailableUnits.Add(ExportUnits.mm3);
                        param.AvailableUnits.Add(ExportUnits.CubicFeet);
                        param.AvailableUnits.Add(ExportUnits.CubicYards);
                        param.AvailableUnits.Add(ExportUnits.m3);
                        break;
                }

                // Only area, length, volume and raw type value 198 parameters are registered as
                // configuration quantity fields.
                if (p.Definition.ParameterType == ParameterType.Area ||
                    p.Definition.ParameterType == ParameterType.Length ||
                    (int)p.Definition.ParameterType == 198 ||
                    p.Definition.ParameterType == ParameterType.Volume)
                {
                    config.QuantityFields.Add(p);
                }
            }

            // Structural columns also get a Length choice, and curtain systems an Area choice,
            // even when no element parameter supplied one.
            if (catId == (int)BuiltInCategory.OST_StructuralColumns)
            {
                var lengthParam = exportObject.AvailableParameters["Length"];
                lengthParam.AvailableUnits.Add(ExportUnits.Default);
                lengthParam.AvailableUnits.Add(ExportUnits.mm);
                lengthParam.AvailableUnits.Add(ExportUnits.Feet);
                lengthParam.AvailableUnits.Add(ExportUnits.m);
            }
            else if (revitElement is CurtainSystem)
            {
                var areaParam = exportObject.AvailableParameters["Area"];
                areaParam.AvailableUnits.Add(ExportUnits.Default);
                areaParam.AvailableUnits.Add(ExportUnits.mm2);
                areaParam.AvailableUnits.Add(ExportUnits.SquareFeet);
                areaParam.AvailableUnits.Add(ExportUnits.m2);
            }

            ICollection<ElementId> materialIds = null;
            // Any exception from GetMaterialIds is swallowed, leaving materialIds null, so such an
            // element adds no materials and the insert continues.
            try { materialIds = revitElement.GetMaterialIds(false); }
            catch { }
            if (materialIds != null) 
                foreach (ElementId materialId in materialIds)
                {
                    Material material = revitElement.Document.GetElement(materialId) as Material;
                    if (material != null)
                    {
                        ExportMaterial exportMaterial = null;
                        if (exportObject.Materials.ContainsKey(material.Id.IntegerValue))
                            exportMaterial = exportObject.Materials[material.Id.IntegerValue];
                        else
                        {
                            exportMaterial = new ExportMaterial(material.Id.IntegerValue);
                            exportObject.Materials.Add(exportMaterial);
                        }
                        // Materials default to measuring by area, but a field already chosen is
                        // kept.
                        if (exportMaterial.ExportQuantityField == ExportMaterialQuantityFields.Undefined)
                            exportMaterial.ExportQuantityField = ExportMaterialQuantityFields.Area;
                        if (SetIsPresentInModel)
                        {
                            exportMaterial.IsPresentInModel = true;
                        }
                        exportMaterial.Name = material.Name;
                        exportMaterial.Description = RevitUtilities.GetParameterValue(material.Parameters, "Description");
                        // A material's code comes from its Keynote parameter, which
                        // UpdateModelElements writes back to.
                        exportMaterial.Code = RevitUtilities.GetParameterValue(material.Parameters, "Keynote");

                        var areaParams = exportMaterial.AvailableParameters.Add("Area");
                        areaParams.AvailableUnits.Add(ExportUnits.Default);
                        areaParams.AvailableUnits.Add(ExportUnits.mm2);
                        areaParams.AvailableUnits.Add(ExportUnits.SquareFeet);
                        areaParams.AvailableUnits.Add(ExportUnits.m2);

                        var volumeParams = exportMaterial.AvailableParameters.Add("Volume");
                        volumeParams.AvailableUnits.Add(ExportUnits.Default);
                        volumeParams.AvailableUnits.Add(ExportUnits.mm3);
                        volumeParams.AvailableUnits.Add(ExportUnits.CubicFeet);
                        volumeParams.AvailableUnits.Add(ExportUnits.CubicYards);
                        volumeParams.AvailableUnits.Add(ExportUnits.m3);
                    }
                }

            // Rooms get two fixed adjacent entries: id 1 for walls measured by length and id 2 for
            // the floor measured by area. Code, field and unit are set only when an entry is
            // created. Name and description are reset on each call.
            if (revitElement is Room)
            {
                ExportAdjacentElement walls;
                if (exportObject.AdjacentElements.ContainsKey(1))
                    walls = exportObject.AdjacentElements[1];
                else
                {
                    walls = new ExportAdjacentElement(1);
                    walls.Code = "";
                    walls.ExportQuantityField = ExportAdjacentElementQuantityFields.Length;
                    walls.ExportUnit = ExportUnits.Default;
                    exportObject.AdjacentElements.Add(walls);
                }
                walls.Name = "Walls";
                walls.Description = "Adjacent walls for room";
                if (SetIsPresentInModel)
                {
                    walls.IsPresentInModel = true;
                }

                ExportAdjacentElement floor;
                if (exportObject.AdjacentElements.ContainsKey(2))
                    floor = exportObject.AdjacentElements[2];
                else
                {
                    floor = new ExportAdjacentElement(2);
                    floor.Code = "";
                    floor.ExportQuantityField = ExportAdjacentElementQuantityFields.Area;
                    floor.ExportUnit = ExportUnits.Default;
                    exportObject.AdjacentElements.Add(floor);
                }
                floor.Name = "Floor";
                floor.Description = "Floor area";
                if (SetIsPresentInModel)
                {
                    floor.IsPresentInModel = true;
                }
            }

        }

        /// <summary>
        /// Builds the lookup key "ObjectType." plus the friendly group name and the parameter name,
        /// for example "ObjectType.G.N", and asks LookupFileForm for the matching file name. It
        /// returns an empty string when the parameter is missing. objectType.Id is resolved as an
        /// element id in this document.
        /// </summary>
        public string GetLookupSigmaFileName(ExportObjectType objectType, GroupByParameter groupByParameter)
        {
            ElementId id = new ElementId(objectType.Id);
            Element element = _document.GetElement(id);
            Parameter param = RevitUtilities.GetParameterByName(element, groupByParameter.ToString());
            if (param == null) return "";

            string paramName = string.Format("{0}.{1}",
                RevitUtilities.GetFriendlyParameterGroupName(param.Definition.ParameterGroup.ToString()),
                param.Definition.Name);
            string sigmaFileName = ElementProperties.LookupFileForm.GetLookupSigmaFileName("ObjectType." + paramName);
            return sigmaFileName;
        }

        /// <summary>
        /// Builds a LookupFileForm for an object type's grouping parameter but does not show it, so
        /// the caller must display and dispose it. When the parameter is missing, it shows a
        /// message box and returns null.
        /// </summary>
        public AlviRia.Sigma.Integrations.Revit2018.ElementProperties.LookupFileForm DisplayElementPropertyLookupForm(ExportObjectType objectType, GroupByParameter groupByParameter, string value)
        {
            ElementId id = new ElementId(objectType.Id);
            Element element = _document.GetElement(id);
            Parameter param = RevitUtilities.GetParameterByName(element, groupByParameter.ToString());
            if (param == null)
            {
                System.Windows.Forms.MessageBox.Show(string.Format("Could not find parameter named '{0}'", groupByParameter.ToString()), "Sigma Revit Integration", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return null;
            }
            string paramName = string.Format("{0}.{1}",
                RevitUtilities.GetFriendlyParameterGroupName(param.Definition.ParameterGroup.ToString()),
                param.Definition.Name);
            string sigmaParamName = "ObjectType." + paramName;

            var parameters = new StringCollection();
            // Every parameter of the element is listed in the same "Group.Name" form as the key,
            // so the form can offer them as choices.
            foreach (Parameter p in element.Parameters)
            {
                string s = RevitUtilities.GetFriendlyParameterGroupName(p.Definition.ParameterGroup.ToString());
                parameters.Add(string.Format("{0}.{1}", s, p.Definition.Name));
            }

            var form = new ElementProperties.LookupFileForm(sigmaParamName, paramName, value, parameters);
            return form;
        }

        /// <summary>
        /// Same as the object-type overload, but it always uses the material's Keynote parameter
        /// and the "Material." key prefix.
        /// </summary>
        public AlviRia.Sigma.Integrations.Revit2018.ElementProperties.LookupFileForm DisplayElementPropertyLookupForm(ExportMaterial material, string value)
        {
            ElementId id = new ElementId(material.Id);
            Element element = _document.GetElement(id);
            Parameter param = RevitUtilities.GetParameterByName(element, "Keynote");
            if (param == null)
            {
                System.Windows.Forms.MessageBox.Show(string.Format("Could not find keynote parameter for material '{0}'", material.Name), "Sigma Revit Integration", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return null;
            }
            string paramName = string.Format("{0}.{1}",
                RevitUtilities.GetFriendlyParameterGroupName(param.Definition.ParameterGroup.ToString()),
                param.Definition.Name);
            string sigmaParamName = "Material." + paramName;

            var parameters = new StringCollection();
            foreach (Parameter p in element.Parameters)
            {
                string s = RevitUtilities.GetFriendlyParameterGroupName(p.Definition.ParameterGroup.ToString());
                parameters.Add(string.Format("{0}.{1}", s, p.Definition.Name));
            }
            
            var form = new ElementProperties.LookupFileForm(sigmaParamName, paramName, value, parameters);
            return form;
        }

        /// <summary>
        /// Writes the configuration back into the model, the reverse of InsertElement. For each
        /// element whose category and type are both configured, it sets the type's cost reference
        /// parameter and Description, then Keynote and Description on its materials. Elements
        /// sharing a type write the same values again.
        /// </summary>
        public void UpdateModelElements(AlviRia.Sigma.Integrations.Revit2018.ExportConfiguration.ExportConfiguration _config)
        {
            FilteredElementCollector filteredCurtainCollector = GetFilteredElementCollector(_document);
            IEnumerator filteredElementEnumerator = filteredCurtainCollector.GetEnumerator();
            while (filteredElementEnumerator.MoveNext())
            {
                Element curtain = filteredElementEnumerator.Current as Element;
                ElementType curtainType = curtain.Document.GetElement(curtain.GetTypeId()) as ElementType;
                if (curtain == null || curtain.Category == null || curtainType == null) continue;
                int catId = curtain.Category.Id.IntegerValue;
                if (!_config.Categories.ContainsKey(catId))
                    continue;
                var exportCategory = _config.Categories[catId];
                int exportTypeId = curtainType.Id.IntegerValue;
                if (!exportCategory.ObjectTypes.ContainsKey(exportTypeId))
                    continue;
                var exportType = exportCategory.ObjectTypes[exportTypeId];

                RevitUtilities.SetParameterValue(curtainType, _config.ObjectTypeCostReferenceParameter, exportType.Code);
                RevitUtilities.SetParameterValue(curtainType, new GroupByParameter("Description"), exportType.Description);

                ICollection<ElementId> curtainMaterialIds = null;
                // As in InsertElement, a failing GetMaterialIds is swallowed and that element's
                // materials are skipped.
                try { curtainMaterialIds = curtain.GetMaterialIds(false); }
                catch { }
                if (curtainMaterialIds != null)
                foreach(ElementId materialId in curtainMaterialIds)
                {
                    Material material = curtain.Document.GetElement(materialId) as Material;
                    if (material != null)
                    {
                        int key = material.Id.IntegerValue;
                        // Materials are matched by integer id within this element's export type,
                        // so a material shared by several types takes the values configured under
                        // the type being visited.
                        var exportMaterial = exportType.Materials[key];
                        if (exportMaterial != null)
                        {
                            RevitUtilities.SetParameterValue(material, new GroupByParameter("Keynote"), exportMaterial.Code);
                            RevitUtilities.SetParameterValue(material, new GroupByParameter("Description"), exportMaterial.Description);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// With TransactionMode.Manual, Revit opens no transaction for the command, so any model change
    /// must happen inside a transaction started by the code.
    /// </summary>
    [Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
    class CommandExportToSigmaSettings : IExternalCommand
    {
        private ISigmaProject sigmaProject = null;

        /// <summary>
        /// Runs the same flow as Execute and, on success, returns the sigmaProject field; any other
        /// result gives null.
        /// </summary>
        public ISigmaProject liveExecute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            if (internalExecute(commandData, ref message, elements, true) == Result.Succeeded)
            {
                return this.sigmaProject;
            }
            else return null;
        }

        /// <summary>
        /// Revit's entry point for the command; it uses the non-live path.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {          
            return internalExecute(commandData, ref message, elements, false);
        }

        /// <summary>
        /// The steps run in this order: load the stored configuration, gather unit names and
        /// project parameters, show the form, and save only on OK. The same schemaGuid variable is
        /// passed by ref to each ExtensibleStorage call.
        /// </summary>
        private Result internalExecute(ExternalCommandData commandData, ref string message, ElementSet elements, bool liveLink)
        {
            try
            {
                // Type coding is disabled before the dialog and re-enabled after it on the normal
                // path.
                RevitUtilities.DisableTypeCoding(commandData.Application);

                Autodesk.Revit.DB.Document doc = commandData.Application.ActiveUIDocument.Document;
                RevitUtilities.DoStuff(doc.PathName);

                Guid schemaGuid = Guid.Empty;

                // Get exporter configuration
                var _config = new ExportConfiguration.ExportConfiguration();
                // The stored configuration is loaded into _config before defaults are applied, so
                // a saved Sigma file name takes precedence.
                SigmaRevitToolsApplication.ExtensibleStorage(ref schemaGuid, doc).LoadConfig(_config);
                // With no saved file name, the default is the model path with its extension replaced by
                // ".sig". For example, C:\x\a.rvt becomes C:\x\a.sig.
                if (doc.Title != null && string.IsNullOrWhiteSpace(_config.SigmaFileName)) _config.SigmaFileName = System.IO.Path.ChangeExtension(doc.PathName, ".sig");

                bool isSigmaInstalled = InstallationUtils.IsSigmaInstalled();

                var displayUnits = new List<string>();
                // Friendly names for every DisplayUnitType value, in enum order, are passed to the
                // form.
                foreach (DisplayUnitType unit in Enum.GetValues(typeof(DisplayUnitType)))
                    displayUnits.Add(RevitUtilities.GetFriendlyDisplayUnitTypeName(unit));

                var categories = new List<ExportCategory>();
                CategoryNameMapIterator iter = doc.Settings.Categories.ForwardIterator();
                while (iter.MoveNext())
                {
                    Autodesk.Revit.DB.Category category = iter.Current as Autodesk.Revit.DB.Category;
                    if (category != null) categories.Add(new ExportCategory(category.Id.IntegerValue, category.Name));

                    CategoryNameMapIterator subIter = category.SubCategories.ForwardIterator();
                    while (subIter.MoveNext())
                    {
                        Autodesk.Revit.DB.Category subCategory = subIter.Current as Autodesk.Revit.DB.Category;
                        if (subCategory != null)
                            categories.Add(new ExportCategory(subCategory.Id.IntegerValue, string.Format("{0}.{1}", category.Name, subCategory.Name)));
                    }
                }

                // This must run before RevitUtilities.AllProjectParameters is read for the form
                // below.
                RevitUtilities.RetrieveProjectParameters(doc);

                var configData = new ExportConfigurationData(doc, SigmaRevitToolsApplication.ExtensibleStorage(ref schemaGuid, doc));

                using (ExportConfigurationForm form = new ExportConfigurationForm(
                    _config,
                    doc.PathName,
                    displayUnits,
                    RevitUtilities.AllProjectParameters,
                    configData))
                {

                    DialogResult result = form.ShowDialog();
                    if (result == DialogResult.OK)
                    {
                        // On OK, the form is copied into _config first, then cost reference
                        // parameters are added for the chosen names, then the configuration is
                        // saved. Any other dialog result leaves the stored configuration
                        // unchanged.
                        form.UpdateConfigurationFromForm();

                        RevitUtilities.AddCostReferenceParameters(commandData.Application.Application, _config.ObjectTypeCostReferenceParameter, _config.ElementCostReferenceParameter);

                        SigmaRevitToolsApplication.ExtensibleStorage(ref schemaGuid, doc).SaveConfig(_config);
                    }
                    form.Close();
                }

                RevitUtilities.EnableTypeCoding(commandData.Application);

                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                // Any exception in the flow is turned into the Result returned by the shared
                // handler, which may also fill message.
                return RevitUtilities.ExternalCommandExceptionHandler(ex, ref message);
            }
        }
    }
}
