// Stand-in for the Revit API (Autodesk.Revit.DB): categories and subcategories of a document.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class Category
    {
        internal Category(ElementId id, string name)
        {
            Id = id;
            Name = name;
        }

        public ElementId Id { get; }
        public string Name { get; }
        public CategoryNameMap SubCategories { get; } = new CategoryNameMap();
        /// <summary>
        /// Every category reports that it allows bound parameters in this stub, unlike Revit, where
        /// some categories report false and can't carry project parameters.
        /// </summary>
        public bool AllowsBoundParameters => true;

        public static Category GetCategory(Document document, ElementId categoryId) => document.Settings.Categories.Find(categoryId);

        public override string ToString() => Name;
    }

    public class CategoryNameMap : IEnumerable<Category>
    {
        private readonly List<Category> Items = new List<Category>();

        internal Category get_Item(string name) => Items.FirstOrDefault(c => c.Name == name);
        public CategoryNameMapIterator ForwardIterator() => new CategoryNameMapIterator(Items);
        public IEnumerator<Category> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        internal void Add(Category category) => Items.Add(category);

        internal Category Find(ElementId id) => Items.FirstOrDefault(c => c.Id == id);
    }

    public class CategoryNameMapIterator
    {
        private readonly List<Category> _items;
        private int _index = -1;
        internal CategoryNameMapIterator(IEnumerable<Category> items) { _items = items.ToList(); }
        public object Current => _index >= 0 && _index < _items.Count ? _items[_index] : null;
        public bool MoveNext() => ++_index < _items.Count;
    }

    public class CategorySet : IEnumerable<Category>
    {
        private readonly List<Category> _items = new List<Category>();
        public bool Insert(Category category) { if (_items.Contains(category)) return false; _items.Add(category); return true; }
        public IEnumerator<Category> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
