using System;

namespace Autodesk.CoordinationModelDB
{
    /// <summary>
    /// Addresses of the cloud services. Their base address is the FORGE_ENVIRONMENT setting of this
    /// machine.
    /// </summary>
    public static class ForgeAddresses
    {
        public static string Environment
        {
            get { return System.Environment.GetEnvironmentVariable("FORGE_ENVIRONMENT") ?? string.Empty; }
        }

        /// <summary>
        /// The address of a region's derivative data, or null while no base address is set.
        /// </summary>
        public static Uri GetModelDerivativeBasePath(string region)
        {
            Uri baseAddress;
            if (!Uri.TryCreate(Environment.TrimEnd('/') + "/", UriKind.Absolute, out baseAddress))
            {
                return null;
            }

            return new Uri(baseAddress, "derivatives/" + region + "/");
        }
    }
}
