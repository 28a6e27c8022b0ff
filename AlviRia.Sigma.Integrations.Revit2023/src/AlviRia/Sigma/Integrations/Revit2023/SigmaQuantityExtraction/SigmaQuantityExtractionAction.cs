/*
 * Steps of quantity extraction from Initialize to Finalize, numbered 0 to 3; HandleException is
 * fixed at 99.
 */
namespace AlviRia.Sigma.Integrations.Revit2023.SigmaQuantityExtraction {
  public enum SigmaQuantityExtractionAction {
    Initialize,
    SetActiveItem,
    ApplyValues,
    Finalize,
    HandleException = 99
  }
}
