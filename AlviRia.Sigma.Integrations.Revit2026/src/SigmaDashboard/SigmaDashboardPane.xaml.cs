/*
 * Hosts the Sigma dashboard as a Revit dockable pane. Tab 0 shows the project key figures in a
 * data grid, and each further tab shows one insight view as a tree whose WPF layout is generated
 * as XAML text at runtime. Selection changes in the combo box and in the tab control ask
 * SigmaDashboardCommand.EventHandler to recalculate. SigmaDashboard_LoadCollectionData fills only
 * the selected tab. Each insight tab's layout is built once from the first sub item of its data
 * and then kept, while its data is dropped on invalidation and reloaded when needed.
 */
using Autodesk.Revit.UI;
using Sigma;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace AlviRia.Sigma.Integrations.Revit2026.SigmaDashboard
{
    public partial class SigmaDashboardPane : UserControl, IDockablePaneProvider
    {
        private bool _onlySelected = false;
        /// <summary>
        /// Maps a tab's index, as a string, to its insight view. The keys stay valid only while
        /// tabs are appended one after another and removed together in SigmaDashboard_Finalize.
        /// </summary>
        private readonly Dictionary<string, SigmaInsightTab> _insightTab = new Dictionary<string, SigmaInsightTab>();

        public SigmaDashboardPane()
        {
            // to enable language settings from Revit
            Language = XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag);
            
            InitializeComponent();
        }
        public void SetupDockablePane(DockablePaneProviderData data)
        {
            // Revit hosts this control itself and opens it tabbed behind the Properties palette.
            data.FrameworkElement = this as System.Windows.FrameworkElement;
            data.InitialState.DockPosition = DockPosition.Tabbed;
            data.InitialState.TabBehind = Autodesk.Revit.UI.DockablePanes.BuiltInDockablePanes.PropertiesPalette;
        }

        private void SigmaDashboard_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void SigmaDashboard_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unloading the pane stops the shared event handler.
            SigmaDashboardCommand.EventHandler.Stop();
        }

        private void SigmaDashboard_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any entry after the first turns OnlySelected on. The recalculation is requested with
            // true here, while a tab switch passes false.
            _onlySelected = cb.SelectedIndex > 0;
            SigmaDashboardCommand.EventHandler.Recalculate(true);
        }

        public bool OnlySelected => _onlySelected;

        public void SigmaDashboard_InitializeTabItem(ISigmaInsightView insightView)
        {
            TabItem tab = new TabItem();
            // Items.Add returns the new tab's index, which becomes the dictionary key.
            // Dictionary.Add throws on a key that is already there, so tabs must be cleared
            // through SigmaDashboard_Finalize before they are added again.
            int ix = tc.Items.Add(tab);
            tab.Header = insightView.Name;
            _insightTab.Add(ix.ToString(), new SigmaInsightTab(insightView));
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SigmaDashboardCommand.EventHandler.Recalculate(false);
        }

        public void SigmaDashboard_LoadCollectionData(ISigmaProject project, ISigmaItem item, bool invalidate)
        {
            // Invalidation drops the grid data and every insight tab's DataContext but keeps the
            // generated Content, so layouts are reused and only the data is evaluated again. The
            // loop starts at 1 because tab 0 holds the grid.
            if (invalidate)
            {
                dg.ItemsSource = null;
                for (int i = 1; i < tc.Items.Count; i++)
                {
                    TabItem tabItem = tc.Items[i] as TabItem;
                    tabItem.DataContext = null;
                }
            }

            if (tc.SelectedIndex == 0)
            {
                // The key figures are evaluated only while the grid is empty, so a tab switch
                // without invalidation reuses them.
                if (dg.ItemsSource == null)
                    dg.ItemsSource = SigmaDashboardCommand.EventHandler.LoadCollectionData(project.KeyFigures.EvaluateProjectKeyfigures(item));
            }
            else
            {
                TabItem selectedTab = tc.SelectedItem as TabItem;
                string tabIndex = tc.SelectedIndex.ToString();
                SigmaInsightTab sigmaInsightTab = _insightTab[tabIndex];

                // insight layout in xaml is structured in "levels"
                // and "headers" are used for predefined titles of fields
                List<string> headers = null;
                int nLevels = 0;
                SigmaItemInsight sigmaItemInsight = null;
                // evaluate data since it's required for building xaml or for rendering data
                if (selectedTab.Content == null || selectedTab.DataContext == null)
                {
                    // A headers list is passed only when a layout has to be built; otherwise it
                    // stays null.
                    if (selectedTab.Content == null)
                        headers = new List<string>();
                    sigmaItemInsight = SigmaDashboardCommand.EventHandler.LoadCollectionData(sigmaInsightTab.InsightView, item, ref headers, ref nLevels);
                }

                if (selectedTab.Content == null)
                {
                    // The first sub item serves as the template for every node's columns. One
                    // level is added to nLevels, so a result of 2 gives three nested item
                    // templates.
                    Border border = LoadDynamicXAML(sigmaItemInsight.SubItems[0], headers, tabIndex, nLevels + 1);
                    selectedTab.Content = border;
                }

                // The generated TreeView binds to SubItems, so the DataContext is the returned
                // item itself, not its first sub item.
                if (selectedTab.DataContext == null)
                    selectedTab.DataContext = sigmaItemInsight;
            }
        }

        public void SigmaDashboard_Finalize()
        {
            // Tab 0 is selected before removal. Tabs are removed from the end down to index 1, so
            // the key figure tab stays and the remaining indices don't shift during the loop.
            tc.SelectedIndex = 0;
            for (int i = tc.Items.Count - 1; i > 0; i--)
                tc.Items.RemoveAt(i);
            dg.ItemsSource = null;
            // Clearing the keys lets the next SigmaDashboard_InitializeTabItem calls reuse indices
            // 1, 2 and onward without duplicate keys.
            _insightTab.Clear();
            GC.Collect();
        }

        public bool HasActiveTabs => dg.ItemsSource != null || _insightTab.Count > 0;

        private Border LoadDynamicXAML(SigmaItemInsight sigmaItemInsight, List<string> headers, string tabIndex, int noOfLevels)
        {
            // Builds the tab's content as one XAML string and parses it. Styles are emitted for as
            // many levels as the tree has, up to four, each with its own background and a
            // right-aligned variant. AddItemTemplate refers only to the styles of levels below
            // noOfLevels, so every StaticResource it names is defined here.
            StringBuilder sb = new StringBuilder("<Border ");
            sb.Append("xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' ");
            sb.Append("xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' ");
            sb.Append("BorderBrush='Gray' BorderThickness='1'>");
            sb.Append("<Border.Resources>");
            sb.Append("    <Style x:Key='TextBlockStyle' TargetType='{x:Type TextBlock}'>");
            sb.Append("        <Setter Property='Margin' Value='3 0 3 0'/>");
            sb.Append("    </Style>");
            sb.Append("    <Style x:Key='TextBlockRightStyle' TargetType='{x:Type TextBlock}' BasedOn='{StaticResource TextBlockStyle}'>");
            sb.Append("        <Setter Property='HorizontalAlignment' Value='Right'/>");
            sb.Append("    </Style>");
            sb.Append("    <Style x:Key='TextBlockBoldStyle' TargetType='{x:Type TextBlock}' BasedOn='{StaticResource TextBlockStyle}'>");
            sb.Append("        <Setter Property='FontWeight' Value='Bold'/>");
            sb.Append("    </Style>");
            if (noOfLevels > 0) // level0
            {
                sb.Append("    <Style x:Key='TextBlockStyleLevel0' TargetType='{x:Type TextBlock}' BasedOn='{StaticResource TextBlockStyle}'>");
                sb.Append("        <Setter Property='Foreground' Value='White'/>");
                sb.Append("        <Setter Property='Background' Value='#FFA6CAF0'/>");
                sb.Append("    </Style>");
                sb.Append("    <Style x:Key='TextBlockRightStyleLevel0' TargetType='{x:Type TextBlock}' BasedOn='{StaticResource TextBlockStyleLevel0}'>");
                sb.Append("        <Setter Property='HorizontalAlignment' Value='Right'/>");
                sb.Append("    </Style>");
                if (noOfLevels > 1) // level1
                {
                    sb.Append("    <Style x:Key='TextBlockStyleLevel1' TargetType='{x:Type TextBlock}' BasedOn='{StaticResource TextBlockStyle}'>");
                    sb.Append("        <Setter Property='Background' Value='#FFC2DAF5'/>");
                    sb.Append("    </Style>");
                    sb.Append("    <Style x:Key='TextBlockRightStyleLevel1' TargetType='{x:Type TextBlock}' BasedOn='{StaticResource TextBlockStyleLevel1}'>");
                    sb.Append("        <Setter Property='HorizontalAlignment' Value='Right'/>");
                    sb.Append("    </Style>");

                    if (noOfLevels > 2) // level2
                    {
                        sb.Append("    <Style x:Key='TextBlockStyleLevel2' TargetType='{x:Type TextBlock}' BasedOn='{StaticResource TextBlockStyle}'>");
                        sb.Append("        <Setter Property='Background' Value='#FFDEEBF9'/>");
                        sb.Append("    </Style>");
                        sb.Append("    <Style x:Key='TextBlockRightStyleLevel2' TargetType='{x:Type TextBlock}' BasedOn='{StaticResource TextBlockStyleLevel2}'>");
                        sb.Append("        <Setter Property='HorizontalAlignment' Value='Right'/>");
                        sb.Append("    </Style>");

                        if (noOfLevels > 3) // level3
                        {
                            sb.Append("    <Style x:Key='TextBlockStyleLevel3' TargetType='{x:Type TextBlock}' BasedOn='{StaticResource TextBlockStyle}'>");
                            sb.Append("        <Setter Property='Background' Value='#FFF9FBFD'/>");
                            sb.Append("    </Style>");
                            sb.Append("    <Style x:Key='TextBlockRightStyleLevel3' TargetType='{x:Type TextBlock}' BasedOn='{StaticResource TextBlockStyleLevel3}'>");
                            sb.Append("        <Setter Property='HorizontalAlignment' Value='Right'/>");
                            sb.Append("    </Style>");
                        }
                    }
                }
            }
            sb.Append("</Border.Resources>");
            
            // Grid.IsSharedSizeScope makes columns with the same SharedSizeGroup share one width
            // across the header row and every tree row, which keeps values aligned under their
            // headers.
            sb.AppendFormat("<Grid x:Name='gridInsight{0}' Grid.IsSharedSizeScope='True'>", tabIndex);
            sb.Append("    <Grid.RowDefinitions>");
            sb.Append("        <RowDefinition Height='Auto'/>");
            sb.Append("        <RowDefinition/>");
            sb.Append("        <RowDefinition Height='Auto'/>");
            sb.Append("        <RowDefinition Height='Auto'/>");
            sb.Append("        <RowDefinition Height='Auto'/>");
            sb.Append("    </Grid.RowDefinitions>");

            // header
            sb.Append("<TreeViewItem Grid.Row='0' BorderThickness='1' Background='#FFF2F4F7'>");
            sb.Append("    <TreeViewItem.Header>");
            sb.Append("        <Grid>");
            sb.Append(AddColumnDefinitions(sigmaItemInsight, 0, noOfLevels));
            // headers[0] sits over the Text column. headers[j] for j ≥ 1 goes to column noOfLevels
            // + j - 1, where the custom field columns begin, followed by the field columns; with 3
            // levels, headers[1] lands in column 3.
            sb.Append(AddLine("    <TextBlock Grid.Column='[col]' Text='[header]' Style='{StaticResource TextBlockBoldStyle}'/>", 0, headers[0]));
            if (noOfLevels > 1)
                sb.Append("    <TreeViewItem Grid.Column='1' Padding='0'/>");
            for (int j = 1; j < headers.Count; j++)
                sb.Append(AddLine("    <TextBlock Grid.Column='[col]' Text='[header]' Style='{StaticResource TextBlockBoldStyle}'/>", noOfLevels + j - 1, headers[j]));
            sb.Append("        </Grid>");
            sb.Append("    </TreeViewItem.Header>");
            sb.Append("</TreeViewItem>");

            // tree
            sb.Append("<TreeView Grid.Row='1' ItemsSource='{Binding SubItems}' BorderBrush='Gray' BorderThickness='0 1 0 0'>");
            sb.Append(AddItemTemplate(sigmaItemInsight, 0, noOfLevels));
            sb.Append("</TreeView>");

            sb.Append("</Grid>");
            sb.Append("</Border>");

            // The markup is encoded as UTF-8 without a byte order mark. Parse errors in the
            // generated text surface here as exceptions.
            return XamlReader.Load(new MemoryStream(new UTF8Encoding(false).GetBytes(sb.ToString()))) as Border;
        }

        /// <summary>
        /// Every level yields exactly noOfLevels leading columns: one Text column, level star
        /// columns and noOfLevels - level - 1 Toggle columns. With noOfLevels 3 that is Text,
        /// Toggle, Toggle at level 0 and Text, star, star at level 2. So the custom field and field
        /// columns start at index 3 on every level, and their shared size groups line up.
        /// </summary>
        private StringBuilder AddColumnDefinitions(SigmaItemInsight sigmaItemInsight, int level, int noOfLevels)
        {
            StringBuilder sb = new StringBuilder("<Grid.ColumnDefinitions>");
            sb.Append("    <ColumnDefinition SharedSizeGroup='Text'/>");
            for (int i = 0; i < level; i++)
                sb.Append("    <ColumnDefinition />");
            for (int i = level + 1; i < noOfLevels; i++)
                sb.Append("    <ColumnDefinition SharedSizeGroup='Toggle'/>");
            // Custom field columns are grouped by position and field columns by field name.
            for (int i = 0; i < sigmaItemInsight.CustomFields.Count; i++)
                sb.Append($"    <ColumnDefinition SharedSizeGroup='CF_{i.ToString()}'/>");
            for (int i = 0; i < sigmaItemInsight.Fields.Count; i++)
                sb.Append($"    <ColumnDefinition SharedSizeGroup='{sigmaItemInsight.Fields[i].Name}'/>");
            sb.Append("</Grid.ColumnDefinitions>");
            return sb;
        }
        /// <summary>
        /// Emits the container style and item template for one tree level, then recurses for the
        /// next, nesting each deeper template inside the one before. Level 0 uses TreeView property
        /// elements and deeper levels use HierarchicalDataTemplate ones. The recursion stops at
        /// level noOfLevels - 1.
        /// </summary>
        private StringBuilder AddItemTemplate(SigmaItemInsight sigmaItemInsight, int level, int noOfLevels)
        {
            StringBuilder sb = new StringBuilder(level == 0 ? "<TreeView.ItemContainerStyle>" : "<HierarchicalDataTemplate.ItemContainerStyle>");
            sb.Append("        <Style TargetType='TreeViewItem'>");
            sb.Append("            <Setter Property='IsExpanded' Value='{Binding Expanded}'/>");
            // Levels beyond 3 get no background of their own.
            switch (level)
            {
                case 0: sb.Append(AddLine("    <Setter Property='Background' Value='[color]'/>", "#FFA6CAF0")); break;
                case 1: sb.Append(AddLine("    <Setter Property='Background' Value='[color]'/>", "#FFC2DAF5")); break;
                case 2: sb.Append(AddLine("    <Setter Property='Background' Value='[color]'/>", "#FFDEEBF9")); break;
                case 3: sb.Append(AddLine("    <Setter Property='Background' Value='[color]'/>", "#FFF9FBFD")); break;
                default: break;
            }
            sb.Append("        </Style>");
            sb.Append(level == 0 ? "</TreeView.ItemContainerStyle>" : "</HierarchicalDataTemplate.ItemContainerStyle>");
            sb.Append(level == 0 ? "<TreeView.ItemTemplate>" : "<HierarchicalDataTemplate.ItemTemplate>");
            sb.Append("<HierarchicalDataTemplate ItemsSource='{Binding SubItems}'>");
            sb.Append("<Grid>");
            sb.Append(AddColumnDefinitions(sigmaItemInsight, level, noOfLevels));
            // Column indices follow AddColumnDefinitions: text at 0, custom fields from
            // noOfLevels, fields after them. With 3 levels and 2 custom fields, Fields[0] goes to
            // column 5.
            sb.Append(AddLine("    <TextBlock Grid.Column='[col]' Text='{Binding [binding]}' Style='{StaticResource TextBlockStyle[level]}'/>", 0, "Text", level));
            for (int i = 0; i < sigmaItemInsight.CustomFields.Count; i++)
                sb.Append(AddLine("    <TextBlock Grid.Column='[col]' Text='{Binding [binding]}' Style='{StaticResource TextBlockStyle[level]}'/>", noOfLevels + i, $"CustomFields[{i.ToString()}].Value", level));
            int ix = noOfLevels + sigmaItemInsight.CustomFields.Count;
            for (int i = 0; i < sigmaItemInsight.Fields.Count; i++)
            {
                // A field with any Formatting text is right-aligned, and one without it uses the
                // left-aligned style.
                if (string.IsNullOrEmpty(sigmaItemInsight.Fields[i].Formatting))
                    sb.Append(AddLine("    <TextBlock Grid.Column='[col]' Text='{Binding [binding]}' Style='{StaticResource TextBlockStyle[level]}'/>", ix + i, $"Fields[{i.ToString()}].Value", level));
                else
                    sb.Append(AddLine("    <TextBlock Grid.Column='[col]' Text='{Binding [binding]}' Style='{StaticResource TextBlockRightStyle[level]}'/>", ix + i, $"Fields[{i.ToString()}].Value", level));
            }
            sb.Append("</Grid>");
            if (level + 1 < noOfLevels)
                sb.Append(AddItemTemplate(sigmaItemInsight, level + 1, noOfLevels));
            sb.Append("</HierarchicalDataTemplate>");
            sb.Append(level == 0 ? "</TreeView.ItemTemplate>" : "</HierarchicalDataTemplate.ItemTemplate>");
            return sb;
        }

        private string AddLine(string text, int col, string header)
        {
            // The header is XML-escaped because it is placed inside a single-quoted attribute; an
            // apostrophe becomes &apos;.
            return ReplaceParam(ReplaceParam(text, "col", col.ToString()), "header", System.Security.SecurityElement.Escape(header));
        }
        private string AddLine(string text, string color)
        {
            return ReplaceParam(text, "color", color);
        }
        private string AddLine(string text, int col, string binding, int level)
        {
            // Binding paths such as CustomFields[0].Value bring their own brackets, which do not
            // match the [level] placeholder replaced afterwards.
            text = ReplaceParam(ReplaceParam(text, "col", col.ToString()), "binding", binding); 

            string styleLevel = "";
            // Levels 0 to 3 pick TextBlockStyleLevel0 to TextBlockStyleLevel3. A deeper level
            // drops the suffix and falls back to the plain TextBlockStyle or TextBlockRightStyle.
            if (level <= 3)
                styleLevel = $"Level{level.ToString()}";
            return ReplaceParam(text, "level", styleLevel);
        }
        private string ReplaceParam(string text, string param, string value)
        {
            // Splits on the [param] placeholder and joins the first two parts around the value.
            // Every template here holds each placeholder exactly once, which this relies on.
            string[] parts = text.Split(new string[] { $"[{param}]" }, StringSplitOptions.None);
            return parts[0] + value + parts[1];
        }
    }
}
