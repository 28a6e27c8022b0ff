/*
 * Declares how a wizard run ends and whether it covers the selected elements or all elements.
 */
using AlviRia.Sigma.Core.Interfaces;

namespace AlviRia.Sigma.Integrations.Revit2019.SigmaWizard
{
    public enum WizardResult
    {
        Completed,
        RunAutomatic,
        OpenAdvancedSettings
    }
    
    public enum WizardScope
    {
        SelectedElements,
        AllElements
    }
}
