// Stand-in for the renderer's sign-in hook: the host registers the provider that gives the token
// for reading cloud models (the cloud clients read with it too).
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("LightboxCore")]

namespace NavisworksDrawing
{
    public abstract class AuthenticationProvider
    {
        internal static AuthenticationProvider Instance { get; private set; }

        public static void SetInstance(AuthenticationProvider provider)
        {
            Instance = provider;
        }

        public abstract string GetToken();
    }
}
