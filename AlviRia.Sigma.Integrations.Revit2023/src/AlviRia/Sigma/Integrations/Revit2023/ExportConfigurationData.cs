/*
 * Keeps an export configuration of categories, object types, materials and quantity fields in step
 * with a Revit document, and writes edited codes and descriptions back into it.
 * PopulateCategoriesFromModel first calls GetFilteredElementsInModel, which may run
 * PopulateFiltersFromModel; that scan fills the two unique sets, and the reconciliation loops then
 * read those sets, so they reflect the model only when a scan actually ran. InsertElement adds or
 * refreshes one element's category, type, parameters, units and materials in the configuration.
 * The lookup methods build "group.name" parameter keys for LookupFileForm, and UpdateModelElements
 * pushes codes and descriptions back inside one Revit transaction.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using AlviRia.Sigma.Integrations.Revit2026.ElementProperties;
using AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration;
using AlviRia.Sigma.Integrations.Revit2026.Helpers;

namespace AlviRia.Sigma.Integrations.Revit2026
{
    public class ExportConfigurationData : IExportConfigurationData
    {
        /// <summary>
        /// Pairs of a representative instance and its ElementType, filled only by
        /// PopulateFiltersFromModel. The instance is the base element passed to ExportObjectType
        /// and SetTypeParameters. Duplicates are decided by ElementTypeComparer, and the set is
        /// never cleared, so a later call on the same object keeps pairs from earlier scans.
        /// </summary>
        private readonly HashSet<ValueTuple<Element, ElementType>> uniqueElementTypes = new HashSet<ValueTuple<Element, ElementType>>(new ElementTypeComparer());
        /// <summary>
        /// Categories met during the model scan, deduplicated by CategoryComparer; like the type
        /// set, it is filled only by PopulateFiltersFromModel and never cleared.
        /// </summary>
        private readonly HashSet<Category> uniqueCategories = new HashSet<Category>(new CategoryComparer());
        private readonly Document _document;

        public SigmaExtensibleStorage ExtensibleStorage { get; set; } 

        public ExportConfigurationData(Document document, SigmaExtensibleStorage extensibleStorage)
        {
            // A null document is rejected at once because every method reads from it; the storage
            // argument is not checked and may be null.
            _document = document ?? throw new ArgumentNullException("document");
            ExtensibleStorage = extensibleStorage;
        }
        /// <summary>
        /// Returns the elements to export, and as a side effect reconciles config with the model.
        /// It adds or renames categories, adds or refreshes object types, merges their quantity
        /// fields, then drops categories with no element in the document and object types without a
        /// name. Empty categories get a stub type.
        /// </summary>
        public IEnumerable<Element> PopulateCategoriesFromModel(ExportConfiguration.ExportConfiguration config, bool retrieveSelectedExportElementsOnly)
        {
            // Must run before the loops below because it is what fills uniqueCategories and
            // uniqueElementTypes when a model scan happens.
            var elementsInModel = GetFilteredElementsInModel(_document, config, retrieveSelectedExportElementsOnly);

            // Ensure all items that are present in model is also present in Sigma config - there might be situations where Categories read from Sigma currently are not present in Model (if you opened a model and not the file that was updated)
            foreach (var category in this.uniqueCategories)
            {
                // Category ids are used as plain ints, both as the config key and as the
                // ExportCategory id.
                var catId = category.Id.IntegerValue;
                ExportCategory sigmaCategory;
                if (!config.Categories.TryGetValue(catId, out sigmaCategory))
                {
                    //Create new Sigma Category (not present in current Sigma config)
                    sigmaCategory = new ExportCategory(catId, category.Name);
                    config.Categories.Add(sigmaCategory);
                }
                else
                {
                    // An empty name marks an entry that has no model link. The whole entry is
                    // swapped for a new one built from id and name only, so anything the old entry
                    // held is not carried over.
                    if (string.IsNullOrEmpty(sigmaCategory.Name))
                    {
                        //Replace (existing Sigma Category has no name)
                        sigmaCategory = new ExportCategory(catId, category.Name);
                        config.Categories[catId] = sigmaCategory;
                    }
                }
            }

            foreach (var uniqueElementType in uniqueElementTypes)
            {
                var revitTypeElement = uniqueElementType.Item2;
                var baseElementForType = uniqueElementType.Item1;
            
                ExportCategory cat;
                // The type's own category is used for the lookup, and it can differ from the
                // instance's category. A type whose category is not in config is skipped entirely.
                if (config.Categories.TryGetValue(revitTypeElement.Category.Id.IntegerValue, out cat))
                {
                    var revitId = revitTypeElement.Id.IntegerValue;
            
                    ExportObjectType ot;
                    if (!cat.ObjectTypes.TryGetValue(revitId, out ot))
                    {
                        // The cost-reference parameter name is passed as a string so the new type
                        // can read its code from that parameter.
                        ot = new ExportObjectType(cat, revitTypeElement, baseElementForType, config.ObjectTypeCostReferenceParameter.ToString());
                        cat.ObjectTypes.Add(ot);
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(ot.Name))
                        {
                            //Replace (existing Sigma Element Type is not linked to a Revit type (or unable to determine))
                            ot = new ExportObjectType(cat, revitTypeElement, baseElementForType,
                                config.ObjectTypeCostReferenceParameter.ToString());
                            // The replacement is written back through config by category id and
                            // type id, so the stored dictionary entry points at the new object.
                            config.Categories[cat.Id].ObjectTypes[revitId] = ot;
                        }
                        else
                        {
                            // A named, already known type keeps its user settings. Only its type
                            // parameters, taken from the representative instance, and its code,
                            // read from the cost-reference parameter of the Revit type, are
                            // refreshed.
                            ot.SetTypeParameters(baseElementForType);
                            ot.Code = RevitUtilities.GetParameterValue(
                                revitTypeElement.Parameters,
                                config.ObjectTypeCostReferenceParameter.ToString());
                        }
                    }
            
                    if (ot != null)
                    {
                        // Each Revit quantity field of the type is added to config unless config
                        // already reports it by lowercased name, so a field is added once across
                        // all types.
                        foreach (var field in ot.RevitQuantityFields)
                        {
                            var found = config.QuantityFields.Contains(field.Name.ToLower());
                            if (!found)
                            {
                                config.QuantityFields.Add(field);
                            }
                        }
                    }
                }
            }

            // Ensure all Sigma objects (which are not Elements in a model) are removed from Sigma config (they might be included e.g. if you've updated the Sigma config backend (inserted an element in an empty model))
            foreach (var cat in config.Categories.ToList())
            {
                var category = cat.Value;
                // The stored int id is cast back to BuiltInCategory. The collector has no
                // instance/type filter, so a category holding only element types still counts as
                // present; FirstElement returns null only when nothing of that category exists.
                var firstElement = new FilteredElementCollector(_document).WherePasses(new ElementCategoryFilter((BuiltInCategory)category.Id)).FirstElement();
                if (firstElement == null)
                {
                    config.Categories.Remove(cat.Key);
                }
                else
                {
                    // Nameless object types are the unlinked ones left after the reconciliation
                    // above. They are collected into a list first so removal does not disturb the
                    // enumeration.
                    foreach (var itemToRemove in category.ObjectTypes.Where(ott => string.IsNullOrEmpty(ott.Value.Name)).ToList())
                    {
                        category.ObjectTypes.Remove(itemToRemove.Key);
                    }
            
                    // If all object types have been removed - a default Stub object type need to take its place in the database 
                    if (!category.ObjectTypes.Any())
                    {
                        // Id -1 marks the stub type, and it is named after its category, e.g.
                        // "Default Walls" for a category named Walls. Add returns the stored
                        // object, which is then configured further.
                        var ot = category.ObjectTypes.Add(new ExportObjectType(-1, category) { Name = "Default " + category.Name, Description = "", Code = "" });
                        if (ot.AvailableGroupingParameters.Count == 0)
                        {
                            // The first element the collector found seeds the grouping parameters,
                            // so the stub reflects whatever element of the category came first.
                            ot.SetTypeParameters(firstElement);
                        }
            
                        if (string.IsNullOrEmpty(ot.ExportQuantityField))
                        {
                            // The live Category object is fetched by id because the stored
                            // ExportCategory holds only an int id and a name.
                            var cachedCategory = Category.GetCategory(_document, new ElementId(category.Id));
                            ot.ExportQuantityField = ot.GetDefaultQuantityParameterForCategory(cachedCategory);
                        }
                    }
                }
            }

            return elementsInModel;
        }

        /// <summary>
        /// Builds the category filter either from a full model scan or from what config marks for
        /// export. It returns every instance of the chosen categories, narrowed by type id in
        /// selected mode. In selected mode the unique sets are left untouched unless the fallback
        /// scan runs.
        /// </summary>
        private IEnumerable<Element> GetFilteredElementsInModel(Document document, ExportConfiguration.ExportConfiguration config, bool retrieveSelectedExportElementsOnly)
        {
            // Collect all elements present in Revit Model that satisfy categories and type configuration setup for Sigma integration
            // 1. Collect unique categories and types in Model (quering distinct for >37.000 elements takes about 1 minute in collecting elements (discovered while doing performance profiling) )
            var categoryFilter = new HashSet<ElementCategoryFilter>(new ElementCategoryFilterComparer());
            var objTypeIds = new List<ElementId>();

            ElementFilter filter;
            // A full scan also fills the unique sets that PopulateCategoriesFromModel reads
            // afterwards.
            if (!retrieveSelectedExportElementsOnly)
            {
                PopulateFiltersFromModel(categoryFilter);
            }
            else
            {
                // Example: category Walls exported, type A exported and type B not. A adds the
                // Walls filter and A's id; B adds Walls again (deduplicated by the comparer) plus
                // the ids of A and B. The result is all walls of A or B. If Walls were not
                // exported, only walls of type A would pass.
                foreach (var category in config.Categories)
                {
                    foreach (var objectType in category.Value.ObjectTypes)
                    {
                        if (objectType.Value.Export)
                        {
                            ElementId objectTypeCategoryId = new ElementId(category.Value.Id);
                            if (objectTypeCategoryId != null)
                            {
                                categoryFilter.Add(new ElementCategoryFilter(objectTypeCategoryId));

                                ElementId objectTypeId = new ElementId(objectType.Value.Id);
                                if (objectTypeId != null)
                                {
                                    objTypeIds.Add(objectTypeId);
                                }
                            }
                        }
                        else
                        {
                            // A non-exported type still brings in every type of its category when
                            // the category itself is exported, so category-level export overrides
                            // the type flags.
                            if (category.Value.Export)
                            {
                                ElementId objectTypeCategoryId = new ElementId(category.Value.Id);
                                if (objectTypeCategoryId != null)
                                {
                                    categoryFilter.Add(new ElementCategoryFilter(objectTypeCategoryId));
                                    objTypeIds.AddRange(category.Value.ObjectTypes.Select(e => new ElementId(e.Value.Id)));
                                }
                            }
                        }
                    }
                }
            }

            // All collected category filters are OR-ed, so an element passes if it belongs to any
            // one of them.
            if (categoryFilter.Count > 0)
            {
                filter = new LogicalOrFilter(categoryFilter.ToList<ElementFilter>());
            }
            else
            {
                // Reached when selected mode found nothing flagged for export, or when a full scan
                // found no usable category. In both cases a model scan runs and its categories are
                // returned without any type-id narrowing.
                PopulateFiltersFromModel(categoryFilter);
                if (categoryFilter.Count == 0)
                {
                    return new List<Element>();
                }

                filter = new LogicalOrFilter(categoryFilter.ToList<ElementFilter>());
                // LogicalOrFilter needs at least one filter; if the model scan also yields no
                // category, no elements are returned above.
                return new FilteredElementCollector(document).WhereElementIsNotElementType().WherePasses(filter).ToElements();
            }

            if (!retrieveSelectedExportElementsOnly)
            {
                // Full scan mode returns every instance of the scanned categories, with no type
                // narrowing.
                return new FilteredElementCollector(document).WhereElementIsNotElementType().WherePasses(filter).ToElements();
            }
            else
            {
                // The type filter runs in memory after the Revit query. Where is deferred, so the
                // list is re-filtered each time the caller enumerates the result.
                return new FilteredElementCollector(document).WhereElementIsNotElementType().WherePasses(filter).ToElements().Where(e => objTypeIds.Contains(e.GetTypeId()));
            }
        }

        /// <summary>
        /// Scans all instances outside three excluded categories and records their categories and
        /// (instance, type) pairs. Rooms and areas are always kept. Other elements need a non-null
        /// LevelId and non-null geometry.
        /// </summary>
        private void PopulateFiltersFromModel(HashSet<ElementCategoryFilter> categoryFilters)
        {
            // One geometry options object is created and reused for every get_Geometry call in the
            // loop.
            Options options = _document.Application.Create.NewGeometryOptions();
            foreach (Element revitElement in new FilteredElementCollector(_document)
                         .WhereElementIsNotElementType()
                         .WherePasses(new ElementCategoryFilter((BuiltInCategory)(-2000576), inverted: true))
                         .WherePasses(new ElementCategoryFilter((BuiltInCategory)(-2000055), inverted: true))
                         .WherePasses(new ElementCategoryFilter((BuiltInCategory)(-2000500), inverted: true))
                         .ToElements())
            {
                // Elements without a category cannot be keyed in config, so they are skipped
                // before any Category access.
                if (revitElement.Category == null)
                {
                    continue;
                }

                if (revitElement.Category.Id.IntegerValue != (int)BuiltInCategory.OST_Rooms &&
                    revitElement.Category.Id.IntegerValue != (int)BuiltInCategory.OST_Areas &&
                    (revitElement.LevelId == null || revitElement.get_Geometry(options) == null)) // Remove any element that doesn't have geometry (might be elements in browser etc.)
                    continue;

                // Both the category set and the caller's filter set deduplicate via their
                // comparers, so each category yields one filter however many elements it has.
                uniqueCategories.Add(revitElement.Category);
                categoryFilters.Add(new ElementCategoryFilter(revitElement.Category.Id));

                //Type can also differiate quantities between basis elements - no need to include instances to possibly filter. E.g. one Pipe with two different diameters with same object graph. Include filter for Type.
                if (_document.GetElement(revitElement.GetTypeId()) is ElementType revitElementType && revitElementType.Category != null)
                {
                    // If the comparer sees the pair as a duplicate, HashSet.Add keeps the stored
                    // pair. The representative instance is therefore the first one the collector
                    // yields.
                    uniqueElementTypes.Add(new ValueTuple<Element, ElementType>(revitElement, revitElementType));
                }
            }
        }

        #region insert element
        /// <summary>
        /// Shorthand for the usual case: grouping on for new types, and presence flags set.
        /// </summary>
        public void InsertElement(Element revitElement, ExportConfiguration.ExportConfiguration config)
        {
            InsertElement(revitElement, config, true, true);
        }

        /// <summary>
        /// Get-or-create for the category keyed by category id, and for the object type keyed by
        /// type id, using -1 when either is missing. It then refreshes names and codes, registers
        /// quantity parameters and units, adds materials, and for rooms adds two fixed adjacent
        /// entries. The presence flag only ever sets true and never clears.
        /// </summary>
        public void InsertElement(Element revitElement, ExportConfiguration.ExportConfiguration config, bool groupingActive, bool SetIsPresentInModel)
        {
            // -1 stands for "no category" and pairs with the "(No category)" name below.
            int revitCatId = revitElement.Category == null ? -1 : revitElement.Category.Id.IntegerValue;
            ExportCategory exportCategory;
            if (config.Categories.ContainsKey(revitCatId))
            {
                exportCategory = config.Categories[revitCatId];
            }
            else
            {
                exportCategory = new ExportCategory(revitCatId, revitElement.Category == null ? "(No category)" : revitElement.Category.Name);
                config.Categories.Add(exportCategory);
            }

            if (SetIsPresentInModel)
            {
                exportCategory.IsPresentInModel = true;
            }

            Element revitType = revitElement.Document.GetElement(revitElement.GetTypeId()) as ElementType;
            int revitTypeId = revitType == null ? -1 : revitType.Id.IntegerValue;
            ExportObjectType productType;
            if (exportCategory.ObjectTypes.ContainsKey(revitTypeId))
            {
                productType = exportCategory.ObjectTypes[revitTypeId];
            }
            else
            {
                // Grouping applies only when the type is created; an existing type keeps its
                // Grouping setting.
                productType = new ExportObjectType(revitTypeId, exportCategory)
                {
                    Grouping = groupingActive
                };
                exportCategory.ObjectTypes.Add(productType);
            }

            if (SetIsPresentInModel)
            {
                productType.IsPresentInModel = true;
            }

            // With no type, the name is built from the category name, or from a placeholder when
            // the element also has no category.
            productType.Name = revitType == null ? "Default " + (revitElement.Category == null ? "(No category)" : revitElement.Category.Name) : revitType.Name;
            // Description and code are re-read from the Revit type on every insert, overwriting
            // earlier values; without a type both become empty strings.
            productType.Description = revitType == null ? "" : RevitUtilities.GetParameterValue(revitType.Parameters, "Description");
            productType.Code = revitType == null ? "" : RevitUtilities.GetParameterValue(revitType.Parameters, config.ObjectTypeCostReferenceParameter.ToString());

            // Runs only while no quantity field is set, so a user's choice survives later inserts.
            // The unit is set only when this instance actually carries the default parameter.
            if (String.IsNullOrEmpty(productType.ExportQuantityField))
            {
                productType.ExportQuantityField = productType.GetDefaultQuantityParameterForCategory(revitElement.Category);
                var defaultParameter = RevitUtilities.GetParameterByName(revitElement, productType.ExportQuantityField);
                if (defaultParameter != null)
                {
                    productType.ExportUnit = RevitUtilities.GetExportUnitForRevitUnit(defaultParameter.GetUnitTypeId());
                }
            }

            // Export is only ever raised here, never lowered: an exported category marks its type
            // exported, but a non-exported category leaves the type flag as it was.
            if (exportCategory.Export)
            {
                productType.Export = true;
            }

            // Pcs and Formula are offered for every type, whatever parameters the element has,
            // each with Default plus its own unit, and both are registered as config quantity
            // fields.
            ExportParameter ep = productType.AvailableParameters["Pcs"];
            ep.AvailableUnits.Add(ExportUnits.Default);
            ep.AvailableUnits.Add(ExportUnits.Pcs);
            config.QuantityFields.Add(ep.Name, UnitTypeId.General);

            ep = productType.AvailableParameters["Formula"];
            ep.AvailableUnits.Add(ExportUnits.Default);
            ep.AvailableUnits.Add(ExportUnits.Formula);
            config.QuantityFields.Add(ep.Name, productType.ExportFormula);

            // Parameters with no Definition are skipped. The entry is looked up before its data
            // type is checked, so non-quantity parameters are looked up too. Area, length and
            // volume each get their unit options; mass is registered as a quantity field but gets
            // no units.
            foreach (Parameter p in revitElement.Parameters)
            {
                if (p.Definition != null)
                {
                    ep = productType.AvailableParameters[p.Definition.Name];
                    var definitionType = p.Definition.GetDataType();
                    if (RevitUtilities.IsOfForgeTypeId(definitionType, SpecTypeId.Area))
                    {
                        ep.AvailableUnits.Add(ExportUnits.mm2);
                        ep.AvailableUnits.Add(ExportUnits.SquareFeet);
                        ep.AvailableUnits.Add(ExportUnits.m2);
                        config.QuantityFields.Add(p);
                    }
                    else if (RevitUtilities.IsOfForgeTypeId(definitionType, SpecTypeId.Length))
                    {
                        ep.AvailableUnits.Add(ExportUnits.mm);
                        ep.AvailableUnits.Add(ExportUnits.Feet);
                        ep.AvailableUnits.Add(ExportUnits.m);
                        config.QuantityFields.Add(p);
                    }
                    else if (RevitUtilities.IsOfForgeTypeId(definitionType, SpecTypeId.Volume))
                    {
                        ep.AvailableUnits.Add(ExportUnits.mm3);
                        ep.AvailableUnits.Add(ExportUnits.CubicFeet);
                        ep.AvailableUnits.Add(ExportUnits.CubicYards);
                        ep.AvailableUnits.Add(ExportUnits.m3);
                        config.QuantityFields.Add(p);
                    }
                    else if (RevitUtilities.IsOfForgeTypeId(definitionType, SpecTypeId.Mass))
                    {
                        config.QuantityFields.Add(p);
                    }
                }
            }

            // Structural columns and curtain systems get an extra Length or Area entry that,
            // unlike the loop above, also offers the Default unit.
            if (revitCatId == (int)BuiltInCategory.OST_StructuralColumns)
            {
                ep = productType.AvailableParameters["Length"];
                ep.AvailableUnits.Add(ExportUnits.Default);
                ep.AvailableUnits.Add(ExportUnits.mm);
                ep.AvailableUnits.Add(ExportUnits.Feet);
                ep.AvailableUnits.Add(ExportUnits.m);
            }
            else if (revitElement is CurtainSystem)
            {
                ep = productType.AvailableParameters["Area"];
                ep.AvailableUnits.Add(ExportUnits.Default);
                ep.AvailableUnits.Add(ExportUnits.mm2);
                ep.AvailableUnits.Add(ExportUnits.SquareFeet);
                ep.AvailableUnits.Add(ExportUnits.m2);
            }

            ICollection<ElementId> materialIds = null;
            try
            {
                // false excludes paint materials. Some elements throw here; the exception is
                // swallowed and materials are simply skipped for that element.
                materialIds = revitElement.GetMaterialIds(false);
            }
            catch
            {
            }
            if (materialIds != null)
            {
                foreach (ElementId matId in materialIds)
                {
                    Material mat = revitElement.Document.GetElement(matId) as Material;
                    if (mat != null)
                    {
                        ExportMaterial productMaterial = null;
                        if (productType.Materials.ContainsKey(mat.Id.IntegerValue))
                        {
                            productMaterial = productType.Materials[mat.Id.IntegerValue];
                        }
                        else
                        {
                            productMaterial = new ExportMaterial(mat.Id.IntegerValue);
                            productType.Materials.Add(productMaterial);
                        }

                        // Area becomes the material quantity only while none is chosen, so an
                        // existing choice is kept.
                        if (productMaterial.ExportQuantityField == ExportMaterialQuantityFields.Undefined)
                        {
                            productMaterial.ExportQuantityField = ExportMaterialQuantityFields.Area;
                        }

                        if (SetIsPresentInModel)
                        {
                            productMaterial.IsPresentInModel = true;
                        }
                        // Name, description and Keynote-based code are refreshed from the Revit
                        // material on every insert.
                        productMaterial.Name = mat.Name;
                        productMaterial.Description = RevitUtilities.GetParameterValue(mat.Parameters, "Description");
                        productMaterial.Code = RevitUtilities.GetParameterValue(mat.Parameters, "Keynote");

                        // Every material is offered Area and Volume with Default and metric and
                        // imperial units, independent of the element's own parameters.
                        ep = productMaterial.AvailableParameters.Add("Area");
                        ep.AvailableUnits.Add(ExportUnits.Default);
                        ep.AvailableUnits.Add(ExportUnits.mm2);
                        ep.AvailableUnits.Add(ExportUnits.SquareFeet);
                        ep.AvailableUnits.Add(ExportUnits.m2);

                        ep = productMaterial.AvailableParameters.Add("Volume");
                        ep.AvailableUnits.Add(ExportUnits.Default);
                        ep.AvailableUnits.Add(ExportUnits.mm3);
                        ep.AvailableUnits.Add(ExportUnits.CubicFeet);
                        ep.AvailableUnits.Add(ExportUnits.CubicYards);
                        ep.AvailableUnits.Add(ExportUnits.m3);
                    }
                }
            }

            // Rooms get two fixed adjacent entries, key 1 for walls by length and key 2 for floor
            // by area. Quantity field and unit are set only when an entry is created; name and
            // description are reset on every insert.
            if (revitElement is Autodesk.Revit.DB.Architecture.Room)
            {
                ExportAdjacentElement adjacentElement;
                if (productType.AdjacentElements.ContainsKey(1))
                {
                    adjacentElement = productType.AdjacentElements[1];
                }
                else
                {
                    adjacentElement = new ExportAdjacentElement(1)
                    {
                        Code = "",
                        ExportQuantityField = ExportAdjacentElementQuantityFields.Length,
                        ExportUnit = ExportUnits.Default
                    };
                    productType.AdjacentElements.Add(adjacentElement);
                }

                adjacentElement.Name = "Walls";
                adjacentElement.Description = "Adjacent walls for room";

                if (SetIsPresentInModel)
                {
                    adjacentElement.IsPresentInModel = true;
                }

                ExportAdjacentElement adjacentElement2;
                if (productType.AdjacentElements.ContainsKey(2))
                {
                    adjacentElement2 = productType.AdjacentElements[2];
                }
                else
                {
                    adjacentElement2 = new ExportAdjacentElement(2)
                    {
                        Code = "",
                        ExportQuantityField = ExportAdjacentElementQuantityFields.Area,
                        ExportUnit = ExportUnits.Default
                    };
                    productType.AdjacentElements.Add(adjacentElement2);
                }
                adjacentElement2.Name = "Floor";
                adjacentElement2.Description = "Floor area";
                if (SetIsPresentInModel)
                {
                    adjacentElement2.IsPresentInModel = true;
                }
            }

        }
        #endregion

        /// <summary>
        /// Resolves the object type's id as a Revit element and finds the grouping parameter on it.
        /// For a friendly group name G and parameter name P the search key is "ObjectType.G.P". An
        /// empty string is returned when the parameter is not found.
        /// </summary>
        public string GetLookupSigmaFileName(ExportObjectType objectType, GroupByParameter groupByParameter)
        {
            Element e = _document.GetElement(new ElementId(objectType.Id));
            Parameter param = RevitUtilities.GetParameterByName(e, groupByParameter.ToString());
            if (param == null)
            {
                return "";
            }

            string searchParam = string.Format("ObjectType.{0}.{1}", RevitUtilities.GetFriendlyParameterGroupName(param.Definition.ParameterGroup.ToString()), param.Definition.Name);
            return LookupFileForm.GetLookupSigmaFileName(searchParam);
        }

        /// <summary>
        /// Same parameter resolution as GetLookupSigmaFileName, but when the parameter is missing
        /// it shows a message and returns null, so callers must handle null. The form receives the
        /// prefixed name, the bare "group.name" key, the value, and every parameter of the element
        /// in the same "group.name" form.
        /// </summary>
        public LookupFileForm DisplayElementPropertyLookupForm(ExportObjectType objectType, GroupByParameter groupByParameter, string value)
        {
            Element e = _document.GetElement(new ElementId(objectType.Id));
            Parameter comparisionDataParameter = RevitUtilities.GetParameterByName(e, groupByParameter.ToString());
            if (comparisionDataParameter == null)
            {
                MessageBox.Show(string.Format("Could not find parameter named '{0}'", groupByParameter.ToString()), "Sigma Revit Integration", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return null;
            }

            string compareWithParameter = string.Format("{0}.{1}", RevitUtilities.GetFriendlyParameterGroupName(comparisionDataParameter.Definition.ParameterGroup.ToString()), comparisionDataParameter.Definition.Name);
            string comparisionDataParameterFriendlyName = string.Format("ObjectType.{0}", compareWithParameter);

            StringCollection availableParameters = new StringCollection();
            foreach (Parameter param in e.Parameters)
            {
                string groupName = RevitUtilities.GetFriendlyParameterGroupName(param.Definition.ParameterGroup.ToString());
                availableParameters.Add(string.Format("{0}.{1}", groupName, param.Definition.Name));
            }

            return new LookupFileForm(comparisionDataParameterFriendlyName, compareWithParameter, value, availableParameters);
        }

        /// <summary>
        /// Material variant: the parameter is found by the display label of the built-in keynote
        /// parameter, and the friendly name is prefixed "Material." instead of "ObjectType.".
        /// </summary>
        public LookupFileForm DisplayElementPropertyLookupForm(ExportMaterial material, string value)
        {
            Element e = _document.GetElement(new ElementId(material.Id));

            // Use the keynote parameter for materials
            var nameParameter = BuiltInParameter.KEYNOTE_PARAM;

            Parameter comparisionDataParameter = RevitUtilities.GetParameterByName(e, LabelUtils.GetLabelFor(nameParameter));
            if (comparisionDataParameter == null)
            {
                MessageBox.Show(string.Format("Could not find keynote parameter for material '{0}'", material.Name), "Sigma Revit Integration", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return null;
            }

            string compareWithParameter = string.Format("{0}.{1}", RevitUtilities.GetFriendlyParameterGroupName(comparisionDataParameter.Definition.ParameterGroup.ToString()), comparisionDataParameter.Definition.Name);
            string comparisionDataParameterFriendlyName = string.Format("Material.{0}", compareWithParameter);

            StringCollection availableParameters = new StringCollection();
            foreach (Parameter param in e.Parameters)
            {
                string groupName = RevitUtilities.GetFriendlyParameterGroupName(param.Definition.ParameterGroup.ToString());
                availableParameters.Add(string.Format("{0}.{1}", groupName, param.Definition.Name));
            }

            return new LookupFileForm(comparisionDataParameterFriendlyName, compareWithParameter, value, availableParameters);
        }

        /// <summary>
        /// Writes each object type's code and description onto its Revit type, and each material's
        /// keynote and description onto the type's materials. It all runs in one transaction: any
        /// exception rolls back every change and is rethrown, so the model is never left partly
        /// updated.
        /// </summary>
        public void UpdateModelElements(ExportConfiguration.ExportConfiguration _config)
        {
            var transaction = new Autodesk.Revit.DB.Transaction(_document, "Update Model Elements");
            transaction.Start();

            try
            {
                foreach (var category in _config.Categories)
                {
                    foreach (var objectType in category.Value.ObjectTypes)
                    {
                        // Keys that do not resolve to an ElementType, such as the -1 stub, are
                        // skipped.
                        ElementType elementType = _document.GetElement(new ElementId(objectType.Key)) as ElementType;
                        if (elementType != null)
                        {
                            //Update Cost Reference and Description on the Revit type
                            ExportObjectType ot = objectType.Value;
                            // The code goes into the configured cost-reference parameter, the same
                            // one InsertElement reads it from.
                            RevitUtilities.SetParameterValue(elementType, _config.ObjectTypeCostReferenceParameter, ot.Code);
                            RevitUtilities.SetParameterValue(elementType, new GroupByParameter("Description"), ot.Description);

                            //Update meta data on associated material elements on Type
                            foreach (ElementId matId in elementType.GetMaterialIds(false))
                            {
                                Material mat = elementType.Document.GetElement(matId) as Material;
                                if (mat != null)
                                {
                                    var key = mat.Id.IntegerValue;
                                    var exportMaterial = ot.Materials[key];
                                    if (exportMaterial != null)
                                    {
                                        RevitUtilities.SetParameterValue(mat, new GroupByParameter("Keynote"),
                                            exportMaterial.Code);
                                        RevitUtilities.SetParameterValue(mat, new GroupByParameter("Description"),
                                            exportMaterial.Description);
                                    }
                                }
                            }
                        }
                    }
                }

                // Commit only after every category and type has been written; until then no change
                // is visible in the model.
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
