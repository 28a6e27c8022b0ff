/*
 * Dialog for editing a quantity formula for one Revit element, exposed to callers through
 * QuantityFormula. The two help buttons build lists of FormulaObject entries (export units, or
 * numeric element and type parameters) and show them in an ExportFormulaHelpForm; the picked
 * entry's Value replaces the current selection in the formula text box. OK checks the text with a
 * GenericQuantityElement built for the same element. The dialog closes with DialogResult true only
 * when that check returns IsValid; any other result shows a warning and leaves the dialog open.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Windows;

namespace AlviRia.Sigma.Integrations.Revit2018.ExportConfiguration
{
    /// <summary>
    /// Interaction logic for ExportFormulaForm.xaml
    /// </summary>
    public partial class ExportFormulaForm : Window
    {
        private Element _revitElement;
        private AlviRia.Sigma.Integrations.Revit2018.ImportElement.IRevitImportElement _importElement;

        /// <summary>
        /// The validator is always a GenericQuantityElement, whatever kind of element the caller
        /// works with, so OK runs the formula parser against this element's parameters.
        /// </summary>
        public ExportFormulaForm(Element revitElement, ExportObjectType objectType, bool itemize)
        {
            InitializeComponent();

            _revitElement = revitElement;
            _importElement = new ImportElement.GenericQuantityElement(revitElement, objectType, itemize);
        }

        private void btnHelpUnits_Click(object sender, RoutedEventArgs e)
        {
            // Builds one entry per ExportUnits value except Default and Formula. Pcs is labelled
            // "Pieces"; every other unit is labelled with Revit's label for its mapped
            // DisplayUnitType.
            List<FormulaObject> objects = new List<FormulaObject>();
            ExportUnits[] units = (ExportUnits[])Enum.GetValues(typeof(ExportUnits));
            foreach (ExportUnits unit in units)
            {
                switch (unit)
                {
                    case ExportUnits.Default: continue;
                    case ExportUnits.Pcs:
                        objects.Add(new FormulaObject { Name = "Pieces", Value = ExportConfiguration.ExportUnitToString(unit) });
                        break;
                    case ExportUnits.Formula: continue;
                    default:
                        DisplayUnitType dut = RevitUtilities.GetRevitDisplayUnitType(unit);
                        objects.Add(new FormulaObject { Name = LabelUtils.GetLabelFor(dut), Value = ExportConfiguration.ExportUnitToString(unit) });
                        break;
                }
            }
            ExportFormulaHelpForm fhf = new ExportFormulaHelpForm("Units", objects);
            fhf.Owner = this;
            // Assigning SelectedText inserts at the caret, or replaces the highlighted text.
            // Cancelling, or confirming with no row selected, leaves the formula unchanged; focus
            // returns to the text box either way.
            if (fhf.ShowDialog() == true && fhf.SelectedObject != null)
            {
                txtQuantityFormula.SelectedText = fhf.SelectedObject.Value;
            }
            txtQuantityFormula.Focus();
        }

        private void btnHelpParameters_Click(object sender, RoutedEventArgs e)
        {
            List<FormulaObject> objects = new List<FormulaObject>();

            // Element parameters
            if (_revitElement.Parameters != null)
            {
                // Only parameters stored as doubles are listed, since the formula reads each
                // parameter with AsDouble. The display name is "Group.Name", but the inserted
                // Value is the bare definition name.
                foreach (Parameter par in _revitElement.Parameters)
                {
                    if (par.Definition != null && par.StorageType == StorageType.Double)
                    {
                        objects.Add(new FormulaObject { Name = string.Format("{0}.{1}", LabelUtils.GetLabelFor(par.Definition.ParameterGroup), par.Definition.Name), Value = par.Definition.Name });
                    }
                }
            }
            // Type parameters
            var ElementType = _revitElement.Document.GetElement(_revitElement.GetTypeId()) as ElementType;
            // Type parameters are appended after the instance ones, so a name present on both
            // appears twice.
            if (ElementType != null)
            {
                foreach (Parameter pt in ElementType.Parameters)
                {
                    if (pt.Definition != null && pt.StorageType == StorageType.Double)
                    {
                        objects.Add(new FormulaObject { Name = string.Format("{0}.{1}", LabelUtils.GetLabelFor(pt.Definition.ParameterGroup), pt.Definition.Name), Value = pt.Definition.Name });
                    }
                }
            }
            // Sorted by the "Group.Name" display text, which groups the rows by parameter group.
            objects.Sort((FormulaObject o1, FormulaObject o2) => { return o1.Name.CompareTo(o2.Name); });

            ExportFormulaHelpForm fhf = new ExportFormulaHelpForm("Parameters", objects);
            fhf.Owner = this;
            if (fhf.ShowDialog() == true && fhf.SelectedObject != null)
            {
                txtQuantityFormula.SelectedText = fhf.SelectedObject.Value;
            }
            txtQuantityFormula.Focus();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // ValidateFormula is a dry run: no component is passed, so the parser only reports a
            // result. Any result not listed below does nothing and keeps the dialog open.
            switch (_importElement.ValidateFormula(QuantityFormula))
            {
                case ExportFormulaResult.IsValid:
                    this.DialogResult = true;
                    Close();
                    break;
                case ExportFormulaResult.SyntaxError:
                    ShowMessage("Formula has an invalid syntax");
                    break;
                case ExportFormulaResult.InvalidUnit:
                    ShowMessage("The specified unit is unknown");
                    break;
                case ExportFormulaResult.UnknownParameter:
                    ShowMessage("One or more parameters are unknown");
                    break;
                case ExportFormulaResult.MissingParameter:
                    ShowMessage("At least two parameters are required");
                    break;
                case ExportFormulaResult.MissingOperator:
                    ShowMessage("Operator is missing between parameters");
                    break;
            }
        }
        private void ShowMessage(string msg)
        {
            MessageBox.Show(this, msg, "Quantity formula", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            Close();
        }

        /// <summary>
        /// Reads and writes the text box directly, so a value set before ShowDialog is what the
        /// user edits, and the value read afterwards is the final text.
        /// </summary>
        public string QuantityFormula
        {
            get { return txtQuantityFormula.Text; }
            set { txtQuantityFormula.Text = value; }
        }


    }
}
