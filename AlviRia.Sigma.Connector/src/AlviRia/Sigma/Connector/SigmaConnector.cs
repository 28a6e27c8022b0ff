using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using Sigma;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Runtime.CompilerServices;

namespace AlviRia.Sigma.Connector
{
    ///<summary>
    ///Exception to be thrown, if the Sigma Application version is not valid.
    ///</summary>
    public class SigmaInvalidVersionException : Exception
    {
        ///<summary>
        ///The constructor taking a message.
        ///</summary>
        ///<param name="message">The message that describes the exception.</param>
        public SigmaInvalidVersionException(string message)
            : base(message)
        {
        }
    }

    ///<summary>
    ///The main Sigma Connector supporting the most common methods to acces a Sigma Application.
    ///</summary>
    public class SigmaConnector
    {
        /// <summary>
        /// The version of the used Sigma Application.
        /// </summary>
        private Version _applicationVersion;
        /// <summary>
        /// The handle of the used Sigma Application.
        /// </summary>
		private dynamic handleApplication = null;
        /// <summary>
        /// A collection of event sinks, used to subscribe the Sigma Notifications.
        /// </summary>
        private ConcurrentBag<SigmaConnectorEventSink> eventSinkCollection = new ConcurrentBag<SigmaConnectorEventSink>();
        /// <summary>
        /// If true, the loadded Sigma Application offers the required version.
        /// </summary>
        private bool _isValid = false;

        /// <summary>
        /// Constructor for the SigmaConnector, provides access to a Sigma Application.
        /// If no Sigma Application is already running, it will be started.
        /// </summary>
        /// <param name="requiredVersion">
        /// The version of the requested Sigma Application. 
        /// If an older Sigma Application is running, IsValid will return false.        
        /// </param>
        public SigmaConnector(Version requiredVersion)
        {
            // Creates the COM application object; per the constructor's contract this starts the
            // application only if none is already running, otherwise it attaches to it.
            handleApplication = new SigmaApplication();

            // get the actual _applicationVersion
            byte[] ver = BitConverter.GetBytes(application.GetApplicationVersion());
            // With a debugger attached the real version is ignored and a maximal one is used, so
            // IsValid is true for any required version up to 99.99.99.9999.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                _applicationVersion = new Version(99, 99, 99, 9999);
            }
            else
            {
                // The 64-bit version value is split into four 16-bit words, most significant word
                // first; e.g. bytes 6..7 hold Major and bytes 0..1 hold Revision on a
                // little-endian machine. A word above 32767 becomes negative and makes the Version
                // constructor throw.
                _applicationVersion = new Version(BitConverter.ToInt16(ver, 6), BitConverter.ToInt16(ver, 4), BitConverter.ToInt16(ver, 2), BitConverter.ToInt16(ver, 0));
            }

            // check if _applicationVersion is valid
            _isValid = (_applicationVersion.CompareTo(requiredVersion) >= 0);
        }

        ///<summary>
        ///Constructor for the SigmaConnector, using a default version
        ///because no specific requiredVersion is needed.
        ///</summary>
        public SigmaConnector()
            : this(new Version())
        {
        }

        ///<summary>
        ///Destructor of the SigmaConnector, making sure, all pending subscriptions were ended.
        ///</summary>
        ~SigmaConnector()
        {
            // Sinks are disconnected before the application is released, because they release
            // their project handles, which belong to the application.
            DisconnectEventSinks();
            DisconnectApplication();
        }

        ///<summary>
        ///Call this method to manually disconnect the Event Sinks.
        ///</summary>
        public void DisconnectEventSinks()
        {
            // Every sink ever added is visited, including ones already disconnected; Disconnect
            // swallows its own failures, so repeating it is harmless.
            foreach (SigmaConnectorEventSink eventSink in eventSinkCollection)
            {
                eventSink.Disconnect();
            }
        }

        ///<summary>
        ///Call this method to manually disconnect the Sigma Application.
        ///</summary>
        public void DisconnectApplication()
        {

            try
            {
                // FinalReleaseComObject drops all runtime-callable-wrapper references at once; any
                // project or sink still holding application objects may fail afterwards. A second
                // call with a null handle throws and is swallowed.
                Marshal.FinalReleaseComObject(handleApplication);
                handleApplication = null;
            }
            catch (Exception)
            {
                // ignore exceptions when being called within the destructor.
            }
         }


        ///<summary>
        ///Offers access to the Sigma Application function set. If no access is possible, <c>null</c> will be returned.
        ///</summary>
        private ISigmaApplication application
        {
            get
            {
                // Yields null after DisconnectApplication, so the members that use it then throw a
                // null reference exception.
                return handleApplication as ISigmaApplication;
            }
        }

        ///<summary>
        ///Verifies, if the loadded Sigma Application offers the minimum required version.
        ///</summary>
        public bool IsValid
        {
            get
            {
                return _isValid;
            }
        }

        ///<summary>
        ///Returns the version of the actually loadded Sigma Application.
        ///</summary>
        public Version Version
        {
            get
            {
                // Only checked in debug builds; release builds return the version even when
                // IsValid is false.
                System.Diagnostics.Debug.Assert(IsValid, "IsProgID must return true for method Version.");
                return _applicationVersion;
            }
        }

        ///<summary>
        ///Returns the active project of the Sigma Application.
        ///</summary>
        public ISigmaProject ActiveProject
        {
            get
            {
                System.Diagnostics.Debug.Assert(IsValid, "IsProgID must return true for method Version.");
                return application.ActiveProject;
            }
        }

        ///<summary>
        ///Returns a collections of all loadded projects.
        ///</summary>
        public ISigmaProjectCollection Projects
        {
            get
            {
                System.Diagnostics.Debug.Assert(IsValid, "IsProgID must return true for method Version.");
                return application.Projects;
            }
        }

        /// <summary>
        /// Activates the loadded Sigma Application.
        /// </summary>
        public void Activate()
        {
            System.Diagnostics.Debug.Assert(IsValid, "IsProgID must return true for method Activate.");
            application.Activate();
        }

        /// <summary>
        /// Opens a Project from a file location or, if the project was already loadded, returns its reference.
        /// </summary>
        /// <param name="fileName">The path to the project file.</param>
        /// <returns>The Sigma Project located at the fileName path.</returns>
        public ISigmaProject OpenProject(string fileName)
        {
            System.Diagnostics.Debug.Assert(IsValid, "IsProgID must return true for method OpenProject.");
            ISigmaProject result = null;
            // Matching is an exact, case-sensitive string comparison, so a path spelled
            // differently opens the file again instead of reusing the loaded project. If several
            // match, the last one wins.
            foreach (ISigmaProject project in application.Projects)
            {
                if (project.Filename == fileName)
                {
                    result = project;
                }
            }
            if (result == null)
            {
                // Only reached when no loaded project has this exact file name.
                result = application.Projects.AddFromFile(fileName, true);
            }
            return result;
        }

        /// <summary>
        /// Returns the Project type of the Sigma Project.
        /// </summary>
        /// <param name="Project">The project to check.</param>
        /// <returns>SigmaConnectorProjectType mtProject, mtLibrary or mtTemplate.</returns>
        public SigmaConnectorProjectType ProjectType(ISigmaProject Project)
        {
            System.Diagnostics.Debug.Assert(IsValid, "IsProgID must return true for method ProjectType.");
            // A null project maps to mtNone, which never equals mtProject, mtLibrary or
            // mtTemplate, so Subscribe rejects it when one of those types is requested.
            if (Project == null)
            {
                return SigmaConnectorProjectType.mtNone;
            }
            else
            {
                return ProjectType(Project.Filename);
            }
        }

        /// <summary>
        /// Returns the Project type of the fileName project.
        /// </summary>
        /// <param name="projectFileName">The path to the project to check.</param>
        /// <returns>SigmaConnectorProjectType mtProject, mtLibrary or mtTemplate.</returns>
        public SigmaConnectorProjectType ProjectType(string projectFileName)
        {
            System.Diagnostics.Debug.Assert(IsValid, "IsProgID must return true for method ProjectType.");

            // Any extension other than .sli or .sit, including none, counts as a plain project. A
            // null path makes GetExtension return null and ToLower throw.
            string extension = System.IO.Path.GetExtension(projectFileName);
            switch (extension.ToLower())
            {
                case ".sli": return SigmaConnectorProjectType.mtLibrary;
                case ".sit": return SigmaConnectorProjectType.mtTemplate;
                default: return SigmaConnectorProjectType.mtProject;
            }
        }

        /// <summary>
        /// Subscribes to Notify informations of a project. The subscriptions will last as long as the application is accessible.
        /// </summary>
        /// <param name="project">The project to subscribe.</param>
        /// <param name="projectType">The project type to subscribe. 
        /// Only loadded projects of this type will be accepted. </param>
        /// <param name="OnProjectNotify">The event handler to use for project notifications.</param>
        /// <param name="OnProjectNotifyItem">The event handler to use for project item notifications.</param>
        /// <returns>True, on success.</returns>
        public bool Subscribe(ISigmaProject project, SigmaConnectorProjectType projectType, EventHandler<ProjectNotifyEventArgs> OnProjectNotify, EventHandler<ProjectNotifyItemEventArgs> OnProjectNotifyItem)
        {
            System.Diagnostics.Debug.Assert(IsValid, "IsProgID must return true for method Subscribe.");

            SigmaConnectorEventSink currentEventSink = null;
            bool result = false;

            if (ProjectType(project) == projectType)
            {
                // Only a sink that is still running is reused; a stopped or disconnected sink for
                // the same project stays in the bag and a new one is added beside it.
                foreach (SigmaConnectorEventSink eventSink in eventSinkCollection)
                {
                    if (eventSink.Project == project && eventSink.IsRunning)
                    {
                        currentEventSink = eventSink;
                    }
                }
                if (currentEventSink == null)
                {
                    currentEventSink = new SigmaConnectorEventSink(project);
                    eventSinkCollection.Add(currentEventSink);
                }
            }

            // Stays null when the project type does not match, so the handlers are not attached
            // and false is returned.
            if (currentEventSink != null)
            {
                currentEventSink.Subscribe(OnProjectNotify, OnProjectNotifyItem);
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Subscribes to Notify informations of the active project. The subscriptions will last as long as the application is accessible.
        /// If the active project is of another type, the subscription will not be firde.
        /// </summary>
        /// <param name="projectType">The project type to subscribe. 
        /// Only loadded projects of this type will be accepted. </param>
        /// <param name="OnProjectNotify">The event handler to use for project notifications.</param>
        /// <param name="OnProjectNotifyItem">The event handler to use for project item notifications.</param>
        /// <returns>The subscribed active project on success, null if not.</returns>
        public ISigmaProject Subscribe(SigmaConnectorProjectType projectType, EventHandler<ProjectNotifyEventArgs> OnProjectNotify, EventHandler<ProjectNotifyItemEventArgs> OnProjectNotifyItem)
        {
            ISigmaProject result = null;

            // ActiveProject is read twice; if the active project changes between the reads, the
            // returned project may not be the one subscribed.
            if (Subscribe(application.ActiveProject, projectType, OnProjectNotify, OnProjectNotifyItem))
            {
                result = application.ActiveProject;
            }

            return result;
        }

        /// <summary>
        /// Unsubscribes from a Project's Notify informations.
        /// </summary>
        /// <param name="Project">The project to unsubscribe.</param>
        /// <param name="OnProjectNotify">The event handler to use for unsubscribing from project notifications.</param>
        /// <param name="OnProjectNotifyItem">The event handler to use for unsubscribing from project item notifications.</param>
        public void Unsubscribe(ISigmaProject Project, EventHandler<ProjectNotifyEventArgs> OnProjectNotify, EventHandler<ProjectNotifyItemEventArgs> OnProjectNotifyItem)
        {
            SigmaConnectorEventSink currentEventSink = null;

            // Like Subscribe, this prefers a running sink for the project; a stopped sink is only
            // used when no running one exists.
            foreach (SigmaConnectorEventSink eventSink in eventSinkCollection)
            {
                if (eventSink.Project == Project && (currentEventSink == null || eventSink.IsRunning))
                {
                    currentEventSink = eventSink;
                }
            }
            if (currentEventSink != null)
            {
                currentEventSink.Unsubscribe(OnProjectNotify, OnProjectNotifyItem);
            }
        }

        /// <summary>
        /// Tries to retrieve the executable folder of the Sigma Application.
        /// </summary>
        public static string ApplicationPath
        {
            get
            {
                // The path is looked up once per process and cached, including the empty result,
                // so later registry changes are not seen.
                if (applicationPath == null)
                {
                    // Reads the default value of the shell open command under the current user's
                    // classes for the application's ProgID.
                    RegistryKey pathKey = Registry.CurrentUser.OpenSubKey(sigmaApplicationShellProgID + "\\Shell\\Open\\Command");
                    if ((pathKey != null) && (pathKey.GetValueKind(null) == RegistryValueKind.String))
                    {
                        string path = (string)pathKey.GetValue(null);
                        // A quoted command like "C:\App\sigma.exe" "%1" splits into an empty
                        // string, the executable path, and the rest; index 1 is the unquoted
                        // executable path. An unquoted command is used as it stands, arguments
                        // included.
                        string[] pathItems = path.Split(new char[] { '"' });
                        if (pathItems.Length > 1)
                        {
                            path = pathItems[1];
                        }
                        if (!String.IsNullOrEmpty(path))
                        {
                            // Only the folder is kept; the executable name is dropped.
                            applicationPath = Path.GetDirectoryName(path);
                        }
                        else
                        {
                            applicationPath = "";
                        }
                    }
                    else
                    {
                        applicationPath = "";
                    }
                }
                return applicationPath;
            }
        }

        /// <summary>
        /// Indicates, if a project is subscribed to the SigmaConnector anymore.
        /// </summary>
        /// <param name="Project">The project to check.</param>
        /// <returns>True, if the project is subscribed to the SigmaConnector.</returns>
        public bool IsRunning(ISigmaProject Project)
        {
            bool result = false;
            // True if any sink for the project is still running, even when older stopped sinks for
            // it exist.
            foreach (SigmaConnectorEventSink eventSink in eventSinkCollection)
            {
                if (eventSink.Project == Project && eventSink.IsRunning)
                {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// The path is relative to HKEY_CURRENT_USER and is tied to this fixed ProgID.
        /// </summary>
        private static string sigmaApplicationShellProgID = "Software\\Classes\\AlviRia.Sigma.Application.5.0.0.0.ProgID";
        private static string applicationPath = null;
    }
}
