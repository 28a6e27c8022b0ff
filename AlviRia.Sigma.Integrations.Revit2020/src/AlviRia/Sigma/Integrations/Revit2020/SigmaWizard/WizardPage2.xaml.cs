using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;
using System.IO;

using Microsoft.Win32;
using AlviRia.Sigma.Connector;
using AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration;

namespace AlviRia.Sigma.Integrations.Revit2026.SigmaWizard
{
    /// <summary>
    /// Page 2 of the quick setup wizard.
    /// Select default 5D Sigma template
    /// and cost breakdown structure.
    /// </summary>
    public partial class WizardPage2 : Page
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="wizardData"></param>
        public WizardPage2(WizardData wizardData)
        {
            // The page is rebuilt from the shared WizardData each time it is constructed, so the
            // template path shown here comes from Config rather than from the page.
            InitializeComponent();

            this.DataContext = wizardData;

            // Display back to the user previously set template name (if any)
            templateFileName.Text = wizardData.Config.TemplateFileName;
        }

        /// <summary>
        /// Load configuration settings into the drop-down control list boxes.
        /// </summary>
        /// <param name="sender">object that sent this event</param>
        /// <param name="e">event arguments</param>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the user navigates back to this page, so the grid is
            // rebuilt from Config each time rather than only once.
            LoadGridFromConfig();
        }

        /// <summary>
        /// Update configuration parameters with user selections.
        /// </summary>
        /// <param name="sender">object that sent this event</param>
        /// <param name="e">event arguments</param>
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // Leaving the page, forward or back, writes the grid into Config, so later pages and a
            // return visit see the current choices.
            UpdateConfigFromGrid();
        }

        /// <summary>
        /// Load configuration settings from Config into the drop-down control list boxes
        /// </summary>
        private void LoadGridFromConfig()
        {
            // Every page shares the one WizardData passed in its constructor, so DataContext must
            // hold it before Loaded fires.
            WizardData wizardData = (WizardData)this.DataContext;

            // 5D Level 1 (Group By [something] 1st)
            cmbGroupBy0.Items.Clear();
            // Row 0 is declared in the XAML and never removed, so only its items are refreshed
            // here, not the control itself.
            wizardData.PopulateDropDown(cmbGroupBy0, false, true, wizardData.RevitProjectParameters);

            // Additional CBS levels
            int row = 0;
            // Entries with an Undefined type are skipped without advancing row, so the grid holds
            // only valid levels, packed from the top.
            foreach (GroupByParameter param in wizardData.Config.CostBreakdownStructure)
            {
                // Sanitize input: since we may have loaded the CBS from an old version of .xml
                if (param.ParameterType == GroupByParameterType.Undefined)
                    continue;

                // Add new rows as necessary
                if (row >= this.gridCBS.RowDefinitions.Count)
                    AddGroupByRow(false);

                // A new row is added only when the last combo box has a selection, so this lookup
                // can find no combo box here, and the cast then gives null.
                ComboBox cmb = GetControlFromPosition(1, row) as ComboBox;
                if (cmb != null)
                    wizardData.SetDropDownFromParameter(cmb, param);

                // row counts the valid levels placed so far, which sets how many grid rows are
                // kept below.
                row++;
            }

            // Delete spare additional CBS levels if there are any
            for (int extraRow = this.gridCBS.RowDefinitions.Count; extraRow > Math.Max(row, 1); extraRow--)
            {
                // The dummy sender is a Hyperlink tagged past the last row, so deleteLink_Click
                // removes the last row each time; row 0 from the XAML is always kept.
                deleteLink_Click(new Hyperlink { Tag = extraRow }, null); // pass a dummy parameter
            }

            // Always display an extra empty row for the user to fill in
            AddGroupByRow(false);

            // Adjust size of the wnidow, if we have new rows
            WizardDialogBox dialogBox = this.Parent as WizardDialogBox;
            // Parent is a WizardDialogBox only when the page is hosted directly in one; otherwise
            // no resize happens.
            if (dialogBox != null)
            {
                // The height is 272 plus 32 per CBS row; with 3 rows that gives 272 + 96 = 368.
                dialogBox.AdjustHeight(272 + this.gridCBS.RowDefinitions.Count * 32, dialogBox.MinHeight - 400);
            }
        }

        /// <summary>
        /// Update configuration parameters with user selections from the screen
        /// </summary>
        private void UpdateConfigFromGrid()
        {
            // Config is cleared and rebuilt from the rows in order, so the order on screen becomes
            // the CBS level order.
            WizardData wizardData = (WizardData)this.DataContext;

            // CBS
            wizardData.Config.CostBreakdownStructure.Clear();
            for (int row = 0; row < gridCBS.RowDefinitions.Count; row++)
            {
                // Every row from 0 up to Count - 1 holds a combo box in column 1, so the lookup is
                // expected to succeed.
                ComboBox cmb = GetControlFromPosition(1, row) as ComboBox;
                if (cmb != null)
                {
                    // The level is parsed from the combo box text, so typed names and picked items
                    // are handled the same way.
                    GroupByParameter param = new GroupByParameter(cmb.Text);
                    // The trailing empty row always parses as Undefined, so it never reaches
                    // Config.
                    if (param.ParameterType != GroupByParameterType.Undefined) // e.g. an empty string
                        wizardData.Config.CostBreakdownStructure.Add(param);
                }
            }
        }

        /// <summary>
        /// Get a control in the grid for modifying dynamically
        /// </summary>
        /// <param name="col">Column</param>
        /// <param name="row">Row</param>
        /// <returns>Control (from top-most views)</returns>
        private UIElement GetControlFromPosition(int col, int row)
        {
            // Ignore overlapping items by using First
            return gridCBS.Children.Cast<UIElement>().First(e => Grid.GetColumn(e) == col && Grid.GetRow(e) == row);
        }

        /// <summary>
        /// Add a new 'Group by' row hierarchy level to cost breakdown structure.
        /// </summary>
        private void AddGroupByRow(bool adjustWindowHeight)
        {
            // First throws if no element sits at this cell, so every grid row must carry a control
            // in column 1.
            ComboBox lastComboBox = GetControlFromPosition(1, gridCBS.RowDefinitions.Count - 1) as ComboBox; // last row

            // Only add a new row if this one has a selection
            if (lastComboBox != null && (lastComboBox.SelectedIndex >= 0 || lastComboBox.Text.Length > 0))
            {
                // Nothing is added while the last row is still empty, so repeated key presses or
                // selections leave at most one blank row at the bottom.
                WizardData wizardData = (WizardData)this.DataContext;

                // New empty row
                this.gridCBS.RowDefinitions.Add(new RowDefinition());
                // newRow is the index just added, so it is also the number used in the control
                // names and in the link Tag.
                int newRow = this.gridCBS.RowDefinitions.Count - 1;

                // 'Then by' label
                Label label = new Label();
                label.Content = "Then by:";
                label.Margin = lblGroupBy.Margin;
                label.SetValue(Grid.ColumnProperty, 0);
                label.SetValue(Grid.RowProperty, newRow);
                this.gridCBS.Children.Add(label);

                // ComboBox for selectly nth level CBS
                ComboBox cmb = new ComboBox();
                // The name holds the row it was created for; it is not renumbered when rows are
                // deleted and shifted.
                cmb.Name = string.Format("cmbGroupBy{0}", newRow);
                // New rows copy their size, margin, editability and handlers from row 0, so every
                // level behaves like the first.
                wizardData.PopulateDropDown(cmb, false, true, wizardData.RevitProjectParameters);
                cmb.Width = cmbGroupBy0.Width;
                cmb.Margin = cmbGroupBy0.Margin;
                cmb.IsEditable = cmbGroupBy0.IsEditable;
                cmb.SelectionChanged += cmbGroupBy0_SelectionChanged;
                cmb.KeyUp += cmbGroupBy0_KeyUp;
                cmb.SetValue(Grid.ColumnProperty, 1);
                cmb.SetValue(Grid.RowProperty, newRow);
                this.gridCBS.Children.Add(cmb);

                // 'Delete' link for deleting this CBS level
                Label deleteLabel = new Label();
                Run run = new Run("Delete");
                Hyperlink link = new Hyperlink(run);
                link.Click += deleteLink_Click;
                // The Tag holds this row's index; deleteLink_Click reads it back to find which row
                // to delete.
                link.Tag = newRow;
                deleteLabel.Name = string.Format("lnkDelete{0}", newRow);
                deleteLabel.Content = link;
                deleteLabel.Margin = lblGroupBy.Margin;
                deleteLabel.SetValue(Grid.ColumnProperty, 2);
                deleteLabel.SetValue(Grid.RowProperty, newRow);
                this.gridCBS.Children.Add(deleteLabel);

                // Adjust size of the wnidow, if we have new rows
                if (adjustWindowHeight)
                {
                    // This also runs when AddGroupByRow(false) adds nothing, for example from
                    // LoadGridFromConfig.
                    AdjustWindowHeight(0);
                }
            }
        }

        /// <summary>
        /// Adjust size of the wnidow, if we have new rows
        /// </summary>
        /// <param name="shrink">decrease height by this amount</param>
        private void AdjustWindowHeight(double shrink)
        {
            WizardDialogBox dialogBox = this.Parent as WizardDialogBox;
            if (dialogBox != null)
            {
                // This uses the same formula as LoadGridFromConfig: 272 plus 32 per CBS row.
                dialogBox.AdjustHeight(272 + this.gridCBS.RowDefinitions.Count * 32, shrink);
            }
        }

        /// <summary>
        /// Create an additional group by level when key is pressed
        /// </summary>
        /// <param name="sender">object that sent this event</param>
        /// <param name="e">event arguments</param>
        private void cmbGroupBy0_KeyUp(object sender, KeyEventArgs e)
        {
            // Each key press in a level may open a new blank row, once that level has text.
            AddGroupByRow(true);
        }

        /// <summary>
        /// Create an additional group by level when an item is made from drop-down list
        /// </summary>
        /// <param name="sender">object that sent this event</param>
        /// <param name="e">event arguments</param>
        private void cmbGroupBy0_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Picking a value gives the level a SelectedIndex, which lets a new blank row be added
            // below it.
            AddGroupByRow(true);
        }

        /// <summary>
        /// Delete a cost breakdown structure line when user requests it
        /// </summary>
        /// <param name="sender">Link object</param>
        /// <param name="e">event arguments</param>
        private void deleteLink_Click(object sender, RoutedEventArgs e)
        {
            Hyperlink link = sender as Hyperlink;
            if (link != null)
            {
                // Tag is set to an int in AddGroupByRow; any other type would make this cast
                // throw.
                int row = (int)link.Tag;

                // Cannot remove the last row
                if (row == this.gridCBS.RowDefinitions.Count - 1)
                    return;

                // Shift all rows up
                for (int copyRow = row; copyRow < gridCBS.RowDefinitions.Count - 1; copyRow++)
                {
                    // Deleting works by shifting text: each row takes the next row's text, and
                    // then the last three children are removed.
                    ComboBox cmbThis = GetControlFromPosition(1, copyRow) as ComboBox;
                    ComboBox cmbNext = GetControlFromPosition(1, copyRow + 1) as ComboBox;
                    if (cmbThis != null && cmbNext != null)
                        cmbThis.Text = cmbNext.Text;
                }

                // Remove last row
                try
                {
                    // This assumes each added row put exactly three children at the end of
                    // Children: label, combo box and link.
                    gridCBS.Children.RemoveRange(gridCBS.Children.Count - 3, 3);
                    // Any exception from the two removals is caught and dropped, so a failed
                    // removal leaves the grid as it was.
                    gridCBS.RowDefinitions.RemoveAt(gridCBS.RowDefinitions.Count - 1);

                    // Adjust size of the wnidow, if we have new rows
                    if (e != null)
                        AdjustWindowHeight(32);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Check use of template setting with user.
        /// </summary>
        /// <param name="sender">button object that sent this event</param>
        /// <param name="e">event arguments</param>
        private void chkUseTemplate_Checked(object sender, RoutedEventArgs e)
        {
            // Checking the box with no template already set opens the file picker right away.
            WizardData wizardData = (WizardData)this.DataContext;

            // Ask user to specify new template file if one is not specified
            if (String.IsNullOrEmpty(wizardData.Config.TemplateFileName))
            {
                // Passing this handler's sender and e along works because the picker never reads
                // them.
                templateFilenameButton_Click(sender, e);
            }
        }

        /// <summary>
        /// Suggest user to specify name of default 5D Sigma .sit template file.
        /// </summary>
        /// <param name="sender">button object that sent this event</param>
        /// <param name="e">event arguments</param>
        private void templateFilenameButton_Click(object sender, RoutedEventArgs e)
        {
            // A template already chosen is where the dialog starts; otherwise it starts in the
            // templates folder under the application path.
            WizardData wizardData = (WizardData)this.DataContext;

            // Prompt the user to select a Sigma template file to use
            OpenFileDialog fileDialog = new OpenFileDialog();

            // Set preferred location to where customer keeps their templates:
            // either previously used template or
            // default installation folder under \configurations\templates
            if (!String.IsNullOrEmpty(wizardData.Config.TemplateFileName))
            {
                // Path.GetDirectoryName returns null for a bare file name, which leaves the
                // dialog's default folder in place.
                fileDialog.InitialDirectory = Path.GetDirectoryName(wizardData.Config.TemplateFileName);
                fileDialog.FileName = Path.GetFileName(wizardData.Config.TemplateFileName);
            }
            else
            {
                string sigmaDatabaseConfigPath = SigmaConnector.ApplicationPath;

                if (!String.IsNullOrEmpty(sigmaDatabaseConfigPath))
                {
                    fileDialog.InitialDirectory = sigmaDatabaseConfigPath + @"\" + "configurations\\templates";
                }
            }

            fileDialog.Title = "Specify Sigma Template File";
            fileDialog.CheckFileExists = true;
            fileDialog.AddExtension = true;
            fileDialog.DefaultExt = ".sit";
            fileDialog.Filter = "Sigma files (*.sig;*.sit)|*.sig;*.sit";
            // Cancelling the dialog leaves both Config and the text box unchanged.
            if (fileDialog.ShowDialog() == true)
            {
                wizardData.Config.TemplateFileName = fileDialog.FileName;
                templateFileName.Text = fileDialog.FileName;
            }
        }

        /// <summary>
        /// Proceed to selecting the cost reference parameters.
        /// </summary>
        /// <param name="sender">button object that sent this event</param>
        /// <param name="e">event arguments</param>
        private void nextButton_Click(object sender, RoutedEventArgs e)
        {
            // On to the next page
            WizardPage3 wizardPage3 = new WizardPage3((WizardData)this.DataContext);
            // Navigating away fires Unloaded, which saves the CBS into Config before WizardPage3
            // reads it.
            this.NavigationService.Navigate(wizardPage3);
        }
    }
}
