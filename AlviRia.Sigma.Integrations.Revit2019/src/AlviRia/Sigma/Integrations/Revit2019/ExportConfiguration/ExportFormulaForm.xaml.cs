/*
 * Dialog for editing an element's quantity formula and export unit. The constructor wraps the
 * Revit element in a GenericQuantityElement and fills the unit combo box from the ExportUnits
 * enum. It then copies the object type's formula and unit into the form. Every edit of the formula
 * text rebuilds a unit preview by replacing each [parameter] with that parameter's display unit
 * name. Choosing a unit writes it to ExportUnit and to the caller's ExportObjectType, which is the
 * object the GenericQuantityElement validates against when OK is pressed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.DB;
using AlviRia.Sigma.Integrations.Revit2019.ImportElement;

namespace AlviRia.Sigma.Integrations.Revit2019.ExportConfiguration
{
    /// <summary>
    /// Interaction logic for ExportFormulaForm.xaml
    /// </summary>
    public partial class ExportFormulaForm : Window
    {
        Element _revitElement;
        /// <summary>
        /// Holds the same ExportObjectType reference passed to the constructor, so unit changes
        /// made through it reach the caller's object.
        /// </summary>
        IRevitImportElement _importElement;
        /// <summary>
        /// Bound to cmb_UnitDropDown; each Value is the string that InitialIndex matches against
        /// and that StringToExportUnit parses back.
        /// </summary>
        List<FormulaObject> AvailableUnits;
        public ExportFormulaForm(Element revitElement, ExportObjectType objectType, bool itemize)
        {
            InitializeComponent();
            this._revitElement = revitElement;
            _importElement = new GenericQuantityElement(revitElement, objectType, itemize);
            // The list must exist before InitialIndex runs; _revitElement is already set, because
            // setting the formula below raises TextChanged, which looks parameters up on it.
            AvailableUnits = GetUnits();          
            PopulateFields(objectType);
            cmb_UnitDropDown.ItemsSource = AvailableUnits;

            // A found index raises SelectionChanged, which writes the matched unit back to the
            // object type; -1 leaves nothing selected.
            cmb_UnitDropDown.SelectedIndex = InitialIndex();
        }

        /// <summary>
        /// Returns the position of the first entry whose Value equals the current ExportUnit's
        /// ToString text, or -1 when no entry matches.
        /// </summary>
        private int InitialIndex()
        {
            foreach (var item in AvailableUnits.Select((u, i) => new {u, i}))
            {
                if (item.u.Value.Equals(_importElement.ObjectType.ExportUnit.ToString()))
                    return item.i;
            }
            return -1;
        }

        #region Private Methods

        /// <summary>
        /// The preview is set directly here as well as through the TextChanged that QuantityFormula
        /// raises.
        /// </summary>
        private void PopulateFields(ExportObjectType objectType)
        {
            QuantityFormula = objectType.ExportFormula;
            UnitsFormula = GetUnitFormulaFromFormula(objectType.ExportFormula);
            ExportUnit = objectType.ExportUnit;
        }

        /// <summary>
        /// Adds one entry per ExportUnits value except Default and Formula, in the enum's value
        /// order. Pcs is labelled "Pieces"; every other unit takes Revit's label for its mapped
        /// display unit type.
        /// </summary>
        private List<FormulaObject> GetUnits()
        {
            List<FormulaObject> list = new List<FormulaObject>();
           
            foreach (ExportUnits itemUnit in (ExportUnits[]) Enum.GetValues(typeof(ExportUnits)))
            {
                switch (itemUnit)
                {
                    case ExportUnits.Default:
                        break;
                    case ExportUnits.Pcs:
                        list.Add(new FormulaObject { Name = "Pieces",Value = ExportConfiguration.ExportUnitToString(itemUnit) });
                        break;
                    case ExportUnits.Formula:
                        break;
                    default:
                        list.Add(new FormulaObject { Name = LabelUtils.GetLabelFor(RevitUtilities.GetRevitDisplayUnitType(itemUnit)),Value = ExportConfiguration.ExportUnitToString(itemUnit) });
                        break;
                }
            }
            return list;
        }

        /// <summary>
        /// Replaces each bracketed name with its parameter's friendly unit name and keeps the
        /// operators, so "[A]*[B]" becomes "&lt;unit of A&gt;*&lt;unit of B&gt;". The lazy pattern
        /// takes the shortest bracket run and needs at least one character, so "[]" is not matched.
        /// One name the element lacks turns the whole result into "Not Valid".
        /// </summary>
        private string GetUnitFormulaFromFormula(string exportFormula)
        {
            string result = exportFormula;
          
            foreach (Match match in Regex.Matches(exportFormula, "(\\[.+?\\])"))
            {
                // Strips the brackets: "[Width]" becomes "Width".
                string parameterName = match.Value.Substring(1, match.Value.Length - 2);
                Parameter param = RevitUtilities.GetParameterByName(this._revitElement, parameterName);
                if (param != null)
                {
                    string unitDesc = RevitUtilities.GetFriendlyDisplayUnitTypeName(param.DisplayUnitType);
                    result = result.Replace(match.Value, unitDesc);
                }
                else
                {
                    result = "Not Valid";
                    break;
                }
            }
            return result;
        }

        #endregion Private Methods

        #region Event Handlers

        /// <summary>
        /// Lists the double-valued parameters of the element and of its type, labelled
        /// "group.name". Same-named instance and type parameters both appear. The picked name is
        /// inserted as "[name]".
        /// </summary>
        private void btnHelpParameters_Click(object sender, RoutedEventArgs e)
        {
            var objects = new List<FormulaObject>();
            if (this._revitElement.Parameters != null)
            {
                foreach (Parameter parameter in this._revitElement.Parameters)
                {
                    if (parameter.Definition != null && parameter.StorageType == StorageType.Double)
                    {
                        objects.Add(new FormulaObject { Name = string.Format("{0}.{1}",LabelUtils.GetLabelFor(parameter.Definition.ParameterGroup),parameter.Definition.Name), Value = parameter.Definition.Name });
                    }
                }
            }
            // When the type id resolves to no ElementType, type parameters are skipped.
            var elemType = _revitElement.Document.GetElement(_revitElement.GetTypeId()) as ElementType;
            if (elemType != null)
            {
                foreach (Parameter parameter in elemType.Parameters)
                {
                    if (parameter.Definition != null && parameter.StorageType == StorageType.Double)
                    {
                        objects.Add(new FormulaObject { Name = string.Format("{0}.{1}",LabelUtils.GetLabelFor(parameter.Definition.ParameterGroup),parameter.Definition.Name), Value = parameter.Definition.Name });
                    }
                }
            }
            // Sorting by the group-prefixed label clusters parameters by group.
            objects.Sort((o1,o2)=>o1.Name.CompareTo(o2.Name));
            var helpForm = new ExportFormulaHelpForm("Parameters", objects);
            helpForm.Owner = this;
            var result = helpForm.ShowDialog();
            if (result == true && helpForm.SelectedObject != null)
            {
                // Replaces any selected text, or inserts at the caret when nothing is selected;
                // this raises TextChanged, which refreshes the unit preview.
                this.txtQuantityFormula.SelectedText = "[" + helpForm.SelectedObject.Value + "]";
            }
            this.txtQuantityFormula.Focus();
        }

        /// <summary>
        /// Validates through GenericQuantityElement with no component, so nothing is written.
        /// IsValid and DifferentUnits close with DialogResult true. Other errors show a message and
        /// keep the dialog open; an unlisted result does nothing.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            var result = this._importElement.ValidateFormula(QuantityFormula);

            switch (result)
            {
                case ExportFormulaResult.IsValid:
                    this.DialogResult = true;
                    this.Close();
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
                // Mixed units are accepted after the warning, because the user can build a
                // conversion factor into the formula.
                case ExportFormulaResult.DifferentUnits:
                    ShowMessage("There are different units in the parameters. Remember to calculate the conversion factor into the formula");
                    this.DialogResult = true;
                    this.Close();
                    break;
                default:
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
            this.Close();
        }

        #endregion Event Handlers

        #region Properties

        /// <summary>
        /// Setting this raises TextChanged, which recomputes UnitsFormula.
        /// </summary>
        public string QuantityFormula {
            get
            {
                return this.txtQuantityFormula.Text;
            }
            set
            {
                this.txtQuantityFormula.Text = value;
            }
        }

        public string UnitsFormula {
            get
            {
                return this.txtUnitsFormula.Text;
            }
            set
            {
                this.txtUnitsFormula.Text = value;
            }
        }

        #endregion Properties

        /// <summary>
        /// Parses the entry's Value back into an ExportUnits and stores it on both the form and the
        /// shared object type, so the next validation sees it; a null selection changes nothing.
        /// </summary>
        private void cmb_UnitDropDown_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmb_UnitDropDown.SelectedItem != null)
            {
                var val = (FormulaObject)cmb_UnitDropDown.SelectedItem;
                var unit = ExportConfiguration.StringToExportUnit(val.Value);
                this.ExportUnit = unit;
                _importElement.ObjectType.ExportUnit = unit;
            }
        }

        public ExportUnits ExportUnit { get; set; }
        
        /// <summary>
        /// Runs one parameter lookup per bracketed name on every keystroke.
        /// </summary>
        private void txtQuantityFormula_TextChanged(object sender, TextChangedEventArgs e)
        {
            UnitsFormula = GetUnitFormulaFromFormula(QuantityFormula);
        }
    }
}
