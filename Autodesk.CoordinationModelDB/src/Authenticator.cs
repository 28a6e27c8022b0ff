using System.Net.Http;
using System.Web;
using Autodesk.Revit;
using Autodesk.Revit.ApplicationServices;
using NavisworksDrawing;
using Application = Autodesk.Revit.ApplicationServices.Application;

namespace Autodesk.CoordinationModelDB
{
    public class Authenticator
    {
        /// <summary>
        /// Defaults to true; setting it to false makes EnsureValidToken fail instead of prompting.
        /// </summary>
        static public bool ShowLoginUI { get; set; } = true;
        public static Autodesk.Revit.AdWebServicesBase Instance
        {
            get
            {
                return Autodesk.Revit.AdWebServicesBase.GetInstance();
            }
        }
        public static Autodesk.Revit.AdWebServicesBaseUI InstanceUI
        {
            get
            {
                return Autodesk.Revit.AdWebServicesBaseUI.GetInstance();
            }
        }
        public static Authenticator GetInstance()
        {
            // Every member is static, so each call returns a fresh object that holds no state.
            return new Authenticator();
        }

        /// <summary>
        /// Returns the Acces Token for the current user.
        /// </summary>
        /// <returns> the Acces Token for the current user.</returns>
        public static string GetToken()
        {
            string token = Instance.GetOAuth2AccessToken();
            return token;
        }

        /// <summary>
        /// Returns the current user.
        /// </summary>
        /// <returns>the current user.</returns>
        public static string GetUserId()
        {
            return Instance.GetLoginUserName();
        }

        /// <summary>
        /// Is the logged in valid?
        /// </summary>
        /// <returns>return logged in valid result</returns>
        public static bool IsLoginValid()
        {
            // A user who is signed in but whose session has expired counts as invalid, so callers
            // never receive a stale token through this check.
            if (!Instance.IsLoggedIn() || Instance.IsLoginExpired())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Ensures the login is still valid
        /// </summary>
        /// <returns>true if the login is valid (or relogin worked), otherwise false</returns>
        public static bool EnsureValidToken()
        {
            if (!IsLoginValid())
            {
                // With ShowLoginUI off, no prompt is shown and the check below decides. A
                // successful prompt is still rechecked, because Login returning true does not by
                // itself prove the session is valid.
                if (ShowLoginUI && !InstanceUI.Login())
                {
                    return false;
                }

                // Fail if login is required, but not logged in now
                if (!IsLoginValid())
                {
                    return false;
                }
            }

            return true;
        }

    }

    public class AuthenticationProviderImpl : AuthenticationProvider
    {
        public static void Initialize()
        {
            // Registers this provider as the shared instance, so it must run before the viewer
            // asks for tokens.
            AuthenticationProvider.SetInstance(new AuthenticationProviderImpl());
        }

        public override string GetToken()
        {
            if (Authenticator.IsLoginValid())
            { return Authenticator.GetToken(); }

            Application.PostInHouseDbgInfo("Failed to obtain a valid token for Navisworks", "Jane Doe", "2023/06/21", 96, "F:\\Ship26.1\\2026_px64\\RevitAdditions\\Source\\Addins\\CoordinationModel\\CoordinationModelDB\\Authenticator.cs");

            // Callers get an empty string, never null, when no valid login exists, so they must
            // test for emptiness.
            return string.Empty;
        }
    }
}
