using System;
using Sigma;

namespace AlviRia.Sigma.Connector
{
    /// <summary>
    /// Arguments of the OnProjectNotify event.
    /// </summary>
    public class ProjectNotifyEventArgs : EventArgs
    {
        /// <summary>
        /// The project that notify a SigmaProjectNotification.
        /// </summary>
        public ISigmaProject Project { get; set; }

        /// <summary>
        /// The SigmaProjectNotification that project has been notified of.
        /// </summary>
        public SigmaProjectNotification Notification { get; set; }
    }

    /// <summary>
    /// Arguments of the OnProjectNotifyItem event.
    /// </summary>
    public class ProjectNotifyItemEventArgs : EventArgs
    {
        /// <summary>
        /// The project that notify a SigmaItemNotification.
        /// </summary>
        public ISigmaProject Project { get; set; }

        /// <summary>
        /// The item of the project that is affected by the notification.
        /// </summary>
        public ISigmaItem Item { get; set; }

        /// <summary>
        /// The SigmaItemNotification that project has been notified of.
        /// </summary>
        public SigmaItemNotification Notification { get; set; }
    }



    /// <summary>
    /// The receiving class for project notifications.
    /// </summary>
    public class SigmaConnectorProjectNotification : ISigmaProjectNotification
    {
        /// <summary>
        /// Event to handle ProjectNotify.
        /// </summary>
        public event EventHandler<ProjectNotifyEventArgs> OnProjectNotify;
        /// <summary>
        /// Event to handle ProjectNotifyItem.
        /// </summary>
        public event EventHandler<ProjectNotifyItemEventArgs> OnProjectNotifyItem;

        /// <summary>
        /// flag, indicating whether the SigmaConnectorProjectNotification is actually subscribing.
        /// </summary>
        private bool isRunning = true;
        /// <summary>
        /// Returns whether the SigmaConnectorProjectNotification is actually subscribing.
        /// </summary>
        public bool IsRunning
        {
            get
            {
                return isRunning;
            }
        }

        /// <summary>
        /// Indicates if the SigmaConnectorProjectNotification is actually subscribing.
        /// </summary>
        /// <param name="Project">The project, the notifications are subscribed for.</param>
        /// <param name="Subscribed">True, if the notify is subscribed.</param>
        public void ProjectNotifySubscribe(ISigmaProject Project, Boolean Subscribed)
        {
            // Called by the application with the subscription state; false makes the owning sink
            // report IsRunning as false and no longer be reused.
            isRunning = Subscribed;
        }

        /// <summary>
        /// Notifies about a project notification (SigmaProjectNotification).
        /// </summary>
        /// <param name="Project">The project that is affected by the notification.</param>
        /// <param name="Notification">The notification, the project was notified of.</param>
        public void ProjectNotify(ISigmaProject Project, SigmaProjectNotification Notification)
        {
            // Handlers run on the thread the application calls back on.
            if (OnProjectNotify != null)
            {
                ProjectNotifyEventArgs args = new ProjectNotifyEventArgs();
                args.Project = Project;
                args.Notification = Notification;
                OnProjectNotify(this, args);
            }

            // end the isRunning flag, when its notified with shutdown.
            if (Notification == SigmaProjectNotification.spnShutdown)
            {
                // Cleared after the handlers run, so they still see IsRunning as true while
                // handling the shutdown.
                isRunning = false;
            }
        }

        /// <summary>
        /// Notifies about a project item notification (SigmaItemNotification).
        /// </summary>
        /// <param name="Project">The project that is affected by the notification.</param>
        /// <param name="Item">The item that is affected by the notification.</param>
        /// <param name="Notification">The notification, the project was notified of, concerning the item.</param>
        public void ProjectNotifyItem(ISigmaProject Project, ISigmaItem Item, SigmaItemNotification Notification)
        {
            if (OnProjectNotifyItem != null)
            {
                ProjectNotifyItemEventArgs args = new ProjectNotifyItemEventArgs();
                args.Project = Project;
                args.Item = Item;
                args.Notification = Notification;
                OnProjectNotifyItem(this, args);
            }
        }
    }
}
