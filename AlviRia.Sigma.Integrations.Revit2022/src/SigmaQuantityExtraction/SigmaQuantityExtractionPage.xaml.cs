/*
 * A WPF window owned by Revit's main window that lists quantities of the selected element and
 * sends one of them, in a chosen unit, to the active Sigma component. It works only after
 * EnableQuantityExtraction has supplied a configuration and SigmaQuantityExtraction_Initialize has
 * set the enabled flag. SigmaQuantityExtraction_SetSelected rebuilds a grid that has one row per
 * distinct "Geometry" parameter. It fills the designer controls of row 0 first and then adds a
 * label, unit combo box, value label and button for each further row. The row number is stored in
 * each control's Tag, which lets handlers find the sibling controls of a row. An extract click
 * saves the field, unit and quantity in fields exposed through read-only properties, then asks the
 * shared event handler to run ApplyValues.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using AlviRia.Sigma.Integrations.Revit2022.ExportConfiguration;
using Ralvavan.Windows.Forms;
using AlviRia.Sigma.Connector;
using AlviRia.Sigma.Integrations.Revit2022.SigmaLive;
using AlviRia.Sigma.Utilities.Extensions;
using AlviRia.Sigma.Integrations.Revit2022.Properties;
using AlviRia.Sigma.Integrations.Revit2022.FavoritesView;

namespace AlviRia.Sigma.Integrations.Revit2022.SigmaQuantityExtraction
{
    public partial class SigmaQuantityExtractionPage : Window
    {
        #region Properties
        private UIApplication _uiApp;
        private ExportConfiguration.ExportConfiguration _config = null;
        private ExportConfigurationData _exportConfigurationData = null;
        private bool _enabled = false;
        /// <summary>
        /// MinHeight as defined in XAML, captured at construction; AdjustHeight never goes below
        /// it.
        /// </summary>
        private double _defaultMinHeight;
        /// <summary>
        /// Together with the next two fields, holds the values of the last extract click: null,
        /// null and 0 until the first click.
        /// </summary>
        private string _selectedQuantityField;
        private string _selectedUnit;
        private double _selectedQuantity;
        #endregion
        #region .ctor
        public SigmaQuantityExtractionPage(UIApplication uiApp)
        {
            InitializeComponent();
            // Setting Revit's main window as owner lets CenterOwner center the dialog over Revit
            // and keeps it tied to that window.
            System.Windows.Interop.IWin32Window wdwHandle = new RevitUtilities.WindowHandle(Autodesk.Windows.ComponentManager.ApplicationWindow);
            System.Windows.Interop.WindowInteropHelper wdwHlp = new System.Windows.Interop.WindowInteropHelper(this) { Owner = wdwHandle.Handle };
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            _defaultMinHeight = this.MinHeight;
            _uiApp = uiApp;
            DataContext = this;
            // The grid stays hidden until a selection produces at least one quantity row.
            grdQuantity.Visibility = Visibility.Hidden;
        }
        #endregion


        #region Load/Activate/Unload
        private void SigmaQuantityExtraction_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void SigmaQuantityExtraction_Activated(object sender, EventArgs e)
        {
            // Runs on every activation, so the active component label is refreshed whenever the
            // user returns to the window.
            SigmaQuantityExtractionCommand.EventHandler.ExecuteEvent(SigmaQuantityExtractionAction.SetActiveItem, null, null, null);
        }

        private void SigmaQuantityExtraction_Unloaded(object sender, RoutedEventArgs e)
        {
            // Closing the window also stops the shared event handler.
            SigmaQuantityExtractionCommand.EventHandler.Stop();
        }
        #endregion

        public void EnableQuantityExtraction(ExportConfiguration.ExportConfiguration config, ExportConfigurationData exportConfigurationData)
        {
            _config = config;
            _exportConfigurationData = exportConfigurationData;
        }

        public void SigmaQuantityExtraction_Initialize()
        {
            this._enabled = true;
        }
        public bool SigmaQuantityExtraction_Initialized
        {
            get
            {
                // Both calls are needed: the enabled flag alone, without a configuration, still
                // counts as uninitialized.
                return (_enabled && _config != null);
            }
        }

        public void SigmaQuantityExtraction_SetSelected()
        {
            // Returns silently until initialized.
            if (!SigmaQuantityExtraction_Initialized) return;

            try
            {
                // Clears the old rows and empties cmbUnit0, which makes the first AddRow below
                // reuse row 0.
                RemovePreviousSelection();

                Element element;
                // Besides the type id, returns the element through the out parameter; a null
                // element combined with InvalidElementId is shown below as a multiple selection.
                var selectedTypeId = SigmaQuantityExtractionCommand.EventHandler.SelectedElementInfo(_uiApp, out element);
                if (element != null && selectedTypeId != null)
                {
                    lblSelectedElement.Content = RevitUtilities.GetElementName(element, _config.TextFieldParameter);
                    var geometryProperties = new PropertyTable("Element");
                    RevitUtilities.CollectParameters(element.Parameters, geometryProperties);

                    var unnamedParam = new ExportParameter();
                    unnamedParam.AvailableUnits.Add(ExportUnits.Default);

                    // Keyed by parameter name, so rows appear in sorted name order and a repeated
                    // name keeps only its first occurrence; the category test ignores case.
                    var quantites = new SortedDictionary<string, PropertySpec>();
                    foreach (PropertySpec item in geometryProperties.Properties)
                    {
                        if (string.Compare(item.Category, "Geometry", StringComparison.InvariantCultureIgnoreCase) == 0 && !quantites.ContainsKey(item.Name))
                        {
                            quantites.Add(item.Name, item);
                        }
                    }

                    ExportObjectType exportObjectType = null;
                    // An element whose type id is InvalidElementId skips the configuration lookup
                    // and gets only unnamed rows.
                    if (selectedTypeId != ElementId.InvalidElementId)
                    {
                        foreach (var category in _config.Categories.Values)
                        {
                            foreach (var obj in category.ObjectTypes.Values)
                            {
                                if (obj.Id == selectedTypeId.IntegerValue)
                                {
                                    // An object type with no parameters yet is passed with the
                                    // element to InsertElement before it is used.
                                    if (obj.AvailableParameters.Count == 0) {
                                        _exportConfigurationData.InsertElement(element, _config);
                                    }
                                    exportObjectType = obj;
                                    break;
                                }
                            }
                            // This check sits inside the category loop, so rows are built for the
                            // first matching object type only, and the outer loop then ends.
                            if (exportObjectType != null)
                            {
                                var selectedParamName = exportObjectType.ExportQuantityField;
                                var selectedUnit = exportObjectType.ExportUnit.ToString();

                                foreach (var item in quantites)
                                {
                                    // Quantities that the object type's parameter lookup returns
                                    // null for still get a row, built from the unnamed parameter.
                                    var param = exportObjectType.AvailableParameters[item.Key];
                                    if (param != null)
                                    {
                                        AddRow(param, selectedParamName, selectedUnit, item.Value, element.Parameters);
                                    }
                                    else
                                    {
                                        // unnamedParam offers only the Default unit; when its name
                                        // is empty, InitializeRow labels the row with the quantity
                                        // name passed here.
                                        AddRow(unnamedParam, item.Key, string.Empty, item.Value, element.Parameters);
                                    }
                                }
                                break;
                            }
                        }
                    }
                    if (exportObjectType == null)
                    {
                        foreach (var item in quantites)
                        {
                            AddRow(unnamedParam, item.Key, string.Empty, item.Value, element.Parameters);
                        }
                    }
                    // cmbUnit0 having items means that at least row 0 was filled.
                    if (cmbUnit0.Items.Count > 0)
                        grdQuantity.Visibility = Visibility.Visible;
                    else
                        grdQuantity.Visibility = Visibility.Hidden;

                    // Adds 32 units of height per row beyond the first; for example, a minimum
                    // height of 200 with 4 rows gives 200 + 3 × 32 = 296.
                    AdjustHeight(_defaultMinHeight + (grdQuantity.RowDefinitions.Count - 1) * 32);
                }
                else
                {
                    // No element plus InvalidElementId is taken as a multiple selection; any other
                    // case counts as nothing selected.
                    if (selectedTypeId == ElementId.InvalidElementId)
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
            catch (Exception exception)
            {
                ShowMessageAndSendBugReport(exception);
            }
        }

        private void RemovePreviousSelection()
        {
            // Keeps the first four children, which are taken to be row 0's designer controls, and
            // row definition 0; errors during removal are ignored.
            if (grdQuantity.RowDefinitions.Count > 1)
            {
                try
                {
                    grdQuantity.Children.RemoveRange(4, grdQuantity.Children.Count - 4);
                    grdQuantity.RowDefinitions.RemoveRange(1, grdQuantity.RowDefinitions.Count - 1);
                }
                catch (Exception) { }
            }
            // Clearing cmbUnit0 is what marks row 0 as free for the next AddRow.
            cmbUnit0.Items.Clear();
        }

        private void AddRow(ExportParameter param, string selectedParamName, string selectedUnit, PropertySpec propertySpec, ParameterSet parameters)
        {
            // Row 0 counts as used only once cmbUnit0 holds units; each later row copies its
            // layout from the row 0 controls.
            if (cmbUnit0.Items.Count > 0)
            {
                grdQuantity.RowDefinitions.Add(new RowDefinition());
                var row = grdQuantity.RowDefinitions.Count - 1;

                var lblQuantityField = new Label() { Margin = lblQuantityField0.Margin };
                lblQuantityField.SetValue(Grid.ColumnProperty, 0);
                lblQuantityField.SetValue(Grid.RowProperty, row);
                grdQuantity.Children.Add(lblQuantityField);

                var cmbUnit = new ComboBox() { Name = string.Format("cmbUnit{0}", row), Width = cmbUnit0.Width, Margin = cmbUnit0.Margin, IsEditable = cmbUnit0.IsEditable, Tag = row };
                // Subscribed before InitializeRow, so the SelectedItem set there already fills the
                // value label; this works because the controls are in the grid and their Tags are
                // set first.
                cmbUnit.SelectionChanged += new SelectionChangedEventHandler(cmbUnit_SelectionChanged);
                cmbUnit.SetValue(Grid.ColumnProperty, 1);
                cmbUnit.SetValue(Grid.RowProperty, row);
                grdQuantity.Children.Add(cmbUnit);

                var lblValue = new Label() { Margin = lblValue0.Margin, HorizontalAlignment = lblValue0.HorizontalAlignment };
                lblValue.SetValue(Grid.ColumnProperty, 2);
                lblValue.SetValue(Grid.RowProperty, row);
                grdQuantity.Children.Add(lblValue);

                // Tag carries the row number so the click handler can find the label and combo box
                // of its own row.
                var extractButton = new Button() { Content = extractButton0.Content, Margin = extractButton0.Margin, Width = extractButton0.Width, Tag = row };
                extractButton.Click += new RoutedEventHandler(extractButton_Click);
                extractButton.SetValue(Grid.ColumnProperty, 3);
                extractButton.SetValue(Grid.RowProperty, row);
                grdQuantity.Children.Add(extractButton);

                InitializeRow(param, selectedParamName, selectedUnit, propertySpec, parameters, lblQuantityField, cmbUnit, lblValue);
            }
            else
            {
                InitializeRow(param, selectedParamName, selectedUnit, propertySpec, parameters, lblQuantityField0, cmbUnit0, lblValue0);
            }
        }

        private void InitializeRow(ExportParameter param, string selectedParamName, string selectedUnit, PropertySpec propertySpec, ParameterSet parameters, Label lblQuantityField, ComboBox cmbUnit, Label lblValue)
        {
            if (!string.IsNullOrEmpty(param.Name))
            {
                lblQuantityField.Content = param.Name;
            }
            else
            {
                lblQuantityField.Content = selectedParamName;
            }

            // A value text that parses with current-culture rules is used as is; otherwise the
            // value is read from the matching Revit parameter and converted from Revit's stored
            // units to its display unit.
            var valueText = (string)propertySpec.DefaultValue;
            double value;
            if (!double.TryParse(valueText, out value))
            {
                valueText = null;
                value = 0;
            }

            // General is the unit type used when no element parameter has the quantity's name.
            ForgeTypeId revitUnitType = UnitTypeId.General;
            foreach (Parameter p in parameters)
            {
                if (p.Definition.Name == propertySpec.Name)
                {
                    revitUnitType = p.GetDisplayUnitTypeForParameter();
                    if (valueText == null) value = p.AsDouble().ConvertRevitQuantityToRealQuantity(revitUnitType);
                    break;
                }

            }
            // The Tags hold the display unit type and the numeric value; GetQuantity later
            // converts from these rather than from the shown text.
            lblQuantityField.Tag = revitUnitType;
            lblValue.Tag = value;

            foreach (var item in param.AvailableUnits)
            {
                cmbUnit.Items.Add(item.ToString());
            }
            // The configured unit is preselected only for the configured quantity field (compared
            // ignoring case); other rows try the export unit that matches their Revit display
            // unit, and mapping failures are ignored.
            if (string.Compare(param.Name, selectedParamName, StringComparison.InvariantCultureIgnoreCase) == 0) cmbUnit.SelectedItem = selectedUnit;
            else
            {
                try
                {
                    cmbUnit.SelectedItem = revitUnitType.GetExportUnitForRevitUnit().ToString();
                }
                catch (Exception)
                {
                }
            }
            // An index of -1 means no item matched, so the row falls back to the Default unit.
            if (cmbUnit.SelectedIndex == -1)
            {
                cmbUnit.SelectedItem = ExportUnits.Default.ToString();
            }
        }

        public void AdjustHeight(double newHeight)
        {
            // Raising MinHeight together with Height stops the user from shrinking the window over
            // the rows; nothing is set when the height is unchanged.
            if (newHeight < _defaultMinHeight) newHeight = _defaultMinHeight;
            if (this.Height != newHeight)
            {
                this.MinHeight = newHeight;
                this.Height = newHeight;
            }
        }

        public void SigmaQuantityExtraction_SetActiveComponent(global::Sigma.ISigmaItem item)
        {
            if (item != null)
            {
                // Shows the component's "Position" and "Text" values separated by a space.
                lblActiveComponent.Content = string.Format("{0} {1}", item["Position"], item["Text"]);
            }
            else
            {
                lblActiveComponent.Content = "<no component selected>";
            }
        }

        private UIElement GetControlFromPosition(int col, int row)
        {
            // First throws InvalidOperationException when no child sits in that cell.
            return grdQuantity.Children.Cast<UIElement>().First(e => Grid.GetColumn(e) == col && Grid.GetRow(e) == row);
        }

        private void cmbUnit_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var cmbUnit = sender as ComboBox;
            var lblValue = GetControlFromPosition(2, Convert.ToInt32(cmbUnit.Tag)) as Label;
            lblValue.Content = GetQuantity(cmbUnit).ToString(CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Converts the stored display-unit value to the chosen unit by going through Revit's
        /// stored units; Default or no selection keeps the display unit. The result is rounded to
        /// two decimals, e.g. 1.23456 gives 1.23.
        /// </summary>
        private double GetQuantity(ComboBox cmbUnit)
        {
            int row = Convert.ToInt32(cmbUnit.Tag);
            var lblQuantityField = GetControlFromPosition(0, row) as Label;
            var lblValue = GetControlFromPosition(2, row) as Label;

            ForgeTypeId revitUnitType = (ForgeTypeId)lblQuantityField.Tag;
            ForgeTypeId selectedUnitType = revitUnitType;
            if (cmbUnit.SelectedItem != null)
            {
                var exportUnit = ExportConfiguration.ExportConfiguration.StringToExportUnit(cmbUnit.SelectedItem.ToString());
                if (exportUnit != ExportUnits.Default)
                {
                    selectedUnitType = exportUnit.GetRevitDisplayUnitType();
                }
            }
            double value = (double) lblValue.Tag;
            if (selectedUnitType != revitUnitType)
            {
                double valueInRevitUnits = value.ConvertRealQuantityToRevitQuantity(revitUnitType);
                value = valueInRevitUnits.ConvertRevitQuantityToRealQuantity(selectedUnitType);
            }

            return Math.Round(value, 2);
        }

        private void extractButton_Click(object sender, RoutedEventArgs e)
        {
            var extractButton = sender as Button;
            int row = Convert.ToInt32(extractButton.Tag);
            var lblQuantityField = GetControlFromPosition(0, row) as Label;
            var cmbUnit = GetControlFromPosition(1, row) as ComboBox;

            _selectedQuantityField = lblQuantityField.Content as string;
            _selectedUnit = null;
            if (cmbUnit.SelectedItem != null)
            {
                _selectedUnit = cmbUnit.SelectedItem.ToString();
                // Default is replaced by the name of the Revit display unit, and the result is
                // then mapped through the configuration's unit translations when it has an entry.
                if (_selectedUnit == ExportUnits.Default.ToString()) _selectedUnit = ((ForgeTypeId)lblQuantityField.Tag).GetFriendlyDisplayUnitTypeName();
                if (_config.UnitTranslations.ContainsKey(_selectedUnit)) _selectedUnit = _config.UnitTranslations[_selectedUnit];
            }
            // Uses the same conversion as the displayed value, so the sent quantity matches what
            // the row shows.
            _selectedQuantity = GetQuantity(cmbUnit);

            // The fields above must be set before this call, since they are exposed through the
            // properties below.
            SigmaQuantityExtractionCommand.EventHandler.ExecuteEvent(SigmaQuantityExtractionAction.ApplyValues, null, null, null);
        }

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


        public void ShowMessage(string msg)
        {
            MessageBox.Show(this, msg, "Quantity Extraction");
        }

        public void ShowMessageAndSendBugReport(Exception ex)
        {
            // Uses "Revit" as the origin text in the message.
            ShowMessageAndSendBugReport("Revit", ex);
        }

        public void ShowMessageAndSendBugReport(string origin, Exception ex)
        {
            RevitUtilities.ShowMessageAndSendBugReport(this, "Quantity Extraction", string.Format("{0} encountered an unexpected condition:\n\n{1}", origin, ex.Message), ex);
        }
    }
}
