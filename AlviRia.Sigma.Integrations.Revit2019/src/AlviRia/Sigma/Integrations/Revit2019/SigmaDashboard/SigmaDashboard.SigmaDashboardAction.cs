/*
 * Names the actions the dashboard handles, declared in order from Initialize to Finalize, plus a
 * separate action for handling an exception.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Windows;
using AlviRia.Sigma.Utilities;
using AlviRia.Sigma.Connect;
using AlviRia.Sigma.Core.Interfaces;

namespace AlviRia.Sigma.Integrations.Revit2019.SigmaDashboard
{
    public enum SigmaDashboardAction
    {
        Initialize,
        LoadCollectionData,
        SetGraphDataSource,
        Recalculate,
        VisibilityChanged,
        Finalize,
        /// <summary>
        /// Fixed at 99, so adding actions above it leaves its numeric value unchanged.
        /// </summary>
        HandleException = 99
    }
}
