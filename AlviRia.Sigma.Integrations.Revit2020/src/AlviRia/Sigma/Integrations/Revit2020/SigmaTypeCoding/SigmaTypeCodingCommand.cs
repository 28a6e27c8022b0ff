/*
 * Revit command that toggles a pane through one lazily created event handler kept in a static
 * field, so every run of the command reuses it; exceptions become the command's result.
 */
using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace AlviRia.Sigma.Integrations.Revit2020.SigmaTypeCoding {
	[Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
	internal class SigmaTypeCodingCommand : IExternalCommand {
		private static SigmaTypeCodingEventHandler eventHandler = null;

		public static SigmaTypeCodingEventHandler EventHandler {
			get {
				return eventHandler ?? (eventHandler = new SigmaTypeCodingEventHandler());
			}
		}

		/// <summary>
		/// Reads the field rather than the property, so checking never creates the handler.
		/// </summary>
		public static bool IsActive => eventHandler != null && eventHandler.IsActive;

		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements) {
			try {
				EventHandler.TogglePane(commandData.Application);
				return Result.Succeeded;
			} catch (Exception ex) {
				return RevitUtilities.ExternalCommandExceptionHandler(ex, ref message);
			}
		}
	}
}
