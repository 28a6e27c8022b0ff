/*
 * Reads a CSV file of measurement rules into a shared static dictionary keyed by rule ID, checking
 * each row and collecting row errors in a second static dictionary. LoadMeasurementRules clears
 * both dictionaries and reads the records with CsvHelper. Each row goes through HasError, which
 * checks for a duplicate ID, a known quantity or "pcs", a known unit, and a unit that fits the
 * quantity. If any error is recorded, the whole error dictionary is thrown in a
 * MeasurementRuleException. RefreshMeasurementRules reloads the rules from a configuration's file
 * name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration;
using CsvHelper;
using CsvHelper.Configuration;

namespace AlviRia.Sigma.Integrations.Revit2026.MeasurementRules
{
    public static class MeasurementRulesData
    {
        #region Properties

        /// <summary>
        /// Cleared at the start of every load, so it holds only the latest file's accepted rows.
        /// The same instance is returned to callers, and it still holds the valid rows when the
        /// load throws.
        /// </summary>
        public static Dictionary<string, MeasurementRule> MeasurementRules { get; } = new Dictionary<string, MeasurementRule>();
        /// <summary>
        /// Keys are data line numbers as text, or "Header" when reading stops partway.
        /// </summary>
        public static Dictionary<string, string> Errors { get; } = new Dictionary<string, string>();

        #endregion

        /// <summary>
        /// Import all measurement rules from the file
        /// </summary>
        /// <param name="filepath"></param>
        public static Dictionary<string, MeasurementRule> LoadMeasurementRules(string filepath)
        {
            MeasurementRules.Clear();
            Errors.Clear();
            try
            {
                int lineNumber = 2;
                var config = new CsvConfiguration(CultureInfo.CurrentCulture)
                {
                    PrepareHeaderForMatch = args => args.Header.ToLowerInvariant(),
                };
                using (var reader = File.OpenText(filepath))
                using (var csv = new CsvReader(reader, config))
                {
                    try
                    {
                        // GetRecords reads rows lazily as the loop advances. A missing column or a
                        // malformed row throws from here, and reading ends after the rows already
                        // processed.
                        foreach (var rule in csv.GetRecords<MeasurementRuleCsvReader>())
                        {
                            var error = HasError(rule);
                            if (error != null)
                            {
                                // Each line number is used only once, so this Add never meets a
                                // duplicate key.
                                Errors.Add(lineNumber.ToString(), error);
                            }
                            else
                            {
                                // HasError has already parsed this unit successfully, so the parse
                                // cannot fail here.
                                var enumValid = Enum.TryParse(rule.Unit, true, out ExportUnits unit);
                                MeasurementRules.Add(rule.Id, new MeasurementRule()
                                {
                                    Id = rule.Id,
                                    Unit = unit,
                                    Quantity = rule.Quantity,
                                    Description = rule.Description
                                });
                            }
                            lineNumber++;
                        }
                    }
                    catch (Exception ex)
                    {
                        // This key can be added at most once, because a single failure ends the
                        // loop.
                        Errors.Add("Header", ex.Message);
                    }
                }
            }
            catch (IOException)
            {
                // Reached only for I/O failures outside the record loop, such as opening a file
                // that is locked. Failures while reading are caught by the inner handler.
                MeasurementRules.Clear();
                Errors.Clear();
                MessageBox.Show("Make sure the file is not open and that the data is formatted correctly.", "An error occured reading the file", MessageBoxButton.OK, MessageBoxImage.Error);
                return null;
            }
            // One bad row is enough to turn the whole load into an exception.
            if (Errors.Any())
            {
                throw new MeasurementRuleException(Errors);
            }
            return MeasurementRules;
        }

        /// <summary>
        /// Returns the first problem it finds, or null. For example, quantity "Length" with unit
        /// "m2" passes both parses but fails the length unit list.
        /// </summary>
        private static string HasError(MeasurementRuleCsvReader rule)
        {
            // Only rows already accepted in this load count. If the first row with an ID failed, a
            // later row with that ID can still be accepted.
            if (MeasurementRules.TryGetValue(rule.Id, out var value))
            {
                return $"Rule ID <{rule.Id}> already exist";
            }

            // "pcs" leaves parameterType at its default, which matches no switch case, so any
            // known unit is allowed for it.
            var quantityValid = Enum.TryParse(rule.Quantity, true, out RulesParameterType parameterType);
            if (!quantityValid)
            {
                if (!string.Equals(rule.Quantity, "pcs", StringComparison.CurrentCultureIgnoreCase))
                {
                    return $"<{rule.Quantity}> is not a valid quantity";
                }
            }

            var enumValid = Enum.TryParse(rule.Unit, true, out ExportUnits unit);
            if (!enumValid)
            {
                var values = Enum.GetNames(typeof(ExportUnits));
                return $"<{rule.Unit}> is not a valid unit. Valid units:{Environment.NewLine}[{string.Join(", ", values)}]";
            }

            // Check if the units and quantity makes sense
            switch (parameterType)
            {
                case RulesParameterType.Length:
                    List<string> lengthUnits = new List<string>() { ExportUnits.mm.ToString(),
                                                                    ExportUnits.feet.ToString(),
                                                                    ExportUnits.m.ToString() };
                    // The unit is compared as text, ignoring case, against the enum names.
                    if (!lengthUnits.Contains(rule.Unit, StringComparer.CurrentCultureIgnoreCase))
                    {
                        return $"<{rule.Unit}> is not a valid unit. [{string.Join(", ", lengthUnits)}] are allowed for {rule.Quantity}";
                    }
                    break;
                case RulesParameterType.Area:
                    List<string> areaUnits = new List<string>() { ExportUnits.mm2.ToString(),
                                                                  ExportUnits.squarefeet.ToString(),
                                                                  ExportUnits.m2.ToString() };
                    if (!areaUnits.Contains(rule.Unit, StringComparer.CurrentCultureIgnoreCase))
                    {
                        return $"<{rule.Unit}> is not a valid unit. [{string.Join(", ", areaUnits)}] are allowed for {rule.Quantity}";
                    }
                    break;
                case RulesParameterType.Volume:
                    List<string> volumeUnits = new List<string>() { ExportUnits.mm3.ToString(),
                                                                    ExportUnits.cubicfeet.ToString(),
                                                                    ExportUnits.m3.ToString(),
                                                                    ExportUnits.cubicyards.ToString()};
                    if (!volumeUnits.Contains(rule.Unit, StringComparer.CurrentCultureIgnoreCase))
                    {
                        return $"<{rule.Unit}> is not a valid unit. [{string.Join(", ", volumeUnits)}] are allowed for {rule.Quantity}";
                    }
                    break;
            }

            return null;
        }

        /// <summary>
        /// Does nothing when config is null or has no file name. Exceptions from loading reach the
        /// caller, and the loaded rules are read from MeasurementRules because the return value is
        /// discarded.
        /// </summary>
        public static void RefreshMeasurementRules(ExportConfiguration.ExportConfiguration config)
        {
            if (config != null)
            {
                if (!string.IsNullOrEmpty(config?.MeasurementRulesFileName))
                {
                    LoadMeasurementRules(config.MeasurementRulesFileName);
                }
            }
        }

        /// <summary>
        /// Quantity names are matched ignoring case, and only these three restrict the allowed
        /// units.
        /// </summary>
        private enum RulesParameterType
        {
            Length = 4,
            Area = 5,
            Volume = 6
        }
    }

    /// <summary>
    /// Header names are lowercased before matching, so a header "ID" maps to Id. Every field stays
    /// a string so HasError can report bad text itself.
    /// </summary>
    internal class MeasurementRuleCsvReader
    {
        public string Id { get; set; }
        public string Description { get; set; }
        public string Quantity { get; set; }
        public string Unit { get; set; }

        public MeasurementRuleCsvReader() { }
    }
}
