/*
 * Enums for a wizard's outcome, with Completed as 0, and for its scope, SelectedElements (0) or
 * AllElements (1).
 */
namespace AlviRia.Sigma.Integrations.Revit2022.SigmaWizard
{
    public enum WizardResult
    {
        Completed = 0,
        RunAutomatic,
        OpenAdvancedSettings
    }

    public enum WizardScope
    {
        SelectedElements = 0,
        AllElements = 1
    }
}
