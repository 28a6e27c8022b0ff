/*
 * Revit command that shows or hides a pane through one event handler kept for the whole session,
 * so every run toggles the same pane. Any exception is turned into the command's result and
 * message by a shared helper.
 */
using System;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace AlviRia.Sigma.Integrations.Revit2024.SigmaTypeCoding
{
    /// <summary>
    /// Revit opens no transaction for this command, so any model change must start its own.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    class SigmaTypeCodingCommand : IExternalCommand
    {
        private static SigmaTypeCodingEventHandler eventHandler;

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                SigmaTypeCodingCommand.EventHandler.TogglePane(commandData.Application);

                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                return RevitUtilities.ExternalCommandExceptionHandler(ex, ref message);
            }
        }

        public static SigmaTypeCodingEventHandler EventHandler
        {
            get
            {
                // The handler is built on first access and then reused by every later run.
                if (eventHandler == null)
                {
                    eventHandler = new SigmaTypeCodingEventHandler();
                }

                return eventHandler;
            }
        }

        /// <summary>
        /// Reads the field directly so this check never creates the handler; it is false until the
        /// command has run once.
        /// </summary>
        public static bool IsActive => eventHandler != null && eventHandler.IsActive;
    }
}
