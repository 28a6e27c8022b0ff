/*
 * Lists three possible wizard outcomes, numbered implicitly from zero.
 */
namespace AlviRia.Sigma.Integrations.Revit2020.SigmaWizard
{
   public enum WizardResult
   {
      Completed,
      RunAutomatic,
      OpenAdvancedSettings
   }
}
