/*
 * Keeps a keyed set of type-coding libraries and maps it to and from Revit extensible storage.
 * Each library is a file name with an optional linked Sigma field and an update-after-export flag.
 * The constructor rebuilds the entries from up to four parallel maps read from storage. When no
 * flag map is given, it reads each flag from a "[-]" prefix on the file name instead. Writes
 * through the indexer change the in-memory set, and they call the owner's UpdateDictionary only
 * when something actually differs. Update splits the entries back into the same four maps and
 * either sets or clears the matching schema fields.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB;
using System.Collections.ObjectModel;
using Autodesk.Revit.UI;

namespace AlviRia.Sigma.Integrations.Revit2022
{
    public class TypeCodingLibCollection
    {
        /// <summary>
        /// The storage object that the indexer setter notifies after each effective change.
        /// </summary>
        private SigmaExtensibleStorage _owner;
        /// <summary>
        /// Stays null until the constructor receives a file-name map or the setter adds a first
        /// entry; most members treat null as empty.
        /// </summary>
        private Dictionary<string, TypeCodingLib> _collection;
        /// <summary>
        /// The file-name map decides which entries exist; the other maps only add link and flag
        /// data for keys they also contain.
        /// </summary>
        public TypeCodingLibCollection(SigmaExtensibleStorage owner, IDictionary<string, string> collectionFileName, IDictionary<string, string> collectionLinkCustomFieldId, IDictionary<string, string> collectionLinkFieldName, IDictionary<string, bool> collectionUpdateAfterExport)
        {
            _owner = owner;
            if (collectionFileName != null)
            {
                _collection = new Dictionary<string, TypeCodingLib>();
                foreach (KeyValuePair<string, string> kvp in collectionFileName)
                {
                    string filename = kvp.Value;
                    SigmaTypeCoding.LinkSigmaField linkSigmaField = null;
                    bool updateAfterExport = false;
                    // A flag map marks the newer stored layout; without it, the flag is taken from
                    // the file name instead.
                    if (collectionUpdateAfterExport != null)
                    {
                        // A custom field id with no separate name uses the id as the name too,
                        // which is exactly what Update writes when name and id are equal.
                        if (collectionLinkCustomFieldId.ContainsKey(kvp.Key))
                        {
                            if (collectionLinkFieldName.ContainsKey(kvp.Key))
                            {
                                linkSigmaField = new SigmaTypeCoding.LinkSigmaField(collectionLinkCustomFieldId[kvp.Key], collectionLinkFieldName[kvp.Key]);
                            }
                            else
                            {
                                linkSigmaField = new SigmaTypeCoding.LinkSigmaField(collectionLinkCustomFieldId[kvp.Key], collectionLinkCustomFieldId[kvp.Key]);
                            }
                        }
                        else if (collectionLinkFieldName.ContainsKey(kvp.Key))
                        {
                            // A name with no id builds a plain, non-custom link.
                            linkSigmaField = new SigmaTypeCoding.LinkSigmaField(collectionLinkFieldName[kvp.Key]);
                        }
                        // Keys missing from the flag map keep false, which matches Update writing
                        // only true flags.
                        if (collectionUpdateAfterExport.ContainsKey(kvp.Key))
                        {
                            updateAfterExport = collectionUpdateAfterExport[kvp.Key];
                        }
                    }
                    else
                    {
                        // In the older layout, a "[-]" prefix means no update after export and is
                        // stripped: "[-]C:\a.xml" becomes "C:\a.xml" with false, while "C:\b.xml"
                        // stays as is with true.
                        if (filename.Substring(0, 3) == "[-]")
                        {
                            filename = filename.Substring(3);
                        }
                        else
                        {
                            updateAfterExport = true;
                        }
                        // Umschalten des TypeCodingLibs, wenn in Entwicklungsumgebung
                        if (System.Diagnostics.Debugger.IsAttached && filename.IndexOf(@"\jdo\") > 0)
                        {
                            filename = filename.Replace(@"\jdo\", @"\JohnDoe-SigmaEstim\");
                        }
                    }
                    _collection.Add(kvp.Key, new TypeCodingLib(filename, linkSigmaField, updateAfterExport));
                }
            }
        }

        /// <summary>
        /// Builds from file names only, so the "[-]" prefix rule decides each flag and no links are
        /// set.
        /// </summary>
        public TypeCodingLibCollection(SigmaExtensibleStorage owner, IDictionary<string, string> collectionFileName) : this(owner, collectionFileName, null, null, null) {}
        /// <summary>
        /// Starts with no dictionary at all; Collection returns null until the setter adds an
        /// entry.
        /// </summary>
        public TypeCodingLibCollection(SigmaExtensibleStorage owner) : this(owner, null, null, null, null) {}

        /// <summary>
        /// Reading returns null for an unknown key or a missing dictionary rather than throwing.
        /// </summary>
        public TypeCodingLib this[string key]
        {
            get
            {
                if (_collection == null || !_collection.ContainsKey(key))
                {
                    return null;
                }
                else return _collection[key];
            }
            // A value with a null or empty file name removes the key. Any other value adds or
            // updates the entry, and the owner is told only when something changed.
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
                    if (!_collection.ContainsKey(key)) // Eintrag nicht vorhanden => hinzufügen
                    {
                        // The stored entry is a new TypeCodingLib built from the value's members,
                        // but it shares the value's LinkSigmaField object.
                        _collection.Add(key, new TypeCodingLib(value.FileName, value.LinkSigmaField, value.UpdateAfterExport));
                        changed = true;
                    }
                    else // Eintrag vorhanden => Wert überschreiben, wenn gesetzt
                    {
                        // The id only counts for custom fields, so a non-custom link compares with
                        // a null id on both sides.
                        string oldLinkSigmaFieldId = null;
                        string oldLinkSigmaFieldName = null;
                        if (_collection[key].LinkSigmaField != null)
                        {
                            if (_collection[key].LinkSigmaField.IsCustomField)
                            {
                                oldLinkSigmaFieldId = _collection[key].LinkSigmaField.CustomFieldId;
                            }
                            
                            oldLinkSigmaFieldName = _collection[key].LinkSigmaField.Name;
                        }
                        string newLinkSigmaFieldId = null;
                        string newLinkSigmaFieldName = null;
                        if (value.LinkSigmaField != null)
                        {
                            if (value.LinkSigmaField.IsCustomField)
                            {
                                newLinkSigmaFieldId = value.LinkSigmaField.CustomFieldId;
                            }
                            newLinkSigmaFieldName = value.LinkSigmaField.Name;
                        }
                        // A difference in file name, link id, link name or flag triggers an
                        // overwrite. An identical value leaves the entry untouched and the owner
                        // is not called.
                        if (value.FileName != _collection[key].FileName || newLinkSigmaFieldId != oldLinkSigmaFieldId || newLinkSigmaFieldName != oldLinkSigmaFieldName || value.UpdateAfterExport != _collection[key].UpdateAfterExport)
                        {
                            _collection[key].FileName = value.FileName;
                            if (value.LinkSigmaField == null)
                            {
                                _collection[key].LinkSigmaField = null;
                            }
                            else if (_collection[key].LinkSigmaField == null)
                            {
                                // There is no existing link to edit, so a new one is built from
                                // the compared id and name.
                                _collection[key].LinkSigmaField = new SigmaTypeCoding.LinkSigmaField(newLinkSigmaFieldId, newLinkSigmaFieldName);
                            }
                            else
                            {
                                // The existing link object is edited in place, so any other holder
                                // of that object sees the new id and name too.
                                _collection[key].LinkSigmaField.CustomFieldId = newLinkSigmaFieldId;
                                _collection[key].LinkSigmaField.Name = newLinkSigmaFieldName;
                            }
                            _collection[key].UpdateAfterExport = value.UpdateAfterExport;
                            changed = true;
                        }
                    }
                }
                else // Eintrag zu löschen
                {
                    if (_collection != null && _collection.ContainsKey(key)) //Eintrag vorhanden => löschen
                    {
                        _collection.Remove(key);
                        changed = true;
                    }
                }
                // The owner receives the whole collection, once per set that changed something.
                if (changed) _owner.UpdateDictionary(ExtensibleStorageField.esfTypeCodingLibs, this);
            }
        }

        /// <summary>
        /// Exposes the inner dictionary itself, which is null when nothing was loaded or added.
        /// </summary>
        public IDictionary<string, TypeCodingLib> Collection
        {
            get { return _collection; }
        }

        /// <summary>
        /// True as soon as one library has UpdateAfterExport set; false for a null or empty
        /// collection.
        /// </summary>
        public bool AnySelected
        {
            get
            {
                if (_collection != null)
                {
                    foreach (KeyValuePair<string, TypeCodingLib> kvp in _collection)
                    {
                        if (kvp.Value.UpdateAfterExport) return true;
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
                else return _collection.Count;
            }
        }

        /// <summary>
        /// Returns the first key whose file name matches the given value, ignoring case under
        /// invariant culture, or null when none matches.
        /// </summary>
        public string GetKeyForValue(string value)
        {
            if (_collection != null)
            {
                foreach (KeyValuePair<string, TypeCodingLib> kvp in _collection)
                {
                    if (string.Compare(kvp.Value.FileName, value, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        return kvp.Key;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Every key must parse as an integer. The result is one more than the largest key: keys
        /// "0" and "3" give "4", and a null or empty collection gives "0".
        /// </summary>
        public string UniqueKey
        {
            get
            {
                if (_collection == null)
                    return "0";
                else
                {
                    int maxKey = -1;
                    foreach (KeyValuePair<string, TypeCodingLib> kvp in _collection)
                    {
                        int curKey = int.Parse(kvp.Key);
                        if (curKey > maxKey)
                        {
                            maxKey = curKey;
                        }
                    }
                    maxKey++; // Nächsthöheren Key nehmen
                    return maxKey.ToString();
                }
            }
        }

        /// <summary>
        /// Does the inverse of the constructor, turning each entry into the four storage maps. Each
        /// map is written to its schema field, or the field is cleared when the map is empty.
        /// </summary>
        public void Update(Schema schema, Entity entity)
        {
            IDictionary<string, string> collectionFileName = new Dictionary<string, string>();
            IDictionary<string, string> collectionLinkCustomFieldId = new Dictionary<string, string>();
            IDictionary<string, string> collectionLinkFieldName = new Dictionary<string, string>();
            IDictionary<string, bool> collectionUpdateAfterExport = new Dictionary<string, bool>();
            if (_collection != null)
            {
                foreach (KeyValuePair<string, TypeCodingLib> kvp in _collection)
                {
                    collectionFileName.Add(kvp.Key, kvp.Value.FileName);
                    // A link without a name is not stored at all, so it reads back as no link.
                    if (kvp.Value.LinkSigmaField != null && !String.IsNullOrEmpty(kvp.Value.LinkSigmaField.Name))
                    {
                        if (kvp.Value.LinkSigmaField.IsCustomField)
                        {
                            collectionLinkCustomFieldId.Add(kvp.Key, kvp.Value.LinkSigmaField.CustomFieldId);
                            // The name is stored separately only when it differs from the id,
                            // because the constructor falls back to the id when no name is
                            // present.
                            if (kvp.Value.LinkSigmaField.Name != kvp.Value.LinkSigmaField.CustomFieldId)
                            {
                                collectionLinkFieldName.Add(kvp.Key, kvp.Value.LinkSigmaField.Name);
                            }
                        }
                        else
                        {
                            collectionLinkFieldName.Add(kvp.Key, kvp.Value.LinkSigmaField.Name);
                        }
                    }
                    // Only true flags are written, so an entry without a flag reads back as false.
                    if (kvp.Value.UpdateAfterExport)
                    {
                        collectionUpdateAfterExport.Add(kvp.Key, kvp.Value.UpdateAfterExport);
                    }
                }
            }
            // The owner supplies the field name for each sub-field, so these names must match the
            // fields defined in the schema.
            Field f1 = schema.GetField(_owner.TypeCodingLibsFieldName(ExtensibleStorageSubField.essfFileName));
            if (collectionFileName.Count > 0)
            {
                entity.Set(f1, collectionFileName);
            }
            else
            {
                entity.Clear(f1);
            }
            Field f2 = schema.GetField(_owner.TypeCodingLibsFieldName(ExtensibleStorageSubField.essfLinkCustomFieldId));
            if (collectionLinkCustomFieldId.Count > 0)
            {
                entity.Set(f2, collectionLinkCustomFieldId);
            }
            else
            {
                entity.Clear(f2);
            }
            Field f3 = schema.GetField(_owner.TypeCodingLibsFieldName(ExtensibleStorageSubField.essfLinkFieldName));
            if (collectionLinkFieldName.Count > 0)
            {
                entity.Set(f3, collectionLinkFieldName);
            }
            else
            {
                entity.Clear(f3);
            }
            Field f4 = schema.GetField(_owner.TypeCodingLibsFieldName(ExtensibleStorageSubField.essfUpdateAfterExport));
            if (collectionUpdateAfterExport.Count > 0)
            {
                entity.Set(f4, collectionUpdateAfterExport);
            }
            else
            {
                entity.Clear(f4);
            }
        }
    }

    /// <summary>
    /// Holds one library's settings; the collection setter copies these values into an entry of its
    /// own.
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
