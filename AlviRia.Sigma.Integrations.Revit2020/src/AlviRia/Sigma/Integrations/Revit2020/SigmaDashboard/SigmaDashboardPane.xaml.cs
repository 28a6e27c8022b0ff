/*
 * Hosts a Revit dockable pane. Its first tab shows project key figures in a data grid, and each
 * further tab shows one insight view as a tree whose markup is built as XAML text at run time.
 * SigmaDashboard_InitializeTabItem registers each view under its tab index as a string, and
 * SigmaDashboard_LoadCollectionData later finds it again from tc.SelectedIndex. Data is fetched
 * through SigmaDashboardCommand.EventHandler, which the combo box and tab-change handlers ask to
 * recalculate. An insight tab builds its layout once and only refills its DataContext after an
 * invalidation, while SigmaDashboard_Finalize removes the added tabs and clears that cache.
 */
using System;
using System.Text;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

using System.Collections.Generic;

using Autodesk.Revit.UI;

using Sigma;
using AlviRia.Sigma;

namespace AlviRia.Sigma.Integrations.Revit2026.SigmaDashboard
{
    /// <summary>
    /// Interaction logic for SigmaDashboardPane.xaml
    /// </summary>
    public partial class SigmaDashboardPane : UserControl, IDockablePaneProvider
    {
        /// <summary>
        /// Maps a tab index, as a string, to the insight view on that tab.
        /// SigmaDashboard_LoadCollectionData handles index 0 through dg and never looks it up here.
        /// Entries are added in step with tc.Items and cleared with them, so the keys stay equal to
        /// the tab positions.
        /// </summary>
        private Dictionary<string, SigmaInsightTab> _insightTab
            = new Dictionary<string, SigmaInsightTab>();

        /// <summary>
        /// True when the combo box is past its first entry; exposed read-only through OnlySelected.
        /// </summary>
        private bool _onlySelected = false;

        public SigmaDashboardPane()
        {
            // Set before InitializeComponent so bindings format numbers and dates with the current
            // culture; WPF otherwise uses en-US whatever the system settings.
            this.Language = System.Windows.Markup.XmlLanguage.GetLanguage
                           (System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag);
            InitializeComponent();
        }

        #region IDockablePaneProvider implementation

        /// <summary>
        /// The pane supplies itself as the content and opens as a tab behind the Properties
        /// palette.
        /// </summary>
        public void SetupDockablePane(DockablePaneProviderData data)
        {
            // Set up a data.FrameworkElement (deemed the "content" of this window) => (this) 
            data.FrameworkElement = this;

            // Set up sigma dashboard panel tabbed behind the Properties window 
            data.InitialState.DockPosition = DockPosition.Tabbed;
            data.InitialState.TabBehind = DockablePanes.BuiltInDockablePanes.PropertiesPalette;
        }

        #endregion

        private void SigmaDashboard_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void SigmaDashboard_Unloaded(object sender, RoutedEventArgs e)
        {
            // force stop of the event handler
            SigmaDashboardCommand.EventHandler.Stop();
        }

        private void SigmaDashboard_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any entry after the first selects the selected-only mode. The flag is stored before
            // the recalculation is requested, so OnlySelected already holds the new value when the
            // handler runs.
            _onlySelected = (this.cb.SelectedIndex > 0);
            // Passes true, where a tab change passes false.
            SigmaDashboardCommand.EventHandler.Recalculate(true);
        }

        /// <summary>
        /// Read-only view of the combo box choice, kept in _onlySelected.
        /// </summary>
        public bool OnlySelected
        {
            get
            {
                return _onlySelected;
            }
        }

        public void SigmaDashboard_InitializeTabItem(ISigmaInsightView insightView)
        {
            TabItem ti = new TabItem();
            // Items.Add returns the new tab's position, which becomes the dictionary key; the tab
            // stays empty until it is selected and loaded.
            int index = tc.Items.Add(ti);

            ti.Header = insightView.Name;
            _insightTab.Add(index.ToString(), new SigmaInsightTab(insightView));
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Passes false, unlike the combo box handler.
            SigmaDashboardCommand.EventHandler.Recalculate(false);
        }

        /// <summary>
        /// Fills whichever tab is selected. With invalidate set, the grid source and the
        /// DataContext of every tab after the first are dropped, but built tab content is kept, so
        /// only the data has to be reloaded. Tab 0 is filled from the project's key figures for
        /// item. Any other tab gets its layout built once from XAML and its data set whenever its
        /// DataContext is null. Unselected tabs are left as they are until they become selected.
        /// </summary>
        public void SigmaDashboard_LoadCollectionData(ISigmaProject project, ISigmaItem item, bool invalidate)
        {
            if (invalidate)
            {
                dg.ItemsSource = null;
                // Starts at 1 because tab 0 shows its data through dg rather than through a
                // DataContext.
                for (int c = 1; c < tc.Items.Count; c++)
                {
                    (tc.Items[c] as TabItem).DataContext = null;
                }
            }

            if (tc.SelectedIndex == 0)
            {
                // The evaluation is skipped while the grid still holds data, so repeated calls
                // without invalidate do no work for this tab.
                if (dg.ItemsSource == null)
                {
                    dg.ItemsSource = SigmaDashboardCommand.EventHandler.LoadCollectionData
                        (project.KeyFigures.EvaluateProjectKeyfigures(item));
                }
            }
            else
            {
                TabItem ti = tc.SelectedItem as TabItem;
                string tabIndex = tc.SelectedIndex.ToString();
                // The dictionary indexer throws KeyNotFoundException if the selected tab was not
                // added through SigmaDashboard_InitializeTabItem.
                SigmaInsightTab insightTab = _insightTab[tabIndex];

                List<string> headers = null;
                int noOfLevels = 0;
                SigmaItemInsight insightData = null;

                // headers stays null when only the data is missing, since the headers are used
                // only to build the layout.
                if (ti.Content == null || ti.DataContext == null)
                {
                    if (ti.Content == null)
                    {
                        headers = new List<string>();
                    }
                    insightData = SigmaDashboardCommand.EventHandler.LoadCollectionData
                            (insightTab.InsightView, item, ref headers, ref noOfLevels);
                }

                if (ti.Content == null)
                {
                    // The first sub item is the model for the column counts and names, so the
                    // insight needs at least one sub item when the layout is built. The level
                    // count is raised by one: a loader result of 2 gives three nested templates
                    // using styles Level0 to Level2.
                    Border dynControl = LoadDynamicXAML(insightData.SubItems[0], headers, tabIndex, noOfLevels + 1);
                    ti.Content = dynControl;
                }

                // After an invalidation the content already exists, so only this step runs and the
                // existing bindings show the new data.
                if (ti.DataContext == null)
                {
                    ti.DataContext = insightData;
                }
            }
        }

        /// <summary>
        /// Returns the pane to its first tab alone. Tab 0 is selected first so the selection is not
        /// on a tab being removed.
        /// </summary>
        public void SigmaDashboard_Finalize()
        {
            tc.SelectedIndex = 0;

            // Runs from the last index down, so removing a tab never shifts the indices still to
            // be visited.
            for (int c = tc.Items.Count - 1; c > 0; c--)
            {
                tc.Items.RemoveAt(c);
            }

            dg.ItemsSource = null;
            // Cleared together with the tabs, since re-added tabs reuse the same index keys and
            // Dictionary.Add would throw on an existing key.
            _insightTab.Clear();

            // Forces a collection once the tab content and data are released.
            GC.Collect();
        }

        public bool HasActiveTabs
        {
            get 
            {
                // True while the grid has data or any insight tab is registered.
                return (dg.ItemsSource != null || _insightTab.Count > 0);
            }
        }

        #region XAML

        /// <summary>
        /// Builds one insight tab's visual tree as XAML text and parses it with XamlReader. The
        /// result is a Border holding the TextBlock styles and a grid: row 0 is a header and row 1
        /// a TreeView bound to SubItems. The grid is a shared-size scope, so header cells and tree
        /// cells in the same SharedSizeGroup share one width.
        /// </summary>
        private Border LoadDynamicXAML(SigmaItemInsight sigmaItemInsight, List<string> headers, string tabIndex, int noOfLevels)
        {
            StringBuilder xaml = new StringBuilder(@"<Border ");
            xaml.Append("xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' ");
            xaml.Append("xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' ");
            xaml.Append("BorderBrush='Gray' BorderThickness='1'>");
            xaml.Append(@"<Border.Resources>");
            xaml.Append(@"    <Style x:Key='TextBlockStyle' TargetType='{x:Type TextBlock}'>");
            xaml.Append(@"        <Setter Property='Margin' Value='3 0 3 0'/>");
            xaml.Append(@"    </Style>");
            xaml.Append(@"    <Style x:Key='TextBlockRightStyle' TargetType='{x:Type TextBlock}' BasedOn='{StaticResource TextBlockStyle}'>");
            xaml.Append(@"        <Setter Property='HorizontalAlignment' Value='Right'/>");
            xaml.Append(@"    </Style>");
            xaml.Append(@"    <Style x:Key='TextBlockBoldStyle' TargetType='{x:Type TextBlock}' BasedOn='{StaticResource TextBlockStyle}'>");
            xaml.Append(@"        <Setter Property='FontWeight' Value='Bold'/>");
            xaml.Append(@"    </Style>");
            // Level k gets a style pair only when noOfLevels > k, up to level 3. This matches the
            // levels AddItemTemplate generates; for example, noOfLevels 2 defines only Level0 and
            // Level1.
            if (noOfLevels > 0)
            {
                xaml.Append(@"    <Style x:Key='TextBlockStyleLevel0' TargetType='{x:Type TextBlock}' BasedOn='{StaticResource TextBlockStyle}'>");
                xaml.Append(@"        <Setter Property='Foreground' Value='White'/>");
                xaml.Append(@"        <Setter Property='Background' Value='#FFA6CAF0'/>");
                xaml.Append(@"    </Style>");
                xaml.Append(@"    <Style x:Key='TextBlockRightStyleLevel0' TargetType='{x:Type TextBlock}' BasedOn='{StaticResource TextBlockStyleLevel0}'>");
                xaml.Append(@"        <Setter Property='HorizontalAlignment' Value='Right'/>");
                xaml.Append(@"    </Style>");
                if (noOfLevels > 1)
                {
                    xaml.Append(@"    <Style x:Key='TextBlockStyleLevel1' TargetType='{x:Type TextBlock}' BasedOn='{StaticResource TextBlockStyle}'>");
                    xaml.Append(@"        <Setter Property='Background' Value='#FFC2DAF5'/>");
                    xaml.Append(@"    </Style>");
                    xaml.Append(@"    <Style x:Key='TextBlockRightStyleLevel1' TargetType='{x:Type TextBlock}' BasedOn='{StaticResource TextBlockStyleLevel1}'>");
                    xaml.Append(@"        <Setter Property='HorizontalAlignment' Value='Right'/>");
                    xaml.Append(@"    </Style>");
                    if (noOfLevels > 2)
                    {
                        xaml.Append(@"    <Style x:Key='TextBlockStyleLevel2' TargetType='{x:Type TextBlock}' BasedOn='{StaticResource TextBlockStyle}'>");
                        xaml.Append(@"        <Setter Property='Background' Value='#FFDEEBF9'/>");
                        xaml.Append(@"    </Style>");
                        xaml.Append(@"    <Style x:Key='TextBlockRightStyleLevel2' TargetType='{x:Type TextBlock}' BasedOn='{StaticResource TextBlockStyleLevel2}'>");
                        xaml.Append(@"        <Setter Property='HorizontalAlignment' Value='Right'/>");
                        xaml.Append(@"    </Style>");
                        if (noOfLevels > 3)
                        {
                            xaml.Append(@"    <Style x:Key='TextBlockStyleLevel3' TargetType='{x:Type TextBlock}' BasedOn='{StaticResource TextBlockStyle}'>");
                            xaml.Append(@"        <Setter Property='Background' Value='#FFF9FBFD'/>");
                            xaml.Append(@"    </Style>");
                            xaml.Append(@"    <Style x:Key='TextBlockRightStyleLevel3' TargetType='{x:Type TextBlock}' BasedOn='{StaticResource TextBlockStyleLevel3}'>");
                            xaml.Append(@"        <Setter Property='HorizontalAlignment' Value='Right'/>");
                            xaml.Append(@"    </Style>");
                        }
                    }
                }
            }

            xaml.Append(@"</Border.Resources>");

            // tabIndex keeps the grid name unique per tab, for example gridInsight2 for tab 2.
            xaml.AppendFormat(@"<Grid x:Name='gridInsight{0}' Grid.IsSharedSizeScope='True'>", tabIndex);
            xaml.Append(@"    <Grid.RowDefinitions>");
            xaml.Append(@"        <RowDefinition Height='Auto'/>");
            xaml.Append(@"        <RowDefinition/>");
            xaml.Append(@"        <RowDefinition Height='Auto'/>");
            xaml.Append(@"        <RowDefinition Height='Auto'/>");
            xaml.Append(@"        <RowDefinition Height='Auto'/>");
            xaml.Append(@"    </Grid.RowDefinitions>");
            xaml.Append(@"<TreeViewItem Grid.Row='0' BorderThickness='1' Background='#FFF2F4F7'>");
            xaml.Append(@"    <TreeViewItem.Header>");
            xaml.Append(@"        <Grid>");
            // The header uses the level-0 column set, so each caption shares its column group with
            // the matching cell in the tree rows.
            xaml.Append(AddColumnDefinitions(sigmaItemInsight, 0, noOfLevels));
            // headers[0] titles the text column, so headers needs at least one entry.
            xaml.Append(AddLine(@"    <TextBlock Grid.Column='[col]' Text='[header]' Style='{StaticResource TextBlockBoldStyle}'/>", 0, headers[0]));
            if (noOfLevels > 1)
            {
                // Puts an element in column 1, the first Toggle column, when there is more than
                // one level.
                xaml.Append(@"    <TreeViewItem Grid.Column='1' Padding='0'/>");
            }
            // Further captions start at column noOfLevels, where the custom fields begin. With
            // noOfLevels 3, headers[1] goes to column 3, so captions must list the custom fields
            // and then the fields, in order.
            for (int i = 1; i < headers.Count; i++)
            {
                xaml.Append(AddLine(@"    <TextBlock Grid.Column='[col]' Text='[header]' Style='{StaticResource TextBlockBoldStyle}'/>", noOfLevels + i - 1, headers[i]));
            }
            xaml.Append(@"        </Grid>");
            xaml.Append(@"    </TreeViewItem.Header>");
            xaml.Append(@"</TreeViewItem>");
            xaml.Append(@"<TreeView Grid.Row='1' ItemsSource='{Binding SubItems}' BorderBrush='Gray' BorderThickness='0 1 0 0'>");
            xaml.Append(AddItemTemplate(sigmaItemInsight, 0, noOfLevels));
            xaml.Append("</TreeView>");

            xaml.Append("</Grid>");
            xaml.Append("</Border>");

            // Convert a string into an array of bytes.
            var encoding = new System.Text.UTF8Encoding(false);
            // The text is encoded as UTF-8 without a byte order mark and parsed from a memory
            // stream.
            byte[] byteArray = encoding.GetBytes(xaml.ToString());

            // Create a MemoryStream.
            return System.Windows.Markup.XamlReader.Load(new System.IO.MemoryStream(byteArray)) as Border;
        }

        /// <summary>
        /// Emits the column set for one grid at a given level. Column 0 is the text column,
        /// followed by level plain columns and noOfLevels - level - 1 Toggle columns. That makes
        /// noOfLevels columns before the fields whenever level &lt; noOfLevels; for example,
        /// noOfLevels 3 and level 1 give Text, one plain and one Toggle column. Custom fields
        /// follow as CF_0, CF_1 and so on, then one column per field named after it. Field names
        /// must therefore be valid SharedSizeGroup names: letters, digits and underscores, not
        /// starting with a digit.
        /// </summary>
        private StringBuilder AddColumnDefinitions(SigmaItemInsight sigmaItemInsight, int level, int noOfLevels)
        {
            StringBuilder xaml = new StringBuilder(@"<Grid.ColumnDefinitions>");
            xaml.Append(@"    <ColumnDefinition SharedSizeGroup='Text'/>");
            for (int i = 0; i < level; i++)
            {
                xaml.Append(@"    <ColumnDefinition />");
            }
            for (int i = level + 1; i < noOfLevels; i++)
            {
                xaml.Append(@"    <ColumnDefinition SharedSizeGroup='Toggle'/>");
            }
            for (int i = 0; i < sigmaItemInsight.CustomFields.Count; i++)
            {
                xaml.AppendFormat(@"    <ColumnDefinition SharedSizeGroup='CF_{0}'/>", i.ToString());
            }
            for (int i = 0; i < sigmaItemInsight.Fields.Count; i++)
            {
                xaml.AppendFormat(@"    <ColumnDefinition SharedSizeGroup='{0}'/>", sigmaItemInsight.Fields[i].Name);
            }
            xaml.Append(@"</Grid.ColumnDefinitions>");

            return xaml;
        }

        /// <summary>
        /// Emits the container style and HierarchicalDataTemplate for one tree level, then recurses
        /// inside that template for the next level. Level 0 fills the TreeView's own
        /// ItemContainerStyle and ItemTemplate, while deeper levels fill the enclosing template's
        /// properties, so the markup nests as deep as SubItems. Each row uses the header's column
        /// layout: text first, custom fields from column noOfLevels, then fields.
        /// </summary>
        private StringBuilder AddItemTemplate(SigmaItemInsight sigmaItemInsight, int level, int noOfLevels)
        {
            StringBuilder xaml = new StringBuilder((level == 0) ? "<TreeView.ItemContainerStyle>" :
                                                    "<HierarchicalDataTemplate.ItemContainerStyle>");
            xaml.Append(@"        <Style TargetType='TreeViewItem'>");
            xaml.Append(@"            <Setter Property='IsExpanded' Value='{Binding Expanded}'/>");
            // Levels above 3 get no background setter and keep the default.
            switch (level)
            {
                case 0:
                    xaml.Append(AddLine(@"    <Setter Property='Background' Value='[color]'/>", "#FFA6CAF0"));
                    break;
                case 1:
                    xaml.Append(AddLine(@"    <Setter Property='Background' Value='[color]'/>", "#FFC2DAF5"));
                    break;
                case 2:
                    xaml.Append(AddLine(@"    <Setter Property='Background' Value='[color]'/>", "#FFDEEBF9"));
                    break;
                case 3:
                    xaml.Append(AddLine(@"    <Setter Property='Background' Value='[color]'/>", "#FFF9FBFD"));
                    break;
            }
            xaml.Append(@"        </Style>");
            xaml.Append((level == 0) ? "</TreeView.ItemContainerStyle>" :
                                        "</HierarchicalDataTemplate.ItemContainerStyle>");

            xaml.Append((level == 0) ? "<TreeView.ItemTemplate>" :
                                        "<HierarchicalDataTemplate.ItemTemplate>");
            xaml.Append(@"<HierarchicalDataTemplate ItemsSource='{Binding SubItems}'>");
            xaml.Append(@"<Grid>");
            xaml.Append(AddColumnDefinitions(sigmaItemInsight, level, noOfLevels));
            // AddLine turns [level] into Level0 to Level3, matching the styles LoadDynamicXAML
            // defines for the same noOfLevels.
            xaml.Append(AddLine(@"    <TextBlock Grid.Column='[col]' Text='{Binding [binding]}' Style='{StaticResource TextBlockStyle[level]}'/>", 0, "Text", 
                                level));
            for (int i = 0; i < sigmaItemInsight.CustomFields.Count; i++)
            {
                xaml.Append(AddLine(@"    <TextBlock Grid.Column='[col]' Text='{Binding [binding]}' Style='{StaticResource TextBlockStyle[level]}'/>",
                                noOfLevels + i, string.Format("CustomFields[{0}].Value", i.ToString()), level));
            }
            // For example, noOfLevels 2 with three custom fields puts the first field in column 5.
            int firstCol = noOfLevels + sigmaItemInsight.CustomFields.Count;
            for (int i = 0; i < sigmaItemInsight.Fields.Count; i++)
            {
                SigmaItemInsightField field = sigmaItemInsight.Fields[i];
                // Fields with a format string are right-aligned; the others use the left-aligned
                // base style.
                if (string.IsNullOrEmpty(field.Formatting))
                {
                    xaml.Append(AddLine(@"    <TextBlock Grid.Column='[col]' Text='{Binding [binding]}' Style='{StaticResource TextBlockStyle[level]}'/>", 
                                        firstCol + i, string.Format("Fields[{0}].Value", i.ToString()), level));
                }
                else
                {
                    xaml.Append(AddLine(@"    <TextBlock Grid.Column='[col]' Text='{Binding [binding]}' Style='{StaticResource TextBlockRightStyle[level]}'/>",
                                        firstCol + i, string.Format("Fields[{0}].Value", i.ToString()), level));
                }
            }
            xaml.Append(@"</Grid>");

            // Recursion stops at level noOfLevels - 1; noOfLevels 3 emits templates for levels 0,
            // 1 and 2.
            if (level + 1 < noOfLevels)
            {
                xaml.Append(AddItemTemplate(sigmaItemInsight, level + 1, noOfLevels));
            }
            xaml.Append(@"</HierarchicalDataTemplate>");
            xaml.Append((level == 0) ? "</TreeView.ItemTemplate>" :
                                        "</HierarchicalDataTemplate.ItemTemplate>");
            return xaml;
        }

        /// <summary>
        /// Builds a labelled button panel placed in row 4 of the insight grid. name picks the
        /// variant: Chart is visible and shows an upward triangle, while Hide starts collapsed and
        /// shows a downward one. The panel and button names carry tabIndex so they are unique per
        /// tab.
        /// </summary>
        private StringBuilder AddButton(string tabIndex, string name)
        {
            StringBuilder xaml = new StringBuilder();

            switch (name)
            {
                case "Chart":
                    xaml.AppendFormat(@"    <StackPanel x:Name='spButton{0}' Grid.Row='4' VerticalAlignment='Bottom'>", tabIndex);
                    break;
                case "Hide":
                    xaml.AppendFormat(@"    <StackPanel x:Name='spChart{0}' Grid.Row='4' VerticalAlignment='Bottom' Visibility='Collapsed'>", tabIndex);
                    break;
            }

            xaml.Append(@"    <Grid HorizontalAlignment='Center'>");
            xaml.Append(@"        <Grid.ColumnDefinitions>");
            xaml.Append(@"            <ColumnDefinition />");
            xaml.Append(@"            <ColumnDefinition />");
            xaml.Append(@"        </Grid.ColumnDefinitions>");
            xaml.AppendFormat(@"    <TextBlock Grid.Column='0' Text='{0}' HorizontalAlignment='Left' VerticalAlignment='Center' />", name);
            xaml.AppendFormat(@"    <Button x:Name='btn{0}{1}' Grid.Column='1' Margin='5' >", name, tabIndex);
            switch (name)
            {
                case "Chart":
                    xaml.Append(@"    <Path Fill='Black' Data='M 0 6 L 12 6 L 6 0 Z'/>");
                    break;
                case "Hide":
                    xaml.Append(@"    <Path Fill='Black' Data='M 0 0 L 6 6 L 12 0 Z'/>");
                    break;
            }
            xaml.Append(@"        </Button>");
            xaml.Append(@"    </Grid>");
            xaml.Append(@"</StackPanel>");
            return xaml;
        }

        private string AddLine(string text, int col, string header)
        {
            // The caption is XML-escaped, so quotes, ampersands or angle brackets in a header
            // cannot break the generated markup.
            return ReplaceParam(ReplaceParam(text, "col", col.ToString()), "header", System.Security.SecurityElement.Escape(header));
        }

        private string AddLine(string text, string color)
        {
            return ReplaceParam(text, "color", color); ;
        }

        private string AddLine(string text, int col, string binding, int level)
        {
            // The binding path is inserted as given, without escaping.
            text = ReplaceParam(ReplaceParam(text, "col", col.ToString()), "binding", binding);

            string param = "";
            // Levels 0 to 3 become Level0 to Level3, so level 2 selects TextBlockStyleLevel2.
            // Higher levels get an empty suffix and fall back to the plain style.
            if (level <= 3)
            {
                param = string.Format("Level{0}", level.ToString());
            }
            return ReplaceParam(text, "level", param);
        }

        /// <summary>
        /// Replaces the placeholder [param] with value and requires it to occur exactly once. With
        /// no occurrence arr[1] does not exist, and with more the text after the second occurrence
        /// is dropped. For example, Grid.Column='[col]' with param col and value 3 gives
        /// Grid.Column='3'.
        /// </summary>
        private string ReplaceParam(string text, string param, string value)
        {
            string[] arr = text.Split(new string[] { "[" + param + "]" }, StringSplitOptions.None);
            return arr[0] + value + arr[1];
        }
        #endregion
    }
}
