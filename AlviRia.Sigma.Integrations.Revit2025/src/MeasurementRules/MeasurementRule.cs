/*
 * Data holder for one measurement rule: an id, a description, a quantity text and the unit used
 * for export.
 */
#region Namespace Declarations

using AlviRia.Sigma.Integrations.Revit2025.ExportConfiguration;

#endregion

namespace AlviRia.Sigma.Integrations.Revit2025.MeasurementRules
{
	public class MeasurementRule
	{
		public string Id { get; set; }
		public string Description { get; set; }
		public string Quantity { get; set; }
		public ExportUnits Unit { get; set; }
	}
}
