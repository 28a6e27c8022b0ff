/*
 * Backs a WPF window that edits how one export object type is grouped. Each row of the grid
 * gridCBS pairs a parameter combo box in column 1 with a semicolon-separated interval text box in
 * column 3, plus a label in column 0 and, for added rows, a Delete link in column 5.
 * LoadGridFromConfig fills the rows from the object's ParameterGroupings. Picking or typing in the
 * last combo box appends a fresh empty row through AddGroupByRow, and DeleteLink_Click shifts
 * later rows up before dropping the last one. Save_OnClick checks each row's intervals against the
 * parameter's data type, then either marks the failing text boxes or writes the groupings back and
 * closes, while AdjustHeight keeps the window height at 32 units per row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using ComboBox = System.Windows.Controls.ComboBox;
using Grid = System.Windows.Controls.Grid;
using Label = System.Windows.Controls.Label;
using TextBox = System.Windows.Controls.TextBox;
using Clipboard = System.Windows.Clipboard;
using Color = System.Windows.Media.Color;
using ComboBoxItem = System.Windows.Controls.ComboBoxItem;
using DataFormats = System.Windows.DataFormats;
using DragDrop = System.Windows.DragDrop;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using Path = System.IO.Path;
using System.Text.RegularExpressions;
using Brushes = System.Windows.Media.Brushes;
using Button = System.Windows.Controls.Button;
using CsvHelper;
using Hyperlink = System.Windows.Documents.Hyperlink;
using ToolTip = System.Windows.Controls.ToolTip;
using AlviRia.Sigma.Integrations.Revit2023.Tasks;
using AlviRia.Sigma.Integrations.Revit2023.Helpers;
using AlviRia.Sigma.Integrations.Revit2023.ExportConfiguration;
using AlviRia.Sigma.Integrations.Revit2023.ParameterConverter.ParameterConverter;
using System.Reflection;
using AlviRia.Sigma.Integrations.Revit2023.ParameterConverter.ViewModels;
using ListView = System.Windows.Controls.ListView;

namespace AlviRia.Sigma.Integrations.Revit2023.Grouping
{
    /// <summary>
    /// Interaction logic for GroupingConfiguration.xaml
    /// </summary>
    public partial class GroupingConfiguration : Window, IDisposable
    {
        /// <summary>
        /// Set from the export object's name before InitializeComponent runs, so it already holds
        /// that value while the XAML content is created.
        /// </summary>
        public string TypeName { get; set; }

        /// <summary>
        /// MinHeight as the XAML sets it, captured once in the constructor; AdjustHeight never
        /// lowers the minimum height below it when shrinking.
        /// </summary>
        readonly double _defaultMinHeight;
        /// <summary>
        /// Source of the rows shown (ParameterGroupings, AvailableGroupingParameters) and also the
        /// object that Save_OnClick writes the result into.
        /// </summary>
        readonly ExportObjectType _exportObjectType;

        internal GroupingConfiguration(ExportObjectType exportObjectType)
        {
            TypeName = exportObjectType.Name;
            
            InitializeComponent();

            // Must come after InitializeComponent, since only then does MinHeight hold the value
            // from the XAML.
            _defaultMinHeight = MinHeight;

            _exportObjectType = exportObjectType;
            Title = _exportObjectType.Name + " - Grouping Configuration";
        }

        /// <summary>
        /// Rebuilds the grid from the current groupings. Grouping n goes to grid row n, reusing
        /// existing rows first and appending rows as needed. It then leaves an empty row at the end
        /// for a new entry and resizes the window.
        /// </summary>
        private void LoadGridFromConfig(object sender, RoutedEventArgs e)
        {
            // Clearing first keeps the parameter list from being appended a second time if this
            // handler runs again.
            cmbGroupBy0.Items.Clear();
            PopulateDropDown(cmbGroupBy0);

            cmbGroupBy0Interval0.Text = "";

            // Grouping rows start at grid row 1, the same first row that Save_OnClick reads.
            var row = 1;
            foreach (var grouping in _exportObjectType.ParameterGroupings)
            {
                if (row >= gridCBS.RowDefinitions.Count)
                {
                    // AddGroupByRow only appends when the current last combo box has a selection
                    // or text, which the previous iteration has just set.
                    AddGroupByRow(false);
                }

                if (GetControlFromPosition(1, row) is ComboBox cmb)
                {
                    // The items are anonymous Text/Value wrappers built by PopulateDropDown, so
                    // the Parameter itself is not among them; when no item is selected, the
                    // fallback below looks for an item whose Value parameter has the same Id.
                    cmb.SelectedItem = grouping.Item1;
                    if (cmb.SelectedItem == null)
                    {
                        foreach (var item in cmb.Items)
                        {
                            // Reads the wrapper's Value property by reflection because the
                            // anonymous type has no name to cast to.
                            if (item.GetType().GetProperty("Value").GetValue(item) is Parameter param &&
                                param.Id.Equals(grouping.Item1.Id))
                            {
                                cmb.SelectedItem = item;
                                break;
                            }
                        }
                    }
                }

                if (GetControlFromPosition(3, row) is TextBox txb)
                {
                    // Intervals are shown joined by "; ". ValidateRowContent strips the spaces and
                    // splits on the semicolons again when saving.
                    txb.Text = string.Join("; ", grouping.Item2);
                }

                row++;
            }

            for (int i = gridCBS.RowDefinitions.Count; i > row; i--)
            {
                DeleteLink_Click(new Label { Tag = i }, null);
            }

            // Appends an empty trailing row if the last row now has a parameter, giving the user a
            // blank row for the next grouping.
            AddGroupByRow(false);

            // Uses the same height formula as AdjustWindowHeight: 336 plus 32 per row. The shrink
            // value MinHeight - 400 lowers the floor to 400, or to the XAML minimum if that is
            // higher. For example, with MinHeight 528 and 4 rows, shrink is 128, the floor becomes
            // 400, and the window is set to 336 + 128 = 464. When MinHeight is already 400 or less
            // the shrink is not positive and the floor stays.
            AdjustHeight((332 + 4)+(gridCBS.RowDefinitions.Count * 32), MinHeight - 400);
        }

        /// <summary>
        /// Appends one grid row (label, parameter combo box, interval text box, Delete link) only
        /// when the current last row's combo box has a selected item or typed text. Because only
        /// the last row is checked, changes in earlier rows add nothing while the last row is
        /// empty.
        /// </summary>
        private void AddGroupByRow(bool adjustWindowHeight)
        {
            if (GetControlFromPosition(1, gridCBS.RowDefinitions.Count - 1) is ComboBox lastCbo)
            {
                if (lastCbo.SelectedIndex >= 0 || lastCbo.Text.Length > 0)
                {
                    gridCBS.RowDefinitions.Add(new RowDefinition());

                    var rowIdx = gridCBS.RowDefinitions.Count - 1;

                    var lblGroupingBy = new Label
                    {
                        Content = "Then by:",
                        Margin = lblGroupBy.Margin
                    };
                    lblGroupingBy.SetValue(Grid.ColumnProperty, 0);
                    lblGroupingBy.SetValue(Grid.RowProperty, rowIdx);
                    gridCBS.Children.Add(lblGroupingBy);
                    
                    // The new combo box and text box copy width, margin, padding and alignment
                    // from the first row's controls, so added rows line up with it.
                    var newCboParameter = new ComboBox
                    {
                        Name = $"cmbGroupBy{rowIdx}",
                        Width = cmbGroupBy0.Width,
                        Margin = cmbGroupBy0.Margin,
                        IsEditable = cmbGroupBy0.IsEditable,
                        Padding = cmbGroupBy0.Padding,
                        VerticalContentAlignment = cmbGroupBy0.VerticalContentAlignment,
                        HorizontalContentAlignment = cmbGroupBy0.HorizontalContentAlignment
                    };
                    PopulateDropDown(newCboParameter);

                    // Wired to the same handlers as the first combo box, so once this row is last,
                    // picking or typing in it appends the next row.
                    newCboParameter.SelectionChanged += CmbGroupBy0_SelectionChanged;
                    newCboParameter.KeyUp += CmbGroupBy0_KeyUp;
                    newCboParameter.SetValue(Grid.ColumnProperty, 1);
                    newCboParameter.SetValue(Grid.RowProperty, rowIdx);

                    gridCBS.Children.Add(newCboParameter);

                    var newTbxInterval = new TextBox
                    {
                        Name = $"cmbGroupBy{rowIdx}Interval{rowIdx}",
                        Width = cmbGroupBy0Interval0.Width,
                        Margin = cmbGroupBy0Interval0.Margin,
                        Padding = cmbGroupBy0Interval0.Padding,
                        VerticalContentAlignment = cmbGroupBy0Interval0.VerticalContentAlignment,
                        HorizontalContentAlignment = cmbGroupBy0Interval0.HorizontalContentAlignment,
                    };
                    newTbxInterval.SetValue(Grid.ColumnProperty, 3);
                    newTbxInterval.SetValue(Grid.RowProperty, rowIdx);

                    gridCBS.Children.Add(newTbxInterval);

                    // The Tag carries the row index that DeleteLink_Click reads back as the
                    // clicked row.
                    var hyperLink_Delete = new Hyperlink(new Run("Delete")){ Tag = rowIdx};
                    var newLblDelete = new Label
                    {
                        Name = $"lnkDelete{rowIdx}",
                        Margin = lblGroupBy.Margin,
                        Content = hyperLink_Delete
                    };
                    hyperLink_Delete.Click += DeleteLink_Click;
                    newLblDelete.SetValue(Grid.ColumnProperty, 5);
                    newLblDelete.SetValue(Grid.RowProperty, rowIdx);
                    // The four children are added in this order at the end of gridCBS.Children.
                    // DeleteLink_Click relies on the last row's controls being the final four
                    // children when it removes them.
                    gridCBS.Children.Add(newLblDelete);

                    // Passed as false while LoadGridFromConfig builds rows, since that method
                    // sizes the window once at the end.
                    if (adjustWindowHeight)
                    {
                        AdjustWindowHeight(0);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first child placed at the given grid column and row, or null when that cell
        /// is empty. Callers test the result with "is", so a missing control or one of another type
        /// is skipped.
        /// </summary>
        private UIElement GetControlFromPosition(int col, int row)
        {
            return gridCBS.Children
                .Cast<UIElement>()
                .FirstOrDefault(e => Grid.GetColumn(e) == col && Grid.GetRow(e) == row);
        }

        /// <summary>
        /// Removes a row's content rather than its own controls. Every later row's combo text and
        /// interval text is copied one row up, then the controls of the last row are deleted. For
        /// rows 1 to 4 with row 2 deleted, row 3's values move to row 2 and row 4's to row 3, then
        /// row 4's controls and row definition are removed.
        /// </summary>
        private void DeleteLink_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Hyperlink hl)
            {
                var rowClicked = (int)hl.Tag;

                // A row index equal to the row count lies past the last row, so there is nothing
                // to remove.
                if (rowClicked == gridCBS.RowDefinitions.Count)
                {
                    return;
                }

                for (var i = rowClicked; i < gridCBS.RowDefinitions.Count - 1; i++)
                {
                    if (GetControlFromPosition(1, i) is ComboBox cEdit)
                    {
                        if (GetControlFromPosition(1, i+1) is ComboBox next) //Check if not null
                        {
                            cEdit.Text = next.Text;
                        }
                    }

                    if (GetControlFromPosition(3, i) is TextBox tEdit)
                    {
                        if (GetControlFromPosition(3, i+1) is TextBox next)
                        {
                            tEdit.Text = next.Text;
                        }
                    }
                }

                try
                {
                    // Removes the last row's label, combo box, text box and Delete link, which
                    // AddGroupByRow added as the final four children.
                    gridCBS.Children.RemoveRange(gridCBS.Children.Count - 4, 4);
                    gridCBS.RowDefinitions.RemoveAt(gridCBS.RowDefinitions.Count - 1);
                    // A null event argument marks a call from code rather than a click; in that
                    // case the window height is left for the caller to set.
                    if (e != null)
                    {
                        // Shrinks by one row's 32 units so AdjustHeight may lower MinHeight to
                        // match the smaller grid.
                        AdjustWindowHeight(32);
                    }


                }
                catch (Exception)
                {
                    // ignored
                }
            }
        }

        /// <summary>
        /// Fills a combo box with every grouping parameter of the export object, sorted by
        /// definition name and labelled with its kind. For example, a number-like parameter named
        /// Length shows as "Length (Number)".
        /// </summary>
        internal void PopulateDropDown(ComboBox cmb)
        {
            foreach (var item in _exportObjectType.AvailableGroupingParameters.OrderBy(v => v.Definition.Name))
            {
                var text = item.Definition.Name;
                var type = item.Definition.GetDataType();
                if (RevitUtilities.IsOfForgeTypeNumberLike(type))
                {
                    text += " (Number)";
                }
                else if (RevitUtilities.IsOfForgeTypeTextLike(type))
                {
                    text += " (Text)";
                }
                else
                {
                    text += " (unknown type)";
                }

                // Each item is an anonymous wrapper. LoadGridFromConfig reads its Value property
                // by reflection, and the SelectedValuePath set below makes SelectedValue return
                // the Parameter for Save_OnClick.
                cmb.Items.Add(new { Text = text, Value = item });
            }

            cmb.DisplayMemberPath = "Text";
            cmb.SelectedValuePath = "Value";
        }

        /// <summary>
        /// Sizes the window to 336 plus 32 per grid row, so 4 row definitions give 336 + 128 = 464;
        /// the minimum height may drop by up to shrink.
        /// </summary>
        private void AdjustWindowHeight(double shrink)
        {
            AdjustHeight(336+ (gridCBS.RowDefinitions.Count * 32), shrink);
        }

        /// <summary>
        /// Sets Height and MinHeight together to newHeight, raised if needed to a floor. The floor
        /// is the current MinHeight, lowered by shrink when shrink is positive but never below the
        /// XAML minimum. Example: MinHeight is 464 with 4 rows, one row is deleted, and shrink is
        /// 32. The floor becomes 432 and the new height is 336 + 96 = 432, so both become 432 if
        /// the XAML minimum is at most 432. Without a positive shrink the minimum height can only
        /// grow.
        /// </summary>
        public void AdjustHeight(double newHeight, double shrink)
        {
            var actualMinHeight = MinHeight;

            if (shrink > 0)
            {
                actualMinHeight -= shrink;

                if (actualMinHeight < _defaultMinHeight)
                {
                    actualMinHeight = _defaultMinHeight;
                }
            }

            if (newHeight < actualMinHeight)
            {
                newHeight = actualMinHeight;
            }

            // Leaves everything as is when the height already matches. Otherwise MinHeight is tied
            // to the new height, so the user cannot resize the window smaller than its rows.
            if (Height != newHeight)
            {
                MinHeight = newHeight;
                Height = newHeight;
            }
        }

        /// <summary>
        /// Both KeyUp and SelectionChanged lead to AddGroupByRow, so typed text counts as well as a
        /// picked item for appending the next row.
        /// </summary>
        private void CmbGroupBy0_KeyUp(object sender, KeyEventArgs e)
        {
            AddGroupByRow(true);
        }

        private void CmbGroupBy0_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            AddGroupByRow(true);
        }

        /// <summary>
        /// Disposing only closes the window.
        /// </summary>
        public void Dispose()
        {
            Close();
        }

        /// <summary>
        /// Reads every grid row from 1 on and checks the interval text of each row that has a
        /// Parameter selected. It collects either the valid (parameter, intervals) pairs or the
        /// error messages keyed by row. Any error keeps the window open with the offending text
        /// boxes marked; otherwise the pairs replace the export object's groupings and the window
        /// closes.
        /// </summary>
        private void Save_OnClick(object sender, RoutedEventArgs e)
        {
            var tempSingleGroup = new List<(Parameter, List<string>)>();
            var intervalErrors = new Dictionary<int, List<string>>();

            for (var row = 1; row < gridCBS.RowDefinitions.Count; row++)
            {
                var cmbParameter = GetControlFromPosition(1, row) as ComboBox;
                var tbxInterval = GetControlFromPosition(3, row) as TextBox;

                // Rows without a selected Parameter are left out of the result without an error,
                // such as the blank trailing row or a combo box holding text that matches no item.
                if (cmbParameter?.SelectedValue is Parameter chosenParameter)
                {
                    try
                    {
                        var acceptsIntervals = ValidateRowContent(chosenParameter, tbxInterval?.Text);
                        // A null result means the parameter is neither text- nor number-like; that
                        // row is dropped without an error.
                        if (acceptsIntervals != null)
                        {
                            tempSingleGroup.Add((chosenParameter, acceptsIntervals));
                        }
                    }
                    catch (Exception exception)
                    {
                        if (intervalErrors.TryGetValue(row, out var tempList))
                        {
                            tempList.Add(exception.Message);
                        }
                        else
                        {
                            intervalErrors.Add(row, new List<String>{exception.Message});
                        }
                    }
                }
            }

            if (intervalErrors.Any())
            {
                // The error icon is loaded from an Images folder beside the executing assembly.
                string path = System.Reflection.Assembly.GetExecutingAssembly().Location;
                foreach (var intervalError in intervalErrors)
                {
                    var tbxInterval = GetControlFromPosition(3, intervalError.Key) as TextBox;

                    // Extra right padding of 27 keeps the typed text clear of the icon drawn at
                    // the box's right edge.
                    tbxInterval.Padding = new Thickness(2,0,27,0);

                    SolidColorBrush solidColorBrush = new SolidColorBrush();
                    solidColorBrush.Color = Color.FromRgb(255, 0, 51);

                    tbxInterval.BorderBrush = solidColorBrush;
                    tbxInterval.BorderThickness = new Thickness(3);
                    tbxInterval.Background = new ImageBrush
                    {
                        ImageSource = new BitmapImage(new Uri(Path.GetDirectoryName(path) + "\\Images\\errorIcon.png", UriKind.Absolute)),
                        AlignmentX = AlignmentX.Right,
                        Stretch = Stretch.Uniform,
                        Transform = new TransformGroup { 
                            Children = new TransformCollection{
                                new ScaleTransform(),
                                new SkewTransform(),
                                new RotateTransform(),
                                new TranslateTransform(-3, 0) 
                        }}
                    
                    };



                    // The tooltip lists the row's messages one per line, in the same red as the
                    // border.
                    tbxInterval.ToolTip = new ToolTip
                    {
                        BorderBrush = solidColorBrush,
                        BorderThickness = new Thickness(1),
                        Content = string.Join(Environment.NewLine, intervalError.Value)
                    };
                }
            }
            else
            {
                // Clear empties the old list object itself before the new list is assigned, and
                // anyone still holding that reference sees it emptied.
                _exportObjectType.ParameterGroupings.Clear();
                _exportObjectType.ParameterGroupings = tempSingleGroup;

                // Only a non-empty result turns grouping on and sets DialogResult to true. Saving
                // with no valid rows turns grouping off and closes without setting DialogResult.
                if (_exportObjectType.ParameterGroupings.Any())
                {
                    _exportObjectType.Grouping = true;
                    DialogResult = true;
                }
                else
                {
                    _exportObjectType.Grouping = false;
                }

                Close();
            }
        }

        /// <summary>
        /// Splits a row's interval text into separate intervals and checks them by the parameter's
        /// data type. It returns the cleaned list, or null for a type that is neither text- nor
        /// number-like. Otherwise it throws with a message that Save_OnClick shows in the row's
        /// tooltip, and empty text or a null parameter throws at once.
        /// </summary>
        private List<string> ValidateRowContent(Parameter parameter, string intervalList)
        {
            if (parameter == null || string.IsNullOrEmpty(intervalList))
            {
                throw new Exception("Intervals can not be empty");
            }

            // Spaces are removed everywhere, including inside text intervals. The split happens
            // before each semicolon, so semicolons stay at the start of the pieces: "1-5; 6-10"
            // becomes "1-5;6-10" and then "1-5" and ";6-10". Blank pieces are dropped and exact
            // duplicates removed.
            List<string> intervals = Regex.Split(intervalList.Trim().Replace(" ", ""), "(?=[;])")
                .Where(s => !string.IsNullOrWhiteSpace(s)).Distinct().ToList();

            // Reached for text made only of spaces: "   " trims to an empty string, whose single
            // blank piece is filtered out.
            if (intervals.Count == 0)
            {
                throw new Exception("Incorrectly formatted. Intervals should be divided using a semicolon.");
            }

            var type = parameter.Definition.GetDataType();

            if (RevitUtilities.IsOfForgeTypeTextLike(type))
            {
                return ValidateTextType(intervals);
            }
            else if (RevitUtilities.IsOfForgeTypeNumberLike(type))
            {
                return ValidateNumberType(intervals);
            }

            return null;
        }

        /// <summary>
        /// Accepts any text interval with at most one '$' and at most one '*', after removing the
        /// semicolon that the split left at its front. A piece that was a lone semicolon, as from
        /// ";;", becomes empty and fails.
        /// </summary>
        private List<string> ValidateTextType(List<string> intervals)
        {
            var cleanedIntervals = new List<string>();
            foreach (var interval in intervals)
            {
                var cleanInterval = interval.Trim();
                if (cleanInterval[0] == ';')
                {
                    cleanInterval = cleanInterval.Remove(0, 1);
                }

                if (cleanInterval.Length <= 0)
                {
                    throw new Exception($"Incorrect formatted interval");
                }
                if (cleanInterval.Count(c => c == '$') > 1)
                {
                    throw new Exception($"Only one character of type \"$\" allowed in an interval");
                }
                if (cleanInterval.Count(c => c == '*') > 1)
                {
                    throw new Exception($"Only one character of type \"*\" allowed in an interval");
                }
                if (cleanInterval.Count(c => c == ';') > 0)
                {
                    throw new Exception($"Character of type \";\" are not allowed in an interval");
                }

                cleanedIntervals.Add(cleanInterval);
            }

            return cleanedIntervals;
        }

        /// <summary>
        /// Each number in an interval is digits with at most one comma, plus exactly one separator. A
        /// lone "*" or "$" is also accepted.
        /// </summary>
        private List<string> ValidateNumberType(List<string> intervals)
        {
            // Each check below throws on the first rule broken, so an interval reports only one
            // message.
            var cleanedIntervals = new List<string>();
            foreach (var interval in intervals)
            {
                var cleanInterval = interval.Trim();
                // Drops the leading semicolon left by the split in ValidateRowContent. Pieces are
                // never empty here because blank ones were filtered out, so index 0 exists.
                if (cleanInterval[0] == ';')
                {
                    cleanInterval = cleanInterval.Remove(0, 1);
                }

                if (cleanInterval.Length <= 0)
                {
                    throw new Exception($"Incorrect formatted interval");
                } 
                if (cleanInterval.Count(c => c == ';') > 0)
                {
                    throw new Exception($"Character of type \";\" are not allowed in an interval");
                }
                // Commas are counted per number by splitting on the operator characters.
                // "1,5-2,25" gives "1,5" and "2,25" and passes, while "1,2,3-4" fails.
                if (cleanInterval.Split('-', '<', '>', '=').Any(part => part.Count(c => c == ',') > 1))
                {
                    throw new Exception($"Only one comma allowed in a number");
                }
                if (cleanInterval.Count(c => c == '$') > 1)
                {
                    throw new Exception($"Only one character of type \"$\" allowed in an interval");
                }
                if (cleanInterval.Count(c => c == '*') > 1)
                {
                    throw new Exception($"Only one character of type \"*\" allowed in an interval");
                }
                if (cleanInterval.Count(c => c == '-') > 1)
                {
                    throw new Exception($"Only one character of type \"-\" allowed in an interval");
                }
                if (cleanInterval.Count(c => c == '<') > 1)
                {
                    throw new Exception($"Only one character of type \"<\" allowed in a number interval");
                }
                if (cleanInterval.Count(c => c == '>') > 1)
                {
                    throw new Exception($"Only one character of type \">\" allowed in a number interval");
                }
                if (cleanInterval.Count(c => c == '=') > 1)
                {
                    throw new Exception($"Only one character of type \"=\" allowed in a number interval");
                }
                // After removing the allowed symbols only digits may remain, so letters and dots
                // are rejected.
                if (!cleanInterval.Replace("*", "").Replace("$", "").Replace("<", "").Replace(",", "").Replace(">", "").Replace("=", "").Replace("-", "").All(char.IsDigit))
                {
                    throw new Exception($"Characters is not valid in a number interval");
                }

                // Validate character combination
                List<String> boundaries = new List<string> { "-", "<=", ">=", "<", ">" };

                // Stripping wildcards, commas and digits leaves just the operator: "10,5-20"
                // leaves "-" and "*<=5" leaves "<=". A lone "=" or "=<" is not in the list and
                // fails.
                String separatorValidation = Regex.Replace(cleanInterval.Replace("*", "").Replace("$", "").Replace(",", ""), "[0-9]", String.Empty);

                // Allow wildcard interval to pass validation
                bool wildcardDetected = cleanInterval.Length == 1 && (cleanInterval.First().Equals('*') || cleanInterval.First().Equals('$'));

                // A lone "*" or "$" leaves an empty separator and is let through by
                // wildcardDetected.
                if (!boundaries.Contains(separatorValidation) && !wildcardDetected)
                {
                    throw new Exception($"Invalid separator. The separator has to be one of the following \"(-, <=, >=, <, >)\"");
                }
                else
                {
                    // Splits on the operator to check both sides. "*<5" gives "*" and "5" and
                    // passes, so '*' or '$' can stand in for a bound, while "<5" leaves the left
                    // side empty and fails.
                    String[] valueValidation = cleanInterval.Split(new string[] { separatorValidation }, StringSplitOptions.None);
                    // The !wildcardDetected tests come first, so for a lone wildcard neither part
                    // is read.
                    if (!wildcardDetected && valueValidation[0].Length <= 0)
                    {
                        throw new Exception($"There needs to be at least one value on the left hand side of the separator");
                    }
                    else if (!wildcardDetected && valueValidation[1].Length <= 0)
                    {
                        throw new Exception($"There needs to be at least one value on the right hand side of the separator");
                    }
                }

                cleanedIntervals.Add(cleanInterval);
            }

            return cleanedIntervals;
        }

        /// <summary>
        /// Closes without touching the export object.
        /// </summary>
        private void Cancel_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Opens the Advanced window modelessly, so this window stays usable and does not wait for
        /// it.
        /// </summary>
        private void Advanced_Click(object sender, RoutedEventArgs e)
        {
            var ws = new Advanced();
            ws.Show();
        }
    }
}
