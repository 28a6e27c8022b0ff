/*
 * Drives a WPF window that edits the parameter groupings of one export object type. Each grid row
 * from index 1 holds a label in column 0, a parameter combo box in column 1, an interval text box
 * in column 3 and a delete link in column 5. On load the rows are rebuilt from the type's
 * ParameterGroupings, and choosing or typing in the last combo box appends a fresh row beneath it.
 * Save reads each row with a selected parameter and validates its semicolon-separated intervals.
 * It then either marks the faulty text boxes with an error icon and tooltip, or replaces the
 * type's groupings and closes. The window height is recomputed from the row count whenever rows
 * are added or removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Autodesk.Revit.DB;
using System.IO;
using Grid = System.Windows.Controls.Grid;
using Color = System.Windows.Media.Color;
using Transform = System.Windows.Media.Transform;

namespace AlviRia.Sigma.Integrations.Revit2026.Grouping
{
    /// <summary>
    /// Interaction logic for GroupingConfiguration.xaml
    /// </summary>
    public partial class GroupingConfiguration : IDisposable
    {
        /// <summary>
        /// Height that each grid row adds to the window. The window height is GridElementSize *
        /// rowCount + DefaultWindowSize, so 3 rows give 32 * 3 + 336 = 432.
        /// </summary>
        private const double GridElementSize = 32;
        private const double DefaultWindowSize = 336;
        /// <summary>
        /// Used at load to reset the minimum height. Passing MinHeight - 400 as the shrink amount
        /// drops the minimum to 400, or to the markup minimum if that is larger, whenever MinHeight
        /// starts above 400.
        /// </summary>
        private const double UnsortedRowSize = 400;

        /// <summary>
        /// Minimum height captured once from the markup; AdjustHeight never lowers the minimum
        /// below this value.
        /// </summary>
        private readonly double _defaultMinHeight;
        /// <summary>
        /// The export type being edited. Save writes the groupings and the Grouping flag back into
        /// this object, while Cancel leaves it untouched.
        /// </summary>
        private readonly ExportConfiguration.ExportObjectType _exportObjectType;
        public string TypeName { get; set; }

        internal GroupingConfiguration(ExportConfiguration.ExportObjectType exportObjectType)
        {
            TypeName = exportObjectType.Name;
            InitializeComponent();
            // Read after InitializeComponent so that it holds the MinHeight set by the markup.
            _defaultMinHeight = MinHeight;
            _exportObjectType = exportObjectType;
            Title = _exportObjectType.Name + " - Grouping Configuration";
        }

        /// <summary>
        /// Loads the grid content from file.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void LoadGridFromConfig(object sender, RoutedEventArgs e)
        {
            // Rebuilds the first combo box's items from scratch, so repeated loads don't stack
            // duplicate entries, and clears its interval text.
            cmbGroupBy0.Items.Clear();
            PopulateDropDown(cmbGroupBy0);
            cmbGroupBy0Interval0.Text = "";

            // Groupings are written from row 1 upward, the same range that Save reads back.
            var currentRow = 1;
            foreach ((Parameter parameter, List<string> intervals) in _exportObjectType.ParameterGroupings)
            {
                // A row is only appended when the current last row's combo box already holds a
                // value (see AddGroupByRow).
                if (currentRow >= gridCBS.RowDefinitions.Count)
                {
                    AddGroupByRow(false);
                }

                var cmb = GetControlFromPosition(1, currentRow) as ComboBox;
                var txt = GetControlFromPosition(3, currentRow) as TextBox;

                if (cmb != null)
                {
                    cmb.SelectedItem = parameter;
                    // Need to check for the SelectedItem since it is not found in some cases (if parameter has other DataContext)
                    if (cmb.SelectedItem == null)
                    {
                        foreach (var item in cmb.Items)
                        {
                            // Items are anonymous { Text, Value } objects built by
                            // PopulateDropDown, so Value is read through reflection and the
                            // parameter is matched by element id rather than by reference.
                            var p = (Parameter)item.GetType().GetProperty("Value").GetValue(item, null);
                            if (p.Id.Equals(parameter.Id))
                            {
                                cmb.SelectedItem = item;
                                break;
                            }
                        }
                    }

                    if (cmb.SelectedItem == null)
                    {
                        // An unmatched parameter is skipped without advancing currentRow, so the
                        // next grouping reuses this row and this parameter's intervals are not
                        // shown.
                        continue;
                    }
                }

                if (txt != null)
                {
                    // Joined with "; " so that Save's parser, which strips spaces and splits
                    // before each ';', reads the same intervals back; for example ["0-5", "5-10"]
                    // becomes "0-5; 5-10".
                    txt.Text = string.Join("; ", intervals);
                }

                currentRow++;
            }

            for (int i = gridCBS.RowDefinitions.Count; i > currentRow; i--)
            {
                deleteLink_Click(new Label() { Tag = i }, null);
            }
            AddGroupByRow(false);
            // Sizes the window to the final row count after first lowering the minimum to 400, but
            // never below the markup minimum. For example, MinHeight 500 with 2 rows gives a
            // minimum of 400 and a height of 32 * 2 + 336 = 400.
            AdjustHeight(GridElementSize * (gridCBS.RowDefinitions.Count) + DefaultWindowSize, MinHeight - UnsortedRowSize);
        }

        /// <summary>
        /// Adds the group by row.
        /// </summary>
        /// <param name="adjustWindowHeight">if set to <c>true</c> [adjust window height].</param>
        private void AddGroupByRow(bool adjustWindowHeight)
        {
            // Only the last row decides whether a row is added: it needs a selection or typed
            // text. Editing an earlier row therefore never adds a row, and each call adds at most
            // one.
            var firstCmb = GetControlFromPosition(1, gridCBS.RowDefinitions.Count - 1) as ComboBox;
            if (firstCmb != null && (firstCmb.SelectedIndex >= 0 || firstCmb.Text.Length > 0))
            {
                // Add a new row
                gridCBS.RowDefinitions.Add(new RowDefinition());
                // Index of the new row; it is used in the control names, the attached Grid.Row
                // values and the delete link's Tag.
                int rowIndex = gridCBS.RowDefinitions.Count - 1;

                //Create Label Content for group by number
                Label lblNew = new Label
                {
                    Content = "Then by:",
                    Margin = lblGroupBy.Margin
                };
                lblNew.SetValue(Grid.ColumnProperty, 0);
                lblNew.SetValue(Grid.RowProperty, rowIndex);

                gridCBS.Children.Add(lblNew);

                // Attribute ComboBox for group by item
                ComboBox cmbNew = new ComboBox
                {
                    Name = $"cmbGroupBy{rowIndex}",
                    Width = cmbGroupBy0.Width,
                    Margin = cmbGroupBy0.Margin,
                    IsEditable = cmbGroupBy0.IsEditable,
                    Padding = cmbGroupBy0.Padding,
                    VerticalContentAlignment = cmbGroupBy0.VerticalContentAlignment,
                    HorizontalContentAlignment = cmbGroupBy0.HorizontalContentAlignment
                };

                // Fills the new combo box and wires the same handlers as the first one, so
                // choosing or typing in this row appends the next row.
                PopulateDropDown(cmbNew);
                cmbNew.SelectionChanged += cmbGroupBy0_SelectionChanged;
                cmbNew.KeyUp += cmbGroupBy0_KeyUp;

                cmbNew.SetValue(Grid.ColumnProperty, 1);
                cmbNew.SetValue(Grid.RowProperty, rowIndex);

                gridCBS.Children.Add(cmbNew);

                //Grouping interval TextBox
                TextBox cmbNewInterVal = new TextBox
                {
                    Name = $"cmbGroupBy{rowIndex}Interval{rowIndex}",
                    Width = cmbGroupBy0Interval0.Width,
                    Margin = cmbGroupBy0Interval0.Margin,
                    Padding = cmbGroupBy0Interval0.Padding,
                    VerticalContentAlignment = cmbGroupBy0Interval0.VerticalContentAlignment,
                    HorizontalContentAlignment = cmbGroupBy0Interval0.HorizontalContentAlignment
                };

                cmbNewInterVal.SetValue(Grid.ColumnProperty, 3);
                cmbNewInterVal.SetValue(Grid.RowProperty, rowIndex);

                gridCBS.Children.Add(cmbNewInterVal);

                //Delete Link
                Hyperlink linkDelete = new Hyperlink(new Run("Delete")) { Tag = rowIndex };
                // The hyperlink's Tag holds the row index it was created for; deleteLink_Click
                // reads it back to know which row to clear.
                Label l = new Label
                {
                    Name = $"lnkDelete{rowIndex}",
                    Margin = lblGroupBy.Margin,
                    Content = linkDelete
                };
                linkDelete.Click += deleteLink_Click;

                l.SetValue(Grid.ColumnProperty, 5);
                l.SetValue(Grid.RowProperty, rowIndex);

                // Label, combo box, text box and link are added in this order as the last four
                // children. deleteLink_Click relies on that order when it removes the bottom row
                // by dropping the last four children.
                gridCBS.Children.Add(l);

                if (adjustWindowHeight)
                {
                    // A shrink of zero keeps the current minimum, so the height becomes 32 * rows
                    // + 336 or the minimum, whichever is larger.
                    AdjustWindowHeight(0);
                }
            }
        }

        private UIElement GetControlFromPosition(int col, int row)
        {
            // Returns the first child whose attached Grid column and row both match, or null when
            // that cell is empty.
            return gridCBS.Children.Cast<UIElement>().FirstOrDefault(e => Grid.GetColumn(e) == col && Grid.GetRow(e) == row);
        }


        /// <summary>
        /// Handles the OnClick event of the deleteLink control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void deleteLink_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Hyperlink link)
            {
                int rowIndex = (int)link.Tag;
                // A tag equal to the row count points past the last row, so there is nothing to
                // delete.
                if (rowIndex == gridCBS.RowDefinitions.Count)
                    return;

                // Rather than removing the clicked row, the loop shifts each later row's combo
                // text and interval text up by one, and then the bottom row is removed. For
                // example, deleting row 2 of rows 1 to 4 copies row 3 into row 2 and row 4 into
                // row 3, then drops row 4. Since only the bottom row is ever removed, every
                // remaining link's Tag still equals its grid row.
                for (int i = rowIndex; i < gridCBS.RowDefinitions.Count - 1; i++)
                {
                    if (GetControlFromPosition(1, i) is ComboBox cmb1 && GetControlFromPosition(1, i + 1) is ComboBox cmb2)
                        cmb1.Text = cmb2.Text;
                    if (GetControlFromPosition(3, i) is TextBox txt1 && GetControlFromPosition(3, i + 1) is TextBox txt2)
                        txt1.Text = txt2.Text;
                }
                try
                {
                    // Assumes that the last four children are the bottom row's controls, in the
                    // order AddGroupByRow adds them.
                    gridCBS.Children.RemoveRange(gridCBS.Children.Count - 4, 4);
                    gridCBS.RowDefinitions.RemoveAt(gridCBS.RowDefinitions.Count - 1);
                    // The window is resized only when event arguments are present: the minimum
                    // shrinks by one row height (32), and the height is then recomputed from the
                    // remaining rows.
                    if (e != null)
                    {
                        AdjustWindowHeight(GridElementSize);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Populates the content of the dropdown.
        /// </summary>
        /// <param name="cmb">The combobox.</param>
        internal void PopulateDropDown(ComboBox cmb)
        {
            // Items are ordered by parameter name and added as anonymous { Text, Value } pairs.
            foreach (var parameter in _exportObjectType.AvailableGroupingParameters
                .OrderBy(v => v.Definition.Name))
            {
                // Text and Invalid parameter types are labelled "(Text)" and every other type
                // "(Number)". ValidateRowContent uses the same Text/Invalid split to choose text
                // validation.
                string extra = !(parameter.Definition.ParameterType.Equals(ParameterType.Text) ||
                                 parameter.Definition.ParameterType.Equals(ParameterType.Invalid))
                    ? $"{parameter.Definition.Name} (Number)"
                    : $"{parameter.Definition.Name} (Text)";

                cmb.Items.Add(new {Text = extra, Value = parameter});
            }

            // With these paths the box displays Text, and SelectedValue returns the Parameter,
            // which is what Save reads.
            cmb.DisplayMemberPath = "Text";
            cmb.SelectedValuePath = "Value";
        }

        /// <summary>
        /// Adjusts the height based on amount of grid cell rows and updates its correct height
        /// </summary>
        /// <param name="shrink">Amount of units to shrink</param>
        private void AdjustWindowHeight(double shrink)
        {
            AdjustHeight(GridElementSize * (gridCBS.RowDefinitions.Count) + DefaultWindowSize, shrink);
        }

        /// <summary>
        /// Adjusts the height according to its parameters
        /// </summary>
        /// <param name="newHeight">The new height.</param>
        /// <param name="shrink">The shrink.</param>
        public void AdjustHeight(double newHeight, double shrink)
        {
            double newMinHeight = MinHeight;

            // A positive shrink lowers the minimum, but never below the markup minimum; zero or a
            // negative value leaves the minimum as it is.
            if (shrink > 0)
            {
                newMinHeight -= shrink;
                if (newMinHeight < _defaultMinHeight)
                {
                    newMinHeight = _defaultMinHeight;
                }
            }

            // A requested height smaller than the minimum is raised to the minimum.
            if (newHeight < newMinHeight)
                newHeight = newMinHeight;
            if (Height != newHeight)
            {
                // Minimum and height are set together, so the new height also becomes the smallest
                // size the user can drag the window to. For example, MinHeight 464 with shrink 32
                // and 3 rows gives a minimum of 432 and a height of 432.
                MinHeight = newHeight;
                Height = newHeight;
            }
        }

        /// <summary>
        /// Handles the KeyUp event of the cmbGroupBy0 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="KeyEventArgs"/> instance containing the event data.</param>
        private void cmbGroupBy0_KeyUp(object sender, KeyEventArgs e)
        {
            // Typing in any group-by combo box may append a row; AddGroupByRow itself checks
            // whether the last row is filled.
            AddGroupByRow(true);
        }

        /// <summary>
        /// Handles the OnSelectionChanged event of the cmbGroupBy0 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void cmbGroupBy0_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selecting a parameter in any group-by combo box may append a row, subject to the
            // same last-row check.
            AddGroupByRow(true);
        }

        public void Dispose()
        {
            // Disposing closes the window, so a using block around the dialog closes it on exit.
            Close();
        }

        /// <summary>
        /// Handles the OnClick event of the Save_OnClick control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void Save_OnClick(object sender, RoutedEventArgs e)
        {
            var newParameterGroupings = new List<(Parameter parameter, List<string> intervals)>();
            var invalidRows = new Dictionary<int, List<string>>();

            // Rows from 1 upward are read. A row whose combo box has no Parameter as
            // SelectedValue, such as the empty bottom row, is skipped without validation.
            for (var i = 1; i < gridCBS.RowDefinitions.Count; i++)
            {
                ComboBox cmb = GetControlFromPosition(1, i) as ComboBox;
                TextBox txt = GetControlFromPosition(3, i) as TextBox;

                var parameter = cmb?.SelectedValue as Parameter;

                if (parameter != null)
                {
                    try
                    {
                        // Throws with a user-facing message when the intervals are missing or
                        // malformed. It returns null for parameter types without a validator, and
                        // such rows are left out of the result.
                        var intervals = ValidateRowContent(parameter, txt?.Text);

                        if (intervals != null)
                        {
                            newParameterGroupings.Add((parameter, intervals));
                        }
                    }
                    catch (Exception exception)
                    {
                        // Messages are collected per grid row so they can be shown together in
                        // that row's tooltip.
                        if (invalidRows.TryGetValue(i, out List<string> error))
                        {
                            error.Add(exception.Message);
                        }
                        else
                        {
                            invalidRows.Add(i, new List<string> { exception.Message });
                        }
                    }
                }
            }

            // Any invalid row blocks saving: nothing is written to the export type, and the window
            // stays open with the faulty text boxes highlighted.
            if (invalidRows.Any())
            {
                // The error icon is loaded from an Images folder beside the executing assembly's
                // file.
                string fileLocation = Assembly.GetExecutingAssembly().Location;
                foreach (var invalidRow in invalidRows)
                {
                    var txt = GetControlFromPosition(3, invalidRow.Key) as TextBox;
                    // The extra right padding keeps typed text clear of the icon drawn at the
                    // right edge of the background.
                    txt.Padding = new Thickness(2, 0, 27, 0);
                    txt.BorderBrush = new SolidColorBrush { Color = Color.FromRgb(255, 0, 51) };
                    txt.BorderThickness = new Thickness(3);
                    // Only the TranslateTransform moves anything, shifting the icon 3 units left
                    // of the right edge; the scale, skew and rotate transforms are left at their
                    // identity defaults.
                    txt.Background = new ImageBrush
                    {
                        ImageSource =
                            new BitmapImage(new Uri(
                                Path.GetDirectoryName(fileLocation) +
                                "\\Images\\errorIcon.png",
                                UriKind.Absolute)),
                        AlignmentX = AlignmentX.Right,
                        Stretch = Stretch.Uniform,
                        Transform = new TransformGroup()
                        {
                            Children = new TransformCollection(
                                new List<Transform>()
                                {
                                    new ScaleTransform(),
                                    new SkewTransform(),
                                    new RotateTransform(),
                                    new TranslateTransform(-3, 0)
                                })
                        }
                    };
                    txt.ToolTip = new ToolTip
                    {
                        BorderBrush = new SolidColorBrush { Color = Color.FromRgb(255, 0, 51) },
                        BorderThickness = new Thickness(1),
                        Content = string.Join(Environment.NewLine, invalidRow.Value)
                    };
                }
            }
            else
            {
                // The existing list instance is cleared before it is replaced, so any other holder
                // of that list also sees it emptied.
                _exportObjectType.ParameterGroupings.Clear();
                _exportObjectType.ParameterGroupings = newParameterGroupings;
                // DialogResult becomes true only when at least one grouping was saved. Saving an
                // empty set turns grouping off and closes without setting DialogResult.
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

        private List<string> ValidateRowContent(Parameter parameter, string intervalList)
        {
            // A selected parameter with blank intervals is an error, not an empty grouping.
            if (parameter == null || string.IsNullOrEmpty(intervalList))
                throw new Exception("Intervals can not be empty");

            // Extract all strings separated by ";" and remove all white spaces.
            var intervals = Regex.Split(intervalList.Trim().Replace(" ", ""), @"(?=[;])")
                .Where(s => !string.IsNullOrWhiteSpace(s)).Distinct().ToList();

            // The lookahead split keeps each ';' at the start of the following piece, so "0-5;
            // 5-10" becomes "0-5" and ";5-10", and Distinct then drops exact repeats. Input made
            // only of spaces trims to "" and reaches this check with no pieces.
            if (intervals.Count == 0)
            {
                throw new Exception("Incorrectly formatted. Intervals should be divided using a semicolon.");
            }

            // Text and Invalid types get text validation and the listed numeric types get number
            // validation; any other type falls through to null.
            switch (parameter.Definition.ParameterType)
            {
                case ParameterType.Invalid:
                case ParameterType.Text:
                    return ValidateTextType(intervals);
                case ParameterType.Integer:
                case ParameterType.Number:
                case ParameterType.Length:
                case ParameterType.Area:
                case ParameterType.Volume:
                case ParameterType.Angle:
                case ParameterType.Currency:
                case ParameterType.MassDensity:
                case ParameterType.ForcePerLength:
                case ParameterType.ElectricCurrent:
                case ParameterType.FlowDensity:
                    return ValidateNumberType(intervals);
            }

            // Null tells Save to omit the row without reporting an error.
            return null;
        }

        private List<string> ValidateTextType(List<string> intervals)
        {
            var validatedIntervals = new List<string>();

            // Validates the interval lists to ensure that the format is correct.
            // The root rule is that each interval text needs to start with a ";" unless its the first interval.
            // Only one "*" and one "$" are allowed in an interval.
            // Hence a size consists of a minimum of two characters `;` and one text character.
            foreach (var intervaltext in intervals)
            {
                var interval = intervaltext.Trim();
                // First() cannot fail here because empty and whitespace-only pieces were filtered
                // out earlier. Removing the leading ';' can still leave an empty string, for
                // example the middle piece ";" of "a;;b".
                if (interval.First() == ';')
                {
                    interval = interval.Remove(0, 1);
                }

                // An empty remainder, such as the lone ';' from a doubled or trailing semicolon,
                // is rejected.
                if (interval.Length <= 0)
                {
                    throw new Exception("Incorrect formatted interval");
                }

                if (interval.Count(c => c == '$') > 1)
                {
                    throw new Exception("Only one character of type \"$\" allowed in an interval");
                }

                if (interval.Count(c => c == '*') > 1)
                {
                    throw new Exception("Only one character of type \"*\" allowed in an interval");
                }

                if (interval.Count(c => c == ';') > 0)
                {
                    throw new Exception("Character of type \";\" are not allowed in an interval");
                }

                // The interval is stored without its leading ';', so saved intervals hold only the
                // user's text.
                validatedIntervals.Add(interval);

            }

            return validatedIntervals;
        }

        private List<string> ValidateNumberType(List<string> intervals)
        {
            var validatedIntervals = new List<string>();

            // Validates the interval lists to ensure that the format is correct.
            // The root rule is that each interval text needs to start with a ";" unless its the first interval.
            // For a number there needs to be a specific format like this X - Y.
            // Types of valid formats are (-, <=, >=, <, >).
            // Only one "*" and one "$" are allowed in an interval.
            // Hence a size consists of a minimum of two characters `;` and one number character.
            foreach (var intervaltext in intervals)
            {
                var interval = intervaltext.Trim();

                if (interval.First() == ';')
                {
                    interval = interval.Remove(0, 1);
                }

                if (interval.Length <= 0)
                {
                    throw new Exception("Incorrect formatted interval");
                }

                if (interval.Count(c => c == ';') > 0)
                {
                    throw new Exception("Character of type \";\" are not allowed in an interval");
                }

                // Each operand between operator characters may contain at most one comma:
                // "1,5-2,25" passes and "1,2,3-4" fails.
                if (interval.Split('-', '<', '>', '=').Any(p => p.Count(c => c == ',') > 1))
                {
                    throw new Exception("Only one comma allowed in a number");
                }

                if (interval.Count(c => c == '$') > 1)
                {
                    throw new Exception("Only one character of type \"$\" allowed in an interval");
                }

                if (interval.Count(c => c == '*') > 1)
                {
                    throw new Exception("Only one character of type \"*\" allowed in an interval");
                }

                // At most one '-' is allowed and '-' also serves as the separator, so negative
                // values cannot be written.
                if (interval.Count(c => c == '-') > 1)
                {
                    throw new Exception("Only one character of type \"-\" allowed in an interval");
                }

                if (interval.Count(c => c == '<') > 1)
                {
                    throw new Exception("Only one character of type \"<\" allowed in a number interval");
                }

                if (interval.Count(c => c == '>') > 1)
                {
                    throw new Exception("Only one character of type \">\" allowed in a number interval");
                }

                if (interval.Count(c => c == '=') > 1)
                {
                    throw new Exception("Only one character of type \"=\" allowed in a number interval");
                }

                // After removing wildcards, operators and commas, only digits may remain, so a '.'
                // or a letter fails; the comma is the only accepted decimal mark.
                var numberCheck = interval.Replace("*", "").Replace("$", "").Replace("<", "").Replace(",", "")
                    .Replace(">", "").Replace("=", "").Replace("-", "");
                if (!numberCheck.All(char.IsDigit))
                {
                    throw new Exception("Characters is not valid in a number interval");
                }

                var validAssignments = new List<string> { "-", "<=", ">=", "<", ">" };
                // Removing wildcards, commas and digits leaves just the operator: "1,5-10" yields
                // "-" and "2<=8" yields "<=", while "5=6" yields "=", which is rejected below.
                var assignment = Regex.Replace(interval.Replace("*", "").Replace("$", "").Replace(",", ""),
                    "[0-9]", string.Empty);

                // A lone '*' or '$' is accepted without any operator or operands.
                var matchWithAll =
                    interval.Length == 1 && (interval.First().Equals('*') || interval.First().Equals('$'));
                if (!validAssignments.Contains(assignment) && !matchWithAll)
                {
                    throw new Exception("Invalid separator. The separator has to be one of the following \"(-, <=, >=, <, >)\"");
                }

                // Both operands are required, so "<=5" fails with an empty left side and "5<" with
                // an empty right side. For a lone wildcard, the checks short-circuit before values
                // is indexed.
                var values = interval.Split(new[] { assignment }, StringSplitOptions.None);

                if (!matchWithAll && values[0].Length <= 0)
                {
                    throw new Exception("There needs to be at least one value on the left hand side of the separator");
                }

                if (!matchWithAll && values[1].Length <= 0)
                {
                    throw new Exception("There needs to be at least one value on the right hand side of the separator");
                }

                // Stored with the leading ';' removed and otherwise exactly as typed, including
                // any wildcards and commas.
                validatedIntervals.Add(interval);
            }

            return validatedIntervals;
        }

        /// <summary>
        /// Handles the OnClick event of the Cancel_OnClick control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void Cancel_OnClick(object sender, RoutedEventArgs e)
        {
            // Closes without touching the export type's groupings.
            Close();
        }

        /// <summary>
        /// Handles the Click event of the advanced control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void advanced_Click(object sender, RoutedEventArgs e)
        {
            var adv = new Advanced();
            // Shown modelessly with Show, so this window stays usable while the other one is open.
            adv.Show();
        }
    }
}
