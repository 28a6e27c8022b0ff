namespace AlviRia.Sigma.Integrations.Revit2020.SigmaLive
{
	/// <summary>
	/// Supported Sigma Live actions
	/// </summary>
	public enum SigmaLiveAction
	{
		/// <summary>
		/// The numeric values are fixed, with 99 reserved for exception handling.
		/// </summary>
		SelectElements = 0,
		UpdateFileName = 1,
		/// <summary>
		/// Used when an exception was raised and needs to be evaluated by the application
		/// </summary>
		HandleException = 99
	}
}
