/*
 * Export settings for one adjacent element kind, keyed by an integer id: its texts, whether to
 * export it, which quantity field and unit to use, and whether it is present in the model. The
 * text properties never return null, and SetExport returns the element itself so calls can be
 * chained.
 */
namespace AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration {
    public class ExportAdjacentElement {
        private string _name = "";
        private string _description = "";
        private string _code = "";
        /// <summary>
        /// Undefined until a quantity field is set.
        /// </summary>
        private ExportAdjacentElementQuantityFields _exportQuantityField = ExportAdjacentElementQuantityFields.Undefined;
        private ExportUnits _exportUnit = ExportUnits.Default;

        public ExportAdjacentElement(int id) {
            this.Id = id;
        }
        public ExportAdjacentElement(int id, string name, string description, string code) {
            this.Id = id;
            this.Name = name;
            this.Description = description;
            this.Code = code;
        }

        public int Id { get; set; }

        public string Name {
            // A null set value reads back as "", so callers need no null check; Description and
            // Code work the same way.
            get { return _name == null ? "" : _name; }
            set { _name = value; }
        }

        public string Description
        {
            get { return _description == null ? "" : _description; }
            set { _description = value; }
        }

        public string Code
        {
            get { return _code == null ? "" : _code; }
            set { _code = value; }
        }

        public bool Export { get; set; }

        public ExportAdjacentElementQuantityFields ExportQuantityField
        {
            get { return _exportQuantityField; }
            set { _exportQuantityField = value; }
        }

        public ExportUnits ExportUnit
        {
            get { return _exportUnit; }
            set { _exportUnit = value; }
        }

        /// <summary>
        /// Sets Export and returns this, so new ExportAdjacentElement(3).SetExport(true) builds and
        /// flags the element in one expression.
        /// </summary>
        public ExportAdjacentElement SetExport(bool value) {
            this.Export = value;
            return this;
        }

        public bool IsPresentInModel { get; set; }
    }
}
