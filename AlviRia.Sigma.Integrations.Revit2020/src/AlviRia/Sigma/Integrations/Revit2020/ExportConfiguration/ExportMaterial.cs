/*
 * Holds the export settings of one material, plus a dictionary of materials keyed by material id.
 * Name, Description and Code read back as empty text instead of null. SetExport returns the same
 * instance, so calls can be chained.
 */
using System.Collections.Generic;
using AlviRia.Sigma.Model;

namespace AlviRia.Sigma.Integrations.Revit2020.ExportConfiguration
{
    public class ExportMaterial
    {
        private string _name = "";
        private string _description = "";
        private string _code = "";
        private ExportMaterialQuantityFields _exportQuantityField = ExportMaterialQuantityFields.Undefined;        
        private ExportUnits _exportUnit = ExportUnits.Default;
        private ExportParameterCollection _availableParameters = new ExportParameterCollection();

        public ExportMaterial(int id)
        {
            Id = id;
        }
        public ExportMaterial(int id, string name, string description, string code)
        {
            Id = id;
            Name = name;
            Description = description;
            Code = code;
        }
        public int Id { get; set; }

        public string Name
        {
            // The setter stores null as given; only the getter maps it to "". The same applies to
            // Description and Code.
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
        public ExportMaterialQuantityFields ExportQuantityField
        {
            get { return _exportQuantityField; }
            set { _exportQuantityField = value; }
        }
        public ExportUnits ExportUnit
        {
            get { return _exportUnit; }
            set { _exportUnit = value; }
        }
        public ExportParameterCollection AvailableParameters
        {
            get { return _availableParameters; }
        }

        public ExportMaterial SetExport(bool value)
        {
            Export = value;
            return this;
        }
        public bool IsPresentInModel { get; set; }

    }
    public class ExportMaterialCollection : Dictionary<int, ExportMaterial>
    {
        /// <summary>
        /// Hides the dictionary indexer so that a missing id returns null instead of throwing
        /// KeyNotFoundException. This applies only when the reference is typed as
        /// ExportMaterialCollection. Through a Dictionary&lt;int, ExportMaterial&gt; reference, the
        /// base indexer still throws.
        /// </summary>
        public new ExportMaterial this[int key]
        {
            get
            {
                if (ContainsKey(key))
                    return base[key];
                else
                    return null;
            }
        }
        /// <summary>
        /// Keys the entry by material.Id and returns the same instance. A second material with an
        /// id already present makes Dictionary.Add throw ArgumentException.
        /// </summary>
        public ExportMaterial Add(ExportMaterial material)
        {
            this.Add(material.Id, material);
            return material;
        }
    }

}
