// Stand-in for the Revit API (Autodesk.Revit.DB.ExtensibleStorage): schemas registered for the
// session, and entities that hold a value per field and are stored on elements.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    public enum AccessLevel { Public = 0 }

    public class Field
    {
        internal Field(string name, Type valueType, Type keyType)
        {
            FieldName = name;
            ValueType = valueType;
            KeyType = keyType;
        }

        internal string FieldName { get; }
        internal Type ValueType { get; }
        internal Type KeyType { get; }
    }

    /// <summary>A field's documentation is for the schema's readers; the stand-in keeps none.</summary>
    public class FieldBuilder
    {
        public FieldBuilder SetDocumentation(string documentation) => this;
    }

    public class SchemaBuilder
    {
        private readonly Guid _guid;
        private readonly List<Field> _fields = new List<Field>();

        public SchemaBuilder(Guid guid) { _guid = guid; }

        /// <summary>
        /// The name and access levels are not recorded, so Finish never requires a name and reads
        /// and writes are never restricted; Revit requires a schema name and enforces read and
        /// write access by vendor or application unless the level is Public.
        /// </summary>
        public SchemaBuilder SetSchemaName(string name) => this;
        public SchemaBuilder SetReadAccessLevel(AccessLevel level) => this;
        public SchemaBuilder SetWriteAccessLevel(AccessLevel level) => this;
        /// <summary>
        /// Revit requires a spec or unit type on a double, XYZ or UV field before Finish; this stub
        /// has no such setting and takes any type.
        /// </summary>
        public FieldBuilder AddSimpleField(string name, Type type) => Add(new Field(name, type, null));
        public FieldBuilder AddMapField(string name, Type keyType, Type valueType) => Add(new Field(name, valueType, keyType));

        private FieldBuilder Add(Field field)
        {
            _fields.Add(field);
            return new FieldBuilder();
        }

        /// <summary>Registers the schema for the session; a GUID already registered returns that schema.</summary>
        public Schema Finish() => Schema.Lookup(_guid) ?? Schema.Register(new Schema(_guid, _fields));
    }

    public class Schema : IDisposable
    {
        private static readonly Dictionary<Guid, Schema> Registered = new Dictionary<Guid, Schema>();
        private readonly List<Field> _fields;

        internal Schema(Guid guid, List<Field> fields)
        {
            GUID = guid;
            _fields = fields;
        }

        internal Guid GUID { get; }

        public Field GetField(string name) => _fields.FirstOrDefault(f => f.FieldName == name);

        public static Schema Lookup(Guid guid) { lock (Registered) return Registered.TryGetValue(guid, out var s) ? s : null; }
        internal static Schema Register(Schema schema) { lock (Registered) Registered[schema.GUID] = schema; return schema; }
        internal static void Erase(Schema schema) { lock (Registered) Registered.Remove(schema.GUID); }

        public void Dispose() { }
    }

    public class Entity
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        /// <summary>The entity of an element that holds none of the schema: it has no schema.</summary>
        internal Entity() { }
        public Entity(Schema schema) { Schema = schema; }

        public Schema Schema { get; }

        public T Get<T>(Field field)
        {
            Check(field);
            if (_values.TryGetValue(field.FieldName, out var value)) return (T)value;
            if (field.KeyType != null) return (T)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(field.KeyType, field.ValueType));
            return default(T);
        }

        public void Set<T>(Field field, T value)
        {
            Check(field);
            if (field.KeyType == null && typeof(T) != field.ValueType)
                throw new ArgumentException($"The field \"{field.FieldName}\" holds {field.ValueType.Name}, not {typeof(T).Name}.");
            _values[field.FieldName] = value is System.Collections.IDictionary map && field.KeyType != null ? CopyMap(map, field) : value;
        }

        public void Clear(Field field) => _values.Remove(field.FieldName);

        private void Check(Field field)
        {
            if (Schema?.GetField(field.FieldName) != field) throw new ArgumentException($"The field \"{field.FieldName}\" is not in the schema.");
        }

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
