/*
 * One row of category export settings, tied to its grid tree node: name, description, code, export
 * flag, quantity field, unit, and whether the code was found in the library (false at first).
 */
namespace AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration {
    internal class CategoryConfigLine {
        public ExpandableGridView.TreeGridNode Node { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Code { get; set; }
        public bool Export { get; set; }
        public string QuantityField { get; set; }
        public string Unit { get; set; }
        public bool CodeFoundInLibrary { get; set; }

        public CategoryConfigLine() {
            this.CodeFoundInLibrary = false;
        }
    }
}
