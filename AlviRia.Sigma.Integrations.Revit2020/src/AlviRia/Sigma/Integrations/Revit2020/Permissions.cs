/*
 * Holds the feature switches for the add-in and stores them as XML in permissions.config, next to
 * the executing assembly. Save writes the current values with XmlSerializer. Load reads them back
 * and falls back to every permission being allowed when reading or parsing fails.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace AlviRia.Sigma.Integrations.Revit2026 {
    [Serializable]
    public class Permissions
    {
        /// <summary>
        /// XmlSerializer requires a public parameterless constructor to create instances during
        /// Load.
        /// </summary>
        public Permissions()
        {
        }

        /// <summary>
        /// Each switch starts as true, and DefaultValue(true) makes XmlSerializer leave true values
        /// out of the file. So only denied permissions are written, and any missing element reads
        /// back as allowed.
        /// </summary>
        [DefaultValue(true)]
        public bool AllowSigmaLive { get; set; } = true;

        [DefaultValue(true)]
        public bool AllowSendToSigma { get; set; } = true;

        [DefaultValue(true)]
        public bool AllowEditSettings { get; set; } = true;

        [DefaultValue(true)]
        public bool AllowImportFromSigma { get; set; } = true;

        [DefaultValue(true)]
        public bool AllowSigmaTypeCoding { get; set; } = true;

        [DefaultValue(true)]
        public bool AllowSigmaDashboard { get; set; } = true;

        [DefaultValue(true)]
        public bool AllowSigmaQuantityExtraction { get; set; } = true;

        public void Save()
        {
            try
            {
                var xs = new XmlSerializer(typeof(Permissions));
                // The path is fixed to the assembly folder, and StreamWriter overwrites any
                // existing file. A folder without write access makes Save throw to the caller.
                var sw = new StreamWriter(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\permissions.config");

                xs.Serialize(sw, this);
                sw.Close();

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Deserialization replaces the new instance outright, so only the values found in the file
        /// and the initializers shape the result.
        /// </summary>
        public static Permissions Load()
        {
            try
            {
                var xs = new XmlSerializer(typeof(Permissions));
                using (var sr = new StreamReader(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\permissions.config"))
                {
                    Permissions permissions = new Permissions();

                    permissions = (Permissions)xs.Deserialize(sr);

                    return permissions;
                }
            }
            catch (Exception)
            {
                // A missing file, an unreadable folder or malformed XML all end here. Every
                // permission is then enabled, so any failure leaves all features allowed.
                return new Permissions()
                {
                    AllowSigmaLive = true,
                    AllowSendToSigma = true,
                    AllowEditSettings = true,
                    AllowImportFromSigma = true,
                    AllowSigmaTypeCoding = true,
                    AllowSigmaDashboard = true,
                    AllowSigmaQuantityExtraction = true
                };
            }
        }
    }
}
