/*
 * Action codes for the dashboard: Initialize through Finalize are 0 to 5, and HandleException is
 * fixed at 99.
 */
namespace AlviRia.Sigma.Integrations.Revit2024.SigmaDashboard
{
    public enum SigmaDashboardAction
    {
        Initialize,
        LoadCollectionData,
        SetGraphDataSource,
        Recalculate,
        VisibilityChanged,
        Finalize,

        HandleException = 99,
    }
}
