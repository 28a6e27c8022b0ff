/*
 * A Revit command that shows or hides a pane through one lazily created event handler shared by
 * every run of the command, and reports whether that handler is active.
 */
using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using AlviRia.Sigma.Integrations.Revit2023.Utilities;

namespace AlviRia.Sigma.Integrations.Revit2023.SigmaTypeCoding
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    internal class SigmaTypeCodingCommand : IExternalCommand
    {
        /// <summary>
        /// Stays null until EventHandler is first read, so the command's pane state survives
        /// between runs.
        /// </summary>
        private static SigmaTypeCodingEventHandler eventHandler = null;

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                EventHandler.TogglePane(commandData.Application);
            }
            catch (Exception e)
            {
                // The message is passed by reference so the helper can set the text that Revit
                // reports with the failure result.
                return RevitUtilities.ExternalCommandExceptionHandler(e, ref message);
            }

            return Result.Succeeded;
        }

        public static SigmaTypeCodingEventHandler EventHandler
        {
            get
            {
                if (eventHandler == null)
                {
                    eventHandler = new SigmaTypeCodingEventHandler();
                }

                return eventHandler;
            }
        }

        public static bool IsActive
        {
            // Checks the field directly, so asking for IsActive never creates a handler.
            get { return (eventHandler != null) && eventHandler.IsActive; }
        }
    }
}
