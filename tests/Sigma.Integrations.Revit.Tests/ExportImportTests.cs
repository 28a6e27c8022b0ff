/*
 * Exercises the export and import classes directly against a small text model written into a fresh
 * temporary folder for each test. The constructor writes the model (project number P-7, a level, a
 * material, a wall type and a floor type, two walls and a floor), opens it and binds the storage
 * to it. StoredConfiguration gives the settings as they come back from the model's storage.
 * SigmaFile writes a Sigma file whose components point at elements by their external ids. Import
 * runs the importer inside a committed transaction and returns how many elements it changed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AlviRia.Sigma.Data;
using AlviRia.Sigma.Integrations.Revit2026;
using AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration;
using AlviRia.Sigma.Integrations.Revit2026.ImportElement;
using AlviRia.Sigma.Integrations.Revit2026.MeasurementRules;
using AlviRia.Sigma.Model;
using Application = Autodesk.Revit.ApplicationServices.Application;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ExpandableGridView;
using Xunit;
using ExportConfig = AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration.ExportConfiguration;

namespace Sigma.Integrations.Revit.Tests
{
    /// <summary>
    /// Update 5D model (export), its settings and Update from 5D model (import), through the classes
    /// the commands call: the commands themselves reach SigmaRevitToolsApplication (WPF) and don't load here.
    /// </summary>
    public class ExportImportTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own folder and model
        /// file. Dispose deletes the folder recursively.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly Document _document;
        private readonly ExternalCommandData _commandData;
        /// <summary>
        /// Bound to the document in the constructor. StoredConfiguration and the tests save and
        /// load settings through it.
        /// </summary>
        private readonly SigmaExtensibleStorage _storage = new SigmaExtensibleStorage();
        /// <summary>
        /// Creates, loads and saves the Sigma files the tests write and check.
        /// </summary>
        private readonly SigmaFileRepository _repository = new SigmaFileRepository();

        public ExportImportTests()
        {
            Directory.CreateDirectory(_folder);
            string model = Path.Combine(_folder, "house.model");
            // Wall 100 alone has Count, a material and Comments=South; later tests rely on each of
            // these. Wall 101 has none of them, and both types start with a Cost of 0 for the
            // import to overwrite.
            File.WriteAllLines(model, new[]
            {
                "project; Title=Test house; Project Number=P-7",
                "level; id=1; Name=Level 0",
                "material; id=20; Name=Concrete; Description=Concrete C30/37; Keynote=M-01",
                "type; id=10; Category=Walls; Family=Basic Wall; Name=Brick 300; Description=Cavity wall; Keynote=21.1; Cost:currency=0",
                "type; id=11; Category=Floors; Family=Floor; Name=Slab 200; Description=Slab; Keynote=23.1; Cost:currency=0",
                "element; id=100; Category=Walls; Type=10; Level=1; Length=8 m; Height=2.5 m; Area:readonly=20 m2; Volume:readonly=6 m3; Comments=South; Fire Rating=none; Count:integer=3; Materials=20 20 m2 6 m3; Solid=40 m2 6 m3",
                "element; id=101; Category=Walls; Type=10; Level=1; Length=6 m; Height=2.5 m; Area:readonly=15 m2; Volume:readonly=4.5 m3; Comments=East; Fire Rating=none; Solid=30 m2 4.5 m3",
                "element; id=102; Category=Floors; Type=11; Level=1; Area:readonly=48 m2; Volume:readonly=9.6 m3; Solid=96 m2 9.6 m3",
            });
            var application = new UIApplication(new Application());
            // The document is opened through the same UIApplication that the command data wraps,
            // so the importer, which only receives _commandData, reaches this document.
            _document = application.OpenAndActivateDocument(model).Document;
            _commandData = new ExternalCommandData(application);
            // What SigmaRevitToolsApplication.ExtensibleStorage does for the commands.
            _storage.SetDocument(Guid.Empty, _document);
        }

        public void Dispose() => Directory.Delete(_folder, true);

        private Element Element(int id) => _document.GetElement(new ElementId(id));

        /// <summary>
        /// Reads the value as text through RevitUtilities, so asserts compare strings such as
        /// "EI60" or "none".
        /// </summary>
        private string Value(int id, string parameter) => RevitUtilities.GetParameterValue(Element(id), parameter);

        /// <summary>The configuration as the settings leave it in the model: factory settings with the model's categories.</summary>
        private ExportConfig StoredConfiguration()
        {
            var config = new ExportConfig();
            // With nothing stored yet this leaves the factory settings.
            _storage.LoadConfig(config);
            // Adds the model's Walls and Floors categories and their types. The list of elements
            // this call returns is not needed here.
            new ExportConfigurationData(_document, _storage).PopulateCategoriesFromModel(config, false);
            _storage.SaveConfig(config);
            // Reading back into a fresh object means tests see only what survives the storage
            // round trip, not the object that was saved.
            var loaded = new ExportConfig();
            _storage.LoadConfig(loaded);
            return loaded;
        }

        /// <summary>
        /// Categories are keyed by the integer value of the built-in category and object types by
        /// type id, so this is the Brick 300 type. It throws if either key is missing.
        /// </summary>
        private ExportObjectType WallType(ExportConfig config) => config.Categories[(int)BuiltInCategory.OST_Walls].ObjectTypes[10];

        /// <summary>A Sigma file as an export of the project with this number leaves it, one component per external id.</summary>
        private string SigmaFile(string projectNumber, params (string ExternalId, string Name, double UnitPrice, string FireRating)[] components)
        {
            SigmaFile file = _repository.CreateDefaultSigmaFile();
            var source = new ExternalDataSource { Id = "Revit_1", Name = "{guid}", Provider = new ExternalDataProvider() };
            source.Provider.Type = SigmaFileExporter.RevitExternalDataProviderTypeName;
            source.Provider.SetPropertyValue("projectnumber", projectNumber);
            source.Provider.SetPropertyValue("path", "elsewhere.rvt");
            file.ProjectData.ExternalDataSources.Add(source);
            foreach (var c in components)
            {
                ComponentElement component = _repository.CreateComponent(file.RootComponent);
                component.Name.Value = c.Name;
                component.UnitPrice = c.UnitPrice;
                component.ExternalData.Add(new ExternalDataElementItem("Revit_1", c.ExternalId));
                if (c.FireRating != null) _repository.SetOrCreateCustomField(file, component, "Revit_Fire_Rating", "Fire rating", c.FireRating);
            }
            // The file always has the same name, so a second call in one test overwrites the
            // first.
            string path = Path.Combine(_folder, "house.sig");
            _repository.Save(new XmlFileDataProvider(path), file);
            return path;
        }

        private int Import(ExportConfig config)
        {
            using (var transaction = new Transaction(_document, "Update Revit model"))
            using (var progress = new ProgressBarForm("Updating Revit model from Sigma file..."))
            {
                transaction.Start();
                int count = new SigmaFileImporter(config).Import(_commandData, progress);
                transaction.Commit();
                // The importer is expected to step the progress bar all the way to its maximum.
                Assert.Equal(progress.Maximum, progress.Value);
                return count;
            }
        }

        [Fact]
        public void UpdateFromModelWritesCostDescriptionAndMappedFieldsIntoTheMatchingElements()
        {
            ExportConfig config = StoredConfiguration();
            // Components 100 and 102 match elements; 999 has no element, and wall 101 has no
            // component.
            config.SigmaFileName = SigmaFile("P-7", ("100", "Brick wall, facing", 120, "EI60"), ("102", "Ground slab", 80, null), ("999", "Demolished wall", 50, "EI30"));
            config.UpdateCostPrice = config.UpdateDescription = config.UpdateSigmaFields = true;
            config.ImportMappings = new Dictionary<string, string> { { "Text", "Comments" }, { "Fire rating", "Fire Rating" } };

            // Only the two matching elements are counted, so the count is 2.
            Assert.Equal(2, Import(config));
            // The same file again: nothing left to change.
            Assert.Equal(0, Import(config));

            // The unit price lands on the type 10, not on wall 100, and replaces its starting Cost
            // of 0.
            Assert.Equal(120, Element(10).LookupParameter("Cost").AsDouble(), 9);
            Assert.Equal("Brick wall, facing", Value(10, "Description"));
            Assert.Equal(80, Element(11).LookupParameter("Cost").AsDouble(), 9);
            Assert.Equal("Ground slab", Value(11, "Description"));
            // The "Text" mapping writes the component name into Comments, replacing "South".
            Assert.Equal("Brick wall, facing", Value(100, "Comments"));
            Assert.Equal("EI60", Value(100, "Fire Rating"));
            // No component has the external id of wall 101.
            Assert.Equal("East", Value(101, "Comments"));
            Assert.Equal("none", Value(101, "Fire Rating"));
        }

        [Fact]
        public void AnItemWithoutASpreadValueIsImported()
        {
            ExportConfig config = StoredConfiguration();
            config.SigmaFileName = SigmaFile("P-7", ("100", "Brick wall, facing", 120, null));
            SigmaFile file = _repository.Load(new XmlFileDataProvider(config.SigmaFileName));
            file.RootComponent.Components[0].StdSpread = null;
            _repository.Save(new XmlFileDataProvider(config.SigmaFileName), file);
            (config.UpdateDescription, config.UpdateStandardDeviation, config.StandardDeviationParameter) = (true, true, "Comments");

            // The import still counts the element once, because its description is updated.
            Assert.Equal(1, Import(config));
            Assert.Equal("Brick wall, facing", Value(10, "Description"));
            // With no spread to write, Comments keeps its model value.
            Assert.Equal("South", Value(100, "Comments"));
        }

        [Fact]
        public void ASigmaFileOfAnotherModelIsRefusedAndTheModelLeftAlone()
        {
            ExportConfig config = StoredConfiguration();
            config.SigmaFileName = SigmaFile("P-8", ("100", "Brick wall", 120, null));
            config.UpdateCostPrice = config.UpdateDescription = true;

            // P-8 does not match the model's P-7.
            Assert.Throws<InvalidDataSourceException>(() => Import(config));
            // The type keeps the description from the model.
            Assert.Equal("Cavity wall", Value(10, "Description"));
        }

        [Fact]
        public void TheCategoryConfigurationComesFromTheModelAndIsKeptInIt()
        {
            var config = new ExportConfig();
            _storage.LoadConfig(config);
            var data = new ExportConfigurationData(_document, _storage);
            data.PopulateCategoriesFromModel(config, false);
            using (var form = new CategoryConfigurationForm(config, data))
            {
                var grid = (TreeGridView)form.Controls.Find("treeGridView1", true).Single();
                int quantityField = grid.Columns["quantityFieldColumn"].Index, unit = grid.Columns["unitColumn"].Index;
                // Type rows are children of category rows and carry their ExportObjectType in Tag,
                // so id 10 finds Brick 300.
                TreeGridNode wallType = grid.Nodes.SelectMany(n => n.Nodes).Single(n => n.Tag is ExportObjectType t && t.Id == 10);
                wallType.Cells[quantityField].Value = "Volume";
                wallType.Cells[unit].Value = "m3";
                wallType.Cells[grid.Columns["primaryCodeColumn"].Index].Value = "21.5";
                // The material row sits under the type row.
                wallType.Nodes.Single(n => n.Tag is ExportMaterial).Cells[quantityField].Value = "Volume";
                // Not all categories: the walls only.
                ((CheckBox)form.Controls.Find("cbExportAll", true).Single()).Checked = false;
                int export = grid.Columns["exportColumn"].Index;
                TreeGridNode wallsNode = grid.Nodes.Single(n => ((ExportCategory)n.Tag).Name == "Walls");
                // Both the category row and the type row are checked, because with Export all
                // switched off only checked rows are exported.
                wallsNode.Cells[export].Value = wallType.Cells[export].Value = true;
                form.UpdateConfigurationFromForm(config);
            }
            data.UpdateModelElements(config);
            _storage.SaveConfig(config);
            Assert.Equal("21.5", Value(10, "Keynote"));

            // What the export reads: the stored configuration, and the elements of the exported types.
            var loaded = new ExportConfig();
            _storage.LoadConfig(loaded);
            // Passing true returns the elements of exported types, so only walls 100 and 101 come
            // back and floor 102 is left out.
            Assert.Equal(new[] { 100, 101 }, new ExportConfigurationData(_document, _storage).PopulateCategoriesFromModel(loaded, true).Select(e => e.Id.IntegerValue).OrderBy(i => i));
            // The Floors category stays in the stored settings even though it is not exported.
            Assert.Equal(new[] { "Floors", "Walls" }, loaded.Categories.Values.Select(c => c.Name).OrderBy(n => n));
            ExportObjectType walls = WallType(loaded);
            Assert.Equal(("Brick 300", true), (walls.Name, walls.Export));
            // The unit text "m3" from the grid is stored as ExportUnits.m3.
            Assert.Equal(("Volume", ExportUnits.m3), (walls.ExportQuantityField, walls.ExportUnit));
            ExportMaterial concrete = walls.Materials[20];
            // The material's code comes from its Keynote M-01.
            Assert.Equal(("Concrete", "M-01", ExportMaterialQuantityFields.Volume), (concrete.Name, concrete.Code, concrete.ExportQuantityField));
            ExportObjectType floors = loaded.Categories[(int)BuiltInCategory.OST_Floors].ObjectTypes[11];
            // Floors keep the default quantity field and unit, and are not exported because their
            // row was never checked.
            Assert.Equal(("Area", ExportUnits.m2, false), (floors.ExportQuantityField, floors.ExportUnit, floors.Export));
        }

        [Fact]
        public void GroupNoneInTheCategoryFormDropsTheFileToUpdate()
        {
            ExportConfig config = StoredConfiguration();
            WallType(config).Grouping = true;
            (config.SigmaFileName, config.UpdateSigmaFile) = ("house.sig", true);
            using (var form = new CategoryConfigurationForm(config, new ExportConfigurationData(_document, _storage)))
            {
                // Field reads the form's private menu item by reflection so that it can be
                // clicked.
                ConnectSettingsTests.Field<ToolStripMenuItem>(form, "menuItemizeNone").PerformClick();
                form.UpdateConfigurationFromForm(config);
            }
            // Turning grouping off also clears the Sigma file name and the update flag.
            Assert.Equal((false, "", false), (WallType(config).Grouping, config.SigmaFileName, config.UpdateSigmaFile));
        }

        private ComponentElement Populate(ExportConfig config, int id)
        {
            ComponentElement component = _repository.CreateComponent();
            // Starts each component at quantity 0, so any quantity asserted afterwards comes from
            // PopulateSigmaComponent.
            component.SetQuantity(0);
            ElementFactory.GetImportElement(Element(id), config, _document).PopulateSigmaComponent(component, _document, config, false);
            return component;
        }

        [Fact]
        public void QuantitiesAreExportedInTheConfiguredUnitFromAParameterOrAFormula()
        {
            ExportConfig config = StoredConfiguration();
            ExportObjectType walls = WallType(config);

            ComponentElement component = Populate(config, 100);
            // By default the wall type exports its Area, 20 m2.
            Assert.Equal(("Brick 300", "m2", 20.0), (component.Name.Value, component.Unit, Math.Round(component.GetRegulatedQuantity(), 9)));
            walls.ExportUnit = ExportUnits.mm2;
            // 20 m2 is 20 × 10^6 mm2, which is 2e7.
            Assert.Equal(20e6, Populate(config, 100).GetRegulatedQuantity(), 3);

            // No quantity at all: one piece.
            (walls.ExportQuantityField, walls.ExportUnit) = ("Width", ExportUnits.Default);
            // Wall 100 has no Width parameter.
            Assert.Equal(("Pcs", 1.0), (Populate(config, 100).Unit, Populate(config, 100).GetRegulatedQuantity()));

            (walls.ExportQuantityField, walls.ExportFormula, walls.ExportUnit) = ("Formula", "[Length]*[Height]/2", ExportUnits.m2);
            component = Populate(config, 100);
            // Length 8 × Height 2.5 / 2 gives 10 m2, and the component is marked as computed by a
            // formula.
            Assert.Equal(("m2", 10.0, true), (component.Unit, Math.Round(component.GetRegulatedQuantity(), 9), component.HasFormula));
            // A whole number is used as it is.
            walls.ExportFormula = "[Area]*[Count]";
            // Area 20 × Count 3 gives 60, because the integer Count carries no unit.
            Assert.Equal(60.0, Math.Round(Populate(config, 100).GetRegulatedQuantity(), 9));
            // No unit to compute the formula in: one piece.
            walls.ExportUnit = ExportUnits.Default;
            Assert.Equal(("Pcs", 1.0), (Populate(config, 100).Unit, Populate(config, 100).GetRegulatedQuantity()));

            // No parameter is named "volume": the quantity is measured from the element's solid.
            (walls.ExportQuantityField, walls.ExportUnit) = ("volume", ExportUnits.m3);
            Assert.Equal(("m3", 6.0), (Populate(config, 100).Unit, Math.Round(Populate(config, 100).GetRegulatedQuantity(), 9)));

            walls.ExportQuantityField = "Pcs";
            // With "Pcs" as the quantity field the factory returns a SingleQuantityElement, which
            // reports the lower-case "pcs" unit.
            Assert.IsType<SingleQuantityElement>(ElementFactory.GetImportElement(Element(100), config, _document));
            Assert.Equal(("pcs", 1.0), (Populate(config, 101).Unit, Populate(config, 101).GetRegulatedQuantity()));
        }

        [Fact]
        public void AMeasurementRuleMeasuresOnlyTheElementsThatNameIt()
        {
            ExportConfig config = StoredConfiguration();
            (config.UseMeasurementRules, config.MeasurementRuleInstanceParameter) = (true, "Comments");
            MeasurementRulesData.MeasurementRules["South"] = new MeasurementRule { Id = "W-LEN", Quantity = "Length", Unit = ExportUnits.m };
            try
            {
                // Wall 100's Comments is South, so the rule measures its Length of 8 m.
                Assert.Equal(("m", 8.0), (Populate(config, 100).Unit, Math.Round(Populate(config, 100).GetRegulatedQuantity(), 9)));
                // Wall 101 names no rule: its type's own quantity.
                Assert.Equal(("m2", 15.0), (Populate(config, 101).Unit, Math.Round(Populate(config, 101).GetRegulatedQuantity(), 9)));
                // A type without settings is not exported, rule or not.
                config.Categories[(int)BuiltInCategory.OST_Walls].ObjectTypes.Remove(10);
                // Removing the type from the settings makes the factory return null, even though a
                // rule names wall 100.
                Assert.Null(ElementFactory.GetImportElement(Element(100), config, _document));
            }
            finally
            {
                MeasurementRulesData.MeasurementRules.Clear();
            }
        }

        [Fact]
        public void AnglesAndCubicYardsAreConvertedBothWays()
        {
            // Revit stores angles in radians, so π becomes 180 degrees.
            Assert.Equal(180.0, Calculator.ConvertRevitQuantityToRealQuantity(Math.PI, UnitTypeId.Degrees), 9);
            double cubicFeet = Calculator.ConvertRealQuantityToRevitQuantity(1.0, UnitTypeId.CubicYards);
            // Converting 1 cubic yard into Revit's internal value and back gives 1 again.
            Assert.Equal(1.0, Calculator.ConvertRevitQuantityToRealQuantity(cubicFeet, UnitTypeId.CubicYards), 9);
        }

        [Fact]
        public void TheSettingsStillLoadAfterTheElementTheirParametersWereReadFromIsDeleted()
        {
            ExportConfig config = StoredConfiguration();
            WallType(config).ParameterGroupings.Add((Element(100).LookupParameter("Length"), new List<string> { "0-5", "5-10" }));
            var provider = new ExternalDataProvider();
            config.SaveForProvider(provider);

            string model = Path.Combine(_folder, "house.model");
            File.WriteAllLines(model, File.ReadAllLines(model).Where(line => !line.StartsWith("element; id=100;")));
            var loaded = new ExportConfig();
            // The settings load into a freshly opened model where element 100 no longer exists.
            loaded.LoadFromProvider(provider, new UIApplication(new Application()).OpenAndActivateDocument(model).Document);
            // The type keeps its name, but the grouping whose parameter can no longer be found is
            // dropped instead of failing the load.
            Assert.Equal(("Brick 300", 0), (WallType(loaded).Name, WallType(loaded).ParameterGroupings.Count));
        }

        [Fact]
        public void AFormulaIsCheckedBeforeItIsUsed()
        {
            ExportConfig config = StoredConfiguration();
            ExportObjectType walls = WallType(config);
            (walls.ExportQuantityField, walls.ExportUnit) = ("Formula", ExportUnits.m2);
            IRevitImportElement wall = ElementFactory.GetImportElement(Element(100), config, _document);

            Assert.Equal(ExportFormulaResult.IsValid, wall.ValidateFormula("[Length]*[Height]+1"));
            Assert.Equal(ExportFormulaResult.SyntaxError, wall.ValidateFormula("[Length]*[Height"));
            Assert.Equal(ExportFormulaResult.UnknownParameter, wall.ValidateFormula("[Length]*[Depth]"));
            Assert.Equal(ExportFormulaResult.MissingOperator, wall.ValidateFormula("[Length][Height]"));
            Assert.Equal(ExportFormulaResult.MissingParameter, wall.ValidateFormula("[Length]*2"));
            // Length and Area appear together in this formula, and the check reports
            // DifferentUnits for them.
            Assert.Equal(ExportFormulaResult.DifferentUnits, wall.ValidateFormula("[Length]*[Area]"));
            walls.ExportUnit = ExportUnits.Default;
            // With no unit set, even an otherwise valid formula is refused.
            Assert.Equal(ExportFormulaResult.InvalidUnit, wall.ValidateFormula("[Length]*[Height]"));
        }

        [Fact]
        public void OnlyConfiguredAndExportedTypesAreExportedAndGroupedTypesAreNotItemized()
        {
            ExportConfig config = StoredConfiguration();
            ExportObjectType walls = WallType(config);
            config.ExportAllCategories = false;

            walls.Grouping = false;
            // A type that is exported and not grouped is itemized.
            Assert.True(ElementFactory.GetImportElement(Element(100), config, _document).Itemize);
            // The overload with true turns itemizing off even though the type is not grouped.
            Assert.False(ElementFactory.GetImportElement(Element(100), config, true, _document).Itemize);
            walls.Grouping = true;
            Assert.False(ElementFactory.GetImportElement(Element(100), config, _document).Itemize);
            walls.Export = false;
            // With Export all categories off, a type that is not exported yields no element at
            // all.
            Assert.Null(ElementFactory.GetImportElement(Element(100), config, _document));
            config.ExportAllCategories = true;
            // Switching Export all categories back on exports the type again despite its own flag.
            Assert.NotNull(ElementFactory.GetImportElement(Element(100), config, _document));
            // Element 1 is the level, which has no settings and gives null.
            Assert.Null(ElementFactory.GetImportElement(_document.GetElement(new ElementId(1)), config, _document));
        }

        [Fact]
        public void CostBreakdownLevelsAreReadAndWrittenAsText()
        {
            foreach (string text in new[] { "Level", "ObjectType", "ContainsNumber", "Keynote", "\"3D model\"", "RegEx(\"(\\d\\d)\";\"Group $1\")", "RegExAdv(Mark;\"(.)\";\"$1\")" })
                Assert.Equal(text, new GroupByParameter(text).ToString());
            Assert.Equal((GroupByParameterType.FixedText, "3D model"), (new GroupByParameter("\"3D model\"").ParameterType, new GroupByParameter("\"3D model\"").Value));
            // Surrounding spaces and letter case do not stop the Category keyword from being
            // recognised.
            Assert.Equal(GroupByParameterType.Category, new GroupByParameter(" category ").ParameterType);
            // A lone quote cannot be read as fixed text and gives Undefined.
            Assert.Equal(GroupByParameterType.Undefined, new GroupByParameter("\"").ParameterType);
        }

        [Fact]
        public void ComponentsOfDeletedElementsThatTheUserKeepsCheckedAreDeletedByTheirExternalIds()
        {
            string path = SigmaFile("P-7", ("100", "Brick wall", 120, null), ("998", "Old door", 10, null), ("999", "Old wall", 50, null));
            var deleted = new Dictionary<string, ExportResult.DeletedComponent>
            {
                { "998", new ExportResult.DeletedComponent("Revit_1", "998", "Old door") },
                { "999", new ExportResult.DeletedComponent("Revit_1", "999", "Old wall") },
            };
            using (var form = new DeletedComponentsForm(deleted))
            {
                CheckedListBox list = form.Controls.OfType<CheckedListBox>().Single();
                // Unchecking 998 means the user keeps that component.
                list.SetItemChecked(list.Items.IndexOf("998"), false);
                // Removes the unchecked entries from deleted, so only 999 is left to delete.
                form.UpdateListOfDeletedComponents(deleted);
            }
            // Components are deleted by their external ids from the file at path.
            new SigmaFileExporter(new ExportConfig { SigmaFileName = path }, false).DeleteComponentsFromSigmaFile(deleted, path);

            SigmaFile file = _repository.Load(new XmlFileDataProvider(path));
            // Component 999 is gone, while 100 and the unchecked 998 remain.
            Assert.Equal(new[] { "100", "998" }, file.RootComponent.Components.Select(c => c.ExternalData.Single().ExternalId).OrderBy(i => i));
        }
    }
}
