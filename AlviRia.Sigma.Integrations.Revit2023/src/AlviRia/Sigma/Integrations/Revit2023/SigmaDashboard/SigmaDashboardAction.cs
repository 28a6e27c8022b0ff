/*
 * Steps a dashboard handler can be asked to run; HandleException is fixed at 99, leaving a gap
 * after the sequential values 0 to 5.
 */
namespace AlviRia.Sigma.Integrations.Revit2023.SigmaDashboard {
  public enum SigmaDashboardAction {
    Initialize,
    LoadCollectionData,
    SetGraphDataSource,
    Recalculate,
    VisibilityChanged,
    Finalize,
    HandleException = 99
  }
}
