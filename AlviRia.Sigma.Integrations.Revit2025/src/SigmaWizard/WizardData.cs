/*
 * Holds the state shared by all wizard pages: the export configuration, the project parameter
 * names, access to the configuration data, the chosen scope and the result code that WizardCommand
 * reads after the dialog closes. The constructor checks its arguments, resets the output-file
 * settings of the configuration it was given and derives the scope. The class also fills and
 * selects group-by combo boxes, turning a GroupByParameter into the text form used in those boxes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Controls;
using AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration;

namespace AlviRia.Sigma.Integrations.Revit2026.SigmaWizard
{
    #region Wizard result enum

    /// <summary>
    /// A dialog that closes with true while the result is still Undefined falls into
    /// WizardCommand's export branch without a reload and with the completed flag false.
    /// </summary>
    public enum WizardResult
    {
        Undefined,
        RunAutomatic,
        OpenAdvancedSettings,
        Completed
    }
    #endregion

    public class WizardData
    {
        #region Private members

        string _revitFileName;
        readonly ExportConfiguration.ExportConfiguration _config;
        readonly List<String> _revitProjectParameters;
        readonly IExportConfigurationData _exportConfigurationData;

        /// <summary>
        /// Set to AllElements only when the configuration exports all categories; otherwise it
        /// keeps WizardScope's default value.
        /// </summary>
        private WizardScope _scope;
        WizardResult _wizardResult;
        /// <summary>
        /// Stays true until WizardIntro's Next clears it; WizardPage1 shows its advanced label only
        /// while it is true.
        /// </summary>
        bool _advancedLink=true;
        #endregion

        #region Constructors

        public WizardData(string revitFileName, ExportConfiguration.ExportConfiguration config,
            List<string> revitProjectParameters, IExportConfigurationData exportConfigurationData)
        {
            this._revitFileName = revitFileName;
            // Only config and exportConfigurationData are required; a null parameter list becomes
            // an empty list, and revitFileName is stored as given.
            this._config = config ?? throw new ArgumentNullException("config");
            this._exportConfigurationData = exportConfigurationData ?? throw new ArgumentNullException("exportConfigurationData");
            this._revitProjectParameters = revitProjectParameters;
            if (this._revitProjectParameters == null)
            {
                this._revitProjectParameters = new List<string>();
            }

            // These changes are made to the caller's configuration object itself, so WizardCommand
            // sees them unless the RunAutomatic path reloads it.
            _config.SigmaFileName = null;
            _config.LibraryFileName = null;
            _config.UpdateSigmaFile = false;
            _config.OpenInSigmaAfterExport = true;

            if (_config.ExportAllCategories)
            {
                _scope = WizardScope.AllElements;
            }
        }
        #endregion

        #region Internals methods

        /// <summary>
        /// Fills the combo box with the standard group-by choices
        /// </summary>
        internal void PopulateDropDown(ComboBox cmb, bool includeRegExs)
        {
            // The default case of SetDropDownFromParameter matches these entries against parameter
            // type names, ignoring case, so changing this text changes which items can be
            // selected.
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
                // Added only when includeRegExs is true.
                cmb.Items.Add("ContainsNumber");
                cmb.Items.Add("RegEx(\"expr1\";\"expr2\")");
                cmb.Items.Add("RegExAdv(FieldName, \"expr1\";\"expr2\")");
            }
        }

        /// <summary>
        /// Fills the combo box with an optional blank entry, the standard group-by choices and the additional entries
        /// </summary>
        internal void PopulateDropDown(ComboBox cmb, bool includeBlank, bool includeRegExs, List<string> additionals)
        {
            if (includeBlank)
            {
                // A blank entry goes first, which shifts the index of every standard entry by one.
                cmb.Items.Add("");
            }

            PopulateDropDown(cmb, includeRegExs);
            // additionals must not be null, since foreach over null throws.
            foreach (string s in additionals)
            {
                cmb.Items.Add(s);
            }
        }

        /// <summary>
        /// Selects the combo box entry matching the group-by parameter
        /// </summary>
        public void SetDropDownFromParameter(ComboBox cmb, GroupByParameter parameter)
        {
            // A null parameter leaves the combo box unchanged.
            if (parameter == null)
            {
                return;
            }
            string s;
            switch (parameter.ParameterType)
            {
                case GroupByParameterType.Undefined:
                    cmb.Text = "";
                    return;
                case GroupByParameterType.NamedParameter:
                    cmb.Text = parameter.Value;
                    return;
                case GroupByParameterType.FixedText:
                    // The text built here matches the entry forms listed above. For example,
                    // FixedText with value Total gives "Total" in quotes, and RegEx with value
                    // "a";"b" gives RegEx("a";"b").
                    cmb.Text = string.Format("\"{0}\"", parameter.Value);
                    return;
                case GroupByParameterType.RegEx:
                    cmb.Text = string.Format("RegEx({0})", parameter.Value);
                    return;
                case GroupByParameterType.RegExAdv:
                    cmb.Text = string.Format("RegExAdv({0})", parameter.Value);
                    return;
                default:
                    {
                        // Other types select the first item whose text equals the type name,
                        // ignoring case; if none matches, the selection is unchanged.
                        s = parameter.ParameterType.ToString();
                        for (int i = 0; i < cmb.Items.Count; i++)
                        {
                            if (string.Compare(cmb.Items[i].ToString(), s, ignoreCase: true) == 0)
                            {
                                cmb.SelectedIndex = i;
                                return;
                            }
                        }
                        return;
                    }
            }
        }
        #endregion

        #region Public members

        public ExportConfiguration.ExportConfiguration Config
        {
            get { return _config; }
        }

        public List<String> RevitProjectParameters
        {
            get { return _revitProjectParameters; }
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
            get { return _scope; }
            set { _scope = value; }
        }

        public bool IsAnyCategorySelected
        {
            get
            {
                // Read straight from the configuration; the setter stores nothing.
                return (_config.IsAnyCategorySelected);
            }
            set
            {
            }
        }

        public bool UseTemplate
        {
            get
            {
                return _config.UseTemplateFile;
            }
            set
            {
                _config.UseTemplateFile = value;
            }
        }

        public bool AdvancedLink
        {
            get
            {
                return _advancedLink;
            }
            set
            {
                _advancedLink = value;
            }
        }


        /// <summary>
        /// Set by the page buttons just before the dialog closes, and read by WizardCommand
        /// afterwards.
        /// </summary>
        public WizardResult Result
        {
            get
            {
                return _wizardResult;
            }
            set
            {
                _wizardResult = value;
            }
        }

        /// <summary>
        /// Builds a comma-separated list of the names of categories that have at least one exported
        /// object type. When all categories are exported, every category with any object type is
        /// listed. For example, Walls with one exported type and Doors with none give "Walls".
        /// Categories without object types are never listed.
        /// </summary>
        public string CategoriesStructureToString
        {
            get
            {
                StringBuilder sb = new StringBuilder();

                foreach (ExportCategory ec in _config.Categories.Values)
                {
                    bool first = false;
                    foreach (ExportObjectType eot in ec.ObjectTypes.Values)
                    {
                        if ((_config.ExportAllCategories) || (eot.Export==true))
                        {
                            first = true;
                            break;
                        }
                    }

                    if (first)
                    {
                        if (sb.Length > 0)
                        {
                            sb.Append(", ");
                        }
                        sb.Append(ec.Name);
                    }
                }
                return sb.ToString();
            }

        }

#endregion
    }
}
