/*
 * A dialog for editing a quantity formula on a Revit element. Bracketed parameter names in the
 * formula are looked up on the element, and a second text box shows the same formula with each
 * name replaced by that parameter's unit name. The constructor fills the fields from the export
 * object type. The help button inserts parameter names at the caret. The unit drop-down writes its
 * choice to this form and to the import element's object type. OK passes the formula to the import
 * element's validator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using Autodesk.Revit.DB;
using AlviRia.Sigma.Integrations.Revit2023.ImportElement;
using MessageBox = System.Windows.MessageBox;

namespace AlviRia.Sigma.Integrations.Revit2023.ExportConfiguration
{
    /// <summary>
    /// Interaction logic for ExportFormulaForm.xaml
    /// </summary>
    public partial class ExportFormulaForm
    {
        private readonly Element _revitElement;
        private readonly IRevitImportElement _importElement;

        /// <summary>
        /// Built once in the constructor and used as the drop-down's items source, so drop-down
        /// indexes match this list's indexes.
        /// </summary>
        private readonly List<FormulaObject> AvailableUnits;

        public ExportFormulaForm(Element revitElement, ExportObjectType objectType, bool itemize)
        {
            InitializeComponent();

            // This is assigned before PopulateFields because the unit-formula translation it runs
            // reads parameters from this element.
            _revitElement = revitElement;

            _importElement = new GenericQuantityElement(revitElement, objectType, itemize);

            AvailableUnits = GetUnits();

            PopulateFields(objectType);

            cmb_UnitDropDown.ItemsSource = AvailableUnits;
            // Set after ItemsSource so the index refers to the unit list; -1 leaves nothing
            // selected.
            cmb_UnitDropDown.SelectedIndex = InitialIndex();

        }

        /// <summary>
        /// Returns the position of the first unit whose Value equals the object type's export unit
        /// as text, or -1 when none matches.
        /// </summary>
        private int InitialIndex()
        {
            var unitsEnumerable = AvailableUnits.Select((u, i) => (u, i));
            foreach ((FormulaObject u, int i) in unitsEnumerable)
            {
                if (u.Value.Equals(_importElement.ObjectType.ExportUnit.ToString()))
                {
                    return i;
                }
            }

            return -1;
        }

        private void PopulateFields(ExportObjectType objectType)
        {
            QuantityFormula = objectType.ExportFormula;
            UnitsFormula = GetUnitFormulaFromFormula(objectType.ExportFormula);
            ExportUnit = objectType.ExportUnit;
        }

        private List<FormulaObject> GetUnits()
        {
            List<FormulaObject> units = new List<FormulaObject>();

            // Units are listed in enum value order, and Default and Formula are left out. Pcs gets
            // the fixed label "Pieces", and every other unit gets Revit's label for its display
            // unit type.
            var revitUnits = Enum.GetValues(typeof(ExportUnits)).Cast<ExportUnits>();
            foreach (var ru in revitUnits)
            {
                switch (ru)
                {
                    case ExportUnits.Default:
                        continue;
                    case ExportUnits.Formula:
                        continue;
                    case ExportUnits.Pcs:
                        units.Add(new FormulaObject()
                        {
                            Name = "Pieces",
                            Value = ExportConfiguration.ExportUnitToString(ru)
                        });
                        continue;
                }

                units.Add(new FormulaObject()
                {
                    Name = LabelUtils.GetLabelForUnit(RevitUtilities.GetRevitDisplayUnitType(ru)),
                    Value = ExportConfiguration.ExportUnitToString(ru)
                });
            }

            return units;
        }

        /// <summary>
        /// Builds the units version of a formula, for example "[Length]*2" becomes the Length
        /// parameter's friendly unit name followed by "*2". A formula with no brackets is returned
        /// unchanged. One unknown parameter makes the whole result "Not Valid".
        /// </summary>
        private string GetUnitFormulaFromFormula(string exportFormula)
        {
            string retVal = exportFormula;
            // The lazy match takes the shortest bracketed run, so "[A]*[B]" gives two matches
            // rather than one spanning both.
            MatchCollection matches = Regex.Matches(exportFormula, @"(\[.+?\])");

            foreach (Match match in matches)
            {
                // Strips the surrounding brackets to get the bare parameter name.
                var parName = match.Value.Substring(1, match.Value.Length - 2);

                var parameter = RevitUtilities.GetParameterByName(_revitElement, parName);
                if (parameter != null)
                {
                    var unitType = parameter.GetUnitTypeId();

                    var name = RevitUtilities.GetFriendlyDisplayUnitTypeName(unitType);
                    // Replace changes every occurrence, so a repeated parameter is converted on
                    // its first match.
                    retVal = retVal.Replace(match.Value, name);
                }
                else
                {
                    retVal = "Not Valid";
                    break;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Lists the numeric parameters of the element and of its type, sorted by label, and
        /// inserts the picked one as "[name]" in place of the current text selection.
        /// </summary>
        private void BtnHelpParameters_Click(object sender, RoutedEventArgs e)
        {
            var paramList = new List<FormulaObject>();
            //Elements
            if (_revitElement.Parameters != null)
            {
                foreach (Parameter p in _revitElement.Parameters)
                {
                    if (p.Definition == null) continue;
                    // Only parameters stored as Double are offered. The label is "group.name",
                    // while only the bare name goes into the formula. A name on both the instance
                    // and its type appears twice.
                    if (p.StorageType != StorageType.Double) continue;
                    
                    paramList.Add(new FormulaObject()
                    {
                        Name = $"{LabelUtils.GetLabelFor(p.Definition.ParameterGroup)}.{p.Definition.Name}",
                        Value = p.Definition.Name
                    });
                }
            }
            
            //Types
            if(_revitElement.Document.GetElement(_revitElement.GetTypeId()) is ElementType elementType)
            {
                foreach (Parameter p in elementType.Parameters)
                {
                    if (p.Definition == null) continue;
                    if (p.StorageType != StorageType.Double) continue;

                    paramList.Add(new FormulaObject()
                    {
                        Name = $"{LabelUtils.GetLabelFor(p.Definition.ParameterGroup)}.{p.Definition.Name}",
                        Value = p.Definition.Name
                    });
                }
            }


            //Sort A-Z
            paramList.Sort((o1, o2) => o1.Name.CompareTo(o2.Name));

            ExportFormulaHelpForm helpForm = new ExportFormulaHelpForm("Parameters", paramList)
            {
                Owner = this
            };

            // Nothing is inserted if the help dialog is cancelled or closed with no row selected,
            // but focus still returns to the formula box.
            if (helpForm.ShowDialog() == true && helpForm.SelectedObject != null)
            {
                txtQuantityFormula.SelectedText = "[" + helpForm.SelectedObject.Value + "]";
            }
            txtQuantityFormula.Focus();
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // Only IsValid and DifferentUnits close the dialog with a true result. Every other
            // outcome shows a warning and keeps the dialog open for editing.
            var result = _importElement.ValidateFormula(QuantityFormula);
            switch (result)
            {
                case ExportFormulaResult.IsValid:
                    DialogResult = true;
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
                // Different units count as acceptable: the user is warned, then the dialog closes
                // as confirmed.
                case ExportFormulaResult.DifferentUnits:
                    ShowMessage("There are different units in the parameters. " +
                                "Remember to calculate the conversion factor into the formula");
                    DialogResult = true;
                    Close();
                    break;
                default:
                    break;
            }
        }

        private void ShowMessage(string msg)
        {
            MessageBox.Show(this,
                            msg,
                            "Quantity formula",
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        public string QuantityFormula
        {
            get => txtQuantityFormula.Text;
            set => txtQuantityFormula.Text = value;
        }

        public string UnitsFormula
        {
            get => txtUnitsFormula.Text;
            set => txtUnitsFormula.Text = value;
        }

        /// <summary>
        /// Maps the selected item's Value string back to the enum. It updates the form property and
        /// the import element's object type, so both carry the chosen unit. A null selection is
        /// ignored.
        /// </summary>
        private void Cmb_UnitDropDown_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (cmb_UnitDropDown.SelectedItem != null)
            {
                var exportUnit = ExportConfiguration.StringToExportUnit(((FormulaObject) cmb_UnitDropDown.SelectedItem).Value);
                ExportUnit = exportUnit;
                _importElement.ObjectType.ExportUnit = exportUnit;
            }
        }

        /// <summary>
        /// Starts as the object type's unit and is replaced whenever the drop-down selection
        /// changes.
        /// </summary>
        public ExportUnits ExportUnit { get; set; }

        private void TxtQuantityFormula_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Rebuilds the units line on every edit, so it always mirrors the current formula
            // text.
            UnitsFormula = GetUnitFormulaFromFormula(QuantityFormula);
        }
    }

    /// <summary>
    /// A label and value pair used both for the unit drop-down and for the help list. Name is what
    /// the user sees; Value is what gets stored or inserted.
    /// </summary>
    public class FormulaObject
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
