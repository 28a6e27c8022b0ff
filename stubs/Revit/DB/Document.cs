// Stand-in for the Revit API (Autodesk.Revit.DB): a document holding the elements, categories,
// project parameter bindings and units that its model file put in, changed only inside transactions.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.DB
{
    public class Settings
    {
        public CategoryNameMap Categories { get; } = new CategoryNameMap();
    }

    public class Document
    {
        internal readonly Dictionary<ElementId, Element> Elements = new Dictionary<ElementId, Element>();
        private readonly Units _units = new Units();
        private List<Action> _undo;
        private long _nextId = 1000000;

        internal Document(ApplicationServices.Application application, string pathName)
        {
            Application = application;
            PathName = pathName ?? "";
            Title = Path.GetFileNameWithoutExtension(PathName);
            ParameterBindings = new BindingMap(this);
        }

        public ApplicationServices.Application Application { get; }
        public string PathName { get; }
        public string Title { get; internal set; }
        public bool IsFamilyDocument => false; // a model file holds a project
        public Settings Settings { get; } = new Settings();
        public ProjectInfo ProjectInformation { get; internal set; }
        public View ActiveView { get; internal set; }
        public ProjectLocation ActiveProjectLocation { get; } = new ProjectLocation(new ProjectPosition(0, 0, 0, 0));
        public BindingMap ParameterBindings { get; }
        internal ICollection<ElementId> InitialSelection { get; set; } = new List<ElementId>();

        public Element GetElement(ElementId id) => id != null && Elements.TryGetValue(id, out var element) ? element : null;
        public Units GetUnits() => _units;
        public bool IsModifiable => _undo != null;
        /// <summary>Imports an exchange as DirectShape elements; the exchange service can't be reached here, so none is made.</summary>
        public IList<ElementId> Import(string exchangeFileUrn, FDXImportOptions options) => new List<ElementId>();
        /// <summary>
        /// The saveModified argument is ignored and nothing is written; Revit saves a modified
        /// document before closing it when saveModified is true.
        /// </summary>
        public bool Close(bool saveModified) { Application.Close(this); return true; }

        public void EraseSchemaAndAllEntities(Schema schema)
        {
            foreach (var element in Elements.Values) element.DeleteEntity(schema);
            Schema.Erase(schema);
        }

        /// <summary>Writes the views as a DWFx file: the stand-in lists in it each element that the views show.</summary>
        public bool Export(string folder, string name, ViewSet views, DWFXExportOptions options)
        {
            var lines = views.Views.SelectMany(v => new FilteredElementCollector(this, v.Id)).Where(e => e.Category != null).Distinct()
                .Select(e => $"{e.Id}\t{e.Category.Name}\t{e.Name}");
            File.WriteAllLines(Path.Combine(folder, Path.ChangeExtension(name, ".dwfx")), lines);
            return true;
        }

        internal T Add<T>(T element) where T : Element
        {
            Elements[element.Id] = element;
            return element;
        }

        internal ElementId NewId() => new ElementId(_nextId++);

        internal Category GetOrAddCategory(string name)
        {
            var category = Settings.Categories.get_Item(name);
            if (category != null) return category;
            var builtIn = BuiltInCategoryLabels.Find(name);
            category = new Category(builtIn != null ? new ElementId(builtIn.Value) : NewId(),
                builtIn != null ? LabelUtils.GetLabelFor(builtIn.Value) : name);
            Settings.Categories.Add(category);
            return category;
        }

        /// <summary>Called on every change: refused outside a transaction, undone on roll-back.</summary>
        internal void Changed(Action undo)
        {
            if (_undo == null)
                throw new InvalidOperationException("Attempt to modify the model outside of transaction.");
            _undo.Add(undo);
        }

        internal void BeginTransaction()
        {
            if (_undo != null) throw new InvalidOperationException("A transaction is already open in this document.");
            _undo = new List<Action>();
        }

        internal void EndTransaction(bool commit)
        {
            if (!commit) for (var i = _undo.Count - 1; i >= 0; i--) _undo[i]();
            _undo = null;
        }
    }

    internal enum TransactionStatus { Uninitialized = 0, Started, RolledBack, Committed }

    public class Transaction : IDisposable
    {
        private readonly Document _document;
        private TransactionStatus _status = TransactionStatus.Uninitialized;

        public Transaction(Document document) { _document = document; }
        /// <summary>
        /// The name is dropped, so Start works with either constructor; Revit's Start throws when
        /// the transaction has no name.
        /// </summary>
        public Transaction(Document document, string name) : this(document) { }

        /// <summary>
        /// Start returns nothing here, while Revit's Start, Commit and RollBack each return the
        /// resulting TransactionStatus.
        /// </summary>
        public void Start() { _document.BeginTransaction(); _status = TransactionStatus.Started; }

        public void Commit()
        {
            if (_status != TransactionStatus.Started) throw new InvalidOperationException("The transaction has not been started.");
            _document.EndTransaction(true);
            _status = TransactionStatus.Committed;
        }

        public void RollBack()
        {
            if (_status != TransactionStatus.Started) throw new InvalidOperationException("The transaction has not been started.");
            _document.EndTransaction(false);
            _status = TransactionStatus.RolledBack;
        }

        public void Dispose() { if (_status == TransactionStatus.Started) RollBack(); }
    }

    public class ViewSet
    {
        private readonly List<View> _views = new List<View>();
        public bool Insert(View view) { if (_views.Contains(view)) return false; _views.Add(view); return true; }
        internal IEnumerable<View> Views => _views;
    }

    public class DWFXExportOptions
    {
        public bool ExportObjectData { get; set; }
    }

    /// <summary>The elements the host hands to a command: the stand-in hands none.</summary>
    public class ElementSet { }
}
