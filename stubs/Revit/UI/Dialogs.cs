// Stand-in for the Revit API (Autodesk.Revit.UI): task dialogs, which the stand-in writes to the
// console, and dockable panes.
using System;

namespace Autodesk.Revit.UI
{
    public enum TaskDialogIcon { TaskDialogIconInformation }

    public class TaskDialog
    {
        private readonly string _title;

        public TaskDialog(string title) { _title = title; }

        public string MainContent { get; set; }
        public TaskDialogIcon MainIcon { get; set; }
        /// <summary>
        /// Never read here: Show prints the title as given, while Revit prefixes it with the
        /// add-in's name when this is true.
        /// </summary>
        public bool TitleAutoPrefix { get; set; } = true;

        /// <summary>Writes the dialog to the console, where the user reads it.</summary>
        public void Show() => Console.WriteLine($"[TaskDialog] {_title}: {MainContent}");

        /// <summary>
        /// Returns void here; Revit's TaskDialog.Show returns the button the user chose as a
        /// TaskDialogResult.
        /// </summary>
        public static void Show(string title, string mainInstruction) => new TaskDialog(title) { MainContent = mainInstruction }.Show();
    }

    public interface IDockablePaneProvider
    {
        void SetupDockablePane(DockablePaneProviderData data);
    }

    public class DockablePaneId
    {
        private readonly Guid _guid;
        public DockablePaneId(Guid guid) { _guid = guid; }
        public override bool Equals(object obj) => obj is DockablePaneId other && other._guid == _guid;
        public override int GetHashCode() => _guid.GetHashCode();
    }

    public enum DockPosition { Tabbed }

    public class DockablePaneState
    {
        public DockPosition DockPosition { get; set; } = DockPosition.Tabbed;
        public DockablePaneId TabBehind { get; set; }
    }

    public class DockablePaneProviderData
    {
        /// <summary>The pane's content (a WPF element in the host).</summary>
        public object FrameworkElement { get; set; }
        public DockablePaneState InitialState { get; } = new DockablePaneState();
    }

    public static class DockablePanes
    {
        public static class BuiltInDockablePanes
        {
            public static DockablePaneId PropertiesPalette { get; } = new DockablePaneId(new Guid("00000000-0000-0000-0000-000000000001"));
        }
    }

    public class DockablePane
    {
        private readonly UIApplication _application;
        private bool _shown;

        internal DockablePane(UIApplication application) { _application = application; }

        public bool IsShown() => _shown;
        public void Show() { if (!_shown) { _shown = true; _application.RaiseDockableFrameVisibilityChanged(); } }
        public void Hide() { if (_shown) { _shown = false; _application.RaiseDockableFrameVisibilityChanged(); } }
    }
}
