/*
 * Lists which material quantity, area or volume, gets exported, and the outcomes
 * IRevitImportElement.ValidateFormula can report for a formula string.
 */
using System.Windows.Forms;
using Autodesk.Revit.DB;
using AlviRia.Sigma.Utilities;
using AlviRia.Sigma.Core.Interfaces;

namespace AlviRia.Sigma.Integrations.Revit2019.ExportConfiguration
{
    /// <summary>
    /// Define how to export material quantity fields
    /// </summary>
    public enum ExportMaterialQuantityFields
    {
        /// <summary>
        /// Undefined is declared first, so it is the default (0) value of this enum.
        /// </summary>
        Undefined, Area, Volume
    }

    public enum ExportFormulaResult
    {
        IsValid,
        SyntaxError,
        InvalidUnit,
        UnknownParameter,
        MissingParameter,
        MissingOperator,
        DifferentUnits
    }
}
