/*
 * Keeps a keyed set of type-coding library entries, each a file name, an optional link to a Sigma
 * field and an update-after-export flag, and mirrors it into a Revit extensible-storage entity.
 * The main constructor rebuilds the set from up to four parallel string-keyed dictionaries. Update
 * splits it back into the same four dictionaries and sets or clears each field on the entity.
 * Edits go through the indexer, which adds, changes or removes one entry and calls the owner's
 * UpdateDictionary only when something differs. UniqueKey treats keys as integer strings and hands
 * out the next unused one.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace AlviRia.Sigma.Integrations.Revit2020
{
    public class TypeCodingLibCollection
    {
        SigmaExtensibleStorage _owner;
        /// <summary>
        /// Stays null until the constructor gets file names or the indexer first stores an entry,
        /// so every reader below treats null as empty.
        /// </summary>
        Dictionary<string, TypeCodingLib> _collection;

        public TypeCodingLibCollection(SigmaExtensibleStorage owner, IDictionary<string, string> collectionFileName,
            IDictionary<string, string> collectionLinkCustomFieldId, IDictionary<string, string> collectionLinkFieldName,
            IDictionary<string, bool> collectionUpdateAfterExport)
        {
            _owner = owner;
            if (collectionFileName != null)
            {
                _collection = new Dictionary<string, TypeCodingLib>();
                foreach (KeyValuePair<string, string> entry in collectionFileName)
                {
                    string fileName = entry.Value;
                    SigmaTypeCoding.LinkSigmaField linkSigmaField = null;
                    bool updateAfterExport = false;
                    // With a flag dictionary, the link settings come from the two link
                    // dictionaries, which this branch expects to be non-null; a key absent from
                    // the flag dictionary leaves the flag false.
                    if (collectionUpdateAfterExport != null)
                    {
                        // A custom field id takes its name from the name dictionary, or falls back
                        // to the id itself, matching Update, which stores a name only when it
                        // differs from the id; for example, id "17" with no name gives a custom
                        // link named "17". A name alone gives a non-custom link.
                        if (collectionLinkCustomFieldId.ContainsKey(entry.Key))
                        {
                            if (collectionLinkFieldName.ContainsKey(entry.Key))
                                linkSigmaField = new SigmaTypeCoding.LinkSigmaField(collectionLinkCustomFieldId[entry.Key],
                                    collectionLinkFieldName[entry.Key]);
                            else
                                linkSigmaField = new SigmaTypeCoding.LinkSigmaField(collectionLinkCustomFieldId[entry.Key],
                                    collectionLinkCustomFieldId[entry.Key]);
                        }
                        else if (collectionLinkFieldName.ContainsKey(entry.Key))
                            linkSigmaField = new SigmaTypeCoding.LinkSigmaField(collectionLinkFieldName[entry.Key]);
                        if (collectionUpdateAfterExport.ContainsKey(entry.Key))
                            updateAfterExport = collectionUpdateAfterExport[entry.Key];
                    }
                    else
                    {
                        // Without a flag dictionary, the flag is read from the file name: a "[-]"
                        // prefix means false and is stripped, so "[-]C:\libs\a.txt" becomes
                        // "C:\libs\a.txt" with false, and any other name means true. The name
                        // needs at least three characters for this test.
                        if (fileName.Substring(0, 3) == "[-]")
                            fileName = fileName.Substring(3);
                        else
                            updateAfterExport = true;
                        // Only while a debugger is attached, one directory segment in the path is
                        // swapped for another.
                        if (System.Diagnostics.Debugger.IsAttached && fileName.IndexOf("\\jdo\\") > 0)
                            fileName = fileName.Replace("\\jdo\\", "\\JohnDoe-SigmaEstim\\");
                    }
                    _collection.Add(entry.Key, new TypeCodingLib(fileName, linkSigmaField, updateAfterExport));
                }
            }
        }

        /// <summary>
        /// With only file names, every flag comes from the "[-]" prefix rule.
        /// </summary>
        public TypeCodingLibCollection(SigmaExtensibleStorage owner, IDictionary<string, string> collectionFileName)
            : this(owner, collectionFileName, null, null, null)
        {
        }

        /// <summary>
        /// Starts empty, with the dictionary left null.
        /// </summary>
        public TypeCodingLibCollection(SigmaExtensibleStorage owner)
            : this(owner, null, null, null, null)
        {
        }

        public TypeCodingLib this[string key]
        {
            get
            {
                // A missing key gives null rather than an exception.
                if (_collection == null || !_collection.ContainsKey(key))
                    return null;
                return _collection[key];
            }
            set
            {
                bool somethingChanged = false;
                // A null or empty FileName means delete. The entry is removed if present and
                // nothing is added. The value itself must not be null.
                if (!string.IsNullOrEmpty(value.FileName))
                {
                    if (_collection == null)
                    {
                        _collection = new Dictionary<string, TypeCodingLib>();
                        somethingChanged = true;
                    }
                    if (!_collection.ContainsKey(key))
                    {
                        SigmaTypeCoding.LinkSigmaField linkSigmaField = null;
                        // The stored entry gets a new link instance, built from the custom field
                        // id and name, or from the name alone when it is not a custom field.
                        if (value.LinkSigmaField != null)
                        {
                            if (value.LinkSigmaField.IsCustomField)
                                linkSigmaField = new SigmaTypeCoding.LinkSigmaField(value.LinkSigmaField.CustomFieldId, value.LinkSigmaField.Name);
                            else
                                linkSigmaField = new SigmaTypeCoding.LinkSigmaField(value.LinkSigmaField.Name);
                        }
                        _collection.Add(key, new TypeCodingLib(value.FileName, linkSigmaField, value.UpdateAfterExport));
                        somethingChanged = true;
                    }
                    else
                    {
                        // Links are compared as plain strings. The custom field id counts only
                        // when IsCustomField is set, so a non-custom link compares as a null id.
                        string customFieldId = null;
                        string name = null;
                        if (_collection[key].LinkSigmaField != null)
                        {
                            if (_collection[key].LinkSigmaField.IsCustomField)
                                customFieldId = _collection[key].LinkSigmaField.CustomFieldId;
                            name = _collection[key].LinkSigmaField.Name;
                        }

                        string valueCustomFieldId = null;
                        string valueName = null;
                        if (value.LinkSigmaField != null)
                        {
                            if (value.LinkSigmaField.IsCustomField)
                                valueCustomFieldId = value.LinkSigmaField.CustomFieldId;
                            valueName = value.LinkSigmaField.Name;
                        }

                        // A field-by-field comparison means that assigning an identical value
                        // makes no change and no UpdateDictionary call.
                        if (value.FileName != _collection[key].FileName ||
                            valueCustomFieldId != customFieldId || valueName != name ||
                            value.UpdateAfterExport != _collection[key].UpdateAfterExport)
                        {
                            // Updates the existing TypeCodingLib in place, and mutates an existing
                            // link object rather than replacing it, so code holding these objects
                            // sees the new values.
                            _collection[key].FileName = value.FileName;
                            if (value.LinkSigmaField == null)
                                _collection[key].LinkSigmaField = null;
                            else if (_collection[key].LinkSigmaField == null)
                                _collection[key].LinkSigmaField = new SigmaTypeCoding.LinkSigmaField(valueCustomFieldId, valueName);
                            else
                            {
                                _collection[key].LinkSigmaField.CustomFieldId = valueCustomFieldId;
                                _collection[key].LinkSigmaField.Name = valueName;
                            }
                            _collection[key].UpdateAfterExport = value.UpdateAfterExport;
                            somethingChanged = true;
                        }
                    }
                }
                else if (_collection != null && _collection.ContainsKey(key))
                {
                    _collection.Remove(key);
                    somethingChanged = true;
                }

                if (somethingChanged)
                {
                    // The owner is handed the whole collection for the type-coding libraries
                    // field.
                    _owner.UpdateDictionary(ExtensibleStorageField.esfTypeCodingLibs, this);
                }
            }
        }

        /// <summary>
        /// Returns the live dictionary, or null. Edits made through it do not trigger the
        /// UpdateDictionary call that the indexer makes.
        /// </summary>
        public IDictionary<string, TypeCodingLib> Collection
        {
            get
            {
                return _collection;
            }
        }

        /// <summary>
        /// True as soon as any entry has UpdateAfterExport set; false for a null or empty
        /// collection.
        /// </summary>
        public bool AnySelected
        {
            get
            {
                if (_collection != null)
                {
                    foreach (var item in _collection)
                    {
                        if (item.Value.UpdateAfterExport)
                            return true;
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
                    return 0;
                return _collection.Count;
            }
        }

        /// <summary>
        /// Finds an entry by file name, ignoring case under the invariant culture. Returns the
        /// first match in dictionary enumeration order, or null.
        /// </summary>
        public string GetKeyForValue(string value)
        {
            if (_collection != null)
            {
                foreach (var item in _collection)
                {
                    if (String.Compare(item.Value.FileName, value, StringComparison.InvariantCultureIgnoreCase) == 0)
                        return item.Key;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns one more than the largest key parsed as an integer. Keys "0" and "3" give "4",
        /// and an empty collection gives "0". A key that is not an integer string makes int.Parse
        /// throw.
        /// </summary>
        public string UniqueKey
        {
            get
            {
                if (_collection == null)
                    return "0";

                int maxValue = -1;
                foreach (var item in _collection)
                {
                    int newValue = int.Parse(item.Key);
                    if (newValue > maxValue)
                        maxValue = newValue;
                }
                maxValue++;
                return maxValue.ToString();
            }
        }

        /// <summary>
        /// Splits each entry into four dictionaries that share its key, then writes each one to the
        /// entity field named by the owner's TypeCodingLibsFieldName for that sub-field.
        /// </summary>
        public void Update(Schema schema, Entity entity)
        {
            IDictionary<string, string> fileNameCollection = new Dictionary<string, string>();
            IDictionary<string, string> linkFieldCustomFieldIdCollection = new Dictionary<string, string>();
            IDictionary<string, string> linkFieldNameCollection = new Dictionary<string, string>();
            IDictionary<string, bool> updateAfterExportCollection = new Dictionary<string, bool>();

            if (_collection != null)
            {
                foreach (var item in _collection)
                {
                    fileNameCollection.Add(item.Key, item.Value.FileName);
                    // A link with an empty name is not stored at all.
                    if (item.Value.LinkSigmaField != null && !string.IsNullOrEmpty(item.Value.LinkSigmaField.Name))
                    {
                        if (item.Value.LinkSigmaField.IsCustomField)
                        {
                            linkFieldCustomFieldIdCollection.Add(item.Key, item.Value.LinkSigmaField.CustomFieldId);
                            // The name is written only when it differs from the id, since the
                            // constructor falls back to the id when no name is found.
                            if (item.Value.LinkSigmaField.Name != item.Value.LinkSigmaField.CustomFieldId)
                                linkFieldNameCollection.Add(item.Key, item.Value.LinkSigmaField.Name);
                        }
                        else
                            linkFieldNameCollection.Add(item.Key, item.Value.LinkSigmaField.Name);
                    }
                    // Only true flags are stored. When read back by the constructor with a flag
                    // dictionary, a missing key becomes false.
                    if (item.Value.UpdateAfterExport)
                        updateAfterExportCollection.Add(item.Key, item.Value.UpdateAfterExport);
                }
            }

            Field fieldFileName = schema.GetField(_owner.TypeCodingLibsFieldName(ExtensibleStorageSubField.essfFileName));
            // An empty dictionary clears the field instead of storing an empty map, so no earlier
            // value remains on the entity.
            if (fileNameCollection.Count > 0)
                entity.Set<IDictionary<string, string>>(fieldFileName, fileNameCollection);
            else
                entity.Clear(fieldFileName);

            Field fieldLinkFieldCustomFieldId = schema.GetField(_owner.TypeCodingLibsFieldName(ExtensibleStorageSubField.essfLinkCustomFieldId));
            if (linkFieldCustomFieldIdCollection.Count > 0)
                entity.Set<IDictionary<string, string>>(fieldLinkFieldCustomFieldId, linkFieldCustomFieldIdCollection);
            else
                entity.Clear(fieldLinkFieldCustomFieldId);

            Field fieldLinkFieldName = schema.GetField(_owner.TypeCodingLibsFieldName(ExtensibleStorageSubField.essfLinkFieldName));
            if (linkFieldNameCollection.Count > 0)
                entity.Set<IDictionary<string, string>>(fieldLinkFieldName, linkFieldNameCollection);
            else
                entity.Clear(fieldLinkFieldName);

            Field fieldUpdateAfterExport = schema.GetField(_owner.TypeCodingLibsFieldName(ExtensibleStorageSubField.essfUpdateAfterExport));
            if (updateAfterExportCollection.Count > 0)
                entity.Set<IDictionary<string, bool>>(fieldUpdateAfterExport, updateAfterExportCollection);
            else
                entity.Clear(fieldUpdateAfterExport);
        }
    }

    /// <summary>
    /// A plain holder for one library entry. The collection's indexer changes its properties in
    /// place.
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
