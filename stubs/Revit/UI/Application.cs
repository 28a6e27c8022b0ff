// Stand-in for the Revit API (Autodesk.Revit.UI): the host session as the add-in sees it at start
// (UIControlledApplication) and in commands (UIApplication). It records the ribbon, events and
// dockable panes that the add-in registers, and runs raised external events when the host idles.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.UI
{
    public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public class ExternalCommandData
    {
        public ExternalCommandData(UIApplication application) { Application = application; }
        public UIApplication Application { get; }
    }

    public class UIApplication
    {
        internal readonly List<(IExternalEventHandler Handler, ExternalEvent Event)> Pending = new List<(IExternalEventHandler, ExternalEvent)>();
        internal readonly Dictionary<DockablePaneId, DockablePane> Panes = new Dictionary<DockablePaneId, DockablePane>();
        internal static UIApplication Current;

        public UIApplication(Application application)
        {
            Application = application;
            Current = this;
        }

        public Application Application { get; }
        public UIDocument ActiveUIDocument { get; private set; }
        /// <summary>
        /// Always IntPtr.Zero here; in Revit this is the handle of the host's main window, so a
        /// window parented on it here gets no owner.
        /// </summary>
        public IntPtr MainWindowHandle => IntPtr.Zero;

        /// <summary>
        /// Raised only when Idle is called; Revit raises it by itself whenever the host is idle.
        /// </summary>
        public event EventHandler<IdlingEventArgs> Idling;
        internal event EventHandler<DockableFrameVisibilityChangedEventArgs> DockableFrameVisibilityChanged;

        public UIDocument OpenAndActivateDocument(string fileName)
        {
            var document = Application.OpenDocumentFile(fileName);
            ActiveUIDocument = new UIDocument(document);
            return ActiveUIDocument;
        }

        public DockablePane GetDockablePane(DockablePaneId id) =>
            Panes.TryGetValue(id, out var pane) ? pane : throw new InvalidOperationException("The dockable pane is not registered.");

        /// <summary>
        /// What the host does between user actions: raises Idling, then runs the external events raised
        /// since the last idle (each handler gets this application).
        /// </summary>
        public void Idle()
        {
            Idling?.Invoke(this, new IdlingEventArgs());
            List<(IExternalEventHandler Handler, ExternalEvent Event)> pending;
            lock (Pending) { pending = Pending.ToList(); Pending.Clear(); }
            foreach (var item in pending) item.Handler.Execute(this);
        }

        internal void RaiseDockableFrameVisibilityChanged() =>
            DockableFrameVisibilityChanged?.Invoke(this, new DockableFrameVisibilityChangedEventArgs());
    }

    public class UIControlledApplication
    {
        private readonly UIApplication _application;

        /// <summary>The start-up view of the host session that <paramref name="application"/> is.</summary>
        public UIControlledApplication(UIApplication application) { _application = application; }

        public ControlledApplication ControlledApplication => _application.Application.ControlledApplication;
        public IList<string> Tabs { get; } = new List<string>();
        public IList<(string Tab, RibbonPanel Panel)> Panels { get; } = new List<(string, RibbonPanel)>();
        public IDictionary<DockablePaneId, (string Title, IDockablePaneProvider Provider)> RegisteredPanes { get; } =
            new Dictionary<DockablePaneId, (string, IDockablePaneProvider)>();

        public event EventHandler<IdlingEventArgs> Idling
        {
            add => _application.Idling += value;
            remove => _application.Idling -= value;
        }

        public event EventHandler<DockableFrameVisibilityChangedEventArgs> DockableFrameVisibilityChanged
        {
            add => _application.DockableFrameVisibilityChanged += value;
            remove => _application.DockableFrameVisibilityChanged -= value;
        }

        public void CreateRibbonTab(string tabName)
        {
            if (Tabs.Contains(tabName)) throw new ArgumentException($"A tab named \"{tabName}\" already exists.");
            Tabs.Add(tabName);
        }

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            if (!Tabs.Contains(tabName)) throw new ArgumentException($"There is no tab named \"{tabName}\".");
            if (Panels.Any(p => p.Tab == tabName && p.Panel.Name == panelName)) throw new ArgumentException($"The panel \"{panelName}\" already exists.");
            var panel = new RibbonPanel(panelName);
            Panels.Add((tabName, panel));
            return panel;
        }

        public void RegisterDockablePane(DockablePaneId id, string title, IDockablePaneProvider provider)
        {
            var data = new DockablePaneProviderData();
            // The data the provider fills in, its content and initial state, is dropped here;
            // Revit uses it to build and place the pane.
            provider.SetupDockablePane(data);
            RegisteredPanes[id] = (title, provider);
            _application.Panes[id] = new DockablePane(_application);
        }
    }

    public class UIDocument
    {
        internal UIDocument(Document document)
        {
            Document = document;
            Selection = new Selection.Selection(document.InitialSelection);
        }

        public Document Document { get; }
        public Selection.Selection Selection { get; }
        /// <summary>Redraws the view; the stand-in draws nothing.</summary>
        public void RefreshActiveView() { }
    }

    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }

    public class ExternalEvent : IDisposable
    {
        private readonly IExternalEventHandler _handler;
        private bool _disposed;

        private ExternalEvent(IExternalEventHandler handler) { _handler = handler; }

        public static ExternalEvent Create(IExternalEventHandler handler) => new ExternalEvent(handler);

        public bool IsPending { get { var app = UIApplication.Current; if (app == null) return false; lock (app.Pending) return app.Pending.Any(p => p.Event == this); } }

        /// <summary>
        /// Returns nothing here, while Revit's Raise returns an ExternalEventRequest; a second
        /// raise before the next Idle, or one after Dispose, is silently dropped.
        /// </summary>
        public void Raise()
        {
            var app = UIApplication.Current;
            if (_disposed || app == null) return;
            lock (app.Pending)
            {
                if (app.Pending.Any(p => p.Event == this)) return;
                app.Pending.Add((_handler, this));
            }
        }

        public void Dispose() { _disposed = true; }
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public class Selection
    {
        private List<ElementId> _ids;
        internal Selection(IEnumerable<ElementId> ids) { _ids = ids.ToList(); }
        public ICollection<ElementId> GetElementIds() => _ids.ToList();
        public void SetElementIds(ICollection<ElementId> elementIds) { _ids = elementIds.ToList(); }
    }
}

namespace Autodesk.Revit.UI.Events
{
    public class IdlingEventArgs : EventArgs { }

    public class DockableFrameVisibilityChangedEventArgs : EventArgs { }
}

namespace Autodesk.Windows
{
    /// <summary>Stand-in for AdWindows: the host's main window handle (none here).</summary>
    public static class ComponentManager
    {
        /// <summary>
        /// Always IntPtr.Zero here, unlike AdWindows, where it is the host's main window handle.
        /// </summary>
        public static IntPtr ApplicationWindow => IntPtr.Zero;
    }
}
