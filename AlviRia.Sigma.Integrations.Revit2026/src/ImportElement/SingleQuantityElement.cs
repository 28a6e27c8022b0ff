/*
 * Wraps a Revit element that always counts as a single piece. It sets the component's name from
 * the configured text parameter, its unit to "pcs" and its quantity to 1. It ignores the document,
 * the object type's unit and the buildLibrary flag. There is no formula to evaluate, so formula
 * validation always reports IsValid.
 */
using System;
using Autodesk.Revit.DB;
using AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration;
using AlviRia.Sigma.Data;

namespace AlviRia.Sigma.Integrations.Revit2026.ImportElement
{
    public class SingleQuantityElement : IRevitImportElement
    {
        public ExportObjectType ObjectType { get; set; }

        public bool Itemize { get; set; }

        private readonly Autodesk.Revit.DB.Element _element;

        /// <summary>
        /// Initializes a new instance of the SingleQuantityElement class.
        /// </summary>
        /// <param name="revitElement">The Revit element to be wrapped.</param>
        public SingleQuantityElement(Autodesk.Revit.DB.Element revitElement, ExportObjectType objectType, bool itemize)
        {
            _element = revitElement ?? throw new ArgumentNullException("revitElement");
            ObjectType = objectType ?? throw new ArgumentNullException("objectType");
            Itemize = itemize;
        }

        public void PopulateSigmaComponent(ComponentElement component, Document document, ExportConfiguration.ExportConfiguration config, bool buildLibrary)
        {
            component.Name.Value = RevitUtilities.GetElementName(_element, config.TextFieldParameter);
            component.Unit = "pcs";
            component.SetQuantity(1);
        }

        public ExportFormulaResult ValidateFormula(string Value)
        {
            return ExportFormulaResult.IsValid;
        }
    }
}
