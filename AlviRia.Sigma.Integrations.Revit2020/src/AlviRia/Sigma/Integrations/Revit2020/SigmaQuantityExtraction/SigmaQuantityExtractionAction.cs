namespace AlviRia.Sigma.Integrations.Revit2026.SigmaQuantityExtraction
{
	/// <summary>
	/// Supported Sigma Quantity Extraction actions
	/// </summary>
	public enum SigmaQuantityExtractionAction
	{
		/// <summary>
		/// The actions run Initialize, then SetActiveItem, then ApplyValues, then Finalize. 99 is
		/// kept for exception handling.
		/// </summary>
		Initialize = 0,
		SetActiveItem = 1,
		ApplyValues = 2,
		Finalize = 3,
		/// <summary>
		/// Used when an exception was raised and needs to be evaluated by the application
		/// </summary>
		HandleException = 99
	}
}
