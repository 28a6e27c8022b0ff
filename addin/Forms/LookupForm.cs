/*
 * Lets the user pick one text from a list in a small tool window. StartPosition is Manual, so the
 * caller sets Left and Top. Double-click or Enter on a selected item closes a modal showing with
 * OK, and Escape closes it with Cancel; the caller then reads SelectedText.
 */
using System.Windows.Forms;

namespace AlviRia.Sigma.Integrations.Revit2026
{
    /// <summary>
    /// A list to pick one text from; the caller fills it with AddText and places it with Left/Top.
    /// </summary>
    public class LookupForm : Form
    {
        private readonly ListBox _list = new ListBox { Dock = DockStyle.Fill };

        public LookupForm()
        {
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            StartPosition = FormStartPosition.Manual;
            Width = 260;
            Height = 300;
            Controls.Add(_list);
            _list.DoubleClick += (s, e) => { if (_list.SelectedItem != null) DialogResult = DialogResult.OK; };
            _list.KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Enter && _list.SelectedItem != null) DialogResult = DialogResult.OK;
                if (e.KeyCode == Keys.Escape) DialogResult = DialogResult.Cancel;
            };
        }

        public void AddText(string text) => _list.Items.Add(text);

        public string SelectedText
        {
            // Empty string, not null, when nothing is selected.
            get => _list.SelectedItem as string ?? "";
            set => _list.SelectedItem = value;
        }
    }
}
