/*
 * Revit external command that toggles a pane through one shared, lazily created event handler and
 * exposes that handler and its active state to other code.
 */
using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace AlviRia.Sigma.Integrations.Revit2022.SigmaTypeCoding
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    internal class SigmaTypeCodingCommand : IExternalCommand
    {
        /// <summary>
        /// Created on first access to EventHandler and never cleared here, so every run of the
        /// command toggles the same handler.
        /// </summary>
        private static SigmaTypeCodingEventHandler eventHandler;

        // IExternalCommand.Execute()
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                // Toggle the pane
                EventHandler.TogglePane(commandData.Application);
                return Result.Succeeded;
            }
            catch (Exception e)
            {
                // hand exceptions to the shared handler
                return RevitUtilities.ExternalCommandExceptionHandler(e, ref message);
            }
        }

        // Statics for external control and state queries
        public static SigmaTypeCodingEventHandler EventHandler
        { get { if (eventHandler == null) { eventHandler = new SigmaTypeCodingEventHandler(); } return eventHandler; } }

        /// <summary>
        /// Reads the field rather than the property, so a state query never creates the handler and
        /// returns false before the first run.
        /// </summary>
        public static bool IsActive
        { get { return eventHandler != null && eventHandler.IsActive; } }
    }
}
