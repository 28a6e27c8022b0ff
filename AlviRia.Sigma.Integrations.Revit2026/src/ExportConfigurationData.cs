/*
 * Builds and updates a Sigma export configuration from a Revit document, and writes edited values
 * back to the document. PopulateCategoriesFromModel first calls GetFilteredElementsInModel, which
 * may call PopulateFiltersFromModel to scan the model and fill two shared sets: categories, and
 * pairs of an element with its element type. It then merges those sets into the configuration's
 * categories and object types, and prunes entries that no model element still backs. InsertElement
 * registers one element at a time: its category, object type, quantity parameters with their
 * units, materials and, for rooms, adjacent walls and floor. The lookup methods build
 * group.parameter keys for an object type or material, and UpdateModelElements copies codes and
 * descriptions onto element types and materials inside one transaction.
 */
using Autodesk.Revit.DB;
using AlviRia.Sigma.Integrations.Revit2026.ElementProperties;
using AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration;
using AlviRia.Sigma.Integrations.Revit2026.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Forms;

namespace AlviRia.Sigma.Integrations.Revit2026
{
    /// <summary>
    /// Keeps the document and two scan sets between calls. The sets are only ever added to in this
    /// class, so repeated scans on the same instance accumulate rather than replace earlier
    /// results.
    /// </summary>
    public class ExportConfigurationData : IExportConfigurationData
    {
        /// <summary>
        /// Set once in the constructor and non-null from then on. Every collector and element
        /// lookup in this class runs against it, except where a method parameter of the same name
        /// hides it.
        /// </summary>
        private readonly Autodesk.Revit.DB.Document _document;

        /// <summary>
        /// Extensible Storage wrapper used to read/write the current export configuration from/to the Revit model.
        /// </summary>
        public SigmaExtensibleStorage ExtensibleStorage { get; set; }

        /// <summary>
        /// Pairs of a sample element and its element type, filled only by PopulateFiltersFromModel
        /// and read by PopulateCategoriesFromModel. ElementTypeComparer decides what counts as a
        /// duplicate. On a duplicate, HashSet keeps the pair added first, so the sample element is
        /// the first one the scan met.
        /// </summary>
        private readonly HashSet<(Element, ElementType)> uniqueElementTypes = new HashSet<(Element, ElementType)>(new ElementTypeComparer());
        /// <summary>
        /// Categories met during the model scan, with duplicates decided by CategoryComparer. Like
        /// the pair set, it is only filled by PopulateFiltersFromModel, so it stays empty if that
        /// scan never runs.
        /// </summary>
        private readonly HashSet<Category> uniqueCategories = new HashSet<Category>(new CategoryComparer());

        public ExportConfigurationData(Autodesk.Revit.DB.Document document, SigmaExtensibleStorage extensibleStorage)
        {
            // A missing document fails fast here, whereas the storage wrapper is stored as given
            // and may be null.
            _document = document ?? throw new ArgumentNullException(nameof(document));
            ExtensibleStorage = extensibleStorage;
        }

        /// <summary>
        /// Retrieves view categories, object-types, parameters and materials available from the model. Enrich the provided ExportConfiguration object with these data.
        /// </summary>
        /// <param name="config">ExportConfiguration object representing the currently active Sigma export-configuration.</param>
        /// <returns>Elements in the model matching the export filters</returns>
        public IEnumerable<Element> PopulateCategoriesFromModel(ExportConfiguration.ExportConfiguration config, bool retrieveSelectedExportElementsOnly)
        {
            // Must run before the loops below, because this call is what fills uniqueCategories
            // and uniqueElementTypes. In selected-only mode with at least one entry flagged for
            // export, the scan is skipped. The sets then keep whatever earlier calls left in them
            // (empty on a fresh instance), and the merge loops do no work.
            IEnumerable<Element> elementsInModel = GetFilteredElementsInModel(_document, config, retrieveSelectedExportElementsOnly);

            // Add available export categories to export config
            // Apply category name from source model for empty categories
            foreach (Category revitCategory in uniqueCategories)
            {
                int categoryId;
                ExportCategory ecat;

                // Revit ids are 64-bit, but the configuration is keyed by int, so the value is
                // narrowed here; the same cast is used wherever ids are looked up below.
                categoryId = (int)revitCategory.Id.Value;
                // A known category keeps its existing entry unless that entry's name is empty. In
                // that case the entry is replaced by a fresh ExportCategory carrying the model
                // name, so nothing stored on the old instance is carried over.
                if (config.Categories.TryGetValue(categoryId, out ecat))
                {
                    if (string.IsNullOrEmpty(ecat.Name))
                    {
                        ecat = new ExportCategory(categoryId, revitCategory.Name);
                        config.Categories[categoryId] = ecat;
                    }
                }
                else
                {
                    ecat = new ExportCategory(categoryId, revitCategory.Name);
                    config.Categories.Add(ecat);
                }
            }

            // Enrich export config with available object types from model/document
            foreach ((Element revitElement, ElementType revitElementType) in this.uniqueElementTypes)
            {
                ExportCategory ecat;
                // Category is non-null here because PopulateFiltersFromModel only stores pairs
                // whose element type has a category. The type's category is used rather than the
                // element's, so a type whose category is not in the configuration is skipped.
                int categoryId = (int)revitElementType.Category.Id.Value;
                int objectTypeId;
                ExportObjectType eobtype;

                if (config.Categories.TryGetValue(categoryId, out ecat))
                {
                    objectTypeId = (int)revitElementType.Id.Value;
                    if (ecat.ObjectTypes.TryGetValue(objectTypeId, out eobtype))
                    {
                        // An unnamed entry is rebuilt from the element type and its sample
                        // element. A named entry keeps its user settings and only has its type
                        // parameters and cost code refreshed.
                        if (string.IsNullOrEmpty(eobtype.Name))
                        {
                            eobtype = new ExportObjectType(ecat, revitElementType, revitElement, config.ObjectTypeCostReferenceParameter.ToString());
                            config.Categories[ecat.Id].ObjectTypes[objectTypeId] = eobtype;
                        }
                        else
                        {
                            eobtype.SetTypeParameters(revitElement);
                            // The code is read from the element type's parameter named by the
                            // configured cost reference parameter, so changing that setting
                            // changes which model value lands in Code.
                            eobtype.Code = RevitUtilities.GetParameterValue(revitElementType.Parameters, config.ObjectTypeCostReferenceParameter.ToString());
                        }
                    }
                    else
                    {
                        eobtype = new ExportObjectType(ecat, revitElementType, revitElement, config.ObjectTypeCostReferenceParameter.ToString());
                        ecat.ObjectTypes.Add(eobtype);
                    }
                    if (eobtype != null)
                    {
                        // Collect all unique (not already existing) quantity fields from the object-types in the export categories
                        foreach (RevitQuantityField quantityField in eobtype.RevitQuantityFields)
                        {
                            // The duplicate check uses the lower-cased name. The cast requires
                            // QuantityFields to be a Collection<RevitQuantityField> at run time;
                            // otherwise the Add throws InvalidCastException.
                            if (!config.QuantityFields.Contains(quantityField.Name.ToLower())) ((Collection<RevitQuantityField>)config.QuantityFields).Add(quantityField);
                        }
                    }
                }
            }

            // Add "fallback" Default object-type for each export category for elements with no Revit family                                        
            foreach (var category in config.Categories.ToList())
            {
                // The loop walks a ToList snapshot, which is what allows categories to be removed
                // from config.Categories inside it without breaking enumeration.
                ExportCategory exportCategory = category.Value;
                // The category id is cast straight to BuiltInCategory, and the collector has no
                // element-type filter, so a category counts as present even if only element types
                // of it remain. FirstElement gives null when nothing matches. The element found
                // also serves as the sample for a placeholder object type below.
                Element elementInCategory = new FilteredElementCollector(_document).WherePasses(new ElementCategoryFilter((BuiltInCategory)exportCategory.Id)).FirstElement();

                // Check if there still is any elements in the model with this category
                if (elementInCategory == null)
                {
                    // No element of category is found in model, remove category from export configuration
                    config.Categories.Remove(category.Key);
                    // A removed category gets no pruning or placeholder, so the steps below only
                    // see categories still found in the model.
                    continue;
                }

                // Remove all object types without name (not found in model)
                foreach (var objectType in exportCategory.ObjectTypes.Where(ott => string.IsNullOrEmpty(ott.Value.Name)).ToList())
                {
                    // Removal again works from a snapshot of the matching keys, so the dictionary
                    // is not changed while it is being enumerated.
                    exportCategory.ObjectTypes.Remove(objectType.Key);
                }

                // If no object-types exist for a category add a placeholder "Default <category.Name>" object-type
                if (!exportCategory.ObjectTypes.Any())
                {
                    // The placeholder uses id -1, the same id InsertElement gives elements without
                    // a type, and is named after the category: a category "Walls" gives "Default
                    // Walls". Add returns the added object type, which is then filled in below.
                    var objectType = exportCategory.ObjectTypes.Add(new ExportObjectType(-1, exportCategory)
                    {
                        Name = "Default " + exportCategory.Name,
                        Description = "",
                        Code = "",
                    });
                    // Set available parameters for this placeholder object-type
                    if (objectType.AvailableGroupingParameters.Count == 0)
                    {
                        // With no element type to draw on, the type parameters come from the first
                        // element of the category found above.
                        objectType.SetTypeParameters(elementInCategory);
                    }

                    if (string.IsNullOrEmpty(objectType.ExportQuantityField))
                    {
                        // The category is fetched by id from the document because ExportCategory
                        // only holds the id and name. Its default quantity parameter becomes the
                        // placeholder's quantity field.
                        Category category1 = Category.GetCategory(_document, new ElementId(exportCategory.Id));
                        objectType.ExportQuantityField = objectType.GetDefaultQuantityParameterForCategory(category1);
                    }
                }
            }
            // The returned elements were collected before any of the merging above, so categories
            // removed from the configuration in this call do not narrow the result.
            return elementsInModel;
        }

        /// <summary>
        /// Chooses which categories and type ids to collect, then queries all non-type elements
        /// that match them. The parameter named _document hides the field of the same name here,
        /// while PopulateFiltersFromModel still uses the field.
        /// </summary>
        private IEnumerable<Element> GetFilteredElementsInModel(Autodesk.Revit.DB.Document _document, ExportConfiguration.ExportConfiguration config, bool retrieveSelectedExportElementsOnly)
        {
            // Filters that ElementCategoryFilterComparer judges equal are added only once, so each
            // category yields at most one branch of the OR filter built below.
            var categoryFilters = new HashSet<ElementCategoryFilter>(new ElementCategoryFilterComparer());
            List<ElementId> objTypeIds = new List<ElementId>();

            // Outside selected-only mode, every category found by the scan is used, and no type
            // restriction applies.
            if (!retrieveSelectedExportElementsOnly)
            {
                PopulateFiltersFromModel(categoryFilters);
            }
            else
            {
                foreach (var category in config.Categories)
                {
                    foreach (var ot in category.Value.ObjectTypes)
                    {
                        // An object type flagged Export contributes its category and its own id.
                        // Otherwise, if the whole category is flagged, the category and every
                        // object type id in it are added. This runs once per unflagged type: with
                        // types 10 and 11 both unflagged in a flagged category, the list becomes
                        // 10, 11, 10, 11, which is harmless for the Contains check. A category
                        // with no object types adds nothing, even if it is flagged.
                        if (ot.Value.Export)
                        {
                            ElementId categoryId = new ElementId(category.Value.Id);
                            if (categoryId != null)
                            {
                                categoryFilters.Add(new ElementCategoryFilter(categoryId));

                                ElementId objectTypeId = new ElementId(ot.Value.Id);
                                if (objectTypeId != null) objTypeIds.Add(objectTypeId);
                            }
                        }
                        else if (category.Value.Export)
                        {
                            ElementId categoryId = new ElementId(category.Value.Id);
                            if (categoryId != null)
                            {
                                categoryFilters.Add(new ElementCategoryFilter(categoryId));
                                objTypeIds.AddRange(category.Value.ObjectTypes.Select(e => new ElementId(e.Value.Id)));
                            }
                        }
                    }                    
                }
            }
            // The OR filter matches any element in one of the collected categories.
            if (categoryFilters.Count > 0)
            {
                // filter elements on category
                ElementFilter elementFilter = new LogicalOrFilter(categoryFilters.ToList<ElementFilter>());
                if (!retrieveSelectedExportElementsOnly)
                {
                    return new FilteredElementCollector(_document)
                        .WhereElementIsNotElementType()
                        .WherePasses(elementFilter)
                        .ToElements();
                }
                else                
                {
                    // Selected-only results are narrowed further to elements whose type id is in
                    // objTypeIds. This happens in memory after ToElements, with a linear Contains
                    // on the list for each element.
                    return new FilteredElementCollector(_document)
                    .WhereElementIsNotElementType()
                    .WherePasses(elementFilter)
                    .ToElements().Where(e => objTypeIds.Contains(e.GetTypeId()));
                }
            }
            else
            {
                // If there is no category filters in the export config (e.g. first run) load categories from the model and populate export configuration
                PopulateFiltersFromModel(categoryFilters);
                // Reached when selected-only mode finds nothing flagged for export, or when the
                // full scan above found no category; in the latter case the scan runs again on the
                // same model. Either way, the result is every non-type element in the scanned
                // categories, and the scan also fills the shared sets.
                ElementFilter elementFilter = new LogicalOrFilter(categoryFilters.ToList<ElementFilter>());
                return new FilteredElementCollector(_document)
                    .WhereElementIsNotElementType()
                    .WherePasses(elementFilter)
                    .ToElements();
            }
        }

        private void PopulateFiltersFromModel(HashSet<ElementCategoryFilter> categoryFilters)
        {
            // The geometry options are created once and reused for every element's geometry check
            // below.
            Options geomOptions = _document.Application.Create.NewGeometryOptions();
            // Get elements from document apply filter for Sigma supported categories                    
            foreach (var element in new FilteredElementCollector(_document)
                .WhereElementIsNotElementType()
                .WherePasses(new ElementCategoryFilter(BuiltInCategory.OST_MEPSpaces, inverted: true))
                .WherePasses(new ElementCategoryFilter(BuiltInCategory.OST_HVAC_Zones, inverted: true))
                .ToElements())
            {
                // Discard elements without category (e.g. rebarbars > subelements) and those without associated view(s), i.e not displayed in current view
                if (element.Category != null)
                {
                    // Because && binds tighter than ||, an element passes if it is a viewer, a
                    // space tag, or has a valid level and non-null geometry. Geometry is only
                    // computed for elements that have a level. MEP spaces and HVAC zones were
                    // already excluded by the inverted filters above.
                    if (element.Category.Id.Value == (long)BuiltInCategory.OST_Viewers ||
                        (element.Category.Id.Value == (long)BuiltInCategory.OST_SpaceTags ||
                        element.LevelId != ElementId.InvalidElementId && element.get_Geometry(geomOptions) != null))
                    {
                        // Both the category set and the filter set ignore repeats, so each
                        // category is recorded once however many elements share it.
                        uniqueCategories.Add(element.Category);
                        categoryFilters.Add(new ElementCategoryFilter(element.Category.Id));

                        // Store tuple (element, elementType) in unique elements
                        ElementType elementType = _document.GetElement(element.GetTypeId()) as ElementType;
                        // Elements without a type, or whose type has no category, still add their
                        // category but no object-type pair.
                        if (elementType != null && elementType.Category != null)
                        {
                            uniqueElementTypes.Add((element, elementType));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shorthand for the full overload: grouping is switched on for newly created object types,
        /// and every touched entry is marked as present in the model.
        /// </summary>
        public void InsertElement(Element revitElement, ExportConfiguration.ExportConfiguration config)
        {
            InsertElement(revitElement, config, true, true);
        }

        /// <summary>
        /// Registers one element in the configuration. It finds or creates the element's category
        /// and object type, refreshes the type's name, description and code, and records quantity
        /// parameters and units. It also fills materials and, for rooms, adjacent elements.
        /// Existing entries are reused, so calling it for many elements of the same type merges
        /// them into one object type.
        /// </summary>
        public void InsertElement(Element revitElement, ExportConfiguration.ExportConfiguration config, bool groupingActive, bool SetIsPresentInModel)
        {
            // Elements without a category are grouped under id -1 with the name "(No category)".
            var elementCategoryId = revitElement.Category == null ? -1 : (int)revitElement.Category.Id.Value;
            ExportCategory category;
            if (config.Categories.ContainsKey(elementCategoryId))
            {
                category = config.Categories[elementCategoryId];
            }
            else
            {
                category = new ExportCategory(elementCategoryId, revitElement.Category == null ? "(No category)" : revitElement.Category.Name);
                config.Categories.Add(category);
            }

            // The presence flags are only set to true here and are never cleared by this method.
            if (SetIsPresentInModel) category.IsPresentInModel = true;

            var objectType = revitElement.Document.GetElement(revitElement.GetTypeId()) as ElementType;
            // Elements without an element type share the object type id -1.
            var elementObjectTypeId = objectType == null ? -1 : (int)objectType.Id.Value;
            ExportObjectType eOt;
            if (category.ObjectTypes.ContainsKey(elementObjectTypeId))
            {
                eOt = category.ObjectTypes[elementObjectTypeId];
            }
            else
            {
                // Grouping is set only when the object type is created; an existing one keeps its
                // current grouping.
                eOt = new ExportObjectType(elementObjectTypeId, category) { Grouping = groupingActive };
                category.ObjectTypes.Add(eOt);
            }

            if (SetIsPresentInModel) eOt.IsPresentInModel = true;
            // Name, description and code are overwritten from the model on every call, so edits to
            // them in the configuration last only until the element is inserted again. Description
            // comes from the "Description" parameter, and code from the configured cost reference
            // parameter.
            eOt.Name = objectType == null ? "Default " + revitElement.Category.Name : objectType.Name;
            eOt.Description = objectType == null ? "" : RevitUtilities.GetParameterValue(objectType.Parameters, "Description");
            eOt.Code = objectType == null ? "" : RevitUtilities.GetParameterValue(objectType.Parameters, config.ObjectTypeCostReferenceParameter.ToString());

            // The default quantity field is set only while none is chosen yet. The unit is set
            // only if the element actually has a parameter by that name.
            if (string.IsNullOrEmpty(eOt.ExportQuantityField))
            {
                // Set initial default quantity field for the element's category
                eOt.ExportQuantityField = eOt.GetDefaultQuantityParameterForCategory(revitElement.Category);
                Parameter defaultQuantityField = RevitUtilities.GetParameterByName(revitElement, eOt.ExportQuantityField);
                if (defaultQuantityField != null)
                {
                    eOt.ExportUnit = RevitUtilities.GetExportUnitForRevitUnit(defaultQuantityField.GetUnitTypeId());
                }
            }

            // A category flagged for export switches its object types on, but an unflagged
            // category never switches them off.
            if (category.Export) eOt.Export = true;

            // Add default parameter "Count"
            ExportParameter eParam;
            // "Pcs" is offered on every object type as a count, and is registered in the shared
            // quantity fields with the general unit type.
            eParam = eOt.AvailableParameters["Pcs"];
            eParam.AvailableUnits.Add(ExportUnits.Default);
            eParam.AvailableUnits.Add(ExportUnits.Pcs);
            config.QuantityFields.Add(eParam.Name, UnitTypeId.General);

            // Add "custom length parameter", to have a user-determined parameter in the export
            eParam = eOt.AvailableParameters["Formula"];
            // "Formula" is registered with the object type's ExportFormula in place of a Revit
            // unit type.
            eParam.AvailableUnits.Add(ExportUnits.Default);
            eParam.AvailableUnits.Add(ExportUnits.Formula);
            config.QuantityFields.Add(eParam.Name, eOt.ExportFormula);

            // Add parameters that have their specTypeId of a measurable quantity (i.e. Area, Length etc.)
            foreach (Parameter pType in revitElement.Parameters)
            {
                // Parameters without a definition are skipped, because both the name and the data
                // type come from it.
                if (pType.Definition != null)
                {
                    eParam = eOt.AvailableParameters[pType.Definition.Name];
                    ForgeTypeId dataType = pType.Definition.GetDataType();

                    // The checks run in order Area, Length, Volume, Mass, and only the first match
                    // applies. Mass parameters are added to the quantity fields but get no export
                    // units.
                    if (RevitUtilities.IsOfForgeTypeId(dataType, SpecTypeId.Area))
                    {
                        eParam.AvailableUnits.Add(ExportUnits.mm2);
                        eParam.AvailableUnits.Add(ExportUnits.SquareFeet);
                        eParam.AvailableUnits.Add(ExportUnits.m2);
                        config.QuantityFields.Add(pType);
                    }
                    else if (RevitUtilities.IsOfForgeTypeId(dataType, SpecTypeId.Length))
                    {
                        eParam.AvailableUnits.Add(ExportUnits.mm);
                        eParam.AvailableUnits.Add(ExportUnits.Feet);
                        eParam.AvailableUnits.Add(ExportUnits.m);
                        config.QuantityFields.Add(pType);
                    }
                    else if (RevitUtilities.IsOfForgeTypeId(dataType, SpecTypeId.Volume))
                    {
                        eParam.AvailableUnits.Add(ExportUnits.mm3);
                        eParam.AvailableUnits.Add(ExportUnits.CubicFeet);
                        eParam.AvailableUnits.Add(ExportUnits.CubicYards);
                        eParam.AvailableUnits.Add(ExportUnits.m3);
                        config.QuantityFields.Add(pType);
                    }
                    else if (RevitUtilities.IsOfForgeTypeId(dataType, SpecTypeId.Mass))
                    {
                        config.QuantityFields.Add(pType);
                    }
                }
            }

            // Add custom shared Sigma parameters for categories
            if (elementCategoryId == -2001330)
            {
                // The category test compares the narrowed int id, so elements with no category (id
                // -1) never match. Only when it fails is the CurtainSystem check made, which gives
                // curtain systems an Area parameter.
                eParam = eOt.AvailableParameters["Length"];
                eParam.AvailableUnits.Add(ExportUnits.Default);
                eParam.AvailableUnits.Add(ExportUnits.mm);
                eParam.AvailableUnits.Add(ExportUnits.Feet);
                eParam.AvailableUnits.Add(ExportUnits.m);
            }
            else if (revitElement is CurtainSystem)
            {
                eParam = eOt.AvailableParameters["Area"];
                eParam.AvailableUnits.Add(ExportUnits.Default);
                eParam.AvailableUnits.Add(ExportUnits.mm2);
                eParam.AvailableUnits.Add(ExportUnits.SquareFeet);
                eParam.AvailableUnits.Add(ExportUnits.m2);
            }

            // Fill ExportMaterial collection for element type and extract ExportMaterial specific parameters for GUI
            ICollection<ElementId> materialIds = null;
            // GetMaterialIds(false) leaves out paint materials. Any exception is swallowed and
            // leaves materialIds null, which skips the material step.
            try
            {
                materialIds = revitElement.GetMaterialIds(false);
            }
            catch
            {
                // fails for elements without materials assigned
            }

            if (materialIds != null)
            {
                foreach (var materialId in materialIds)
                {
                    Material material = revitElement.Document.GetElement(materialId) as Material;
                    // Ids that do not resolve to a Material are ignored.
                    if (material != null)
                    {
                        ExportMaterial exportMaterial = null;
                        // Materials are keyed by the narrowed material id, so one ExportMaterial
                        // per material is kept under the object type and reused across elements.
                        if (eOt.Materials.ContainsKey((int)material.Id.Value))
                        {
                            exportMaterial = eOt.Materials[(int)material.Id.Value];
                        }
                        else
                        {
                            exportMaterial = new ExportMaterial((int)material.Id.Value);
                            eOt.Materials.Add(exportMaterial);
                        }

                        // Set defaults
                        if (exportMaterial.ExportQuantityField == ExportMaterialQuantityFields.NA)
                        {
                            // Area is the default quantity only while none is chosen; a choice
                            // already made is kept.
                            exportMaterial.ExportQuantityField = ExportMaterialQuantityFields.Area;
                        }
                        if (SetIsPresentInModel) exportMaterial.IsPresentInModel = true;
                        // Name, description and code are refreshed from the material on each call.
                        // The code is read from "Keynote", the same parameter UpdateModelElements
                        // writes back to.
                        exportMaterial.Name = material.Name;
                        exportMaterial.Description = RevitUtilities.GetParameterValue(material.Parameters, "Description");
                        exportMaterial.Code = RevitUtilities.GetParameterValue(material.Parameters, "Keynote");

                        // Set available export parameters for grouping and calculation
                        eParam = exportMaterial.AvailableParameters.Add("Area");
                        eParam.AvailableUnits.Add(ExportUnits.Default);
                        eParam.AvailableUnits.Add(ExportUnits.mm2);
                        eParam.AvailableUnits.Add(ExportUnits.SquareFeet);
                        eParam.AvailableUnits.Add(ExportUnits.m2);

                        eParam = exportMaterial.AvailableParameters.Add("Volume");
                        eParam.AvailableUnits.Add(ExportUnits.Default);
                        eParam.AvailableUnits.Add(ExportUnits.mm3);
                        eParam.AvailableUnits.Add(ExportUnits.CubicFeet);
                        eParam.AvailableUnits.Add(ExportUnits.CubicYards);
                        eParam.AvailableUnits.Add(ExportUnits.m3);
                    }
                }
            }

            // Rooms get two fixed adjacent entries: key 1 for walls, measured by length, and key 2
            // for the floor, measured by area. Quantity field, unit and code are set only when an
            // entry is created; name and description are rewritten on each call.
            if (revitElement is Autodesk.Revit.DB.Architecture.Room)
            {
                // Add adjacent element Wall
                ExportAdjacentElement eAdjElement;

                if (eOt.AdjacentElements.ContainsKey(1))
                {
                    eAdjElement = eOt.AdjacentElements[1];
                }
                else
                {
                    eAdjElement = new ExportAdjacentElement(1)
                    {
                        Code = "",
                        ExportQuantityField = ExportAdjacentElementQuantityFields.Length,
                        ExportUnit = ExportUnits.Default
                    };
                    eOt.AdjacentElements.Add(eAdjElement);
                }

                eAdjElement.Name = "Walls";
                eAdjElement.Description = "Adjacent walls for room";
                if (SetIsPresentInModel) eAdjElement.IsPresentInModel = true;

                // Add adjacent element Floor
                if (eOt.AdjacentElements.ContainsKey(2))
                {
                    eAdjElement = eOt.AdjacentElements[2];
                }
                else
                {
                    eAdjElement = new ExportAdjacentElement(2)
                    {
                        Code = "",
                        ExportQuantityField = ExportAdjacentElementQuantityFields.Area,
                        ExportUnit = ExportUnits.Default
                    };
                    eOt.AdjacentElements.Add(eAdjElement);
                }

                eAdjElement.Name = "Floor";
                eAdjElement.Description = "Floor area";
                if (SetIsPresentInModel) eAdjElement.IsPresentInModel = true;
            }
        }

        public string GetLookupSigmaFileName(ExportObjectType objectType, GroupByParameter groupByParameter)
        {
            ElementId id = new ElementId(objectType.Id);
            Parameter gbParam = RevitUtilities.GetParameterByName(_document.GetElement(id), groupByParameter.ToString());
            if (gbParam == null) return "";
            return LookupFileForm.GetLookupSigmaFileName($"ObjectType.{RevitUtilities.GetFriendlyParameterGroupName(gbParam.Definition.GetGroupTypeId().ToString())}.{gbParam.Definition.Name}");
        }

        /// <summary>
        /// Builds, but does not show, a lookup form for the object type's grouping parameter, also
        /// passing the group.name of every parameter on the element. When the parameter is missing,
        /// it shows an information message and returns null, so callers must check for null.
        /// </summary>
        public LookupFileForm DisplayElementPropertyLookupForm(ExportObjectType objectType, GroupByParameter groupByParameter, string value)
        {
            ElementId id = new ElementId(objectType.Id);
            Element selectedElement = _document.GetElement(id);
            Parameter parameter = RevitUtilities.GetParameterByName(selectedElement, groupByParameter.ToString());
            if (parameter == null)
            {
                MessageBox.Show($"Could not find parameter named '{groupByParameter.ToString()}'", "Sigma Revit Integration", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return null;
            }
            // This group.name part follows the ObjectType. or Material. prefix, so keys built here
            // and in GetLookupSigmaFileName match for the same parameter.
            string elementPropertyKey = $"{RevitUtilities.GetFriendlyParameterGroupName(parameter.Definition.GetGroupTypeId().ToString())}.{parameter.Definition.Name}";

            // (ObjectType|Material).<GroupName>.<ParameterName> e.g. ObjectType.Identity_Data.Mark, Material.Mechanical.Keynote
            string key = $"ObjectType.{elementPropertyKey}";
            StringCollection parameters = new StringCollection();
            foreach (Parameter param in selectedElement.Parameters)
            {
                string groupName = RevitUtilities.GetFriendlyParameterGroupName(param.Definition.GetGroupTypeId().ToString());
                parameters.Add($"{groupName}.{param.Definition.Name}");
            }
            return new LookupFileForm(key, elementPropertyKey, value, parameters);
        }

        /// <summary>
        /// Works like the object-type overload, but always uses the material's keynote parameter
        /// and prefixes the key with Material.
        /// </summary>
        public LookupFileForm DisplayElementPropertyLookupForm(ExportMaterial material, string value)
        {
            ElementId id = new ElementId(material.Id);
            Element selectedElement = _document.GetElement(id);
            // The parameter is found by the label LabelUtils gives for the keynote built-in
            // parameter rather than by a fixed string, so the match follows the label Revit uses.
            Parameter parameter = RevitUtilities.GetParameterByName(selectedElement, LabelUtils.GetLabelFor(BuiltInParameter.KEYNOTE_PARAM));
            if (parameter == null)
            {
                MessageBox.Show($"Could not find keynote parameter for material '{material.Name}'", "Sigma Revit Integration", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return null;
            }
            string elementPropertyKey = $"{RevitUtilities.GetFriendlyParameterGroupName(parameter.Definition.GetGroupTypeId().ToString())}.{parameter.Definition.Name}";

            // (ObjectType|Material).<GroupName>.<ParameterName> e.g. ObjectType.Identity_Data.Mark, Material.Mechanical.Keynote
            string key = $"Material.{elementPropertyKey}";
            StringCollection parameters = new StringCollection();
            foreach (Parameter param in selectedElement.Parameters)
            {
                string groupName = RevitUtilities.GetFriendlyParameterGroupName(param.Definition.GetGroupTypeId().ToString());
                parameters.Add($"{groupName}.{param.Definition.Name}");
            }
            return new LookupFileForm(key, elementPropertyKey, value, parameters);
        }

        /// <summary>
        /// Writes the code and description of each object type to its element type, and those of
        /// each of its materials to the material, all in one transaction.
        /// </summary>
        public void UpdateModelElements(ExportConfiguration.ExportConfiguration _config)
        {
            Transaction t = new Transaction(_document, "Update Model Elements");
            t.Start();

            try
            {
                // Loop through all export categories in config and update each model element type
                // with the code and description set in the export configuration UI
                foreach (var cat in _config.Categories)
                {
                    foreach (var ot in cat.Value.ObjectTypes)
                    {
                        // Object type keys are treated as element ids. Keys that do not resolve to
                        // an ElementType, such as the -1 placeholders, are skipped.
                        ElementType elementType = _document.GetElement(new ElementId(ot.Key)) as ElementType;
                        if (elementType != null)
                        {
                            ExportObjectType exportObjectType = ot.Value;

                            // The code goes to whichever parameter the configuration names as cost
                            // reference, the same one InsertElement and
                            // PopulateCategoriesFromModel read it from.
                            RevitUtilities.SetParameterValue(elementType, _config.ObjectTypeCostReferenceParameter, exportObjectType.Code); // Set code
                            RevitUtilities.SetParameterValue(elementType, new GroupByParameter("Description"), exportObjectType.Description); // Set description

                            // Set/update material parameters
                            var materialIds = elementType.GetMaterialIds(false);
                            // GetMaterialIds is not guarded here; if it throws, the whole
                            // transaction is rolled back.
                            foreach (var materialId in materialIds)
                            {
                                Material material = elementType.Document.GetElement(materialId) as Material;
                                if (material != null)
                                {
                                    var materialId1 = (int)material.Id.Value;
                                    // Materials are looked up by the same narrowed id that
                                    // InsertElement used as the key.
                                    var exportMaterial = exportObjectType.Materials[(int)materialId1];
                                    if (exportMaterial != null)
                                    {
                                        RevitUtilities.SetParameterValue(material, new GroupByParameter("Keynote"), exportMaterial.Code); // Set code
                                        RevitUtilities.SetParameterValue(material, new GroupByParameter("Description"), exportMaterial.Description); // Set description
                                    }
                                }
                            }
                        }
                    }
                }
                // Commits only after every element type and material has been written, so a
                // failure partway through leaves the model unchanged.
                t.Commit();
            }
            catch (Exception)
            {
                // Any exception undoes all writes from this call and is then rethrown to the
                // caller.
                t.RollBack();
                throw;
            }
        }
    }
}
