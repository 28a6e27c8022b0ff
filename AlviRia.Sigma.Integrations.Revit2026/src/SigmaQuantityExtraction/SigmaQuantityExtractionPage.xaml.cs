/*
 * A window owned by the Revit main window lists the Geometry parameters of the single selected
 * element as rows of field label, unit combo, converted value and extract button. Clicking a row's
 * button stores its field, unit and quantity in the Selected* properties and queues an ApplyValues
 * request on the command's event handler. Row 0 comes from XAML (lblQuantityField0, cmbUnit0,
 * lblValue0, extractButton0); extra rows are built in code with their row index in Tag, and
 * controls are found again by grid column and row. Each row caches its Revit display unit and raw
 * value in Tags, so changing the unit reconverts without reading the element again. Selection
 * updates only run after EnableQuantityExtraction has supplied a config and
 * SigmaQuantityExtraction_Initialize has been called.
 */
namespace AlviRia.Sigma.Integrations.Revit2026.SigmaQuantityExtraction
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using ExportConfig = ExportConfiguration.ExportConfiguration;
    using ComboBox = System.Windows.Controls.ComboBox;
    using Grid = System.Windows.Controls.Grid;

    public partial class SigmaQuantityExtractionPage : Window
    {
        private ExportConfig _config;
        private ExportConfigurationData _exportConfigurationData;
        private readonly UIApplication _uiApp;
        private bool _enabled;
        /// <summary>
        /// MinHeight as loaded from XAML; it is the lower bound in AdjustHeight and the base height
        /// that extra rows are added to.
        /// </summary>
        private readonly double _defaultMinHeight;
        /// <summary>
        /// These three fields are set together by ExtractButton_Click and exposed through the
        /// read-only Selected* properties.
        /// </summary>
        private string _selectedQuantityField;
        private string _selectedUnit;
        private double _selectedQuantity;

        public SigmaQuantityExtractionPage(UIApplication uiApp)
        {
            InitializeComponent();
            // Making the Revit main window the owner lets CenterOwner place the dialog over Revit.
            System.Windows.Interop.IWin32Window windowHandle = new RevitUtilities.WindowHandle(Autodesk.Windows.ComponentManager.ApplicationWindow);
            new System.Windows.Interop.WindowInteropHelper(this).Owner = windowHandle.Handle;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            _defaultMinHeight = MinHeight;
            _uiApp = uiApp;
            DataContext = this;
            // The grid stays hidden until a selection produces at least one row.
            grdQuantity.Visibility = Visibility.Hidden;
        }

        /*
         * --- UserControls ---
         */
        private void SigmaQuantityExtraction_Loaded(object sender, RoutedEventArgs e)
        {
        }
        private void SigmaQuantityExtraction_Activated(object sender, EventArgs e)
        {
            // Each activation queues a SetActiveItem request on the command's event handler.
            SigmaQuantityExtractionCommand.EventHandler.ExecuteEvent(SigmaQuantityExtractionAction.SetActiveItem, null, null, null);
        }
        private void SigmaQuantityExtraction_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unloading the window stops the command's event handler.
            SigmaQuantityExtractionCommand.EventHandler.Stop();
        }

        /*
         * --- Sigma related methods ---
         */

        public void EnableQuantityExtraction(ExportConfig config, ExportConfigurationData exportConfigurationData)
        {
            _config = config;
            _exportConfigurationData = exportConfigurationData;
        }

        /// <summary>
        /// Only sets the flag; SigmaQuantityExtraction_Initialized also needs a non-null config
        /// from EnableQuantityExtraction.
        /// </summary>
        public void SigmaQuantityExtraction_Initialize()
        {
            _enabled = true;
        }

        public bool SigmaQuantityExtraction_Initialized
        {
            get
            {
                return _enabled && _config != null;
            }
        }

        /// <summary>
        /// Rebuilds all rows for the current selection. SelectedElementInfo returns an id and,
        /// through out, the element. When both are non-null, rows are built. When there is no
        /// element, an InvalidElementId means several elements are selected, and any other id means
        /// nothing is selected.
        /// </summary>
        public void SigmaQuantityExtraction_SetSelected()
        {
            if (!SigmaQuantityExtraction_Initialized)
            {
                return;
            }

            try
            {
                // Old rows are removed first so that rows of the previous element never remain.
                RemovePreviousSelection();
                Element element;
                var selectedElementId = SigmaQuantityExtractionCommand.EventHandler.SelectedElementInfo(_uiApp, out element);
                if (element != null && selectedElementId != null)
                {
                    lblSelectedElement.Content = RevitUtilities.GetElementName(element, _config.TextFieldParameter);
                    var properties = new Ralvavan.Windows.Forms.PropertyTable("Element");
                    RevitUtilities.CollectParameters(element.Parameters, properties);
                    var defaultParameter = new ExportConfiguration.ExportParameter();
                    defaultParameter.AvailableUnits.Add(ExportConfiguration.ExportUnits.Default);
                    // The sorted dictionary orders rows by parameter name and keeps only the first
                    // property of any duplicate name.
                    var geometry = new System.Collections.Generic.SortedDictionary<string, Ralvavan.Windows.Forms.PropertySpec>();
                    foreach (Ralvavan.Windows.Forms.PropertySpec property in properties.Properties)
                    {
                        if (string.Compare(property.Category, "Geometry", StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            if (!geometry.ContainsKey(property.Name))
                            {
                                geometry.Add(property.Name, property);
                            }
                        }
                    }
                    ExportConfiguration.ExportObjectType selectedObjectType = null;
                    // With an InvalidElementId alongside an element, the config lookup is skipped
                    // and all rows use the default parameter below.
                    if (selectedElementId != ElementId.InvalidElementId)
                    {
                        foreach (var category in _config.Categories.Values)
                        {
                            foreach (var objectType in category.ObjectTypes.Values)
                            {
                                // Config object types are matched by the numeric value of the
                                // selected element id.
                                if (objectType.Id == selectedElementId.Value)
                                {
                                    if (objectType.AvailableParameters.Count == 0)
                                    {
                                        // this object is not yet initialized
                                        _exportConfigurationData.InsertElement(element, _config);
                                    }

                                    selectedObjectType = objectType;
                                    break;
                                }
                            }
                            // Only the category holding the match builds rows, and the outer break
                            // ends the search. If no category matches, selectedObjectType stays
                            // null and the fallback below builds the rows.
                            if (selectedObjectType != null)
                            {
                                var selectedParamName = selectedObjectType.ExportQuantityField;
                                var selectedUnit = selectedObjectType.ExportUnit.ToString();
                                foreach (var geo in geometry)
                                {
                                    var param = selectedObjectType.AvailableParameters[geo.Key];
                                    if (param != null)
                                    {
                                        // parameter is considered for export
                                        AddRow(param, selectedParamName, selectedUnit, geo.Value, element.Parameters);
                                    }
                                    else
                                    {
                                        // assume default unit, since parameter will not be exported
                                        AddRow(defaultParameter, geo.Key, String.Empty, geo.Value, element.Parameters);
                                    }
                                }
                                break;
                            }
                        }
                    }
                    if (selectedObjectType == null)
                    {
                        // assume default unit, since parameter will not be exported
                        foreach (var geo in geometry)
                        {
                            AddRow(defaultParameter, geo.Key, String.Empty, geo.Value, element.Parameters);
                        }
                    }

                    // cmbUnit0 gets items only when at least one row was initialized, so an
                    // element without Geometry parameters hides the grid.
                    if (cmbUnit0.Items.Count > 0)
                    {
                        grdQuantity.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        grdQuantity.Visibility = Visibility.Hidden;
                    }
                    // Each row after the first adds 32 units of height; for example, three rows
                    // with a MinHeight of 200 give 200 + 2 × 32 = 264.
                    AdjustHeight(_defaultMinHeight + (grdQuantity.RowDefinitions.Count - 1) * 32);
                }
                else
                {
                    if (selectedElementId == ElementId.InvalidElementId)
                    {
                        lblSelectedElement.Content = "<multiple elements selected>";
                    }
                    else
                    {
                        lblSelectedElement.Content = "<no element selected>";
                    }
                    grdQuantity.Visibility = Visibility.Hidden;
                    AdjustHeight(_defaultMinHeight);
                }
            }
            catch (Exception ex)
            {
                // Failures are reported through a message and bug report instead of being raised
                // into Revit.
                ShowMessageAndSendBugReport(ex);
            }
        }

        /// <summary>
        /// Clearing cmbUnit0 marks row 0 as free, and AddRow uses that to fill row 0 before it
        /// appends new rows.
        /// </summary>
        private void RemovePreviousSelection()
        {
            // first row is default row
            if (grdQuantity.RowDefinitions.Count > 1)
            {
                try
                {
                    // Removing from child index 4 works only while row 0's four XAML controls are
                    // the first four children of the grid. Errors during removal are ignored.
                    grdQuantity.Children.RemoveRange(4, grdQuantity.Children.Count - 4); // keep controls of first row
                    grdQuantity.RowDefinitions.RemoveRange(1, grdQuantity.RowDefinitions.Count - 1);
                }
                catch (Exception)
                {
                }
            }
            cmbUnit0.Items.Clear(); // also ok for default row
        }

        private void AddRow(ExportConfiguration.ExportParameter param, string selectedParamName, string selectedUnit, Ralvavan.Windows.Forms.PropertySpec propertySpec, ParameterSet parameters)
        {
            // An empty cmbUnit0 means row 0 is still unused, so the first call fills it. Later
            // calls append a grid row whose controls copy row 0's margins and widths.
            if (cmbUnit0.Items.Count > 0)
            {
                // first row is default row
                grdQuantity.RowDefinitions.Add(new RowDefinition());
                // The new row index is used for Grid.Row, for the combo's name, and for the Tags
                // that the event handlers use to find sibling controls.
                var lastRow = grdQuantity.RowDefinitions.Count - 1;
                // add a new control set
                var lblQuantityField = new Label
                {
                    Margin = lblQuantityField0.Margin,
                };
                lblQuantityField.SetValue(Grid.ColumnProperty, 0);
                lblQuantityField.SetValue(Grid.RowProperty, lastRow);
                grdQuantity.Children.Add(lblQuantityField);
                var cmbUnit = new ComboBox
                {
                    Name = String.Format("cmbUnit{0}", lastRow),
                    Width = cmbUnit0.Width,
                    Margin = cmbUnit0.Margin,
                    IsEditable = cmbUnit0.IsEditable,
                    Tag = lastRow, // store row to retrieve other controls in event handler
                };
                // Only the combo and the button get handlers; both find the rest of their row
                // through the row index in Tag.
                cmbUnit.SelectionChanged += CmbUnit_SelectionChanged;
                cmbUnit.SetValue(Grid.ColumnProperty, 1);
                cmbUnit.SetValue(Grid.RowProperty, lastRow);
                grdQuantity.Children.Add(cmbUnit);
                var lblValue = new Label
                {
                    Margin = lblValue0.Margin,
                    HorizontalAlignment = lblValue0.HorizontalAlignment,
                };
                lblValue.SetValue(Grid.ColumnProperty, 2);
                lblValue.SetValue(Grid.RowProperty, lastRow);
                grdQuantity.Children.Add(lblValue);
                var extractButton = new Button
                {
                    Content = extractButton0.Content,
                    Margin = extractButton0.Margin,
                    Width = extractButton0.Width,
                    Tag = lastRow, // store row to retrieve other controls in event handler
                };
                extractButton.Click += ExtractButton_Click;
                extractButton.SetValue(Grid.ColumnProperty, 3);
                extractButton.SetValue(Grid.RowProperty, lastRow);
                grdQuantity.Children.Add(extractButton);

                InitializeRow(param, selectedParamName, selectedUnit, propertySpec, parameters, lblQuantityField, cmbUnit, lblValue);
            }
            else
            {
                InitializeRow(param, selectedParamName, selectedUnit, propertySpec, parameters, lblQuantityField0, cmbUnit0, lblValue0);
            }
        }

        /// <summary>
        /// The label shows param.Name, or selectedParamName when the name is empty. The value comes
        /// from the property's DefaultValue text when it parses as a double. Otherwise it comes
        /// from the matching element parameter's raw double, converted to its display unit.
        /// </summary>
        private void InitializeRow(ExportConfiguration.ExportParameter param, string selectedParamName, string selectedUnit, Ralvavan.Windows.Forms.PropertySpec propertySpec, ParameterSet parameters, Label lblQuantityField, ComboBox cmbUnit, Label lblValue)
        {
            // parameter name
            if (!String.IsNullOrEmpty(param.Name))
            {
                lblQuantityField.Content = param.Name;
            }
            else
            {
                lblQuantityField.Content = selectedParamName;
            }
            // parameter value
            var defaultValue = (string)propertySpec.DefaultValue;
            double value;
            // Text that does not parse is dropped, so the value is read from the Revit parameter
            // below; if no parameter matches, the value stays 0.
            if (!double.TryParse(defaultValue, out value))
            {
                defaultValue = null;
                value = 0.0;
            }
            // parameter display type
            var displayUnitType = UnitTypeId.General;
            // The first element parameter whose definition name equals the property name supplies
            // the display unit; without a match the unit stays General.
            foreach (Parameter parameter in parameters)
            {
                if (parameter.Definition.Name == propertySpec.Name)
                {
                    displayUnitType = RevitUtilities.GetDisplayUnitTypeForParameter(parameter);
                    // A parsed text value is kept as is, and only unparsed values are converted
                    // from Revit's stored double.
                    if (defaultValue != null)
                    {
                        break;
                    }
                    value = Calculator.ConvertRevitQuantityToRealQuantity(parameter.AsDouble(), displayUnitType);
                    break;
                }
            }
            // The Tags are set before units are added because selecting a unit below raises
            // SelectionChanged on generated combos, and that handler reads these Tags and fills
            // the value label.
            lblQuantityField.Tag = displayUnitType;
            lblValue.Tag = value;
            // export unit
            foreach (var unit in param.AvailableUnits)
            {
                cmbUnit.Items.Add(unit.ToString());
            }
            // The row for the configured export field preselects the configured unit; other rows
            // try the export unit that matches the parameter's Revit display unit.
            if (String.Compare(param.Name, selectedParamName, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                cmbUnit.SelectedItem = selectedUnit;
            }
            else
            {
                try {
                    cmbUnit.SelectedItem = RevitUtilities.GetExportUnitForRevitUnit(displayUnitType).ToString();
                }
                catch (Exception)
                {
                    // unit not available in Revit installation
                }
            }
            // When no selection took hold because the chosen unit is not in the list, Default is
            // chosen. If Default is not listed either, the combo stays unselected.
            if (cmbUnit.SelectedIndex == -1)
            {
                cmbUnit.SelectedItem = ExportConfiguration.ExportUnits.Default.ToString();
            }
        }

        /// <summary>
        /// Values below the default minimum are raised to it. MinHeight is set along with Height so
        /// the window cannot be shrunk below its rows.
        /// </summary>
        public void AdjustHeight(double newHeight)
        {
            if (newHeight < _defaultMinHeight)
            {
                newHeight = _defaultMinHeight;
            }
            if (Height != newHeight)
            {
                MinHeight = newHeight;
                Height = newHeight;
            }
        }

        public void SigmaQuantityExtraction_SetActiveComponent(global::Sigma.ISigmaItem item)
        {
            if (item == null)
            {
                lblActiveComponent.Content = "<no component selected>";
            }
            else
            {
                // Shows the item's "Position" and "Text" fields separated by a space.
                lblActiveComponent.Content = String.Format("{0} {1}", item["Position"], item["Text"]);
            }
        }

        private UIElement GetControlFromPosition(int col, int row)
        {
            // First throws when no control sits in the cell, so callers rely on each row holding
            // all four controls.
            return grdQuantity.Children.Cast<UIElement>().First(e => Grid.GetColumn(e) == col && Grid.GetRow(e) == row);
        }

        private void CmbUnit_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cmbUnit = sender as ComboBox;
            var lblValue = GetControlFromPosition(2, Convert.ToInt32(cmbUnit.Tag)) as Label;
            // The shown value uses the current culture's number format.
            lblValue.Content = GetQuantity(cmbUnit).ToString(System.Globalization.CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Converts the row's cached value from its display unit to the selected export unit. It
        /// goes back to Revit's internal units and then out to the target unit. A null or Default
        /// selection keeps the display unit and so skips conversion. The result is rounded to two
        /// decimals, for example 12.3456 becomes 12.35.
        /// </summary>
        private double GetQuantity(ComboBox cmbUnit)
        {
            var row = Convert.ToInt32(cmbUnit.Tag);
            var lblQuantityField = GetControlFromPosition(0, row) as Label;
            var lblValue = GetControlFromPosition(2, row) as Label;
            var displayUnitType = lblQuantityField.Tag as ForgeTypeId;
            var exportDisplayUnitType = displayUnitType;
            if (cmbUnit.SelectedItem != null)
            {
                var selectedUnit = ExportConfiguration.ExportConfiguration.StringToExportUnit(cmbUnit.SelectedItem.ToString());
                if (selectedUnit != ExportConfiguration.ExportUnits.Default)
                {
                    exportDisplayUnitType = RevitUtilities.GetRevitDisplayUnitType(selectedUnit);
                }
            }
            var value = (double)lblValue.Tag;
            if (exportDisplayUnitType != displayUnitType)
            {
                value = Calculator.ConvertRevitQuantityToRealQuantity(Calculator.ConvertRealQuantityToRevitQuantity(value, displayUnitType), exportDisplayUnitType);
            }
            return Math.Round(value, 2);
        }

        private void ExtractButton_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag gives its row, and the label and combo are looked up in columns 0
            // and 1 of that row.
            var row = Convert.ToInt32((sender as Button).Tag);
            var lblQuantityField = GetControlFromPosition(0, row) as Label;
            var cmbUnit = GetControlFromPosition(1, row) as ComboBox;

            _selectedQuantityField = lblQuantityField.Content as string;
            _selectedUnit = null;
            if (cmbUnit.SelectedItem != null)
            {
                _selectedUnit = cmbUnit.SelectedItem.ToString();
                // Default is replaced by the readable name of the row's Revit display unit.
                if (_selectedUnit == ExportConfiguration.ExportUnits.Default.ToString())
                {
                    _selectedUnit = RevitUtilities.GetFriendlyDisplayUnitTypeName(lblQuantityField.Tag as ForgeTypeId);
                }
                // When UnitTranslations has the unit name as a key, the name is replaced by its
                // mapped value.
                if (_config.UnitTranslations.ContainsKey(_selectedUnit))
                {
                    _selectedUnit = _config.UnitTranslations[_selectedUnit];
                }
            }
            // All three fields are set before the ApplyValues request is queued. A null combo
            // selection leaves _selectedUnit null.
            _selectedQuantity = GetQuantity(cmbUnit);
            SigmaQuantityExtractionCommand.EventHandler.ExecuteEvent(SigmaQuantityExtractionAction.ApplyValues, null, null, null);
        }

        public string SelectedQuantityField { get { return _selectedQuantityField; } }
        public string SelectedUnit { get { return _selectedUnit; } }
        public double SelectedQuantity { get { return _selectedQuantity; } }

        public void ShowMessage(string msg)
        {
            MessageBox.Show(this, msg, "Quantity Extraction");
        }

        public void ShowMessageAndSendBugReport(Exception ex)
        {
            ShowMessageAndSendBugReport("Revit", ex);
        }

        public void ShowMessageAndSendBugReport(string origin, Exception ex)
        {
            // For example, origin "Revit" and message "X" give "Revit encountered an unexpected
            // condition:", a blank line, then "X".
            var msg = String.Format("{0} encountered an unexpected condition:\n\n{1}", origin, ex.Message);
            RevitUtilities.ShowMessageAndSendBugReport(this, "Quantity Extraction", msg, ex);
        }
    }
}
