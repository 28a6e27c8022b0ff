/*
 * Holds the data objects the dashboard shows: key figures as name and value pairs, and a tree of
 * insight items whose nodes carry fields and custom fields. A node built from a root copies the
 * root's field names and formatting but not their values. Its custom field collection fills itself
 * from the root's custom field ids on the first value written. So every node in a tree lines up,
 * column by column, with the root.
 */
using System;
using System.Collections.Generic;

namespace AlviRia.Sigma.Integrations.Revit2026.SigmaDashboard
{
    public class SigmaKeyfigure
    {
        public string Name { get; set; }
        public string Value { get; set; }

        /// <summary>
        /// A key figure with no value counts as a header row.
        /// </summary>
        public bool IsHeader => string.IsNullOrEmpty(Value);

        public string DiagramName => $"{Name}: {Value}";
        public double DiagramValue
        {
            get
            {
                double d;
                // Parses with the current culture, so "12,5" gives 12.5 only under a culture that
                // uses a comma as its decimal separator; text that does not parse, null included,
                // yields 0.0.
                return double.TryParse(Value, out d)
                    ? d
                    : 0.0;
            }
        }
    }

    public class SigmaItemInsight
    {
        public string Text { get; set; }
        public bool Expanded { get; set; }
        public List<SigmaItemInsightField> Fields { get; set; }
        public SigmaItemInsightCustomFieldCollection CustomFields { get; set; }
        public SigmaItemInsight[] SubItems { get; set; }

        public string DiagramValue
        {
            get
            {
                // The field is looked up case-insensitively, and a node without a RegCostPrice
                // field reports "0" rather than null.
                int ix = FieldIndex("RegCostPrice");
                return ix == -1
                    ? "0"
                    : Fields[ix].Value;
            }
        }

        public SigmaItemInsight(SigmaItemInsight root, bool expanded)
        {
            Expanded = expanded;
            Fields = new List<SigmaItemInsightField>();
            CustomFields = new SigmaItemInsightCustomFieldCollection(root);
            SubItems = new SigmaItemInsight[0];
            // Only names and formatting are copied, so every value starts null; with a null root
            // the node starts with no fields.
            if (root != null)
                for (int i = 0; i < root.Fields.Count; i++)
                    Fields.Add(new SigmaItemInsightField { Name = root.Fields[i].Name, Formatting = root.Fields[i].Formatting });
        }

        public int FieldIndex(string name)
        {
            for (int i = 0; i < Fields.Count; ++i)
            {
                if (string.Compare(Fields[i].Name, name, StringComparison.InvariantCultureIgnoreCase) == 0)
                    return i;
            }
            return -1;
        }
    }

    public class SigmaItemInsightField
    {
        public string Name { get; set; }
        public string Formatting { get; set; }
        public string Value { get; set; }
    }

    public class SigmaItemInsightCustomFieldCollection
    {
        private readonly SigmaItemInsight _root;
        private List<SigmaItemInsightCustomField> _collection;

        public SigmaItemInsightCustomFieldCollection(SigmaItemInsight root)
        {
            _root = root;
        }
        
        public SigmaItemInsightCustomField this[int ix]
        {
            // Returns null instead of throwing when nothing has been added yet or ix is past the
            // end.
            get { return _collection != null && ix < _collection.Count ? _collection[ix] : null; }
        }

        public int Count
        {
            get { return _collection == null ? 0 : _collection.Count; }
        }

        public void Add(SigmaItemInsightCustomField item)
        {
            if (_collection == null)
                _collection = new List<SigmaItemInsightCustomField>();
            _collection.Add(item);
        }

        public void AddValue(string Id, string value)
        {
            if (_collection == null)
            {
                _collection = new List<SigmaItemInsightCustomField>();
                // On the first write the list gets one empty entry per custom field id of the
                // root, in the root's order, so index i here matches index i on the root.
                for (int i = 0; i < _root.CustomFields.Count; i++)
                    _collection.Add(new SigmaItemInsightCustomField { Id = _root.CustomFields[i].Id });
            }
            // An id that is not among the seeded entries is ignored.
            for (int i = 0; i < _collection.Count; i++)
            {
                if (_collection[i].Id == Id)
                {
                    _collection[i].Value = value;
                    return;
                }
            }
        }
    }

    public class SigmaItemInsightCustomField
    {
        public string Id { get; set; }
        public string Value { get; set; }
    }
}
