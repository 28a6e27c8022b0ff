/*
 * Fills a code from a Sigma file. Setting _fileName.Text, from the remembered path or from the
 * browse dialog, fires LoadFile, which refills the list with number and name rows and stores the
 * path for the lookup key. Accept then copies the selected row into FormResult. Because the stored
 * paths are static, the next form for the same key opens with that file already loaded.
 */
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
    /// Looks a code up in a Sigma file: the user picks the file (remembered per lookup key) and a
    /// component; its number becomes the primary value, and its name the value of the parameter
    /// chosen from the available ones (one ending in "Description" at first).
    /// </summary>
    public class LookupFileForm : Form
    {
        /// <summary>
        /// Shared by all forms for the life of the process; it maps a lookup key to the last Sigma
        /// file that existed when it was loaded.
        /// </summary>
        private static readonly Dictionary<string, string> LookupFileNames = new Dictionary<string, string>();

        private readonly string _lookupKey;
        private readonly string _value;
        private readonly TextBox _fileName = new TextBox { Dock = DockStyle.Top };
        private readonly ListView _components = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false };
        private readonly ComboBox _nameParameter = new ComboBox { Dock = DockStyle.Bottom, DropDownStyle = ComboBoxStyle.DropDownList };

        public LookupFileForm(string lookupKey, string compareWithParameter, string value, IEnumerable availableParameters)
        {
            _lookupKey = lookupKey;
            _value = value ?? "";
            Text = lookupKey;
            Width = 600;
            Height = 420;
            _components.Columns.Add("Number", 150);
            _components.Columns.Add("Name", 400);
            _nameParameter.Items.Add("");
            // The leading empty entry stands for no name parameter, and the compared parameter
            // itself is left out.
            _nameParameter.Items.AddRange(availableParameters.Cast<string>().Where(p => p != compareWithParameter).ToArray());
            // Example: from "Code", "TypeDescription" and "Note", "TypeDescription" is chosen;
            // when nothing matches, the empty entry is chosen.
            _nameParameter.SelectedItem = _nameParameter.Items.Cast<string>().FirstOrDefault(p => p.EndsWith("Description", StringComparison.InvariantCultureIgnoreCase)) ?? "";
            var browse = new Button { Text = "Sigma file...", Dock = DockStyle.Top };
            browse.Click += (s, e) => BrowseFile();
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            ok.Click += (s, e) => Accept();
            Controls.Add(_components);
            Controls.Add(_fileName);
            Controls.Add(browse);
            Controls.Add(new Label { Text = "Name to parameter:", Dock = DockStyle.Bottom });
            Controls.Add(_nameParameter);
            Controls.Add(ok);
            AcceptButton = ok;
            // FormResult starts with the current value. Closing with OK and no selected row
            // therefore leaves it unchanged, because Accept then returns early.
            FormResult.PrimaryParameterValue = _value;
            // The handler is attached before the text is set so that a remembered path is loaded
            // at once. An empty remembered path changes nothing and leaves the list empty.
            _fileName.TextChanged += (s, e) => LoadFile();
            _fileName.Text = GetLookupSigmaFileName(lookupKey);
        }

        public FormResult FormResult { get; } = new FormResult { AdditionalLibraryMappings = new List<AdditionalLibraryMapping>() };

        /// <summary>The Sigma file last used for this lookup key, or "".</summary>
        public static string GetLookupSigmaFileName(string lookupKey) =>
            lookupKey != null && LookupFileNames.TryGetValue(lookupKey, out var fileName) ? fileName : "";

        private void BrowseFile()
        {
            using (var dialog = new OpenFileDialog { Filter = "Sigma files (*.sig;*.sli)|*.sig;*.sli|All files (*.*)|*.*" })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK) _fileName.Text = dialog.FileName;
            }
        }

        private void LoadFile()
        {
            _components.Items.Clear();
            if (!System.IO.File.Exists(_fileName.Text)) return;
            // Only paths of existing files are remembered, so a path that is still being typed
            // does not replace the stored one.
            LookupFileNames[_lookupKey] = _fileName.Text;
            var repository = new SigmaFileRepository();
            foreach (ComponentElement component in repository.GetAllComponentsAsList(repository.Load(new XmlFileDataProvider(_fileName.Text))))
            {
                var item = _components.Items.Add(new ListViewItem(new[] { component.Number?.Value ?? "", component.Name?.Value ?? "" }));
                // The row whose number equals the current value is preselected; empty numbers
                // never match.
                if (item.Text.Length > 0 && item.Text == _value) item.Selected = true;
            }
        }

        private void Accept()
        {
            if (_components.SelectedItems.Count == 0) return;
            var item = _components.SelectedItems[0];
            FormResult.PrimaryParameterValue = item.SubItems[0].Text;
            FormResult.SecondaryParameterName = (string)_nameParameter.SelectedItem ?? "";
            FormResult.SecondaryParameterValue = item.SubItems[1].Text;
        }
    }
}
