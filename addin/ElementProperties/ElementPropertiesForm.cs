using System.Collections.Generic;
using System.Windows.Forms;
using Ralvavan.Windows.Forms;

namespace AlviRia.Sigma.Integrations.Revit2026.ElementProperties
{
    /// <summary>
    /// Shows the properties of an element, of its type and of each of its materials in property
    /// grids, where they can be edited (the caller writes them back after OK).
    /// </summary>
    public class ElementPropertiesForm : Form
    {
        private readonly Button _ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };

        public ElementPropertiesForm(PropertyTable element, PropertyTable objectType, List<RevitMaterial> materials)
        {
            Width = 520;
            Height = 640;
            var tabs = new TabControl { Dock = DockStyle.Fill };
            AddTab(tabs, "Element", element);
            AddTab(tabs, "Object type", objectType);
            foreach (RevitMaterial material in materials) AddTab(tabs, material.Name, material.Properties);
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
            Controls.Add(tabs);
            Controls.Add(_ok);
            Controls.Add(cancel);
            AcceptButton = _ok;
            CancelButton = cancel;
        }

        private static void AddTab(TabControl tabs, string title, PropertyTable table)
        {
            var page = new TabPage(title);
            page.Controls.Add(new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = table, PropertySort = PropertySort.Categorized });
            tabs.TabPages.Add(page);
        }

        /// <summary>For a read-only view: only closing is possible.</summary>
        public void DisableOkButton() => _ok.Enabled = false;
    }
}
