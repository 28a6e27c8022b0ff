/*
 * Names the two live actions, selecting elements and updating a file name, plus an exception
 * action.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Windows;
using AlviRia.Sigma.Utilities;
using AlviRia.Sigma.Connect;
using AlviRia.Sigma.Core.Interfaces;

namespace AlviRia.Sigma.Integrations.Revit2019.SigmaLive
{
    public enum SigmaLiveAction
    {
        SelectElements,
        UpdateFileName,
        /// <summary>
        /// Explicitly 99, unaffected by members added above it.
        /// </summary>
        HandleException = 99
    }
}
