// Stand-in for LightboxCore.Engine.ForgeGateway: reads the derivative data of a version from the
// local store named by the FORGE_ENVIRONMENT setting (see LocalStore), with the token of the sign-in
// provider that the host registers (NavisworksDrawing.AuthenticationProvider).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LightboxCore.Derivatives;
using LightboxCore.Model;
using NavisworksDrawing;

namespace LightboxCore.Engine
{
    public static class ForgeGateway
    {
        private static string Environment => System.Environment.GetEnvironmentVariable("FORGE_ENVIRONMENT");

        private static string Token() => AuthenticationProvider.Instance?.GetToken() ?? "";

        public static Task<Manifest> GetVersionManifest(string base64VersionId, string region)
        {
            return Task.Run(() => LocalStore.Read<Manifest>(Environment, Token, "derivatives", region ?? "", base64VersionId, "manifest.json"));
        }

        public static Task<List<Tree<ModelViewObjectData>>> GetModelViewObjectsHierarchy(string base64VersionId, string viewName, string region)
        {
            return Task.Run(() => ForView(LocalStore.Read<Dictionary<string, List<Tree<ModelViewObjectData>>>>(Environment, Token, "derivatives", region ?? "", base64VersionId, "objects.json"), viewName));
        }

        public static Task<List<ModelViewObjectProperties>> GetModelViewObjectsProperties(string base64VersionId, string viewName, string region)
        {
            return Task.Run(() => ForView(LocalStore.Read<Dictionary<string, List<ModelViewObjectProperties>>>(Environment, Token, "derivatives", region ?? "", base64VersionId, "properties.json"), viewName));
        }

        private static T ForView<T>(Dictionary<string, T> byView, string viewName) where T : class
        {
            byView.TryGetValue(viewName ?? "", out T value);
            return value;
        }
    }
}
