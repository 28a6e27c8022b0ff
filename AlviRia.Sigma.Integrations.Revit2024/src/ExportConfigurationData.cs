/*
 * Builds and maintains an export configuration from a Revit document. It scans model elements to
 * collect categories and element types, then merges them into the configuration's category and
 * object-type dictionaries. Per element, it registers parameter units, quantity fields, materials
 * and adjacent elements, and it can write edited codes and descriptions back to the model inside
 * one transaction. The two private sets are filled only by PopulateFiltersFromModel and persist
 * across calls on the same instance, so PopulateCategoriesFromModel sees whatever earlier scans
 * added. The lookup methods build "group.name" parameter keys for LookupFileForm.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using AlviRia.Sigma.Connector;
using AlviRia.Sigma.Data;
using AlviRia.Sigma.Integrations.Revit2024.ExportConfiguration;
using AlviRia.Sigma.Integrations.Revit2024.ElementProperties;
using AlviRia.Sigma.Integrations.Revit2024.Helpers;
using AlviRia.Sigma.Utilities;

namespace AlviRia.Sigma.Integrations.Revit2024;

  /// <summary>
  ///   Class <c>ExportConfigurationData</c> handles retrieval and population of data for export configuration
  /// </summary>
  public class ExportConfigurationData : IExportConfigurationData
  {
      public SigmaExtensibleStorage ExtensibleStorage { get; set; }


      /// <summary>
      ///   Document the export configuration is linked to
      /// </summary>
      private readonly Document _document;

      #region HashSet to Keep track of Category and Element Type Pairings

      /// <summary>
      /// Set containing unique pair of category and element type
      /// </summary>
      private readonly HashSet<(Element Category, ElementType ElementType)> uniqueElementTypes = new HashSet<(Element Category, ElementType ElementType)>(new ElementTypeComparer());
      /// <summary>
      /// Set containing unique pair of category
      /// </summary>
      private readonly HashSet<Category> uniqueCategories = new HashSet<Category>(new CategoryComparer());

      /// <summary>
      /// Constructor taking two arguments for the ExportConfigurationData class
      /// </summary>
      public ExportConfigurationData(Document document, SigmaExtensibleStorage extensibleStorage)
      {
          // Only the document is null-checked; a null storage object is accepted and stored as
          // given.
          _document = document ?? throw new ArgumentNullException("document");
          ExtensibleStorage = extensibleStorage;
      }

      #endregion

      /// <summary>
      ///   Populates the categories from the model.
      /// </summary>
      /// <remarks>
      ///   This code populates the categories from the model based on unique categories and their corresponding object types.
      /// </remarks>
      /// <param name="config">The configuration object containing the categories.</param>
      /// <param name="retrieveSelectedExportElementsOnly">Flag indicating whether to retrieve only the selected export elements.</param>
      /// <returns>The filtered elements in the model.</returns>
      public IEnumerable<Element> PopulateCategoriesFromModel(ExportConfiguration.ExportConfiguration config, bool retrieveSelectedExportElementsOnly)
      {
          // The elements are collected first because, in full mode, this call runs
          // PopulateFiltersFromModel and fills uniqueCategories and uniqueElementTypes, which the
          // two loops below read. In selected-only mode with at least one eligible category, the
          // sets are not refilled, so the loops only see entries left by earlier calls on this
          // instance.
          var revitElementsInModel = GetFilteredElementsInModel(_document, config, retrieveSelectedExportElementsOnly);
          foreach (var currentCategory in uniqueCategories)
          {
              int categoryId = currentCategory.Id.IntegerValue;
              ExportCategory category;
              // Categories are keyed by integer category id. A missing id gets a new
              // ExportCategory. An existing entry with a name is left untouched, so its current
              // state survives. An entry with an empty name is replaced by a fresh ExportCategory,
              // and whatever state the old entry held is dropped.
              if (!config.Categories.TryGetValue(categoryId, out category))
              {
                  category = new ExportCategory(categoryId, currentCategory.Name);
                  config.Categories.Add(category);
              }
              else if (string.IsNullOrEmpty(category.Name))
              {
                  category = new ExportCategory(categoryId, currentCategory.Name);
                  config.Categories[categoryId] = category;
              }
          }
          // The tuple's first item, named Category, holds the model element instance recorded by
          // PopulateFiltersFromModel, not a Category; it is passed on as the source element for
          // type parameters.
          foreach (var (Category, ElementType) in uniqueElementTypes)
          {
              ElementType currentType = ElementType;
              // The lookup uses the type's own category id, so a type whose category is not in
              // config.Categories is skipped entirely.
              if (config.Categories.TryGetValue(currentType.Category.Id.IntegerValue, out ExportCategory category))
              {
                  int objectTypeId = currentType.Id.IntegerValue;
                  ExportObjectType objectType;
                  // There are three cases. A missing type is created and added. An existing type
                  // with an empty name is rebuilt in place. A named type only refreshes its type
                  // parameters from the element and its Code from the current cost reference
                  // parameter.
                  if (!category.ObjectTypes.TryGetValue(objectTypeId, out objectType))
                  {
                      objectType = new ExportObjectType(category, currentType, Category, config.ObjectTypeCostReferenceParameter.ToString());
                      category.ObjectTypes.Add(objectType);
                  }
                  else if (string.IsNullOrEmpty(objectType.Name))
                  {
                      objectType = new ExportObjectType(category, currentType, Category, config.ObjectTypeCostReferenceParameter.ToString());
                      config.Categories[category.Id].ObjectTypes[objectTypeId] = objectType;
                  }
                  else
                  {
                      objectType.SetTypeParameters(Category);
                      // Make sure existing configurations on re-open still take into account a possibly changed cost reference property
                      objectType.Code = RevitUtilities.GetParameterValue(currentType.Parameters, config.ObjectTypeCostReferenceParameter.ToString());
                  }
                  if (objectType != null)
                  {
                      // Each Revit quantity field of the object type is added to the configuration
                      // unless QuantityFields already reports containing its lower-cased name.
                      foreach (var quantityField in objectType.RevitQuantityFields)
                      {
                          if (!config.QuantityFields.Contains(quantityField.Name.ToLower()))
                          {
                              config.QuantityFields.Add(quantityField);
                          }
                      }
                  }
              }
          }

          // Remove categories that have no elements in the model
          foreach (KeyValuePair<int, ExportCategory> c in config.Categories.ToList())
          {
              // The loop runs over a ToList copy so entries can be removed from config.Categories
              // while iterating.
              ExportCategory category = c.Value;
              // The stored id is cast straight to BuiltInCategory. FirstElement returns null when
              // no element of that category exists anywhere in the document, and that category is
              // then dropped. This collector does not exclude element types, so a category holding
              // only types still counts as present.
              Element revitElement = new FilteredElementCollector(_document).WherePasses(new ElementCategoryFilter((BuiltInCategory)category.Id)).FirstElement();
              if (revitElement == null)
              {
                  config.Categories.Remove(c.Key);
                  continue;
              }
              // Check if this Category contains Object Types with no Name
              foreach (KeyValuePair<int, ExportObjectType> ot in category.ObjectTypes.Where(ott => string.IsNullOrEmpty(ott.Value.Name)).ToList())
              {
                  // The Where result is materialized with ToList before removal, so the collection
                  // is not changed while it is being enumerated.
                  category.ObjectTypes.Remove(ot.Key);
              }
              // Check if this Category has no Object Types
              if (!category.ObjectTypes.Any())
              {
                  // A category left with no object types gets one placeholder with id -1. For
                  // example, a category named "Walls" whose types were all unnamed ends up with a
                  // single object type "Default Walls". The first element found above supplies
                  // grouping parameters if none exist, and the category's default quantity
                  // parameter fills ExportQuantityField.
                  ExportObjectType ot = category.ObjectTypes.Add(new ExportObjectType(-1, category)
                  {
                      Name = "Default " + category.Name,
                      Description = "",
                      Code = ""
                  });
                  // Populate the available grouping parameters
                  if (ot.AvailableGroupingParameters.Count == 0)
                  {
                      ot.SetTypeParameters(revitElement);
                  }
                  // Populate the ExportQuantityField
                  if (string.IsNullOrEmpty(ot.ExportQuantityField))
                  {
                      // The Revit Category object is resolved from the stored integer id because
                      // GetDefaultQuantityParameterForCategory takes a Category.
                      Category cat = Category.GetCategory(_document, new ElementId(category.Id));
                      ot.ExportQuantityField = ot.GetDefaultQuantityParameterForCategory(cat);
                  }
              }
          }

          // The collection was computed before the pruning above, so it is not narrowed by
          // categories removed from the configuration.
          return revitElementsInModel;
      }

      /// <summary>
      /// Gets the filtered elements in the model based on the provided configuration and selection criteria.
      /// </summary>
      /// <param name="_document">The Revit document containing the elements.</param>
      /// <param name="config">The export configuration.</param>
      /// <param name="retrieveSelectedExportElementsOnly">Flag indicating whether to retrieve only the selected export elements.</param>
      /// <returns>The filtered elements in the model.</returns>
      private IEnumerable<Element> GetFilteredElementsInModel(Document _document, ExportConfiguration.ExportConfiguration config, bool retrieveSelectedExportElementsOnly)
      {
          // The comparer deduplicates filters, so the same category id added once per exported
          // object type collapses to a single filter.
          var eligibleCategories = new HashSet<ElementCategoryFilter>(new ElementCategoryFilterComparer());

          var objTypeIds = new List<ElementId>();

          // In full mode, filters come from scanning the whole model, which also fills the shared
          // category and type sets.
          if (!retrieveSelectedExportElementsOnly)
          {
              PopulateFiltersFromModel(eligibleCategories);
          }
          else
          {
              // In selected mode, an object type marked Export contributes its category filter and
              // its own type id. A non-exported type in an exported category adds every type id of
              // that category, once per such type. For example, an exported category with three
              // non-exported types yields nine entries; the duplicates only affect the size of the
              // list.
              foreach (var cat in config.Categories)
              {
                  foreach (var ott in cat.Value.ObjectTypes)
                  {
                      if (ott.Value.Export)
                      {
                          ElementId id = new ElementId(cat.Value.Id);
                          if (id != null)
                          {
                              eligibleCategories.Add(new ElementCategoryFilter(id));
                              ElementId objTypeId = new ElementId(ott.Value.Id);
                              if (objTypeId != null)
                              {
                                  objTypeIds.Add(objTypeId);
                              }
                          }
                      }
                      else if (cat.Value.Export)
                      {
                          ElementId id = new ElementId(cat.Value.Id);
                          if (id != null)
                          {
                              eligibleCategories.Add(new ElementCategoryFilter(id));
                              objTypeIds.AddRange(cat.Value.ObjectTypes.Select(e => new ElementId(e.Value.Id)));
                          }
                      }
                  }
              }
          }
          ElementFilter categoryFilter;
          // If nothing was eligible (no exported entries or an empty configuration), the method
          // falls back to a model scan. It then returns every non-type element in the scanned
          // categories, without the type-id restriction even in selected mode.
          if (eligibleCategories.Count > 0)
          {
              categoryFilter = new LogicalOrFilter(eligibleCategories.ToList<ElementFilter>());
          }
          else
          {
              PopulateFiltersFromModel(eligibleCategories);
              categoryFilter = new LogicalOrFilter(eligibleCategories.ToList<ElementFilter>());
              return new FilteredElementCollector(_document).WhereElementIsNotElementType().WherePasses(categoryFilter).ToElements();
          }
          if (!retrieveSelectedExportElementsOnly)
          {
              // In full mode, every non-type element matching any category filter is returned.
              return new FilteredElementCollector(_document).WhereElementIsNotElementType().WherePasses(categoryFilter).ToElements();
          }
          else
          {
              // In selected mode, an element must fall in an eligible category and have a type id
              // in objTypeIds. The Where is lazy, so the List.Contains check re-runs each time the
              // result is enumerated.
              return new FilteredElementCollector(_document)
                  .WhereElementIsNotElementType()
                  .WherePasses(categoryFilter)
                  .ToElements()
                  .Where(e => objTypeIds.Contains(e.GetTypeId()));
          }
      }

      /// <summary>
      /// Populates the element filters based on the categories of the elements in the Revit document.
      /// </summary>
      /// <param name="categoryFilters">The set to store the valid category filters.</param>
      private void PopulateFiltersFromModel(HashSet<ElementCategoryFilter> categoryFilters)
      {
          // The geometry options are used only to test whether an element produces any geometry.
          var geometryOptions = _document.Application.Create.NewGeometryOptions();
          // The scan covers non-type elements and excludes three built-in categories; the true
          // argument inverts each ElementCategoryFilter.
          foreach (Element element in new FilteredElementCollector(_document).WhereElementIsNotElementType().WherePasses(new ElementCategoryFilter(BuiltInCategory.OST_SharedBasePoint, true)).WherePasses(new ElementCategoryFilter(BuiltInCategory.OST_ProjectBasePoint, true)).WherePasses(new ElementCategoryFilter(BuiltInCategory.OST_ProjectInformation, true)).ToElements())
          {
              if (element.Category == null)
                  continue;
              // An element qualifies if its category id equals one of the two fixed values, or if
              // it has a non-null LevelId and get_Geometry returns something.
              if (element.Category.Id.IntegerValue == -2000160 || element.Category.Id.IntegerValue == -2003200 || (element.LevelId != null && element.get_Geometry(geometryOptions) != null))
              {
                  // The category goes into both the shared set read by PopulateCategoriesFromModel
                  // and the caller's filter set; both sets deduplicate through their comparers.
                  uniqueCategories.Add(element.Category);
                  categoryFilters.Add(new ElementCategoryFilter(element.Category.Id));
                  // A type pairing is recorded only when the element's type resolves to an
                  // ElementType that has a category; the category and filter are kept either way.
                  if (!(_document.GetElement(element.GetTypeId()) is ElementType elementType) || elementType.Category == null)
                      continue;
                  uniqueElementTypes.Add((element, elementType));
              }
          }
      }

      /// <summary>
      ///   Inserts a revit element into the export configuration.
      /// </summary>
      /// <remarks>
      ///   This code inserts a revit element into the export configuration by populating the export categories, object types, materials, and adjacent elements.
      /// </remarks>
      /// <param name="revitElement">The revit element to be inserted.</param>
      /// <param name="config">The export configuration.</param>
      /// <returns>void</returns>
      public void InsertElement(Element revitElement, ExportConfiguration.ExportConfiguration config)
      {
          // With both flags true, a newly created object type starts with grouping on, and every
          // touched entry is marked present in the model.
          InsertElement(revitElement, config, true, true);
      }

      /// <summary>
      /// Merges one element into the configuration: it finds or creates the category and object
      /// type, refreshes their text fields, registers parameter units and quantity fields, then
      /// materials, and for rooms two adjacent-element entries. Repeated calls for the same type
      /// reuse the existing entries and overwrite their names, descriptions and codes with current
      /// values.
      /// </summary>
      public void InsertElement(Element revitElement, ExportConfiguration.ExportConfiguration config, bool groupingActive, bool SetIsPresentInModel)
      {
          // Check category
          int categoryId = revitElement.Category == null ? -1 : revitElement.Category.Id.IntegerValue;
          // Elements without a category use id -1, so they all share one "(No category)" entry.
          ExportCategory category;
          if (config.Categories.ContainsKey(categoryId))
          {
              category = config.Categories[categoryId];
          }
          else
          {
              category = new ExportCategory(categoryId, revitElement.Category == null ? "(No category)" : revitElement.Category.Name);
              config.Categories.Add(category);
          }
          // IsPresentInModel is only ever set to true here, never cleared.
          if (SetIsPresentInModel)
          {
              category.IsPresentInModel = true;
          }
          // Check Element Type
          ElementType elementType = revitElement.Document.GetElement(revitElement.GetTypeId()) as ElementType;
          // Elements without a resolvable type use id -1, so they share one object type per
          // category, named "Default <category name>" below.
          int elementTypeId = elementType == null ? -1 : elementType.Id.IntegerValue;
          ExportObjectType exportObjectType;
          if (category.ObjectTypes.ContainsKey(elementTypeId))
          {
              exportObjectType = category.ObjectTypes[elementTypeId];
          }   
          else
          {
              // Grouping is applied only on creation; an existing object type keeps its grouping
              // setting.
              exportObjectType = new ExportObjectType(elementTypeId, category)
              {
                  Grouping = groupingActive
              };
              category.ObjectTypes.Add(exportObjectType);
          }
          if (SetIsPresentInModel)
          {
              exportObjectType.IsPresentInModel = true;
          }
          // Name, Description and Code are overwritten on every call. Code comes from the
          // configuration's cost reference parameter on the type.
          exportObjectType.Name = elementType == null ? "Default " + (revitElement.Category == null ? "(No category)" : revitElement.Category.Name) : elementType.Name;
          exportObjectType.Description = elementType == null ? "" : RevitUtilities.GetParameterValue(elementType.Parameters, "Description");   // not "Kommentar" or CommonParameter.Comments.ToString()
          exportObjectType.Code = elementType == null ? "" : RevitUtilities.GetParameterValue(elementType.Parameters, config.ObjectTypeCostReferenceParameter.ToString());

          ExportParameter parameter;
          // Check if ExportQuantityField is missing (existing configs, new categories)
          if (string.IsNullOrEmpty(exportObjectType.ExportQuantityField))
          {
              // The quantity field is filled only when empty. The unit is derived from that
              // parameter on this element, and if the parameter is not found, ExportUnit stays
              // unchanged.
              exportObjectType.ExportQuantityField = exportObjectType.GetDefaultQuantityParameterForCategory(revitElement.Category);

              var quantityParameter = RevitUtilities.GetParameterByName(revitElement, exportObjectType.ExportQuantityField);
              if (quantityParameter != null) exportObjectType.ExportUnit = RevitUtilities.GetExportUnitForRevitUnit(quantityParameter.GetUnitTypeId());
          }
          // An exported category forces its object type to export, but this never sets Export back
          // to false.
          if (category.Export)
          {
              exportObjectType.Export = true;
          }
          // Pcs and Formula get their unit options and are registered as quantity fields: Pcs with
          // the general unit, and Formula with the object type's ExportFormula.
          parameter = exportObjectType.AvailableParameters["Pcs"];
          parameter.AvailableUnits.Add(ExportUnits.Default);
          parameter.AvailableUnits.Add(ExportUnits.Pcs);
          config.QuantityFields.Add(parameter.Name, UnitTypeId.General);

          // Add formula field
          parameter = exportObjectType.AvailableParameters["Formula"];
          parameter.AvailableUnits.Add(ExportUnits.Default);
          parameter.AvailableUnits.Add(ExportUnits.Formula);
          config.QuantityFields.Add(parameter.Name, exportObjectType.ExportFormula);

          // Every parameter with a definition is looked up in AvailableParameters before its type
          // is checked. Area, length and volume parameters get metric and imperial unit options
          // and become quantity fields. Mass becomes a quantity field with no units added, and
          // other types get nothing.
          foreach (Parameter p in revitElement.Parameters)
          {
              if (p.Definition == null) continue;
              parameter = exportObjectType.AvailableParameters[p.Definition.Name];
              ForgeTypeId paramType = p.Definition.GetDataType();
              if (RevitUtilities.IsOfForgeTypeId(paramType, SpecTypeId.Area))
              {
                  parameter.AvailableUnits.Add(ExportUnits.mm2);
                  parameter.AvailableUnits.Add(ExportUnits.SquareFeet);
                  parameter.AvailableUnits.Add(ExportUnits.m2);
                  config.QuantityFields.Add(p);
              }
              else if (RevitUtilities.IsOfForgeTypeId(paramType, SpecTypeId.Length))
              {
                  parameter.AvailableUnits.Add(ExportUnits.mm);
                  parameter.AvailableUnits.Add(ExportUnits.Feet);
                  parameter.AvailableUnits.Add(ExportUnits.m);
                  config.QuantityFields.Add(p);
              }
              else if (RevitUtilities.IsOfForgeTypeId(paramType, SpecTypeId.Volume))
              {
                  parameter.AvailableUnits.Add(ExportUnits.mm3);
                  parameter.AvailableUnits.Add(ExportUnits.CubicFeet);
                  parameter.AvailableUnits.Add(ExportUnits.CubicYards);
                  parameter.AvailableUnits.Add(ExportUnits.m3);
                  config.QuantityFields.Add(p);
              }
              else if (RevitUtilities.IsOfForgeTypeId(paramType, SpecTypeId.Mass))
              {
                  config.QuantityFields.Add(p);
              }
          }
          // Add length parameter for structural columns
          if (categoryId == (int)BuiltInCategory.OST_StructuralColumns)
          {
              // Structural columns get a Length entry, and curtain systems get an Area entry, each
              // with Default plus metric and imperial units. Because this is an else-if, an
              // element matching both cases gets only Length.
              parameter = exportObjectType.AvailableParameters["Length"];
              parameter.AvailableUnits.Add(ExportUnits.Default);
              parameter.AvailableUnits.Add(ExportUnits.mm);
              parameter.AvailableUnits.Add(ExportUnits.Feet);
              parameter.AvailableUnits.Add(ExportUnits.m);
          }
          // Add area parameter for curtain systems
          else if (revitElement is CurtainSystem)
          {
              parameter = exportObjectType.AvailableParameters["Area"];
              parameter.AvailableUnits.Add(ExportUnits.Default);
              parameter.AvailableUnits.Add(ExportUnits.mm2);
              parameter.AvailableUnits.Add(ExportUnits.SquareFeet);
              parameter.AvailableUnits.Add(ExportUnits.m2);
          }

          // Set Materials
          ICollection<ElementId> col = null;
          // Any exception from GetMaterialIds is swallowed, leaving col null and skipping the
          // material step for this element.
          try
          {
              // The false argument excludes paint materials.
              col = revitElement.GetMaterialIds(false);
          }
          catch
          {
          }
          if (col != null)
          {
              foreach (ElementId id in col)
              {
                  Material mat = revitElement.Document.GetElement(id) as Material;
                  if (mat != null)
                  {
                      ExportMaterial exportMaterial = null;
                      // Materials are keyed by material id. A material whose quantity field is
                      // None defaults to Area. Its name, description and code (read from
                      // "Keynote") are refreshed on every call.
                      if (exportObjectType.Materials.ContainsKey(mat.Id.IntegerValue))
                      {
                          exportMaterial = exportObjectType.Materials[mat.Id.IntegerValue];
                      }
                      else
                      {
                          exportMaterial = new ExportMaterial(mat.Id.IntegerValue);
                          exportObjectType.Materials.Add(exportMaterial);
                      }
                      if (exportMaterial.ExportQuantityField == ExportMaterialQuantityFields.None)
                      {
                          exportMaterial.ExportQuantityField = ExportMaterialQuantityFields.Area;
                      }
                      if (SetIsPresentInModel)
                      {
                          exportMaterial.IsPresentInModel = true;
                      }
                      exportMaterial.Name = mat.Name;
                      exportMaterial.Description = RevitUtilities.GetParameterValue(mat.Parameters, "Description");   // not "Kommentar" or CommonParameter.Comments.ToString()
                      exportMaterial.Code = RevitUtilities.GetParameterValue(mat.Parameters, "Keynote");

                      // Each material gets Area and Volume entries with Default plus metric and
                      // imperial units.
                      parameter = exportMaterial.AvailableParameters.Add("Area");
                      parameter.AvailableUnits.Add(ExportUnits.Default);
                      parameter.AvailableUnits.Add(ExportUnits.mm2);
                      parameter.AvailableUnits.Add(ExportUnits.SquareFeet);
                      parameter.AvailableUnits.Add(ExportUnits.m2);

                      parameter = exportMaterial.AvailableParameters.Add("Volume");
                      parameter.AvailableUnits.Add(ExportUnits.Default);
                      parameter.AvailableUnits.Add(ExportUnits.mm3);
                      parameter.AvailableUnits.Add(ExportUnits.CubicFeet);
                      parameter.AvailableUnits.Add(ExportUnits.CubicYards);
                      parameter.AvailableUnits.Add(ExportUnits.m3);
                  }
              }
          }

          // Rooms get two fixed adjacent entries: key 1 "Walls" measured by length, and key 2
          // "Floor" measured by area. Code, quantity field and unit are set only when an entry is
          // created, while Name and Description are rewritten on every call.
          if (revitElement is Room)
          {
              ExportAdjacentElement exportAdjacentElement;
              if (exportObjectType.AdjacentElements.ContainsKey(1))
              {
                  exportAdjacentElement = exportObjectType.AdjacentElements[1];
              }
              else
              {
                  exportAdjacentElement = new ExportAdjacentElement(1)
                  {
                      Code = "",
                      ExportQuantityField = ExportAdjacentElementQuantityFields.Length,
                      ExportUnit = ExportUnits.Default
                  };
                  exportObjectType.AdjacentElements.Add(exportAdjacentElement);
              }
              exportAdjacentElement.Name = "Walls";
              exportAdjacentElement.Description = "Adjacent walls for room";
              if (SetIsPresentInModel)
              {
                  exportAdjacentElement.IsPresentInModel = true;
              }
              ExportAdjacentElement exportAdjacentElement1;
              if (exportObjectType.AdjacentElements.ContainsKey(2))
              {
                  exportAdjacentElement1 = exportObjectType.AdjacentElements[2];
              }
              else
              {
                  exportAdjacentElement1 = new ExportAdjacentElement(2)
                  {
                      Code = "",
                      ExportQuantityField = ExportAdjacentElementQuantityFields.Area,
                      ExportUnit = ExportUnits.Default
                  };
                  exportObjectType.AdjacentElements.Add(exportAdjacentElement1);
              }
              exportAdjacentElement1.Name = "Floor";
              exportAdjacentElement1.Description = "Floor area";
              if (SetIsPresentInModel)
              {
                  exportAdjacentElement1.IsPresentInModel = true;
              }
          }
      }

      /// <summary>
      /// Gets the lookup Sigma file name for the specified object type and group by parameter.
      /// </summary>
      /// <param name="objectType">The export object type.</param>
      /// <param name="groupByParameter">The group by parameter.</param>
      /// <returns>The lookup Sigma file name.</returns>
      public string GetLookupSigmaFileName(ExportObjectType objectType, GroupByParameter groupByParameter)
      {
          // The object type id is used directly as an element id. If the group-by parameter is not
          // found, the result is an empty string.
          ElementId id = new ElementId(objectType.Id);
          Parameter parameter = RevitUtilities.GetParameterByName(_document.GetElement(id), groupByParameter.ToString());
          if (parameter == null)
          {
              return "";
          }
          // The key has the form "ObjectType.G.P", where G is the friendly name of the parameter
          // group and P is the parameter name.
          return LookupFileForm.GetLookupSigmaFileName($"ObjectType.{RevitUtilities.GetFriendlyParameterGroupName(parameter.Definition.ParameterGroup.ToString())}.{parameter.Definition.Name}");
      }

      /// <summary>
      /// Displays a form for looking up properties of an element in a Revit project with specified object type and group by parameter.
      /// </summary>
      /// <param name="objectType">The export object type.</param>
      /// <param name="groupByParameter">The group by parameter.</param>
      /// <param name="value">The value of the parameter.</param>
      /// <returns>A LookupFileForm object representing the form.</returns>
      public LookupFileForm DisplayElementPropertyLookupForm(ExportObjectType objectType, GroupByParameter groupByParameter, string value)
      {
          // When the parameter is missing, a message box is shown and null is returned, so callers
          // must handle a null form.
          ElementId id = new ElementId(objectType.Id);
          Element element = _document.GetElement(id);
          Parameter parameter = RevitUtilities.GetParameterByName(element, groupByParameter.ToString());
          if (parameter == null)
          {
              MessageBox.Show(
                  string.Format("Could not find parameter named '{0}'", groupByParameter.ToString()),
                  "Sigma Revit Integration", MessageBoxButtons.OK,
                  MessageBoxIcon.Asterisk);
              return null;
          }
          string parameterName = $"{RevitUtilities.GetFriendlyParameterGroupName(parameter.Definition.ParameterGroup.ToString())}.{parameter.Definition.Name}";
          // The "ObjectType." prefix keeps object-type keys apart from the material keys built
          // with "Material." below.
          string decriminatorParameterName = $"ObjectType.{parameterName}";
          StringCollection availableParameters = new StringCollection();
          // Every parameter of the element is offered to the form as "group.name", using the same
          // friendly-group naming as the chosen parameter.
          foreach (Parameter p in element.Parameters)
          {
              string parameterGroup = RevitUtilities.GetFriendlyParameterGroupName(p.Definition.ParameterGroup.ToString());
              availableParameters.Add($"{parameterGroup}.{p.Definition.Name}");
          }
          return new LookupFileForm(decriminatorParameterName, parameterName, value, availableParameters);
      }

      /// <summary>
      /// Displays a form for looking up the keynote property of a material in a Revit project.
      /// </summary>
      /// <param name="material">The export material.</param>
      /// <param name="value">The value of the parameter.</param>
      /// <returns>A LookupFileForm object representing the form.</returns>
      public LookupFileForm DisplayElementPropertyLookupForm(ExportMaterial material, string value)
      {
          // The keynote parameter is located by the label that LabelUtils returns for
          // KEYNOTE_PARAM, not by the literal "Keynote" name used in InsertElement.
          ElementId id = new ElementId(material.Id);
          Element element = _document.GetElement(id);
          Parameter parameter = RevitUtilities.GetParameterByName(element, LabelUtils.GetLabelFor(BuiltInParameter.KEYNOTE_PARAM));
          if (parameter == null)
          {
              MessageBox.Show(
                  $"Could not find keynote parameter for material '{material.Name}'",
                  "Sigma Revit Integration", MessageBoxButtons.OK,
                  MessageBoxIcon.Asterisk);
              return null;
          }
          string parameterName = $"{RevitUtilities.GetFriendlyParameterGroupName(parameter.Definition.ParameterGroup.ToString())}.{parameter.Definition.Name}";
          string decriminatorParameterName = $"Material.{parameterName}";
          StringCollection availableParameters = new StringCollection();
          foreach (Parameter p in element.Parameters)
          {
              string parameterGroup = RevitUtilities.GetFriendlyParameterGroupName(p.Definition.ParameterGroup.ToString());
              availableParameters.Add($"{parameterGroup}.{p.Definition.Name}");
          }

          return new LookupFileForm(decriminatorParameterName, parameterName, value, availableParameters);
      }

      /// <summary>
      /// Updates the model elements and enables properties in Revit for specified object types and materials in the configuration.
      /// </summary>
      /// <param name="_config">The export configuration object.</param>
      public void UpdateModelElements(ExportConfiguration.ExportConfiguration _config)
      {
          // All writes share one transaction. It is committed only after every object type is
          // processed; any exception rolls back every change and is rethrown.
          Transaction trans = new Transaction(_document, "Update Model Elements");
          trans.Start();
          try
          {
              foreach (KeyValuePair<int, ExportCategory> pair in _config.Categories)
              {
                  foreach (KeyValuePair<int, ExportObjectType> otPair in pair.Value.ObjectTypes)
                  {
                      // Configuration keys are treated as element ids. Keys that do not resolve to
                      // an ElementType, such as the -1 placeholders, are skipped.
                      ElementType elementType = _document.GetElement(new ElementId(otPair.Key)) as ElementType;
                      if (elementType == null)
                      {
                          continue;
                      }
                      ExportObjectType ot = otPair.Value;
                      // The object type's Code goes to the configured cost reference parameter,
                      // and its Description to "Description" on the type.
                      RevitUtilities.SetParameterValue(elementType, _config.ObjectTypeCostReferenceParameter, ot.Code);
                      RevitUtilities.SetParameterValue(elementType, new GroupByParameter("Description"), ot.Description);

                      // Materials are read from the type itself, not from instances, with paint
                      // materials excluded.
                      foreach (ElementId elementId in elementType.GetMaterialIds(false))
                      {
                          if (elementType.Document.GetElement(elementId) is Material mat)
                          {
                              int key = mat.Id.IntegerValue;
                              ExportMaterial em = ot.Materials[key];
                              // A material whose lookup in ot.Materials yields null is skipped;
                              // the others get their Keynote and Description written from the
                              // configuration.
                              if (em != null)
                              {
                                  RevitUtilities.SetParameterValue(mat, new GroupByParameter("Keynote"), em.Code);
                                  RevitUtilities.SetParameterValue(mat, new GroupByParameter("Description"), em.Description);
                              }
                          }
                      }
                  }
              }
              trans.Commit();
          }
          catch (Exception)
          {
              trans.RollBack();
              // A bare throw rethrows the original exception with its stack intact after the
              // rollback.
              throw;
          }
      }

  }
