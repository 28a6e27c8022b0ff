/*
 * Import element that treats every Revit element as a single counted piece. It fills only the name
 * from the configured text parameter, a "pcs" unit and a quantity of 1, ignoring the document and
 * the library flag. Formula validation always succeeds.
 */
using Autodesk.Revit.DB;
using AlviRia.Sigma.Data;
using AlviRia.Sigma.Integrations.Revit2018.ExportConfiguration;
using System;

namespace AlviRia.Sigma.Integrations.Revit2018.ImportElement
{
    public class SingleQuantityElement : IRevitImportElement
    {
        private Element _element;

        public ExportObjectType ObjectType { get; set; }
        public bool Itemize { get; set; }

        public SingleQuantityElement(Element revitElement, ExportObjectType objectType, bool itemize)
        {
            if (revitElement == null) throw new ArgumentNullException("revitElement");
            if (objectType == null) throw new ArgumentNullException("objectType");

            _element = revitElement;
            this.ObjectType = objectType;
            this.Itemize = itemize;
        }
        public void PopulateSigmaComponent(AlviRia.Sigma.Data.ComponentElement component, Document document, ExportConfiguration.ExportConfiguration config, bool buildLibrary)
        {
            component.Name.Value = RevitUtilities.GetElementName(_element, config.TextFieldParameter);
            // The unit is the lowercase "pcs", while GenericQuantityElement's fallback writes
            // "Pcs".
            component.Unit = "pcs";
            component.SetQuantity(1);
        }

        /// <summary>
        /// No formula is parsed: any text, even an empty one, is reported as IsValid.
        /// </summary>
        public ExportFormulaResult ValidateFormula(string Value)
        {
            return ExportFormulaResult.IsValid;
        }
    }
}
