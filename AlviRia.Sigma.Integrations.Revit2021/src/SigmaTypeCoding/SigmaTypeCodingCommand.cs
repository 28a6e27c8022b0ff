/*
 * Runs as a Revit external command whose only work is asking one static event handler, created on
 * first use, to toggle its pane for the running application.
 */
using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace AlviRia.Sigma.Integrations.Revit2021.SigmaTypeCoding
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    internal class SigmaTypeCodingCommand : IExternalCommand
    {
        /// <summary>
        /// Shared by every run of the command and null until EventHandler is first read, so
        /// IsActive reports false before then.
        /// </summary>
        private static SigmaTypeCodingEventHandler eventHandler;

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
            get
            {
                return eventHandler != null && eventHandler.IsActive;
            }
        }

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                EventHandler.TogglePane(commandData.Application);
                return Result.Succeeded;
            }
            catch (Exception e)
            {
                // Any exception from toggling goes to a shared helper that receives message by
                // reference and decides the Result returned.
                return RevitUtilities.ExternalCommandExceptionHandler(e, ref message);
            }
        }
    }
}
