using System;
using System.Linq;
using Sigma;
using System.Runtime.InteropServices;

namespace AlviRia.Sigma.Connector
{
    public enum SigmaConnectorProjectType
    {
        /// <summary>
        /// mtNone is only returned for a null project and never comes from a file extension.
        /// </summary>
        mtNone,
        mtProject,
        mtLibrary,
        mtTemplate
    }
    
    /// <summary>
    /// The sink that is subscribed to a SigmaConnectorProjectNotification.
    /// </summary>
    public class SigmaConnectorEventSink
    {
        /// <summary>
        /// Handle of the project notification.
        /// </summary>
        private dynamic handleEventSink; 
        /// <summary>
        /// Handle of the project.
        /// </summary>
        private dynamic handleProject;
        /// <summary>
        /// Reference of the project notification.
        /// </summary>
        private SigmaConnectorProjectNotification eventSink;

        
        /// <summary>
        /// Provides access to CoDisconnectObject.
        /// </summary>
        [DllImport("ole32.dll")]
         private static extern void CoDisconnectObject([MarshalAs(UnmanagedType.IUnknown)]object pUnk, uint dwReserved);

        /// <summary>
        /// Amount of subscriptions made. If 0, the event sink will disconnecting.
        /// </summary>
        private int subscribers = 0;

        /// <summary>
        /// Constructor for a SigmaConnectorEventSink.
        /// </summary>
        /// <param name="project">The project to subscribe.</param>
        public SigmaConnectorEventSink(ISigmaProject project)
        {
            handleProject = project;
        }

        /// <summary>
        /// Disconnects the Event Sink from the project.
        /// </summary>
        public void Disconnect()
        {
            // Disconnect event sink
            try
            {
                // Cuts the COM connection to the notification object so the application can no
                // longer call back into it. With a null handle the call fails and is ignored.
                CoDisconnectObject(handleEventSink, 0);
                handleEventSink = null;
            }
            catch (System.Exception)
            {
                // ignore exceptions when being called within the destructor.
            }

            // release Project from memory
            try
            {
                // Releases every reference this runtime holds to the project; the same project
                // object used elsewhere in the process becomes unusable too.
                Marshal.FinalReleaseComObject(handleProject);
                handleProject = null;
            }
            catch (Exception)
            {
                // ignore exceptions when being called within the destructor.
            }
            
            // Set subscribers to 0
            subscribers = 0;
        }

        /// <summary>
        /// Subscribes to Notify informations of a project. This class will manage to disconnect if it is not subscribed anymore.
        /// </summary>
        /// <param name="OnProjectNotify">The event handler to use for project notifications.</param>
        /// <param name="OnProjectNotifyItem">The event handler to use for project item notifications.</param>
        public void Subscribe(EventHandler<ProjectNotifyEventArgs> OnProjectNotify, EventHandler<ProjectNotifyItemEventArgs> OnProjectNotifyItem)
        {
            // Only the first subscriber creates the notification object; later ones add handlers
            // to it.
            if (handleEventSink == null)
            {
                eventSink = new SigmaConnectorProjectNotification();
                // Project is read through handleProject, so after Disconnect it is null and this
                // throws instead of resubscribing.
                handleEventSink = Project.Subscribe(eventSink);
            }

            eventSink.OnProjectNotify += OnProjectNotify;
            eventSink.OnProjectNotifyItem += OnProjectNotifyItem;
            // The count goes up per call even if the same handlers were added already; each call
            // needs a matching Unsubscribe.
            subscribers++;
        }

        /// <summary>
        /// Unsubscribes from a Project's Notify informations.
        /// </summary>
        /// <param name="OnProjectNotify">The event handler to use for unsubscribing from project notifications.</param>
        /// <param name="OnProjectNotifyItem">The event handler to use for unsubscribing from project item notifications.</param>
        public void Unsubscribe(EventHandler<ProjectNotifyEventArgs> OnProjectNotify, EventHandler<ProjectNotifyItemEventArgs> OnProjectNotifyItem)
        {
            // eventSink is null if Subscribe was never called, so this would throw. Removing a
            // handler that was never added changes nothing, yet still lowers the count.
            eventSink.OnProjectNotify -= OnProjectNotify;
            eventSink.OnProjectNotifyItem -= OnProjectNotifyItem;
            subscribers--;
            // When the last subscriber leaves, the sink disconnects and releases its project; it
            // cannot be subscribed again.
            if (subscribers <= 0)
            {
                Disconnect();
            }
        }

        ///<summary>
        ///Retruns the current project of a SigmaConnectorEventSink
        ///</summary>
        public ISigmaProject Project
        {
            get
            {
                return handleProject as ISigmaProject;
            }
        }

        ///<summary>
        ///Returns <c>true</c>, if the event sink is subscribed to the project.
        ///</summary>
        public bool IsRunning
        {
            get
            {
                // A sink without a connection, either never subscribed or disconnected, is never
                // running, whatever the notification flag says.
                if (handleEventSink == null)
                {
                    return false;
                }
                return eventSink.IsRunning;
            }
        }
     }
}
