using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.IO;
using System.Reflection;
using AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration;

namespace AlviRia.Sigma.Integrations.Revit2026.SigmaWizard
{
    /// <summary>
    /// Page 5 of the quick setup wizard.
    /// Display summary and save the configuration.
    /// </summary>
    public partial class WizardPage5 : Page
    {
        /// <summary>
        /// Zero means the bullet rows have not been measured yet; once it is set,
        /// OnRenderSizeChanged stops resizing.
        /// </summary>
        private double _bulletHeight = 0;

        /// <summary>
        /// Constructor.
        /// </summary>
        public WizardPage5(WizardData wizardData)
        {
            InitializeComponent();

            this.DataContext = wizardData;

            string codeBase = Assembly.GetExecutingAssembly().Location;
            // The image is loaded from an Images folder next to the plugin assembly on disk, not
            // from a packed resource.
            imgCorrect.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(System.IO.Path.GetDirectoryName(codeBase) + @"\Images\Correct.png", UriKind.Absolute));
        }

        /// <summary>
        /// Summarize quick setup wizard.
        /// </summary>
        /// <param name="sender">object that sent this event</param>
        /// <param name="e">event arguments</param>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Remove any previously displayed summary
            RemovePreviousSummary();

            // Print summary to screen
            AddSummary();
        }

        /// <summary>
        /// Remove any previously displayed summary bullets
        /// </summary>
        private void RemovePreviousSummary()
        {
            // Loaded can fire again after navigating back, so old bullets are cleared first to
            // avoid showing them twice.
            if (this.gridBullets.RowDefinitions.Count > 0)
            {
                try
                {
                    // Any exception while clearing is swallowed, so the new summary is still
                    // added.
                    gridBullets.Children.RemoveRange(0, gridBullets.Children.Count);
                    gridBullets.RowDefinitions.Clear();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Print summary of the quick setup to the screen.
        /// </summary>
        private void AddSummary()
        {
            WizardData wizardData = (WizardData)this.DataContext;

            // Scope
            if (wizardData.Scope == WizardScope.AllElements)
                AddRow("All elements in model are selected");
            else
                AddRow(String.Format("Selected elements: {0}", wizardData.CategoriesStructureToString));

            // Default Sigma template file
            if (wizardData.UseTemplate)
            {
                AddRow(String.Format("Use Sigma template file: {0}", wizardData.Config.TemplateFileName));
            }

            // Cost breakdown structure (CBS)
            StringBuilder sb = new StringBuilder();
            // The CBS text always gets a row, and that row is empty when no levels are defined.
            foreach (GroupByParameter param in wizardData.Config.CostBreakdownStructure)
            {
                if (param.ParameterType == GroupByParameterType.Undefined)
                    continue;

                // Only the first level gets the prefix; each later one is joined with a comma.
                if (sb.Length == 0)
                    sb.Append("Use this CBS: ");
                else
                    sb.Append(", ");

                switch (param.ParameterType)
                {
                    case GroupByParameterType.NamedParameter:
                        sb.Append(param.Value);
                        break;
                    default:
                        // Built-in grouping types have no name, so the enum name is shown instead.
                        sb.Append(param.ParameterType);
                        break;
                }
            }
            AddRow(sb.ToString());

            // Guid Parameters
            AddCostReferenceParam("5D Reference Type parameter", wizardData.Config.ObjectTypeCostReferenceParameter);
            AddCostReferenceParam("5D Reference Instance parameter", wizardData.Config.ElementCostReferenceParameter);

            // Library name
            if (!String.IsNullOrEmpty(wizardData.Config.LibraryFileName))
            {
                AddRow(String.Format("Project library: {0}", wizardData.Config.LibraryFileName));
            }

            // Adjust size of last page if we need to fit a new summary bullet
            WizardDialogBox dialogBox = this.Parent as WizardDialogBox;
            if (dialogBox != null)
            {
                // This is a first guess from the row count; OnRenderSizeChanged corrects it once
                // the rows have real heights.
                dialogBox.AdjustHeight(272 + this.gridBullets.RowDefinitions.Count * 32, dialogBox.MinHeight - 400);
            }
        }

        /// <summary>
        /// The Rendering pipeline is asynchronous so items may not be measured upon page load.
        /// WPF doesn't provide a way to know when this step is completed so we have to work around that.
        /// This particular override will make sure we do not get stuck without knowing the bullet height.
        /// </summary>
        /// <param name="sizeInfo"></param>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // More than one row is needed, and the height is added up only once, because
            // _bulletHeight is never reset.
            if (this._bulletHeight == 0 && this.gridBullets.RowDefinitions.Count > 1)
            {
                WizardDialogBox dialogBox = this.Parent as WizardDialogBox;
                if (dialogBox != null)
                {
                    foreach (RowDefinition row in this.gridBullets.RowDefinitions)
                    {
                        // Give it several pixels but not more then for 
                        // three lines of text (rendering of 4th line to be determined)
                        this._bulletHeight += Math.Round(row.ActualHeight + (row.ActualHeight/26 * 6));
                    }
                    dialogBox.AdjustHeight(272 + _bulletHeight, dialogBox.MinHeight - 400);
                }
            }
        }

        private void AddCostReferenceParam(string name, GroupByParameter param)
        {
            // A reference parameter with a null or empty value gets no summary row.
            if (param != null && !String.IsNullOrEmpty(param.Value))
            {
                AddRow(String.Format("{0}: {1}", name, param.Value));
            }
        }

        private void AddRow(string text)
        {
            // Add a row to the grid
            RowDefinition row = new RowDefinition();
            // Auto height lets a wrapped line make its row taller, which the later measurement
            // then picks up.
            row.Height = GridLength.Auto;
            this.gridBullets.RowDefinitions.Add(row);
            int rowNumber = this.gridBullets.RowDefinitions.Count - 1;

            // Bullet decorator
            System.Windows.Controls.Primitives.BulletDecorator bd = new System.Windows.Controls.Primitives.BulletDecorator();
            bd.Margin = new Thickness(0, 5, 0, 5);

            // Ellipse as a bullet
            Ellipse ellipse = new Ellipse();
            ellipse.Margin = new Thickness(5, 0, 5, 0);
            ellipse.Height = 4;
            ellipse.Width = 4;
            ellipse.Fill = Brushes.Black;
            bd.Bullet = ellipse;

            // Sentence
            TextBlock tb = new TextBlock();
            tb.Text = text;
            tb.Margin = new Thickness(10, 0, 0, 0);
            tb.TextWrapping = TextWrapping.Wrap;
            bd.Child = tb;

            // Add to the grid
            bd.SetValue(Grid.RowProperty, rowNumber);
            // Each bullet sits in its own row, so the number of rows equals the number of summary
            // lines.
            gridBullets.Children.Add(bd);
        }

        /// <summary>
        /// Close the wizard.
        /// </summary>
        /// <param name="sender">object that sent this event</param>
        /// <param name="e">event arguments</param>
        private void finishButton_Click(object sender, RoutedEventArgs e)
        {
            WizardDialogBox dialogBox = this.Parent as WizardDialogBox;
            if (dialogBox != null)
            {
                // The wizard finished: WizardCommand builds the project library only for Completed.
                ((WizardData)this.DataContext).Result = WizardResult.Completed;
                // Setting DialogResult to true tells the caller that the wizard finished rather
                // than being cancelled.
                dialogBox.DialogResult = true;
                dialogBox.Close();
            }
        }
    }
}
