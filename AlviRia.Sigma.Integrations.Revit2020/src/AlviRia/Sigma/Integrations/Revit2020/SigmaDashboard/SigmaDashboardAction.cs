namespace AlviRia.Sigma.Integrations.Revit2026.SigmaDashboard
{
	/// <summary>
	/// Supported Sigma dashboard actions
	/// </summary>
	public enum SigmaDashboardAction
	{
		/// <summary>
		/// These values may be passed between processes, so existing numbers must not change.
		/// HandleException is set apart at 99.
		/// </summary>
		Initialize = 0,
		LoadCollectionData = 1,
		SetGraphDataSource = 2,
		Recalculate = 3,
		VisibilityChanged = 4,
		Finalize = 5,
		/// <summary>
		/// Used when an exception was raised and needs to be evaluated by the application
		/// </summary>
		HandleException = 99
	}
}
