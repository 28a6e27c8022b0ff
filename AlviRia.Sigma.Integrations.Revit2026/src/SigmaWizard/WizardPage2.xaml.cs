/*
 * Edits the cost breakdown structure, an ordered list of group-by parameters, as a grid whose rows
 * each hold a label, an editable combo box and, for rows added in code, a Delete link. The page
 * also picks the template file. On load the grid is rebuilt from the config, surplus rows are
 * removed and one spare row is added. On unload the config list is rebuilt from the combo texts. A
 * new row appears only when the last combo has content, and adds and deletes resize the parent
 * wizard dialog.
 */
using System;
using System.Linq;
using System.Windows; // RoutedEventArgs etc
using AlviRia.Sigma.Integrations.Revit2026;
using AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration;
using Microsoft.Win32;

using System.Windows.Controls;
using AlviRia.Sigma.Connector;
using System.Windows.Documents;
using System.IO;
using ComboBox = System.Windows.Controls.ComboBox;
using System.Windows.Input;

namespace AlviRia.Sigma.Integrations.Revit2026.SigmaWizard
{
    /// <summary>
    /// Interaction logic for WizardPage2.xaml
    /// </summary>
    public partial class WizardPage2 : Page
    {

        public WizardPage2(WizardData wizardData)
        {
            InitializeComponent();
            this.DataContext = wizardData;
            // templateFileName cant belong in wizardData as it is the one being Updated along with the BindingSource
            templateFileName.Text = wizardData.Config.TemplateFileName;
        }
        private void Page_Loaded(System.Object sender, RoutedEventArgs e)
        {
            LoadGridFromConfig();
        }

        private void Page_Unloaded(System.Object sender, RoutedEventArgs e)
        {
            // This runs when the page leaves, for example after Next navigates away, so the grid
            // is saved to the config then and not on each edit.
            UpdateConfigFromGrid();
        }

        private void LoadGridFromConfig()
        {
            WizardData wizardData = (WizardData)this.DataContext;
            // Row 0's combo comes from the XAML and survives between loads, so it is cleared
            // before PopulateDropDown refills it.
            cmbGroupBy0.Items.Clear();
            wizardData.PopulateDropDown(cmbGroupBy0, allowNone: false, allowEdit: true, parameters: wizardData.RevitProjectParameters);                        
            int row = 0;
            // Undefined entries are skipped, so rows count only defined parameters; for example,
            // three defined entries fill rows 0, 1 and 2.
            foreach (GroupByParameter groupBy in wizardData.Config.CostBreakdownStructure)
            {
                if (groupBy.ParameterType != GroupByParameterType.Undefined)
                {   // At least row 1 is populated to facilitate addition of new records
                    if (row >= gridCBS.RowDefinitions.Count)
                    {
                        // AddGroupByRow adds a row only when the last combo has a selection or
                        // text, so this relies on the previous row having been filled on the prior
                        // pass. No resize happens here because one resize is done at the end.
                        AddGroupByRow(adjustWindowHeight: false);
                    }
                    // Column 1 of each row holds the combo box, with the label in column 0 and the
                    // Delete link in column 2.
                    if (GetControlFromPosition(1, row) is ComboBox dynamicCmbGroupBy)
                    {
                        wizardData.SetDropDownFromParameter(dynamicCmbGroupBy, groupBy);
                    }
                    row++;
                }
            }
            // Delete unused rows
            for (int i = gridCBS.RowDefinitions.Count - 1; i >= row && i > 0; i -= 1)
            {
                // DeleteLink_Click only acts on a Hyperlink sender, so a Hyperlink tagged with the
                // row is passed; rows beyond the loaded ones are removed, the fixed first row stays.
                var fakeLabel = new Hyperlink();
                fakeLabel.Tag = i;
                // With a null event argument, DeleteLink_Click skips its own resize. Deleting from
                // the highest row down means each call only drops the last row, so nothing is
                // shifted.
                DeleteLink_Click(fakeLabel, null);
            }
            // finally add another grid row for next grouping by
            AddGroupByRow(adjustWindowHeight: false);
            // Page is cut off, adjustWindow to make sure user can add new records
            if (this.Parent is WizardDialogBox wizardParent)
            {
                // The minimum height is 272 plus 32 per row, so 3 rows give 368.
                wizardParent.AdjustHeight(272 + (gridCBS.RowDefinitions.Count * 32), wizardParent.MinHeight - 400d);
            }
        }

        private void UpdateConfigFromGrid()
        {
            WizardData wizardData = (WizardData)this.DataContext;
            // The list is rebuilt from scratch, so deleted rows vanish from the config and the
            // order follows the grid rows.
            wizardData.Config.CostBreakdownStructure.Clear();
            for (int i = 0, loopTo = gridCBS.RowDefinitions.Count - 1; i <= loopTo; i++)
            {
                if (GetControlFromPosition(1, i) is ComboBox dynamicCmbGroupBy)
                {
                    var loadValue = new GroupByParameter(dynamicCmbGroupBy.Text);
                    // Texts that GroupByParameter parses as Undefined are dropped rather than
                    // stored.
                    if (loadValue.ParameterType != GroupByParameterType.Undefined)
                    {
                        wizardData.Config.CostBreakdownStructure.Add(loadValue);
                    }
                }
            }
        }

        private UIElement GetControlFromPosition(int col, int row)
        {
            // This returns the first child placed at the given column and row. First throws
            // InvalidOperationException when no child sits in that cell, so callers must pass an
            // existing row.
            return gridCBS.Children.Cast<UIElement>().First(e => Grid.GetColumn(e) == col && Grid.GetRow(e) == row);
        }

        private void AddGroupByRow(bool adjustWindowHeight)
        {
            // Only the last row is checked, so the grid keeps at most one empty trailing row, and
            // events from earlier rows add nothing while that spare row is still empty.
            if (GetControlFromPosition(1, (gridCBS.RowDefinitions.Count - 1)) is ComboBox lastComboBox)
            {
                if (lastComboBox.SelectedIndex >= 0 || lastComboBox.Text.Length > 0)
                {
                    WizardData wizardData = (WizardData)this.DataContext;
                    gridCBS.RowDefinitions.Add(new RowDefinition());
                    // Add Label
                    var row = (gridCBS.RowDefinitions.Count - 1);                    
                    // The label copies lblGroupBy's margin, and the combo below copies
                    // cmbGroupBy0's size and settings, so added rows line up with row 0.
                    var label = new Label()
                    {
                        Content = "Then by:",
                        Margin = this.lblGroupBy.Margin
                    };
                        label.SetValue(Grid.ColumnProperty, 0);
                        label.SetValue(Grid.RowProperty, row);
                        gridCBS.Children.Add(label);                  

                    // Add combobox
                    var cmbGroupBy = new ComboBox()
                    {
                        Name = $"cmbGroupBy{row}"
                    };
                    wizardData.PopulateDropDown(cmbGroupBy, allowNone: false, allowEdit: true, parameters: wizardData.RevitProjectParameters);
                    cmbGroupBy.Width = this.cmbGroupBy0.Width;
                    cmbGroupBy.Margin = this.cmbGroupBy0.Margin;
                    cmbGroupBy.IsEditable = this.cmbGroupBy0.IsEditable;
                    // Hooking the same handlers as row 0 means that filling this new row spawns
                    // the next spare row.
                    cmbGroupBy.SelectionChanged += CmbGroupBy0_SelectionChanged;
                    cmbGroupBy.KeyUp += CmbGroupBy0_KeyUp;
                    cmbGroupBy.SetValue(Grid.ColumnProperty, 1);
                    cmbGroupBy.SetValue(Grid.RowProperty, row);
                    gridCBS.Children.Add(cmbGroupBy);

                    // Add Delete Link
                    var deleteLink = new Label();
                    var deleteLink2 = new Hyperlink(new Run("Delete"));
                    deleteLink2.Click += DeleteLink_Click;
                    // The Tag carries the row index, which DeleteLink_Click reads with an int
                    // cast.
                    deleteLink2.Tag = row;
                    deleteLink.Name = $"lnkDelete{row}";
                    deleteLink.Content = deleteLink2;
                    deleteLink.Margin = this.lblGroupBy.Margin;
                    deleteLink.SetValue(Grid.ColumnProperty, 2);
                    deleteLink.SetValue(Grid.RowProperty, row);
                    // Children are appended in the order label, combo, link, and these are the
                    // three that DeleteLink_Click removes from the end of Children.
                    gridCBS.Children.Add(deleteLink);

                    if (adjustWindowHeight)
                        this.AdjustWindowHeight(0d);
                }
            }
        }

        private void AdjustWindowHeight(double shrink)
        {
            // If wizard is cut off expand Window, if being shrink go back down
            if (this.Parent is WizardDialogBox wizardParent)
            {
                // The minimum height grows by 32 per row over a base of 272, so 4 rows need 400.
                // Shrink is 0 after an add and 32 after a user delete.
                wizardParent.AdjustHeight(minHeight:272 + (gridCBS.RowDefinitions.Count * 32), shrink);
            }
        }

        private void CmbGroupBy0_KeyUp(object sender, KeyEventArgs e)
        {
            // This runs on every key release, and AddGroupByRow itself decides whether a row is
            // added.
            this.AddGroupByRow(adjustWindowHeight: true);
        }

        private void CmbGroupBy0_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.AddGroupByRow(adjustWindowHeight: true);
        }

        private void DeleteLink_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Hyperlink deleteLink)
            {
                int row = (int)deleteLink.Tag; // per AddGroupByRow, .Tag contains row number of cmbGroupBy being added
                int start = row;
                // A Tag equal to the row count points past the last row, so nothing is deleted.
                if (start == gridCBS.RowDefinitions.Count)
                    return;

                // move content down one comboBox 
                for (int i = start, loopTo = gridCBS.RowDefinitions.Count - 2; i <= loopTo; i++)
                {
                    // From the clicked row on, each combo takes the text of the one below.
                    // Deleting row 1 of 4 copies row 2 into 1 and row 3 into 2, and then the last
                    // row is dropped.
                    if (GetControlFromPosition(1, i) is ComboBox currentRowCmbGroupBy)
                    {
                        if (GetControlFromPosition(1, i + 1) is ComboBox nextRowCmbGroupBy)
                        {
                            currentRowCmbGroupBy.Text = nextRowCmbGroupBy.Text;
                        }
                    }
                }

                try
                {
                    // This removes the last three children, the label, combo and link appended for
                    // the last row, and its row definition. Any exception is swallowed and the
                    // delete just stops.
                    gridCBS.Children.RemoveRange(gridCBS.Children.Count - 3, 3);
                    gridCBS.RowDefinitions.RemoveAt(gridCBS.RowDefinitions.Count - 1);
                    // A null e marks a call from LoadGridFromConfig, which resizes once itself,
                    // while a user click shrinks the window by one 32-unit row.
                    if (e != null)
                        this.AdjustWindowHeight(32d);
                }
                catch (Exception)
                {
                }
            }
        }

        private void ChkUseTemplate_Checked(object sender, RoutedEventArgs e)
        {
            // The file picker opens right away only if no template is set yet, so checking the box
            // keeps an existing template.
            if (string.IsNullOrEmpty(((WizardData)this.DataContext).Config.TemplateFileName))
            {
                TemplateFilenameButton_Click(sender, e);
            }
        }

        private void TemplateFilenameButton_Click(object sender, RoutedEventArgs e)
        {
            WizardData wizardData = (WizardData)this.DataContext;
            var dlg = new OpenFileDialog
            {
                Title = "Specify Sigma Template File",
                CheckFileExists = true,
                AddExtension = true,
                DefaultExt = ".sit",
                Filter = "Sigma files (*.sig;*.sit)|*.sig;*.sit"
            };
            // An existing template preselects its folder and name. Otherwise the picker starts in
            // configurations\templates under the Sigma application path, when that path is
            // non-empty.
            if (!string.IsNullOrEmpty(wizardData.Config.TemplateFileName))
            {
                dlg.InitialDirectory = Path.GetDirectoryName(wizardData.Config.TemplateFileName);
                dlg.FileName = Path.GetFileName(wizardData.Config.TemplateFileName);
            }
            else
            {
                var sigmaPath = SigmaConnector.ApplicationPath;
                if (!string.IsNullOrEmpty(sigmaPath))
                    dlg.InitialDirectory = sigmaPath + @"\configurations\templates";
            }
            // ShowDialog returns a nullable bool that is true only on OK, so cancelling leaves
            // both the config and the text box unchanged.
            if (dlg.ShowDialog() ?? false)
            {
                wizardData.Config.TemplateFileName = dlg.FileName;
                // The text box is set by hand because it is not updated through the data context,
                // as the constructor's note explains.
                templateFileName.Text = dlg.FileName;
            }
            
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            // The same WizardData goes to page 3, and this page's grid is written back in
            // Page_Unloaded.
            var nextPage = new WizardPage3((WizardData)this.DataContext);
            this.NavigationService.Navigate(nextPage);
        }

    }
}
