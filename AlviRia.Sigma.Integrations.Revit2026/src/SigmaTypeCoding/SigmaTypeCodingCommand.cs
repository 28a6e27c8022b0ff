#pragma warning disable CS1591

using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace AlviRia.Sigma.Integrations.Revit2026.SigmaTypeCoding
{
  [Transaction(TransactionMode.Manual)]
  [Regeneration(RegenerationOption.Manual)]
  internal class SigmaTypeCodingCommand : IExternalCommand
  {
    /// <summary>
    /// Held in a static field so the pane toggle always works on the same handler across command
    /// calls.
    /// </summary>
    private static SigmaTypeCodingEventHandler eventHandler;

    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
      try
      {
        EventHandler.TogglePane(commandData.Application);
        return Result.Succeeded;
      }
      catch (Exception exception)
      {
        return RevitUtilities.ExternalCommandExceptionHandler(exception, ref message);
      }
    }

    /// <summary>
    /// Gets the event handler instance for this command.
    /// Event handler needs to be created only once, so this propert ensures that only one instance is created.
    /// </summary>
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

    /// <summary>
    /// False until the handler exists; reading this never creates one.
    /// </summary>
    public static bool IsActive
    {
      get
      {
        return (eventHandler != null) && (eventHandler.IsActive);
      }
    }
  }
}
