/*
 * Turns a Revit element into an import element, or null when the export configuration leaves it
 * out. The element's category and type id are looked up in the configuration's dictionaries. When
 * configuration data is supplied, unseen or not-yet-present categories and types are handed to it
 * through InsertElement; without it, such elements are skipped. The type's quantity field picks
 * the element class.
 */
using AlviRia.Sigma.Integrations.Revit2019.ExportConfiguration;
using AlviRia.Sigma.Integrations.Revit2019.ImportElement;
using AlviRia.Sigma.Utilities;
using System;

namespace AlviRia.Sigma.Integrations.Revit2019
{
    public static class ElementFactory
    {
        public static IRevitImportElement GetImportElement(Autodesk.Revit.DB.Element revitElement, ExportConfiguration.ExportConfiguration config)
        {
            // Passes no configuration data, so unknown categories or types yield null, and
            // itemizing follows only the configuration flags.
            return GetImportElement(revitElement, config, null, false, false);
        }

        public static IRevitImportElement GetImportElement(Autodesk.Revit.DB.Element revitElement, ExportConfiguration.ExportConfiguration config, ExportConfigurationData exportConfigurationData, bool itemize, bool buildLibrary)
        {
            if (revitElement.Category != null)
            {
                Autodesk.Revit.DB.Category category = revitElement.Category;
                bool classified = false;

                if (exportConfigurationData == null)
                {
                    // Walks up the parent chain so a subcategory uses its nearest configured
                    // ancestor; reaching a root with no match returns null.
                    while (!config.Categories.ContainsKey(category.Id.IntegerValue))
                    {
                        category = category.Parent;

                        if (category == null)
                            return null;
                    }

                    if (!config.Categories.ContainsKey(category.Id.IntegerValue))
                        return null;
                }
                else if (!config.Categories.ContainsKey(category.Id.IntegerValue) || !config.Categories[category.Id.IntegerValue].IsPresentInModel)
                {
                    //New category found
                    exportConfigurationData.InsertElement(revitElement, config, itemize, false);
                    // Marks the element as already inserted so the type check below does not
                    // insert it a second time.
                    classified = true;
                }

                ExportCategory revitCategory = config.Categories[category.Id.IntegerValue];

                // Elements without a type use -1 as their type key.
                int realObjectTypeId = -1;

                if (revitElement.GetTypeId() != Autodesk.Revit.DB.ElementId.InvalidElementId)
                {
                    realObjectTypeId = revitElement.GetTypeId().IntegerValue;
                }

                // With configuration data, a type not yet seen in the model is inserted too,
                // unless the category branch already did so.
                if (!revitCategory.ObjectTypes.ContainsKey(realObjectTypeId) || (exportConfigurationData != null && !revitCategory.ObjectTypes[realObjectTypeId].IsPresentInModel && !classified))
                {
                    //New type found
                    if (exportConfigurationData == null)
                    {
                        return null;
                    }
                    exportConfigurationData.InsertElement(revitElement, config, itemize, false);
                }

                ExportObjectType realObjectType = revitCategory.ObjectTypes[realObjectTypeId];

                if(realObjectType.Export || config.ExportAllCategories)
                {
                    // A "Pcs" quantity field, in any letter case, gives a piece-count element; any
                    // other field gives the generic one.
                    if (string.Compare(realObjectType.ExportQuantityField, "Pcs", StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        // Building a library turns itemizing off; otherwise a flag on either the
                        // category or the type turns it on.
                        return new SingleQuantityElement(revitElement, realObjectType, !buildLibrary && (revitCategory.Itemize || realObjectType.Itemize));
                    }
                    else
                    {
                        return new GenericQuantityElement(revitElement, realObjectType, !buildLibrary && (revitCategory.Itemize || realObjectType.Itemize));
                    }
                }
            }

            // Elements without a category, and types not exported while ExportAllCategories is
            // off, give null.
            return null;
        }
    }
}
