// Stand-in for the Revit API (Autodesk.Revit.DB): element filters and the collector that applies
// them to a document's elements.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public abstract class ElementFilter
    {
        private readonly bool _inverted;
        protected ElementFilter(bool inverted) { _inverted = inverted; }
        internal bool PassesFilter(Element element) => Passes(element) != _inverted;
        internal abstract bool Passes(Element element);
    }

    public class ElementCategoryFilter : ElementFilter
    {
        public ElementCategoryFilter(BuiltInCategory category) : this(new ElementId(category), false) { }
        public ElementCategoryFilter(BuiltInCategory category, bool inverted) : this(new ElementId(category), inverted) { }
        public ElementCategoryFilter(ElementId categoryId) : this(categoryId, false) { }
        private ElementCategoryFilter(ElementId categoryId, bool inverted) : base(inverted) { CategoryId = categoryId; }

        public ElementId CategoryId { get; }
        internal override bool Passes(Element element) => element.Category != null && element.Category.Id == CategoryId;
    }

    public class ElementIsElementTypeFilter : ElementFilter
    {
        public ElementIsElementTypeFilter(bool inverted) : base(inverted) { }
        internal override bool Passes(Element element) => element is ElementType;
    }

    public class LogicalOrFilter : ElementFilter
    {
        private readonly List<ElementFilter> _filters;
        public LogicalOrFilter(IList<ElementFilter> filters) : base(false) { _filters = filters.ToList(); }
        public LogicalOrFilter(ElementFilter first, ElementFilter second) : this(new List<ElementFilter> { first, second }) { }
        internal override bool Passes(Element element) => _filters.Any(f => f.PassesFilter(element));
    }

    public class FilteredElementCollector : IEnumerable<Element>
    {
        private IEnumerable<Element> _elements;

        /// <summary>
        /// Elements are handed out here before any filter is applied, whereas Revit throws when a
        /// collector with no filter applied is iterated or its elements are extracted.
        /// </summary>
        public FilteredElementCollector(Document document)
        {
            _elements = document.Elements.Values.Where(e => e.Id != ElementId.InvalidElementId);
        }

        public FilteredElementCollector(Document document, ElementId viewId) : this(document)
        {
            // A view id that names no view gives an unrestricted collector here; Revit throws an
            // ArgumentException for an id that is not a view.
            var view = document.GetElement(viewId) as View;
            _elements = _elements.Where(e => !(e is ElementType) && (view == null || view.IsElementVisibleInTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate, e.Id)));
        }

        private FilteredElementCollector Where(Func<Element, bool> predicate)
        {
            _elements = _elements.Where(predicate).ToList();
            return this;
        }

        public FilteredElementCollector WherePasses(ElementFilter filter) => Where(filter.PassesFilter);
        public FilteredElementCollector WhereElementIsNotElementType() => Where(e => !(e is ElementType));

        public IList<Element> ToElements() => _elements.ToList();
        public Element FirstElement() => _elements.FirstOrDefault();
        public int GetElementCount() => _elements.Count();
        public IEnumerator<Element> GetEnumerator() => _elements.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
