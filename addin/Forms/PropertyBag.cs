/*
 * Feeds a WinForms PropertyGrid properties that exist only as PropertySpec entries, not as class
 * members. PropertyBag implements ICustomTypeDescriptor, so the grid gets one SpecDescriptor per
 * spec in Properties, in list order. Each descriptor turns reads into OnGetValue calls and writes
 * into OnSetValue calls, which a subclass overrides to supply and store the values. A spec's
 * Category becomes a CategoryAttribute and its EditorTypeName an EditorAttribute, and
 * ReadOnlyAttribute.Yes among its Attributes makes the property read-only. Most other descriptor
 * queries pass to TypeDescriptor for the bag itself.
 */
namespace Ralvavan.Windows.Forms
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;

    /// <summary>
    /// One property shown by a PropertyBag: its name, type, category and the attributes and editor
    /// the PropertyGrid uses for it.
    /// </summary>
    public class PropertySpec
    {
        /// <summary>
        /// The value type the descriptor reports to the grid; it is set only by the constructor.
        /// </summary>
        internal readonly Type Type;

        public PropertySpec(string name, Type type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; set; }
        public string Category { get; set; }
        /// <summary>
        /// Shown when OnGetValue leaves the value it is given unchanged.
        /// </summary>
        public object DefaultValue { get; set; }
        public Attribute[] Attributes { get; set; }
        public string EditorTypeName { get; set; }
    }

    /// <summary>
    /// The properties of a PropertyBag, in the order they were added.
    /// </summary>
    public class PropertySpecCollection : List<PropertySpec>
    {
        /// <summary>
        /// Compares names exactly and case-sensitively. The list accepts duplicates, so callers
        /// check this before adding.
        /// </summary>
        public bool Contains(string name) => this.Any(s => s.Name == name);
    }

    /// <summary>
    /// A dynamic data source for a PropertyGrid: it shows the PropertySpecs in Properties and asks
    /// OnGetValue/OnSetValue for their values.
    /// </summary>
    public class PropertyBag : ICustomTypeDescriptor
    {
        public PropertySpecCollection Properties { get; } = new PropertySpecCollection();

        /// <summary>
        /// Called on every read; e arrives with Value set to the spec's DefaultValue, and whatever
        /// the override leaves in e.Value is shown. The base does nothing, so without an override
        /// each property shows its default.
        /// </summary>
        protected virtual void OnGetValue(PropertySpecEventArgs e) { }
        /// <summary>
        /// Called on every write from the grid; the base discards the value, so a subclass must
        /// store it for later reads to see it.
        /// </summary>
        protected virtual void OnSetValue(PropertySpecEventArgs e) { }

        private class SpecDescriptor : PropertyDescriptor
        {
            private readonly PropertyBag _bag;
            private readonly PropertySpec _spec;

            public SpecDescriptor(PropertyBag bag, PropertySpec spec, Attribute[] attributes) : base(spec.Name, attributes)
            {
                _bag = bag;
                _spec = spec;
            }

            public override Type ComponentType => _bag.GetType();
            /// <summary>
            /// True exactly when the attributes built in GetProperties include
            /// ReadOnlyAttribute.Yes.
            /// </summary>
            public override bool IsReadOnly => Attributes.Matches(ReadOnlyAttribute.Yes);
            public override Type PropertyType => _spec.Type;
            public override bool CanResetValue(object component) => false;
            public override void ResetValue(object component) { }
            /// <summary>
            /// With no reset and no serialization, the grid never marks a value as changed from its
            /// default.
            /// </summary>
            public override bool ShouldSerializeValue(object component) => false;

            public override object GetValue(object component)
            {
                // A fresh args object per read starts from DefaultValue, so no value from an
                // earlier read carries over.
                var e = new PropertySpecEventArgs { Property = _spec, Value = _spec.DefaultValue };
                _bag.OnGetValue(e);
                return e.Value;
            }

            public override void SetValue(object component, object value) => _bag.OnSetValue(new PropertySpecEventArgs { Property = _spec, Value = value });
        }

        /// <summary>
        /// Builds new descriptors on every call and does not filter by the attributes passed in, so
        /// every spec is offered.
        /// </summary>
        public PropertyDescriptorCollection GetProperties(Attribute[] attributes) =>
            new PropertyDescriptorCollection(Properties.Select(spec =>
            {
                // Copies the spec's attributes, so adding the category and editor leaves the
                // spec's own array unchanged.
                var attrs = new List<Attribute>(spec.Attributes ?? new Attribute[0]);
                if (spec.Category != null) attrs.Add(new CategoryAttribute(spec.Category));
                if (spec.EditorTypeName != null) attrs.Add(new EditorAttribute(spec.EditorTypeName, typeof(System.Drawing.Design.UITypeEditor)));
                return (PropertyDescriptor)new SpecDescriptor(this, spec, attrs.ToArray());
            }).ToArray());

        public PropertyDescriptorCollection GetProperties() => GetProperties(null);
        public AttributeCollection GetAttributes() => TypeDescriptor.GetAttributes(this, true);
        public string GetClassName() => TypeDescriptor.GetClassName(this, true);
        public string GetComponentName() => TypeDescriptor.GetComponentName(this, true);
        public TypeConverter GetConverter() => TypeDescriptor.GetConverter(this, true);
        public EventDescriptor GetDefaultEvent() => TypeDescriptor.GetDefaultEvent(this, true);
        public PropertyDescriptor GetDefaultProperty() => null;
        public object GetEditor(Type editorBaseType) => TypeDescriptor.GetEditor(this, editorBaseType, true);
        public EventDescriptorCollection GetEvents() => TypeDescriptor.GetEvents(this, true);
        public EventDescriptorCollection GetEvents(Attribute[] attributes) => TypeDescriptor.GetEvents(this, attributes, true);
        /// <summary>
        /// The bag itself is the component whose values the descriptors read and write.
        /// </summary>
        public object GetPropertyOwner(PropertyDescriptor pd) => this;
    }
}
