/*
 * Loads measurement rules from a CSV file into a shared static dictionary keyed by rule id, and
 * collects per-row validation messages in a second shared dictionary. LoadMeasurementRules clears
 * both dictionaries, then streams each record through HasError, which checks it against the rules
 * already added, and converts valid rows into MeasurementRule objects. On an I/O failure it shows
 * a message box and returns null. If any errors were collected it throws MeasurementRuleException;
 * otherwise it returns the filled dictionary. RefreshMeasurementRules reloads the rules from the
 * file named in an export configuration.
 */
using Autodesk.Revit.DB;
using AlviRia.Sigma.Integrations.Revit2021.ExportConfiguration;
using CsvHelper;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;

namespace AlviRia.Sigma.Integrations.Revit2021.MeasurementRules
{
    public static class MeasurementRulesData
    {
        /// <summary>
        /// LoadMeasurementRules returns this same instance, so a later load changes what earlier
        /// callers hold.
        /// </summary>
        public static Dictionary<string, MeasurementRule> MeasurementRules { get; } = new Dictionary<string, MeasurementRule>();
        public static Dictionary<string, string> Errors { get; } = new Dictionary<string, string>();

        public static Dictionary<string, MeasurementRule> LoadMeasurementRules(string filepath)
        {
            MeasurementRules.Clear();
            Errors.Clear();
            try
            {
                // Row 1 is the header, so error keys match spreadsheet row numbers; for example,
                // the third record is reported under "4".
                int row = 2; //Start at the first row of data
                using (var reader = File.OpenText(filepath))
                using (CsvReader csv = new CsvReader(reader, CultureInfo.CurrentCulture, false))
                {
                    try
                    {
                        // Records are read lazily, so a bad header or conversion failure is thrown
                        // mid-loop and lands in the catch below, which stops reading the remaining
                        // rows.
                        foreach (var csvRule in csv.GetRecords<MeasurementRuleCsvReader>())
                        {
                            string error = HasError(csvRule);
                            if (error != null)
                            {
                                Errors.Add(row.ToString(), error);
                            }
                            else
                            {
                                // The parse result is ignored because HasError has already
                                // confirmed that the unit parses.
                                Enum.TryParse(csvRule.Unit, true, out ExportUnits toUnit);
                                // A duplicate id cannot reach here because HasError rejects it;
                                // keys are compared case-sensitively, so "R1" and "r1" are both
                                // kept.
                                MeasurementRules.Add(csvRule.Id, new MeasurementRule()
                                {
                                    Id = csvRule.Id,
                                    Unit = toUnit,
                                    Quantity = csvRule.Quantity,
                                    Description = csvRule.Description
                                });
                            }
                            row++;
                        }
                    }
                    catch (Exception e)
                    {
                        Errors.Add("Header", e.Message);
                    }
                }
            }
            catch (IOException)
            {
                // Both dictionaries are cleared so that no rows read before the failure remain.
                MeasurementRules.Clear();
                Errors.Clear();
                MessageBox.Show("Make sure the file is not open and that the data is formatted correctly.", "An error occured reading the file", MessageBoxButton.OK, MessageBoxImage.Hand);
                return null;
            }

            // The exception is thrown even when some rows were valid; those rows stay in
            // MeasurementRules.
            if (Errors.Any()) { throw new MeasurementRuleException(Errors); }
            return MeasurementRules;
        }

        /// <summary>
        /// This method checks that we don't have bad data
        /// </summary>
        private static string HasError(MeasurementRuleCsvReader rule)
        {
            // The check runs against the dictionary being filled, so the first row with an id wins
            // and later rows with that id become errors.
            if (MeasurementRules.TryGetValue(rule.Id, out _))
            {
                return $"Rule ID <{rule.Id}> already exist";
            }

            // Quantity must name a ParameterType member, ignoring case, or be "pcs". For "pcs",
            // qType is left at the enum's default value.
            if (!Enum.TryParse(rule.Quantity, true, out ParameterType qType) &&
                !string.Equals(rule.Quantity, "pcs", StringComparison.CurrentCultureIgnoreCase))
            {
                return $"<{rule.Quantity}> is not a valid quantity";
            }

            bool hasUnit = Enum.TryParse(rule.Unit, true, out ExportUnits _);

            if (!hasUnit)
            {
                var units = Enum.GetNames(typeof(ExportUnits));
                return $"<{rule.Unit}> is not a valid unit. Valid units:{Environment.NewLine}[{string.Join(", ", units)}]";
            }

            // Only Area, Length and Volume restrict units further; for example, Length with m2
            // passes the enum check above but is rejected here.
            switch (qType)
            {
                case ParameterType.Area:
                    var areaUnits = new List<string>() { "mm2", "squarefeet", "m2" };
                    if (!areaUnits.Contains(rule.Unit, StringComparer.CurrentCultureIgnoreCase))
                    {
                        return $"<{rule.Unit}> is not a valid unit. [{ string.Join(", ", areaUnits)}] are allowed for { rule.Quantity}";
                    }
                    break;

                case ParameterType.Length:
                    var lengthUnits = new List<string>() { "mm", "feet", "m" };
                    if (!lengthUnits.Contains(rule.Unit, StringComparer.CurrentCultureIgnoreCase))
                    {
                        return $"<{rule.Unit}> is not a valid unit. [{ string.Join(", ", lengthUnits)}] are allowed for { rule.Quantity}";
                    }
                    break;

                case ParameterType.Volume:
                    var volumeUnits = new List<string>() { "mm3", "cubicfeet", "m3", "cubicyards" };
                    if (!volumeUnits.Contains(rule.Unit, StringComparer.CurrentCultureIgnoreCase))
                    {
                        return $"<{rule.Unit}> is not a valid unit. [{ string.Join(", ", volumeUnits)}] are allowed for { rule.Quantity}";
                    }
                    break;
            }
            return null;
        }

        /// <summary>
        /// Does nothing when there is no configuration or the file name is empty. The returned
        /// dictionary is discarded, and validation errors still throw.
        /// </summary>
        public static void RefreshMeasurementRules(ExportConfiguration.ExportConfiguration config)
        {
            if (config != null && !string.IsNullOrEmpty(config?.MeasurementRulesFileName))
            {
                LoadMeasurementRules(config.MeasurementRulesFileName);
            }
        }
    }

    /// <summary>
    /// Mapping target for CsvHelper, which matches the CSV header names to these property names.
    /// </summary>
    class MeasurementRuleCsvReader
    {
        public string Id { get; set; }
        public string Description { get; set; }
        public string Quantity { get; set; }
        public string Unit { get; set; }
    }

    /// <summary>
    /// Quantity keeps the text from the file, while Unit holds the parsed enum value.
    /// </summary>
    public class MeasurementRule
    {
        public string Id { get; set; }
        public string Description { get; set; }
        public string Quantity { get; set; }
        public ExportUnits Unit { get; set; }
    }
}
