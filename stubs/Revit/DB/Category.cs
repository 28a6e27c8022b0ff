// Stand-in for the Revit API (Autodesk.Revit.DB): categories and subcategories of a document.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum CategoryType { Invalid = 0, Model, Annotation, Internal, AnalyticalModel }

    public class Category
    {
        internal Category(ElementId id, string name, Category parent)
        {
            Id = id;
            Name = name;
            Parent = parent;
        }

        public ElementId Id { get; }
        public string Name { get; }
        public Category Parent { get; }
        public CategoryNameMap SubCategories { get; } = new CategoryNameMap();
        public CategoryType CategoryType => CategoryType.Model;
        public BuiltInCategory BuiltInCategory => System.Enum.IsDefined(typeof(BuiltInCategory), (int)Id.Value) ? (BuiltInCategory)(int)Id.Value : BuiltInCategory.INVALID;
        public bool AllowsBoundParameters => true;

        public static Category GetCategory(Document document, ElementId categoryId) => document.Settings.Categories.Find(categoryId);
        public static Category GetCategory(Document document, BuiltInCategory category) => document.Settings.Categories.Find(new ElementId(category));

        public override string ToString() => Name;
    }

    public class CategoryNameMap : IEnumerable<Category>
    {
        protected readonly List<Category> Items = new List<Category>();

        public int Size => Items.Count;
        public bool IsEmpty => Items.Count == 0;
        public bool Contains(string name) => Items.Any(c => c.Name == name);
        public Category get_Item(string name) => Items.FirstOrDefault(c => c.Name == name);
        public CategoryNameMapIterator ForwardIterator() => new CategoryNameMapIterator(Items);
        public IEnumerator<Category> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        internal void Add(Category category) => Items.Add(category);

        internal Category Find(ElementId id) =>
            Items.FirstOrDefault(c => c.Id == id) ?? Items.Select(c => c.SubCategories.Find(id)).FirstOrDefault(c => c != null);
    }

    public class Categories : CategoryNameMap
    {
        public Category get_Item(BuiltInCategory category) => Find(new ElementId(category));
    }

    public class CategoryNameMapIterator
    {
        private readonly List<Category> _items;
        private int _index = -1;
        internal CategoryNameMapIterator(IEnumerable<Category> items) { _items = items.ToList(); }
        public object Current => _index >= 0 && _index < _items.Count ? _items[_index] : null;
        public string Key => (Current as Category)?.Name;
        public bool MoveNext() => ++_index < _items.Count;
        public void Reset() => _index = -1;
    }

    public class CategorySet : IEnumerable<Category>
    {
        private readonly List<Category> _items = new List<Category>();
        public int Size => _items.Count;
        public bool Insert(Category category) { if (_items.Contains(category)) return false; _items.Add(category); return true; }
        public bool Contains(Category category) => _items.Contains(category);
        public IEnumerator<Category> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
