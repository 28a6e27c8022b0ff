/*
 * Loads measurement rules from a CSV file into shared static dictionaries. Each row is checked
 * against the rules already accepted from the same file, and the code collects a message per bad
 * row instead of stopping at the first one. LoadMeasurementRules stores each valid rule by Id, or
 * stores its error by file row number, and throws if any errors were collected. Both dictionaries
 * are cleared at the start of every load, so any dictionary a caller kept is emptied and refilled.
 * RefreshMeasurementRules reruns the load from the file named in an export configuration.
 */
using Autodesk.Revit.DB;
using AlviRia.Sigma.Integrations.Revit2022.ExportConfiguration;
using CsvHelper;
using CsvHelper.Configuration;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;

namespace AlviRia.Sigma.Integrations.Revit2022.MeasurementRules
{
    public static class MeasurementRulesData
    {
        public static Dictionary<string, MeasurementRule> MeasurementRules { get; } = new Dictionary<string, MeasurementRule>();
        public static Dictionary<string, string> Errors { get; } = new Dictionary<string, string>();

        public static Dictionary<string, MeasurementRule> LoadMeasurementRules(string filepath)
        {
            /// Log the row number of the file to the <see cref="Errors"/> dictionary
            var logRowLine = 2;

            // The duplicate check in HasError looks only at this dictionary, so it must be emptied
            // first or ids from an earlier file would be reported as duplicates.
            MeasurementRules.Clear();
            Errors.Clear();

            try
            {
                /// Will parse the file content where the first row can have upper case or lower case spelling for the column header.
                /// CultureInfo.CurrentCulture to take the Windows theme separator.

                var config = new CsvConfiguration(CultureInfo.CurrentCulture)
                {
                    PrepareHeaderForMatch = args => args.Header.ToLowerInvariant()
                };

                using (var reader = File.OpenText(filepath))
                {
                    using (var csv = new CsvReader(reader, config))
                    {
                        try
                        {
                            // GetRecords reads lazily, so header mismatches and field conversion
                            // failures surface inside the foreach. They go to the catch below
                            // under the single key Header, and rows read before the failure stay
                            // in place.
                            var records = csv.GetRecords<MeasurementRuleCsvReader>();

                            foreach (var r in records)
                            {
                                /// Check for errors
                                var hasError = HasError(r);

                                if (hasError != null)
                                {
                                    Errors.Add(logRowLine.ToString(), hasError);
                                }
                                else
                                {
                                    /// Parse the unit and add the rule
                                    Enum.TryParse(r.Unit, true, out ExportUnits unit);

                                    MeasurementRules.Add(r.Id, new MeasurementRule
                                    {
                                        Id = r.Id,
                                        Quantity = r.Quantity,
                                        Unit = unit,
                                        Description = r.Description
                                    });
                                }

                                logRowLine++;
                            }
                        }
                        catch (Exception e)
                        {
                            Errors.Add("Header", e.Message);
                        }
                    }
                }
            }
            /// The file can not be read, for example when it is locked by another program
            catch (IOException)
            {
                /// Clear any remaining data
                MeasurementRules.Clear();
                Errors.Clear();

                MessageBox.Show("Make sure the file is not open and that the data is formatted correctly.", "An error occured reading the file", MessageBoxButton.OK, MessageBoxImage.Hand);

                // A null return, rather than an exception, signals that the file could not be
                // opened, and both dictionaries are left empty.
                return null;
            }

            if (Errors.Any())
            {
                // The exception carries the shared Errors dictionary, keyed by row number or
                // Header, so every problem can be shown at once. Valid rules stay in
                // MeasurementRules.
                throw new MeasurementRuleException(Errors);
            }

            // This returns the shared static instance, not a copy, and the next load clears it.
            return MeasurementRules;
        }

        /// Check file data for errors
        private static string HasError(MeasurementRuleCsvReader rule)
        {
            /// Check for duplicates
            if (MeasurementRules.TryGetValue(rule.Id, out _))
            {
                // A repeated Id is reported on its second occurrence, and the rule from the first
                // row is kept.
                return $"Rule ID <{rule.Id}> already exist";
            }

            // Quantity must name a Revit ParameterType, in any letter case, or be the word pcs.
            if (!Enum.TryParse(rule.Quantity, true, out ParameterType parameterType) && !string.Equals(rule.Quantity, "pcs", StringComparison.CurrentCultureIgnoreCase))
            {
                return $"<{rule.Quantity}> is not a valid quantity";
            }

            /// Check parameter type and unit
            var isValidUnit = Enum.TryParse(rule.Unit, true, out ExportUnits unit);

            /// Validate unit
            if (!isValidUnit)
            {
                // Listing every ExportUnits name in the message tells the user which spellings are
                // accepted.
                var validUnitList = Enum.GetNames(typeof(ExportUnits));

                return $"<{rule.Unit}> is not a valid unit. Valid units:{Environment.NewLine}[{string.Join(", ", validUnitList)}]";
            }

            /// Validate matching quantity and unit
            switch (parameterType)
            {
                case ParameterType.Area:
                    // A unit must be a valid ExportUnits name and must also fit the quantity,
                    // compared without regard to case. For example, Quantity Area with Unit mm
                    // returns the Area message. Quantities other than Area, Length and Volume
                    // accept any ExportUnits name.
                    var unitList = new List<string> { "mm2", "squarefeet", "m2" };

                    if (!unitList.Contains(rule.Unit, StringComparer.CurrentCultureIgnoreCase))
                    {
                        return $"<{rule.Unit}> is not a valid unit. [{string.Join(", ", unitList)}] are allowed for {rule.Quantity}";
                    }

                    break;
                case ParameterType.Length:
                    unitList = new List<string> { "mm", "feet", "m" };

                    if (!unitList.Contains(rule.Unit, StringComparer.CurrentCultureIgnoreCase))
                    {
                        return $"<{rule.Unit}> is not a valid unit. [{string.Join(", ", unitList)}] are allowed for {rule.Quantity}";
                    }

                    break;
                case ParameterType.Volume:
                    unitList = new List<string> { "mm3", "cubicfeet", "m3", "cubicyards" };

                    if (!unitList.Contains(rule.Unit, StringComparer.CurrentCultureIgnoreCase))
                    {
                        return $"<{rule.Unit}> is not a valid unit. [{string.Join(", ", unitList)}] are allowed for {rule.Quantity}";
                    }

                    break;
            }

            // null means the row is valid, and any string is the message logged for that row.
            return null;
        }

        /// <summary>
        /// Reloads the measurement rules from the file named in the export configuration.
        /// </summary>
        public static void RefreshMeasurementRules(ExportConfiguration.ExportConfiguration config)
        {
            /// The file name is not included in the Export configuration.
            if (config == null || string.IsNullOrEmpty(config?.MeasurementRulesFileName))
            {
                // With no file configured, the rules and errors loaded earlier stay as they are.
                return;
            }

            // The result is not kept here, since the loaded rules are reachable through
            // MeasurementRules. A MeasurementRuleException for bad rows propagates to the caller.
            LoadMeasurementRules(config.MeasurementRulesFileName);
        }
    }

    /// <summary>
    /// Holds one CSV row as read, with property names matched to headers regardless of case. All
    /// fields stay strings so HasError can validate them.
    /// </summary>
    internal class MeasurementRuleCsvReader
    {
        public string Id { get; set; }
        public string Description { get; set; }
        public string Quantity { get; set; }
        public string Unit { get; set; }
    }

    /// <summary>
    /// An accepted rule, where Quantity keeps the text from the file and Unit is already parsed
    /// into ExportUnits.
    /// </summary>
    public class MeasurementRule
    {
        public string Id { get; set; }
        public string Description { get; set; }
        public string Quantity { get; set; }
        public ExportUnits Unit { get; set; }
    }
}
