/*
 * Writes a one-wall model and a rules CSV into a private temp folder, then drives the measurement
 * rules window and the CSV reading as the add-in does. The first test builds the window's inputs
 * as the command does, picks the two rule parameters when the window is shown and saves it. It
 * then stores the configuration in the model and reads it back with a new storage. The second test
 * reads the CSV through the add-in's internal record type and checks each rule's unit against its
 * quantity.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AlviRia.Sigma.Integrations.Revit2026;
using AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration;
using AlviRia.Sigma.Integrations.Revit2026.MeasurementRules;
using Autodesk.Revit.DB;
using Xunit;

namespace Sigma.Integrations.Revit.Tests
{
    /// <summary>
    /// Measurement Rules: rules read from a CSV file, chosen in MeasurementRulesConfiguration and stored in the model.
    /// </summary>
    public class MeasurementRulesTests : IDisposable
    {
        /// <summary>
        /// The model and the rules file share this folder, so Dispose removes both.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly Document _document;

        public MeasurementRulesTests()
        {
            Directory.CreateDirectory(_folder);
            string path = Path.Combine(_folder, "house.model");
            File.WriteAllLines(path, new[]
            {
                "level; id=1; Name=Level 0",
                "type; id=10; Category=Walls; Family=Basic Wall; Name=Brick 300; Rule Type=W-AREA",
                "element; id=100; Category=Walls; Type=10; Level=1; Solid=21.6 m2 4.3 m3; Length=8 m; Rule=W-LEN; Comments=South",
            });
            _document = new Autodesk.Revit.ApplicationServices.Application().OpenDocumentFile(path);
        }

        public void Dispose() => Directory.Delete(_folder, true);

        /// <summary>A rules file as a spreadsheet writes it: a header, then one rule a line, in this culture's list separator.</summary>
        private string RulesFile(params string[] rules)
        {
            string path = Path.Combine(_folder, "rules.csv");
            string separator = CultureInfo.CurrentCulture.TextInfo.ListSeparator;
            // Every comma becomes the current culture's list separator, so a field can't itself
            // contain a comma; where the separator is ";", "W-AREA,Walls by area,Area,m2" is
            // written as "W-AREA;Walls by area;Area;m2".
            File.WriteAllLines(path, new[] { "Id,Description,Quantity,Unit" }.Concat(rules).Select(line => line.Replace(",", separator)));
            return path;
        }

        [Fact]
        public void TheRulesFileAndItsParametersChosenInTheWindowAreStoredInTheModel()
        {
            string path = RulesFile("W-AREA,Walls by area,Area,m2", "W-LEN,Walls by length,Length,m");

            // MeasurementRulesCommand: the stored configuration, the model's elements with their types, the window
            SigmaExtensibleStorage storage = ConnectSettingsTests.Storage(_document);
            var config = new ExportConfiguration();
            storage.LoadConfig(config);
            var pairs = new ExportConfigurationData(_document, storage).PopulateCategoriesFromModel(config, false)
                .Select(e => (e, _document.GetElement(e.GetTypeId()) as ElementType)).Where(x => x.Item2 != null).ToList();
            config.MeasurementRulesFileName = path;   // as the window's browse leaves it (a WPF file dialog)
            // The window's constructor is not public, so it is created by reflection with the
            // configuration and the pairs.
            var window = (MeasurementRulesConfiguration)Activator.CreateInstance(typeof(MeasurementRulesConfiguration),
                BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { config, pairs }, null);
            using (window)
            {
                ComboBox instances = ConnectSettingsTests.Field<ComboBox>(window, "instanceParametersDropdown"), types = ConnectSettingsTests.Field<ComboBox>(window, "typeParametersDropdown");
                // Each list starts with an empty choice, ahead of the model's parameter names.
                Assert.Equal(new[] { "", "Comments", "Rule" }, instances.Items.Cast<string>().ToArray());
                Assert.Equal(new[] { "", "Rule Type" }, types.Items.Cast<string>().ToArray());
                window.Shown += (s, e) =>
                {
                    instances.SelectedItem = "Rule";
                    types.SelectedItem = "Rule Type";
                    // Save sets the choices into the configuration and closes the window with Yes.
                    ConnectSettingsTests.Field<Button>(window, "btnSave").PerformClick();
                };
                Assert.Equal(DialogResult.Yes, window.ShowDialog());
            }
            // Only this call writes the configuration into the model; the window changed the
            // object in memory.
            storage.SaveConfig(config);

            // an export reads them from the model
            var loaded = new ExportConfiguration();
            ConnectSettingsTests.Storage(_document).LoadConfig(loaded);
            Assert.Equal((path, "Rule", "Rule Type"), (loaded.MeasurementRulesFileName, loaded.MeasurementRuleInstanceParameter, loaded.MeasurementRuleTypeParameter));
        }

        /// <summary>
        /// The rules of a CSV file as MeasurementRulesData.LoadMeasurementRules reads them, each with its HasError
        /// verdict (the method itself can't be compiled under Mono: its IOException branch shows a WPF message box).
        /// </summary>
        [Fact]
        public void EachRuleReadFromTheCsvFileIsCheckedForAUnitOfItsQuantity()
        {
            string path = RulesFile("W-AREA,Walls by area,Area,m2", "F-VOL,Floors by volume,area,m3", "D-PCS,Doors,Pcs,Pcs");
            Type record = typeof(MeasurementRule).Assembly.GetType("AlviRia.Sigma.Integrations.Revit2026.MeasurementRules.MeasurementRuleCsvReader");
            MethodInfo hasError = typeof(MeasurementRulesData).GetMethod("HasError", BindingFlags.NonPublic | BindingFlags.Static);
            // The CurrentCulture configuration expects the same list separator RulesFile wrote,
            // and lower-cased headers make the header match ignore case.
            var csvConfiguration = new CsvHelper.Configuration.CsvConfiguration(CultureInfo.CurrentCulture) { PrepareHeaderForMatch = args => args.Header.ToLowerInvariant() };

            using (var reader = new CsvHelper.CsvReader(File.OpenText(path), csvConfiguration))
            {
                // The record type is internal, so the generic GetRecords<T> is made by reflection;
                // ToList reads the lazy records while the reader is open.
                var rules = ((System.Collections.IEnumerable)typeof(CsvHelper.CsvReader).GetMethod("GetRecords", Type.EmptyTypes).MakeGenericMethod(record).Invoke(reader, null))
                    .Cast<object>().Select(rule => ((string)record.GetProperty("Id").GetValue(rule), (string)hasError.Invoke(null, new[] { rule }))).ToList();

                Assert.Equal(new[] { "W-AREA", "F-VOL", "D-PCS" }, rules.Select(r => r.Item1).ToArray());
                Assert.Null(rules[0].Item2);
                // The quantity area allows only area units, so m3 is rejected with the allowed
                // ones listed; a matching unit, as m2 for Area or Pcs for Pcs, gives null.
                Assert.Equal("<m3> is not a valid unit. [mm2, squarefeet, m2] are allowed for area", rules[1].Item2);
                Assert.Null(rules[2].Item2);
            }
        }
    }
}
