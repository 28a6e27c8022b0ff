using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using AlviRia.Sigma.Data;
using AlviRia.Sigma.Model;

namespace AlviRia.Sigma.Integrations.Revit2026.ElementProperties
{
    /// <summary>
    /// Looks a value up in a Sigma file: the user picks the file (remembered per lookup key) and a
    /// component; its name becomes the primary value and its number the secondary value.
    /// </summary>
    public class LookupFileForm : Form
    {
        private static readonly Dictionary<string, string> LookupFileNames = new Dictionary<string, string>();

        private readonly string _lookupKey;
        private readonly string _compareWith;
        private readonly TextBox _fileName = new TextBox { Dock = DockStyle.Top, ReadOnly = true };
        private readonly ListView _components = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false };

        public LookupFileForm(string lookupKey, string compareWithParameter, string value, IEnumerable availableParameters)
        {
            _lookupKey = lookupKey;
            _compareWith = compareWithParameter;
            Text = lookupKey;
            Width = 600;
            Height = 420;
            _components.Columns.Add("Name", 250);
            _components.Columns.Add("Number", 300);
            var browse = new Button { Text = "Sigma file...", Dock = DockStyle.Top };
            browse.Click += (s, e) => BrowseFile();
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            ok.Click += (s, e) => Accept();
            Controls.Add(_components);
            Controls.Add(_fileName);
            Controls.Add(browse);
            Controls.Add(ok);
            AcceptButton = ok;
            FormResult.PrimaryParameterValue = value ?? "";
            LoadFile(GetLookupSigmaFileName(lookupKey), value);
        }

        public FormResult FormResult { get; } = new FormResult { AdditionalLibraryMappings = new List<AdditionalLibraryMapping>() };

        /// <summary>The Sigma file last used for this lookup key, or "".</summary>
        public static string GetLookupSigmaFileName(string lookupKey) =>
            lookupKey != null && LookupFileNames.TryGetValue(lookupKey, out var fileName) ? fileName : "";

        private void BrowseFile()
        {
            using (var dialog = new OpenFileDialog { Filter = "Sigma files (*.sig;*.sli)|*.sig;*.sli|All files (*.*)|*.*" })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK) LoadFile(dialog.FileName, FormResult.PrimaryParameterValue);
            }
        }

        private void LoadFile(string fileName, string value)
        {
            _components.Items.Clear();
            if (string.IsNullOrEmpty(fileName) || !System.IO.File.Exists(fileName)) return;
            LookupFileNames[_lookupKey] = fileName;
            _fileName.Text = fileName;
            var repository = new SigmaFileRepository();
            SigmaFile file = repository.Load(new XmlFileDataProvider(fileName));
            foreach (ComponentElement component in repository.GetAllComponentsAsList(file))
            {
                var item = new ListViewItem(new[] { component.Name?.Value ?? "", component.Number?.Value ?? "" }) { Tag = component };
                _components.Items.Add(item);
                if (item.Text == value) item.Selected = true;
            }
        }

        private void Accept()
        {
            if (_components.SelectedItems.Count == 0) return;
            var item = _components.SelectedItems[0];
            FormResult.PrimaryParameterValue = item.SubItems[0].Text;
            FormResult.SecondaryParameterName = string.IsNullOrEmpty(item.SubItems[1].Text) ? "" : _compareWith ?? "";
            FormResult.SecondaryParameterValue = item.SubItems[1].Text;
        }
    }
}
