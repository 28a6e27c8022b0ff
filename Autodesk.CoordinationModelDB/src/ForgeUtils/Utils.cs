using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using LightboxCore.Derivatives;
using LightboxCore.DM;
using LightboxCore.Engine;

namespace Autodesk.CoordinationModelDB.ForgeUtils
{
    /// <summary>
    /// Reads names, paths and addresses of a cloud coordination model from the services' answers.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// The file name of the given version number, or null when the list has no such version.
        /// </summary>
        public static string GetFileNameForVersion(List<VersionData> versionsData, string version)
        {
            return FindVersion(versionsData, version)?.Attributes?.Name;
        }

        /// <summary>
        /// The id (urn) of the given version number, or null when the list has no such version.
        /// </summary>
        public static string GetModelVersionUrn(string projectId, string version, List<VersionData> versionsData)
        {
            return FindVersion(versionsData, version)?.Id;
        }

        private static VersionData FindVersion(List<VersionData> versionsData, string version)
        {
            return versionsData?.FirstOrDefault(v => v.Attributes != null && v.Attributes.VersionNumber.ToString() == version);
        }

        /// <summary>
        /// The item's path in its project: project name, folders and file name, split by '/'.
        /// </summary>
        public static async Task<string> GetItemProjectPath(string projectId, string itemId)
        {
            BIMItem item = await BIMItem.GetItem(projectId, itemId);
            return item.PathInProject;
        }

        /// <summary>
        /// The address of a model view of a version, found by the view's name in the version's
        /// manifest; empty for a link without a version (a local file) or an unknown view.
        /// </summary>
        public static async Task<string> GetModelViewVersionHref(string projectId, string region, string versionUrn, string viewName)
        {
            if (string.IsNullOrEmpty(versionUrn))
            {
                return string.Empty;
            }

            string base64VersionId = new BIMVersion() { Id = versionUrn }.Base64VersionId;
            Manifest manifest = await ForgeGateway.GetVersionManifest(base64VersionId, region);
            string guid = DerivativeManifestsUtils.GetModelViewGuid(manifest, viewName);
            if (guid == null)
            {
                return string.Empty;
            }

            return ForgeAddresses.GetModelDerivativeBasePath(region)?.ToString() + base64VersionId + "/views/" + guid;
        }

        public static void SaveToFile<T>(T value, string path)
        {
            File.WriteAllText(path, JsonSerializer.Serialize(value));
        }
    }
}
