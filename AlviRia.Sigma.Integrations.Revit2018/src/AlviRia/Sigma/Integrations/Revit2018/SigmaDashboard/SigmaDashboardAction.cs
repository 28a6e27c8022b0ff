/*
 * Dashboard action codes: a sequence from Initialize at zero, with HandleException pinned at 99.
 */
namespace AlviRia.Sigma.Integrations.Revit2018.SigmaDashboard
{
    public enum SigmaDashboardAction
    {
        Initialize=0,
        LoadCollectionData,
        SetGraphDataSource,
        Recalculate,
        VisibilityChanged,
        Finalize,
        HandleException = 99
    }
}
