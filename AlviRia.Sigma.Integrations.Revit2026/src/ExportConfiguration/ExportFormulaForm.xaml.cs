/*
 * Dialog for editing an object type's quantity formula and export unit against one sample Revit
 * element. The constructor wraps the element in a GenericQuantityElement, builds the unit list,
 * loads the formula and selects the current unit. Typing the formula rebuilds a units preview by
 * swapping each bracketed parameter name for that parameter's unit name. The parameters button
 * opens ExportFormulaHelpForm and inserts the chosen name in brackets. OK validates through the
 * import element, and the caller reads QuantityFormula and ExportUnit after the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using Autodesk.Revit.DB;
using AlviRia.Sigma.Integrations.Revit2026.ImportElement;

namespace AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration;

/// <summary>
/// Interaction logic for ExportFormulaForm.xaml
/// </summary>
public partial class ExportFormulaForm
{
    private readonly Element _revitElement;
    private readonly IRevitImportElement _importElement;
    /// <summary>
    /// Unit choices built once in the constructor; this same list is the drop-down's ItemsSource,
    /// so indices from InitialIndex refer to it.
    /// </summary>
    private readonly List<FormulaObject> AvailableUnits ;

    public ExportFormulaForm(Element revitElement, ExportObjectType objectType, bool itemize)
    {
        InitializeComponent();

        // Both fields must be set before PopulateFields, because setting QuantityFormula raises
        // TextChanged, which reads _revitElement to rebuild the units preview.
        _revitElement   = revitElement;
        _importElement  = new GenericQuantityElement(revitElement, objectType, itemize);

        AvailableUnits  = GetUnits();
        PopulateFields(objectType);

        cmb_UnitDropDown.ItemsSource = AvailableUnits;
        // Setting SelectedIndex raises SelectionChanged, which writes the selected unit back to
        // ExportUnit and to the object type; -1 selects nothing and skips that.
        cmb_UnitDropDown.SelectedIndex = InitialIndex();

    }

    private int InitialIndex()
    {
        // Compares each unit's stored Value with the object type's unit as enum text, so a match
        // relies on ExportUnitToString giving the same text as ToString; with no match the result
        // is -1.
        foreach( ( FormulaObject Unit, int Index ) in AvailableUnits.Select( ( u, i ) => ( u, i ) ) )
        {
            if( Unit.Value.Equals( _importElement.ObjectType.ExportUnit.ToString() ) )
                return Index;
        }

        return -1;
    }

    private void PopulateFields(ExportObjectType objectType)
    {
        // Assigning QuantityFormula fires TextChanged, which already fills UnitsFormula; the next
        // line sets the same value again.
        QuantityFormula = objectType.ExportFormula;
        UnitsFormula = GetUnitFormulaFromFormula(objectType.ExportFormula);
        ExportUnit = objectType.ExportUnit;
    }
    private List<FormulaObject> GetUnits()
    {
        var units = new List<FormulaObject>();
        // Enum.GetValues lists units in ascending order of their numeric values, and that becomes
        // the drop-down order.
        foreach (var unit in (ExportUnits[])Enum.GetValues(typeof(ExportUnits)))
        {
            switch (unit)
            {
                // Default and Formula are skipped, so they can never be chosen here; Pcs gets the
                // fixed label "Pieces" and every other unit falls through to its Revit unit label
                // below.
                case ExportUnits.Default:
                    continue;
                case ExportUnits.Formula:
                    continue;
                case ExportUnits.Pcs:
                    units.Add(new FormulaObject() { Name = "Pieces", Value = ExportConfiguration.ExportUnitToString(unit) });
                    continue;
            }

            units.Add(new FormulaObject() { Name = LabelUtils.GetLabelForUnit(RevitUtilities.GetRevitDisplayUnitType(unit)), Value = ExportConfiguration.ExportUnitToString(unit) });
        }
        return units;
    }

    private string GetUnitFormulaFromFormula(string exportFormula)
    {
        string revitUnitFormula = exportFormula;

        // Lazy match: each token ends at the first closing bracket, so "[Area]*[Width]" yields
        // "[Area]" and "[Width]" rather than one token.
        var parameterStrings = Regex.Matches(exportFormula, @"(\[.+?\])");
        foreach( var paramString in parameterStrings )
        {
            // Strips the brackets, e.g. "[Area]" becomes "Area", before the name is looked up on
            // the sample element.
            string extractedParameterName = paramString.ToString()[ 1..^1 ];
            var param = _revitElement.GetParameterByName( extractedParameterName );
            if( param != null )
            {
                var paramUnit = param.GetUnitTypeId();
                var unit = RevitUtilities.GetFriendlyDisplayUnitTypeName( paramUnit );
                // Replace swaps every occurrence of the token, so a parameter used twice is
                // converted on its first match; e.g. "[Area]*2" becomes the Area parameter's unit
                // name followed by "*2".
                revitUnitFormula = revitUnitFormula.Replace(paramString.ToString(), unit);
            }
            else
            {
                // One unknown name turns the whole preview into "Not Valid" and stops the scan; a
                // formula with no brackets comes back unchanged.
                revitUnitFormula = "Not Valid";
                break;
            }
        }

        return revitUnitFormula;
    }

    private void BtnHelpParameters_Click(object sender, RoutedEventArgs e)
    {
        var parameters = new List<FormulaObject>();

        /* Get all Instance Parameters of the sample element */
        if (_revitElement.Parameters != null)
        {
            // Only Double-storage parameters are listed; instance parameters are collected first,
            // then the type's, and a name present on both appears twice.
            foreach ( Parameter param in _revitElement.Parameters )
            {
                if (param.Definition != null && param.StorageType == StorageType.Double)
                {
                    parameters.Add(new FormulaObject()
                    {
                        Name = $"{LabelUtils.GetLabelForGroup(param.Definition.GetGroupTypeId())}.{param.Definition.Name}",
                        Value = param.Definition.Name
                    });
                }
            }
        }

        /* Then get all Type Parameters of the sample element */
        if ( _revitElement.Document.GetElement( _revitElement.GetTypeId() ) is ElementType type )
        {
            foreach ( Parameter param in type.Parameters )
            {
                if ( param.Definition != null && param.StorageType == StorageType.Double )
                {
                    parameters.Add( new FormulaObject { 
                        Name = $"{LabelUtils.GetLabelForGroup(param.Definition.GetGroupTypeId())}.{param.Definition.Name}",
                        Value = param.Definition.Name
                    } );
                }
            }
        }

        // Sorted by the "Group.Name" label with culture-sensitive comparison, so rows of one
        // parameter group sit together.
        parameters.Sort((o1, o2) => o1.Name.CompareTo(o2.Name));

        // 1. create the "helper" Form/Window
        var formulaHelpWindow = new ExportFormulaHelpForm("Parameters", parameters)
        {
            Owner = this
        };

        // 2. show it as modal window
        var result = formulaHelpWindow.ShowDialog();

        // 3. if pressed ok then get the selected value from the child's properties and
        //    update  the target
        if (result.GetValueOrDefault() && formulaHelpWindow.SelectedObject != null)
        {
            // Replaces the current selection in the formula box, or inserts at the caret when
            // nothing is selected; this fires TextChanged and refreshes the units preview.
            txtQuantityFormula.SelectedText = "[" + formulaHelpWindow.SelectedObject.Value + "]";
        }

        txtQuantityFormula.Focus();
    }

    private void BtnOK_Click( object sender, RoutedEventArgs e )
    {
        // Only IsValid and DifferentUnits close the dialog with DialogResult true, DifferentUnits
        // after its warning; every other listed result shows a message and keeps the dialog open,
        // and a result not listed here does nothing.
        switch( _importElement.ValidateFormula( QuantityFormula ) )
        {
            case ExportFormulaResult.IsValid:
                {
                    DialogResult = true;
                    Close();
                    break;
                }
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
            case ExportFormulaResult.DifferentUnits:
                ShowMessage("There are different units in the parameters. Remember to calculate the conversion factor into the formula");
                DialogResult = true;
                Close();
                break;
        }
    }

    private void ShowMessage(string msg)
    {
        System.Windows.MessageBox.Show(this, msg, "Quantity formula", MessageBoxButton.OK, MessageBoxImage.Warning);
    }

    private void BtnCancel_Click( object sender, RoutedEventArgs e )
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

    private void Cmb_UnitDropDown_SelectionChanged( object sender, System.Windows.Controls.SelectionChangedEventArgs e )
    {
        // The chosen unit is applied to ExportUnit and to the import element's object type as soon
        // as the selection changes, not when OK is pressed.
        if( cmb_UnitDropDown.SelectedItem != null)
        {
            var unit = ExportConfiguration.StringToExportUnit(((FormulaObject)cmb_UnitDropDown.SelectedItem).Value);
            ExportUnit = unit;
            _importElement.ObjectType.ExportUnit = unit;
        }
    }

    /// <summary>
    /// Set from the object type at start and on each drop-down change; read by the caller after the
    /// dialog closes.
    /// </summary>
    public ExportUnits ExportUnit { get; set; }

    private void TxtQuantityFormula_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
    {
        // Runs on every text change, re-resolving each bracketed parameter against the sample
        // element.
        UnitsFormula  = GetUnitFormulaFromFormula(QuantityFormula);
    }
}
