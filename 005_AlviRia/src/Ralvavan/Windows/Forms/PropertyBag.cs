namespace Ralvavan.Windows.Forms
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;

    /// <summary>
    /// One property shown by a PropertyBag: its name, type, category and the attributes and editor
    /// the PropertyGrid uses for it.
    /// </summary>
    public class PropertySpec
    {
        public PropertySpec(string name, Type type)
        {
            Name = name;
            TypeName = type.AssemblyQualifiedName;
        }

        public string Name { get; set; }
        public string TypeName { get; set; }
        public string Category { get; set; }
        public string Description { get; set; }
        public object DefaultValue { get; set; }
        public Attribute[] Attributes { get; set; }
        public string EditorTypeName { get; set; }
        public string ConverterTypeName { get; set; }
    }

    /// <summary>
    /// The properties of a PropertyBag, found by name.
    /// </summary>
    public class PropertySpecCollection : IEnumerable<PropertySpec>
    {
        private readonly List<PropertySpec> _specs = new List<PropertySpec>();

        public int Count => _specs.Count;
        public PropertySpec this[int index] => _specs[index];
        public PropertySpec this[string name] => _specs.FirstOrDefault(s => s.Name == name);
        public void Add(PropertySpec spec) => _specs.Add(spec);
        public bool Contains(string name) => _specs.Any(s => s.Name == name);
        public bool Contains(PropertySpec spec) => _specs.Contains(spec);
        public bool Remove(PropertySpec spec) => _specs.Remove(spec);
        public void Clear() => _specs.Clear();
        public IEnumerator<PropertySpec> GetEnumerator() => _specs.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// A dynamic data source for a PropertyGrid: it shows the PropertySpecs in Properties and asks
    /// OnGetValue/OnSetValue (and the GetValue/SetValue events) for their values.
    /// </summary>
    public class PropertyBag : ICustomTypeDescriptor
    {
        public PropertySpecCollection Properties { get; } = new PropertySpecCollection();

        public event PropertySpecEventHandler GetValue;
        public event PropertySpecEventHandler SetValue;

        protected virtual void OnGetValue(PropertySpecEventArgs e) => GetValue?.Invoke(this, e);
        protected virtual void OnSetValue(PropertySpecEventArgs e) => SetValue?.Invoke(this, e);

        internal object Get(PropertySpec spec)
        {
            var e = new PropertySpecEventArgs { Property = spec, Value = spec.DefaultValue };
            OnGetValue(e);
            return e.Value;
        }

        internal void Set(PropertySpec spec, object value) => OnSetValue(new PropertySpecEventArgs { Property = spec, Value = value, CanSetValue = true });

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
            public override bool IsReadOnly => Attributes.Matches(ReadOnlyAttribute.Yes);
            public override Type PropertyType => Type.GetType(_spec.TypeName) ?? typeof(string);
            public override bool CanResetValue(object component) => _spec.DefaultValue != null && !_spec.DefaultValue.Equals(GetValue(component));
            public override object GetValue(object component) => _bag.Get(_spec);
            public override void ResetValue(object component) => SetValue(component, _spec.DefaultValue);
            public override void SetValue(object component, object value) => _bag.Set(_spec, value);
            public override bool ShouldSerializeValue(object component) => CanResetValue(component);
        }

        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            var descriptors = Properties.Select(spec =>
            {
                var attrs = new List<Attribute>(spec.Attributes ?? new Attribute[0]);
                if (spec.Category != null) attrs.Add(new CategoryAttribute(spec.Category));
                if (spec.Description != null) attrs.Add(new DescriptionAttribute(spec.Description));
                if (spec.EditorTypeName != null) attrs.Add(new EditorAttribute(spec.EditorTypeName, typeof(System.Drawing.Design.UITypeEditor)));
                if (spec.ConverterTypeName != null) attrs.Add(new TypeConverterAttribute(spec.ConverterTypeName));
                return (PropertyDescriptor)new SpecDescriptor(this, spec, attrs.ToArray());
            });
            return new PropertyDescriptorCollection(descriptors.ToArray());
        }

        public PropertyDescriptorCollection GetProperties() => GetProperties(new Attribute[0]);
        public AttributeCollection GetAttributes() => TypeDescriptor.GetAttributes(this, true);
        public string GetClassName() => TypeDescriptor.GetClassName(this, true);
        public string GetComponentName() => TypeDescriptor.GetComponentName(this, true);
        public TypeConverter GetConverter() => TypeDescriptor.GetConverter(this, true);
        public EventDescriptor GetDefaultEvent() => TypeDescriptor.GetDefaultEvent(this, true);
        public PropertyDescriptor GetDefaultProperty() => Properties.Count > 0 ? GetProperties()[0] : null;
        public object GetEditor(Type editorBaseType) => TypeDescriptor.GetEditor(this, editorBaseType, true);
        public EventDescriptorCollection GetEvents() => TypeDescriptor.GetEvents(this, true);
        public EventDescriptorCollection GetEvents(Attribute[] attributes) => TypeDescriptor.GetEvents(this, attributes, true);
        public object GetPropertyOwner(PropertyDescriptor pd) => this;
    }
}
