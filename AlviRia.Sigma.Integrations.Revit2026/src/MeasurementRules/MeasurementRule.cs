/*
 * Plain data holder for a measurement rule, with an id, a description, a quantity name and an
 * export unit, and no behaviour.
 */
using AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration;

namespace AlviRia.Sigma.Integrations.Revit2026.MeasurementRules
{
    public class MeasurementRule
    {
        public string Id { get; set; }
        public string Description { get; set; }
        public string Quantity { get; set; }
        public ExportUnits Unit { get; set; }
    }
}
