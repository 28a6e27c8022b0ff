// Stand-in for the Sigma desktop application, which the connector reaches over COM and which can't be
// had here: a managed Sigma.SigmaApplication implementing the project's Sigma interfaces. It opens
// projects from Sigma files, keeps the selection, notifies subscribed sinks and evaluates key figures
// from the items. Sigma's user is played through the same interfaces (setting SelectedItem selects an
// item) and through Shutdown.
using System;

namespace Sigma
{
    /// <summary>
    /// The running Sigma application. The first instance starts it; every later one attaches to it,
    /// as a COM client attaches to the running program.
    /// </summary>
    public class SigmaApplication : ISigmaApplication
    {
        /// <summary>
        /// The version that Sigma reports; a test may set an older one.
        /// </summary>
        public static Version Version { get; set; } = new Version(6, 0, 0, 9614);

        private static SigmaProjectCollection running;

        private readonly SigmaProjectCollection projects;

        public SigmaApplication()
        {
            projects = running ?? (running = new SigmaProjectCollection());
        }

        /// <summary>
        /// Closes Sigma as its user would: each open project is told spnShutdown and closed.
        /// </summary>
        public static void Shutdown()
        {
            SigmaProjectCollection closing = running;
            running = null;
            closing?.CloseAll();
        }

        public long GetApplicationVersion()
        {
            return ((long)Version.Major << 48) | ((long)Version.Minor << 32) | ((long)Version.Build << 16) | (long)Version.Revision;
        }

        public ISigmaProject ActiveProject => projects.Active;

        public ISigmaProjectCollection Projects => projects;

        public void Activate()
        {
            projects.Active?.Notify(SigmaProjectNotification.spnActivate);
        }
    }
}
