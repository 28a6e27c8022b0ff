using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Autodesk.Revit.DB;
using AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration;
using AlviRia.Sigma.Integrations.Revit2026.ImportElement;

// ReSharper disable once CheckNamespace
namespace AlviRia.Sigma.Integrations.Revit2026
{
  /// <summary>
  /// Factory class for different types of Revit elements
  /// </summary>
  public static class ElementFactory
  {
    // The configured quantity field, unit and rule id of each object type, as they were before a
    // measurement rule first rewrote them.
    private static readonly ConditionalWeakTable<ExportObjectType, Action> OriginalSettings = new ConditionalWeakTable<ExportObjectType, Action>();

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
    /// Shorthand for the non-library case, so whether each element is itemized depends only on the
    /// object type's Grouping flag.
    /// </summary>
    public static IRevitImportElement GetImportElement(Element revitElement,
     ExportConfiguration.ExportConfiguration config, Document doc)
    {
      return GetImportElement(revitElement, config, false, doc);
    }

    /// <summary>
    /// Returns null when the element has no category, a category or object type without settings,
    /// or is not exported and ExportAllCategories is off.
    /// </summary>
    public static IRevitImportElement GetImportElement(Element revitElement,
      ExportConfiguration.ExportConfiguration config, bool buildLibrary, Document doc)
    {
      if (revitElement.Category != null)
      {
        // Get the category - get ExportCategory and ObjectType
        Category elementCategory = revitElement.Category;
        // A category that the configuration does not hold (views, levels, ... when the import walks
        // the whole model) is not exported.
        if (!config.Categories.TryGetValue(elementCategory.Id.IntegerValue, out ExportCategory cat)) return null;
        ExportObjectType objectType;
        if (revitElement.GetTypeId() != null)
        {
          // An object type missing for the element's type id falls back to the entry under key -1;
          // if that is missing too, objectType stays null.
          if (!cat.ObjectTypes.TryGetValue(revitElement.GetTypeId().IntegerValue, out objectType))
          {
            // get the general / default object type
            cat.ObjectTypes.TryGetValue(-1, out objectType);
          }
        }
        else
        {
          cat.ObjectTypes.TryGetValue(-1, out objectType);
        }

        // Measurement rules
        if (config.UseMeasurementRules && objectType != null)
        {
          // This runs before the null check below, so it is guarded against a null objectType here.
          AdjustAccordingToMeasurementRules(revitElement, config, doc, objectType);
        }


        if (objectType == null)
        {
          // Don't export if there are no settings for this entity
          return null;
        }

        // ExportAllCategories forces export even for object types whose own Export flag is off.
        if (objectType.Export || config.ExportAllCategories)
        {
          // If quantity is Pcs, the only quantity is 1, so we
          // can use a simpler element...
          if (String.Compare(objectType.ExportQuantityField, "Pcs",
            StringComparison.InvariantCultureIgnoreCase) == 0)
          {

            // The last argument is true only outside library building and only for ungrouped
            // object types.
            return new SingleQuantityElement(revitElement, objectType, !buildLibrary && !objectType.Grouping);
          }
          else
          {
            return new GenericQuantityElement(revitElement, objectType, !buildLibrary && !objectType.Grouping);
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Writes the rule's quantity, unit and id into the shared object type, after putting back its
    /// configured values, so a rule found for one element does not carry over to the next.
    /// </summary>
    private static void AdjustAccordingToMeasurementRules(Element revitElement, ExportConfiguration.ExportConfiguration config,
      Document doc, ExportObjectType exportObjectType)
    {
      OriginalSettings.GetValue(exportObjectType, CaptureSettings)();
      // Find measurement rule (instance parameter, type parameter)
      // Get instance parameter from element
      Parameter irParam = revitElement?.GetParameters(config.MeasurementRuleInstanceParameter).FirstOrDefault();
      // A missing parameter or null value is looked up as the empty string, and the instance rule
      // wins over the type rule.
      if (MeasurementRules.MeasurementRulesData.MeasurementRules.TryGetValue(irParam?.AsString() ?? "",
        out MeasurementRules.MeasurementRule rule))
      {
        // Instance-wise rule found. Apply it to export object type
        exportObjectType.ExportQuantityField = rule.Quantity;
        exportObjectType.ExportUnit = rule.Unit;
        exportObjectType.MeasurementRuleCustomFieldValue = rule.Id;
      }
      else
      {
        // Check the type parameter as well
        Parameter trParam = (doc.GetElement(revitElement.GetTypeId()) as ElementType)?.GetParameters(config.MeasurementRuleTypeParameter)
          .FirstOrDefault();
        if (MeasurementRules.MeasurementRulesData.MeasurementRules.TryGetValue(trParam?.AsString() ?? "", out rule))
        {
          // Type-wise rule found. Apply it to export object type
          exportObjectType.ExportQuantityField = rule.Quantity;
          exportObjectType.ExportUnit = rule.Unit;
          exportObjectType.MeasurementRuleCustomFieldValue = rule.Id;
        }
      }
    }
  }
}
