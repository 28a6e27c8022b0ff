using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;

namespace AlviRia.Sigma.Integrations.Revit2026
{
    /// <summary>
    /// Watches the selection of the active document: whenever Revit idles it compares the selected
    /// element ids with the last ones seen and raises SelectionChanged when they differ.
    /// </summary>
    public class SelectionChangedWatcher
    {
        public SelectionChangedWatcher(UIControlledApplication application)
        {
            application.Idling += OnIdling;
        }

        /// <summary>The ids selected when the selection last changed.</summary>
        public ICollection<ElementId> SelectedIds { get; private set; } = new List<ElementId>();

        /// <summary>The document whose selection is watched.</summary>
        public UIDocument ActiveUIDocument { get; private set; }

        public event EventHandler SelectionChanged;

        private void OnIdling(object sender, IdlingEventArgs e)
        {
            UIDocument uiDocument = (sender as UIApplication)?.ActiveUIDocument;
            ICollection<ElementId> ids = uiDocument?.Selection.GetElementIds() ?? new List<ElementId>();
            bool changed = uiDocument != ActiveUIDocument || !new HashSet<ElementId>(ids).SetEquals(SelectedIds);
            ActiveUIDocument = uiDocument;
            if (changed)
            {
                SelectedIds = ids;
                SelectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
