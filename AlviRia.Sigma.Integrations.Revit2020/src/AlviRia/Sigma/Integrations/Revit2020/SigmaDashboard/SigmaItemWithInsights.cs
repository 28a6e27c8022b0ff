/*
 * Models a parsed insight view tree, in which each item holds text, an expanded flag, formatted
 * fields, custom fields and children. A non-null root passed to the constructor supplies the field
 * names and formats. Through the custom field collection it also supplies the custom field ids, so
 * every item in a tree shares the root's columns.
 */
using System;
using System.Collections.Generic;

namespace AlviRia.Sigma.Integrations.Revit2020.SigmaDashboard
{
    public class SigmaItemInsight
    {
        public string Text { get; set; }
        public bool Expanded { get; set; }

        public List<SigmaItemInsightField> Fields { get; set; }

        public SigmaItemInsightCustomFieldCollection CustomFields { get; set; }

        public SigmaItemInsight[] SubItems { get; set; }

        /// <summary>
        /// The value of the field named RegCostPrice, matched case-insensitively. It is "0" when no
        /// such field exists, and null when the field exists but was never filled.
        /// </summary>
        public string DiagramValue { get { int index = FieldIndex("RegCostPrice"); return (index != -1) ? Fields[index].Value : "0"; } }

        public SigmaItemInsight(SigmaItemInsight root, bool expanded)
        {
            Expanded = expanded;
            
            Fields = new List<SigmaItemInsightField>();
            CustomFields = new SigmaItemInsightCustomFieldCollection( root );

            // An empty array rather than null, so a leaf's SubItems can be enumerated without a
            // null check.
            SubItems = new SigmaItemInsight[0];

            if (root != null)
            {
                for (int i = 0; i < root.Fields.Count; i++)
                {
                    Fields.Add( new SigmaItemInsightField() { Name = root.Fields[i].Name, Formatting = root.Fields[i].Formatting } );
                }
            }
        }

        public int FieldIndex(string name)
        {
            for (int i = 0; i < Fields.Count; i++)
            {
                // Ignores case using the invariant culture; the first match wins, and -1 means the
                // name was not found.
                if (String.Compare( Fields[i].Name, name, StringComparison.InvariantCultureIgnoreCase ) == 0)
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
        private SigmaItemInsight _root;

        /// <summary>
        /// Created on first use: until Add or AddValue runs, Count is 0 and the indexer returns
        /// null.
        /// </summary>
        private List<SigmaItemInsightCustomField> _collection = null;

        public SigmaItemInsightCustomFieldCollection(SigmaItemInsight root)
        {
            _root = root;
        }

        public SigmaItemInsightCustomField this[int ix]
        {
            get
            {
                // An index past the end returns null instead of throwing.
                if (_collection != null && ix < _collection.Count)
                    return _collection[ix];

                return null;
            }
        }

        public int Count
        {
            get
            {
                if (_collection == null)
                    return 0;

                return _collection.Count;
            }
        }

        public void Add(SigmaItemInsightCustomField item)
        {
            if (_collection == null)
                _collection = new List<SigmaItemInsightCustomField>();

            _collection.Add( item );
        }

        /// <summary>
        /// On first use, copies the root's custom field ids with empty values. It then sets the
        /// value on the first entry whose id matches; unknown ids are ignored.
        /// </summary>
        public void AddValue(string Id, string value)
        {
            if (_collection == null)
            {
                _collection = new List<SigmaItemInsightCustomField>();

                for (int i = 0; i < _root.CustomFields.Count; i++)
                {
                    _collection.Add( new SigmaItemInsightCustomField() { Id = _root.CustomFields[i].Id } );
                }
            }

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
