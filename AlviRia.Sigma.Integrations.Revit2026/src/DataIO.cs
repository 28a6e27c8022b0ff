/*
 * Stores Sigma project settings in Revit extensible storage on the document's ProjectInformation
 * element and keeps an in-memory copy of each value. SigmaExtensibleStorage builds the current
 * schema in its constructor. SetDocument binds a document and loads the stored entity. Data found
 * under an older schema id is migrated: it is read into memory, that schema is erased, and
 * everything is rewritten under the current one. Each property setter skips unchanged values and
 * otherwise writes only its own field, in its own transaction, through UpdateEntity.
 * TypeCodingLibCollection holds the type coding libraries under numeric string keys; it is rebuilt
 * from four parallel map fields (or one older map) and flattened back into them on each change.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using AlviRia.Sigma.Data;
using AlviRia.Sigma.Integrations.Revit2026.SigmaTypeCoding;

namespace AlviRia.Sigma.Integrations.Revit2026;

/// <summary>
/// Selects a stored setting, and FieldName maps each member to its schema field name.
/// esfTypeCodingLibs has no simple field in the current schema. It routes writes to the
/// collection's map fields, prefixes their names, and names the single map read from older data.
/// </summary>
public enum ExtensibleStorageField {
    esfGuid = 1,
    esfConfigPath = 2,
    esfConfigXML = 3,
    esfFilename = 4,
    esfDashboardActive = 5,
    esfTypeCodingLibs,
    esfHideElements,
    esfReflectInTreeview,
    esfUpdateFromLibrary
}

/// <summary>
/// Suffixes for the four map fields that hold the type coding libraries. All four use the
/// collection's keys, so one library's data is spread over the maps under the same key.
/// </summary>
internal enum ExtensibleStorageSubField {
    essfFileName = 1,
    essfLinkCustomFieldId,
    essfLinkFieldName,
    essfUpdateAfterExport
}

public class SigmaExtensibleStorage {
    /// <summary>
    /// Document bound by SetDocument. Every transaction and every ProjectInformation read uses it,
    /// so writing setters depend on it being set.
    /// </summary>
    private Document? _doc;

    /// <summary>
    /// Current schema, built once in the constructor; every write targets it.
    /// </summary>
    private readonly Schema _schema;

    /// <summary>
    /// Entity last read from or written to ProjectInformation. UpdateEntity replaces it with a
    /// fresh one when it is missing or has no schema.
    /// </summary>
    private Entity? _entity;
    /// <summary>
    /// Makes UpdateEntity return without writing while LoadExtensibleStorage runs.
    /// </summary>
    private bool _rebuildingSchema;
    /// <summary>
    /// Wraps the guid in braces, the same text as Guid.ToString("B").
    /// </summary>
    public string GuidAsString => $"{{{_guid}}}";

    /// <summary>
    /// Serialized export configuration, cached so SaveConfig can skip the write when the XML is
    /// unchanged.
    /// </summary>
    private string? _configXML;
    /// <summary>
    /// An equal value does nothing. Any other value is written at once, and null or empty clears
    /// the stored field.
    /// </summary>
    public string? ConfigPath {
        get => _configPath;
        set {
            if (value == _configPath) return;
            _configPath = value;
            UpdateString(ExtensibleStorageField.esfConfigPath, _configPath);
        }
    }

    /// <summary>
    /// Fills config from the cached XML. No XML means factory settings. XML that fails to
    /// deserialize is dropped from the cache and factory settings are used instead.
    /// </summary>
    public void LoadConfig(ExportConfiguration.ExportConfiguration config) {
        if (_configXML == null || _configXML.Length <= 0) {
            ImportExportFormUtils.LoadFactorySettings(config, _doc);
            return;
        }

        using var reader = new StringReader(_configXML);

        try {
            var typeConfig = new XmlSerializer(typeof(ExternalDataProvider));
            // A result that is not an ExternalDataProvider leaves config unchanged.
            if (typeConfig.Deserialize(reader) is ExternalDataProvider provider) {
                config.LoadFromProvider(provider, _doc);
            }
        }
        catch {
            // Only the in-memory copy is dropped. The stored field keeps its text until a later
            // SaveConfig writes new XML.
            _configXML = null;
            ImportExportFormUtils.LoadFactorySettings(config, _doc);
        }
    }

    /// <summary>
    /// Serializes config through an ExternalDataProvider and writes the XML only when the text
    /// differs from the cached copy. Repeated saves of the same settings therefore open no
    /// transaction.
    /// </summary>
    public void SaveConfig(ExportConfiguration.ExportConfiguration config) {
        var sb = new StringBuilder();
        using var writer = new StringWriter(sb);
        var provider = new ExternalDataProvider();
        config.SaveForProvider(provider);
        var typeConfig = new XmlSerializer(typeof(ExternalDataProvider));
        typeConfig.Serialize(writer, provider);
        var text = sb.ToString();

        if (text == _configXML) return;
        _configXML = text;
        UpdateString(ExtensibleStorageField.esfConfigXML, _configXML);
    }

    /// <summary>
    /// Backing value for ConfigPath, loaded by GetEntity and written by ConstructExtensibleStorage.
    /// </summary>
    private string? _configPath;

    /// <summary>
    /// The getter adds .sig when the stored name has no extension: "Model" reads as "Model.sig",
    /// "Model.xyz" stays as it is, and null reads as ".sig". The setter stores the raw value, so
    /// the added extension is never written.
    /// </summary>
    public string Filename {
        get => string.IsNullOrEmpty(Path.GetExtension(_filename)) ? $"{_filename}.sig" : _filename!;
        set {
            if (value == _filename) return;

            _filename = value;
            UpdateString(ExtensibleStorageField.esfFilename, _filename);
        }
    }

    /// <summary>
    /// Like the other bool settings, only true is stored; setting false clears the field.
    /// </summary>
    public bool DashboardActive {
        get => _dashboardActive;
        set {
            if (value == _dashboardActive) return;

            _dashboardActive = value;
            UpdateBool(ExtensibleStorageField.esfDashboardActive, _dashboardActive);
        }
    }

    /// <summary>
    /// Null until GetEntity loads or creates the collection. Changes made through its indexer are
    /// written back through UpdateDictionary.
    /// </summary>
    public TypeCodingLibCollection? TypeCodingLibs => _typeCodingLibs;

    public bool HideElements {
        get => _hideElements;
        set {
            if (value == _hideElements) return;

            _hideElements = value;
            UpdateBool(ExtensibleStorageField.esfHideElements, _hideElements);
        }
    }

    public bool ReflectInTreeview {
        get => _reflectInTreeview;
        set {
            if (value == _reflectInTreeview) return;

            _reflectInTreeview = value;
            UpdateBool(ExtensibleStorageField.esfReflectInTreeview, _reflectInTreeview);
        }
    }

    /// <summary>
    /// Stored as an int field: True as 1, any other defined value as -1, and Undefined clears the
    /// field.
    /// </summary>
    public TristateBool UpdateFromLibrary {
        get => _updateFromLibrary;
        set {
            if (value == _updateFromLibrary) return;

            _updateFromLibrary = value;
            UpdateTristateBool(ExtensibleStorageField.esfUpdateFromLibrary, _updateFromLibrary);
        }
    }

    /// <summary>
    /// Builds the schema under schemaGuid with public read and write access. Simple fields hold the
    /// guid, configuration, file name and flags. The type coding libraries use four string-keyed
    /// maps named by TypeCodingLibsFieldName. UpdateFromLibrary is an int field, which carries the
    /// tristate value.
    /// </summary>
    public SigmaExtensibleStorage() {
        var schemaBuilder = new SchemaBuilder(schemaGuid);
        schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
        schemaBuilder.SetWriteAccessLevel(AccessLevel.Public);
        schemaBuilder.SetSchemaName("Sigma");
        schemaBuilder.AddSimpleField(FieldName(ExtensibleStorageField.esfGuid), typeof(Guid))
            .SetDocumentation("Unique identification.");
        schemaBuilder.AddSimpleField(FieldName(ExtensibleStorageField.esfConfigXML), typeof(string))
            .SetDocumentation("Configuration XML.");
        schemaBuilder.AddSimpleField(FieldName(ExtensibleStorageField.esfConfigPath), typeof(string))
            .SetDocumentation("The location of stored configurations.");
        schemaBuilder.AddSimpleField(FieldName(ExtensibleStorageField.esfFilename), typeof(string))
            .SetDocumentation("The location of the 5D model.");
        schemaBuilder.AddSimpleField(FieldName(ExtensibleStorageField.esfDashboardActive), typeof(bool))
            .SetDocumentation("The state of the dashboard.");
        schemaBuilder.AddMapField(TypeCodingLibsFieldName(ExtensibleStorageSubField.essfFileName), typeof(string), typeof(string))
            .SetDocumentation("Location of the 5D type coding libraries.");
        schemaBuilder.AddMapField(TypeCodingLibsFieldName(ExtensibleStorageSubField.essfLinkCustomFieldId), typeof(string), typeof(string))
            .SetDocumentation("List of Custom Field Ids.");
        schemaBuilder.AddMapField(TypeCodingLibsFieldName(ExtensibleStorageSubField.essfLinkFieldName), typeof(string), typeof(string))
            .SetDocumentation("Names of Link Fields.");
        schemaBuilder.AddMapField(TypeCodingLibsFieldName(ExtensibleStorageSubField.essfUpdateAfterExport), typeof(string), typeof(bool))
            .SetDocumentation("Update status of the 5D type coding libraries.");
        schemaBuilder.AddSimpleField(FieldName(ExtensibleStorageField.esfHideElements), typeof(bool))
            .SetDocumentation("Hide type coded elements.");
        schemaBuilder.AddSimpleField(FieldName(ExtensibleStorageField.esfReflectInTreeview), typeof(bool))
            .SetDocumentation("Reflect link in the treeview.");
        schemaBuilder.AddSimpleField(FieldName(ExtensibleStorageField.esfUpdateFromLibrary), typeof(int))
            .SetDocumentation("Update project from libraries when refreshing.");
        _schema = schemaBuilder.Finish();
    }

    /// <summary>
    /// Earlier schema ids. When the document holds no entity of the current schema, GetEntity tries
    /// each in order, and the first one found is migrated.
    /// </summary>
    private readonly Guid[] oldschemaGuid = { new("7BA0F3AE-91A3-4858-8ABC-600D804D98D5") };
    private readonly Guid schemaGuid = new("F058C688-982F-4958-8C2B-E1CB75163D35");
    /// <summary>
    /// Random until GetEntity replaces it with a stored guid or a new one.
    /// </summary>
    private Guid _guid = Guid.NewGuid();
    private string? _filename;
    private bool _dashboardActive;
    private TypeCodingLibCollection? _typeCodingLibs;
    private bool _hideElements;
    private bool _reflectInTreeview;
    private TristateBool _updateFromLibrary;

    /// <summary>
    /// Migrates one older schema and returns false when no schema with that id is registered.
    /// Otherwise, in one transaction, it reads the values into the fields via GetEntity, erases the
    /// schema with all its entities, and returns true. A failure rolls back and rethrows. The
    /// finally block resets _rebuildingSchema even on error.
    /// </summary>
    private bool LoadExtensibleStorage(Guid guid, Document doc) {
        var result = false;
        try {
            _rebuildingSchema = true;
            var schema = Schema.Lookup(guid);
            if (schema != null) {
                // save settings in 2 step, replacing the schema
                var tra = new Transaction(_doc, "Load Extensible Storage");
                tra.Start();
                try {
                    GetEntity(schema, false, doc); // reads and stores settings
                    // Erasing comes only after the values are in memory;
                    // ConstructExtensibleStorage later writes them under the current schema.
                    doc.EraseSchemaAndAllEntities(schema);
                    tra.Commit();
                    schema.Dispose();
                    result = true;
                }
                catch (Exception) {
                    tra.RollBack();
                    throw;
                }
            }
        }
        finally {
            _rebuildingSchema = false;
        }

        return result;
    }

    /// <summary>
    /// Writes every cached value into a fresh entity of the current schema in a single transaction.
    /// Strings are set only when non-empty, bools only when true and UpdateFromLibrary only when
    /// defined, so absent values leave fields unset, as UpdateEntity does field by field.
    /// </summary>
    private void ConstructExtensibleStorage() {
        var tra = new Transaction(_doc, "Construct Extensible Storage");
        tra.Start();
        try {
            _entity = new Entity(_schema);

            var field = _schema.GetField(FieldName(ExtensibleStorageField.esfGuid));
            _entity.Set(field, _guid);
            if (!string.IsNullOrEmpty(_configPath)) {
                field = _schema.GetField(FieldName(ExtensibleStorageField.esfConfigPath));
                _entity.Set(field, _configPath);
            }

            if (!string.IsNullOrEmpty(_configXML)) {
                field = _schema.GetField(FieldName(ExtensibleStorageField.esfConfigXML));
                _entity.Set(field, _configXML);
            }

            if (!string.IsNullOrEmpty(_filename)) {
                field = _schema.GetField(FieldName(ExtensibleStorageField.esfFilename));
                _entity.Set(field, _filename);
            }

            if (_dashboardActive) {
                field = _schema.GetField(FieldName(ExtensibleStorageField.esfDashboardActive));
                _entity.Set(field, true);
            }

            // The collection writes its own four map fields into the entity.
            if (_typeCodingLibs?.Collection != null) _typeCodingLibs.Update(_schema, _entity);

            if (_hideElements) {
                field = _schema.GetField(FieldName(ExtensibleStorageField.esfHideElements));
                _entity.Set(field, true);
            }

            if (_reflectInTreeview) {
                field = _schema.GetField(FieldName(ExtensibleStorageField.esfReflectInTreeview));
                _entity.Set(field, true);
            }

            if (_updateFromLibrary != TristateBool.Undefined) {
                field = _schema.GetField(FieldName(ExtensibleStorageField.esfUpdateFromLibrary));
                _entity.Set(field, (int)_updateFromLibrary);
            }

            // SetEntity replaces any entity of this schema already on ProjectInformation.
            _doc!.ProjectInformation.SetEntity(_entity);
            tra.Commit();
        }
        catch (Exception) {
            tra.RollBack();
            throw;
        }
    }

    /// <summary>
    /// Reads the entity of schema from ProjectInformation into the cached fields and returns true
    /// when _guid did not come from storage. With a stored guid field the result is false. With an
    /// entity but no guid field, a new guid is made when newGuid is true, and the result equals
    /// newGuid. Without an entity and with newGuid true, an older schema is migrated or defaults
    /// are set, and the result is true. With newGuid false nothing changes and the result is false.
    /// </summary>
    private bool GetEntity(Schema schema, bool newGuid, Document doc) {
        _entity = _doc!.ProjectInformation.GetEntity(schema);

        if (_entity?.Schema != null) {
            var field = schema.GetField(FieldName(ExtensibleStorageField.esfGuid));
            if (field != null) {
                _guid = _entity.Get<Guid>(field);
                newGuid = false;
            }
            else if (newGuid) {
                _guid = Guid.NewGuid();
            }

            _configPath = GetFieldValue<string>(schema, ExtensibleStorageField.esfConfigPath);
            _configXML = GetFieldValue<string>(schema, ExtensibleStorageField.esfConfigXML);
            _filename = GetFieldValue<string>(schema, ExtensibleStorageField.esfFilename);
            _dashboardActive = GetFieldValue<bool>(schema, ExtensibleStorageField.esfDashboardActive);

            // Current format: four maps under the same keys. If reading them throws, the single
            // TypeCodingLibs map is read instead; there a "[-]" prefix on a file name marks a
            // library not updated after export.
            try {
                _typeCodingLibs = new TypeCodingLibCollection(this,
                    _entity.Get<IDictionary<string, string>>(
                        schema.GetField(TypeCodingLibsFieldName(ExtensibleStorageSubField.essfFileName))),
                    _entity.Get<IDictionary<string, string>>(
                        schema.GetField(TypeCodingLibsFieldName(ExtensibleStorageSubField.essfLinkCustomFieldId))),
                    _entity.Get<IDictionary<string, string>>(
                        schema.GetField(TypeCodingLibsFieldName(ExtensibleStorageSubField.essfLinkFieldName))),
                    _entity.Get<IDictionary<string, bool>>(
                        schema.GetField(TypeCodingLibsFieldName(ExtensibleStorageSubField.essfUpdateAfterExport))));
            }
            catch (Exception) {
                _typeCodingLibs = new TypeCodingLibCollection(this,
                    _entity.Get<IDictionary<string, string>>(
                        schema.GetField(FieldName(ExtensibleStorageField.esfTypeCodingLibs))));
            }

            _hideElements = GetFieldValue<bool>(schema, ExtensibleStorageField.esfHideElements);
            _reflectInTreeview = GetFieldValue<bool>(schema, ExtensibleStorageField.esfReflectInTreeview);

            field = schema.GetField(FieldName(ExtensibleStorageField.esfUpdateFromLibrary));
            // A missing field reads as Undefined; otherwise the stored int is cast back to the
            // enum.
            _updateFromLibrary = field != null ? (TristateBool)_entity.Get<int>(field) : TristateBool.Undefined;
        }
        else if (newGuid) {
            var oldData = false;
            foreach (var curschemaGuid in oldschemaGuid) {
                if (LoadExtensibleStorage(curschemaGuid, doc)) {
                    oldData = true;
                    break;
                }
            }

            // The entity is reset to the current schema before anything is written.
            _entity = new Entity(_schema);
            if (oldData) {
                // LoadExtensibleStorage has already loaded the old values into the fields; this
                // rewrites them all under the current schema.
                ConstructExtensibleStorage();
            }
            else {
                // No data under any schema, so defaults are set for a new document. The
                // ReflectInTreeview assignment below then writes true to storage at once, because
                // its cached value was just set to false.
                _guid = Guid.NewGuid();
                _configXML = null;
                _filename = null;
                _dashboardActive = false;
                _typeCodingLibs = new TypeCodingLibCollection(this);
                _hideElements = false;
                _reflectInTreeview = false;
                _updateFromLibrary = TristateBool.Undefined;
                ReflectInTreeview = true;
            }
        }

        return newGuid;
    }

    /// <summary>
    /// Returns default(T) when the schema lacks the field, for example false for a bool or null for
    /// a string read from an older schema. Needs _entity to have been read first.
    /// </summary>
    private T? GetFieldValue<T>(Schema schema, ExtensibleStorageField fieldtype) {
        var field = schema.GetField(FieldName(fieldtype));

        return field != null ? _entity!.Get<T>(field) : default;
    }

    /// <summary>
    /// Binds doc and reloads settings via GetEntity only when the caller's guid differs from the
    /// cached one. If that yields a guid not read from storage, the guid is written to its field.
    /// Returns the guid now in use. For example, a first call with Guid.Empty reloads, while
    /// passing the returned guid back later skips the reload.
    /// </summary>
    public Guid SetDocument(Guid guid, Document doc) {
        if (!ReferenceEquals(doc, _doc)) _doc = doc;
        if (guid != _guid && GetEntity(_schema, true, doc)) UpdateGuid(ExtensibleStorageField.esfGuid, _guid);

        return _guid;
    }

    /// <summary>
    /// Members without a name here give null.
    /// </summary>
    private string? FieldName(ExtensibleStorageField field) {
        return field switch {
            ExtensibleStorageField.esfGuid => "Guid",
            ExtensibleStorageField.esfConfigPath => "ConfigPath",
            ExtensibleStorageField.esfConfigXML => "ConfigXML",
            ExtensibleStorageField.esfFilename => "Filename",
            ExtensibleStorageField.esfDashboardActive => "DashboardActive",
            ExtensibleStorageField.esfTypeCodingLibs => "TypeCodingLibs",
            ExtensibleStorageField.esfHideElements => "HideElements",
            ExtensibleStorageField.esfReflectInTreeview => "ReflectInTreeview",
            ExtensibleStorageField.esfUpdateFromLibrary => "UpdateFromLibrary",
            _ => null
        };
    }

    /// <summary>
    /// Appends the suffix to the TypeCodingLibs name: essfFileName gives "TypeCodingLibsFileName",
    /// and an unlisted member gives just "TypeCodingLibs".
    /// </summary>
    internal string TypeCodingLibsFieldName(ExtensibleStorageSubField field) {
        string? sufix = null;
        switch (field) {
            case ExtensibleStorageSubField.essfFileName:
                sufix = "FileName";
                break;
            case ExtensibleStorageSubField.essfLinkCustomFieldId:
                sufix = "LinkCustomFieldId";
                break;
            case ExtensibleStorageSubField.essfLinkFieldName:
                sufix = "LinkFieldName";
                break;
            case ExtensibleStorageSubField.essfUpdateAfterExport:
                sufix = "UpdateAfterExport";
                break;
        }

        return $"{FieldName(ExtensibleStorageField.esfTypeCodingLibs)}{sufix}";
    }

    /// <summary>
    /// These wrappers pass one typed value to UpdateEntity and leave the other slots null or
    /// Guid.Empty.
    /// </summary>
    private void UpdateGuid(ExtensibleStorageField esField, Guid value) {
        UpdateEntity(esField, value, null, null, null);
    }

    private void UpdateString(ExtensibleStorageField esField, string value) {
        UpdateEntity(esField, Guid.Empty, value, null, null);
    }

    private void UpdateBool(ExtensibleStorageField esField, bool value) {
        UpdateEntity(esField, Guid.Empty, null, value, null);
    }

    /// <summary>
    /// Undefined maps to null, True to true, and any other value to false. UpdateEntity turns these
    /// into a cleared field, 1 or -1.
    /// </summary>
    private void UpdateTristateBool(ExtensibleStorageField esField, TristateBool value) {
        bool? bValue = null;
        if (value != TristateBool.Undefined) bValue = value == TristateBool.True;
        UpdateEntity(esField, Guid.Empty, null, bValue, null);
    }

    /// <summary>
    /// Called by the collection after a change; it rewrites all four map fields.
    /// </summary>
    internal void UpdateDictionary(ExtensibleStorageField esField, TypeCodingLibCollection value) {
        UpdateEntity(esField, Guid.Empty, null, null, value);
    }

    /// <summary>
    /// Writes one field in its own transaction and then stores the whole entity on
    /// ProjectInformation again. Fields already in the cached entity keep their values. It does
    /// nothing during migration, and errors roll back and rethrow.
    /// </summary>
    private void
        UpdateEntity(ExtensibleStorageField esField, Guid gValue, string? sValue, bool? bValue, TypeCodingLibCollection? cValue) {
        if (_rebuildingSchema) return;
        var tra = new Transaction(_doc, "Update Entity");
        tra.Start();
        try {
            // A loaded entity with no valid schema is replaced, so none of its values carry over
            // into the new one.
            if (_entity == null || _entity.Schema == null) _entity = new Entity(_schema);

            if (esField != ExtensibleStorageField.esfTypeCodingLibs) {
                var field = _schema.GetField(FieldName(esField));

                switch (esField) {
                    case ExtensibleStorageField.esfGuid:
                        _entity.Set(field, gValue);
                        break;
                    case ExtensibleStorageField.esfConfigPath:
                    case ExtensibleStorageField.esfConfigXML:
                    case ExtensibleStorageField.esfFilename:
                        // Null or empty clears the field instead of storing an empty value.
                        if (!string.IsNullOrEmpty(sValue))
                            _entity.Set(field, sValue);
                        else
                            _entity.Clear(field);
                        break;
                    case ExtensibleStorageField.esfDashboardActive:
                    case ExtensibleStorageField.esfHideElements:
                    case ExtensibleStorageField.esfReflectInTreeview:
                        // Only true is stored; false or null clears the field.
                        if (bValue != null && bValue.Value)
                            _entity.Set(field, true);
                        else
                            _entity.Clear(field);
                        break;
                    // The nullable bool from UpdateTristateBool becomes 1, -1 or a cleared field.
                    case ExtensibleStorageField.esfUpdateFromLibrary:
                        if (bValue != null)
                            if (bValue.Value)
                                _entity.Set(field, 1);
                            else
                                _entity.Set(field, -1);
                        else
                            _entity.Clear(field);
                        break;
                }
            }
            else {
                // This branch needs cValue. The collection writes its maps into the entity itself.
                cValue!.Update(_schema, _entity);
            }

            _doc!.ProjectInformation.SetEntity(_entity);
            tra.Commit();
        }
        catch (Exception) {
            tra.RollBack();
            throw;
        }
    }
}

/// <summary>
/// Keyed set of type coding libraries owned by one SigmaExtensibleStorage. _collection stays null
/// until a library is loaded or added, and the indexer setter persists every change through the
/// owner.
/// </summary>
public class TypeCodingLibCollection {
    private readonly SigmaExtensibleStorage _owner;
    private Dictionary<string, TypeCodingLib?>? _collection;

    /// <summary>
    /// Rebuilds the libraries from stored maps that share keys. A null file-name map leaves the
    /// collection null. When the update map is given, the two link maps are dereferenced as well,
    /// and a library with no update entry gets false.
    /// </summary>
    public TypeCodingLibCollection(SigmaExtensibleStorage owner, IDictionary<string, string>? collectionFileName,
        IDictionary<string, string>? collectionLinkCustomFieldId,
        IDictionary<string, string>? collectionLinkFieldName, IDictionary<string, bool>? collectionUpdateAfterExport) {
        _owner = owner;

        if (collectionFileName == null) return;

        _collection = new Dictionary<string, TypeCodingLib?>();
        foreach (var aScheme in collectionFileName) {
            var fileName = aScheme.Value;
            LinkSigmaField? linkField = null;
            var doTypeCoding = false;
            if (collectionUpdateAfterExport != null) {
                // With both maps, the link is a custom field with its name. With only the custom
                // id, the name is the id, because Update omits a name equal to the id; for
                // example, key "2" with id "C7" and no name gives a link named "C7". With only a
                // name, the link is a plain named link.
                if (collectionLinkCustomFieldId!.ContainsKey(aScheme.Key))
                    if (collectionLinkFieldName!.ContainsKey(aScheme.Key))
                        linkField = new LinkSigmaField(collectionLinkCustomFieldId[aScheme.Key],
                            collectionLinkFieldName[aScheme.Key]);
                    else
                        linkField = new LinkSigmaField(collectionLinkCustomFieldId[aScheme.Key],
                            collectionLinkCustomFieldId[aScheme.Key]);
                else if (collectionLinkFieldName!.ContainsKey(aScheme.Key))
                    linkField = new LinkSigmaField(collectionLinkFieldName[aScheme.Key]);

                if (collectionUpdateAfterExport.ContainsKey(aScheme.Key))
                    doTypeCoding = collectionUpdateAfterExport[aScheme.Key];
            }
            else {
                // Older single-map format: a "[-]" prefix is stripped and marks the library as not
                // updated after export, so "[-]lib.xml" gives "lib.xml" with false. Any other name
                // is flagged for update.
                if (fileName.Substring(0, 3) == "[-]")
                    fileName = fileName.Substring(3);
                else
                    doTypeCoding = true;
                if (Debugger.IsAttached && fileName.IndexOf(@"\jdo\", StringComparison.Ordinal) > 0)
                    fileName = fileName.Replace(@"\jdo\", @"\JaneDoe-Workspace\");
            }

            _collection.Add(aScheme.Key, new TypeCodingLib(fileName, linkField, doTypeCoding));
        }
    }

    /// <summary>
    /// Builds from the older single map only, so each entry's update flag comes from its name
    /// prefix.
    /// </summary>
    public TypeCodingLibCollection(SigmaExtensibleStorage owner, IDictionary<string, string>? collectionFileName)
        : this(owner, collectionFileName, null, null, null) {
    }

    /// <summary>
    /// Empty collection; the dictionary stays null until the indexer adds an entry.
    /// </summary>
    public TypeCodingLibCollection(SigmaExtensibleStorage owner)
        : this(owner, null, null, null, null) {
    }

    /// <summary>
    /// An unknown key or a null collection gives null.
    /// </summary>
    public TypeCodingLib? this[string key] {
        get => _collection != null && _collection.ContainsKey(key) ? _collection[key] : null;
        // A value with a file name is either added as a copy under a new key or used to update the
        // stored entry in place. The update happens when the file name, link id, link name or
        // update flag differ. A value with an empty file name removes the key. The owner writes
        // the maps only when something changed.
        set {
            var changed = false;
            if (!string.IsNullOrEmpty(value!.FileName)) {
                if (_collection == null) {
                    _collection = new Dictionary<string, TypeCodingLib?>();
                    changed = true;
                }

                if (!_collection.ContainsKey(key)) {
                    // A new link and a new TypeCodingLib are made, so the stored entry is a
                    // separate object from value.
                    LinkSigmaField? link = null;
                    if (value.LinkSigmaField != null) {
                        if (value.LinkSigmaField!.IsCustomField)
                            link = new LinkSigmaField(value.LinkSigmaField.CustomFieldId,
                                value.LinkSigmaField.Name);
                        else
                            link = new LinkSigmaField(value.LinkSigmaField.Name);
                    }

                    _collection.Add(key, new TypeCodingLib(value.FileName, link,
                        value.UpdateAfterExport));
                    changed = true;
                }
                else {
                    // Link id and name are compared by value, not by object: a stored link
                    // "C1"/"Code" and an incoming "C1"/"Code" count as unchanged.
                    string? linkCustomFieldId = null;
                    string? linkName = null;
                    if (_collection[key]!.LinkSigmaField != null) {
                        if (_collection[key]!.LinkSigmaField!.IsCustomField)
                            linkCustomFieldId = _collection[key]!.LinkSigmaField!.CustomFieldId;
                        linkName = _collection[key]!.LinkSigmaField!.Name;
                    }

                    string? customFieldId = null;
                    string? name = null;
                    if (value.LinkSigmaField != null) {
                        if (value.LinkSigmaField!.IsCustomField) customFieldId = value.LinkSigmaField!.CustomFieldId;
                        name = value.LinkSigmaField!.Name;
                    }

                    if (value.FileName != _collection[key]!.FileName || customFieldId != linkCustomFieldId ||
                        name != linkName ||
                        value.UpdateAfterExport != _collection[key]!.UpdateAfterExport) {
                        // A null incoming link clears the stored one. Otherwise the stored link is
                        // created, or edited in place when one exists.
                        _collection[key]!.FileName = value.FileName;
                        if (value.LinkSigmaField == null)
                            _collection[key]!.LinkSigmaField = null;
                        else if (_collection[key]!.LinkSigmaField == null)
                            _collection[key]!.LinkSigmaField = new LinkSigmaField(customFieldId, name);
                        else {
                            _collection[key]!.LinkSigmaField!.CustomFieldId = customFieldId;
                            _collection[key]!.LinkSigmaField!.Name = name;
                        }

                        _collection[key]!.UpdateAfterExport = value.UpdateAfterExport;
                        changed = true;
                    }
                }
            }
            else if (_collection != null && _collection.ContainsKey(key)) {
                _collection.Remove(key);
                changed = true;
            }

            if (changed) _owner.UpdateDictionary(ExtensibleStorageField.esfTypeCodingLibs, this);
        }
    }

    /// <summary>
    /// Returns the live dictionary; editing it directly does not call UpdateDictionary.
    /// </summary>
    public IDictionary<string, TypeCodingLib?>? Collection => _collection;

    /// <summary>
    /// True as soon as one library is flagged for update after export. False for a null or empty
    /// collection.
    /// </summary>
    public bool AnySelected {
        get {
            if (_collection != null)
                foreach (var aScheme in _collection)
                    if (aScheme.Value!.UpdateAfterExport)
                        return true;

            return false;
        }
    }

    public int Count => _collection == null ? 0 : _collection.Count;

    /// <summary>
    /// Returns the first key whose file name matches value ignoring case, or null.
    /// </summary>
    public string? GetKeyForValue(string value) {
        if (_collection != null) {
            foreach (var aScheme in _collection)
                if (string.Compare(aScheme.Value!.FileName, value, StringComparison.InvariantCultureIgnoreCase) == 0)
                    return aScheme.Key;
        }

        return null;
    }

    /// <summary>
    /// Keys are parsed as integers, and the next key is one above the highest: keys "0" and "3"
    /// give "4". A null or empty collection gives "0".
    /// </summary>
    public string UniqueKey {
        get {
            if (_collection == null) return "0";

            var highKey = -1;
            foreach (var aScheme in _collection) {
                var thisKey = int.Parse(aScheme.Key);
                if (thisKey > highKey) highKey = thisKey;
            }

            highKey++;
            return highKey.ToString();
        }
    }

    /// <summary>
    /// Flattens the libraries into four maps under the same keys and sets each on entity. File
    /// names are always written. Link data is written only when the link has a name, and update
    /// flags only when true, so a missing key reads back as false in the constructor.
    /// </summary>
    public void Update(Schema schema, Entity entity) {
        IDictionary<string, string> collectionFileName = new Dictionary<string, string>();
        IDictionary<string, string> collectionLinkCustomFieldId = new Dictionary<string, string>();
        IDictionary<string, string> collectionLinkFieldName = new Dictionary<string, string>();
        IDictionary<string, bool> collectionUpdateAfterExport = new Dictionary<string, bool>();

        if (_collection != null)
            foreach (var aScheme in _collection) {
                collectionFileName.Add(aScheme.Key, aScheme.Value!.FileName!);
                if (aScheme.Value!.LinkSigmaField != null && !string.IsNullOrEmpty(aScheme.Value!.LinkSigmaField!.Name)) {
                    if (aScheme.Value!.LinkSigmaField!.IsCustomField) {
                        // Custom links store the id, plus the name only when it differs from the
                        // id; the constructor restores a missing name from the id.
                        collectionLinkCustomFieldId.Add(aScheme.Key, aScheme.Value!.LinkSigmaField!.CustomFieldId!);
                        if (aScheme.Value!.LinkSigmaField!.Name != aScheme.Value!.LinkSigmaField!.CustomFieldId)
                            collectionLinkFieldName.Add(aScheme.Key, aScheme.Value!.LinkSigmaField!.Name);
                    }
                    else
                        collectionLinkFieldName.Add(aScheme.Key, aScheme.Value!.LinkSigmaField!.Name);
                }

                if (aScheme.Value!.UpdateAfterExport) collectionUpdateAfterExport.Add(aScheme.Key, true);
            }

        var field = schema.GetField(_owner.TypeCodingLibsFieldName(ExtensibleStorageSubField.essfFileName));
        // Empty maps are cleared rather than stored empty.
        if (collectionFileName.Count > 0)
            entity.Set(field, collectionFileName);
        else
            entity.Clear(field);

        field = schema.GetField(_owner.TypeCodingLibsFieldName(ExtensibleStorageSubField.essfLinkCustomFieldId));
        if (collectionLinkCustomFieldId.Count > 0)
            entity.Set(field, collectionLinkCustomFieldId);
        else
            entity.Clear(field);

        field = schema.GetField(_owner.TypeCodingLibsFieldName(ExtensibleStorageSubField.essfLinkFieldName));
        if (collectionLinkFieldName.Count > 0)
            entity.Set(field, collectionLinkFieldName);
        else
            entity.Clear(field);

        field = schema.GetField(_owner.TypeCodingLibsFieldName(ExtensibleStorageSubField.essfUpdateAfterExport));
        if (collectionUpdateAfterExport.Count > 0)
            entity.Set(field, collectionUpdateAfterExport);
        else
            entity.Clear(field);
    }
}
