/*
 * Checks the exported lines of the owning CategoryConfigurationForm each time this window is
 * activated. It reads every component number of the lookup file into a set, sets each line's
 * CodeFoundInLibrary from that set and lists the lines with a problem. Each row keeps its line in
 * Tag, so a double-click can hand the line back to the owner's GotoLine.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AlviRia.Sigma.Data;
using AlviRia.Sigma.Model;

namespace AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration
{
    /// <summary>
    /// Lists the exported lines of a CategoryConfigurationForm whose code is missing or not found in
    /// the Sigma lookup file (by component number); double-clicking a line goes to it in the form.
    /// </summary>
    internal class VerifyCategoryConfigurationForm : Form
    {
        private readonly CategoryConfigurationForm _owner;
        private readonly ListView _lines = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };

        public VerifyCategoryConfigurationForm(CategoryConfigurationForm owner, ExportConfiguration config)
        {
            _owner = owner;
            Text = "Verify category configuration";
            Width = 600;
            Height = 400;
            _lines.Columns.Add("Name", 220);
            _lines.Columns.Add("Code", 120);
            _lines.Columns.Add("Problem", 220);
            _lines.DoubleClick += (s, e) =>
            {
                if (_lines.SelectedItems.Count > 0) _owner.GotoLine((CategoryConfigLine)_lines.SelectedItems[0].Tag);
            };
            Controls.Add(_lines);
            // Activated fires again whenever the window regains focus, so edits made in the owner
            // form show up on return.
            Activated += (s, e) => Verify();
        }

        /// <summary>The Sigma file whose component numbers are the valid codes.</summary>
        public string SigmaLookupFileName { get; set; } = "";

        private void Verify()
        {
            var codes = new HashSet<string>();
            // Without the file the set stays empty, and only missing codes are reported.
            if (File.Exists(SigmaLookupFileName))
            {
                var repository = new SigmaFileRepository();
                foreach (ComponentElement component in repository.GetAllComponentsAsList(repository.Load(new XmlFileDataProvider(SigmaLookupFileName))))
                    codes.Add(component.Number?.Value ?? "");
            }

            _lines.Items.Clear();
            foreach (CategoryConfigLine line in _owner.GetCategoryConfigLines().Where(l => l.Export))
            {
                line.CodeFoundInLibrary = codes.Contains(line.Code);
                // Example: code "" gives "No code", and code "C12" absent from a non-empty set
                // gives "Code not in the lookup file". With an empty set, "C12" is not listed.
                string problem = line.Code.Length == 0 ? "No code" : codes.Count > 0 && !line.CodeFoundInLibrary ? "Code not in the lookup file" : null;
                if (problem != null) _lines.Items.Add(new ListViewItem(new[] { line.Name, line.Code, problem }) { Tag = line });
            }
        }
    }
}
