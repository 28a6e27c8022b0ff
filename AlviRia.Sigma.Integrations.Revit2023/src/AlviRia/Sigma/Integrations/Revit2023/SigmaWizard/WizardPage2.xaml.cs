/*
 * Edits the cost breakdown structure, an ordered list of group-by parameters shown as grid rows.
 * Each row has a label in column 0, an editable combo box in column 1 and a Delete link in column
 * 2. On load the grid is rebuilt from the shared WizardData config, with one blank row at the
 * bottom; typing or selecting in the last row's combo appends the next row. On unload the combo
 * texts are read back in row order into the config. The page also picks a template file and passes
 * the same WizardData on to page 3.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using AlviRia.Sigma.Connector;
using AlviRia.Sigma.Integrations.Revit2023.ExportConfiguration;
using Microsoft.Win32;

namespace AlviRia.Sigma.Integrations.Revit2023.SigmaWizard
{
	/// <summary>
	/// Interaction logic for WizardPage2.xaml
	/// </summary>
	public partial class WizardPage2
	{
		#region Constructors
		public WizardPage2(WizardData wizardData)
		{
			this.InitializeComponent();

			this.DataContext = wizardData;

			this.templateFileName.Text = wizardData.Config.TemplateFileName;
		}
		#endregion

		#region Event Handlers
		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
			this.LoadGridFromConfig();
		}

		private void Page_Unloaded(object sender, RoutedEventArgs e)
		{
			this.UpdateConfigFromGrid();
		}
		#endregion

		/// <summary>
		/// Fills one row for each saved parameter whose type is not None, adding rows when the grid
		/// runs out. AddGroupByRow only adds a row once the current last combo has text or a
		/// selection, so each new row depends on the previous one having been set by
		/// SetDropDownFromParameter.
		/// </summary>
		private void LoadGridFromConfig()
		{
			var wizardData = (WizardData)this.DataContext;
			
			// populate grid
			this.cmbGroupBy0.Items.Clear();
			// Row 0's combo comes from the XAML rather than AddGroupByRow. Its items are cleared
			// before repopulating so that each load starts from an empty list.
			wizardData.PopulateDropDown(this.cmbGroupBy0, false, true, wizardData.RevitProjectParameters);

			var row = 0;
			foreach (GroupByParameter param in wizardData.Config.CostBreakdownStructure)
			{
				if (param.ParameterType == GroupByParameterType.None)
				{
					continue;
				}
				// The grid grows only when the saved list has more entries than the rows that
				// already exist.
				if (row >= this.gridCBS.RowDefinitions.Count)
				{
					this.AddGroupByRow(false);
				}
				
				// Column 1 of every row holds that row's group-by combo box.
				var cmb = this.GetControlFromPosition(1, row) as ComboBox;
				if (cmb != null)
				{
					wizardData.SetDropDownFromParameter(cmb, param);
				}
				row++;
			}
			for (var r = this.gridCBS.RowDefinitions.Count; r > row; r--)
			{
				this.DeleteLink_Click(new Label {Tag = r}, null);
			}

			// add extra blank row
			this.AddGroupByRow(false);

			// set window height
			var window = this.Parent as WizardDialogBox;
			if (window != null)
			{
				// The height estimate is 272 plus 32 per row; for example, 4 rows request 272 + 4
				// * 32 = 400.
				window.AdjustHeight(272 + this.gridCBS.RowDefinitions.Count * 32, window.MinHeight - 400);
			}
		}

		/// <summary>
		/// Rebuilds the list from scratch, so the grid's top-to-bottom order becomes the group-by
		/// order. Entries whose parsed type is None are left out.
		/// </summary>
		private void UpdateConfigFromGrid()
		{
			var wizardData = (WizardData)this.DataContext;
			wizardData.Config.CostBreakdownStructure.Clear();
			for (int row = 0; row < this.gridCBS.RowDefinitions.Count; row++)
			{
				var cmb = this.GetControlFromPosition(1, row) as ComboBox;
				if (cmb != null)
				{
					var param = new GroupByParameter(cmb.Text);
					if (param.ParameterType != GroupByParameterType.None)
					{
						wizardData.Config.CostBreakdownStructure.Add(param);
					}
				}
			}
		}

		#region Grid Helper Methods
		/// <summary>
		/// Returns the first child placed in the given cell. First throws when no child is there,
		/// so only rows and columns that exist may be requested.
		/// </summary>
		private UIElement GetControlFromPosition(int col, int row)
		{
			return (from UIElement c in this.gridCBS.Children
				where Grid.GetColumn(c) == col && Grid.GetRow(c) == row
				select c).First();
		}

		/// <summary>
		/// Adds a label, combo and Delete link only when the current last combo has a selection or
		/// typed text, so filling a row is what creates the next blank one. New combos copy row 0's
		/// width, margin and editability and share its handlers, which keeps this chain going for
		/// every new last row.
		/// </summary>
		private void AddGroupByRow(bool adjustWindowHeight)
		{
			var cmb0 = this.GetControlFromPosition(1, this.gridCBS.RowDefinitions.Count - 1) as ComboBox;
			if (cmb0 != null && (cmb0.SelectedIndex >= 0 || cmb0.Text.Length > 0))
			{
				var wizardData = (WizardData)this.DataContext;
				this.gridCBS.RowDefinitions.Add(new RowDefinition());
				var row = this.gridCBS.RowDefinitions.Count - 1;

				var lblThen = new Label
				{
					Content = "Then by:",
					Margin = this.lblGroupBy.Margin
				};
				lblThen.SetValue(Grid.ColumnProperty, 0);
				lblThen.SetValue(Grid.RowProperty, row);
				this.gridCBS.Children.Add(lblThen);

				var cmbGroupBy = new ComboBox
				{
					Name = $"cmbGroupBy{row}"
				};
				wizardData.PopulateDropDown(cmbGroupBy, false, true, wizardData.RevitProjectParameters);
				cmbGroupBy.Width = this.cmbGroupBy0.Width;
				cmbGroupBy.Margin = this.cmbGroupBy0.Margin;
				cmbGroupBy.IsEditable = this.cmbGroupBy0.IsEditable;
				cmbGroupBy.SelectionChanged += this.CmbGroupBy0_SelectionChanged;
				cmbGroupBy.KeyUp += this.CmbGroupBy0_KeyUp;
				cmbGroupBy.SetValue(Grid.ColumnProperty, 1);
				cmbGroupBy.SetValue(Grid.RowProperty, row);
				this.gridCBS.Children.Add(cmbGroupBy);

				var lnkDelete = new Label();
				var link = new Hyperlink(new Run("Delete"));
				link.Click += this.DeleteLink_Click;
				// The row index stored in Tag tells DeleteLink_Click which row the link belongs
				// to.
				link.Tag = row;
				lnkDelete.Name = $"lnkDelete{row}";
				lnkDelete.Content = link;
				lnkDelete.Margin = this.lblGroupBy.Margin;
				lnkDelete.SetValue(Grid.ColumnProperty, 2);
				lnkDelete.SetValue(Grid.RowProperty, row);
				this.gridCBS.Children.Add(lnkDelete);

				if (adjustWindowHeight)
				{
					this.AdjustWindowHeight(0);
				}
			}
		}

		/// <summary>
		/// Uses the same 272 plus 32 per row formula as the load path. The shrink value is passed
		/// through unchanged: 0 when a row is added and 32 when one is deleted.
		/// </summary>
		private void AdjustWindowHeight(double shrink)
		{
			var window = this.Parent as WizardDialogBox;
			if (window != null)
			{
				window.AdjustHeight(272 + this.gridCBS.RowDefinitions.Count * 32, shrink);
			}
		}
		#endregion

		#region Grou By Events
		/// <summary>
		/// Any key or selection in any group-by combo asks for a new row; AddGroupByRow decides
		/// whether the last row actually needs one.
		/// </summary>
		private void CmbGroupBy0_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
		{
			this.AddGroupByRow(true);
		}

		private void CmbGroupBy0_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			this.AddGroupByRow(true);
		}
		#endregion

		/// <summary>
		/// Removes a row by copying each combo's text up one row, starting at the deleted row, then
		/// dropping the last three children and the last row definition. This relies on the last
		/// three children always being the label, combo and link of the bottom row. For example,
		/// deleting row 1 of 4 copies row 2 into row 1 and row 3 into row 2, then removes row 3.
		/// The window shrinks only when e is non-null.
		/// </summary>
		private void DeleteLink_Click(object sender, RoutedEventArgs e)
		{
			var link = sender as Hyperlink;
			if (link != null)
			{
				var row = (int)link.Tag;
				// A Tag equal to the row count names no existing row, so nothing is removed.
				if (row == this.gridCBS.RowDefinitions.Count)
				{
					return;
				}
				
				// move rows below matched
				for (int r = row; r < this.gridCBS.RowDefinitions.Count - 1; r++)
				{
					var cmbCurrent = this.GetControlFromPosition(1, r) as ComboBox;
					if (cmbCurrent != null)
					{
						var cmbBelow = this.GetControlFromPosition(1, r + 1) as ComboBox;
						if (cmbBelow != null)
						{
							cmbCurrent.Text = cmbBelow.Text;
						}
					}
				}

				// cleanup after selection is changed to empty text
				try
				{
					this.gridCBS.Children.RemoveRange(this.gridCBS.Children.Count - 3, 3);
					this.gridCBS.RowDefinitions.RemoveAt(this.gridCBS.RowDefinitions.Count - 1);

					if (e != null)
					{
						this.AdjustWindowHeight(32);
					}
				}
				catch (Exception)
				{ }
			}
		}

		/// <summary>
		/// Checking the option with no template set opens the file picker right away.
		/// </summary>
		private void ChkUseTemplate_Checked(object sender, RoutedEventArgs e)
		{
			// add template if empty
			if (string.IsNullOrEmpty(((WizardData)this.DataContext).Config.TemplateFileName))
			{
				this.TemplateFilenameButton_Click(sender, e);
			}
		}

		/// <summary>
		/// The picker starts in the current template's folder, or else in configurations\templates
		/// under the Sigma application path. The config and the text box change only when the user
		/// confirms an existing .sig or .sit file.
		/// </summary>
		private void TemplateFilenameButton_Click(object sender, RoutedEventArgs e)
		{
			var wizardData = (WizardData)this.DataContext;
			var dlg = new OpenFileDialog();
			if (!string.IsNullOrEmpty(wizardData.Config.TemplateFileName))
			{
				dlg.InitialDirectory = System.IO.Path.GetDirectoryName(wizardData.Config.TemplateFileName);
				dlg.FileName = System.IO.Path.GetFileName(wizardData.Config.TemplateFileName);
			}
			else
			{
				var sigmaPath = SigmaConnector.ApplicationPath;
				if (!string.IsNullOrEmpty(sigmaPath))
				{
					dlg.InitialDirectory = sigmaPath + "\\configurations\\templates";
				}
			}
			dlg.Title = "Specify Sigma Template File";
			dlg.CheckFileExists = true;
			dlg.AddExtension = true;
			dlg.DefaultExt = ".sit";
			dlg.Filter = "Sigma files (*.sig;*.sit)|*.sig;*.sit";
			var result = dlg.ShowDialog();
			if (result == true)
			{
				wizardData.Config.TemplateFileName = dlg.FileName;
				this.templateFileName.Text = dlg.FileName;
			}
		}

		private void NextButton_Click(object sender, RoutedEventArgs e)
		{
			var page = new WizardPage3((WizardData)this.DataContext);
			this.NavigationService.Navigate(page);
		}
	}
}
