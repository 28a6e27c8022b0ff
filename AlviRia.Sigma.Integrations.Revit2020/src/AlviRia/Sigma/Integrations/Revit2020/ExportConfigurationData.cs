/*
 * Builds the export configuration from a Revit document and writes parts of it back.
 * PopulateFiltersFromModel and PopulateCategoriesFromModel both walk the elements from
 * GetFilteredElementCollector and keep only rooms, areas and elements that yield geometry. The
 * first turns the kept elements into distinct category filters. The second feeds each kept element
 * to InsertElement, which finds or creates the matching category, object type, material and
 * adjacent-element entries and refreshes their names, codes and unit choices. The lookup methods
 * resolve a stored type or material id back to a model element and build a "group.name" parameter
 * key from it. UpdateModelElements goes the other way, copying codes and descriptions from the
 * config onto element types and materials.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Security.Permissions;

using System.Windows.Forms;

using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using RevitParameter = Autodesk.Revit.DB.Parameter;

using AlviRia.Sigma.Data;
using AlviRia.Sigma.Integrations.Revit2020.ExportConfiguration;
using AlviRia.Sigma.Integrations.Revit2020.ElementProperties;
using AlviRia.Sigma.Utilities;

#endregion //usings

namespace AlviRia.Sigma.Integrations.Revit2020
{
    public class ExportConfigurationData
        : IExportConfigurationData
    {
        /// <summary>
        /// Stored exactly as passed; the constructor does not check it, so it may be null.
        /// </summary>
        public SigmaExtensibleStorage ExtensibleStorage { get; set; }

        /// <summary>
        /// The document that every instance method reads from; it is set once by the constructor
        /// and is never null after that.
        /// </summary>
        Autodesk.Revit.DB.Document _document;

        public ExportConfigurationData(Autodesk.Revit.DB.Document document, SigmaExtensibleStorage extensibleStorage)
        {
            // Only the document is required; the storage argument is accepted even when it is
            // null.
            if (document == null) throw new ArgumentNullException("document");

            this._document = document;
            this.ExtensibleStorage = extensibleStorage;
        }

        /// <summary>
        /// Appends one ElementCategoryFilter for each distinct category among the kept elements, in
        /// the order the categories are first met. Entries already in the list are not consulted,
        /// so calling this twice on the same list adds every filter twice.
        /// </summary>
        public void PopulateFiltersFromModel(IList<ElementCategoryFilter> categoryFilters)
        {
            // Distinct ids are gathered first so that a category shared by many elements still
            // yields only one filter.
            List<ElementId> categoryIds = new List<ElementId>();

            var experimentalCollector = GetFilteredElementCollector(_document);
            // Default geometry options, used only to test whether an element produces any geometry
            // at all.
            var geometryOptions = _document.Application.Create.NewGeometryOptions();
            foreach (var element in experimentalCollector.ToElements())
            {
                // Elements without a category cannot give a filter, and the Id reads below need a
                // category.
                if (element.Category == null)
                    continue;

                //we want to skip elements in certain categories that don't have geometry
                if (element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Rooms
                 || element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Areas
                 || element.get_Geometry(geometryOptions) != null)
                {
                    if (!categoryIds.Contains(element.Category.Id))
                    {
                        categoryIds.Add(element.Category.Id);
                    }
                }
            }

            foreach (ElementId categoryId in categoryIds)
            {
                categoryFilters.Add(new ElementCategoryFilter(categoryId));
            }
        }

        /// <summary>
        /// Uses the same element walk and keep test as PopulateFiltersFromModel, but hands each
        /// kept element to InsertElement with presence marked. The config therefore gains every
        /// category, type and material found in the model, and entries it already held are
        /// refreshed.
        /// </summary>
        public void PopulateCategoriesFromModel(ExportConfiguration.ExportConfiguration config)
        {
            //get all elements
            var experimentalCollector = GetFilteredElementCollector(_document);
            var geometryOptions = _document.Application.Create.NewGeometryOptions();

            // do not itemize elements if an active category is found.
            bool itemize = (config.Categories.Count == 0) ? config.ItemizeElements : false;

            // The itemize value was fixed before this loop from the category count at entry, so
            // categories created during the loop do not change it. For example, an empty config
            // with ItemizeElements true makes every new category and type itemized, while a config
            // that already has one category makes none of them itemized.
            foreach (Element element in experimentalCollector.ToElements())
            {
                if (element.Category == null)
                    continue;

                //we want to skip elements in certain categories that don't have geometry
                if (element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Rooms
                 || element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Areas
                 || element.get_Geometry(geometryOptions) != null)
                {
                    InsertElement(element, config, itemize, true);
                }
            }
        }

        /// <summary>
        /// Builds a new, lazily evaluated collector of element instances, with element types
        /// excluded. Each ElementCategoryFilter is built with inverted set to true, so it removes
        /// one category instead of keeping it. The three excluded categories are given as raw
        /// numeric ids.
        /// </summary>
        public static FilteredElementCollector GetFilteredElementCollector(Document document)
        {
            FilteredElementCollector collector = new FilteredElementCollector(document)
                .WhereElementIsNotElementType()
                .WherePasses(new ElementCategoryFilter((BuiltInCategory)(-2000576), true))
                .WherePasses(new ElementCategoryFilter((BuiltInCategory)(-2000055), true))
                .WherePasses(new ElementCategoryFilter((BuiltInCategory)(-2000500), true));

            return collector;
        }

        /// <summary>
        /// Picks the default quantity field name for a category. A null category gives an empty
        /// string. Walls, floors and rooms give "Area", structural columns give "Volume", framing
        /// and cornices give "Length", and any other category, such as doors, gives "Pcs".
        /// </summary>
        private string GetDefaultQuantityParameterForCategory(Category category)
        {
            if (category == null)
                return string.Empty;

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
                case (int)BuiltInCategory.OST_Cornices:
                    return "Length";
                default:
                    return "Pcs";
            }
        }

        /// <summary>
        /// A convenience overload: the entries it creates are not itemized, and presence in the
        /// model is marked.
        /// </summary>
        public void InsertElement(Element revitElement, ExportConfiguration.ExportConfiguration config)
        {
            InsertElement(revitElement, config, false, true);
        }

        /// <summary>
        /// Finds or creates the category entry, keyed by category id, and then the type entry,
        /// keyed by type id, inside config. It then refreshes the type's name, code, quantity
        /// options and materials, and for rooms its adjacent elements. Settings already stored on
        /// an existing entry, such as Itemize and a chosen quantity field, are kept; only a newly
        /// created entry takes the itemize argument.
        /// </summary>
        public void InsertElement(Element revitElement, ExportConfiguration.ExportConfiguration config, bool itemize, bool SetIsPresentInModel)
        {
            // -1 gathers every element without a category under one shared "(No category)" entry.
            int categoryId = (revitElement.Category == null ? -1 : revitElement.Category.Id.IntegerValue);
            ExportCategory revitCategory = null;

            if (config.Categories.ContainsKey(categoryId))
            {
                revitCategory = config.Categories[categoryId];
            }
            else
            {
                revitCategory = new ExportCategory(categoryId, (revitElement.Category == null ? "(No category)" : revitElement.Category.Name));
                revitCategory.Itemize = itemize;
                config.Categories.Add(revitCategory);
            }

            // This flag only ever sets presence to true and never clears a flag set by an earlier
            // call.
            if (SetIsPresentInModel)
            {
                revitCategory.IsPresentInModel = true;
            }

            // The cast gives null when the element has no type; the type key then becomes -1, so
            // all such elements in one category share a single "Default …" type.
            ElementType revitType = revitElement.Document.GetElement(revitElement.GetTypeId()) as ElementType;

            int objectTypeId = (revitType == null ? -1 : revitType.Id.IntegerValue);
            ExportObjectType objectType = null;

            if (revitCategory.ObjectTypes.ContainsKey(objectTypeId))
            {
                objectType = revitCategory.ObjectTypes[objectTypeId];
            }
            else
            {
                objectType = new ExportObjectType(objectTypeId, revitCategory);
                // A new type is itemized when either its category or the argument asks for it. For
                // example, a category made itemized by an earlier call still makes its new type
                // itemized when the argument is false.
                objectType.Itemize = revitCategory.Itemize | itemize;
                revitCategory.ObjectTypes.Add(objectType);
            }

            if (SetIsPresentInModel)
            {
                objectType.IsPresentInModel = true;
            }

            // With no type the category name is used, or "(No category)" when the element has no
            // category.
            objectType.Name = (revitType == null ? "Default " + (revitElement.Category == null ? "(No category)" : revitElement.Category.Name) : revitType.Name);
            // Name, description and code are overwritten on every call, so they follow the model.
            // A type's code is read from the parameter named by
            // config.ObjectTypeCostReferenceParameter.
            objectType.Description = (revitType == null ? "" : RevitUtilities.GetParameterValue(revitType.Parameters, "Description"));
            objectType.Code = (revitType == null ? "" : RevitUtilities.GetParameterValue(revitType.Parameters, config.ObjectTypeCostReferenceParameter.ToString()));

            // The default quantity field is filled in only when none has been chosen, so a user's
            // choice survives repeated calls. ExportUnit keeps its previous value when the element
            // has no parameter with the default name.
            if (string.IsNullOrEmpty(objectType.ExportQuantityField))
            {
                objectType.ExportQuantityField = GetDefaultQuantityParameterForCategory(revitElement.Category);

                RevitParameter defaultParameter = RevitUtilities.GetParameterByName(revitElement, objectType.ExportQuantityField);
                if (defaultParameter != null)
                    objectType.ExportUnit = RevitUtilities.GetExportUnitForRevitUnit(defaultParameter.DisplayUnitType);
            }

            // Export is only ever switched on here, copied from the category; it is never switched
            // off.
            if (revitCategory.Export)
            {
                objectType.Export = true;
            }

            // The count ("Pcs") and formula quantities are registered for every type, together
            // with their unit choices, before any of the element's own parameters.
            ExportParameter countParameter = objectType.AvailableParameters["Pcs"];
            countParameter.AvailableUnits.Add(ExportUnits.Default);
            countParameter.AvailableUnits.Add(ExportUnits.Pcs);
            config.QuantityFields.Add(countParameter.Name, DisplayUnitType.DUT_GENERAL);

            ExportParameter formulaParameter = objectType.AvailableParameters["Formula"];
            formulaParameter.AvailableUnits.Add(ExportUnits.Default);
            formulaParameter.AvailableUnits.Add(ExportUnits.Formula);
            config.QuantityFields.Add(formulaParameter.Name, objectType.ExportFormula);

            // Every parameter that has a definition is listed with the Default unit, and area,
            // length and volume parameters also get their matching metric and imperial units.
            foreach (RevitParameter p in revitElement.Parameters)
            {
                if (p.Definition == null)
                    continue;

                ExportParameter exportParameter = objectType.AvailableParameters[p.Definition.Name];

                exportParameter.AvailableUnits.Add(ExportUnits.Default);
                switch (p.Definition.ParameterType)
                {
                    case ParameterType.Area:
                        exportParameter.AvailableUnits.Add(ExportUnits.mm2);
                        exportParameter.AvailableUnits.Add(ExportUnits.SquareFeet);
                        exportParameter.AvailableUnits.Add(ExportUnits.m2);
                        break;
                    case ParameterType.Length:
                        exportParameter.AvailableUnits.Add(ExportUnits.mm);
                        exportParameter.AvailableUnits.Add(ExportUnits.Feet);
                        exportParameter.AvailableUnits.Add(ExportUnits.m);
                        break;
                    case ParameterType.Volume:
                        exportParameter.AvailableUnits.Add(ExportUnits.mm3);
                        exportParameter.AvailableUnits.Add(ExportUnits.CubicFeet);
                        exportParameter.AvailableUnits.Add(ExportUnits.CubicYards);
                        exportParameter.AvailableUnits.Add(ExportUnits.m3);
                        break;
                    default:
                        break;
                }

                // Only these parameter kinds become selectable quantity fields on config: area,
                // length, volume and one kind given by a raw number. Parameters of other kinds
                // stay listed on the type but cannot be chosen as a quantity.
                if (p.Definition.ParameterType == ParameterType.Area
                    || p.Definition.ParameterType == ParameterType.Length
                    || p.Definition.ParameterType == (ParameterType)198
                    || p.Definition.ParameterType == ParameterType.Volume)
                {
                    config.QuantityFields.Add(p);
                }
            }

            // Structural columns get a "Length" entry and curtain systems an "Area" entry with
            // unit choices, whether or not the element exposes a parameter of that name. The two
            // checks are exclusive, and the column check is made first.
            if (categoryId == (int)BuiltInCategory.OST_StructuralColumns)
            {
                var exportParameterLength = objectType.AvailableParameters["Length"];
                exportParameterLength.AvailableUnits.Add(ExportUnits.Default);
                exportParameterLength.AvailableUnits.Add(ExportUnits.mm);
                exportParameterLength.AvailableUnits.Add(ExportUnits.Feet);
                exportParameterLength.AvailableUnits.Add(ExportUnits.m);
            }
            else if (revitElement is CurtainSystem)
            {
                var exportParameterArea = objectType.AvailableParameters["Area"];
                exportParameterArea.AvailableUnits.Add(ExportUnits.Default);
                exportParameterArea.AvailableUnits.Add(ExportUnits.mm2);
                exportParameterArea.AvailableUnits.Add(ExportUnits.SquareFeet);
                exportParameterArea.AvailableUnits.Add(ExportUnits.m2);
            }

            // materialIds stays null when GetMaterialIds throws; the exception is discarded and
            // the material step is skipped for this element.
            ICollection<ElementId> materialIds = null;

            try
            {
                materialIds = revitElement.GetMaterialIds(false);
            }
            catch
            {
            }

            if (materialIds != null)
            {
                foreach (ElementId eid2 in materialIds)
                {
                    Material revitMaterial = revitElement.Document.GetElement(eid2) as Material;

                    if (revitMaterial != null)
                    {
                        ExportMaterial objectMaterial = null;

                        if (objectType.Materials.ContainsKey(revitMaterial.Id.IntegerValue))
                            objectMaterial = objectType.Materials[revitMaterial.Id.IntegerValue];
                        else
                        {
                            objectMaterial = new ExportMaterial(revitMaterial.Id.IntegerValue);
                            objectType.Materials.Add(objectMaterial);
                        }

                        // A material that is new, or whose quantity field is still Undefined,
                        // defaults to Area; a field already chosen is left alone.
                        if (objectMaterial.ExportQuantityField == ExportMaterialQuantityFields.Undefined)
                            objectMaterial.ExportQuantityField = ExportMaterialQuantityFields.Area;

                        if (SetIsPresentInModel)
                        {
                            objectMaterial.IsPresentInModel = true;
                        }

                        // Name and description are refreshed on each call, and the material's code
                        // is read from its "Keynote" parameter. UpdateModelElements later writes
                        // the code back to that same parameter.
                        objectMaterial.Name = revitMaterial.Name;
                        objectMaterial.Description = RevitUtilities.GetParameterValue(revitMaterial.Parameters, "Description");
                        objectMaterial.Code = RevitUtilities.GetParameterValue(revitMaterial.Parameters, "Keynote");

                        // Every material gets area and volume quantity options, each with the
                        // Default unit plus its metric and imperial units.
                        var exportParameterArea = objectMaterial.AvailableParameters.Add("Area");
                        exportParameterArea.AvailableUnits.Add(ExportUnits.Default);
                        exportParameterArea.AvailableUnits.Add(ExportUnits.mm2);
                        exportParameterArea.AvailableUnits.Add(ExportUnits.SquareFeet);
                        exportParameterArea.AvailableUnits.Add(ExportUnits.m2);

                        var exportParameterVolume = objectMaterial.AvailableParameters.Add("Volume");
                        exportParameterVolume.AvailableUnits.Add(ExportUnits.Default);
                        exportParameterVolume.AvailableUnits.Add(ExportUnits.mm3);
                        exportParameterVolume.AvailableUnits.Add(ExportUnits.CubicFeet);
                        exportParameterVolume.AvailableUnits.Add(ExportUnits.CubicYards);
                        exportParameterVolume.AvailableUnits.Add(ExportUnits.m3);
                    }
                }
            }

            // Rooms get two adjacent-element entries with fixed ids: 1 for walls, measured by
            // length, and 2 for the floor, measured by area. Code, quantity field and unit are set
            // only when an entry is created, so later edits survive. Name and description are
            // reset on every call.
            if (revitElement is Autodesk.Revit.DB.Architecture.Room)
            {
                ExportAdjacentElement adjacentElement;

                if (objectType.AdjacentElements.ContainsKey(1))
                    adjacentElement = objectType.AdjacentElements[1];
                else
                {
                    adjacentElement = new ExportAdjacentElement(1);
                    adjacentElement.Code = "";
                    adjacentElement.ExportQuantityField = ExportAdjacentElementQuantityFields.Length;
                    adjacentElement.ExportUnit = ExportUnits.Default;
                    objectType.AdjacentElements.Add(adjacentElement);
                }

                adjacentElement.Name = "Walls";
                adjacentElement.Description = "Adjacent walls for room";
                if (SetIsPresentInModel)
                {
                    adjacentElement.IsPresentInModel = true;
                }

                if (objectType.AdjacentElements.ContainsKey(2))
                    adjacentElement = objectType.AdjacentElements[2];
                else
                {
                    adjacentElement = new ExportAdjacentElement(2);
                    adjacentElement.Code = "";
                    adjacentElement.ExportQuantityField = ExportAdjacentElementQuantityFields.Area;
                    adjacentElement.ExportUnit = ExportUnits.Default;
                    objectType.AdjacentElements.Add(adjacentElement);
                }

                adjacentElement.Name = "Floor";
                adjacentElement.Description = "Floor area";
                if (SetIsPresentInModel)
                {
                    adjacentElement.IsPresentInModel = true;
                }
            }
        }

        /// <summary>
        /// Resolves objectType.Id to the model element and finds the parameter named by
        /// groupByParameter on it. From these it builds the key "ObjectType.G.P", where G is the
        /// friendly group name and P is the parameter name, and returns the lookup file name stored
        /// for that key. It returns an empty string when the parameter is missing.
        /// </summary>
        public string GetLookupSigmaFileName(ExportObjectType objectType, GroupByParameter groupByParameter)
        {
            var objectTypeElementId = new ElementId(objectType.Id);
            var objectTypeElement = _document.GetElement(objectTypeElementId);
            var objectTypeParameter = RevitUtilities.GetParameterByName(objectTypeElement, groupByParameter.ToString());

            if (objectTypeParameter == null)
            {
                return "";
            }

            var elementPropertyGroup = string.Format("ObjectType.{0}.{1}", RevitUtilities.GetFriendlyParameterGroupName(objectTypeParameter.Definition.ParameterGroup.ToString()), objectTypeParameter.Definition.Name);
            var lookupFilename = LookupFileForm.GetLookupSigmaFileName(elementPropertyGroup);
            return lookupFilename;
        }

        /// <summary>
        /// Resolves the parameter the same way as GetLookupSigmaFileName. When the parameter is
        /// missing, it shows a message box and returns null. Otherwise it only constructs the form
        /// and returns it; showing the form is left to the caller.
        /// </summary>
        public LookupFileForm DisplayElementPropertyLookupForm(ExportObjectType objectType, GroupByParameter groupByParameter, string value)
        {
            var objectTypeElementId = new ElementId(objectType.Id);
            var objectTypeElement = _document.GetElement(objectTypeElementId);
            var objectTypeParameter = RevitUtilities.GetParameterByName(objectTypeElement, groupByParameter.ToString());

            if (objectTypeParameter == null)
            {
                System.Windows.Forms.MessageBox.Show(string.Format("Could not find parameter named '{0}'", groupByParameter.ToString()), "Sigma Revit Integration", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return null;
            }

            var parameterName = string.Format("{0}.{1}", RevitUtilities.GetFriendlyParameterGroupName(objectTypeParameter.Definition.ParameterGroup.ToString()), objectTypeParameter.Definition.Name);
            var elementPropertyGroup = string.Format("ObjectType.{0}", parameterName);

            var availableParameters = new System.Collections.Specialized.StringCollection();

            // Every parameter of the type element is offered as "group.name", using the same group
            // naming as parameterName, so the target parameter appears in the list in the same
            // form.
            foreach (RevitParameter p in objectTypeElement.Parameters)
            {
                var groupName = RevitUtilities.GetFriendlyParameterGroupName(p.Definition.ParameterGroup.ToString());
                availableParameters.Add(string.Format("{0}.{1}", groupName, p.Definition.Name));
            }

            var lookupForm = new LookupFileForm(elementPropertyGroup, parameterName, value, availableParameters);
            return lookupForm;
        }

        /// <summary>
        /// The material variant always targets the material's "Keynote" parameter and uses
        /// "Material." as the key prefix. Its error message names the material rather than the
        /// parameter.
        /// </summary>
        public LookupFileForm DisplayElementPropertyLookupForm(ExportMaterial material, string value)
        {
            var materialElementId = new ElementId(material.Id);
            var materialElement = _document.GetElement(materialElementId);
            var materialParameter = RevitUtilities.GetParameterByName(materialElement, "Keynote");

            if (materialParameter == null)
            {
                System.Windows.Forms.MessageBox.Show(string.Format("Could not find keynote parameter for material '{0}'", material.Name), "Sigma Revit Integration", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return null;
            }

            var parameterName = string.Format("{0}.{1}", RevitUtilities.GetFriendlyParameterGroupName(materialParameter.Definition.ParameterGroup.ToString()), materialParameter.Definition.Name);
            var elementPropertyGroup = string.Format("Material.{0}", parameterName);

            var availableParameters = new System.Collections.Specialized.StringCollection();

            foreach (RevitParameter p in materialElement.Parameters)
            {
                var groupName = RevitUtilities.GetFriendlyParameterGroupName(p.Definition.ParameterGroup.ToString());
                availableParameters.Add(string.Format("{0}.{1}", groupName, p.Definition.Name));
            }

            var lookupForm = new LookupFileForm(elementPropertyGroup, parameterName, value, availableParameters);
            return lookupForm;
        }

        /// <summary>
        /// This method iterates and commits the current configuration to the Revit Model.
        /// </summary>
        /// <param name="_config">The config.</param>
        public void UpdateModelElements(ExportConfiguration.ExportConfiguration _config)
        {
            // Walks the same elements as the populate methods and writes the mapped type's code to
            // the cost reference parameter and its description to "Description" on the element's
            // type. It writes each material's code to "Keynote" and its description to
            // "Description". A type shared by many instances is written once for each instance.
            var experimentalCollector = GetFilteredElementCollector(_document);
            var enumerator = experimentalCollector.GetEnumerator();

            while (enumerator.MoveNext())
            {
                var element = enumerator.Current as Element;
                var elementType = element.Document.GetElement(element.GetTypeId()) as ElementType;


                // Elements that lack a category or a type have no mapping entry to read from.
                if (element == null || element.Category == null || elementType == null)
                    continue;

                /*
                 * Fetch the mapping category.
                 */

                var catId = element.Category.Id.IntegerValue;

                // Only elements whose category and type already exist in the config are written;
                // other model elements are left unchanged.
                if (!_config.Categories.ContainsKey(catId))
                {
                    continue;
                }

                var mappingCategory = _config.Categories[catId];

                /*
                 * Fetch the mapping type.
                 */

                var typeId = elementType.Id.IntegerValue;

                if (!mappingCategory.ObjectTypes.ContainsKey(typeId))
                {
                    continue;
                }

                var mappingType = mappingCategory.ObjectTypes[typeId];

                /*
                 * Update type parameters.
                 */

                RevitUtilities.SetParameterValue(elementType, _config.ObjectTypeCostReferenceParameter, mappingType.Code);
                RevitUtilities.SetParameterValue(elementType, new GroupByParameter("Description"), mappingType.Description);

                /*
                 * Update the materials.
                 */

                foreach (var elementId in element.GetMaterialIds(false))
                {
                    var material = element.Document.GetElement(elementId) as Material;

                    if (material == null)
                        continue;

                    var materialId = material.Id.IntegerValue;
                    // A material is skipped when the type's mapping gives null for its id.
                    var mappingMaterial = mappingType.Materials[materialId];

                    if (mappingMaterial == null)
                        continue;

                    RevitUtilities.SetParameterValue(material, new GroupByParameter("Keynote"), mappingMaterial.Code);
                    RevitUtilities.SetParameterValue(material, new GroupByParameter("Description"), mappingMaterial.Description);
                }
            }
        }
    }
}
