// Stand-in for the Revit API (Autodesk.Revit.DB.ExtensibleStorage): schemas registered for the
// session, and entities that hold a value per field and are stored on elements.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    public enum AccessLevel { Public = 0, Vendor, Application }

    public class Field
    {
        internal Field(Schema schema, string name, Type valueType, Type keyType)
        {
            Schema = schema;
            FieldName = name;
            ValueType = valueType;
            KeyType = keyType;
        }

        public Schema Schema { get; }
        public string FieldName { get; }
        public Type ValueType { get; }
        public Type KeyType { get; }
        public string Documentation { get; internal set; } = "";
    }

    public class FieldBuilder
    {
        private readonly FieldData _data;
        internal FieldBuilder(FieldData data) { _data = data; }
        public FieldBuilder SetDocumentation(string documentation) { _data.Documentation = documentation; return this; }
    }

    internal class FieldData
    {
        internal string Name, Documentation = "";
        internal Type ValueType, KeyType;
    }

    public class SchemaBuilder
    {
        private readonly Guid _guid;
        private readonly List<FieldData> _fields = new List<FieldData>();
        private string _name = "";

        public SchemaBuilder(Guid guid) { _guid = guid; }

        public SchemaBuilder SetSchemaName(string name) { _name = name; return this; }
        public SchemaBuilder SetReadAccessLevel(AccessLevel level) => this;
        public SchemaBuilder SetWriteAccessLevel(AccessLevel level) => this;
        public SchemaBuilder SetVendorId(string vendorId) => this;
        public FieldBuilder AddSimpleField(string name, Type type) => Add(name, type, null);
        public FieldBuilder AddMapField(string name, Type keyType, Type valueType) => Add(name, valueType, keyType);

        private FieldBuilder Add(string name, Type valueType, Type keyType)
        {
            var data = new FieldData { Name = name, ValueType = valueType, KeyType = keyType };
            _fields.Add(data);
            return new FieldBuilder(data);
        }

        /// <summary>Registers the schema for the session; a GUID already registered returns that schema.</summary>
        public Schema Finish()
        {
            var existing = Schema.Lookup(_guid);
            if (existing != null) return existing;
            var schema = new Schema(_guid, _name);
            foreach (var f in _fields) schema.Fields.Add(new Field(schema, f.Name, f.ValueType, f.KeyType) { Documentation = f.Documentation });
            Schema.Register(schema);
            return schema;
        }
    }

    public class Schema : IDisposable
    {
        private static readonly Dictionary<Guid, Schema> Registered = new Dictionary<Guid, Schema>();
        internal readonly List<Field> Fields = new List<Field>();

        internal Schema(Guid guid, string name)
        {
            GUID = guid;
            SchemaName = name;
        }

        public Guid GUID { get; }
        public string SchemaName { get; }
        public bool IsValidObject { get; private set; } = true;

        public Field GetField(string name) => Fields.FirstOrDefault(f => f.FieldName == name);
        public IList<Field> ListFields() => Fields.ToList();

        public static Schema Lookup(Guid guid) { lock (Registered) return Registered.TryGetValue(guid, out var s) ? s : null; }
        public static IList<Schema> ListSchemas() { lock (Registered) return Registered.Values.ToList(); }
        internal static void Register(Schema schema) { lock (Registered) Registered[schema.GUID] = schema; }
        internal static void Erase(Schema schema) { lock (Registered) Registered.Remove(schema.GUID); schema.IsValidObject = false; }

        public void Dispose() { }
    }

    public class Entity
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public Entity() { }
        public Entity(Schema schema) { Schema = schema; }
        public Entity(Guid schemaGuid) : this(Schema.Lookup(schemaGuid)) { }

        public Schema Schema { get; private set; }
        public bool IsValid() => Schema != null;

        public T Get<T>(Field field) => Get<T>(field.FieldName);
        public T Get<T>(string fieldName)
        {
            var field = Schema?.GetField(fieldName) ?? throw new ArgumentException($"The field \"{fieldName}\" is not in the schema.");
            if (_values.TryGetValue(fieldName, out var value)) return (T)value;
            if (field.KeyType != null) return (T)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(field.KeyType, field.ValueType));
            return default(T);
        }

        public void Set<T>(Field field, T value) => Set(field.FieldName, value);
        public void Set<T>(string fieldName, T value)
        {
            var field = Schema?.GetField(fieldName) ?? throw new ArgumentException($"The field \"{fieldName}\" is not in the schema.");
            if (field.KeyType == null && typeof(T) != field.ValueType)
                throw new ArgumentException($"The field \"{fieldName}\" holds {field.ValueType.Name}, not {typeof(T).Name}.");
            _values[fieldName] = value is System.Collections.IDictionary map && field.KeyType != null ? CopyMap(map, field) : value;
        }

        public void Clear(Field field) => _values.Remove(field.FieldName);
        public void Clear(string fieldName) => _values.Remove(fieldName);

        private static object CopyMap(System.Collections.IDictionary map, Field field)
        {
            var copy = (System.Collections.IDictionary)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(field.KeyType, field.ValueType));
            foreach (System.Collections.DictionaryEntry entry in map) copy[entry.Key] = entry.Value;
            return copy;
        }

        internal Entity Copy()
        {
            var copy = new Entity(Schema);
            foreach (var pair in _values) copy._values[pair.Key] = pair.Value;
            return copy;
        }
    }
}
