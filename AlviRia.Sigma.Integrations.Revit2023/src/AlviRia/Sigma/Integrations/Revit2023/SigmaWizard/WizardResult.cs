/*
 * How the wizard ended: completed, asked to run automatically, or asked to open advanced settings.
 */
namespace AlviRia.Sigma.Integrations.Revit2023.SigmaWizard {
  public enum WizardResult {
    Completed,
    RunAutomatic,
    OpenAdvancedSettings
  }
}
