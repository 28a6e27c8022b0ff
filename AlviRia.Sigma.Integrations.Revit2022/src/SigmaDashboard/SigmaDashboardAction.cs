/*
 * Dashboard actions: Initialize is 0 and later members count up by position, while HandleException
 * is pinned at 99.
 */
namespace AlviRia.Sigma.Integrations.Revit2022.SigmaDashboard
{
    public enum SigmaDashboardAction
    {
        Initialize = 0,
        LoadCollectionData,
        SetGraphDataSource,
        Recalculate,
        VisibilityChanged,
        Finalize,

        HandleException = 99
    }
}
