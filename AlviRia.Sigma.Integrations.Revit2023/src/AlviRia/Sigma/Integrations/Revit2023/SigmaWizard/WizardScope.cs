/*
 * Whether the wizard works on the selected elements or on all elements.
 */
namespace AlviRia.Sigma.Integrations.Revit2023.SigmaWizard
{
    public enum WizardScope
    {
        SelectedElements,
        AllElements
    }
}
