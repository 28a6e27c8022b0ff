using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AlviRia.Sigma.Integrations.Revit2026;
using AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration;
using AlviRia.Sigma.Integrations.Revit2026.SigmaWizard;
using Autodesk.Revit.DB;
using ExpandableGridView;
using Xunit;

// Mono's WinForms hangs when forms are shown on two test threads at once: the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sigma.Integrations.Revit.Tests
{
    /// <summary>
    /// Connect Settings: the wizard's configuration (WizardCommand and the steps of its WPF pages), its category
    /// form and the grouping, stored in the model through SigmaExtensibleStorage.
    /// </summary>
    public class ConnectSettingsTests
    {
        private readonly Autodesk.Revit.ApplicationServices.Application _application = new Autodesk.Revit.ApplicationServices.Application();
        private readonly Document _document;

        public ConnectSettingsTests()
        {
            string path = Path.GetTempFileName();
            File.WriteAllLines(path, new[]
            {
                "level; id=1; Name=Level 0",
                "material; id=20; Name=Concrete; Keynote=M-01",
                "type; id=10; Category=Walls; Family=Basic Wall; Name=Brick 300; Keynote=21.1",
                "type; id=11; Category=Floors; Family=Floor; Name=Slab 200; Keynote=23.1",
                "element; id=100; Category=Walls; Type=10; Level=1; Solid=21.6 m2 4.3 m3; Length=8 m; Type Name=Brick 300; Materials=20 21.6 m2 4.3 m3",
                "element; id=101; Category=Walls; Type=10; Level=1; Solid=16.2 m2 3.2 m3; Length=6 m; Type Name=Brick 300",
                "element; id=102; Category=Floors; Type=11; Level=1; Solid=48 m2 9.6 m3; Area:readonly=48 m2",
                "parameter; Name=Cost Reference; Spec=text; Binding=type; Categories=Walls, Floors",
            });
            _document = _application.OpenDocumentFile(path);
            File.Delete(path);
        }

        /// <summary>The add-in's storage pointed at the document, as SigmaRevitToolsApplication.ExtensibleStorage does.</summary>
        internal static SigmaExtensibleStorage Storage(Document document)
        {
            var storage = new SigmaExtensibleStorage();
            storage.SetDocument(Guid.Empty, document);
            return storage;
        }

        internal static T Field<T>(object owner, string name) =>
            (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

        /// <summary>Page 1's "Select categories...": the form shown, clicked as the user does, and its result applied.</summary>
        private static DialogResult SelectCategories(WizardData data, Action<WizardCategoryConfigurationForm, TreeGridView> clicks)
        {
            data.ConfigData.PopulateCategoriesFromModel(data.Config, false);
            data.Config.RemoveNotPresentedElements();
            using (var form = new WizardCategoryConfigurationForm(data.Config, data.ConfigData))
            {
                form.Shown += (s, e) =>
                {
                    clicks(form, Field<TreeGridView>(form, "treeGridView1"));
                    Field<Button>(form, "btnOK").PerformClick();
                };
                DialogResult result = form.ShowDialog();
                typeof(WizardCategoryConfigurationForm).GetMethod("UpdateConfigurationFromForm", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(form, new object[] { data.Config });
                return result;
            }
        }

        /// <summary>
        /// A click in a row's export or group box, as the grid's click handler takes it (the handler itself can't be
        /// compiled here: its other branch opens the WPF grouping window).
        /// </summary>
        private static void Click(WizardCategoryConfigurationForm form, TreeGridView grid, string rowText, string toggle)
        {
            DataGridViewRow row = grid.Rows.Cast<DataGridViewRow>().First(r => (string)r.Cells[0].Value == rowText);
            int column = Field<DataGridViewColumn>(form, toggle == "ToggleNodesExportSelection" ? "exportColumn" : "groupingActiveColumn").Index;
            typeof(WizardCategoryConfigurationForm).GetMethod(toggle, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(form, new object[] { row, !(bool?)row.Cells[column].Value ?? true, toggle != "ToggleNodesExportSelection" });
        }

        [Fact]
        public void TheWizardsConfigurationIsStoredInTheModelAndReadBack()
        {
            // WizardCommand: the configuration stored in the model (none yet: factory settings), the project parameters
            SigmaExtensibleStorage storage = Storage(_document);
            var config = new ExportConfiguration();
            storage.LoadConfig(config);
            RevitUtilities.RetrieveProjectParameters(_document);
            var data = new WizardData(_document.PathName, config, RevitUtilities.AllProjectParameters, new ExportConfigurationData(_document, storage));
            Assert.Equal(WizardScope.AllElements, data.Scope);

            // page 1: floors left out in the category form, then the page unloads
            Assert.Equal(DialogResult.OK, SelectCategories(data, (form, grid) => Click(form, grid, "Category: Floors", "ToggleNodesExportSelection")));
            data.Scope = WizardScope.SelectedElements;
            data.ConfigData.UpdateModelElements(data.Config);
            data.Config.ExportAllCategories = data.Scope == WizardScope.AllElements;
            Assert.Equal("Walls", data.CategoriesStructureToString);
            // the grouping window saved for the wall type: by length, in two intervals
            ExportObjectType brick = config.Categories.Values.Single(c => c.Name == "Walls").ObjectTypes[10];
            brick.ParameterGroupings = new List<(Parameter, List<string>)> { (brick.AvailableGroupingParameters.Single(p => p.Definition.Name == "Length"), new List<string> { "0-5", "5-10" }) };
            brick.Grouping = true;
            // page 2: the cost breakdown structure, page 3: the cost reference parameter, page 4: the project library
            config.CostBreakdownStructure.Clear();
            config.CostBreakdownStructure.Add(new GroupByParameter("Level"));
            config.CostBreakdownStructure.Add(new GroupByParameter("\"House\""));
            config.ObjectTypeCostReferenceParameter.FromString("Cost Reference");
            config.ElementCostReferenceParameter.FromString(RevitUtilities.DefaultElementCostReferenceParameterName);
            config.LibraryFileName = Path.Combine(Path.GetTempPath(), "House.sli");

            // WizardCommand after Finish: the export file, the cost reference parameters, the configuration saved
            config.SigmaFileName = Path.GetTempPath() + "5D Wizard.sit";
            config.UpdateSigmaFile = false;
            RevitUtilities.AddCostReferenceParameters(_application, config.ObjectTypeCostReferenceParameter, config.ElementCostReferenceParameter);
            storage.SaveConfig(config);
            // the element's cost reference parameter is new: the elements get it, their types don't
            Assert.NotNull(_document.GetElement(new ElementId(100)).LookupParameter(RevitUtilities.DefaultElementCostReferenceParameterName));
            Assert.Null(_document.GetElement(new ElementId(10)).LookupParameter(RevitUtilities.DefaultElementCostReferenceParameterName));

            // the next command reads it from the model
            var loaded = new ExportConfiguration();
            Storage(_document).LoadConfig(loaded);
            Assert.False(loaded.ExportAllCategories);
            ExportCategory walls = loaded.Categories.Values.Single(c => c.Name == "Walls"), floors = loaded.Categories.Values.Single(c => c.Name == "Floors");
            Assert.True(walls.Export && walls.ObjectTypes[10].Export);
            Assert.False(floors.Export || floors.ObjectTypes[11].Export);
            Assert.Equal(new[] { GroupByParameterType.Level, GroupByParameterType.FixedText }, loaded.CostBreakdownStructure.Select(p => p.ParameterType).ToArray());
            Assert.Equal("House", loaded.CostBreakdownStructure[1].Value);
            Assert.Equal("Cost Reference", loaded.ObjectTypeCostReferenceParameter.Value);
            Assert.Equal(config.LibraryFileName, loaded.LibraryFileName);
            Assert.Equal(config.SigmaFileName, loaded.SigmaFileName);
            var grouping = walls.ObjectTypes[10].ParameterGroupings.Single();
            Assert.True(walls.ObjectTypes[10].Grouping);
            Assert.Equal(("Length", 100L), (grouping.SelectedParam.Definition.Name, grouping.SelectedParam.Element.Id.Value));
            Assert.Equal(new[] { "0-5", "5-10" }, grouping.Groups);
        }

        [Fact]
        public void GroupingACategoryInTheFormGroupsItsTypesByTypeNameAndDropsTheFileToUpdate()
        {
            var config = new ExportConfiguration();
            SigmaExtensibleStorage storage = Storage(_document);
            storage.LoadConfig(config);
            var data = new WizardData(_document.PathName, config, null, new ExportConfigurationData(_document, storage));
            config.SigmaFileName = "House.sig";
            config.UpdateSigmaFile = true;
            string groupedBy = null;

            SelectCategories(data, (form, grid) =>
            {
                Click(form, grid, "Category: Walls", "ToggleNodesGroupSelection");
                groupedBy = (string)grid.Rows.Cast<DataGridViewRow>().First(r => (string)r.Cells[0].Value == "Type: Brick 300")
                    .Cells[Field<DataGridViewColumn>(form, "groupedByColumn").Index].Value;
            });

            ExportObjectType brick = config.Categories.Values.Single(c => c.Name == "Walls").ObjectTypes[10];
            Assert.Equal("[Type Name]", groupedBy);
            Assert.True(brick.Grouping);
            Assert.Equal(("Type Name", "*"), (brick.ParameterGroupings.Single().SelectedParam.Definition.Name, brick.ParameterGroupings.Single().Groups.Single()));
            Assert.False(config.Categories.Values.Single(c => c.Name == "Floors").ObjectTypes[11].Grouping);
            Assert.Equal(("", false), (config.SigmaFileName, config.UpdateSigmaFile));
        }
    }
}
