/*
 * Enums for the wizard that give which elements it covers and how it ended; SelectedElements and
 * Completed are each the zero default.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using AlviRia.Sigma.Integrations.Revit2024.ExportConfiguration;
using Microsoft.Win32;
using System.Windows.Forms;

namespace AlviRia.Sigma.Integrations.Revit2024.SigmaWizard
{
    public enum WizardScope
    {
        SelectedElements,
        AllElements
    }

    public enum WizardResult
    {
        Completed,
        RunAutomatic,
        OpenAdvancedSettings,
    }
}
