/*
 * A Revit-owned WPF window that lists the Geometry-category parameters of the single selected
 * element as rows of field, unit choice, value and Extract button. The window first needs a
 * configuration from EnableQuantityExtraction and a call to SigmaQuantityExtraction_Initialize;
 * until both are done, SetSelected does nothing. Each selection rebuilds the grid: row 0 reuses
 * the controls declared in XAML, and later rows are cloned from them. A row's field label Tag
 * holds the Revit display unit and its value label Tag holds the unconverted quantity, and
 * controls are found again by grid column and row. Extract stores the field, unit and rounded
 * quantity, then raises ApplyValues through SigmaQuantityExtractionCommand's handler, which also
 * receives SetActiveItem on activation and Stop on unload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using AlviRia.Sigma.Integrations.Revit2023.ExportConfiguration;
using Ralvavan.Windows.Forms;
using RevitUtilities;
using Sigma;
using Color = System.Windows.Media.Color;

namespace AlviRia.Sigma.Integrations.Revit2023.SigmaQuantityExtraction
{
	/// <summary>
	/// Interaction logic for SigmaQuantityExtractionPage.xaml
	/// </summary>
	public partial class SigmaQuantityExtractionPage : Window
	{
		/// <summary>
		/// Supplied through EnableQuantityExtraction; while it is null,
		/// SigmaQuantityExtraction_Initialized is false.
		/// </summary>
		private ExportConfiguration.ExportConfiguration _config;
		private ExportConfigurationData _exportConfigurationData;
		private readonly UIApplication _uiApp;
		private bool _enabled;
		/// <summary>
		/// This is the MinHeight from XAML, captured once; it is the floor and baseline for
		/// AdjustHeight.
		/// </summary>
		private readonly double _defaultMinHeight;
		/// <summary>
		/// These three fields are filled by ExtractButton_Click before ApplyValues is raised, and
		/// are exposed through the Selected* properties.
		/// </summary>
		private string _selectedQuantityField;
		private string _selectedUnit;
		private double _selectedQuantity;

		public SigmaQuantityExtractionPage(UIApplication uiApp)
		{
			InitializeComponent();

			// Making Revit's main window the owner keeps this window tied to Revit and lets
			// CenterOwner center it there.
			System.Windows.Interop.IWin32Window win32Window = new WindowHandle(Autodesk.Windows.ComponentManager.ApplicationWindow);
			var wih = new System.Windows.Interop.WindowInteropHelper(this);
			wih.Owner = win32Window.Handle;
			this.WindowStartupLocation = WindowStartupLocation.CenterOwner;

			_defaultMinHeight = this.MinHeight;
			_uiApp = uiApp;
			this.DataContext = this;

			// The grid stays hidden until a selection produces at least one row.
			this.grdQuantity.Visibility = Visibility.Hidden;
		}

		private void SigmaQuantityExtraction_Loaded(object sender, RoutedEventArgs e)
		{
		}

		private void SigmaQuantityExtraction_Activated(object sender, EventArgs e)
		{
			SigmaQuantityExtractionCommand.EventHandler.ExecuteEvent(SigmaQuantityExtractionAction.SetActiveItem);
		}

		private void SigmaQuantityExtraction_Unloaded(object sender, RoutedEventArgs e)
		{
			SigmaQuantityExtractionCommand.EventHandler.Stop();
		}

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
			get { return _enabled && _config != null; }
		}

		/// <summary>
		/// Clears the previous rows and rebuilds them for the current selection; any exception is
		/// reported instead of propagating.
		/// </summary>
		public void SigmaQuantityExtraction_SetSelected()
		{
			if (!SigmaQuantityExtraction_Initialized)
				return;

			try
			{
				RemovePreviousSelection();

				Element selectedElement;
				// The returned id is matched against object-type ids in the configuration, and
				// InvalidElementId is treated as a multiple selection.
				var selectedId = SigmaQuantityExtractionCommand.EventHandler.SelectedElementInfo(_uiApp, out selectedElement);

				if (selectedElement != null && selectedId != null)
				{
					this.lblSelectedElement.Content = RevitUtilities.RevitUtilities.GetElementName(selectedElement, _config.TextFieldParameter);

					var properties = new PropertyTable("Element");
					RevitUtilities.RevitUtilities.CollectParameters(selectedElement.Parameters, properties);
					var exportParameter = new ExportParameter();
					exportParameter.AvailableUnits.Add(ExportUnits.Default);

					// Only properties in the "Geometry" category are kept. When names repeat, the
					// first wins, and the sorted dictionary orders the rows by name.
					var sortedQuantities = new SortedDictionary<string, PropertySpec>();
					foreach (var propertySpec in properties.Properties)
					{
						if ((string.Compare(propertySpec.Category, "Geometry", StringComparison.InvariantCultureIgnoreCase) == 0)
							&& !sortedQuantities.ContainsKey(propertySpec.Name))
							sortedQuantities.Add(propertySpec.Name, propertySpec);
					}

					var objectType = (ExportObjectType)null;
					if (selectedId != ElementId.InvalidElementId)
					{
						
						foreach (var category in _config.Categories.Values)
						{
							
							foreach (var type in category.ObjectTypes.Values)
							{
								if (type.Id == selectedId.IntegerValue)
								{
									// A matching type that has no parameters yet is handed to
									// InsertElement before AvailableParameters is read below.
									if (type.AvailableParameters.Count == 0)
									{
										_exportConfigurationData.InsertElement(selectedElement, _config);
									}
									objectType = type;
									break;
								}
							}

							if (objectType != null)
							{
								var selectedParamName = objectType.ExportQuantityField;
								var selectedUnit = objectType.ExportUnit.ToString();
								foreach (var quantityKeyValuePair in sortedQuantities)
								{
									// A null lookup result means the property is not configured
									// for this type, so it gets a row built from the default-only
									// exportParameter, labelled with the property name.
									var availableParam = objectType.AvailableParameters[quantityKeyValuePair.Key];
									if (availableParam != null)
										AddRow(availableParam, selectedParamName, selectedUnit, quantityKeyValuePair.Value, selectedElement.Parameters);
									else
									{
										AddRow(exportParameter, quantityKeyValuePair.Key, string.Empty, quantityKeyValuePair.Value, selectedElement.Parameters);
									}
								}
								// The search stops at the first category that contains the
								// matching type.
								break;
							}
						}
					}

					// With no matching type, or an invalid id, every geometry property gets a
					// default row.
					if (objectType == null)
					{
						foreach (var quantityKeyValuePair in sortedQuantities)
						{
							AddRow(exportParameter, quantityKeyValuePair.Key, string.Empty, quantityKeyValuePair.Value, selectedElement.Parameters);
						}
					}

					// The first AddRow fills cmbUnit0, so its item count shows whether any row was
					// added.
					this.grdQuantity.Visibility = this.cmbUnit0.Items.Count > 0 ? Visibility.Visible : Visibility.Hidden;

					// Each row after the first adds 32 units; for example, three rows give the
					// default height plus 64.
					AdjustHeight(_defaultMinHeight + (grdQuantity.RowDefinitions.Count - 1) * 32);
				}
				else
				{
					// This branch runs when either the element or the id is null; only
					// InvalidElementId is shown as a multiple selection.
					if (selectedId == ElementId.InvalidElementId)
						this.lblSelectedElement.Content = "<multiple elements selected>";
					else
						this.lblSelectedElement.Content = "<no element selected>";
					this.grdQuantity.Visibility = Visibility.Hidden;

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
			// remove all rows except the first one
			if (this.grdQuantity.RowDefinitions.Count > 1)
			{
				try
				{
					// The first four children are row 0's XAML controls (label, combo box, value
					// label, button), so removing from index 4 drops every cloned control.
					this.grdQuantity.Children.RemoveRange(4, this.grdQuantity.Children.Count - 4);
					this.grdQuantity.RowDefinitions.RemoveRange(1/*skip first row*/, this.grdQuantity.RowDefinitions.Count - 1);
				}
				catch (Exception)
				{
					// this shouldn't happen
				}
			}

			// An empty cmbUnit0 marks row 0 as free, so the next AddRow fills it instead of
			// appending a row.
			this.cmbUnit0.Items.Clear();
		}

		/// <summary>
		/// The row index is stored in the Tag of the cloned combo box and button so their handlers
		/// can find the sibling controls of the same row.
		/// </summary>
		private void AddRow(ExportParameter param, string selectedParamName, string selectedUnit, PropertySpec propertySpec, ParameterSet parameters)
		{
			if (this.cmbUnit0.Items.Count > 0)
			{
				this.grdQuantity.RowDefinitions.Add(new RowDefinition());
				int iRow = grdQuantity.RowDefinitions.Count - 1;

				var lblQuantityField = new System.Windows.Controls.Label { Margin = lblQuantityField0.Margin };
				lblQuantityField.SetValue(Grid.ColumnProperty, 0);
				lblQuantityField.SetValue(Grid.RowProperty, iRow);
				grdQuantity.Children.Add(lblQuantityField);

				var cmbUnit = new ComboBox
				{
					Name = string.Format("cmbUnit{0}", iRow),
					Width = cmbUnit0.Width,
					Margin = cmbUnit0.Margin,
					IsEditable = cmbUnit0.IsEditable,
					Tag = iRow
				};
				// The handler is attached before InitializeRow selects a unit, so the initial
				// selection already fills the value label.
				cmbUnit.SelectionChanged += CmbUnit_SelectionChanged;
				cmbUnit.SetValue(Grid.ColumnProperty, 1);
				cmbUnit.SetValue(Grid.RowProperty, iRow);
				grdQuantity.Children.Add(cmbUnit);

				var lblValue = new System.Windows.Controls.Label { Margin = lblValue0.Margin , HorizontalAlignment = lblValue0.HorizontalAlignment};
				lblValue.SetValue(Grid.ColumnProperty, 2);
				lblValue.SetValue(Grid.RowProperty, iRow);
				grdQuantity.Children.Add(lblValue);

				var btnExtract = new System.Windows.Controls.Button { Content = extractButton0.Content, Margin = extractButton0.Margin, Width = extractButton0.Width, Tag = iRow };
				btnExtract.Click += ExtractButton_Click;
				btnExtract.SetValue(Grid.ColumnProperty, 3);
				btnExtract.SetValue(Grid.RowProperty, iRow);
				grdQuantity.Children.Add(btnExtract);

				InitializeRow(param, selectedParamName, selectedUnit, propertySpec, parameters, lblQuantityField, cmbUnit, lblValue);
			}
			else
			{
				InitializeRow(param, selectedParamName, selectedUnit, propertySpec, parameters, lblQuantityField0, cmbUnit0, lblValue0);
			}
		}

		private void InitializeRow(ExportParameter param, string selectedParamName, string selectedUnit, PropertySpec propertySpec, ParameterSet parameters, System.Windows.Controls.Label lblQuantityField, ComboBox cmbUnit, System.Windows.Controls.Label lblValue)
		{
			// The default exportParameter has no name, so its rows show selectedParamName, which
			// the callers set to the property name.
			if (!string.IsNullOrEmpty(param.Name))
				lblQuantityField.Content = param.Name;
			else
				lblQuantityField.Content = selectedParamName;

			// A value that parses is kept, and only the display unit is taken from the parameter.
			// Otherwise the value comes from the matching Revit parameter's AsDouble, converted
			// from Revit's internal units into its display unit.
			var quantity = (string)propertySpec.DefaultValue;
			double realQuantity;
			if (!double.TryParse(quantity, out realQuantity))
			{
				quantity = null;
				realQuantity = 0;
			}

			var displayUnit = UnitTypeId.General;
			foreach (Parameter parameter in parameters)
			{
				if (parameter.Definition.Name == propertySpec.Name)
				{
					displayUnit = RevitUtilities.RevitUtilities.GetDisplayUnitTypeForParameter(parameter);
					if (quantity != null)
						break;

					realQuantity = Calculator.ConvertRevitQuantityToRealQuantity(parameter.AsDouble(), displayUnit);
					break;
				}
			}
			// The tags are set before any unit is selected because selecting fires
			// CmbUnit_SelectionChanged, which reads them through GetQuantity.
			lblQuantityField.Tag = displayUnit;
			lblValue.Tag = realQuantity;

			foreach (var exportUnit in param.AvailableUnits)
				cmbUnit.Items.Add(exportUnit.ToString());
			// The configured field preselects its stored unit; other fields try the export unit
			// matching their display unit. If that lookup throws or names no listed item,
			// SelectedIndex stays -1 and Default is chosen.
			if (string.Compare(param.Name, selectedParamName, StringComparison.InvariantCultureIgnoreCase) == 0)
				cmbUnit.SelectedItem = selectedUnit;
			else
			{
				try
				{
					cmbUnit.SelectedItem = RevitUtilities.RevitUtilities.GetExportUnitForRevitUnit(displayUnit).ToString();
				}
				catch (Exception)
				{
					//ignore
				}
			}
			if (cmbUnit.SelectedIndex == -1)
				cmbUnit.SelectedItem = ExportUnits.Default.ToString();
		}

		/// <summary>
		/// The height is clamped to the default minimum, and MinHeight rises with it so the user
		/// cannot shrink the window below its rows.
		/// </summary>
		public void AdjustHeight(double newHeight)
		{
			if (newHeight < _defaultMinHeight)
				newHeight = _defaultMinHeight;

			if (this.Height != newHeight)
			{
				this.MinHeight = newHeight;
				this.Height = newHeight;
			}
		}

		public void SigmaQuantityExtraction_SetActiveComponent(ISigmaItem item)
		{
			if (item != null)
				this.lblActiveComponent.Content = string.Format("{0} {1}", item["Position"], item["Text"]);
			else
				this.lblActiveComponent.Content = "<no component selected>";
		}

		private UIElement GetControlFromPosition(int col, int row)
		{
			// First throws when no control sits in that cell.
			return this.grdQuantity.Children.Cast<UIElement>().First(e => Grid.GetColumn(e) == col && Grid.GetRow(e) == row);
		}

		private void CmbUnit_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var cmbUnit = sender as ComboBox;
			(GetControlFromPosition(2, Convert.ToInt32(cmbUnit.Tag)) as System.Windows.Controls.Label).Content = GetQuantity(cmbUnit).ToString(System.Globalization.CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// Converts the stored value from the row's display unit to the selected unit by way of
		/// Revit's internal units. Default keeps the display unit, and the result is rounded to two
		/// decimals, so 1.23456 under Default returns 1.23.
		/// </summary>
		private double GetQuantity(ComboBox cmbUnit)
		{
			int iRow = Convert.ToInt32(cmbUnit.Tag);
			var lblQuantityField = GetControlFromPosition(0, iRow) as System.Windows.Controls.Label;
			var lblValue = GetControlFromPosition(2, iRow) as System.Windows.Controls.Label;

			var displayUnitType = (ForgeTypeId)lblQuantityField.Tag;
			var newDisplayUnitType = displayUnitType;

			if (cmbUnit.SelectedItem != null)
			{
				var exportUnit = ExportConfiguration.ExportConfiguration.StringToExportUnit(cmbUnit.SelectedItem.ToString());
				if (exportUnit != ExportUnits.Default)
					newDisplayUnitType = RevitUtilities.RevitUtilities.GetRevitDisplayUnitType(exportUnit);
			}

			var quantity = (double) lblValue.Tag;
			if (newDisplayUnitType != displayUnitType)
				quantity = Calculator.ConvertRevitQuantityToRealQuantity(Calculator.ConvertRealQuantityToRevitQuantity(quantity, displayUnitType), newDisplayUnitType);

			return Math.Round(quantity, 2);
		}

		private void ExtractButton_Click(object sender, RoutedEventArgs e)
		{
			var iRow = Convert.ToInt32((sender as System.Windows.Controls.Button).Tag);
			var lblQuantityField = GetControlFromPosition(0, iRow) as System.Windows.Controls.Label;
			var cmbUnit = GetControlFromPosition(1, iRow) as ComboBox;

			_selectedQuantityField = lblQuantityField.Content as string;
			_selectedUnit = null;
			if (cmbUnit.SelectedItem != null)
			{
				_selectedUnit = cmbUnit.SelectedItem.ToString();

				// try to obtain Revit unit as free text
				if (_selectedUnit == ExportUnits.Default.ToString())
					_selectedUnit = RevitUtilities.RevitUtilities.GetFriendlyDisplayUnitTypeName((ForgeTypeId) lblQuantityField.Tag);
				if (_config.UnitTranslations.ContainsKey(_selectedUnit))
					_selectedUnit = _config.UnitTranslations[_selectedUnit];
			}
			// The quantity is recomputed from the row's current unit at click time, not read from
			// the label.
			_selectedQuantity = GetQuantity(cmbUnit);

			// All three selection fields are set before this call, so the Selected* properties are
			// current when ApplyValues is handled.
			SigmaQuantityExtractionCommand.EventHandler.ExecuteEvent(SigmaQuantityExtractionAction.ApplyValues);
		}

		public string SelectedQuantityField
		{
			get { return _selectedQuantityField; }
		}

		public string SelectedUnit
		{
			get { return _selectedUnit; }
		}

		public double SelectedQuantity
		{
			get { return _selectedQuantity; }
		}

		public void ShowMessage(string msg)
		{
			MessageBox.Show(this, msg, "Quantity Extraction");
		}

		public void ShowMessageAndSendBugReport(Exception ex)
		{
			// Failures from this window default to "Revit" as their origin in the message.
			ShowMessageAndSendBugReport("Revit", ex);
		}

		public void ShowMessageAndSendBugReport(string origin, Exception ex)
		{
			RevitUtilities.RevitUtilities.ShowMessageAndSendBugReport(this, "Quantity Extraction", string.Format("{0} encountered an unexpected condition:\n\n{1}", origin, ex.Message), ex);
		}
	}
}
