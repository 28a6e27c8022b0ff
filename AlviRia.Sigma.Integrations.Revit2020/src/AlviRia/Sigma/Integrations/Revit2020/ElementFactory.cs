/*
 * Wraps a Revit element in an import element, according to the category and type entries of an
 * export configuration. Without configuration data it climbs the category's parent chain to the
 * first configured category and returns null if there is none. With configuration data it passes
 * elements with unknown or absent entries to InsertElement before looking them up. The quantity
 * field then picks a piece-count wrapper or a generic one.
 */
using Autodesk.Revit.DB;
using AlviRia.Sigma.Integrations.Revit2020.ExportConfiguration;
using AlviRia.Sigma.Integrations.Revit2020.ImportElement;
using System;

namespace AlviRia.Sigma.Integrations.Revit2020
{
    public static class ElementFactory
    {
        public static IRevitImportElement GetImportElement(Autodesk.Revit.DB.Element revitElement, ExportConfiguration.ExportConfiguration config)
        {
            // With no configuration data, an unconfigured category or type yields null instead of
            // being inserted.
            return GetImportElement(revitElement, config, null, false, false);
        }

        public static IRevitImportElement GetImportElement(Autodesk.Revit.DB.Element revitElement, ExportConfiguration.ExportConfiguration config, ExportConfigurationData exportConfigurationData, bool itemize, bool buildLibrary)
        {
            if (revitElement.Category != null)
            {
                Category category = revitElement.Category;
                bool found = false;

                if (exportConfigurationData == null)
                {
                    // Example: a subcategory whose id is not a key but whose parent's id is
                    // resolves to the parent's entry.
                    while (!config.Categories.ContainsKey(category.Id.IntegerValue))
                    {
                        category = category.Parent;
                        if (category == null)
                            return null;
                    }

                    if (!config.Categories.ContainsKey(category.Id.IntegerValue))
                        return null;
                }
                else
                {
                    // This branch does not climb to parent categories. Setting found stops a
                    // second insert during the type check below.
                    if (!config.Categories.ContainsKey(category.Id.IntegerValue) || !config.Categories[category.Id.IntegerValue].IsPresentInModel)
                    {
                        exportConfigurationData.InsertElement(revitElement, config, itemize, false);
                        found = true;
                    }
                }

                ExportCategory cat = config.Categories[category.Id.IntegerValue];

                // -1 is the lookup key for elements without a type id.
                int typeId = -1;

                if (revitElement.GetTypeId() != null)
                    typeId = revitElement.GetTypeId().IntegerValue;

                if (!cat.ObjectTypes.ContainsKey(typeId) || (exportConfigurationData != null && !cat.ObjectTypes[typeId].IsPresentInModel && !found))
                {
                    if (exportConfigurationData == null)
                        return null;

                    exportConfigurationData.InsertElement(revitElement, config, itemize, false);
                }

                ExportObjectType objectType = cat.ObjectTypes[typeId];

                // ExportAllCategories overrides each type's Export flag. Itemizing is always off
                // while building a library.
                if (objectType.Export || config.ExportAllCategories)
                {
                    if (string.Compare(objectType.ExportQuantityField, "Pcs", StringComparison.InvariantCultureIgnoreCase) == 0)
                        return new SingleQuantityElement(revitElement, objectType, !buildLibrary && (cat.Itemize || objectType.Itemize));
                    else
                        return new GenericQuantityElement(revitElement, objectType, !buildLibrary && (cat.Itemize || objectType.Itemize));
                }
            }

            return null;
        }
    }
}
