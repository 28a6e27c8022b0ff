// Stand-in for the Revit API (Autodesk.Revit.DB): shared parameter definitions and the project
// parameter bindings that put a parameter on every element (or type) of the bound categories.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public abstract class Binding { }

    public abstract class ElementBinding : Binding
    {
        protected ElementBinding(CategorySet categories) { Categories = categories ?? new CategorySet(); }
        /// <summary>
        /// Categories is internal here, whereas Revit's ElementBinding exposes Categories publicly.
        /// </summary>
        internal CategorySet Categories { get; }
    }

    public class InstanceBinding : ElementBinding
    {
        internal InstanceBinding(CategorySet categories) : base(categories) { }
    }

    public class TypeBinding : ElementBinding
    {
        internal TypeBinding(CategorySet categories) : base(categories) { }
    }

    public class BindingMap
    {
        private readonly Document _document;
        private readonly List<(Definition Definition, Binding Binding)> _map = new List<(Definition, Binding)>();

        internal BindingMap(Document document) { _document = document; }

        private bool Contains(Definition definition) => _map.Any(m => m.Definition.Name == definition.Name);

        /// <summary>Binds the definition and gives each element of the bound categories the parameter (no value yet).</summary>
        public bool Insert(Definition definition, Binding binding)
        {
            // This stub needs no open transaction, unlike Revit, which throws when a document is
            // changed outside one.
            if (Contains(definition)) return false;
            _map.Add((definition, binding));
            var categories = ((ElementBinding)binding).Categories;
            foreach (var element in _document.Elements.Values.Where(e => e.Category != null && categories.Contains(e.Category)))
            {
                if ((element is ElementType) == (binding is TypeBinding) && element.LookupParameter(definition.Name) == null)
                    element.AddParameter(definition, null);
            }
            return true;
        }

        public DefinitionBindingMapIterator ForwardIterator() => new DefinitionBindingMapIterator(_map);
    }

    public class DefinitionBindingMapIterator
    {
        private readonly List<(Definition Definition, Binding Binding)> _items;
        private int _index = -1;
        internal DefinitionBindingMapIterator(IEnumerable<(Definition, Binding)> items) { _items = items.ToList(); }
        public Definition Key => _items[_index].Definition;
        public object Current => _items[_index].Binding;
        public bool MoveNext() => ++_index < _items.Count;
    }

    public class ExternalDefinitionCreationOptions
    {
        public ExternalDefinitionCreationOptions(string name, ForgeTypeId dataType) { Name = name; Type = dataType; }
        internal string Name { get; }
        internal ForgeTypeId Type { get; }
    }

    /// <summary>A shared parameter file, kept in memory by the application for its path.</summary>
    public class DefinitionFile
    {
        internal DefinitionFile() { }
        public DefinitionGroups Groups { get; } = new DefinitionGroups();
    }

    public class DefinitionGroups
    {
        private readonly List<DefinitionGroup> _groups = new List<DefinitionGroup>();
        public DefinitionGroup get_Item(string name) => _groups.FirstOrDefault(g => g.Name == name);
        public DefinitionGroup Create(string name)
        {
            var group = new DefinitionGroup(name);
            _groups.Add(group);
            return group;
        }
    }

    public class DefinitionGroup
    {
        internal DefinitionGroup(string name) { Name = name; }
        internal string Name { get; }
        public Definitions Definitions { get; } = new Definitions();
    }

    public class Definitions
    {
        private readonly List<Definition> _definitions = new List<Definition>();
        public Definition get_Item(string name) => _definitions.FirstOrDefault(d => d.Name == name);
        /// <summary>
        /// Definitions and groups made here live only in memory and are never written to the shared
        /// parameter file, unlike Revit, which saves them to that file on disk.
        /// </summary>
        public Definition Create(ExternalDefinitionCreationOptions options)
        {
            var definition = new ExternalDefinition(options.Name, options.Type);
            _definitions.Add(definition);
            return definition;
        }
    }
}
