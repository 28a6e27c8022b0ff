/*
 * Keeps a keyed set of type coding library entries for a SigmaExtensibleStorage owner and moves
 * them to and from extensible storage. The main constructor rebuilds the entries from up to four
 * string-keyed maps (file name, link custom field id, link field name, update-after-export flag)
 * that share the same keys. The indexer setter adds, changes or removes one entry and, only when
 * something really changed, passes this collection to the owner through UpdateDictionary. Update
 * writes the entries back out as the same four maps into a schema entity.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace AlviRia.Sigma.Integrations.Revit2018
{
    public class TypeCodingLibCollection
    {
        /// <summary>
        /// The indexer setter notifies this storage whenever it changes an entry.
        /// </summary>
        private SigmaExtensibleStorage _owner;
        /// <summary>
        /// Stays null until a file-name map or the first indexer write supplies entries; the
        /// members below treat null as empty.
        /// </summary>
        private Dictionary<string, TypeCodingLib> _collection;

        public TypeCodingLibCollection(SigmaExtensibleStorage owner, IDictionary<string, string> collectionFileName, IDictionary<string, string> collectionLinkCustomFieldId, IDictionary<string, string> collectionLinkFieldName, IDictionary<string, bool> collectionUpdateAfterExport)
        {
            _owner = owner;

            // Without a file-name map there are no entries, and the collection stays null.
            if (collectionFileName != null)
            {
                _collection = new Dictionary<string, TypeCodingLib>();

                foreach (KeyValuePair<string, string> de in collectionFileName)
                {
                    string value = de.Value;
                    SigmaTypeCoding.LinkSigmaField linkField = null;
                    bool updateAfterExport = false;

                    // A flag map selects the format where link fields come from their own maps;
                    // without it, the flag is encoded in the file name itself.
                    if (collectionUpdateAfterExport != null)
                    {
                        if (collectionLinkCustomFieldId.ContainsKey(de.Key))
                        {
                            // When only a custom field id is stored, it also serves as the name,
                            // which matches Update leaving out a name that equals the id.
                            if (collectionLinkFieldName.ContainsKey(de.Key))
                                linkField = new SigmaTypeCoding.LinkSigmaField(collectionLinkCustomFieldId[de.Key], collectionLinkFieldName[de.Key]);
                            else
                                linkField = new SigmaTypeCoding.LinkSigmaField(collectionLinkCustomFieldId[de.Key], collectionLinkCustomFieldId[de.Key]);
                        }
                        else if (collectionLinkFieldName.ContainsKey(de.Key))
                        {
                            // A name with no custom field id gives a link to a non-custom field.
                            linkField = new SigmaTypeCoding.LinkSigmaField(collectionLinkFieldName[de.Key]);
                        }

                        // A key missing from the flag map means false, since Update writes only
                        // true flags.
                        if (collectionUpdateAfterExport.ContainsKey(de.Key))
                        {
                            updateAfterExport = collectionUpdateAfterExport[de.Key];
                        }
                    }
                    else
                    {
                        // A "[-]" prefix marks a library that is not updated after export and is
                        // stripped from the path; any other file name means update, so
                        // "[-]C:\lib.txt" gives C:\lib.txt with false.
                        if (value.Substring(0, 3) == "[-]")
                        {
                            value = value.Substring(3);
                        }
                        else
                        {
                            updateAfterExport = true;
                        }

                        // Only while a debugger is attached, one fixed folder segment in the path
                        // is replaced by another; normal runs keep the path as read.
                        if (System.Diagnostics.Debugger.IsAttached)
                        {
                            if (value.IndexOf("\\jdoe\\") > 0)
                                value = value.Replace("\\jdoe\\", "\\JaneDoe-Workspace\\");
                        }
                    }

                    _collection.Add(de.Key, new TypeCodingLib(value, linkField, updateAfterExport));
                }
            }
        }

        public TypeCodingLibCollection(SigmaExtensibleStorage owner, IDictionary<string, string> collectionFileName)
            : this(owner, collectionFileName, null, null, null)
        { }

        public TypeCodingLibCollection(SigmaExtensibleStorage owner)
            : this(owner, null, null, null, null)
        { }

        /// <summary>
        /// The getter returns null for an unknown key or a null collection instead of throwing.
        /// </summary>
        public TypeCodingLib this[string key]
        {
            get
            {
                if (_collection == null || !_collection.ContainsKey(key)) return null;
                return _collection[key];
            }

            set
            {
                bool updated = false;

                // A null or empty file name means the entry is removed; otherwise it is added or
                // updated.
                if (!string.IsNullOrEmpty(value.FileName))
                {
                    if (_collection == null)
                    {
                        _collection = new Dictionary<string, TypeCodingLib>();
                        updated = true;
                    }

                    if (!_collection.ContainsKey(key))
                    {
                        // A new TypeCodingLib is stored rather than the passed one, but its
                        // LinkSigmaField object is the same instance as the caller's.
                        _collection.Add(key, new TypeCodingLib(value.FileName, value.LinkSigmaField, value.UpdateAfterExport));
                        updated = true;
                    }
                    else
                    {
                        // Link fields are compared by custom field id and name, not by reference;
                        // a non-custom field contributes only its name.
                        string existCustomFieldId = null, existFieldName = null;
                        if (_collection[key].LinkSigmaField != null)
                        {
                            if (_collection[key].LinkSigmaField.IsCustomField) existCustomFieldId = _collection[key].LinkSigmaField.CustomFieldId;
                            existFieldName = _collection[key].LinkSigmaField.Name;
                        }
                        string newCustomFieldId = null, newFieldName = null;
                        if (value.LinkSigmaField != null)
                        {
                            if (value.LinkSigmaField.IsCustomField) newCustomFieldId = value.LinkSigmaField.CustomFieldId;
                            newFieldName = value.LinkSigmaField.Name;
                        }

                        // Nothing is changed and the owner is not notified unless the file name,
                        // the link or the flag actually differs.
                        if (value.FileName != _collection[key].FileName || newCustomFieldId != existCustomFieldId || newFieldName != existFieldName || value.UpdateAfterExport != _collection[key].UpdateAfterExport)
                        {
                            _collection[key].FileName = value.FileName;
                            if (value.LinkSigmaField == null)
                            {
                                _collection[key].LinkSigmaField = null;
                            }
                            else
                            {
                                // An existing link object is edited in place, so every holder of
                                // it sees the new id and name; for a non-custom new field the id
                                // becomes null.
                                if (_collection[key].LinkSigmaField == null)
                                    _collection[key].LinkSigmaField = new SigmaTypeCoding.LinkSigmaField(newCustomFieldId, newFieldName);
                                else
                                {
                                    _collection[key].LinkSigmaField.CustomFieldId = newCustomFieldId;
                                    _collection[key].LinkSigmaField.Name = newFieldName;
                                }
                            }
                            _collection[key].UpdateAfterExport = value.UpdateAfterExport;
                            updated = true;
                        }
                    }
                }
                else if (_collection != null && _collection.ContainsKey(key))
                {
                    // Only removing an existing key counts as a change; clearing an absent key
                    // leaves updated false.
                    _collection.Remove(key);
                    updated = true;
                }

                if (updated)
                {
                    // The owner receives this whole collection for its type coding libraries
                    // field.
                    _owner.UpdateDictionary(ExtensibleStorageField.esfTypeCodingLibs, this);
                }
            }
        }

        /// <summary>
        /// Exposes the live inner dictionary, which is null when the collection was never filled.
        /// </summary>
        public IDictionary<string, TypeCodingLib> Collection { get { return _collection; } }

        /// <summary>
        /// True when at least one entry is set to update after export.
        /// </summary>
        public bool AnySelected
        {
            get
            {
                if (_collection != null)
                {
                    foreach (KeyValuePair<string, TypeCodingLib> de in _collection)
                    {
                        if (de.Value.UpdateAfterExport) return true;
                    }
                }

                return false;
            }
        }

        public int Count
        {
            get
            {
                if (_collection == null) return 0;

                return _collection.Count;
            }
        }

        /// <summary>
        /// Returns the key of the first entry whose file name equals value, ignoring case under the
        /// invariant culture, or null if none matches.
        /// </summary>
        public string GetKeyForValue(string value)
        {
            if (_collection != null)
            {
                foreach (KeyValuePair<string, TypeCodingLib> de in _collection)
                {
                    if (string.Compare(de.Value.FileName, value, System.StringComparison.InvariantCultureIgnoreCase) == 0) return de.Key;
                }
            }

            return null;
        }

        /// <summary>
        /// The next free key is one more than the largest numeric key, so keys must parse as
        /// integers; keys 0, 3 and 1 give 4, and a null or empty collection gives 0.
        /// </summary>
        public string UniqueKey
        {
            get
            {
                if (_collection == null) return "0";

                int res = -1;
                foreach (KeyValuePair<string, TypeCodingLib> de in _collection)
                {
                    int keyInt = int.Parse(de.Key);
                    if (keyInt > res) res = keyInt;
                }

                res++;
                return res.ToString();
            }
        }

        /// <summary>
        /// Writes the entries as four maps under the owner's sub-field names; a map without entries
        /// clears its field instead of storing an empty map.
        /// </summary>
        public void Update(Schema schema, Entity entity)
        {
            IDictionary<string, string> collectionFileName = new Dictionary<string, string>();
            IDictionary<string, string> collectionLinkCustomFieldId = new Dictionary<string, string>();
            IDictionary<string, string> collectionLinkFieldName = new Dictionary<string, string>();
            IDictionary<string, bool> collectionUpdateAfterExport = new Dictionary<string, bool>();

            if (_collection != null)
            {
                foreach (KeyValuePair<string, TypeCodingLib> de in _collection)
                {
                    collectionFileName.Add(de.Key, de.Value.FileName);
                    // A link with an empty name is not written at all.
                    if (de.Value.LinkSigmaField != null && !string.IsNullOrEmpty(de.Value.LinkSigmaField.Name))
                    {
                        if (de.Value.LinkSigmaField.IsCustomField)
                        {
                            collectionLinkCustomFieldId.Add(de.Key, de.Value.LinkSigmaField.CustomFieldId);
                            // The name is stored only when it differs from the id; the constructor
                            // falls back to the id when the name is missing.
                            if (de.Value.LinkSigmaField.Name != de.Value.LinkSigmaField.CustomFieldId) collectionLinkFieldName.Add(de.Key, de.Value.LinkSigmaField.Name);
                        }
                        else collectionLinkFieldName.Add(de.Key, de.Value.LinkSigmaField.Name);
                    }
                    // Only true flags are written, so a missing key stands for false.
                    if (de.Value.UpdateAfterExport) collectionUpdateAfterExport.Add(de.Key, de.Value.UpdateAfterExport);
                }
            }

            Field fileName = schema.GetField(_owner.TypeCodingLibsFieldName(ExtensibleStorageSubField.essfFileName));
            if (collectionFileName.Count > 0) entity.Set(fileName, collectionFileName);
            else entity.Clear(fileName);

            Field linkCustomFieldId = schema.GetField(_owner.TypeCodingLibsFieldName(ExtensibleStorageSubField.essfLinkCustomFieldId));
            if (collectionLinkCustomFieldId.Count > 0) entity.Set(linkCustomFieldId, collectionLinkCustomFieldId);
            else entity.Clear(linkCustomFieldId);

            Field linkFieldName = schema.GetField(_owner.TypeCodingLibsFieldName(ExtensibleStorageSubField.essfLinkFieldName));
            if (collectionLinkFieldName.Count > 0) entity.Set(linkFieldName, collectionLinkFieldName);
            else entity.Clear(linkFieldName);

            Field updateAfterExport = schema.GetField(_owner.TypeCodingLibsFieldName(ExtensibleStorageSubField.essfUpdateAfterExport));
            if (collectionUpdateAfterExport.Count > 0) entity.Set(updateAfterExport, collectionUpdateAfterExport);
            else entity.Clear(updateAfterExport);
        }
    }
}
