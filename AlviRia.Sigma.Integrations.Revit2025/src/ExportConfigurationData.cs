/*
 * Builds and maintains an export configuration from an open Revit document and writes configured
 * codes and descriptions back into it. PopulateCategoriesFromModel first calls
 * GetFilteredElementsInModel to collect elements. On the full-scan path that call goes through
 * PopulateFiltersFromModel, which fills the shared uniqueCategories and uniqueElementTypes sets
 * that the merge steps then read. The config is then pruned and given default object types.
 * InsertElement registers a single element's category, object type, materials, quantity fields and
 * room adjacencies. The lookup-form methods build parameter-name keys from a model element, and
 * UpdateModelElements pushes config values back inside one transaction.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Data;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;

using AlviRia.Sigma.Integrations.Revit2025.ElementProperties;
using AlviRia.Sigma.Integrations.Revit2025.Helpers;

namespace AlviRia.Sigma.Integrations.Revit2025;

/// <summary>
/// Uses a primary constructor: the document is captured once and checked for null, while the
/// extensible storage stays replaceable through a public setter.
/// </summary>
public class ExportConfigurationData(Document document, SigmaExtensibleStorage extensibleStorage) : IExportConfigurationData
{
    /// <summary>
    /// Passing a null document fails at construction with ArgumentNullException, so every method
    /// can use _document without checking it.
    /// </summary>
    private readonly Document _document = document ?? throw new ArgumentNullException(nameof(document));
    public SigmaExtensibleStorage ExtensibleStorage { get; set; } = extensibleStorage;

    /// <summary>
    /// Holds (instance, type) pairs collected by PopulateFiltersFromModel and read by
    /// PopulateCategoriesFromModel. Nothing here clears it, so pairs gathered in one call remain
    /// for later calls on the same instance.
    /// </summary>
    private readonly HashSet<(Element, ElementType)> uniqueElementTypes = new(new ElementTypeComparer());
    /// <summary>
    /// Holds the categories seen during the last full scans, deduplicated by CategoryComparer. Like
    /// the pair set, it is only added to and never cleared here.
    /// </summary>
    private readonly HashSet<Category> uniqueCategories = new(new CategoryComparer());
    
    
    /// <summary>
    /// Merges the model's categories and element types into config, prunes categories with no
    /// elements in the document, and returns the collected elements. The merge loops only see data
    /// when the collection step ran a full scan; otherwise the sets are empty or hold results from
    /// earlier calls.
    /// </summary>
    public IEnumerable<Element> PopulateCategoriesFromModel(ExportConfiguration.ExportConfiguration config, bool retrieveSelectedExportElementsOnly)
    {
        // This call must come first, because on the full-scan path it is what fills
        // uniqueCategories and uniqueElementTypes.
        var revitElements = GetFilteredElementsInModel(_document, config, retrieveSelectedExportElementsOnly);

        // Add categories if not already added
        foreach (var uniqueCategory in uniqueCategories)
        {
            // Categories are keyed by the integer value of their Revit id throughout the config.
            int categoryId = uniqueCategory.Id.IntegerValue;

            // An existing entry with a non-empty name is left untouched. An entry whose name is
            // empty is replaced by a freshly constructed ExportCategory under the same key.
            if (!config.Categories.TryGetValue(categoryId, out var category))
            {
                category = new ExportConfiguration.ExportCategory(categoryId, uniqueCategory.Name);
                config.Categories.Add(category);
            }
            else if (string.IsNullOrEmpty(category.Name))
            {
                category = new ExportConfiguration.ExportCategory(categoryId, uniqueCategory.Name);
                config.Categories[categoryId] = category;
            }
        }

        // Add object types to categories if not already added
        foreach (var uniqueElementType in uniqueElementTypes)
        {
            var uniqueObjectType = uniqueElementType.Item2;
            var objectInstance = uniqueElementType.Item1;
            ExportConfiguration.ExportCategory category;

            // The key comes from the element type's category, not the instance's. A type whose
            // category is not already in config is skipped entirely.
            int categoryId = uniqueObjectType.Category.Id.IntegerValue;
            if (config.Categories.TryGetValue(categoryId, out category))
            {
                int uniqueObjectTypeId = uniqueObjectType.Id.IntegerValue;

                if (!category.ObjectTypes.TryGetValue(uniqueObjectTypeId, out var objectType))
                {
                    // A new object type is built from the type, a sample instance of it and the
                    // name of the configured cost-reference parameter.
                    objectType = new ExportConfiguration.ExportObjectType(category, uniqueObjectType, objectInstance, config.ObjectTypeCostReferenceParameter.ToString());
                    category.ObjectTypes.Add(objectType);
                }
                else if (string.IsNullOrEmpty(objectType.Name))
                {
                    objectType = new ExportConfiguration.ExportObjectType(category, uniqueObjectType, objectInstance, config.ObjectTypeCostReferenceParameter.ToString());
                    config.Categories[category.Id].ObjectTypes[uniqueObjectTypeId] = objectType;
                }
                else
                {
                    // For an object type that already has a name, the type parameters are
                    // refreshed from the instance and Code is re-read from the type's
                    // cost-reference parameter.
                    objectType.SetTypeParameters(objectInstance);
                    objectType.Code = RevitUtilities.GetParameterValue(uniqueObjectType.Parameters, config.ObjectTypeCostReferenceParameter.ToString());
                }

                // Add all quantity fields to config
                if (objectType != null)
                {
                    foreach (var qf in objectType.RevitQuantityFields)
                    {
                        // Field names are compared in lower case. The cast requires QuantityFields
                        // to be a Collection<RevitQuantityField> at runtime; any other type throws
                        // InvalidCastException.
                        if (!config.QuantityFields.Contains(qf.Name.ToLower()))
                            ((Collection<RevitQuantityField>)config.QuantityFields).Add(qf);
                    }
                }
            }
        }
        // Remove any categories from config that are not added from filter
        foreach (var catKvp in config.Categories.ToList())
        {
            var configCategory = catKvp.Value;

            // Check if all object categories exist in model, appearantly the above filter
            // doesn't always work as expected
            var catElementFilter = new FilteredElementCollector(_document)
                .WherePasses(new ElementCategoryFilter((BuiltInCategory)configCategory.Id))
                .FirstElement();

            if (catElementFilter == null)
            {
                // The whole category is dropped, together with any settings it held, when nothing
                // in the document has that category.
                config.Categories.Remove(catKvp.Key);
                continue;
            }
            // Remove object types with no name
            foreach (var ottKvp in configCategory.ObjectTypes.Where(ott => string.IsNullOrEmpty(ott.Value.Name)).ToList())
            {
                configCategory.ObjectTypes.Remove(ottKvp.Key);
            }

            // Add default object type
            if (configCategory.ObjectTypes.Any() == false)
            {
                // A category left with no object types gets a placeholder with id -1. For a
                // category named "Walls", it is named "Default Walls".
                var newObjectType = configCategory.ObjectTypes.Add(new ExportConfiguration.ExportObjectType(-1, configCategory)
                {
                    Name = "Default " + configCategory.Name,
                    Description = "",
                    Code = ""
                });

                // Default object type needs group parameters and default export quantity field set
                if (newObjectType.AvailableGroupingParameters.Count == 0)
                {
                    // The first element found for the category supplies the parameters. Because of
                    // the collector above, this element may be an element type rather than an
                    // instance.
                    newObjectType.SetTypeParameters(catElementFilter);
                }
                if (string.IsNullOrEmpty(newObjectType.ExportQuantityField))
                {
                    // The config id is turned back into an ElementId to look up the Revit category
                    // used for choosing the default quantity parameter.
                    Category revitCategory = Category.GetCategory(_document, new ElementId(configCategory.Id));
                    newObjectType.ExportQuantityField = newObjectType.GetDefaultQuantityParameterForCategory(revitCategory);
                }
            }
        }

        return revitElements;
    }

    /// <summary>
    /// Get all Revit elements to use for export, based on category and object type selected in config.
    /// <br/><b>NOTE:</b> We can't retrieve the MEPCurve elements by Family element category, as only their
    /// Family type element category can be retrieved from Revit. Therefore we always get all families,
    /// not just the ones selected for export.
    /// </summary>
    /// <param name="retrieveSelectedExportElementsOnly">For exporting, we only want to retrieve the selected object types,
    /// as we don't have to check if element is null, and retrieval is much faster.<br/><br/>
    /// When populating schema config, we want all categories and object types, so we retrieve all elements.
    /// </param>
    private IEnumerable<Element> GetFilteredElementsInModel(Document _document, ExportConfiguration.ExportConfiguration config,
                                                            bool retrieveSelectedExportElementsOnly)
    {
        // Category filters are deduplicated by ElementCategoryFilterComparer, so each category
        // appears once in the OR filter built below.
        var filters = new HashSet<ElementCategoryFilter>(new ElementCategoryFilterComparer());

        // when exporting, only retrieve the object types that are selected in the config
        List<ElementId> objTypeIds = new();

        // The full-scan path ignores the config's export flags and also fills the shared category
        // and type sets.
        if (!retrieveSelectedExportElementsOnly)
        {
            PopulateFiltersFromModel(filters);
        }
        else
        {
            // An object type flagged Export contributes its category and its own id. An unflagged
            // object type in a category flagged Export contributes the category and every object
            // type id of that category. That AddRange runs once per unflagged object type, so ids
            // can repeat in the list. A category with no object types adds nothing.
            foreach (var catKvp in config.Categories)
            {
                var cat = catKvp.Value;
                foreach (var objTypeKvp in cat.ObjectTypes)
                {
                    var objType = objTypeKvp.Value;

                    if (objType.Export)
                    {
                        ElementId catId = new ElementId(cat.Id);
                        if (catId is not null)
                        {
                            filters.Add(new ElementCategoryFilter(catId));
                            ElementId objTypeId = new ElementId(objType.Id);
                            if (objTypeId is not null)
                            {
                                objTypeIds.Add(objTypeId);
                            }
                        }
                    }
                    else if (cat.Export)
                    {
                        ElementId catId = new ElementId(cat.Id);
                        if (catId is not null)
                        {
                            filters.Add(new ElementCategoryFilter(catId));
                            objTypeIds.AddRange(cat.ObjectTypes.Select(e => new ElementId(e.Value.Id)));
                        }
                    }
                }
            }
        }

        if (filters.Count > 0)
        {
            // The category filters are ORed, so an element passes if it belongs to any collected
            // category.
            ElementFilter elementFilter = new LogicalOrFilter(filters.ToList<ElementFilter>());

            if (!retrieveSelectedExportElementsOnly)
            {
                return new FilteredElementCollector(_document)
                    .WhereElementIsNotElementType()
                    .WherePasses(elementFilter)
                    .ToElements();
            }

            // Narrows the result to elements whose type id is in the list. An object type with id
            // -1 becomes ElementId(-1), the invalid id, so a default object type matches elements
            // that have no type. Each element costs a linear search of the list.
            return new FilteredElementCollector(_document)
                .WhereElementIsNotElementType()
                .WherePasses(elementFilter)
                .ToElements()
                .Where(e => objTypeIds.Contains(e.GetTypeId()));
        }
        else
        {
            // Reached when nothing in config is flagged for export, or when the full scan found no
            // categories. It falls back to a full scan, so the selected-only request then returns
            // every qualifying element.
            PopulateFiltersFromModel(filters);

            ElementFilter elementFilter = new LogicalOrFilter(filters.ToList<ElementFilter>());
            return new FilteredElementCollector(_document)
                .WhereElementIsNotElementType()
                .WherePasses(elementFilter)
                .ToElements();
        }
    }

    /// <summary>
    /// Scans the document once, adding a category filter for each qualifying element's category and
    /// recording categories and (instance, type) pairs in the shared sets.
    /// </summary>
    private void PopulateFiltersFromModel(HashSet<ElementCategoryFilter> categoryFilters)
    {
        // Default geometry options are used only to test whether an element has any geometry at
        // all.
        var geometryOptions = _document.Application.Create.NewGeometryOptions();

        // Each inverted ElementCategoryFilter excludes one category, and the chained WherePasses
        // calls AND them. The result is all instances except detail components, generic
        // annotations and text notes.
        IList<Element> elements = new FilteredElementCollector(_document)
            .WhereElementIsNotElementType()
            .WherePasses(new ElementCategoryFilter(BuiltInCategory.OST_DetailComponents, true))
            .WherePasses(new ElementCategoryFilter(BuiltInCategory.OST_GenericAnnotation, true))
            .WherePasses(new ElementCategoryFilter(BuiltInCategory.OST_TextNotes, true))
            .ToElements();

        foreach (var revitElement in elements)
        {
            if (revitElement.Category is not null)
            {
                // Rooms and areas are always taken. Any other element needs a level id and
                // non-null geometry, and computing geometry for each element makes this loop the
                // costly part of a full scan.
                if (revitElement.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Rooms
                 || revitElement.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Areas
                   || (revitElement.LevelId != null && revitElement.get_Geometry(geometryOptions) != null))
                {
                    // The category and its filter are recorded even when the element has no usable
                    // type.
                    uniqueCategories.Add(revitElement.Category);
                    categoryFilters.Add(new ElementCategoryFilter(revitElement.Category.Id));

                    // An element is added as a pair only if its type resolves to an ElementType
                    // that has a category, which matches the category lookup in
                    // PopulateCategoriesFromModel.
                    var revitElementType = revitElement.Document.GetElement(revitElement.GetTypeId()) as ElementType;
                    if (revitElementType != null && revitElementType.Category is not null)
                    {
                        uniqueElementTypes.Add(new(revitElement, revitElementType));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Insert given element and its category and objectType to config, if it doesn't exits.
    /// <br/> Quantity fields are also added to main config if they don't already exist.
    /// </summary>
    /// <param name="revitElement">Element to insert to config.</param>
    /// <param name="config">Config to insert category, object type, and quantity fields into.</param>
    public void InsertElement(Element revitElement, ExportConfiguration.ExportConfiguration config)
    {
        // Defaults both to grouping new object types and to marking the inserted entries as
        // present in the model.
        InsertElement(revitElement, config, true, true);
    }

    /// <summary>
    /// Insert given element and its category and objectType to config, if it doesn't exits.
    /// <br/> Quantity fields are also added to main config if they don't already exist.
    /// </summary>
    /// <param name="revitElement">Element to insert to config.</param>
    /// <param name="config">Config to insert category, object type, and quantity fields into.</param>
    /// /// <param name="groupingActive">When inserting object types, set grouping to this option.</param>
    public void InsertElement(Element revitElement, ExportConfiguration.ExportConfiguration config,
                              bool groupingActive, bool SetIsPresentInModel)
    {
        // An element without a category is filed under key -1 and named "(No category)" below.
        int categoryId = revitElement.Category == null ? -1 : revitElement.Category.Id.IntegerValue;
        ExportConfiguration.ExportCategory category;

        if (config.Categories.ContainsKey(categoryId))
        {
            category = config.Categories[categoryId];
        }
        else
        {
            category = new ExportConfiguration.ExportCategory(categoryId,
                                                               revitElement.Category == null ? "(No category)" : revitElement.Category.Name);
            config.Categories.Add(category);
        }

        // The presence flag is only ever set to true here, never cleared.
        if (SetIsPresentInModel) { category.IsPresentInModel = true; }
        var elementType = revitElement.Document.GetElement(revitElement.GetTypeId()) as ElementType;
        // An element without a type resolves to object type key -1, the same id used for default
        // object types.
        int objectTypeId = elementType == null ? -1 : elementType.Id.IntegerValue;

        ExportConfiguration.ExportObjectType objType;

        if (category.ObjectTypes.ContainsKey(objectTypeId))
        {
            objType = category.ObjectTypes[objectTypeId];
        }
        else
        {
            objType = new ExportConfiguration.ExportObjectType(objectTypeId, category);
            // Grouping is applied only when the object type is created, so existing entries keep
            // their grouping.
            objType.Grouping = groupingActive;
            category.ObjectTypes.Add(objType);
        }

        if (SetIsPresentInModel) { objType.IsPresentInModel = true; }
        // For an element with no type, the name is built from Category.Name, or from
        // "(No category)" when the category is also null.
        objType.Name = elementType == null ? "Default " + (revitElement.Category == null ? "(No category)" : revitElement.Category.Name) : elementType.Name;
        objType.Description = elementType == null ? "" : RevitUtilities.GetParameterValue(elementType.Parameters, "Description");
        objType.Code = elementType == null ? "" : RevitUtilities.GetParameterValue(elementType.Parameters, config.ObjectTypeCostReferenceParameter.ToString());

        // The default quantity field is chosen only once. Its unit is taken from this element's
        // parameter of that name, and ExportUnit is left as it was if the element lacks that
        // parameter.
        if (string.IsNullOrEmpty(objType.ExportQuantityField))
        {
            objType.ExportQuantityField = objType.GetDefaultQuantityParameterForCategory(revitElement.Category);
            var qfParameter = RevitUtilities.GetParameterByName(revitElement, objType.ExportQuantityField);
            if (qfParameter is not null)
            {
                // Set unit for export quantity field to current unit
                objType.ExportUnit = RevitUtilities.GetExportUnitForRevitUnit(qfParameter.GetUnitTypeId());
            }
        }

        // A category flagged Export forces its object type to export, but an unflagged category
        // never clears the flag.
        if (category.Export)
        {
            objType.Export = true;
        }
        // The Pcs and Formula entries get Default plus their own unit. Both are added to the
        // config's quantity fields on each call, Pcs with UnitTypeId.General and Formula with the
        // object type's export formula.
        var pcsParam = objType.AvailableParameters["Pcs"];
        pcsParam.AvailableUnits.Add(ExportConfiguration.ExportUnits.Default);
        pcsParam.AvailableUnits.Add(ExportConfiguration.ExportUnits.Pcs);
        config.QuantityFields.Add(pcsParam.Name, UnitTypeId.General);
        var formulaParam = objType.AvailableParameters["Formula"];
        formulaParam.AvailableUnits.Add(ExportConfiguration.ExportUnits.Default);
        formulaParam.AvailableUnits.Add(ExportConfiguration.ExportUnits.Formula);
        config.QuantityFields.Add(formulaParam.Name, objType.ExportFormula);

        foreach (Parameter parameter in revitElement.Parameters)
        {
            // Parameters without a definition are skipped, and every other parameter gets an entry
            // in AvailableParameters.
            if (parameter.Definition is not null)
            {
                var availableParam = objType.AvailableParameters[parameter.Definition.Name];

                // Append any quantity parameters that are new
                var forgeId = parameter.Definition.GetDataType();

                // Area, length and volume parameters get metric and imperial unit choices and
                // become config quantity fields. Mass parameters are added as quantity fields with
                // no unit choices.
                if (RevitUtilities.IsOfForgeTypeId(forgeId, SpecTypeId.Area))
                {
                    availableParam.AvailableUnits.Add(ExportConfiguration.ExportUnits.mm2);
                    availableParam.AvailableUnits.Add(ExportConfiguration.ExportUnits.SquareFeet);
                    availableParam.AvailableUnits.Add(ExportConfiguration.ExportUnits.m2);
                    config.QuantityFields.Add(parameter);
                }
                else if (RevitUtilities.IsOfForgeTypeId(forgeId, SpecTypeId.Length))
                {
                    availableParam.AvailableUnits.Add(ExportConfiguration.ExportUnits.mm);
                    availableParam.AvailableUnits.Add(ExportConfiguration.ExportUnits.Feet);
                    availableParam.AvailableUnits.Add(ExportConfiguration.ExportUnits.m);
                    config.QuantityFields.Add(parameter);
                }
                else if (RevitUtilities.IsOfForgeTypeId(forgeId, SpecTypeId.Volume))
                {
                    availableParam.AvailableUnits.Add(ExportConfiguration.ExportUnits.mm3);
                    availableParam.AvailableUnits.Add(ExportConfiguration.ExportUnits.CubicFeet);
                    availableParam.AvailableUnits.Add(ExportConfiguration.ExportUnits.CubicYards);
                    availableParam.AvailableUnits.Add(ExportConfiguration.ExportUnits.m3);
                    config.QuantityFields.Add(parameter);
                }
                else if (RevitUtilities.IsOfForgeTypeId(forgeId, SpecTypeId.Mass))
                {
                    config.QuantityFields.Add(parameter);
                }
            }
        }

        // Structural columns and curtain systems get Length and Area entries respectively,
        // including Default, regardless of which parameters the element itself carries.
        if (categoryId == (int)BuiltInCategory.OST_StructuralColumns)
        {
            var param = objType.AvailableParameters["Length"];
            param.AvailableUnits.Add(ExportConfiguration.ExportUnits.Default);
            param.AvailableUnits.Add(ExportConfiguration.ExportUnits.mm);
            param.AvailableUnits.Add(ExportConfiguration.ExportUnits.Feet);
            param.AvailableUnits.Add(ExportConfiguration.ExportUnits.m);
        }
        else if (revitElement is CurtainSystem)
        {
            var param = objType.AvailableParameters["Area"];
            param.AvailableUnits.Add(ExportConfiguration.ExportUnits.Default);
            param.AvailableUnits.Add(ExportConfiguration.ExportUnits.mm2);
            param.AvailableUnits.Add(ExportConfiguration.ExportUnits.SquareFeet);
            param.AvailableUnits.Add(ExportConfiguration.ExportUnits.m2);
        }

        ICollection<ElementId> materialIds = null;
        // Calls to GetMaterialIds that throw are swallowed, leaving materialIds null so the
        // material step is skipped for that element.
        try
        {
            materialIds = revitElement.GetMaterialIds(false);
        }
        catch
        {
            // ignored
        }

        if (materialIds != null)
        {
            foreach (ElementId materialId in materialIds)
            {
                var revitMaterial = revitElement.Document.GetElement(materialId) as Material;
                if (revitMaterial is not null)
                {
                    ExportConfiguration.ExportMaterial material = null;

                    // Materials are keyed by the integer id of the Revit material within each
                    // object type.
                    if (objType.Materials.ContainsKey(revitMaterial.Id.IntegerValue))
                    {
                        material = objType.Materials[revitMaterial.Id.IntegerValue];
                    }
                    else
                    {
                        material = new ExportConfiguration.ExportMaterial(revitMaterial.Id.IntegerValue);
                        objType.Materials.Add(material);
                    }

                    // A material gets Area as its export quantity only while it is still None, so
                    // a choice already made is kept.
                    if (material.ExportQuantityField == ExportConfiguration.ExportMaterialQuantityFields.None)
                    {
                        material.ExportQuantityField = ExportConfiguration.ExportMaterialQuantityFields.Area;
                    }

                    if (SetIsPresentInModel) { material.IsPresentInModel = true; }

                    material.Name = revitMaterial.Name;
                    material.Description = RevitUtilities.GetParameterValue(revitMaterial.Parameters, "Description");
                    // The material code is read from its "Keynote" parameter, and name,
                    // description and code are refreshed on every call.
                    material.Code = RevitUtilities.GetParameterValue(revitMaterial.Parameters, "Keynote");

                    // Add material parameters
                    var availableParam = material.AvailableParameters.Add("Area");
                    availableParam.AvailableUnits.Add(ExportConfiguration.ExportUnits.Default);
                    availableParam.AvailableUnits.Add(ExportConfiguration.ExportUnits.mm2);
                    availableParam.AvailableUnits.Add(ExportConfiguration.ExportUnits.SquareFeet);
                    availableParam.AvailableUnits.Add(ExportConfiguration.ExportUnits.m2);
                    availableParam = material.AvailableParameters.Add("Volume");
                    availableParam.AvailableUnits.Add(ExportConfiguration.ExportUnits.Default);
                    availableParam.AvailableUnits.Add(ExportConfiguration.ExportUnits.mm3);
                    availableParam.AvailableUnits.Add(ExportConfiguration.ExportUnits.CubicFeet);
                    availableParam.AvailableUnits.Add(ExportConfiguration.ExportUnits.CubicYards);
                    availableParam.AvailableUnits.Add(ExportConfiguration.ExportUnits.m3);
                }
            }
        }

        // Rooms get two adjacent-element entries under fixed keys: 1 for walls measured by length
        // and 2 for the floor measured by area. Code, quantity field and unit are set only when an
        // entry is created, while name and description are rewritten each call.
        if (revitElement is Room)
        {
            ExportConfiguration.ExportAdjacentElement adjElement;

            if (objType.AdjacentElements.ContainsKey(1))
            {
                adjElement = objType.AdjacentElements[1];
            }
            else
            {
                adjElement = new ExportConfiguration.ExportAdjacentElement(1)
                {
                    Code = "",
                    ExportQuantityField = ExportConfiguration.ExportAdjacentElementQuantityFields.Length,
                    ExportUnit = ExportConfiguration.ExportUnits.Default
                };
                objType.AdjacentElements.Add(adjElement);
            }
            adjElement.Name = "Walls";
            adjElement.Description = "Adjacent walls for room";
            if (SetIsPresentInModel) { adjElement.IsPresentInModel = true; }

            ExportConfiguration.ExportAdjacentElement adjElement2;

            if (objType.AdjacentElements.ContainsKey(2))
            {
                adjElement2 = objType.AdjacentElements[2];
            }
            else
            {
                adjElement2 = new ExportConfiguration.ExportAdjacentElement(2)
                {
                    Code = "",
                    ExportQuantityField = ExportConfiguration.ExportAdjacentElementQuantityFields.Area,
                    ExportUnit = ExportConfiguration.ExportUnits.Default
                };
                objType.AdjacentElements.Add(adjElement2);
            }

            adjElement2.Name = "Floor";
            adjElement2.Description = "Floor area";
            if (SetIsPresentInModel) { adjElement2.IsPresentInModel = true; }
        }
    }


    /// <summary>
    /// The object type id is treated as an element id, and the group-by parameter is looked up by
    /// its ToString name. An empty string is returned when no such parameter is found.
    /// </summary>
    public string GetLookupSigmaFileName(ExportConfiguration.ExportObjectType objectType,
                                         ExportConfiguration.GroupByParameter groupByParameter)
    {
        ElementId groupBy = new ElementId(objectType.Id);
        var parameter = RevitUtilities.GetParameterByName(_document.GetElement(groupBy), groupByParameter.ToString());
        if (parameter is null)
        {
            return "";
        }
        return LookupFileForm.GetLookupSigmaFileName($"ObjectType.{RevitUtilities.GetFriendlyParameterGroupName(parameter.Definition.GetGroupTypeId().ToString())}.{parameter.Definition.Name}");
    }


    /// <summary>
    /// Display form to edit lookup file for given parameter value
    /// </summary>
    public LookupFileForm DisplayElementPropertyLookupForm(ExportConfiguration.ExportObjectType objectType,
                                                           ExportConfiguration.GroupByParameter groupByParameter,
                                                           string value)
    {
        ElementId groupBy = new ElementId(objectType.Id);
        var element = _document.GetElement(groupBy);

        var parameter = RevitUtilities.GetParameterByName(element, groupByParameter.ToString());

        if (parameter is null)
        {
            System.Windows.Forms.MessageBox.Show($"Could not find parameter named '{groupByParameter.ToString()}'",
                                                 "Sigma Revit Integration", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
            return null;
        }

        // The parameter is identified as "<friendly group>.<name>", and propertyGroup adds the
        // "ObjectType." prefix, matching the key format in GetLookupSigmaFileName.
        string elementType = $"{RevitUtilities.GetFriendlyParameterGroupName(parameter.Definition.GetGroupTypeId().ToString())}.{parameter.Definition.Name}";
        string propertyGroup = $"ObjectType.{elementType}";

        StringCollection objectTypeProperties = new StringCollection();

        // Every parameter of the element is offered in the same "<group>.<name>" form for the
        // form's property list.
        foreach (Parameter _parameter in element.Parameters)
        {
            string groupName = RevitUtilities.GetFriendlyParameterGroupName(_parameter.Definition.GetGroupTypeId().ToString());

            objectTypeProperties.Add($"{groupName}.{_parameter.Definition.Name}");
        }
        return new LookupFileForm(propertyGroup, elementType, value, objectTypeProperties);
    }


    /// <summary>
    /// Display form to edit lookup file for given parameter value
    /// </summary>
    public LookupFileForm DisplayElementPropertyLookupForm(ExportConfiguration.ExportMaterial material,
                                                           string value)
    {
        ElementId groupBy = new ElementId(material.Id);
        var element = _document.GetElement(groupBy);

        // Match against a keynote parameter
        var parameter = RevitUtilities.GetParameterByName(element, LabelUtils.GetLabelFor(BuiltInParameter.KEYNOTE_PARAM));

        if (parameter == null)
        {
            System.Windows.Forms.MessageBox.Show($"Could not find keynote parameter for material '{material.Name}'",
                                                 "Sigma Revit Integration", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
            return null;
        }

        string elementType = $"{RevitUtilities.GetFriendlyParameterGroupName(parameter.Definition.GetGroupTypeId().ToString())}.{parameter.Definition.Name}";
        string propertyGroup = $"Material.{elementType}";

        StringCollection objectTypeProperties = new StringCollection();

        foreach (Parameter _parameter in element.Parameters)
        {
            string groupName = RevitUtilities.GetFriendlyParameterGroupName(_parameter.Definition.GetGroupTypeId().ToString());

            objectTypeProperties.Add($"{groupName}.{_parameter.Definition.Name}");
        }
        return new LookupFileForm(propertyGroup, elementType, value, objectTypeProperties);
    }


    /// <summary>
    /// Update object types with the selected parameters from config. This could for example be a change
    /// in cost code (which parameter is used for costs) or which parameter is used to group object types by.
    /// </summary>
    public void UpdateModelElements(ExportConfiguration.ExportConfiguration _config)
    {
        var objectTypesTransaction = new Transaction(_document, "Update Model Elements");
        // Start is outside the try block, so an exception from Start itself propagates without a
        // rollback call.
        objectTypesTransaction.Start();

        try
        {
            foreach (var catKvp in _config.Categories)
            {
                foreach (var objTypeKvp in catKvp.Value.ObjectTypes)
                {
                    // Keys that do not resolve to an ElementType, such as the -1 default object
                    // types, are skipped.
                    var revitObjectType = _document.GetElement(new ElementId(objTypeKvp.Key)) as ElementType;

                    if (revitObjectType is not null)
                    {
                        ExportConfiguration.ExportObjectType cfgObjectType = objTypeKvp.Value;

                        // Update object type with new values
                        RevitUtilities.SetParameterValue(revitObjectType,
                                                         _config.ObjectTypeCostReferenceParameter,
                                                         cfgObjectType.Code);

                        RevitUtilities.SetParameterValue(revitObjectType, new ExportConfiguration.GroupByParameter("Description"), cfgObjectType.Description);

                        // Update material with new values
                        foreach (ElementId materialId in revitObjectType.GetMaterialIds(false))
                        {
                            var revitMaterial = revitObjectType.Document.GetElement(materialId) as Material;
                            if (revitMaterial is not null)
                            {
                                int matId = revitMaterial.Id.IntegerValue;
                                ExportConfiguration.ExportMaterial cfgMaterial = cfgObjectType.Materials[matId];

                                if (cfgMaterial is not null)
                                {
                                    RevitUtilities.SetParameterValue(revitMaterial, new ExportConfiguration.GroupByParameter("Keynote"), cfgMaterial.Code);
                                    RevitUtilities.SetParameterValue(revitMaterial, new ExportConfiguration.GroupByParameter("Description"), cfgMaterial.Description);
                                }
                            }
                        }
                    }
                }
            }
            objectTypesTransaction.Commit();
        }
        catch (Exception)
        {
            objectTypesTransaction.RollBack();
            // After the rollback the exception is rethrown, so callers still see the failure.
            throw;
        }
    }
}
