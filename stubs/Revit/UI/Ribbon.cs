// Stand-in for the Revit API (Autodesk.Revit.UI): ribbon panels and buttons as the add-in creates
// them. Images are kept as the objects the add-in passes (the host shows them; nothing here does).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.UI
{
    public class PushButtonData
    {
        public PushButtonData(string name, string text, string assemblyName, string className)
        {
            Name = name;
            Text = text;
            ClassName = className;
        }

        internal string Name { get; }
        internal string Text { get; }
        internal string ClassName { get; }
        public string ToolTip { get; set; }
        public object LargeImage { get; set; }
    }

    /// <summary>A button on a panel: it shows its data's text, tool tip and image until the add-in changes them.</summary>
    public class RibbonButton
    {
        internal RibbonButton(PushButtonData data)
        {
            Name = data.Name;
            ItemText = data.Text;
            ToolTip = data.ToolTip;
            LargeImage = data.LargeImage;
        }

        public string Name { get; }
        public string ItemText { get; set; }
        public string ToolTip { get; set; }
        public object LargeImage { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
    }

    public class PushButton : RibbonButton
    {
        internal PushButton(PushButtonData data) : base(data) { ClassName = data.ClassName; }

        public string ClassName { get; }
    }

    public class RibbonPanel
    {
        private readonly List<PushButton> _items = new List<PushButton>();

        internal RibbonPanel(string name) { Name = name; }

        public string Name { get; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;

        public PushButton AddItem(PushButtonData itemData)
        {
            if (_items.Any(i => i.Name == itemData.Name)) throw new ArgumentException($"The panel already has an item named \"{itemData.Name}\".");
            var item = new PushButton(itemData);
            _items.Add(item);
            return item;
        }

        public IList<PushButton> GetItems() => _items.ToList();
    }
}
