using System.Collections.Generic;
using System.Windows.Forms;

namespace AlviRia.Sigma.Integrations.Revit2026
{
    /// <summary>
    /// Lists the Sigma components whose model elements are gone; the checked ones are deleted from
    /// the Sigma file, the unchecked ones are taken off the list.
    /// </summary>
    internal class DeletedComponentsForm : Form
    {
        private readonly CheckedListBox _list = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };

        public DeletedComponentsForm(Dictionary<string, ExportResult.DeletedComponent> deletedComponents)
        {
            Text = "Components of deleted elements";
            Width = 500;
            Height = 400;
            var label = new Label { Dock = DockStyle.Top, Height = 40, Text = "These components belong to elements that are no longer in the model. Checked components are deleted from the Sigma file." };
            var ok = new Button { Text = "Delete checked", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            var cancel = new Button { Text = "Keep all", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
            foreach (var pair in deletedComponents) _list.Items.Add(pair.Key, true);
            Controls.Add(_list);
            Controls.Add(label);
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>Removes the components the user unchecked from the list.</summary>
        public void UpdateListOfDeletedComponents(Dictionary<string, ExportResult.DeletedComponent> deletedComponents)
        {
            for (int i = 0; i < _list.Items.Count; i++)
            {
                if (!_list.GetItemChecked(i)) deletedComponents.Remove((string)_list.Items[i]);
            }
        }
    }
}
