/*
 * Steps of the type coding handler from Initialize to Finalize, numbered 0 to 10 in declared
 * order; HandleException is fixed at 99.
 */
namespace AlviRia.Sigma.Integrations.Revit2023.SigmaTypeCoding {
  public enum SigmaTypeCodingAction {
    Initialize,
    Subscribe,
    ApplyCoding,
    RemoveCoding,
    SetSelected,
    SetVisibity,
    SetTracking,
    AddParameters,
    SetSigmaLinkField,
    SetUpdateAfterExport,
    Finalize,
    HandleException = 99
  }
}
