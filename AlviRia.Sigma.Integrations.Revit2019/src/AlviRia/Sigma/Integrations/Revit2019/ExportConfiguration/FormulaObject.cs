/*
 * Pairs a label shown to the user (Name) with the text the code stores, inserts or parses (Value).
 */
namespace AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration
{
    public class FormulaObject
    {
        #region Properties

        public string Name { get; set; }

        public string Value { get; set; }

        #endregion Properties
    }
}
