/*
 * Loads measurement rules from a CSV file into a shared static dictionary keyed by rule ID,
 * checking each row and collecting error messages keyed by file line. LoadMeasurementRules reads
 * rows through CsvHelper, passes each to HasError and stores only rows that pass; because HasError
 * looks up IDs already stored, rows are checked and added in file order. Any collected error makes
 * the load throw, while an I/O failure shows a message box and returns null.
 * RefreshMeasurementRules reloads from the file named in an export configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.IO;
using AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration;
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.Configuration.Attributes;
using System.Globalization;
namespace AlviRia.Sigma.Integrations.Revit2026.MeasurementRules
{
    public static class MeasurementRulesData
    {
        /// <summary>
        /// Shared by every caller and refilled on each load; the dictionary returned by
        /// LoadMeasurementRules is this same instance.
        /// </summary>
        public static Dictionary<string, MeasurementRule> MeasurementRules { get; } = new Dictionary<string, MeasurementRule>();
        public static Dictionary<string, string> Errors { get; } = new Dictionary<string, string>();



        public static Dictionary<string, MeasurementRule> LoadMeasurementRules(string filepath)
        {
            MeasurementRules.Clear();
            Errors.Clear();
            try
            {
                var lineNumber = 2;
                // Headers are lowercased before they are matched to the MeasurementRuleCsvReader
                // properties.
                var readingConfig = new CsvConfiguration(CultureInfo.CurrentCulture)
                {
                    PrepareHeaderForMatch = args => args.Header.ToLowerInvariant()
                };
                using (var fileReader = File.OpenText(filepath))
                using (var reader = new CsvReader(fileReader, readingConfig))
                {
                    try
                    {
                        // GetRecords is lazy, so a missing column or unreadable field raises
                        // inside the foreach, stops the read and is recorded under the "Header"
                        // key.
                        var records = reader.GetRecords<MeasurementRuleCsvReader>();
                        foreach (var rule in records)
                        {
                            var error = HasError(rule);
                            if (error != null)
                            {
                                Errors.Add(lineNumber.ToString(), error);
                            }
                            else
                            {
                                // HasError has already checked that this unit parses, so unitValue
                                // is set here.
                                Enum.TryParse(rule.Unit,true, out ExportConfiguration.ExportUnits unitValue);

                                MeasurementRules.Add(rule.Id, new MeasurementRule()
                                {
                                    Id = rule.Id,
                                    Unit = unitValue,
                                    Quantity = rule.Quantity, Description = rule.Description
                                });
                            }

                            lineNumber++;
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
                // Rules read before the failure are dropped so no partial set is left behind.
                MeasurementRules.Clear();
                Errors.Clear();
                MessageBox.Show("Make sure the file is not open and that the data is formatted correctly.",
                    "An error occured reading the file", MessageBoxButton.OK, MessageBoxImage.Hand);
                return null;
            }


            if (Errors.Any())
            {
                // The exception carries the shared Errors dictionary; rows that passed stay in
                // MeasurementRules even though the load throws.
                throw new MeasurementRuleException(Errors);
            }

            return MeasurementRules;
        }

        /// <summary>
        /// Quantity names accepted in the CSV; Length is 4, so Area is 5 and Volume 6.
        /// </summary>
        enum RulesParameterType
        {
            Length = 4,
            Area,
            Volume
        }

        private static string HasError(MeasurementRuleCsvReader rule)
        {
            // Duplicates are found among rules already stored in this load, so the first row with
            // an ID wins and later ones become errors.
            if (MeasurementRules.TryGetValue(rule.Id, out var existingRule))
            {
                return $"Rule ID <{rule.Id}> already exist";
            }

            var isQuantityPcs = string.Equals(rule.Quantity, "pcs", StringComparison.CurrentCultureIgnoreCase);

            // For "pcs" the parse fails and parsedQuantity stays 0, which matches no case below,
            // so any ExportUnits name is accepted as its unit.
            if (!Enum.TryParse(rule.Quantity, true, out RulesParameterType parsedQuantity) && !isQuantityPcs)
            {
                return $"<{rule.Quantity}> is not a valid quantity";
            }

            if (!Enum.TryParse(rule.Unit, true, out ExportConfiguration.ExportUnits parsedType))
            {
                var names = Enum.GetNames(typeof(ExportConfiguration.ExportUnits));
                return $"<{rule.Unit}> is not a valid unit. Valid units:{Environment.NewLine}[{string.Join(", ",names)}]";
            }

            List<string> acceptableUnits;
            switch (parsedQuantity)
            {
                case RulesParameterType.Area:
                    // MM^2, ft^2, m^2
                    acceptableUnits = new List<string>()
                       {
                           "mm2", "squarefeet", "m2"
                       };
                    // The raw unit text is matched ignoring case, e.g. quantity "area" with unit
                    // "M2" passes but with "mm" fails.
                    if (!acceptableUnits.Contains(rule.Unit, StringComparer.CurrentCultureIgnoreCase))
                    {
                        return $"<{rule.Unit}> is not a valid unit. [{string.Join(", ", acceptableUnits)}] are allowed for {rule.Quantity}";
                    }

                    break;
                case RulesParameterType.Length:
                    // MM, ft, m
                    acceptableUnits = new List<string>()
                       {
                           "mm", "feet", "m"
                       };
                    if (!acceptableUnits.Contains(rule.Unit, StringComparer.CurrentCultureIgnoreCase))
                    {
                        return $"<{rule.Unit}> is not a valid unit. [{string.Join(", ", acceptableUnits)}] are allowed for {rule.Quantity}";
                    }

                    break;
                case RulesParameterType.Volume:
                    // MM^3, ft^3, m^3, yd^3
                    acceptableUnits = new List<string>()
                       {
                           "mm3", "cubicfeet", "m3", "cubicyards"
                       };
                    if (!acceptableUnits.Contains(rule.Unit, StringComparer.CurrentCultureIgnoreCase))
                    {
                        return $"<{rule.Unit}> is not a valid unit. [{string.Join(", ", acceptableUnits)}] are allowed for {rule.Quantity}";
                    }

                    break;
                default:
                    break;
            }

            return null;
        }

        public static void RefreshMeasurementRules(ExportConfiguration.ExportConfiguration config)
        {
            if (config is null)
            {
                return;
            }
            // An empty file name leaves the previously loaded rules in place; an exception from
            // the load reaches the caller.
            if (!string.IsNullOrEmpty(config?.MeasurementRulesFileName))
            {
                LoadMeasurementRules(config.MeasurementRulesFileName);
            }
        }


    }


    /// <summary>
    /// Row shape for CsvHelper: one unparsed string per CSV column.
    /// </summary>
    class MeasurementRuleCsvReader
    {
        public string Id { get; set; }
        public string Description { get; set; }
        public string Quantity { get; set; }
        public string Unit { get; set; }
    }

    public class MeasurementRule
    {
        public string Id { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Kept as the CSV text, e.g. "pcs" or "Area", while Unit is stored parsed.
        /// </summary>
        public string Quantity { get; set; }
        public ExportConfiguration.ExportUnits Unit { get; set; }
    }
}
