/*
 * Chooses whether a wizard works on selected elements or all elements.
 */
namespace AlviRia.Sigma.Integrations.Revit2026.SigmaWizard
{
   public enum WizardScope
   {
      SelectedElements,
      AllElements
   }
}
