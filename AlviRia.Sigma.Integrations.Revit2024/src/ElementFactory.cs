using System;
using System.Linq;
using Autodesk.Revit.DB;
using AlviRia.Sigma.Integrations.Revit2024.ExportConfiguration;
using AlviRia.Sigma.Integrations.Revit2024.ImportElement;
using AlviRia.Sigma.Integrations.Revit2024.MeasurementRules;

namespace AlviRia.Sigma.Integrations.Revit2024;

/// <summary>
/// Builds the per-element export wrapper from the export configuration, or returns null when the
/// element has no category, no matching object type, or is not selected for export.
/// </summary>
public static class ElementFactory
{
    public static IRevitImportElement GetImportElement(Element revitElement, ExportConfiguration.ExportConfiguration config, Document doc)
    {
        return GetImportElement(revitElement, config, false, doc);
    }

    public static IRevitImportElement GetImportElement(Element revitElement, ExportConfiguration.ExportConfiguration config, bool buildLibrary, Document doc)
    {
        if (revitElement.Category != null)
        {
            var revitCat = revitElement.Category;
            // The indexer is used directly, so the element's category must already be present in
            // config.Categories.
            var expCat = config.Categories[revitCat.Id.IntegerValue];
            ExportObjectType expObjType;
            if (revitElement.GetTypeId() != null)
            {
                // Key -1 is the category-wide fallback entry, used when the element's type has no
                // entry of its own.
                if (!expCat.ObjectTypes.TryGetValue(revitElement.GetTypeId().IntegerValue, out expObjType))
                {
                    expCat.ObjectTypes.TryGetValue(-1, out expObjType);
                }
            }
            else
            {
                expCat.ObjectTypes.TryGetValue(-1, out expObjType);
            }

            // This runs before the null check, so with measurement rules on and no matching object
            // type, the rule lookup receives a null object type.
            if (config.UseMeasurementRules)
                AdjustAccordingToMeasurementRules(revitElement, config, doc, expObjType);
            if (expObjType == null)
                return null;

            // ExportAllCategories overrides the per-type Export flag.
            if (expObjType.Export || config.ExportAllCategories)
            {
                // Just Pcs?
                if (string.Compare(expObjType.ExportQuantityField, "Pcs", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    // Return Quantity=1 element if it's a single Pcs
                    return new SingleQuantityElement(revitElement, expObjType, !buildLibrary && !expObjType.Grouping);
                }
                // Return generic element with any quantity field
                return new GenericQuantityElement(revitElement, expObjType, !buildLibrary && !expObjType.Grouping);
            }
        }

        return null;
    }

    /// <summary>
    /// The instance parameter takes priority over the type parameter, and the type is read only
    /// when the instance value matches no rule. A matching rule overwrites the shared
    /// ExportObjectType, so every element of that type sees the change.
    /// </summary>
    private static void AdjustAccordingToMeasurementRules(Element revitElement, ExportConfiguration.ExportConfiguration config, Document doc, ExportObjectType exportObjectType)
    {
        var instanceMeasurementInstanceParam = revitElement?.GetParameters(config.MeasurementRuleInstanceParameter)
            .FirstOrDefault();
        // A missing parameter or null string becomes "" and is looked up like any other key.
        if (MeasurementRulesData.MeasurementRules.TryGetValue(instanceMeasurementInstanceParam?.AsString() ?? "", out var rule))
        {
            exportObjectType.ExportQuantityField = rule.Quantity;
            exportObjectType.ExportUnit = rule.Unit;
            exportObjectType.MeasurementRuleCustomFieldValue = rule.Id;
        }
        else
        {
            // Reading configured parameter from Type
            var typeMeasurementRuleParam = (doc.GetElement(revitElement.GetTypeId()) as ElementType)?.GetParameters(config.MeasurementRuleTypeParameter)
                .FirstOrDefault();

            if (MeasurementRulesData.MeasurementRules.TryGetValue(typeMeasurementRuleParam?.AsString() ?? "", out var rule1))
            {
                exportObjectType.ExportQuantityField = rule1.Quantity;
                exportObjectType.ExportUnit = rule1.Unit;
                exportObjectType.MeasurementRuleCustomFieldValue = rule1.Id;
            }
        }
    }
}
