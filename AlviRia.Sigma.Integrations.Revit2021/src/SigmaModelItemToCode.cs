/*
 * Keeps type-coding library entries for Revit extensible storage, each keyed by an integer string
 * and holding a file name, an optional link field and an update-after-export flag. The constructor
 * rebuilds entries from up to four parallel maps sharing the same keys. The indexer adds, changes
 * or removes one entry and calls the owning SigmaExtensibleStorage's UpdateDictionary only when
 * something differs. Update flattens the entries back into those four maps and writes them to a
 * schema entity. UniqueKey and GetKeyForValue let callers pick or find a key before using the
 * indexer.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace AlviRia.Sigma.Integrations.Revit2021
{
    public class TypeCodingLibCollection
    {
        /// <summary>
        /// Receives an UpdateDictionary call after each change made through the indexer.
        /// </summary>
        private SigmaExtensibleStorage _owner;
        /// <summary>
        /// Stays null until an entry is loaded or set; members other than Collection treat null as
        /// empty.
        /// </summary>
        private Dictionary<string, TypeCodingLib> _collection;

        /// <summary>
        /// Only collectionFileName decides which keys exist; the other maps add details for those
        /// keys, and extra keys in them are ignored. A null collectionFileName leaves the
        /// collection null.
        /// </summary>
        public TypeCodingLibCollection(SigmaExtensibleStorage owner, IDictionary<string, string> collectionFileName, IDictionary<string, string> collectionLinkCustomFieldId, IDictionary<string, string> collectionLinkFieldName, IDictionary<string, bool> collectionUpdateAfterExport)
        {
            _owner = owner;
            if (collectionFileName != null)
            {
                _collection = new Dictionary<string, TypeCodingLib>();
                foreach (var kp in collectionFileName)
                {
                    string s = kp.Value;
                    SigmaTypeCoding.LinkSigmaField linkSigmaField = null;
                    bool upDate = false;
                    // With a flag map present, link and flag come from the maps; without one, no
                    // link is set and the flag is read from the file name.
                    if (collectionUpdateAfterExport != null)
                    {
                        if (collectionLinkCustomFieldId.ContainsKey(kp.Key))
                        {
                            if (collectionLinkFieldName.ContainsKey(kp.Key))
                            {
                                linkSigmaField = new SigmaTypeCoding.LinkSigmaField(collectionLinkCustomFieldId[kp.Key], collectionLinkFieldName[kp.Key]);
                            }
                            else
                            {
                                // Only a custom field id was stored, so the id doubles as the
                                // name: Update saves id "CF7" named "CF7" as the id only, and it
                                // is rebuilt here as ("CF7", "CF7").
                                linkSigmaField = new SigmaTypeCoding.LinkSigmaField(collectionLinkCustomFieldId[kp.Key], collectionLinkCustomFieldId[kp.Key]);
                            }
                        }
                        else if (collectionLinkFieldName.ContainsKey(kp.Key))
                        {
                            // Matches Update, which saves a non-custom link as a name only.
                            linkSigmaField = new SigmaTypeCoding.LinkSigmaField(collectionLinkFieldName[kp.Key]);
                        }
                        // Update saves only true flags, so a key absent from this map keeps false.
                        if (collectionUpdateAfterExport.ContainsKey(kp.Key))
                        {

                            upDate = collectionUpdateAfterExport[kp.Key];
                        }
                    }
                    else
                    {
                        // A leading "[-]" marks the entry as not updated after export and is
                        // stripped: "[-]C:\lib.xml" becomes "C:\lib.xml" with false, while any
                        // other name keeps its text and gets true.
                        if (s.Substring(0,3) == "[-]")
                        {
                            s = s.Substring(3);
                        }
                        else
                        {
                            upDate = true;
                        }
                        //Special Debugger Setting.
                        if(System.Diagnostics.Debugger.IsAttached && s.IndexOf("\\suser\\")>0)
                        {
                            s = s.Replace("\\suser\\", "\\SampleUser-Estim\\");
                        }
                    }
                    // Keys come from one dictionary, so Add never meets a duplicate here.
                    _collection.Add(
                        kp.Key,
                        new TypeCodingLib(s, linkSigmaField, upDate)
                        );
                }
            }
        }

        /// <summary>
        /// Loads file names only; with no flag map, each flag comes from the "[-]" prefix rule and
        /// no link is set.
        /// </summary>
        public TypeCodingLibCollection(SigmaExtensibleStorage owner, IDictionary<string, string> collectionFileName) : this(owner, collectionFileName, null, null, null)
        { }

        /// <summary>
        /// Starts with the collection null until the indexer sets an entry.
        /// </summary>
        public TypeCodingLibCollection(SigmaExtensibleStorage owner) : this(owner, null)
        { }

        /// <summary>
        /// Returns null for a missing key or an unset collection rather than throwing.
        /// </summary>
        public TypeCodingLib this[string key]
        {
            get
            {
                if (_collection == null || !_collection.ContainsKey(key))
                {
                    return null;
                }
                return _collection[key];
            }
            // A null or empty FileName deletes the key. Otherwise the entry is added, or its
            // fields are overwritten in place, and the owner is notified only if something
            // changed.
            set
            {
                bool changed = false;
                if (!String.IsNullOrEmpty(value.FileName))
                {
                    if (_collection == null)
                    {
                        _collection = new Dictionary<string, TypeCodingLib>();
                        changed = true;
                    }
                    if (!_collection.ContainsKey(key))
                    {
                        // A new link object is built from the caller's values, so later edits to
                        // the caller's link do not reach the stored entry.
                        SigmaTypeCoding.LinkSigmaField linkCopy = null;
                        if (value.LinkSigmaField != null)
                        {
                            linkCopy = value.LinkSigmaField.IsCustomField ? new SigmaTypeCoding.LinkSigmaField(value.LinkSigmaField.CustomFieldId, value.LinkSigmaField.Name) : new SigmaTypeCoding.LinkSigmaField(value.LinkSigmaField.Name);
                        }
                        _collection.Add(key, new TypeCodingLib(value.FileName, linkCopy, value.UpdateAfterExport));
                        changed = true;
                    }
                    else
                    {
                        // Old and new links are reduced to (custom id, name) pairs for comparison
                        // by value. The id is null for non-custom links, and both are null when
                        // there is no link.
                        string origLinkCustomFieldId = null;
                        string origFieldName = null;
                        if (_collection[key].LinkSigmaField != null)
                        {
                            if (_collection[key].LinkSigmaField.IsCustomField)
                            {
                                origLinkCustomFieldId = _collection[key].LinkSigmaField.CustomFieldId;
                            }
                            origFieldName = _collection[key].LinkSigmaField.Name;
                        }

                        string linkCustomFieldId = null;
                        string fieldName = null;
                        if (value.LinkSigmaField != null)
                        {
                            if (value.LinkSigmaField.IsCustomField)
                            {
                                linkCustomFieldId = value.LinkSigmaField.CustomFieldId;
                            }
                            fieldName = value.LinkSigmaField.Name;
                        }
                        if (value.FileName != _collection[key].FileName || linkCustomFieldId != origLinkCustomFieldId || fieldName != origFieldName || value.UpdateAfterExport != _collection[key].UpdateAfterExport)
                        {
                            _collection[key].FileName = value.FileName;
                            // An existing link object is reused and updated, so other references
                            // to it see the new values.
                            if (value.LinkSigmaField == null)
                            {
                                _collection[key].LinkSigmaField = null;
                            }
                            else if (_collection[key].LinkSigmaField == null)
                            {
                                _collection[key].LinkSigmaField = new SigmaTypeCoding.LinkSigmaField(linkCustomFieldId, fieldName);
                            }
                            else
                            {
                                _collection[key].LinkSigmaField.CustomFieldId = linkCustomFieldId;
                                _collection[key].LinkSigmaField.Name = fieldName;
                            }
                            _collection[key].UpdateAfterExport = value.UpdateAfterExport;
                            changed = true;
                        }
                    }
                }
                else if (_collection != null && _collection.ContainsKey(key))
                {
                    _collection.Remove(key);
                    changed = true;
                }
                if (changed)
                {
                    // Setting an entry identical to the stored one reaches here with changed
                    // false, so no call is made.
                    _owner.UpdateDictionary(ExtensibleStorageField.esfTypeCodingLibs, this);
                }
            }
        }

        /// <summary>
        /// Exposes the live dictionary, or null; edits made through it skip the owner notification
        /// that the indexer performs.
        /// </summary>
        public IDictionary<string, TypeCodingLib> Collection
        {
            get
            {
                return _collection;
            }
        }

        /// <summary>
        /// True as soon as one entry has UpdateAfterExport set; false for an empty or unset
        /// collection.
        /// </summary>
        public bool AnySelected
        {
            get
            {
                if (_collection != null)
                {
                    foreach (var kp in _collection)
                    {
                        if (kp.Value.UpdateAfterExport)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        public int Count
        {
            get
            {
                if (_collection == null)
                {
                    return 0;
                }
                return _collection.Count;
            }
        }

        /// <summary>
        /// Compares FileName case-insensitively under the invariant culture and returns the first
        /// matching key in dictionary order, or null.
        /// </summary>
        public String GetKeyForValue(String value)
        {
            if (_collection != null)
            {
                foreach (var kp in _collection)
                {
                    if (string.Compare(kp.Value.FileName, value, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        return kp.Key;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns one more than the largest key, so every key must parse as an integer or
        /// int.Parse throws. For example, keys "0", "3" and "1" give "4", and an empty but non-null
        /// collection gives "0" through -1 + 1.
        /// </summary>
        public String UniqueKey
        {
            get
            {
                if (_collection == null)
                {
                    return "0";
                }

                int key = -1;
                foreach (var kp in _collection)
                {
                    int ikp = int.Parse(kp.Key);

                    if (ikp > key)
                    {
                        key = ikp;
                    }
                }
                key++;
                return key.ToString();
            }
        }

        /// <summary>
        /// Builds four maps that share the entry keys and writes each one to its own schema field,
        /// whose name the owner supplies per subfield.
        /// </summary>
        public void Update(Schema schema, Entity entity)
        {
            IDictionary<string, string> collectionFileName = new Dictionary<string, string>();
            IDictionary<string, string> collectionLinkCustomFieldId = new Dictionary<string, string>();
            IDictionary<string, string> collectionLinkFieldName = new Dictionary<string, string>();
            IDictionary<string, bool> collectionUpdateAfterExport = new Dictionary<string, bool>();
            if (_collection != null)
            {
                foreach (var kp in _collection)
                {
                    collectionFileName.Add(kp.Key, kp.Value.FileName);
                    // A link with a null or empty name is not saved at all, so it reloads as no
                    // link.
                    if (kp.Value.LinkSigmaField != null && !String.IsNullOrEmpty(kp.Value.LinkSigmaField.Name))
                    {
                        if (kp.Value.LinkSigmaField.IsCustomField)
                        {
                            collectionLinkCustomFieldId.Add(kp.Key, kp.Value.LinkSigmaField.CustomFieldId);
                            // The name is saved only when it differs from the id, because the
                            // constructor restores a missing name from the id.
                            if (kp.Value.LinkSigmaField.Name != kp.Value.LinkSigmaField.CustomFieldId)
                            {
                                collectionLinkFieldName.Add(kp.Key, kp.Value.LinkSigmaField.Name);
                            }
                        }
                        else
                        {
                            collectionLinkFieldName.Add(kp.Key, kp.Value.LinkSigmaField.Name);
                        }
                    }
                    // Only true flags are kept, so a collection whose flags are all false stores
                    // no flag map.
                    if (kp.Value.UpdateAfterExport)
                    {
                        collectionUpdateAfterExport.Add(kp.Key, kp.Value.UpdateAfterExport);
                    }
                }
            }

            Field field = schema.GetField(_owner.TypeCodingLibsFieldName(ExtensibleStorageSubField.essfFileName));
            // An empty map clears its field instead of storing an empty dictionary; the same rule
            // applies to the three fields below.
            if (collectionFileName.Count > 0)
            {
                entity.Set<IDictionary<string, string>>(field, collectionFileName);
            }
            else
            {
                entity.Clear(field);
            }
            field = schema.GetField(_owner.TypeCodingLibsFieldName(ExtensibleStorageSubField.essfLinkCustomFieldId));
            if (collectionLinkCustomFieldId.Count > 0)
            {
                entity.Set<IDictionary<string, string>>(field, collectionLinkCustomFieldId);
            }
            else
            {
                entity.Clear(field);
            }
            field = schema.GetField(_owner.TypeCodingLibsFieldName(ExtensibleStorageSubField.essfLinkFieldName));
            if (collectionLinkFieldName.Count > 0)
            {
                entity.Set<IDictionary<string, string>>(field, collectionLinkFieldName);
            }
            else
            {
                entity.Clear(field);
            }
            field = schema.GetField(_owner.TypeCodingLibsFieldName(ExtensibleStorageSubField.essfUpdateAfterExport));
            if (collectionUpdateAfterExport.Count > 0)
            {
                entity.Set<IDictionary<string, bool>>(field, collectionUpdateAfterExport);
            }
            else
            {
                entity.Clear(field);
            }
        }
    }

    /// <summary>
    /// Mutable holder for one entry; the collection overwrites its properties in place when an
    /// entry changes.
    /// </summary>
    public class TypeCodingLib
    {
        public string FileName { get; set; }
        public SigmaTypeCoding.LinkSigmaField LinkSigmaField { get; set; }
        public bool UpdateAfterExport { get; set; }

        public TypeCodingLib(string filename, SigmaTypeCoding.LinkSigmaField linkSigmaField, bool updateAfterExport)
        {
            FileName = filename;
            LinkSigmaField = linkSigmaField;
            UpdateAfterExport = updateAfterExport;
        }
    }
}
