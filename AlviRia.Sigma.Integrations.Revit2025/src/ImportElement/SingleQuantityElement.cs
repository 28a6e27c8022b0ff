/*
 * Import element that reports a Revit element as a single counted item. It sets the component's
 * name from the configured text parameter, a unit of "pcs" and a quantity of 1, whatever the
 * library mode or document.
 */
#region Namespace Declarations

using System;
using Autodesk.Revit.DB;
using AlviRia.Sigma.Data;
using AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration;

#endregion

namespace AlviRia.Sigma.Integrations.Revit2026.ImportElement
{
	public class SingleQuantityElement : IRevitImportElement
	{
		#region Private Attributes

		private readonly Element _element;

		#endregion

		#region Public Properties

		public ExportObjectType ObjectType { get; set; }
		public bool Itemize { get; set; }

		#endregion

		#region Constructors

		public SingleQuantityElement(Element revitElement, ExportObjectType objectType, bool itemize)
		{
			_element = revitElement ?? throw new ArgumentNullException("revitElement");
			ObjectType = objectType ?? throw new ArgumentNullException("objectType");
			Itemize = itemize;
		}

		#endregion

		#region Public Methods

		public void PopulateSigmaComponent(ComponentElement component, Document document, ExportConfiguration.ExportConfiguration config, bool buildLibrary)
		{
			component.Name.Value = RevitUtilities.GetElementName(_element, config.TextFieldParameter);
			component.Unit = "pcs";
			component.SetQuantity(1);
		}

		/// <summary>
		/// This kind of element never evaluates a formula, so every formula string is reported as
		/// valid.
		/// </summary>
		public ExportFormulaResult ValidateFormula(string Value)
		{
			return ExportFormulaResult.IsValid;
		}

		#endregion
	}
}
