using System;
using System.Collections.Generic;
using System.Text;
using LightboxCore.DM;

namespace Autodesk.CoordinationModelDB.ForgeUtils
{
    /// <summary>
    /// One version of a cloud coordination model, as the data management service lists it.
    /// </summary>
    public class BIMVersion
    {
        public string Id { get; set; }

        public int VersionNumber { get; set; }

        public int DisplayVersion { get; set; }

        /// <summary>
        /// The version id in URL-safe base64 without padding, the form the derivative service takes.
        /// </summary>
        public string Base64VersionId
        {
            get { return Convert.ToBase64String(Encoding.UTF8.GetBytes(Id ?? string.Empty)).TrimEnd('=').Replace('+', '-').Replace('/', '_'); }
        }

        /// <summary>
        /// The versions in the order the service lists them; empty for no data.
        /// </summary>
        public static List<BIMVersion> GetItems(List<VersionData> versionsData)
        {
            List<BIMVersion> versions = new List<BIMVersion>();
            if (versionsData != null)
            {
                foreach (VersionData data in versionsData)
                {
                    versions.Add(new BIMVersion()
                    {
                        Id = data.Id,
                        VersionNumber = data.Attributes?.VersionNumber ?? 0,
                        DisplayVersion = data.Attributes?.DisplayVersion ?? 0
                    });
                }
            }

            return versions;
        }
    }
}
