using System;
using System.Linq;
using System.Runtime.CompilerServices;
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
    // The configured quantity field, unit and rule id of each object type, as they were before a
    // measurement rule first rewrote them.
    private static readonly ConditionalWeakTable<ExportObjectType, Action> OriginalSettings = new();

    private static Action CaptureSettings(ExportObjectType exportObjectType)
    {
        var quantityField = exportObjectType.ExportQuantityField;
        var unit = exportObjectType.ExportUnit;
        var customFieldValue = exportObjectType.MeasurementRuleCustomFieldValue;
        return () =>
        {
            exportObjectType.ExportQuantityField = quantityField;
            exportObjectType.ExportUnit = unit;
            exportObjectType.MeasurementRuleCustomFieldValue = customFieldValue;
        };
    }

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

            // This runs before the null check below, so it is guarded against a null object type here.
            if (config.UseMeasurementRules && expObjType != null)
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
    /// ExportObjectType after its configured values are put back, so a rule found for one element
    /// does not carry over to the next.
    /// </summary>
    private static void AdjustAccordingToMeasurementRules(Element revitElement, ExportConfiguration.ExportConfiguration config, Document doc, ExportObjectType exportObjectType)
    {
        OriginalSettings.GetValue(exportObjectType, CaptureSettings)();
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
