/*
 * Treats a Revit element as a single counted piece. The component is named from the configured
 * text field parameter and always gets the unit "pcs" and quantity 1, whatever the object type or
 * library mode. Formula validation always succeeds because no formula is evaluated here.
 */
using System;
using AlviRia.Sigma.Data;
using AlviRia.Sigma.Integrations.Revit2021.ExportConfiguration;
using Document = Autodesk.Revit.DB.Document;
using Element = Autodesk.Revit.DB.Element;

namespace AlviRia.Sigma.Integrations.Revit2021.ImportElement
{
   public class SingleQuantityElement : IRevitImportElement
   {
      private readonly Element _element;

      public ExportObjectType ObjectType { get; set; }

      public bool Itemize { get; set; }

      public SingleQuantityElement(Element revitElement, ExportObjectType objectType, bool itemize)
      {
         if (revitElement == null)
            throw new ArgumentNullException(nameof(revitElement));

         if (objectType == null)
            throw new ArgumentNullException(nameof(objectType));

         _element = revitElement;
         ObjectType = objectType;
         Itemize = itemize;
      }

      public void PopulateSigmaComponent(ComponentElement component, Document document, ExportConfiguration.ExportConfiguration config, bool buildLibrary)
      {
         component.Name.Value = _element.GetElementName(config.TextFieldParameter);
         component.Unit = "pcs";
         component.SetQuantity(1);
      }

      public ExportFormulaResult ValidateFormula(string Value)
      {
         return ExportFormulaResult.IsValid;
      }
   }
}
