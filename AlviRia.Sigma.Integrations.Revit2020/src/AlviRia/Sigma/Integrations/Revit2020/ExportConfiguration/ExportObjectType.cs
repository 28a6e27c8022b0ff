/*
 * Describes how one object type in a category is exported: its identity, whether and how its
 * quantity goes out, and the materials and adjacent elements nested under it. A dictionary keyed
 * by id holds these types. String properties read back as empty instead of null, and the Set
 * methods return the instance so settings can be chained. Equality and hash code use only Id, so
 * two instances with the same id match in lookups whatever their other settings.
 */
using System.Collections.Generic;

namespace AlviRia.Sigma.Integrations.Revit2020.ExportConfiguration
{
    public class ExportObjectType
    {
        private string _name = "";
        private string _description = "";
        private string _code = "";
        private ExportMaterialCollection _materials = new ExportMaterialCollection();
        private ExportAdjacentElementCollection _adjacentElements = new ExportAdjacentElementCollection();

        private string _exportQuantityField = "";
        private ExportUnits _exportUnit = ExportUnits.Default;
        private string _exportFormula = "";
        private ExportParameterCollection _availableParameters = new ExportParameterCollection();

        public ExportObjectType(int id, ExportCategory category)
        {
            Id = id;
            Category = category;
        }
        public ExportObjectType(int id, ExportCategory category, string name, string description)
        {
            Id = id;
            Category = category;
            Name = name;
            Description = description;
        }

        /// <summary>
        /// Id is the key in ExportObjectTypeCollection and also the hash code. Changing it after
        /// the object has been added leaves the dictionary entry under the old id.
        /// </summary>
        public int Id { set; get; }
        public ExportCategory Category{set; get;}
        public string Name
        {
            get { return string.IsNullOrEmpty(_name) ? "" : _name; }
            set { _name = value; }
        }
        public string Description
        {
            get { return string.IsNullOrEmpty(_description) ? "" : _description; }
            set { _description = value; }
        }
        public string Code
        {
            get { return string.IsNullOrEmpty(_code) ? "" : _code; }
            set { _code = value; }
        }
        
        public ExportObjectType SetCode(string value)
        {
            Code = value;
            return this;
        }

        
        public bool Export { set; get; }
        public bool Itemize { set; get; }
        public string ExportQuantityField
        {
            get { return string.IsNullOrEmpty(_exportQuantityField) ? "" : _exportQuantityField; }
            set { _exportQuantityField = value; }
        }
        public string ExportFormula
        {
            // An unset or empty formula reads back as the fixed text "[?]*[?]", so this getter
            // never returns empty text.
            get { return string.IsNullOrEmpty(_exportFormula) ? "[?]*[?]" : _exportFormula; }
            set { _exportFormula = value; }
        }
        public bool IsFormula
        {
            // Either condition alone is enough. The quantity-field text must equal "Formula"
            // exactly, because the comparison is case-sensitive, so "formula" does not count.
            get { return _exportQuantityField == "Formula" || _exportUnit== ExportUnits.Formula;  }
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

        public ExportMaterialCollection Materials
        {
            get { return _materials; }
        }
        public ExportAdjacentElementCollection AdjacentElements
        {
            get { return _adjacentElements; }
        }
        
        public ExportObjectType SetExport(bool value)
        {
            Export = value;
            return this;
        }
        public bool IsPresentInModel { set; get;}
        /// <summary>
        /// Only Id is compared. Two types with id 5 but different names or categories are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (obj == this)
                return true;

            ExportObjectType o = obj as ExportObjectType;
            if (o == null)
                return false;

            return o.Id == Id;
        }
        public override int GetHashCode()
        {
            // Returns Id so that the hash code agrees with Equals.
            return Id;
        }
        public ExportObjectType SetIsPresentInModel(bool value)
        {
            IsPresentInModel = value;
            return this;
        }
    }
    public class ExportObjectTypeCollection : Dictionary<int, ExportObjectType>
    {
        /// <summary>
        /// Keys the entry by objectType.Id and returns the same instance. A duplicate id makes
        /// Dictionary.Add throw ArgumentException.
        /// </summary>
        public ExportObjectType Add(ExportObjectType objectType)
        {
            this.Add(objectType.Id, objectType);
            return objectType;
        }
        /// <summary>
        /// The check is by id only, so a different instance that shares an Id with a stored type
        /// counts as contained.
        /// </summary>
        public bool Contains(ExportObjectType objectType)
        {
            return ContainsKey(objectType.Id);
        }
        
    }
}
