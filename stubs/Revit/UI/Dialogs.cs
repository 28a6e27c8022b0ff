// Stand-in for the Revit API (Autodesk.Revit.UI): task dialogs, which the stand-in writes to the
// console (and keeps for the host to read), and dockable panes.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.UI
{
    public enum TaskDialogIcon { TaskDialogIconNone = 0, TaskDialogIconWarning, TaskDialogIconError, TaskDialogIconInformation, TaskDialogIconShield }
    public enum TaskDialogResult { None = 0, Ok = 1, Cancel = 2, Retry = 4, Yes = 6, No = 7, Close = 8 }

    [Flags]
    public enum TaskDialogCommonButtons { None = 0, Ok = 1, Yes = 2, No = 4, Cancel = 8, Retry = 16, Close = 32 }

    public class TaskDialog
    {
        /// <summary>Every dialog shown in this session, as "title: text".</summary>
        public static IList<string> Shown { get; } = new List<string>();

        public TaskDialog(string title) { Title = title; }

        public string Title { get; set; }
        public string MainInstruction { get; set; }
        public string MainContent { get; set; }
        public TaskDialogIcon MainIcon { get; set; }
        public bool TitleAutoPrefix { get; set; } = true;
        public TaskDialogCommonButtons CommonButtons { get; set; } = TaskDialogCommonButtons.Close;
        public TaskDialogResult DefaultButton { get; set; }

        /// <summary>Writes the dialog to the console; answers with the first of Ok, Yes, Close that it offers.</summary>
        public TaskDialogResult Show()
        {
            var text = string.Join(" ", new[] { MainInstruction, MainContent }).Trim();
            Shown.Add($"{Title}: {text}");
            Console.WriteLine($"[TaskDialog] {Title}: {text}");
            if ((CommonButtons & TaskDialogCommonButtons.Ok) != 0) return TaskDialogResult.Ok;
            if ((CommonButtons & TaskDialogCommonButtons.Yes) != 0) return TaskDialogResult.Yes;
            return TaskDialogResult.Close;
        }

        public static TaskDialogResult Show(string title, string mainInstruction) =>
            new TaskDialog(title) { MainInstruction = mainInstruction }.Show();
    }

    public interface IDockablePaneProvider
    {
        void SetupDockablePane(DockablePaneProviderData data);
    }

    public class DockablePaneId
    {
        public DockablePaneId(Guid guid) { Guid = guid; }
        public Guid Guid { get; }
        public override bool Equals(object obj) => obj is DockablePaneId other && other.Guid == Guid;
        public override int GetHashCode() => Guid.GetHashCode();
    }

    public enum DockPosition { Top = 0, Left, Right, Bottom, Floating, Tabbed }

    public class DockablePaneState
    {
        public DockPosition DockPosition { get; set; } = DockPosition.Tabbed;
        public DockablePaneId TabBehind { get; set; }
    }

    public class DockablePaneProviderData
    {
        /// <summary>The pane's content (a WPF element in the host).</summary>
        public object FrameworkElement { get; set; }
        public DockablePaneState InitialState { get; set; } = new DockablePaneState();
        public bool VisibleByDefault { get; set; } = true;
    }

    public static class DockablePanes
    {
        public static class BuiltInDockablePanes
        {
            public static DockablePaneId PropertiesPalette { get; } = new DockablePaneId(new Guid("00000000-0000-0000-0000-000000000001"));
            public static DockablePaneId ProjectBrowser { get; } = new DockablePaneId(new Guid("00000000-0000-0000-0000-000000000002"));
        }
    }

    public class DockablePane
    {
        private readonly UIApplication _application;
        private bool _shown;

        internal DockablePane(DockablePaneId id, string title, UIApplication application)
        {
            Id = id;
            _title = title;
            _application = application;
        }

        private readonly string _title;
        public DockablePaneId Id { get; }
        public string GetTitle() => _title;
        public bool IsShown() => _shown;
        public void Show() { if (!_shown) { _shown = true; _application.RaiseDockableFrameVisibilityChanged(this, true); } }
        public void Hide() { if (_shown) { _shown = false; _application.RaiseDockableFrameVisibilityChanged(this, false); } }
    }
}
