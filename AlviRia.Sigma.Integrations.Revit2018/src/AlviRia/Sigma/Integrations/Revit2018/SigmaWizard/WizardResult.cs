/*
 * Wizard outcome and scope; Completed and SelectedElements are the zero defaults.
 */
namespace AlviRia.Sigma.Integrations.Revit2018.SigmaWizard
{
    public enum WizardResult { Completed, RunAutomatic, OpenAdvancedSettings }
    public enum WizardScope { SelectedElements, AllElements }
}
