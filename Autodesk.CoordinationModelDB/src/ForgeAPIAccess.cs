namespace Autodesk.CoordinationModelDB
{
    /// <summary>
    /// Token and service environment for the service clients that ask for them as functions.
    /// </summary>
    public static class ForgeAPIAccess
    {
        public static string GetAccessToken()
        {
            return Authenticator.GetToken();
        }

        public static string GetServiceEnvironment()
        {
            return ForgeAddresses.Environment;
        }
    }
}
