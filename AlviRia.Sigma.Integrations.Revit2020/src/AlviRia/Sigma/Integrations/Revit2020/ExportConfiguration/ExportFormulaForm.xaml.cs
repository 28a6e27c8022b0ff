/*
 * A dialog for editing the quantity formula of one Revit element. The constructor wraps the
 * element and its export object type in a GenericQuantityElement, fills the formula box from the
 * type's ExportFormula and derives a matching units formula. It also offers every export unit
 * except Default and Formula in a combo box. Each edit to the formula box rebuilds the units
 * formula by swapping each bracketed parameter name for that parameter's display unit name. The
 * parameters button opens ExportFormulaHelpForm, which lists the numeric parameters of the element
 * and of its type, and inserts the one picked as [name]. OK validates through the wrapped element
 * and closes with DialogResult true only for IsValid or DifferentUnits; any other result shows a
 * message and keeps the dialog open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using AlviRia.Sigma.Integrations.Revit2020.ImportElement;
using Autodesk.Revit.DB;
using System.Windows.Markup;

namespace AlviRia.Sigma.Integrations.Revit2020.ExportConfiguration
{
    /// <summary>
    /// Interaction logic for ExportFormulaForm.xaml
    /// </summary>
    public partial class ExportFormulaForm : Window
    {
        /// <summary>
        /// Element whose parameters are searched, both for the units formula and for the help list.
        /// </summary>
        Element _revitElement;
        /// <summary>
        /// Holds the same ExportObjectType instance that was passed to the constructor, so unit
        /// changes made here reach the caller's object.
        /// </summary>
        IRevitImportElement _importElement;
        /// <summary>
        /// Built once in the constructor; its order decides the index that InitialIndex returns.
        /// </summary>
        List<FormulaObject> AvailableUnits;
        public ExportFormulaForm(Element revitElement, ExportObjectType objectType, bool itemize)
        {
            InitializeComponent();
            // Assigned before PopulateFields, because GetUnitFormulaFromFormula looks parameters
            // up on this element.
            _revitElement = revitElement;
            _importElement = new GenericQuantityElement(revitElement, objectType, itemize);

            

            AvailableUnits = GetUnits();
            PopulateFields(objectType);
            cmb_UnitDropDown.ItemsSource = AvailableUnits;
            
            // -1 leaves the combo box empty when the type's unit has no entry in the list, for
            // example Default or Formula, which GetUnits skips.
            cmb_UnitDropDown.SelectedIndex = InitialIndex();

            
        }

        private int InitialIndex()
        {
            // Pairs each unit with its position, keeps the entries whose Value equals the type's
            // ExportUnit.ToString(), and returns the first index. If the match is the third entry,
            // the result is 2; with no match, DefaultIfEmpty yields -1.
            return AvailableUnits.Select((u, i) => new { value = u, index = i }).Where(o => o.value.Value.Equals(_importElement.ObjectType.ExportUnit.ToString())).Select(o => o.index).DefaultIfEmpty(-1).First();
        }

        private void PopulateFields(ExportObjectType objectType)
        {
            // Both text boxes and the ExportUnit property start from the stored object type; the
            // units formula is derived from the formula, not stored.
            QuantityFormula = objectType.ExportFormula;
            UnitsFormula = GetUnitFormulaFromFormula(objectType.ExportFormula);
            ExportUnit = objectType.ExportUnit;
        }

        /// <summary>
        /// Default and Formula get no entry. Pcs gets the fixed name "Pieces". Every other unit is
        /// labelled with Revit's label for its matching display unit type.
        /// </summary>
        private List<FormulaObject> GetUnits(){
            List<FormulaObject> units = new List<FormulaObject>();
            
            foreach (ExportUnits exportUnit in (ExportUnits[])Enum.GetValues(typeof(ExportUnits)))
            {
                switch (exportUnit)
                {
                    case ExportUnits.Default:
                        break;
                    case ExportUnits.Pcs:
                        units.Add(new FormulaObject { Name = "Pieces", Value = ExportConfiguration.ExportUnitToString(exportUnit) });
                        break;
                    case ExportUnits.Formula:
                        break;
                    default:
                        units.Add(new FormulaObject { Name = LabelUtils.GetLabelFor(RevitUtilities.GetRevitDisplayUnitType(exportUnit)), Value = ExportConfiguration.ExportUnitToString(exportUnit) });
                        break;
                }
            }
            return units;
        }
        

        /// <summary>
        /// Turns a formula such as "[Length]*[Width]" into "&lt;unit of Length&gt;*&lt;unit of
        /// Width&gt;". Text without brackets comes back unchanged. If any bracketed name matches no
        /// parameter, the whole result is "Not Valid". The lazy pattern matches "[a][b]" as two
        /// tokens and does not match an empty "[]".
        /// </summary>
        private string GetUnitFormulaFromFormula(string exportFormula)
        {
            string unitFormula = exportFormula;

            // get all [xxxx] and replace with revit parameter unit
            foreach (Match exParam in Regex.Matches(exportFormula, @"(\[.+?\])"))
            {
                 // Drops the first and last characters, so "[Width]" becomes "Width".
                 string value = exParam.Value.Substring(1, exParam.Value.Length - 2); // get surround '[' and ']'
                 Parameter param = RevitUtilities.GetParameterByName(_revitElement, value);
                
                if (param != null)
                {
                    string unit = RevitUtilities.GetFriendlyDisplayUnitTypeName(param.DisplayUnitType);
                    // Replace swaps every occurrence of the token, so a parameter that appears
                    // twice is handled on its first match, and the later match changes nothing.
                    unitFormula = unitFormula.Replace(exParam.Value, unit);
                }
                else
                {
                    // Stops at the first unknown name, discarding any units already substituted.
                    unitFormula = "Not Valid";
                    break;
                }
            }

            return unitFormula;
        }

        /// <summary>
        /// Builds the list of pickable parameters. Only parameters that have a definition and are
        /// stored as Double are listed, because formulas use their numeric value. A parameter with
        /// the same name on both the instance and the type appears twice.
        /// </summary>
        private void btnHelpParameters_Click(object sender, RoutedEventArgs e)
        {
            List<FormulaObject> Parameters = new List<FormulaObject>();

            //get all instance parameters
            if (_revitElement.Parameters != null)
            {
                foreach (Parameter param in _revitElement.Parameters)
                {
                    if (param.Definition != null && param.StorageType == StorageType.Double)
                    {
                        // Shows "Group.Name" so that parameters from different groups can be told
                        // apart; Value keeps the bare name, which is what the formula brackets
                        // hold.
                        Parameters.Add(new FormulaObject { Name = String.Format("{0}.{1}", LabelUtils.GetLabelFor(param.Definition.ParameterGroup), param.Definition.Name), Value = param.Definition.Name });
                    }
                }
            }

            //get all element type parameters
            ElementType elementType = _revitElement.Document.GetElement(_revitElement.GetTypeId()) as ElementType;
            // The element's type is looked up through its type id; when the element has no
            // ElementType, only instance parameters are offered.
            if (elementType != null)
            {
                foreach (Parameter param in elementType.Parameters)
                {
                    if (param.Definition != null && param.StorageType == StorageType.Double)
                    {
                        Parameters.Add(new FormulaObject { Name = String.Format("{0}.{1}", LabelUtils.GetLabelFor(param.Definition.ParameterGroup), param.Definition.Name), Value = param.Definition.Name });
                    }
                }
            }

            // Sorts by the shown "Group.Name" text using culture-aware string comparison.
            Parameters.Sort((o1, o2) => { return o1.Name.CompareTo(o2.Name); });
            
            ExportFormulaHelpForm helpForm = new ExportFormulaHelpForm("Parameters", Parameters);
            helpForm.Owner = this;
            if (helpForm.ShowDialog() == true && helpForm.SelectedObject != null)
            {
                // Replaces the current selection in the formula box, or inserts at the caret when
                // nothing is selected. The new text then goes through the usual text-changed
                // handling.
                txtQuantityFormula.SelectedText = "[" + helpForm.SelectedObject.Value + "]";
            } 
            // Focus returns to the formula box whether or not something was picked.
            txtQuantityFormula.Focus();
            
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Validation runs against the object type's current ExportUnit, which the combo box
            // handler keeps up to date. No quantity is computed here.
            ExportFormulaResult result = _importElement.ValidateFormula(QuantityFormula);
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
                // A warning only: the message is shown, and the formula is still accepted.
                case ExportFormulaResult.DifferentUnits:
                    ShowMessage("There are different units in the parameters. Remember to calculate the conversion factor into the formula");
                    DialogResult = true;
                    Close();
                    break;
                
            }
        }

        void ShowMessage(string msg)
        {
            MessageBox.Show(this, msg, "Quantity formula", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Backed directly by the text box, so callers read the edited formula from here after the
        /// dialog closes.
        /// </summary>
        public string QuantityFormula
        {
            get { return txtQuantityFormula.Text; }
            set { txtQuantityFormula.Text = value; }
        }

        public string UnitsFormula
        {
            get { return txtUnitsFormula.Text; }
            set { txtUnitsFormula.Text = value; }
        }

        /// <summary>
        /// SelectedItem is null when the index is -1, so the unit is left alone then.
        /// </summary>
        private void cmb_UnitDropDown_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmb_UnitDropDown.SelectedItem != null)
            {
                FormulaObject item = (FormulaObject)cmb_UnitDropDown.SelectedItem;
                // Converts the entry's Value string back to the enum; GetUnits built these strings
                // with ExportUnitToString.
                ExportUnits ex = ExportConfiguration.StringToExportUnit(item.Value);
               
                ExportUnit = ex;
                // Written straight into the shared ExportObjectType, so the change already applies
                // before OK is pressed.
                _importElement.ObjectType.ExportUnit = ex;

            }
        }

        /// <summary>
        /// Set from the object type at start and from each combo box choice.
        /// </summary>
        public ExportUnits ExportUnit { get; set; }

        private void txtQuantityFormula_TextChanged(object sender, TextChangedEventArgs e)
        {
                UnitsFormula = GetUnitFormulaFromFormula(QuantityFormula);
        }


    }

    /// <summary>
    /// Items inside the open drop-down list sit in a ComboBoxItem, while the closed box's content
    /// does not. That difference picks DropDownTemplate or SelectedTemplate.
    /// </summary>
    public class ComboBoxItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DropDownTemplate { get; set; }
        public DataTemplate SelectedTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            ComboBoxItem comboBoxItem = VisualTreeHelpers.GetVisualParent<ComboBoxItem>(container);
            if (comboBoxItem != null)
                return DropDownTemplate;
            else
                return SelectedTemplate;
        }
    }

    public class VisualTreeHelpers
    {
        /// <summary>
        /// Walks up the visual tree, starting with the object itself, until it meets a T. It
        /// returns null when it reaches the root first, or when the object is not a
        /// DependencyObject.
        /// </summary>
        public static T GetVisualParent<T>(object childObject) where T : System.Windows.Media.Visual
        {
            DependencyObject child = childObject as DependencyObject;
            while ((child != null) && !(child is T))
            {
                child = System.Windows.Media.VisualTreeHelper.GetParent(child);
            }
            return child as T;
        }
    }
}
