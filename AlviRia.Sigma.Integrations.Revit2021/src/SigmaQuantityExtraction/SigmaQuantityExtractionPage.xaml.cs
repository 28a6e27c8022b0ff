/*
 * A WPF window owned by the Revit main window lists the geometry parameters of the selected
 * element, offers a unit choice per row, and sends a chosen quantity to Sigma. The window is
 * driven through SigmaQuantityExtractionCommand.EventHandler. Activation requests the active item,
 * SigmaQuantityExtraction_SetSelected rebuilds the rows, and an extract click stores the field,
 * unit and quantity before raising ApplyValues, whose handler can read them through the exposed
 * properties. Row 0 exists in XAML; further rows are created in code, and each control is tagged
 * with its row index and found again by grid column and row. Nothing is shown until both
 * EnableQuantityExtraction and SigmaQuantityExtraction_Initialize have been called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

using AlviRia.Sigma.Integrations.Revit2021.ExportConfiguration;

using Ralvavan.Windows.Forms;

using Sigma;

namespace AlviRia.Sigma.Integrations.Revit2021.SigmaQuantityExtraction
{
    public partial class SigmaQuantityExtractionPage : Window
    {
        // Variables

        private Autodesk.Revit.UI.UIApplication _uiApp;

        /// <summary>
        /// Set only by EnableQuantityExtraction; while it is null,
        /// SigmaQuantityExtraction_Initialized stays false.
        /// </summary>
        private ExportConfiguration.ExportConfiguration _config = null;
        private ExportConfigurationData _exportConfigurationData = null;

        /// <summary>
        /// Set only by SigmaQuantityExtraction_Initialize; together with _config it gates
        /// SigmaQuantityExtraction_SetSelected.
        /// </summary>
        private bool _enabled = false;

        /// <summary>
        /// The XAML MinHeight captured at construction. AdjustHeight never goes below it, and each
        /// row beyond the first adds 32 to it.
        /// </summary>
        private double _defaultMinHeight;

        /// <summary>
        /// These three are set by extractButton_Click just before ApplyValues is raised, and are
        /// read through the exposed properties.
        /// </summary>
        private string _selectedQuantityField;
        private string _selectedUnit;
        private double _selectedQuantity;



        // Constructor

        public SigmaQuantityExtractionPage(Autodesk.Revit.UI.UIApplication uiApp)
        {
            InitializeComponent();

            // Attach dialog to revit window
            RevitUtilities.WindowHandle ownerHandle = new RevitUtilities.WindowHandle(Autodesk.Windows.ComponentManager.ApplicationWindow);
            System.Windows.Interop.WindowInteropHelper interopHelper = new System.Windows.Interop.WindowInteropHelper(this);
            // Making the Revit window the owner through its native handle lets CenterOwner place
            // this window over Revit.
            interopHelper.Owner = ownerHandle.Handle;

            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            _defaultMinHeight = this.MinHeight;

            // Provide UIApplication
            _uiApp = uiApp;


            // Initiate data binding
            DataContext = this;

            // Hidden rather than Collapsed, so the grid keeps its layout space until a valid
            // selection produces rows.
            grdQuantity.Visibility = Visibility.Hidden;
        }



        // Control Event Handlers

        private void SigmaQuantityExtraction_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Fires every time the window gains focus, so returning to it re-requests the active Sigma
        /// item through the external event.
        /// </summary>
        private void SigmaQuantityExtraction_Activated(object sender, EventArgs e)
        {
            // Get the info for the selected Element from Sigma
            SigmaQuantityExtractionCommand.EventHandler.ExecuteEvent(SigmaQuantityExtractionAction.SetActiveItem);
        }

        private void SigmaQuantityExtraction_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unloading the window ends the handler's session.
            SigmaQuantityExtractionCommand.EventHandler.Stop();
        }



        // Explicit Implementation

        public void EnableQuantityExtraction(ExportConfiguration.ExportConfiguration config, ExportConfigurationData exportConfigurationData)
        {
            // Provide export configuration for quantity extraction
            _config = config;
            _exportConfigurationData = exportConfigurationData;
        }

        public void SigmaQuantityExtraction_Initialize()
        {
            _enabled = true;
        }

        public bool SigmaQuantityExtraction_Initialized
        {
            get
            {
                // Both setup calls are required; either one alone leaves extraction disabled.
                return _enabled && _config != null;
            }
        }

        public void SigmaQuantityExtraction_SetSelected()
        {
            // Before setup, selection changes are ignored silently.
            if (!SigmaQuantityExtraction_Initialized)
            {
                return;
            }

            try
            {
                // Remove any previously added controls
                RemovePreviousSelection();

                // Check selected element, and update form accordingly

                Element element;
                // A non-null element with a non-null category enters the row-building branch. In
                // the else branch, a category equal to InvalidElementId is shown as a multiple
                // selection, and anything else as no selection.
                ElementId cat = SigmaQuantityExtractionCommand.EventHandler.SelectedElementInfo(_uiApp, out element);
                if (element != null && cat != null)
                {
                    // Display element name
                    lblSelectedElement.Content = RevitUtilities.GetElementName(element, _config.TextFieldParameter);

                    // Collect all parameters of the element, and take note of the ones in the Geometry category
                    PropertyTable propertyTable = new PropertyTable("Element");
                    // After collection, only specs whose Category is "Geometry" (case-insensitive)
                    // are kept. For duplicate names the first spec wins, and the SortedDictionary
                    // orders the rows by name.
                    RevitUtilities.CollectParameters(element.Parameters, propertyTable);

                    // Fallback parameter offering only the Default unit, used for rows that have
                    // no configured export parameter.
                    ExportParameter unitless = new ExportParameter();
                    unitless.AvailableUnits.Add(ExportUnits.Default);

                    SortedDictionary<string, PropertySpec> geometryPropertySpecs = new SortedDictionary<string, PropertySpec>();
                    foreach (PropertySpec spec in propertyTable.Properties)
                    {
                        if (   string.Compare(spec.Category, "Geometry", StringComparison.InvariantCultureIgnoreCase) == 0
                            && !geometryPropertySpecs.ContainsKey(spec.Name))
                        {
                            geometryPropertySpecs.Add(spec.Name, spec);
                        }
                    }

                    // Export Configuration Extraction
                    ExportObjectType exportObjectType = null;
                    // An invalid category id skips the configuration lookup and leaves every row
                    // unitless.
                    if (cat != ElementId.InvalidElementId)
                    {
                        // Try to find a matching category type in the Category Type list of a matching category
                        foreach (ExportCategory exportCategory in _config.Categories.Values)
                        {
                            foreach (ExportObjectType objectType in exportCategory.ObjectTypes.Values)
                            {
                                // Object types are matched on the integer category id, and the
                                // first match in any category ends the search.
                                if (objectType.Id == cat.IntegerValue)
                                {
                                    if (objectType.AvailableParameters.Count == 0)
                                    {
                                        // A matched type with no parameters yet is passed with the
                                        // element to InsertElement before its parameters are read
                                        // below.
                                        _exportConfigurationData.InsertElement(element, _config);
                                    }

                                    exportObjectType = objectType;
                                    break;
                                }
                            }

                            if (exportObjectType != null)
                            {
                                string selectedParamName = exportObjectType.ExportQuantityField;
                                string selectedUnit = exportObjectType.ExportUnit.ToString();
                                foreach (KeyValuePair<string, PropertySpec> kvp in geometryPropertySpecs)
                                {
                                    // A null result gives a unitless row labelled with the
                                    // property's own name.
                                    ExportParameter param = exportObjectType.AvailableParameters[kvp.Key];
                                    if (param != null)
                                    {
                                        // Configured rows receive the object type's export
                                        // quantity field and unit so that InitializeRow can
                                        // preselect them.
                                        AddRow(param, selectedParamName, selectedUnit, kvp.Value, element.Parameters);
                                    }
                                    else
                                    {
                                        AddRow(unitless, kvp.Key, string.Empty, kvp.Value, element.Parameters);
                                    }
                                }

                                // Stops after the first category containing a match, so later
                                // categories are never searched.
                                break;
                            }
                        }
                    }

                    if (exportObjectType == null)
                    {
                        // Just show everything even without using the export configuration per se
                        foreach (KeyValuePair<string, PropertySpec> kvp in geometryPropertySpecs)
                        {
                            AddRow(unitless, kvp.Key, string.Empty, kvp.Value, element.Parameters);
                        }
                    }

                    // AddRow always fills cmbUnit0 first, so an empty row-0 combo means that no
                    // geometry rows were produced.
                    if (cmbUnit0.Items.Count > 0)
                    {
                        grdQuantity.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        // do not hide the element name
                        grdQuantity.Visibility = Visibility.Hidden;
                    }

                    // The RowDefinitions count includes row 0. For example, a default of 200 with
                    // three rows gives 200 + 2 × 32 = 264.
                    AdjustHeight(_defaultMinHeight + (grdQuantity.RowDefinitions.Count - 1) * 32);
                }
                else
                {
                    // Display invalid element
                    if (cat == ElementId.InvalidElementId)
                    {
                        lblSelectedElement.Content = "<multiple elements selected>";
                    }
                    else
                    {
                        lblSelectedElement.Content = "<no element selected>";
                    }

                    // Hide form fields
                    grdQuantity.Visibility = Visibility.Hidden;

                    // Without a usable element, the window shrinks back to its original minimum.
                    AdjustHeight(_defaultMinHeight);
                }
            }
            catch (Exception ex)
            {
                ShowMessageAndSendBugReport(ex);
            }
        }

        private void RemovePreviousSelection()
        {
            // Keeps the first four children and the first row definition; AddRow appends four
            // children and one row definition per extra row. Removal errors are swallowed.
            if (grdQuantity.RowDefinitions.Count > 1)
            {
                try
                {
                    grdQuantity.Children.RemoveRange(4, grdQuantity.Children.Count - 4);
                    grdQuantity.RowDefinitions.RemoveRange(1, grdQuantity.RowDefinitions.Count - 1);
                }
                catch (Exception)
                {
                }
            }

            // Emptying cmbUnit0 makes the next AddRow reuse row 0 instead of appending a row.
            cmbUnit0.Items.Clear();
        }

        private void AddRow(ExportParameter param, string selectedParamName, string selectedUnit, PropertySpec propertySpec, ParameterSet parameters)
        {
            // Items in cmbUnit0 mean row 0 is taken, so a new row is appended with controls copied
            // in style from the row-0 ones. Otherwise row 0 itself is filled.
            if (cmbUnit0.Items.Count > 0)
            {
                RowDefinition row = new RowDefinition();
                grdQuantity.RowDefinitions.Add(row);

                int rowIndex = grdQuantity.RowDefinitions.Count - 1;

                Label lblQuantityField = new Label();
                lblQuantityField.Margin = lblQuantityField0.Margin;
                lblQuantityField.SetValue(Grid.ColumnProperty, 0);
                lblQuantityField.SetValue(Grid.RowProperty, rowIndex);
                grdQuantity.Children.Add(lblQuantityField);

                ComboBox cmbUnit = new ComboBox();
                cmbUnit.Name = string.Format("cmbUnit{0}", rowIndex);
                cmbUnit.Width = cmbUnit0.Width;
                cmbUnit.Margin = cmbUnit0.Margin;
                cmbUnit.IsEditable = cmbUnit0.IsEditable;
                // The row index stored in Tag lets both handlers locate sibling controls through
                // GetControlFromPosition.
                cmbUnit.Tag = rowIndex;
                cmbUnit.SelectionChanged += cmbUnit_SelectionChanged;
                cmbUnit.SetValue(Grid.ColumnProperty, 1);
                cmbUnit.SetValue(Grid.RowProperty, rowIndex);
                grdQuantity.Children.Add(cmbUnit);

                Label lblValue = new Label();
                lblValue.Margin = lblValue0.Margin;
                lblValue.HorizontalAlignment = lblValue0.HorizontalAlignment;
                lblValue.SetValue(Grid.ColumnProperty, 2);
                lblValue.SetValue(Grid.RowProperty, rowIndex);
                grdQuantity.Children.Add(lblValue);

                Button extractButton = new Button();
                extractButton.Content = extractButton0.Content;
                extractButton.Margin = extractButton0.Margin;
                extractButton.Width = extractButton0.Width;
                extractButton.Tag = rowIndex;
                extractButton.Click += extractButton_Click;
                extractButton.SetValue(Grid.ColumnProperty, 3);
                extractButton.SetValue(Grid.RowProperty, rowIndex);
                grdQuantity.Children.Add(extractButton);

                InitializeRow(param, selectedParamName, selectedUnit, propertySpec, parameters, lblQuantityField, cmbUnit, lblValue);
            }
            else
            {
                InitializeRow(param, selectedParamName, selectedUnit, propertySpec, parameters, lblQuantityField0, cmbUnit0, lblValue0);
            }
        }

        private void InitializeRow(ExportParameter param, string selectedParamName, string selectedUnit, PropertySpec propertySpec, ParameterSet parameters,
            Label lblQuantityField, ComboBox cmbUnit, Label lblValue)
        {
            // Set qantity name
            if (!string.IsNullOrEmpty(param.Name))
            {
                // An unnamed parameter falls back to selectedParamName; for unitless rows that is
                // the property name.
                lblQuantityField.Content = param.Name;
            }
            else
            {
                lblQuantityField.Content = selectedParamName;
            }

            // Retrieve quantity value
            string defaultValue = (string)propertySpec.DefaultValue;

            double quantityValue;
            // When the text fails to parse in the current culture, the quantity comes from the
            // matching Revit parameter instead. For example, "12.5" is kept as 12.5, while an
            // empty or non-numeric string leads to AsDouble converted for its unit. A parsed value
            // is used as is.
            if (!double.TryParse(defaultValue, out quantityValue))
            {
                defaultValue = null;
                quantityValue = 0;
            }

            // DUT_GENERAL remains when no element parameter has the property's name.
            DisplayUnitType revitUnitType = DisplayUnitType.DUT_GENERAL;
            foreach (Parameter revitParam in parameters)
            {
                if (revitParam.Definition.Name == propertySpec.Name)
                {
                    revitUnitType = RevitUtilities.GetDisplayUnitTypeForParameter(revitParam);

                    if (defaultValue == null)
                    {
                        quantityValue = Calculator.ConvertRevitQuantityToRealQuantity(revitParam.AsDouble(), revitUnitType);
                    }

                    break;
                }
            }

            // Save values to controls for later use
            lblQuantityField.Tag = revitUnitType;
            // GetQuantity recomputes values from these tags, not from the displayed text.
            lblValue.Tag = quantityValue;

            // Populate unit combo box
            foreach (ExportUnits unit in param.AvailableUnits)
            {
                cmbUnit.Items.Add(unit.ToString());
            }

            // Set default selected unit
            if (string.Compare(param.Name, selectedParamName, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                // Only the row named like the configured quantity field gets the configured unit.
                // A unit string absent from the items leaves SelectedIndex at -1, so the last
                // fallback applies.
                cmbUnit.SelectedItem = selectedUnit;
            }
            else // Try determine based on the display unit type
            {
                try
                {
                    // Failures in mapping the Revit unit are ignored and handled by the Default
                    // fallback.
                    cmbUnit.SelectedItem = RevitUtilities.GetExportUnitForRevitUnit(revitUnitType).ToString();
                }
                catch (Exception)
                {
                    // Fall through
                }
            }

            // Last fallback
            if (cmbUnit.SelectedIndex == -1)
            {
                // Setting a selection fires SelectionChanged, which fills the value label on rows
                // wired to cmbUnit_SelectionChanged.
                cmbUnit.SelectedItem = ExportUnits.Default.ToString();
            }
        }

        public void AdjustHeight(double newHeight)
        {
            // Clamps requests below the captured minimum, so shrinking never cuts below the
            // original layout.
            if (newHeight < _defaultMinHeight)
            {
                newHeight = _defaultMinHeight;
            }

            // MinHeight moves with Height, so the user cannot resize the window smaller than the
            // current rows.
            if (Height != newHeight)
            {
                MinHeight = newHeight;
                Height = newHeight;
            }
        }

        public void SigmaQuantityExtraction_SetActiveComponent(ISigmaItem item)
        {
            if (item != null)
            {
                // Shows the active Sigma item as its "Position" and "Text" values separated by a
                // space.
                lblActiveComponent.Content = $"{item["Position"]} {item["Text"]}";
            }
            else
            {
                lblActiveComponent.Content = "<no component selected>";
            }
        }

        private UIElement GetControlFromPosition(int col, int row)
        {
            // First throws InvalidOperationException when no child sits in that cell; callers cast
            // the result with as.
            return grdQuantity.Children.Cast<UIElement>().
                    First(e => Grid.GetColumn(e) == col && Grid.GetRow(e) == row);
        }

        private void cmbUnit_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cmbUnit = sender as ComboBox;
            Label lblValue = GetControlFromPosition(2, Convert.ToInt32(cmbUnit.Tag)) as Label;
            lblValue.Content = GetQuantity(cmbUnit).ToString(System.Globalization.CultureInfo.CurrentCulture);
        }

        private double GetQuantity(ComboBox cmbUnit)
        {
            int rowIndex = Convert.ToInt32(cmbUnit.Tag);
            Label lblQuantityField = GetControlFromPosition(0, rowIndex) as Label;
            Label lblValue = GetControlFromPosition(2, rowIndex) as Label;

            // The label's tag holds the Revit unit recorded by InitializeRow, and it is the
            // starting point of any conversion.
            DisplayUnitType orgDisplayUnitType = (DisplayUnitType)lblQuantityField.Tag;
            DisplayUnitType newDisplayUnitType = orgDisplayUnitType;
            if (cmbUnit.SelectedItem != null)
            {
                ExportUnits selectedUnits = ExportConfiguration.ExportConfiguration.StringToExportUnit(cmbUnit.SelectedItem.ToString());
                // Default keeps the original unit, so no conversion takes place.
                if (selectedUnits != ExportUnits.Default)
                {
                    newDisplayUnitType = RevitUtilities.GetRevitDisplayUnitType(selectedUnits);
                }
            }

            double newQuantity = (double)lblValue.Tag;
            if (newDisplayUnitType != orgDisplayUnitType)
            {
                // The stored quantity is converted to a Revit quantity in the original unit, then
                // converted back out in the newly selected unit.
                newQuantity =
                    Calculator.ConvertRevitQuantityToRealQuantity(
                        Calculator.ConvertRealQuantityToRevitQuantity(newQuantity, orgDisplayUnitType), newDisplayUnitType);
            }

            // Rounded to two decimals, for example 12.3456 becomes 12.35.
            return Math.Round(newQuantity, 2);
        }

        private void extractButton_Click(object sender, RoutedEventArgs e)
        {
            Button extractButton = sender as Button;
            int rowIndex = Convert.ToInt32(extractButton.Tag);
            Label lblQuantityField = GetControlFromPosition(0, rowIndex) as Label;
            ComboBox cmbUnit = GetControlFromPosition(1, rowIndex) as ComboBox;

            // The field name is the row label's text, either the parameter name or the fallback
            // name.
            _selectedQuantityField = lblQuantityField.Content as string;

            _selectedUnit = null;

            if (cmbUnit.SelectedItem != null)
            {
                _selectedUnit = cmbUnit.SelectedItem.ToString();
                if (_selectedUnit == ExportUnits.Default.ToString())
                {
                    // Default is replaced by the friendly name of the row's Revit unit. Either
                    // name is then swapped for its configured translation when UnitTranslations
                    // has that key.
                    _selectedUnit = RevitUtilities.GetFriendlyDisplayUnitTypeName((DisplayUnitType)lblQuantityField.Tag);
                }

                if (_config.UnitTranslations.ContainsKey(_selectedUnit))
                {
                    _selectedUnit = _config.UnitTranslations[_selectedUnit];
                }
            }

            // The quantity is recomputed from the tags rather than parsed back from the value
            // label.
            _selectedQuantity = GetQuantity(cmbUnit);

            // ApplyValues is raised only after all three selected values are set, so the handler
            // can read them through the properties below.
            SigmaQuantityExtractionCommand.EventHandler.ExecuteEvent(SigmaQuantityExtractionAction.ApplyValues);
        }

        #region Exposed

        public string SelectedQuantityField
        {
            get
            {
                return _selectedQuantityField;
            }
        }
        public string SelectedUnit
        {
            get
            {
                return _selectedUnit;
            }
        }
        public double SelectedQuantity
        {
            get
            {
                return _selectedQuantity;
            }
        }

        #endregion



        // Error Handling

        public void ShowMessage(String msg)
        {
            MessageBox.Show(this, msg, "Quantity Extraction");
        }
        public void ShowMessageAndSendBugReport(Exception ex)
        {
            // Errors without a stated origin are attributed to "Revit".
            ShowMessageAndSendBugReport("Revit", ex);
        }
        public void ShowMessageAndSendBugReport(string origin, Exception ex)
        {
            // The origin and the exception message are shown in one dialog titled "Quantity
            // Extraction", and the exception itself is passed along for the bug report.
            RevitUtilities.ShowMessageAndSendBugReport(this, "Quantity Extraction", String.Format("{0} encountered an unexpected condition:\n\n{1}", origin, ex.Message), ex);
        }
    }
}
