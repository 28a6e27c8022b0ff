/*
 * Lists the collected settings as bulleted rows: scope, template, cost breakdown structure, cost
 * reference parameters and project library. Each load clears the previous bullets before adding
 * new ones, then sizes the host WizardDialogBox from a per-row estimate. The first render with
 * more than one row resizes the window again using measured row heights. Finish sets the dialog
 * result to true and closes the host window.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using AlviRia.Sigma.Integrations.Revit2023.ExportConfiguration;

namespace AlviRia.Sigma.Integrations.Revit2023.SigmaWizard
{
	/// <summary>
	/// Interaction logic for WizardPage5.xaml
	/// </summary>
	public partial class WizardPage5
	{
		/// <summary>
		/// Sum of the measured row heights. Zero means the measured resize has not run yet; once
		/// the sum is non-zero, the resize is not repeated for this page instance.
		/// </summary>
		private double _bulletHeight;

		public WizardPage5(WizardData wizardData)
		{
			this.InitializeComponent();

			this.DataContext = wizardData;
			var path = Assembly.GetExecutingAssembly().Location;
			this.imgCorrect.Source = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(path) + "\\Images\\Correct.png", UriKind.Absolute));
		}

		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
			this.RemovePreviousSummary();
			this.AddSummary();
		}

		/// <summary>
		/// Empties the grid so that each load builds the summary from nothing.
		/// </summary>
		private void RemovePreviousSummary()
		{
			if (this.gridBullets.RowDefinitions.Count > 0)
			{
				try
				{
					this.gridBullets.Children.RemoveRange(0, this.gridBullets.Children.Count);
					this.gridBullets.RowDefinitions.Clear();
				}
				catch (Exception)
				{ 
				}
			}
		}

		private void AddSummary()
		{
			var wizardData = (WizardData)this.DataContext;
			if (wizardData.Scope == WizardScope.AllElements)
			{
				this.AddRow("All elements in model are selected");
			}
			else
			{
				this.AddRow($"Selected elements: {wizardData.CategoriesStructureToString}");
			}
			if (wizardData.UseTemplate)
			{
				this.AddRow($"Use Sigma template file: {wizardData.Config.TemplateFileName}");
			}

			// CBS
			var cbsStringBuilder = new StringBuilder();
			// Joins entries whose type is not None after the prefix "Use this CBS: ". Type and
			// NamedParameter entries print their Value, and other types print the enum name. For
			// example, a Type entry valued Wall followed by a NamedParameter valued Phase gives
			// "Use this CBS: Wall, Phase".
			foreach (GroupByParameter param in wizardData.Config.CostBreakdownStructure)
			{
				if (param.ParameterType == GroupByParameterType.None)
				{
					continue;
				}
				if (cbsStringBuilder.Length == 0)
				{
					cbsStringBuilder.Append("Use this CBS: ");
				}
				else
				{
					cbsStringBuilder.Append(", ");
				}
				switch (param.ParameterType)
				{
					case GroupByParameterType.Type:
					case GroupByParameterType.NamedParameter:
						cbsStringBuilder.Append(param.Value);
						break;
					default:
						cbsStringBuilder.Append(param.ParameterType);
						break;
				}
			}
			// If there are no entries, the text is empty but a bullet row is still added.
			this.AddRow(cbsStringBuilder.ToString());

			// cost references
			this.AddCostReferenceParam("5D Reference Type parameter", wizardData.Config.ObjectTypeCostReferenceParameter);
			this.AddCostReferenceParam("5D Reference Instance parameter", wizardData.Config.ElementCostReferenceParameter);
			
			if (!string.IsNullOrEmpty(wizardData.Config.LibraryFileName))
			{
				this.AddRow($"Project library: {wizardData.Config.LibraryFileName}");
			}

			var window = this.Parent as WizardDialogBox;
			if (window != null)
			{
				// This first estimate allows 32 per row, so 6 rows give 464. OnRenderSizeChanged
				// later replaces it using measured heights.
				window.AdjustHeight(272 + this.gridBullets.RowDefinitions.Count * 32, window.MinHeight - 400);
			}
		}

		protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
		{
			base.OnRenderSizeChanged(sizeInfo);
			if (this._bulletHeight == 0 && this.gridBullets.RowDefinitions.Count > 1)
			{
				var window = this.Parent as WizardDialogBox;
				if (window != null)
				{
					foreach (var rd in this.gridBullets.RowDefinitions)
					{
						// Each measured height is scaled by 32/26 and rounded, so a 26-pixel row
						// counts as 26 + 26 / 26 * 6 = 32, matching the per-row estimate in
						// AddSummary.
						this._bulletHeight += Math.Round(rd.ActualHeight + rd.ActualHeight / 26.0 * 6);
					}
					window.AdjustHeight(272 + this._bulletHeight, window.MinHeight - 400);
				}
			}
		}

		private void AddCostReferenceParam(string name, GroupByParameter param)
		{
			// Parameters that are null or have an empty value add no bullet.
			if (param != null && !string.IsNullOrEmpty(param.Value))
			{
				this.AddRow($"{name}: {param.Value}");
			}
		}

		/// <summary>
		/// Appends an Auto-height row holding a bullet decorator: a 4 by 4 black dot beside a
		/// wrapping text block, with a margin of 5 above and below.
		/// </summary>
		private void AddRow(string text)
		{
			var tr = new RowDefinition
			{
				Height = GridLength.Auto
			};
			this.gridBullets.RowDefinitions.Add(tr);
			var row = this.gridBullets.RowDefinitions.Count - 1;
			var dec = new BulletDecorator
			{
				Margin = new Thickness(0, 5, 0, 5)
			};
			var ellipse = new Ellipse
			{
				Margin = new Thickness(5, 0, 5, 0),
				Height = 4,
				Width = 4,
				Fill = Brushes.Black
			};
			dec.Bullet = ellipse;
			var tb = new TextBlock
			{
				Text = text,
				Margin = new Thickness(10, 0, 0, 0),
				TextWrapping = System.Windows.TextWrapping.Wrap
			};
			dec.Child = tb;
			dec.SetValue(Grid.RowProperty, row);

			this.gridBullets.Children.Add(dec);
		}

		/// <summary>
		/// Setting DialogResult to true marks the wizard as completed for whoever showed the window
		/// as a dialog.
		/// </summary>
		private void FinishButton_Click(object sender, RoutedEventArgs e)
		{
			var window = this.Parent as WizardDialogBox;
			if (window != null)
			{
				window.DialogResult = true;
				window.Close();
			}
		}
	}
}
