/*
 * Toggles the dashboard pane as a Revit command. Execute passes the application to one event
 * handler, which is created on first use and shared by every run. Any exception goes to a shared
 * helper, and that helper's result becomes the command's outcome.
 */
using System;
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;

namespace AlviRia.Sigma.Integrations.Revit2020.SigmaDashboard
{
    /// <summary>
    /// IExternalCommand interface
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    class SigmaDashboardCommand : IExternalCommand
    {
        #region Static Methods

        /// <summary>
        /// Returns instance of event handler class
        /// </summary>
        public static SigmaDashboardEventHandler EventHandler
        {
            get
            {
                // The handler is created on first access and then reused, so repeated runs of the
                // command toggle the same handler's pane.
                if (eventHandler == null)
                {
                    eventHandler = new SigmaDashboardEventHandler();
                }

                return eventHandler;
            }
        }

        static SigmaDashboardEventHandler eventHandler = null;

        #endregion

        #region IExternalCommand Members

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                EventHandler.TogglePane(commandData.Application);
            }
            catch (Exception ex)
            {
                // The helper's returned result, with the message filled in by reference, replaces
                // Succeeded as the command's outcome.
                return RevitUtilities.ExternalCommandExceptionHandler(ex, ref message);
            }

            return Result.Succeeded;
        }

        #endregion
    }
}
