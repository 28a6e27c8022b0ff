/*
 * Holds the state shared by the wizard window and all its pages, built around the same
 * `ExportConfiguration` object that `WizardCommand` later saves and exports. The constructor
 * validates its inputs and resets the config's output settings. It also derives the initial scope
 * from `ExportAllCategories`, and `WizardPage1` writes that scope back on unload. Pages record the
 * user's final choice in `Result`, which `WizardCommand` reads after the dialog closes. Helper
 * methods fill and set group-by combo boxes, and `CategoriesStructureToString` builds a readable
 * list of the categories that will be exported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Autodesk.Revit.DB;
using System.Windows.Controls;

namespace AlviRia.Sigma.Integrations.Revit2022.SigmaWizard
{
    public class WizardData
    {
        private ExportConfiguration.ExportConfiguration _config = null;
        private List<string> _revitProjectParameters = null;
        private string _revitFileName;
        private WizardResult _wizardResult;
        private IExportConfigurationData _exportConfigurationData = null;

        /// <summary>
        /// Starts as `SelectedElements` and switches to `AllElements` in the constructor only when
        /// the config already exports all categories.
        /// </summary>
        private WizardScope _scope = WizardScope.SelectedElements;

        /// <summary>
        /// `WizardPage1` shows its advanced-settings label only while this is true. `WizardIntro`'s
        /// Next button sets it to false.
        /// </summary>
        private bool _advancedLink = true;

        /// <summary>
        /// Throws `ArgumentNullException` for a null config or configuration data. A null parameter
        /// list becomes an empty one.
        /// </summary>
        public WizardData(string revitFileName, ExportConfiguration.ExportConfiguration config,
            List<string> revitProjectParameters, IExportConfigurationData exportConfigurationData)
        {
            if (config == null) throw new ArgumentNullException("config");
            if (exportConfigurationData == null) throw new ArgumentNullException("exportConfigurationData");
            _revitFileName = revitFileName;
            _config = config;
            _exportConfigurationData = exportConfigurationData;
            _revitProjectParameters = revitProjectParameters;
            if (_revitProjectParameters == null) _revitProjectParameters = new List<string>();

            // These writes change the caller's config object itself, so file names are cleared and
            // open-after-export is forced on for every wizard run until `WizardCommand` sets its
            // own values.
            _config.SigmaFileName = null;
            _config.LibraryFileName = null;
            _config.UpdateSigmaFile = false;
            _config.OpenInSigmaAfterExport = true;
            if (_config.ExportAllCategories)
            {
                _scope = WizardScope.AllElements;
            }
        }

        /// <summary>
        /// Adds ten fixed entries, then three regular-expression entries only when `includeRegExs`
        /// is true, giving 13 in total.
        /// </summary>
        internal void PopulateDropDown(ComboBox cmb, bool includeRegExs)
        {
            cmb.Items.Add("Level");
            cmb.Items.Add("Category");
            cmb.Items.Add("Group");
            cmb.Items.Add("ObjectType");
            cmb.Items.Add("Family");
            cmb.Items.Add("PhaseCreated");
            cmb.Items.Add("PhaseDemolished");
            cmb.Items.Add("Keynote");
            cmb.Items.Add("(other - just type name)");
            cmb.Items.Add("\"Fixed text\"");
            if (includeRegExs)
            {
                cmb.Items.Add("ContainsNumber");
                cmb.Items.Add("RegEx(\"expr1\";\"expr2\")");
                cmb.Items.Add("RegExAdv(FieldName, \"expr1\";\"expr2\")");
            }
        }

        /// <summary>
        /// Items end up in this order: optional blank entry, the standard entries, then each string
        /// in `additionals`.
        /// </summary>
        internal void PopulateDropDown(ComboBox cmb, bool includeBlank, bool includeRegExs, List<string> additionals)
        {
            if (includeBlank) cmb.Items.Add("");
            this.PopulateDropDown(cmb, includeRegExs);
            foreach (string s in additionals) cmb.Items.Add(s);
        }

        /// <summary>
        /// Shows a stored group-by setting as combo text. For example, `FixedText` with value Wall
        /// becomes `"Wall"` in quotes, and `RegEx` with value `"a";"b"` becomes `RegEx("a";"b")`. A
        /// null parameter leaves the combo untouched.
        /// </summary>
        public void SetDropDownFromParameter(ComboBox cmb, ExportConfiguration.GroupByParameter parameter)
        {
            if (parameter == null) return;
            switch (parameter.ParameterType)
            {
                case ExportConfiguration.GroupByParameterType.Undefined:
                    cmb.Text = "";
                    break;
                case ExportConfiguration.GroupByParameterType.NamedParameter:
                    cmb.Text = parameter.Value;
                    break;
                case ExportConfiguration.GroupByParameterType.FixedText:
                    cmb.Text = string.Format("\"{0}\"", parameter.Value);
                    break;
                case ExportConfiguration.GroupByParameterType.RegEx:
                    cmb.Text = string.Format("RegEx({0})", parameter.Value);
                    break;
                case ExportConfiguration.GroupByParameterType.RegExAdv:
                    cmb.Text = string.Format("RegExAdv({0})", parameter.Value);
                    break;
                default:
                    // For any other type, the enum name is matched case-insensitively against the
                    // items and the first match is selected. For example, `Level` selects the
                    // "Level" entry. With no match, the selection is left unchanged.
                    string pType = parameter.ParameterType.ToString();
                    for (int ind = 0; ind < cmb.Items.Count; ind++)
                    {
                        string item = cmb.Items[ind].ToString();
                        if (String.Compare(item, pType, true) == 0)
                        {
                            cmb.SelectedIndex = ind;
                            break;
                        }
                    }
                    break;
            }
        }

        public ExportConfiguration.ExportConfiguration Config
        {
            get
            {
                return _config;
            }
        }
        public List<string> RevitProjectParameters
        {
            get
            {
                return _revitProjectParameters;
            }
        }
        public IExportConfigurationData ConfigData
        {
            get
            {
                return _exportConfigurationData;
            }
        }
        public string RevitFileName
        {
            get
            {
                return _revitFileName;
            }
            set
            {
                _revitFileName = value;
            }
        }
        public WizardScope Scope
        {
            get
            {
                return _scope;
            }
            set
            {
                _scope = value;
            }
        }
        public bool IsAnyCategorySelected
        {
            // Read straight from the config on every access.
            get { return _config.IsAnyCategorySelected; }
            set
            {

            }
        }
        public bool UseTemplate
        {
            // Passes through to the config, so template use is stored with the rest of the export
            // settings.
            get { return _config.UseTemplateFile; }
            set { _config.UseTemplateFile = value; }
        }
        public bool AdvancedLink
        {
            get { return _advancedLink; }
            set 
            {
                _advancedLink = value; 
            }
        }
        /// <summary>
        /// Set by the page that closes the dialog. `WizardCommand` branches on it.
        /// </summary>
        public WizardResult Result
        {
            get { return _wizardResult; }
            set { _wizardResult = value; }
        }
        /// <summary>
        /// Builds a comma-separated list of names of categories that have at least one object type
        /// to export. When all categories are exported, any category with at least one object type
        /// counts. For example, Walls (one exported type), Doors (none) and Floors (one exported
        /// type) give "Walls, Floors". A category with no object types is never listed, and no
        /// match gives an empty string.
        /// </summary>
        public string CategoriesStructureToString
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                foreach (ExportConfiguration.ExportCategory cat in _config.Categories.Values)
                {
                    bool catIncluded = false;
                    foreach (ExportConfiguration.ExportObjectType eot in cat.ObjectTypes.Values)
                    {
                        if (_config.ExportAllCategories || eot.Export)
                        {
                            catIncluded = true;
                            break;
                        }
                    }
                    if (catIncluded)
                    {
                        if (sb.Length > 0) sb.Append(", ");
                        sb.Append(cat.Name);
                    }
                }
                return sb.ToString();
            }
        }
    }
}
