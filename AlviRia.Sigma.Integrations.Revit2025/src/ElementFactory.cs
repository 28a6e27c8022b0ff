/*
 * Turns a Revit element into an import element using the category and object type settings of an
 * ExportConfiguration, and returns null when nothing matches or export is off. With measurement
 * rules on, all elements of a type share the matched ExportObjectType, and it is rewritten in
 * place. Its fields are first restored from a snapshot taken on first use, then overridden by a
 * rule named on the instance or, failing that, on the type. The resulting quantity field picks the
 * import element class.
 */
using Autodesk.Revit.DB;

using AlviRia.Sigma.Integrations.Revit2025.ExportConfiguration;
using AlviRia.Sigma.Integrations.Revit2025.ImportElement;
using AlviRia.Sigma.Integrations.Revit2025.MeasurementRules;

using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace AlviRia.Sigma.Integrations.Revit2025;

public static class ElementFactory
{
    /// <summary>
    /// Restore actions keyed weakly by ExportObjectType, created on the first measurement-rule
    /// adjustment of each one.
    /// </summary>
    private static readonly ConditionalWeakTable<ExportObjectType, Action> OriginalSettings = new();

    /// <summary>
    /// Copies the three fields a measurement rule can overwrite into a closure; calling the
    /// returned action writes those copied values back.
    /// </summary>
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
    /// <summary>
    /// Creates the import element.
    /// </summary>
    /// <param name="revitElement">The revit element.</param>
    /// <param name="config">The configuration.</param>
    /// <returns>Revit import element.</returns>
    public static IRevitImportElement GetImportElement(Element revitElement, ExportConfiguration.ExportConfiguration config, Document doc)
    {
        // Passes buildLibrary as false, so only the object type's Grouping flag decides the
        // itemisation argument.
        return GetImportElement(revitElement, config, false, doc);
    }

    /// <summary>
    /// Creates the import element.
    /// </summary>
    /// <param name="revitElement">The revit element.</param>
    /// <param name="config">The configuration.</param>
    /// <param name="buildLibrary">true if library is built </param>
    /// <returns>Revit import element.</returns>
    public static IRevitImportElement GetImportElement(Element revitElement, ExportConfiguration.ExportConfiguration config, bool buildLibrary, Document doc)
    {
        if (revitElement.Category != null)
        {
            var category = revitElement.Category;
            ExportCategory exportCategory = config.Categories[category.Id.IntegerValue];
            ExportObjectType exportObjectType;
            if (revitElement.GetTypeId() != null)
            {
                // An unknown type id falls back to the -1 entry; if that is missing too,
                // exportObjectType stays null and the element is skipped.
                if (!exportCategory.ObjectTypes.TryGetValue(revitElement.GetTypeId().IntegerValue, out exportObjectType))
                {
                    exportCategory.ObjectTypes.TryGetValue(-1, out exportObjectType); // -1 represents any other object type not defined
                }
            }
            else
            {
                exportCategory.ObjectTypes.TryGetValue(-1, out exportObjectType); // -1 represents any other object type not defined
            }

            if (config.UseMeasurementRules && exportObjectType != null)
            {
                // This rewrites the shared ExportObjectType in place after restoring its configured
                // values, so the rule found for one element does not carry over to later elements.
                AdjustAccordingToMeasurementRules(revitElement, config, doc, exportObjectType);
            }
            if (exportObjectType != null)
            {
                if (exportObjectType.Export || config.ExportAllCategories)
                {
                    // The match ignores case, so "PCS" also builds a count-based
                    // SingleQuantityElement; any other field, including one set by a rule, builds
                    // GenericQuantityElement. The flag is true only outside library builds for
                    // ungrouped object types.
                    if (string.Compare(exportObjectType.ExportQuantityField, "Pcs", StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        return new SingleQuantityElement(revitElement, exportObjectType, !buildLibrary && !exportObjectType.Grouping);
                    }
                    else
                    {
                        return new GenericQuantityElement(revitElement, exportObjectType, !buildLibrary && !exportObjectType.Grouping);
                    }
                }
            }
        }
        // Not exporting this object
        return null;
    }

    private static void AdjustAccordingToMeasurementRules(Element revitElement, ExportConfiguration.ExportConfiguration config, Document doc, ExportObjectType exportObjectType)
    {
        // GetValue creates the snapshot only the first time this object type is seen, and invoking
        // it resets the fields, so a rule applied for an earlier element cannot leak into this
        // one.
        OriginalSettings.GetValue(exportObjectType, CaptureSettings)();
        var instanceMeasurementRulesParameter = revitElement?.GetParameters(config.MeasurementRuleInstanceParameter)?.FirstOrDefault();
        // An absent parameter or null value is looked up under the empty key; an instance rule
        // wins and the return skips the type lookup.
        if (MeasurementRulesData.MeasurementRules.TryGetValue(instanceMeasurementRulesParameter?.AsString() ?? "", out var measurementRule))
        {
            exportObjectType.ExportQuantityField = measurementRule.Quantity;
            exportObjectType.ExportUnit = measurementRule.Unit;
            exportObjectType.MeasurementRuleCustomFieldValue = measurementRule.Id;
            return;
        }

        // Falls back to the rule named on the element's type; if neither matches, the restored
        // configured values remain.
        var typeMeasurementRulesParameter = (doc.GetElement(revitElement.GetTypeId()) as ElementType)?.GetParameters(config.MeasurementRuleTypeParameter)?.FirstOrDefault();
        if (MeasurementRulesData.MeasurementRules.TryGetValue(typeMeasurementRulesParameter?.AsString() ?? "", out measurementRule))
        {
            exportObjectType.ExportQuantityField = measurementRule.Quantity;
            exportObjectType.ExportUnit = measurementRule.Unit;
            exportObjectType.MeasurementRuleCustomFieldValue = measurementRule.Id;
        }
    }
}
