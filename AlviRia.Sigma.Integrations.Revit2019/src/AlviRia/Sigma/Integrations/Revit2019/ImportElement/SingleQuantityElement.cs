/*
 * Counts a Revit element as exactly one piece: each export names the component and sets unit "pcs"
 * with quantity 1, whatever the object type, library flag or document. Formula validation always
 * returns IsValid, because this element never evaluates a formula.
 */
using System;
using AlviRia.Sigma.Data;
using Autodesk.Revit.DB;
using AlviRia.Sigma.Integrations.Revit2019.ExportConfiguration;

namespace AlviRia.Sigma.Integrations.Revit2019.ImportElement
{
    public class SingleQuantityElement : IRevitImportElement
    {
        #region Properties

        private Element _element;

        public ExportObjectType ObjectType { get; set; }

        public bool Itemize { get; set; }

        #endregion Properties

        #region Constructor

        public SingleQuantityElement(Element revitElement, ExportObjectType objectType, bool itemize)
        {
            if (revitElement == null) throw new ArgumentNullException(nameof(revitElement));
            if (objectType == null) throw new ArgumentNullException(nameof(objectType));

            _element = revitElement;
            this.ObjectType = objectType;
            this.Itemize = itemize;
        }

        #endregion Constructor

        #region IRevitImportElement Interface

        public void PopulateSigmaComponent(ComponentElement component, Document document, ExportConfiguration.ExportConfiguration config, bool buildLibrary)
        {
            // The name comes from the parameter chosen by config.TextFieldParameter, through the
            // same helper GenericQuantityElement uses.
            component.Name.Value = RevitUtilities.GetElementName(this._element, config.TextFieldParameter);
            component.Unit = "pcs";
            component.SetQuantity(1.0);
        }

        public ExportFormulaResult ValidateFormula(string Value)
        {
            return ExportFormulaResult.IsValid;
        }

        #endregion IRevitImportElement Interface
    }
}
