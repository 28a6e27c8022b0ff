/*
 * Maps a Revit element to an import element by resolving its category and type against the export
 * configuration. Without configuration data, the element's category is walked up through its
 * parents to the first configured one, and elements with unknown types are dropped. With
 * configuration data, categories and types that are missing or not present in the model are
 * inserted instead. An exported type then becomes a single-quantity element when its quantity
 * field is Pcs, and a generic quantity element otherwise.
 */
using AlviRia.Sigma.Data;
using AlviRia.Sigma.Integrations.Revit2018.ExportConfiguration;
using Autodesk.Revit.DB;
using AlviRia.Sigma.Model;
using ICategory = Autodesk.Revit.DB.ICategory;
using System;
using AlviRia.Sigma.Integrations.Revit2018.Common.Configuration;
using AlviRia.Sigma.Integrations.Revit2018.ImportElement;
using Autodesk.Revit.DB.Analysis;
using System.Windows.Forms;

namespace AlviRia.Sigma.Integrations.Revit2018
{
    public static class ElementFactory
    {
        public static IRevitImportElement GetImportElement(Element revitElement, ExportConfiguration.ExportConfiguration config)
        {
            // Null configuration data means unconfigured categories and types yield null instead
            // of being inserted.
            return GetImportElement(revitElement, config, null, false, false);
        }


        public static IRevitImportElement GetImportElement(Element revitElement, ExportConfiguration.ExportConfiguration config, ExportConfigurationData exportConfigurationData, bool itemize, bool buildLibrary)
        {
            if (revitElement.Category != null)
            {
                Category category = revitElement.Category;
                bool insertedElement = false;
                if (exportConfigurationData == null)
                {
                    // A subcategory absent from config resolves to its configured parent; reaching
                    // a null parent means there is no configured ancestor, so the element is
                    // skipped.
                    while (!config.Categories.ContainsKey(category.Id.IntegerValue))
                    {
                        category = category.Parent;
                        if (category == null) return null;
                    }
                    if (!config.Categories.ContainsKey(category.Id.IntegerValue)) return null;
                }
                else if (!((config.Categories.ContainsKey(category.Id.IntegerValue))
                           && (config.Categories[category.Id.IntegerValue].IsPresentInModel)))
                {
                    exportConfigurationData.InsertElement(revitElement, config, itemize, false);
                    // Recorded so the type check below does not insert the same element a second
                    // time.
                    insertedElement = true;
                }
                // When data was supplied, the category is not walked up, so this lookup expects an
                // entry for the element's own category.
                ExportCategory exportCategory = config.Categories[category.Id.IntegerValue];
                // -1 stands in for elements without a type, so they can still be looked up among
                // the category's object types.
                int objectTypeId = -1;
                if (revitElement.GetTypeId() != ElementId.InvalidElementId)
                    objectTypeId = revitElement.GetTypeId().IntegerValue;

                if (!exportCategory.ObjectTypes.ContainsKey(objectTypeId) ||
                    (!(exportConfigurationData == null)
                     && !exportCategory.ObjectTypes[objectTypeId].IsPresentInModel && !insertedElement))
                {
                    if (exportConfigurationData == null) return null;
                    exportConfigurationData.InsertElement(revitElement, config, itemize, false);
                }
                ExportObjectType exoType = exportCategory.ObjectTypes[objectTypeId];
                // ExportAllCategories overrides a type's own Export flag.
                if ((exoType.Export) || (config.ExportAllCategories))
                {
                    // The comparison ignores case, so "pcs" also picks the single-quantity
                    // element. Itemizing is always off while a library is built, and otherwise on
                    // if the category or the type asks for it.
                    if (String.Compare(exoType.ExportQuantityField, "Pcs", StringComparison.InvariantCultureIgnoreCase) == 0)
                        return new SingleQuantityElement(revitElement, exoType, (!buildLibrary) && (exportCategory.Itemize || exoType.Itemize));
                    return new GenericQuantityElement(revitElement, exoType, (!buildLibrary) && (exportCategory.Itemize || exoType.Itemize));
                }
            }
            // Reached for elements without a category and for types that are not exported.
            return null;
        }
    }
}
