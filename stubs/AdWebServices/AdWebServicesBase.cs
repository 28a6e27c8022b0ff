// Stand-in for the host's sign-in service. Nobody is signed in until a caller signs in with
// SignIn (only tests do); no start or setting signs in.
using System;

namespace Autodesk.Revit
{
    public class AdWebServicesBase
    {
        private static readonly AdWebServicesBase s_instance = new AdWebServicesBase();

        private string m_userName;
        private string m_token;
        private DateTime m_expiresUtc;

        public static AdWebServicesBase GetInstance()
        {
            return s_instance;
        }

        public void SignIn(string userName, string token, DateTime expiresUtc)
        {
            m_userName = userName;
            m_token = token;
            m_expiresUtc = expiresUtc;
        }

        public void SignOut()
        {
            m_userName = null;
            m_token = null;
        }

        public bool IsLoggedIn()
        {
            return !string.IsNullOrEmpty(m_token);
        }

        public bool IsLoginExpired()
        {
            return IsLoggedIn() && DateTime.UtcNow >= m_expiresUtc;
        }

        /// <summary>
        /// The token of the signed-in user, or an empty string when nobody is signed in.
        /// </summary>
        public string GetOAuth2AccessToken()
        {
            return IsLoggedIn() ? m_token : string.Empty;
        }

        public string GetLoginUserName()
        {
            return m_userName ?? string.Empty;
        }
    }

    /// <summary>
    /// The sign-in prompt. No user answers it here, so it signs nobody in.
    /// </summary>
    public class AdWebServicesBaseUI
    {
        private static readonly AdWebServicesBaseUI s_instance = new AdWebServicesBaseUI();

        public static AdWebServicesBaseUI GetInstance()
        {
            return s_instance;
        }

        public bool Login()
        {
            return AdWebServicesBase.GetInstance().IsLoggedIn();
        }
    }
}
