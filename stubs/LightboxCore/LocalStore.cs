// Stand-in for the cloud services behind LightboxCore: the services' answers are JSON files in a
// folder on this machine, the service environment (a folder or a file: address):
//   projects/<projectId>/items/<itemId>.json             the item (Item)
//   projects/<projectId>/items/<itemId>.versions.json    its versions (Versions)
//   projects/<projectId>/categories.json                 {versionUrn: {viewName: {category: [externalId]}}}
//   derivatives/<region>/<base64VersionId>/manifest.json   the derivative manifest (Manifest)
//   derivatives/<region>/<base64VersionId>/objects.json    {viewName: [Tree]}
//   derivatives/<region>/<base64VersionId>/properties.json {viewName: [ModelViewObjectProperties]}
// No network is used.
using System;
using System.IO;
using System.Net;
using System.Text.Json;
using System.Text.Json.Serialization;
using LightboxCoreImpl;

namespace LightboxCore
{
    internal static class LocalStore
    {
        private static readonly JsonSerializerOptions s_options = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            Converters = { new JsonStringEnumConverter() }
        };

        /// <summary>
        /// Reads one answer of the service; a missing file is the service's "not found", and a
        /// request without a token its "unauthorized".
        /// </summary>
        internal static T Read<T>(string environment, Func<string> token, params string[] path)
        {
            if (token != null && string.IsNullOrEmpty(token()))
                throw new ApiRequestException(HttpStatusCode.Unauthorized);

            string root = Uri.TryCreate(environment, UriKind.Absolute, out Uri address) && address.IsFile ? address.LocalPath : environment;
            string file = Path.Combine(root ?? string.Empty, Path.Combine(path));
            if (string.IsNullOrEmpty(environment) || !File.Exists(file))
                throw new ApiRequestException(HttpStatusCode.NotFound);

            return JsonSerializer.Deserialize<T>(File.ReadAllText(file), s_options);
        }
    }
}
