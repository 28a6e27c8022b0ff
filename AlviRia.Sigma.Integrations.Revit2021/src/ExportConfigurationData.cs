/*
 * Merges the contents of a Revit document into an export configuration and writes edited codes and
 * descriptions back to the model. PopulateCategoriesFromModel first calls
 * GetFilteredElementsInModel, which may call PopulateFiltersFromModel. That helper fills the
 * shared uniqueCategories and uniqueElementTypes sets, which PopulateCategoriesFromModel then
 * reads to create or refresh categories, object types and quantity fields. InsertElement merges
 * one element into the same structure, including its materials and, for rooms, adjacent walls and
 * floor entries. The lookup methods resolve a parameter and build a LookupFileForm, and
 * UpdateModelElements pushes config values back inside one transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using AlviRia.Sigma.Integrations.Revit2021.ElementProperties;
using AlviRia.Sigma.Integrations.Revit2021.ExportConfiguration;
using AlviRia.Sigma.Integrations.Revit2021.Helpers;
using Transaction = Autodesk.Revit.DB.Transaction;
using System.Windows.Forms;
using AlviRia.Sigma.Integrations.Revit2021.UserInterface;
using System.Collections.Specialized;
using System.Xml.Linq;

namespace AlviRia.Sigma.Integrations.Revit2021
{
    /// <summary>
    /// Works against one Revit document; the two sets below keep their contents for the life of the
    /// instance.
    /// </summary>
    public class ExportConfigurationData : IExportConfigurationData
    {
        /// <summary>
        /// The document every collector, lookup and transaction in this class uses; the constructor
        /// guarantees it is not null.
        /// </summary>
        private readonly Document _document;

        /// <summary>
        /// Stored as passed in; the constructor does not check it for null.
        /// </summary>
        public SigmaExtensibleStorage ExtensibleStorage { get; set; }

        /// <summary>
        /// Pairs of a sample element and its element type, deduplicated through
        /// ElementTypeComparer. PopulateFiltersFromModel fills it and PopulateCategoriesFromModel
        /// reads it. Nothing in this class clears it, so entries from earlier scans stay.
        /// </summary>
        HashSet<(Element, ElementType)> uniqueElementTypes = new HashSet<(Element, ElementType)>(new ElementTypeComparer());
        /// <summary>
        /// Categories met during model scans, deduplicated through CategoryComparer; filled and
        /// read like the set above.
        /// </summary>
        HashSet<Category> uniqueCategories = new HashSet<Category>(new CategoryComparer());

        public ExportConfigurationData(Document document, SigmaExtensibleStorage extensibleStorage)
        {
            // Every method here dereferences _document, so a null document is rejected at
            // construction rather than failing later.
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }
            _document = document;
            ExtensibleStorage = extensibleStorage;
        }

        /// <summary>
        /// Mutates config in place: adds missing categories and object types, refreshes nameless
        /// ones, drops categories with no elements, and adds a default type where none remain.
        /// Returns the elements chosen by GetFilteredElementsInModel.
        /// </summary>
        public IEnumerable<Element> PopulateCategoriesFromModel(ExportConfiguration.ExportConfiguration config, bool retrieveSelectedExportElementsOnly)
        {
            // Must run before the loops below, because it is the step that can fill
            // uniqueCategories and uniqueElementTypes.
            var filteredElements = GetFilteredElementsInModel(_document, config, retrieveSelectedExportElementsOnly);

            foreach (var cat in uniqueCategories)
            {
                var categoryIntegerValue = cat.Id.IntegerValue;
                // Categories in config are keyed by the integer value of the Revit category id.
                var internalCategoryExists = config.Categories.TryGetValue(categoryIntegerValue, out var category);

                if (!internalCategoryExists)
                {
                    // A category seen in the model but missing from config is added under the
                    // Revit category name.
                    category = new ExportCategory(categoryIntegerValue, cat.Name);
                    config.Categories.Add(category);
                }
                else if (string.IsNullOrEmpty(category.Name))
                {
                    // An existing entry with an empty name is replaced. The new entry is built
                    // only from the id and the Revit name and is stored under the same key.
                    category = new ExportCategory(categoryIntegerValue, cat.Name);
                    config.Categories[categoryIntegerValue] = category;
                }
            }

            foreach (var element in uniqueElementTypes)
            {
                var elementType = element.Item2;

                // Uses the category of the element type, not of the sample element; types whose
                // category has no config entry are skipped.
                if (config.Categories.TryGetValue(elementType.Category.Id.IntegerValue, out var category))
                {
                    var typeIntegerValue = elementType.Id.IntegerValue;
                    var internalTypeExists = category.ObjectTypes.TryGetValue(typeIntegerValue, out var objType);

                    if (!internalTypeExists)
                    {
                        // A new object type is built from the type, the sample element and the
                        // name of the configured cost reference parameter.
                        objType = new ExportObjectType(category, elementType, element.Item1, config.ObjectTypeCostReferenceParameter.ToString());
                        category.ObjectTypes.Add(objType);
                    }
                    else if (string.IsNullOrEmpty(objType.Name))
                    {
                        // A nameless entry is rebuilt and written back under the same type key.
                        objType = new ExportObjectType(category, elementType, element.Item1, config.ObjectTypeCostReferenceParameter.ToString());
                        config.Categories[category.Id].ObjectTypes[typeIntegerValue] = objType;
                    }
                    else
                    {
                        // An entry that already has a name keeps its other settings; only its type
                        // parameters and its Code are refreshed. Code is read from the cost
                        // reference parameter.
                        objType.SetTypeParameters(element.Item1);
                        objType.Code = RevitUtilities.GetParameterValue(elementType.Parameters, config.ObjectTypeCostReferenceParameter.ToString());
                    }

                    if (objType != null)
                    {
                        // Add current element level quantity fields to quantity fields ist
                        foreach (var qField in objType.RevitQuantityFields)
                        {
                            // The lowercased field name is tested first, so a quantity field
                            // shared by several types is added once.
                            if (!config.QuantityFields.Contains(qField.Name.ToLower()))
                            {
                                config.QuantityFields.Add(qField);
                            }
                        }
                    }
                }
            }

            // Create default object type exports for object categories in model.
            foreach (var kvpCategory in config.Categories.ToList())
            {
                // The loop runs over a copied list, which is why categories can be removed from
                // config.Categories inside it.
                var category = kvpCategory.Value;

                // Looks up any element of this category in the document, using the integer id as a
                // BuiltInCategory. The collector does not exclude element types, so the match may
                // be a type. The same element later seeds the default type's parameters.
                var orderedElements = new FilteredElementCollector(_document).
					WherePasses(new ElementCategoryFilter((BuiltInCategory)category.Id)).
					FirstElement();

                // A category with no element in the document is dropped from the configuration
                // entirely.
                if (orderedElements == null)
                {
                    config.Categories.Remove(kvpCategory.Key);
                    continue;
                }

                // Remove categories without an object type name, there should only be one per category.

				foreach (var kvpObjectType in category.ObjectTypes.Where(ott => string.IsNullOrEmpty(ott.Value.Name)).ToList())
					category.ObjectTypes.Remove(kvpObjectType.Key);

				// The default type is added only when no named object type remains. For example, a
				// category whose only entry had an empty name ends up with a single "Default
				// <category>" entry under id -1.
				if (!category.ObjectTypes.Any())
				{
					// Add returns the added object type, so its defaults can be filled in
					// directly.
					var defaultObjectType = category.ObjectTypes.Add(new ExportObjectType(-1, category)
					{
						Name = "Default " + category.Name,
						Description = "",
						Code = "",
					});

					// Grouping parameters are read from the sample element only if the new default
					// type has none yet.
					if (defaultObjectType.AvailableGroupingParameters.Count == 0)
					{
						defaultObjectType.SetTypeParameters(orderedElements);
					}

					if (string.IsNullOrEmpty(defaultObjectType.ExportQuantityField))
					{
						// The default quantity field is chosen from the Revit category resolved
						// from the stored integer id.
						var revitCategory = Category.GetCategory(_document, new ElementId(category.Id));
						defaultObjectType.ExportQuantityField = defaultObjectType.GetDefaultQuantityParameterForCategory(revitCategory);
					}
				}
            }

            // These are the elements selected at the start; removing categories from config above
            // does not change this result.
            return filteredElements;
        }

        /// <summary>
        /// Uses its _document parameter rather than the field; the only shown caller passes the
        /// field. In "selected only" mode, filters come from config export flags. Otherwise they
        /// come from a full model scan.
        /// </summary>
        private IEnumerable<Element> GetFilteredElementsInModel(Document _document, ExportConfiguration.ExportConfiguration config, bool retrieveSelectedExportElementsOnly)
        {
            // The comparer makes each category appear once in the OR filter built below.
            var categoryFilters = new HashSet<ElementCategoryFilter>(new ElementCategoryFilterComparer());
            var objTypeIds = new List<ElementId>();

            if (!retrieveSelectedExportElementsOnly)
            {
                // A full scan also fills the shared sets that PopulateCategoriesFromModel reads
                // next.
                PopulateFiltersFromModel(categoryFilters);
            }
            else
            {
                foreach (var category in config.Categories)
                {
                    foreach (var type in category.Value.ObjectTypes)
                    {
                        // A type marked for export adds its category filter and its own type id,
                        // so only elements of that type pass.
                        if (type.Value.Export)
                        {
                            var catID = new ElementId(category.Value.Id);

                            if (catID != null)
                            {
                                categoryFilters.Add(new ElementCategoryFilter(catID));

                                var objTypeID = new ElementId(type.Value.Id);

                                if (objTypeID != null)
                                {
                                    objTypeIds.Add(objTypeID);
                                }
                            }
                        }
                        else if (category.Value.Export)
                        {
                            // When the type is not exported but its whole category is, every type
                            // id of the category is allowed. This runs once for each such type,
                            // and repeated ids leave the later Contains test unchanged.
                            var catID = new ElementId(category.Value.Id);

                            if (catID != null)
                            {
                                categoryFilters.Add(new ElementCategoryFilter(catID));
                                objTypeIds.AddRange(category.Value.ObjectTypes.Select(e => new ElementId(e.Value.Id)));
                            }
                        }
                    }
                }
            }

            ElementFilter multiCategoryFilter;
            IEnumerable<Element> filteredElementsInModel;

            // With no category filter, for example in selected mode with nothing marked for
            // export, the code falls back to a full model scan. In that case it returns every
            // element of the found categories with no type restriction.
            if (categoryFilters.Count > 0)
            {
                multiCategoryFilter = new LogicalOrFilter(categoryFilters.ToList<ElementFilter>());
            }
            else
            {
                // The fallback also fills uniqueCategories and uniqueElementTypes as a side
                // effect.
                PopulateFiltersFromModel(categoryFilters);

                multiCategoryFilter = new LogicalOrFilter(categoryFilters.ToList<ElementFilter>());
                filteredElementsInModel = new FilteredElementCollector(_document).
                    WhereElementIsNotElementType().
                    WherePasses(multiCategoryFilter).
                    ToElements();

                return filteredElementsInModel;
            }

            if (!retrieveSelectedExportElementsOnly)
            {
                // In full-model mode, every non-type element in the scanned categories is
                // returned.
                filteredElementsInModel = new FilteredElementCollector(_document).
                    WhereElementIsNotElementType().
                    WherePasses(multiCategoryFilter).
                    ToElements();
            }
            else
            {
                // Selected mode keeps only instances whose type id is in objTypeIds, compared by
                // ElementId equality. The Where is lazy, so this test runs when the caller
                // enumerates the result.
                filteredElementsInModel = new FilteredElementCollector(_document).
                    WhereElementIsNotElementType().
                    WherePasses(multiCategoryFilter).
                    ToElements().
                    Where(e => objTypeIds.Contains(e.GetTypeId()));
            }
           
            return filteredElementsInModel;
        }

        /// <summary>
        /// Scans every non-type element, excluding Revit link instances, detail components and
        /// imported object styles; the true argument inverts each category filter. Qualifying
        /// elements add their category to the given filter set and to uniqueCategories, and their
        /// element type to uniqueElementTypes.
        /// </summary>
        private void PopulateFiltersFromModel(HashSet<ElementCategoryFilter> categoryFilters)
        {
            // Options used only to test whether an element has geometry.
            var options = _document.Application.Create.NewGeometryOptions();
            var orderedElementCollector = new FilteredElementCollector(_document).
                WhereElementIsNotElementType().
                WherePasses(new ElementCategoryFilter(BuiltInCategory.OST_RvtLinks, true)).
                WherePasses(new ElementCategoryFilter(BuiltInCategory.OST_DetailComponents, true)).
                WherePasses(new ElementCategoryFilter(BuiltInCategory.OST_ImportObjectStyles, true));

            foreach (var elem in orderedElementCollector.ToElements())
            {
                // Elements without a category cannot be mapped to an export category and are
                // ignored.
                if (elem.Category == null)
                    continue;

                // Rooms and areas are kept without further checks. Any other element needs a
                // LevelId and geometry; get_Geometry returns null for elements without geometry.
                if (elem.Category.Id.IntegerValue != (int)BuiltInCategory.OST_Rooms && elem.Category.Id.IntegerValue != (int)BuiltInCategory.OST_Areas)
                {
                    if (elem.LevelId == null || elem.get_Geometry(options) == null)
                        continue;
                }

                // Thousands of elements in one category still yield one category entry and one
                // filter, because both sets deduplicate.
                uniqueCategories.Add(elem.Category);

                categoryFilters.Add(new ElementCategoryFilter(elem.Category.Id));

                // Only elements whose type resolves to a categorised ElementType contribute a
                // (sample element, type) pair.
                if (_document.GetElement(elem.GetTypeId()) is ElementType elementType && elementType.Category != null)
                {
                    uniqueElementTypes.Add((elem, elementType));
                }
            }
        }

        /// <summary>
        /// Convenience overload: grouping on and the element marked as present in the model.
        /// </summary>
        public void InsertElement(Element revitElement, ExportConfiguration.ExportConfiguration config)
        {
            InsertElement(revitElement, config, true, true);
        }

        /// <summary>
        /// Finds or creates, in config, the entries for this element's category, element type,
        /// materials and, for rooms, adjacent entries. It then adds unit options and quantity
        /// fields. Existing entries are reused, so repeated calls for elements of the same type
        /// update one object type.
        /// </summary>
        public void InsertElement(Element revitElement, ExportConfiguration.ExportConfiguration config, bool groupingActive, bool SetIsPresentInModel)
        {
            // Create the category object
            var categoryIntegerValue = revitElement.Category == null ? -1 : revitElement.Category.Id.IntegerValue;
            // Elements without a category share the key -1 under the name "(No category)".
            ExportCategory category;

            if (config.Categories.ContainsKey(categoryIntegerValue))
                category = config.Categories[categoryIntegerValue];
            else
            {
                category = new ExportCategory(categoryIntegerValue, revitElement.Category == null ? "(No category)" : revitElement.Category.Name);
                config.Categories.Add(category);
            }

            // Present-in-model flags are only ever set here, never cleared.
            if (SetIsPresentInModel)
            {
                category.IsPresentInModel = true;
            }

            //Create ElementType object
            var elementType = revitElement.Document.GetElement(revitElement.GetTypeId()) as ElementType;
            // Elements without an element type share the object type key -1 within their category.
            var elementTypeIntegerValue = elementType == null ? -1 : elementType.Id.IntegerValue;
            ExportObjectType objType;

            if (category.ObjectTypes.ContainsKey(elementTypeIntegerValue))
                objType = category.ObjectTypes[elementTypeIntegerValue];
            else
            {
                // Grouping is applied only when the object type is created; an existing entry
                // keeps its Grouping value.
                objType = new ExportObjectType(elementTypeIntegerValue, category) { Grouping= groupingActive};
                category.ObjectTypes.Add(objType);
            }

            if (SetIsPresentInModel)
            {
                objType.IsPresentInModel = true;
            }

            // Name, Description and Code are overwritten from the model on every call, so values
            // held in the config are replaced by the model's current values.
            objType.Name = elementType == null ? "Default " + revitElement.Category.Name : elementType.Name;
            objType.Description = elementType == null ? "" : RevitUtilities.GetParameterValue(elementType.Parameters, "Description");
            objType.Code = elementType == null ? "" : RevitUtilities.GetParameterValue(elementType.Parameters, config.ObjectTypeCostReferenceParameter.ToString());

            //Update ExportDefaults if not defined in configuration (from storage)
            if (string.IsNullOrEmpty(objType.ExportQuantityField))
            {
                // A quantity field that is already set is kept. Otherwise the category default is
                // used, and its export unit is derived from the display unit of the matching
                // element parameter if one is found.
                objType.ExportQuantityField = objType.GetDefaultQuantityParameterForCategory(revitElement.Category);
                var revitParam = RevitUtilities.GetParameterByName(revitElement, objType.ExportQuantityField);

                if (revitParam != null)
                    objType.ExportUnit = RevitUtilities.GetExportUnitForRevitUnit(revitParam.DisplayUnitType);
            }

			// A category marked for export forces its object types to export. This step never
			// turns export off.
			if (category.Export)
			{
				objType.Export = true;
			}

            // Add levelless quantity
            var unitifiedLengthParam = objType.AvailableParameters["Pcs"];
            // The piece count quantity is offered with Default and Pcs units and registered as a
            // general quantity field.
            unitifiedLengthParam.AvailableUnits.Add(ExportUnits.Default);
            unitifiedLengthParam.AvailableUnits.Add(ExportUnits.Pcs);
            config.QuantityFields.Add(unitifiedLengthParam.Name, DisplayUnitType.DUT_GENERAL);

            // The formula quantity is offered with Default and Formula units and registered with
            // the object type's export formula.
            var formulaUnitParam = objType.AvailableParameters["Formula"];
            formulaUnitParam.AvailableUnits.Add(ExportUnits.Default);
            formulaUnitParam.AvailableUnits.Add(ExportUnits.Formula);
            config.QuantityFields.Add(formulaUnitParam.Name, objType.ExportFormula);

            //Add object type level quantity fields
            foreach (Parameter parameter in revitElement.Parameters)
            {
                // Parameters without a definition have no name or type to classify and are
                // skipped.
                if (parameter.Definition == null)
                    continue;
                // The available-parameter entry is looked up by the parameter's definition name,
                // and unit options are added according to its parameter type. Types other than
                // area, length and volume get no units from this switch.
                var defaultParameter = objType.AvailableParameters[parameter.Definition.Name];

                switch (parameter.Definition.ParameterType)
                {
                    case ParameterType.Area:
                        defaultParameter.AvailableUnits.Add(ExportUnits.mm2);
                        defaultParameter.AvailableUnits.Add(ExportUnits.SquareFeet);
                        defaultParameter.AvailableUnits.Add(ExportUnits.m2);
                        break;
                    case ParameterType.Length:
                        defaultParameter.AvailableUnits.Add(ExportUnits.mm);
                        defaultParameter.AvailableUnits.Add(ExportUnits.Feet);
                        defaultParameter.AvailableUnits.Add(ExportUnits.m);
                        break;
                    case ParameterType.Volume:
                        defaultParameter.AvailableUnits.Add(ExportUnits.mm3);
                        defaultParameter.AvailableUnits.Add(ExportUnits.CubicFeet);
                        defaultParameter.AvailableUnits.Add(ExportUnits.CubicYards);
                        defaultParameter.AvailableUnits.Add(ExportUnits.m3);
                        break;
                }

                // Area, length and volume parameters, plus one further type tested by its integer
                // value, become quantity fields in the configuration.
                if (parameter.Definition.ParameterType == ParameterType.Area || parameter.Definition.ParameterType == ParameterType.Length || (int)parameter.Definition.ParameterType == 198
                    || parameter.Definition.ParameterType == ParameterType.Volume)
                {
                    config.QuantityFields.Add(parameter);
                }
            }

            //Add default units for several categories
            if (categoryIntegerValue == (int)BuiltInCategory.OST_StructuralColumns)
            {
                // Structural columns get length unit options, including Default, on their "Length"
                // parameter.
                var lengthParameter = objType.AvailableParameters["Length"];
                lengthParameter.AvailableUnits.Add(ExportUnits.Default);
                lengthParameter.AvailableUnits.Add(ExportUnits.mm);
                lengthParameter.AvailableUnits.Add(ExportUnits.Feet);
                lengthParameter.AvailableUnits.Add(ExportUnits.m);
            }
            else if (revitElement is CurtainSystem)
            {
                // Curtain systems get area unit options, including Default, on their "Area"
                // parameter.
                var areaParameter = objType.AvailableParameters["Area"];
                areaParameter.AvailableUnits.Add(ExportUnits.Default);
                areaParameter.AvailableUnits.Add(ExportUnits.mm2);
                areaParameter.AvailableUnits.Add(ExportUnits.SquareFeet);
                areaParameter.AvailableUnits.Add(ExportUnits.m2);
            }

            // Create material and adjacent object types.
            ICollection<ElementId> materialIDs = null;

            try
            {
                // GetMaterialIds(false) lists non-paint materials. It can throw for some elements;
                // the catch leaves materialIDs null, which skips the material step.
                materialIDs = revitElement.GetMaterialIds(false);
            }
            catch
            {
                // Continue to workaround lacking IsCuttingElementForMaterialQuantityTakeoff option by catching faults while unable to identify elements incapable of providing a material
            }

            if (materialIDs != null)
            {
                foreach (var material in materialIDs)
                {
                    // Ids that do not resolve to a Material are ignored.
                    var revitMaterial = revitElement.Document.GetElement(material) as Material;

                    if (revitMaterial != null)
                    {
                        ExportMaterial exportMaterial = null;

                        // Materials are keyed by the integer id of the Revit material, within each
                        // object type.
                        if (objType.Materials.ContainsKey(revitMaterial.Id.IntegerValue))
                            exportMaterial = objType.Materials[revitMaterial.Id.IntegerValue];
                        else
                        {
                            exportMaterial = new ExportMaterial(revitMaterial.Id.IntegerValue);
                            objType.Materials.Add(exportMaterial);
                        }

                        // Only an Undefined quantity field is replaced by Area; a field already
                        // chosen is kept.
                        if (exportMaterial.ExportQuantityField == ExportMaterialQuantityFields.Undefined)
                            exportMaterial.ExportQuantityField = ExportMaterialQuantityFields.Area;

                        if (SetIsPresentInModel)
                        {
                            exportMaterial.IsPresentInModel = true;
                        }

                        // Name, Description and Code are refreshed from the material on every
                        // call; Code comes from its Keynote parameter.
                        exportMaterial.Name = revitMaterial.Name;
                        exportMaterial.Description = RevitUtilities.GetParameterValue(revitMaterial.Parameters, "Description");
                        exportMaterial.Code = RevitUtilities.GetParameterValue(revitMaterial.Parameters, "Keynote");

                        // Every material is offered Area and Volume quantities with their unit
                        // options, including Default.
                        var areaParameter = exportMaterial.AvailableParameters.Add("Area");
                        areaParameter.AvailableUnits.Add(ExportUnits.Default);
						areaParameter.AvailableUnits.Add(ExportUnits.mm2);
                        areaParameter.AvailableUnits.Add(ExportUnits.SquareFeet);
                        areaParameter.AvailableUnits.Add(ExportUnits.m2);

                        var volumeParameter = exportMaterial.AvailableParameters.Add("Volume");
                        volumeParameter.AvailableUnits.Add(ExportUnits.Default);
                        volumeParameter.AvailableUnits.Add(ExportUnits.mm3);
                        volumeParameter.AvailableUnits.Add(ExportUnits.CubicFeet);
                        volumeParameter.AvailableUnits.Add(ExportUnits.CubicYards);
                        volumeParameter.AvailableUnits.Add(ExportUnits.m3);
                    }
                }
            }

            // Rooms get two adjacent entries, walls measured by length and floor measured by area.
            // Each is created once with an empty code and Default unit. Its name and description
            // are reset on every call.
            if (revitElement is Room)
            {
                ExportAdjacentElement wallAdjacentElement;

                if (objType.AdjacentElements.ContainsKey((int)AdjacentElementTypes.Walls))
                    wallAdjacentElement = objType.AdjacentElements[(int)AdjacentElementTypes.Walls];
                else
                {
                    wallAdjacentElement = new ExportAdjacentElement((int)AdjacentElementTypes.Walls)
                    {
                        Code = "",
                        ExportQuantityField = ExportAdjacentElementQuantityFields.Length,
                        ExportUnit = ExportUnits.Default
                    };

                    objType.AdjacentElements.Add(wallAdjacentElement);
                }

                wallAdjacentElement.Name = "Walls";
                wallAdjacentElement.Description = "Adjacent walls for room";

                if (SetIsPresentInModel)
                {
                    wallAdjacentElement.IsPresentInModel = true;
                }

                ExportAdjacentElement areaAdjacentElement;

                if (objType.AdjacentElements.ContainsKey((int)AdjacentElementTypes.Area))
                    areaAdjacentElement = objType.AdjacentElements[(int)AdjacentElementTypes.Area];
                else
                {
                    areaAdjacentElement = new ExportAdjacentElement((int)AdjacentElementTypes.Area)
                    {
                        Code = "",
                        ExportQuantityField = ExportAdjacentElementQuantityFields.Area,
                        ExportUnit = ExportUnits.Default
                    };

                    objType.AdjacentElements.Add(areaAdjacentElement);
                }

                areaAdjacentElement.Name = "Floor";
                areaAdjacentElement.Description = "Floor area";

                if (SetIsPresentInModel)
                {
                    areaAdjacentElement.IsPresentInModel = true;
                }
            }
        }
        public string GetLookupSigmaFileName(ExportObjectType objectType, ExportConfiguration.GroupByParameter groupByParameter)
        {
            var elementId = new ElementId(objectType.Id);
            var element = _document.GetElement(elementId);
            var parameter = RevitUtilities.GetParameterByName(element, groupByParameter.ToString());

            if (parameter == null)
                return "";

            var parameterGroupName = $"{RevitUtilities.GetFriendlyParameterGroupName(parameter.Definition.ParameterGroup.ToString())}.{parameter.Definition.Name}";
            var filterName = $"ObjectType.{parameterGroupName}";
            var lookupFileName = LookupFileForm.GetLookupSigmaFileName(filterName);

            return lookupFileName;
        }

        /// <summary>
        /// Returns an unshown LookupFileForm for the group-by parameter of the object type's
        /// element, or null after an information message if the parameter is missing. The caller is
        /// responsible for showing the form.
        /// </summary>
        public LookupFileForm DisplayElementPropertyLookupForm(ExportObjectType objectType, ExportConfiguration.GroupByParameter groupByParameter, string value)
        {
            var elementId = new ElementId(objectType.Id);
            var element = _document.GetElement(elementId);
            var parameter = RevitUtilities.GetParameterByName(element, groupByParameter.ToString());

            if (parameter == null)
            {
                System.Windows.Forms.MessageBox.Show($"Could not find parameter named '{groupByParameter.ToString()}'",
                    "Sigma Revit Integration",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);

                return null;
            }

            var parameterGroupName = $"{RevitUtilities.GetFriendlyParameterGroupName(parameter.Definition.ParameterGroup.ToString())}.{parameter.Definition.Name}";
            var filterName = $"ObjectType.{parameterGroupName}";
            var parameterCandidates = new StringCollection();

            // Every parameter of the element is offered as a "<group>.<name>" candidate, in the
            // same format as the filter name.
            foreach (Parameter p in element.Parameters)
            {
                var group = RevitUtilities.GetFriendlyParameterGroupName(p.Definition.ParameterGroup.ToString());

                parameterCandidates.Add($"{group}.{p.Definition.Name}");
            }

            var lookupForm = new LookupFileForm(filterName, parameterGroupName, value, parameterCandidates);

            return lookupForm;
        }

        /// <summary>
        /// Material variant of the lookup form, always bound to the keynote parameter and using the
        /// "Material." filter prefix.
        /// </summary>
        public LookupFileForm DisplayElementPropertyLookupForm(ExportMaterial material, string value)
        {
            var elementId = new ElementId(material.Id);
            var element = _document.GetElement(elementId);
            // The keynote parameter is found by the label LabelUtils gives for KEYNOTE_PARAM,
            // which is the user-interface name of that built-in parameter.
            var parameter = RevitUtilities.GetParameterByName(element, LabelUtils.GetLabelFor(BuiltInParameter.KEYNOTE_PARAM));

            if (parameter == null)
            {
                System.Windows.Forms.MessageBox.Show($"Could not find keynote parameter for material '{material.Name}'",
                    "Sigma Revit Integration",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);

                return null;
            }

            var parameterGroupName = $"{RevitUtilities.GetFriendlyParameterGroupName(parameter.Definition.ParameterGroup.ToString())}.{parameter.Definition.Name}";
            var filterName = $"Material.{parameterGroupName}";
            var parameterCandidates = new StringCollection();

            foreach (Parameter p in element.Parameters)
            {
                var group = RevitUtilities.GetFriendlyParameterGroupName(p.Definition.ParameterGroup.ToString());

                parameterCandidates.Add($"{group}.{p.Definition.Name}");
            }

            var lookupForm = new LookupFileForm(filterName, parameterGroupName, value, parameterCandidates);

            return lookupForm;
        }

        /// <summary>
        /// Writes each object type's Code and Description, and the Keynote and Description of its
        /// materials, back to the Revit elements. All of these writes happen inside one
        /// transaction.
        /// </summary>
        public void UpdateModelElements(ExportConfiguration.ExportConfiguration _config)
        {
            var transaction = new Transaction(_document, "Update Model Elements");
            // Parameter changes need an open transaction; any exception below rolls back every
            // change made so far and is rethrown.
            transaction.Start();

            try
            {
                foreach (var category in _config.Categories)
                {
                    var exportCategory = category.Value;

                    foreach (var objType in exportCategory.ObjectTypes)
                    {
                        // Object type keys are element type ids. Keys that do not resolve to an
                        // ElementType, such as the -1 default types, are skipped.
                        var revitElementType = _document.GetElement(new ElementId(objType.Key)) as ElementType;

                        if (revitElementType == null)
                            continue;

                        var exportObjectType = objType.Value;

                        // Code goes to the configured cost reference parameter, and Description to
                        // the "Description" parameter.
                        RevitUtilities.SetParameterValue(revitElementType, _config.ObjectTypeCostReferenceParameter, exportObjectType.Code);
                        RevitUtilities.SetParameterValue(revitElementType, new ExportConfiguration.GroupByParameter("Description"), exportObjectType.Description);

                        foreach (var material in revitElementType.GetMaterialIds(false))
                        {
                            var revitMaterial = revitElementType.Document.GetElement(material) as Material;

                            if (revitMaterial != null)
                            {
                                var Id = revitMaterial.Id.IntegerValue;
                                // The material is looked up by id in this object type's own
                                // material collection. Only materials found there get their
                                // Keynote and Description written.
                                var exportMaterial = exportObjectType.Materials[Id];

                                if (exportMaterial != null)
                                {
                                    RevitUtilities.SetParameterValue(revitMaterial, new ExportConfiguration.GroupByParameter("Keynote"), exportMaterial.Code);
                                    RevitUtilities.SetParameterValue(revitMaterial, new ExportConfiguration.GroupByParameter("Description"), exportMaterial.Description);
                                }
                            }
                        }
                    }
                }

                // The commit happens only after every category has been processed, so the model
                // changes all at once or not at all.
                transaction.Commit();
            }
            catch (Exception)
            {
                transaction.RollBack();
                throw;
            }
        }
    }
}
