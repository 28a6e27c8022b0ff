/*
 * A dialog window where the user picks an ordered list of grouping parameters for an export object
 * type, each with a semicolon-separated list of intervals, and writes the result back to that
 * object on save. The grid gridCBS holds one row per grouping level, with a label in column 0, a
 * parameter combo box in column 1, an interval text box in column 3 and a delete link in column 5,
 * and cells are looked up by column and row through GetControlFromPosition. LoadGridFromConfig
 * fills rows from index 1 up with the stored groupings. Typing or selecting in a combo appends a
 * fresh trailing row once the last row has content, and delete shifts row contents up and drops
 * the last row. Save validates each filled row and then either marks the faulty interval boxes or
 * replaces the stored groupings and closes, while the window height tracks the row count at 336
 * plus 32 per row.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration;
using Parameter = Autodesk.Revit.DB.Parameter;

namespace AlviRia.Sigma.Integrations.Revit2026.Grouping
{
    public partial class GroupingConfiguration : Window, IDisposable
    {
        /// <summary>
        /// Minimum height taken from the XAML right after InitializeComponent; AdjustHeight never
        /// lets a shrink lower MinHeight below it.
        /// </summary>
        private readonly double _defaultMinHeight;
        /// <summary>
        /// The object edited in place: its available parameters fill the combo boxes, its stored
        /// groupings fill the grid on load, and Save_OnClick overwrites its groupings and Grouping
        /// flag.
        /// </summary>
        private readonly ExportObjectType _exportObjectType;

        public string TypeName { get; set; }

        internal GroupingConfiguration(ExportObjectType exportObjectType)
        {
            // Assigned before InitializeComponent, so it already holds the type name while the
            // XAML is loaded; the property raises no change notification.
            TypeName = exportObjectType.Name;
            InitializeComponent();
            _defaultMinHeight = MinHeight;
            _exportObjectType = exportObjectType;
            Title = _exportObjectType.Name + " - Grouping Configuration";
        }

        /// <summary>
        /// Rebuilds the grid from ParameterGroupings: the template combo is refilled and its
        /// interval cleared, then each stored grouping takes the next row starting at row 1,
        /// creating that row when the grid has too few.
        /// </summary>
        private void LoadGridFromConfig(object sender, RoutedEventArgs e)
        {
            cmbGroupBy0.Items.Clear();
            PopulateDropDown(cmbGroupBy0);
            cmbGroupBy0Interval0.Text = "";
            var count = 1;
            foreach (var grouping in _exportObjectType.ParameterGroupings)
            {
                // AddGroupByRow only appends when the current last row's combo has a selection or
                // text, so a new row appears here only behind a row that was just filled.
                if (count >= gridCBS.RowDefinitions.Count)
                {
                    AddGroupByRow(false);
                }

                if (GetControlFromPosition(1, count) is ComboBox cmb)
                {
                    // Tries the stored Parameter directly; since the items are TextValuePair
                    // wrappers, a value that is not one of them leaves SelectedItem null.
                    cmb.SelectedItem = grouping.Item1;

                    if (cmb.SelectedItem is null)
                    {
                        // Falls back to reading each item's Value property by reflection and
                        // comparing its Id with the stored parameter's Id, so a different
                        // Parameter instance for the same Id still selects its entry.
                        foreach (var item in cmb.Items)
                        {
                            var parameter = (Parameter)item.GetType().GetProperty("Value")!.GetValue(item, null);
                            if (parameter!.Id.Equals(grouping.Item1.Id))
                            {
                                cmb.SelectedItem = item;
                                break;
                            }
                        }
                    }

                    if (cmb.SelectedItem is null)
                    {
                        // A stored parameter no longer offered is skipped without advancing count,
                        // so the next grouping reuses this row and later levels move up to close
                        // the gap.
                        continue;
                    }
                }

                if (GetControlFromPosition(3, count) is TextBox txtBox)
                {
                    // Intervals are shown joined with "; ", which ValidateRowContent splits again
                    // on save, e.g. ["1-5", "6-10"] becomes "1-5; 6-10".
                    txtBox.Text = string.Join("; ", grouping.Item2);
                }

                count++;
            }

            for (int i = gridCBS.RowDefinitions.Count; i > count; i--)
            {
                var i1 = new Label();
                i1.Tag = i;
                DeleteLink_Click(i1, null);
            }

            // Appends the empty trailing row for the next level, provided the last row has
            // content.
            AddGroupByRow(false);
            // A shrink of MinHeight - 400 lowers the floor to 400, or to _defaultMinHeight if that
            // is higher, so the window can shrink to the loaded rows; e.g. 4 rows give 336 + 128 =
            // 464.
            AdjustHeight(336 + gridCBS.RowDefinitions.Count * 32, MinHeight - 400);
        }

        /// <summary>
        /// Appends a new grouping row only when the grid's current last row has a combo box with a
        /// selected item or typed text, so rows are added one at a time behind a filled row.
        /// </summary>
        private void AddGroupByRow(bool adjustWindowHeight)
        {
            var lastCmb = GetControlFromPosition(1, gridCBS.RowDefinitions.Count - 1) as ComboBox;
            if (lastCmb != null)
            {
                var selectedIndex = lastCmb.SelectedIndex;
                var text = lastCmb.Text;
                if (selectedIndex >= 0 || text.Length != 0)
                {
                    // The new row index equals the old row count, so this row becomes the last row
                    // that the next call inspects.
                    gridCBS.RowDefinitions.Add(new RowDefinition());
                    var rowIndex = gridCBS.RowDefinitions.Count - 1;

                    var lbl = new Label();
                    lbl.Content = "Then by:";
                    lbl.Margin = lblGroupBy.Margin;
                    Grid.SetColumn(lbl, 0);
                    Grid.SetRow(lbl, rowIndex);
                    gridCBS.Children.Add(lbl);

                    // Copies layout from the template combo cmbGroupBy0 so added rows line up with
                    // it, and fills it with the same sorted parameter list.
                    var cmb = new ComboBox()
                    {
                        Name = $"cmbGroupBy{rowIndex}",
                        Width = cmbGroupBy0.Width,
                        Margin = cmbGroupBy0.Margin,
                        IsEditable = cmbGroupBy0.IsEditable,
                        Padding = cmbGroupBy0.Padding,
                        VerticalContentAlignment = cmbGroupBy0.VerticalContentAlignment,
                        HorizontalContentAlignment = cmbGroupBy0.HorizontalContentAlignment
                    };
                    PopulateDropDown(cmb);
                    // Uses the same handlers as the template, so filling this row in turn appends
                    // the next one.
                    cmb.SelectionChanged += CmbGroupBy0_SelectionChanged;
                    cmb.KeyUp += CmbGroupBy0_KeyUp;
                    Grid.SetColumn(cmb, 1);
                    Grid.SetRow(cmb, rowIndex);
                    gridCBS.Children.Add(cmb);

                    var txtBox = new TextBox()
                    {
                        Name = $"cmbGroupBy{rowIndex}Interval{rowIndex}",
                        Width = cmbGroupBy0Interval0.Width,
                        Margin = cmbGroupBy0Interval0.Margin,
                        Padding = cmbGroupBy0Interval0.Padding,
                        VerticalContentAlignment = cmbGroupBy0Interval0.VerticalContentAlignment,
                        HorizontalContentAlignment = cmbGroupBy0Interval0.HorizontalContentAlignment
                    };
                    Grid.SetColumn(txtBox, 3);
                    Grid.SetRow(txtBox, rowIndex);
                    gridCBS.Children.Add(txtBox);

                    // The row index is kept in the hyperlink's Tag for DeleteLink_Click; because
                    // deleting shifts content upward and removes only the last row, remaining tags
                    // keep matching their rows.
                    var hyperLink = new Hyperlink(new Run("Delete")) { Tag = rowIndex };
                    var lblDelete = new Label()
                    {
                        Name = $"lnkDelete{rowIndex}",
                        Margin = lblGroupBy.Margin,
                        Content = hyperLink
                    };
                    hyperLink.Click += DeleteLink_Click;
                    Grid.SetColumn(lblDelete, 5);
                    Grid.SetRow(lblDelete, rowIndex);
                    // The four controls are added in this order and last, which is what
                    // DeleteLink_Click removes as the final four children.
                    gridCBS.Children.Add(lblDelete);

                    if (adjustWindowHeight)
                    {
                        // A shrink of 0 means the window may only grow here.
                        AdjustWindowHeight(0);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first child placed in the given cell, or null when the cell is empty.
        /// </summary>
        private UIElement GetControlFromPosition(int col, int row)
        {
            return gridCBS.Children.Cast<UIElement>().FirstOrDefault(e => Grid.GetColumn(e) == col && Grid.GetRow(e) == row);
        }

        /// <summary>
        /// Deletes a grouping level by copying each later row's combo text and interval text one
        /// row up and then removing the grid's last row, rather than removing the clicked row's own
        /// controls.
        /// </summary>
        private void DeleteLink_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Hyperlink hLink)
            {
                var row = (int)hLink.Tag;
                if (row == gridCBS.RowDefinitions.Count) //nothing to delete in last row
                {
                    return;
                }

                //move the content of all following rows one row up
                for (int i = row; i < gridCBS.RowDefinitions.Count - 1; i++)
                {
                    var cmb = GetControlFromPosition(1, i) as ComboBox;
                    if (cmb != null)
                    {
                        var cmbNext = GetControlFromPosition(1, i + 1) as ComboBox;
                        if (cmbNext != null)
                        {
                            // Only the display text is moved up, not the selected item object.
                            cmb.Text = cmbNext.Text;
                        }
                    }
                    var ctrl = GetControlFromPosition(3, i) as TextBox;
                    if (ctrl != null)
                    {
                        var ctrlNext = GetControlFromPosition(3, i + 1) as TextBox;
                        if (ctrlNext != null)
                        {
                            ctrl.Text = ctrlNext.Text;
                        }
                    }
                }
                try
                {
                    // Removes the last four children and the last row definition, the controls
                    // AddGroupByRow appended for the final row; any exception is swallowed and the
                    // handler simply ends.
                    gridCBS.Children.RemoveRange(gridCBS.Children.Count - 4, 4);
                    gridCBS.RowDefinitions.RemoveAt(gridCBS.RowDefinitions.Count - 1);
                    if (e != null)
                    {
                        // A null e marks a call from code, which leaves the height alone; a click
                        // shrinks the floor by one 32-pixel row.
                        AdjustWindowHeight(32);
                    }
                }
                catch (Exception)
                {
                    //continue
                }
            }
        }

        /// <summary>
        /// Fills a combo with the object type's available grouping parameters sorted by definition
        /// name, each labelled with a suffix from its data type, e.g. "Length (Number)"; the
        /// wrapper's Value holds the Parameter, so SelectedValue returns it in Save_OnClick.
        /// </summary>
        internal void PopulateDropDown(ComboBox cmb)
        {
            foreach (var item in _exportObjectType.AvailableGroupingParameters.OrderBy(v => v.Definition.Name))
            {
                var txt = item.Definition.Name;
                var type = item.Definition.GetDataType();
                if (RevitUtilities.IsOfForgeTypeNumberLike(type))
                {
                    txt += " (Number)";
                }
                else if (RevitUtilities.IsOfForgeTypeTextLike(type))
                {
                    txt += " (Text)";
                }
                else
                {
                    txt += " (unknown type)";
                }
                cmb.Items.Add(new TextValuePair<string, Parameter>(txt, item));
            }

            cmb.DisplayMemberPath = "Text";
            cmb.SelectedValuePath = "Value";
        }

        /// <summary>
        /// Target height is 336 plus 32 per grid row, e.g. 5 rows give 496.
        /// </summary>
        private void AdjustWindowHeight(double shrink)
        {
            AdjustHeight(336 + gridCBS.RowDefinitions.Count * 32, shrink);
        }

        /// <summary>
        /// Sets Height and MinHeight together to newHeight, never below the current MinHeight; a
        /// positive shrink first lowers that floor by the given amount, but not below
        /// _defaultMinHeight. Example: MinHeight 528, 5 rows (496) and shrink 32 give a floor of
        /// 496, so the window drops to 496; with shrink 0 it stays at 528.
        /// </summary>
        public void AdjustHeight(double newHeight, double shrink)
        {
            var minHeight = MinHeight;
            if (shrink > 0)
            {
                minHeight = minHeight - shrink;
                if (minHeight < _defaultMinHeight)
                {
                    minHeight = _defaultMinHeight;
                }
            }

            if (newHeight < minHeight)
            {
                newHeight = minHeight;
            }

            // Raising MinHeight along with Height stops the user from dragging the window smaller
            // than the rows need.
            if (Height != newHeight)
            {
                MinHeight = newHeight;
                Height = newHeight;
            }
        }

        /// <summary>
        /// Any key released in a row's combo may add the next row; AddGroupByRow itself checks
        /// whether the last row has content.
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
        /// Reads each row from 1 up whose combo yields a Parameter and validates its intervals,
        /// then either shows per-row errors and keeps the window open or stores all groupings and
        /// closes.
        /// </summary>
        private void Save_OnClick(object sender, RoutedEventArgs e)
        {
            var parameterList = new List<(Parameter Parameter, List<string> IntervalList)>();
            var errorMessages = new Dictionary<int, List<string>>();
            for (var i = 1; i < gridCBS.RowDefinitions.Count; i++)
            {
                var cmbParameter = GetControlFromPosition(1, i) as ComboBox;
                var txtBox = GetControlFromPosition(3, i) as TextBox;
                // Rows with no parameter, such as the trailing empty row or typed text matching no
                // item, are skipped without error.
                if (cmbParameter?.SelectedValue is Parameter parameter)
                {
                    try
                    {
                        // A null result means the parameter is neither number-like nor text-like,
                        // so the row is left out of the saved groupings.
                        var intervalList = ValidateRowContent(parameter, txtBox?.Text);
                        if (intervalList != null)
                        {
                            parameterList.Add((parameter, intervalList));
                        }
                    }
                    catch (Exception ex)
                    {
                        // Validation stops at the first exception, so each row gets one message
                        // per save; errors are keyed by grid row to mark the matching text box.
                        if (errorMessages.TryGetValue(i, out var errorList))
                        {
                            errorList.Add(ex.Message);
                        }
                        else
                        {
                            errorMessages.Add(i, new List<string>() { ex.Message });
                        }
                    }
                }
            }

            if (errorMessages.Any())
            {
                // The error icon is loaded from an Images folder next to the executing assembly's
                // file.
                var filePath = Assembly.GetExecutingAssembly().Location;

                foreach (var errorForRow in errorMessages)
                {
                    if (GetControlFromPosition(3, errorForRow.Key) is TextBox intervalTextBox)
                    {
                        // Extra right padding keeps typed text clear of the icon drawn at the
                        // right edge of the background.
                        intervalTextBox.Padding = new Thickness(2, 0, 27, 0);
                        intervalTextBox.BorderBrush = new SolidColorBrush { Color = Color.FromRgb(255, 0, 51) };
                        intervalTextBox.BorderThickness = new Thickness(3);
                        intervalTextBox.Background = new ImageBrush
                        {
                            ImageSource = new BitmapImage(new Uri(Path.GetDirectoryName(filePath) + "\\Images\\errorIcon.png", UriKind.Absolute)),
                            AlignmentX = AlignmentX.Right,
                            Stretch = Stretch.Fill,
                            Transform = new TransformGroup()
                            {
                                Children = new TransformCollection(
                                    new List<Transform>()
                                    {
                                            new ScaleTransform(),
                                            new SkewTransform(),
                                            new RotateTransform(),
                                            new TranslateTransform(-3, 0)
                                    }
                                )
                            }
                        };

                        var toolTip = new ToolTip()
                        {
                            BorderBrush = new SolidColorBrush { Color = Color.FromRgb(255, 0, 51) },
                            BorderThickness = new Thickness(1),
                            Content = string.Join(Environment.NewLine, errorForRow.Value)
                        };
                        intervalTextBox.ToolTip = toolTip;
                    }
                }
            }
            else
            {
                // The groupings are replaced as a whole, so rows deleted in the grid disappear
                // from the object.
                _exportObjectType.ParameterGroupings.Clear();
                _exportObjectType.ParameterGroupings = parameterList;
                // DialogResult is set to true only when at least one grouping was saved; an empty
                // result turns grouping off and closes without it.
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
        /// Splits the interval text and hands it to the number or text checker chosen by the
        /// parameter's data type; empty text throws, so a chosen parameter needs intervals.
        /// </summary>
        private List<string> ValidateRowContent(Parameter parameter, string intervalList)
        {
            if (parameter == null || string.IsNullOrEmpty(intervalList))
            {
                throw new Exception("Intervals can not be empty");
            }

            // Spaces are removed and the text is split just before each semicolon, which stays at
            // the start of the following piece: "1 - 5; 6-10" becomes "1-5" and ";6-10"; blank
            // pieces and exact duplicates are dropped.
            var intervals = System.Text.RegularExpressions.Regex.Split(intervalList.Trim().Replace(" ", ""), "(?=[;])").Where(s => !string.IsNullOrWhiteSpace(s)).Distinct().ToList();
            // Text made only of spaces passes the empty check above but ends here with no pieces.
            if (intervals.Count == 0)
            {
                throw new Exception("Incorrectly formatted. Intervals should be divided using a semicolon.");
            }

            var forgeTypeId = parameter.Definition.GetDataType();
            if (RevitUtilities.IsOfForgeTypeTextLike(forgeTypeId))
            {
                return ValidateTextType(intervals);
            }
            if (RevitUtilities.IsOfForgeTypeNumberLike(forgeTypeId))
            {
                return ValidateNumberType(intervals);
            }

            //ignore parameter types other than Number and Text
            return null;
        }

        /// <summary>
        /// Accepts any non-empty text piece with at most one '$' and at most one '*', after
        /// stripping the semicolon the split left in front.
        /// </summary>
        private List<string> ValidateTextType(List<string> intervals)
        {
            var validIntervals = new List<string>();
            foreach (var interval in intervals)
            {
                var value = interval.Trim();
                // Pieces are never empty here because blank pieces were filtered out before, so
                // First() has a character to read.
                if (value.First() == ';')
                {
                    value = value.Remove(0, 1);
                }

                if (value.Length <= 0)
                {
                    throw new Exception("Incorrect formatted interval");
                }
                if (value.Count(c => c == '$') > 1)
                {
                    throw new Exception("Only one character of type \"$\" allowed in an interval");
                }
                if (value.Count(c => c == '*') > 1)
                {
                    throw new Exception("Only one character of type \"*\" allowed in an interval");
                }
                if (value.Count(c => c == ';') > 0)
                {
                    throw new Exception("Character of type \";\" are not allowed in an interval");
                }
                validIntervals.Add(value);
            }

            return validIntervals;
        }

        /// <summary>
        /// Each number piece must be a lone '*' or '$' wildcard, or two values joined by exactly
        /// one of -, &lt;=, &gt;=, &lt; or &gt;, where values are digits with at most one comma
        /// each plus optional '*' or '$'.
        /// </summary>
        private List<string> ValidateNumberType(List<string> intervals)
        {
            var validIntervals = new List<string>();
            foreach (var interval in intervals)
            {
                var value = interval.Trim();
                if (value.First() == ';')
                {
                    value = value.Remove(0, 1);
                }

                if (value.Length <= 0)
                {
                    throw new Exception("Incorrect formatted interval");
                }
                if (value.Count(c => c == ';') > 0)
                {
                    throw new Exception("Character of type \";\" are not allowed in an interval");
                }
                // Checks each operand separately, so "1,5-2,5" passes while "1,2,3-4" fails.
                if (value.Split('-', '<', '>', '=').Any(p => p.Count(c => c == ',') > 1))
                {
                    throw new Exception("Only one comma allowed in a number");
                }
                if (value.Count(c => c == '$') > 1)
                {
                    throw new Exception("Only one character of type \"$\" allowed in an interval");
                }
                if (value.Count(c => c == '*') > 1)
                {
                    throw new Exception("Only one character of type \"*\" allowed in an interval");
                }
                if (value.Count(c => c == '-') > 1)
                {
                    throw new Exception("Only one character of type \"-\" allowed in an interval");
                }
                if (value.Count(c => c == '<') > 1)
                {
                    throw new Exception("Only one character of type \"<\" allowed in a number interval");
                }
                if (value.Count(c => c == '>') > 1)
                {
                    throw new Exception("Only one character of type \">\" allowed in a number interval");
                }
                if (value.Count(c => c == '=') > 1)
                {
                    throw new Exception("Only one character of type \"=\" allowed in a number interval");
                }

                // After stripping wildcard, comma and operator characters only digits may remain,
                // so a '.' decimal point or a letter is rejected.
                var tmp = value.Replace("*", "").Replace("$", "").Replace("<", "").Replace(",", "").Replace(">", "").Replace("=", "").Replace("-", "");
                if (!tmp.All(char.IsDigit))
                {
                    throw new Exception("Characters is not valid in a number interval");
                }

                var separatorList = new List<string>();
                separatorList.Add("-");
                separatorList.Add("<=");
                separatorList.Add(">=");
                separatorList.Add("<");
                separatorList.Add(">");
                // The separator is what is left after removing wildcards, commas and digits:
                // "10,5<=20" leaves "<=", "5=10" leaves "=", which is not listed, and "<5" leaves
                // "<".
                var seperator = System.Text.RegularExpressions.Regex.Replace(value.Replace("*", "").Replace("$", "").Replace(",", ""), "[0-9]", string.Empty);
                // Only a lone '*' or '$' counts as a wildcard; "*-5" is checked as a range.
                var isWildcard = value.Length == 1 && (value.First().Equals('*') || value.First().Equals('$'));
                if (!separatorList.Contains(seperator) && !isWildcard)
                {
                    throw new Exception("Invalid separator. The separator has to be one of the following \"(-, <=, >=, <, >)\"");
                }

                // The value is split on its own separator; "<5" gives an empty left side and is
                // rejected below, so one-sided comparisons are not accepted.
                var valueList = value.Split(new[] { seperator }, StringSplitOptions.None);
                // The wildcard test comes first, so valueList[1] is not read for a lone wildcard.
                if (!isWildcard && valueList[0].Length <= 0)
                {
                    throw new Exception("There needs to be at least one value on the left hand side of the separator");
                }
                if (!isWildcard && valueList[1].Length <= 0)
                {
                    throw new Exception("There needs to be at least one value on the right hand side of the separator");
                }
                validIntervals.Add(value);
            }

            return validIntervals;
        }

        /// <summary>
        /// Closes without touching the object type's groupings.
        /// </summary>
        private void Cancel_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Opens the Advanced window without blocking, so this dialog stays usable beside it.
        /// </summary>
        private void Advanced_Click(object sender, RoutedEventArgs e)
        {
            new Advanced().Show();
        }
    }
}
