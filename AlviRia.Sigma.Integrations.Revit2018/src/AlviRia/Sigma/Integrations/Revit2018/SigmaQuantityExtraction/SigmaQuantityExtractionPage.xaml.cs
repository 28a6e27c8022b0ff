/*
 * Shows the geometry quantities of the element currently selected in Revit and lets the user send
 * one to the active Sigma component. The window is owned by the Revit main window and driven by
 * the quantity extraction command's event handler. EnableQuantityExtraction and
 * SigmaQuantityExtraction_Initialize must both be called before
 * SigmaQuantityExtraction_SetSelected does anything. Each selection rebuilds a grid of rows, each
 * holding a field label, a unit combo box, a value label and an extract button. Every row keeps
 * its Revit unit and raw value in control Tags. Changing the unit recomputes the shown value, and
 * the extract button stores field, unit and quantity in properties, then queues ApplyValues on the
 * handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using AlviRia.Sigma.Integrations.Revit2018.ExportConfiguration;
using AlviRia.Sigma.Utilities;
using ExpandableGridView;
using Ralvavan.Windows.Forms;

namespace AlviRia.Sigma.Integrations.Revit2018.SigmaQuantityExtraction
{
	/// <summary>
	/// Interaction logic for SigmaQuantityExtractionPage.xaml
	/// </summary>
	public partial class SigmaQuantityExtractionPage : Window
	{
		private UIApplication _uiApp;
		private ExportConfiguration.ExportConfiguration _config = null;
		private double _defaultMinHeight;
		private ExportConfigurationData _exportConfigurationData = null;
		private bool _enabled = false;

		public SigmaQuantityExtractionPage(UIApplication uiApp)
		{
			InitializeComponent();

			// Making the Revit main window the owner is what lets CenterOwner place this window
			// over Revit.
			RevitUtilities.WindowHandle mainWindowHandle = new RevitUtilities.WindowHandle(Autodesk.Windows.ComponentManager.ApplicationWindow);
			System.Windows.Interop.WindowInteropHelper windowInteropHelper = new System.Windows.Interop.WindowInteropHelper(this);
			windowInteropHelper.Owner = mainWindowHandle.Handle;
			this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
			// The XAML MinHeight is the height for a single row. AdjustHeight never goes below it.
			_defaultMinHeight = this.MinHeight;
			_uiApp = uiApp;
			this.DataContext = this;
			// The grid stays hidden until a selection produces at least one row.
			this.grdQuantity.Visibility = System.Windows.Visibility.Hidden;
		}

		#region WPF Events

		private void SigmaQuantityExtraction_Loaded(object sender, RoutedEventArgs e)
		{
		}

		private void SigmaQuantityExtraction_Activated(object sender, EventArgs e)
		{
			// Each activation queues a SetActiveItem action on the shared handler, not a direct
			// call into Revit.
			SigmaQuantityExtractionCommand.EventHandler.ExecuteEvent(SigmaQuantityExtractionAction.SetActiveItem, null, null, null);
		}

		private void SigmaQuantityExtraction_Unloaded(object sender, RoutedEventArgs e)
		{
			SigmaQuantityExtractionCommand.EventHandler.Stop();
		}

		#endregion

		#region ExportConfiguration

		public void EnableQuantityExtraction(ExportConfiguration.ExportConfiguration config, ExportConfigurationData exportConfigurationData)
		{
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
				// Both calls are required: Initialize sets _enabled, and EnableQuantityExtraction
				// supplies a non-null config.
				return _enabled && _config != null;
			}
		}

		public void SigmaQuantityExtraction_SetSelected()
		{
			if (!SigmaQuantityExtraction_Initialized) return;
			try
			{
				// Rows from the previous selection are cleared first, so row 0 is refilled below.
				RemovePreviousSelection();

				Element element;
				// The element comes back through the out argument. In the else branch,
				// InvalidElementId means several elements are selected, and any other case means
				// none.
				ElementId categoryId = SigmaQuantityExtractionCommand.EventHandler.SelectedElementInfo(_uiApp, out element);

				if (element != null && categoryId != null)
				{
					this.lblSelectedElement.Content = RevitUtilities.GetElementName(element, _config.TextFieldParameter);

					PropertyTable propertyTable = new PropertyTable("Element");
					RevitUtilities.CollectParameters(element.Parameters, propertyTable);

					// Add fallback for parameters, identical for all elements
					ExportParameter exportParameter = new ExportParameter();
					exportParameter.AvailableUnits.Add(ExportUnits.Default);

					// Use dictionary to make sure no parameters are added with the same name (always use the first)
					SortedDictionary<string, PropertySpec> graphicsDict = new SortedDictionary<string, PropertySpec>();
					foreach (PropertySpec ps in propertyTable.Properties)
					{
						// Only properties in the "Geometry" category become rows. The
						// SortedDictionary orders them by name, so the rows appear alphabetically.
						if (string.Compare(ps.Category, "Geometry", StringComparison.InvariantCultureIgnoreCase) == 0 && !graphicsDict.ContainsKey(ps.Name))
						{
							graphicsDict.Add(ps.Name, ps);
						}
					}

					// Find export profile for the element
					ExportObjectType exportObjectType = null;
					// An invalid category ID skips the profile search, so all geometry properties
					// fall back to the generic parameter.
					if (categoryId != ElementId.InvalidElementId)
					{
						foreach (ExportCategory exportCategory in _config.Categories.Values)
						{
							foreach (ExportObjectType type in exportCategory.ObjectTypes.Values)
							{
								if (type.Id == categoryId.IntegerValue)
								{
									// An object type with no parameters yet gets this element
									// inserted into the configuration data before its parameters
									// are looked up.
									if (type.AvailableParameters.Count == 0)
									{
										_exportConfigurationData.InsertElement(element, _config);
									}

									exportObjectType = type;
									// This break leaves only the inner loop. The null check below
									// then builds the rows and breaks out of the outer loop.
									break;
								}
							}

							if (exportObjectType != null)
							{
								string selectedParamName = exportObjectType.ExportQuantityField;
								string selectedUnit = exportObjectType.ExportUnit.ToString();

								foreach (KeyValuePair<string,PropertySpec> pair in graphicsDict)
								{
									// A null lookup falls back to the generic parameter, which
									// offers only the Default unit.
									ExportParameter param = exportObjectType.AvailableParameters[pair.Key];

									if (param != null)
									{
										AddRow(param, selectedParamName, selectedUnit, pair.Value, element.Parameters);
									}
									else
									{
										AddRow(exportParameter, pair.Key, string.Empty, pair.Value, element.Parameters);
									}
								}
								break;
							}
						}
					}

					// If no profile found, add all geometry parameters as possible parameters
					if (exportObjectType == null)
					{
						foreach (KeyValuePair<string,PropertySpec> pair in graphicsDict)
						{
							AddRow(exportParameter, pair.Key, string.Empty, pair.Value, element.Parameters);
						}
					}

					// cmbUnit0 is filled by the first row, so a non-empty list means at least one
					// row was built.
					if (cmbUnit0.Items.Count > 0)
					{
						this.grdQuantity.Visibility = System.Windows.Visibility.Visible;
					}
					else
					{
						this.grdQuantity.Visibility = System.Windows.Visibility.Hidden;
					}

					// Each row after the first adds 32 to the base height. For example, three rows
					// give RowDefinitions.Count 3 and a height of _defaultMinHeight + 64.
					AdjustHeight(_defaultMinHeight + (grdQuantity.RowDefinitions.Count - 1) * 32);
				}
				else
				{
					if (categoryId == ElementId.InvalidElementId)
					{
						this.lblSelectedElement.Content = "<multiple elements selected>";
					}
					else
					{
						this.lblSelectedElement.Content = "<no element selected>";
					}

					this.grdQuantity.Visibility = System.Windows.Visibility.Hidden;
					AdjustHeight(_defaultMinHeight);
				}
			}
			catch (Exception e)
			{
				ShowMessageAndSendBugReport(e);
			}
		}

		private void RemovePreviousSelection()
		{
			if (this.grdQuantity.RowDefinitions.Count > 1)
			{
				try
				{
					// The first four children and row 0 are the designer controls
					// lblQuantityField0, cmbUnit0, lblValue0 and extractButton0. They are kept for
					// reuse by the first row.
					this.grdQuantity.Children.RemoveRange(4, this.grdQuantity.Children.Count - 4);
					this.grdQuantity.RowDefinitions.RemoveRange(1, this.grdQuantity.RowDefinitions.Count - 1);
				}
				catch (Exception)
				{
				}
			}
			// Emptying cmbUnit0 is what makes the next AddRow refill row 0 instead of appending.
			this.cmbUnit0.Items.Clear();
		}

		private void AddRow(ExportParameter param, string selectedParamName, string selectedUnit, 
			PropertySpec propertySpec, ParameterSet parameters)
		{
			// Once row 0 is populated, each further row gets new controls copied from the row 0
			// templates. Their Tag holds the row index that GetControlFromPosition later uses.
			if (this.cmbUnit0.Items.Count > 0)
			{
				this.grdQuantity.RowDefinitions.Add(new System.Windows.Controls.RowDefinition());
				int newRow = this.grdQuantity.RowDefinitions.Count - 1;

				System.Windows.Controls.Label lblQuantityField = new System.Windows.Controls.Label();
				lblQuantityField.Margin = lblQuantityField0.Margin;
				lblQuantityField.SetValue(System.Windows.Controls.Grid.ColumnProperty, 0);
				lblQuantityField.SetValue(System.Windows.Controls.Grid.RowProperty, newRow);
				this.grdQuantity.Children.Add(lblQuantityField);

				System.Windows.Controls.ComboBox cmbUnit = new System.Windows.Controls.ComboBox();
				cmbUnit.Name = string.Format("cmbUnit{0}", newRow);
				cmbUnit.Width = cmbUnit0.Width;
				cmbUnit.Margin = cmbUnit0.Margin;
				cmbUnit.IsEditable = cmbUnit0.IsEditable;
				cmbUnit.Tag = newRow;
				// The handler is attached before InitializeRow selects a unit. The value label,
				// already in the grid, is therefore filled when that selection is made.
				cmbUnit.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(cmbUnit_SelectionChanged);
				cmbUnit.SetValue(System.Windows.Controls.Grid.ColumnProperty, 1);
				cmbUnit.SetValue(System.Windows.Controls.Grid.RowProperty, newRow);
				this.grdQuantity.Children.Add(cmbUnit);

				System.Windows.Controls.Label lblValue = new System.Windows.Controls.Label();
				lblValue.Margin = lblValue0.Margin;
				lblValue.HorizontalAlignment = lblValue0.HorizontalAlignment;
				lblValue.SetValue(System.Windows.Controls.Grid.ColumnProperty, 2);
				lblValue.SetValue(System.Windows.Controls.Grid.RowProperty, newRow);
				this.grdQuantity.Children.Add(lblValue);

				System.Windows.Controls.Button extractButton = new System.Windows.Controls.Button();
				extractButton.Content = this.extractButton0.Content;
				extractButton.Margin = this.extractButton0.Margin;
				extractButton.Width = this.extractButton0.Width;
				extractButton.Tag = newRow;
				extractButton.Click += new System.Windows.RoutedEventHandler(extractButton_Click);
				extractButton.SetValue(System.Windows.Controls.Grid.ColumnProperty, 3);
				extractButton.SetValue(System.Windows.Controls.Grid.RowProperty, newRow);
				this.grdQuantity.Children.Add(extractButton);

				InitializeRow(param, selectedParamName, selectedUnit, propertySpec, parameters, 
					lblQuantityField, cmbUnit, lblValue);
			}
			else
			{
				InitializeRow(param, selectedParamName, selectedUnit, propertySpec, parameters, 
					this.lblQuantityField0, this.cmbUnit0, this.lblValue0);
			}
		}

		private void InitializeRow(ExportParameter param, string selectedParamName, string selectedUnit, 
			PropertySpec propertySpec, ParameterSet parameters, 
			System.Windows.Controls.Label lblQuantityField, System.Windows.Controls.ComboBox cmbUnit, System.Windows.Controls.Label lblValue)
		{
			if (!string.IsNullOrEmpty(param.Name))
			{
				lblQuantityField.Content = param.Name;
			}
			else
			{
				lblQuantityField.Content = selectedParamName;
			}

			// A default value that parses as a number is used directly. Otherwise the value is
			// read from the matching Revit parameter and converted from Revit's internal units.
			string defaultValue = (string)propertySpec.DefaultValue;
			double realValue;
			if (!double.TryParse(defaultValue, out realValue))
			{
				defaultValue = null;
				realValue = 0;
			}

			DisplayUnitType revitUnit = DisplayUnitType.DUT_GENERAL;

			// Find Revit parameter, use unit to calculate value for lbl
			foreach (Parameter currentParameter in parameters)
			{
				// Parameters are matched by definition name, and the first match wins. Without a
				// match the unit stays DUT_GENERAL and the value stays as parsed or 0.
				if (currentParameter.Definition.Name == propertySpec.Name)
				{
					revitUnit = RevitUtilities.GetDisplayUnitTypeForParameter(currentParameter);

					if (defaultValue == null)
					{
						realValue = Calculator.ConvertRevitQuantityToRealQuantity(currentParameter.AsDouble(), revitUnit);
					}

					break;
				}
			}

			// The Tags carry the source unit and value so GetQuantity can convert later without
			// reading Revit again.
			lblQuantityField.Tag = revitUnit;
			lblValue.Tag = realValue;

			foreach (ExportUnits export in param.AvailableUnits)
			{
				cmbUnit.Items.Add(export.ToString());
			}

			// The configured unit is preselected only when this row is the profile's configured
			// quantity field. Otherwise the Revit unit is mapped to an export unit, and a failed
			// mapping is ignored.
			if (string.Compare(param.Name, selectedParamName, StringComparison.InvariantCultureIgnoreCase) == 0)
			{
				cmbUnit.SelectedItem = selectedUnit;
			}
			else
			{
				try
				{
					cmbUnit.SelectedItem = RevitUtilities.GetExportUnitForRevitUnit(revitUnit).ToString();
				}
				catch (Exception)
				{
				}
			}

			// Any selection that matched no item leaves the index at -1, so the Default entry is
			// chosen.
			if (cmbUnit.SelectedIndex == -1) // use default if not set
			{
				cmbUnit.SelectedItem = ExportUnits.Default.ToString();
			}
		}

		public void AdjustHeight(double newHeight)
		{
			if (newHeight < _defaultMinHeight)
			{
				newHeight = _defaultMinHeight;
			}

			// MinHeight is raised together with Height, so the user cannot shrink the window below
			// its rows.
			if (this.Height != newHeight)
			{
				this.MinHeight = newHeight;
				this.Height = newHeight;
			}
		}

		#endregion

		#region Pin Connection

		public void SigmaQuantityExtraction_SetActiveComponent(global::Sigma.ISigmaItem item)
		{
			if (item != null)
			{
				// The label shows the item's "Position" and "Text" fields separated by a space.
				this.lblActiveComponent.Content = string.Format("{0} {1}", item["Position"], item["Text"]);
			}
			else
			{
				this.lblActiveComponent.Content = "<no component selected>";
			}
		}


		#endregion

		#region XAML Call Backs

		private System.Windows.UIElement GetControlFromPosition(int col, int row) {
			// First throws when no child sits at the given column and row.
			return this.grdQuantity.Children.Cast<System.Windows.UIElement>().First(e => System.Windows.Controls.Grid.GetColumn(e) == col && System.Windows.Controls.Grid.GetRow(e) == row);
		}

		private void cmbUnit_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
			System.Windows.Controls.ComboBox cmbUnit = sender as System.Windows.Controls.ComboBox;
			System.Windows.Controls.Label lblValue = (this.GetControlFromPosition(2, Convert.ToInt32(cmbUnit.Tag)) as System.Windows.Controls.Label);
			lblValue.Content = this.GetQuantity(cmbUnit).ToString(System.Globalization.CultureInfo.CurrentCulture);
		}

		private double GetQuantity(System.Windows.Controls.ComboBox cmbUnit)
		{
			int row = Convert.ToInt32(cmbUnit.Tag);
			System.Windows.Controls.Label lblQuantityField = (this.GetControlFromPosition(0, row) as System.Windows.Controls.Label);
			System.Windows.Controls.Label lblValue = (this.GetControlFromPosition(2, row) as System.Windows.Controls.Label);
			DisplayUnitType revitSrcUnit = (DisplayUnitType)lblQuantityField.Tag;
			DisplayUnitType revitDestUnit = revitSrcUnit;

			// A null selection or the Default unit leaves the destination unit equal to the source
			// unit, so no conversion happens.
			if (cmbUnit.SelectedItem != null)
			{
				ExportUnits unit = ExportConfiguration.ExportConfiguration.StringToExportUnit(cmbUnit.SelectedItem.ToString());
				if (unit != ExportUnits.Default)
				{
					revitDestUnit = RevitUtilities.GetRevitDisplayUnitType(unit);
				}
			}

			double val = (double)lblValue.Tag;
			if (revitDestUnit != revitSrcUnit)
			{
				// The conversion goes through Revit's internal units. The stored value in the
				// source unit is first turned into an internal quantity, then read out in the
				// destination unit.
				val = Calculator.ConvertRevitQuantityToRealQuantity(Calculator.ConvertRealQuantityToRevitQuantity(val, revitSrcUnit), revitDestUnit);
			}

			// The result is rounded to two decimals, both for display and for extraction. For
			// example, 3.14159 becomes 3.14.
			return Math.Round(val, 2);
		}

		private void extractButton_Click(object sender, RoutedEventArgs e)
		{
			System.Windows.Controls.Button btn = sender as System.Windows.Controls.Button;
			int row = Convert.ToInt32(btn.Tag);
			System.Windows.Controls.Label lblQuantityField = (this.GetControlFromPosition(0, row) as System.Windows.Controls.Label);
			System.Windows.Controls.ComboBox cmbUnit = (this.GetControlFromPosition(1, row) as System.Windows.Controls.ComboBox);

			_selectedQuantityField = lblQuantityField.Content as string;
			_selectedUnit = null;
			if (cmbUnit.SelectedItem != null)
			{
				_selectedUnit = cmbUnit.SelectedItem.ToString();

				if (_selectedUnit == ExportUnits.Default.ToString())
				{
					// Default is replaced by the friendly name of the row's Revit unit. The result
					// may then be mapped to another string through UnitTranslations.
					_selectedUnit = RevitUtilities.GetFriendlyDisplayUnitTypeName((DisplayUnitType)lblQuantityField.Tag);
				}

				if (this._config.UnitTranslations.ContainsKey(_selectedUnit))
				{
					_selectedUnit = _config.UnitTranslations[_selectedUnit];
				}
			}

			// The quantity uses the same conversion and rounding as the value shown in the row.
			_selectedQuantity = GetQuantity(cmbUnit);

			// The field, unit and quantity are stored before ApplyValues is queued, and the
			// Selected Quantity properties expose them.
			SigmaQuantityExtractionCommand.EventHandler.ExecuteEvent(SigmaQuantityExtractionAction.ApplyValues, null, null, null);
		}

		#endregion

		#region Selected Quantity

		private string _selectedQuantityField;
		private string _selectedUnit;
		private double _selectedQuantity;

		public string SelectedQuantityField { get { return _selectedQuantityField; } }
		public string SelectedUnit { get { return _selectedUnit; } }
		public double SelectedQuantity { get { return _selectedQuantity; } }

		#endregion

        #region Message Handling
        public void ShowMessage(string msg)
        {
            System.Windows.MessageBox.Show(this, msg, "Quantity Extraction");
        }

        public void ShowMessageAndSendBugReport(Exception ex)
		{
			// Errors reported without an explicit origin are labelled "Revit" in the message.
			ShowMessageAndSendBugReport("Revit", ex);
		}

		public void ShowMessageAndSendBugReport(string origin, Exception ex)
		{
			RevitUtilities.ShowMessageAndSendBugReport(this, "Quantity Extraction",
				string.Format("{0} encountered an unexpected condition:\n\n{1}", origin, ex.Message), ex);
		}
		#endregion

    }
}
