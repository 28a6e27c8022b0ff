/*
 * Defines the type-coding actions, whether coding applies to an object type or to an instance, and
 * how much of a set is selected.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Windows;
using AlviRia.Sigma.Utilities;
using AlviRia.Sigma.Connect;
using AlviRia.Sigma.Core.Interfaces;

namespace AlviRia.Sigma.Integrations.Revit2019.SigmaTypeCoding
{
    public enum SigmaTypeCodingAction
    {
        Initialize,
        Subscribe,
        ApplyCoding,
        RemoveCoding,
        SetSelected,
        SetVisibity,
        SetTracking,
        AddParameters,
        SetSigmaLinkField,
        SetUpdateAfterExport,
        Finalize,
        /// <summary>
        /// Explicitly 99, so new actions inserted above it do not change its value.
        /// </summary>
        HandleException = 99
    }

    public enum SigmaTypeCodingScope
    {
        ObjectType,
        Instance
    }

    public enum SigmaTypeCodingSelected
    {
        /// <summary>
        /// Empty is the default (0) value, ahead of None, Some, All and Unique.
        /// </summary>
        Empty,
        None,
        Some,
        All,
        Unique
    }
}
