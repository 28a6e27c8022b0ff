namespace AlviRia.Sigma.Integrations.Revit2020.SigmaWizard
{
   /// <summary>
   /// Chooses whether the wizard processes the current selection or every element.
   /// </summary>
   public enum WizardScope
   {
      SelectedElements,
      AllElements
   }
}
