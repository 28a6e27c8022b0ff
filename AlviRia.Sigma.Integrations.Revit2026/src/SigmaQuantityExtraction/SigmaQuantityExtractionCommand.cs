/*
 * Opens, reveals or stops the Sigma quantity extraction window whenever the Revit command runs. A
 * single lazily created event handler is kept in a static field, so every run of the command works
 * on the same window and background state, and errors are turned into a Revit result.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Windows.Forms;

namespace AlviRia.Sigma.Integrations.Revit2026.SigmaQuantityExtraction
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    internal class SigmaQuantityExtractionCommand : IExternalCommand
    {
        /// <summary>
        /// Static, so the handler, its window and its background thread survive between separate
        /// runs of the command.
        /// </summary>
        private static SigmaQuantityExtractionEventHandler eventHandler;

        /// <summary>
        /// Main execution method
        /// </summary>
        /// <param name="commandData">Command data passed by Revit</param>
        /// <param name="message">Return message</param>
        /// <param name="elements">Element set</param>
        /// <returns>Success</returns>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                // Toggling means the first run creates and starts the window, and later runs
                // either show it again or signal it to stop.
                SigmaQuantityExtractionCommand.EventHandler.TogglePane(commandData.Application);
                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                return RevitUtilities.ExternalCommandExceptionHandler(ex, ref message);
            }
        }

        /// <summary>
        /// Initializes UI and event handling.
        /// </summary>
        public static SigmaQuantityExtractionEventHandler EventHandler
        {
            get
            {
                if (eventHandler == null)
                {
                    eventHandler = new SigmaQuantityExtractionEventHandler();
                }
                return eventHandler;
            }
        }
    }
}
