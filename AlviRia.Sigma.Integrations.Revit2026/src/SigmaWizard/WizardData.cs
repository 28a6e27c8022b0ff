/*
 * Holds the state shared by every wizard page: the export configuration object, the project
 * parameter names, the storage-backed configuration data, the chosen scope and the final wizard
 * result. The constructor resets the output settings on the caller's configuration object itself,
 * so WizardCommand sees every change the pages make. The class also fills and selects the group-by
 * combo boxes, turning a GroupByParameter back into the text form that the drop-down items use.
 * CategoriesStructureToString sums up which categories will be exported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration;

namespace AlviRia.Sigma.Integrations.Revit2026.SigmaWizard
{
    public class WizardData
    {
        #region Fields
        private readonly ExportConfiguration.ExportConfiguration _config;
        private readonly List<string> _revitProjectParameters;
        private readonly IExportConfigurationData _exportConfigurationData;
        private WizardScope _scope;
        /// <summary>
        /// Starts true, so WizardPage1 shows its advanced-settings label unless WizardIntro's Next
        /// button has cleared it.
        /// </summary>
        private bool _advancedLink = true;

        private WizardResult _wizardResult;
        private string _revitFileName;

        #endregion Fields

        #region Constructor

        /// <summary>
        /// A null config or exportConfigurationData throws, while a null parameter list becomes an
        /// empty list; the file and library names are cleared so the wizard starts without a target
        /// file.
        /// </summary>
        public WizardData(string revitFileName, ExportConfiguration.ExportConfiguration config, List<string> revitProjectParameters, IExportConfigurationData exportConfigurationData)
        {
            _revitFileName = revitFileName;
            _config = config ?? throw new ArgumentNullException("config");
            _exportConfigurationData = exportConfigurationData ?? throw new ArgumentNullException("exportConfigurationData");
            _revitProjectParameters = revitProjectParameters;
            if (_revitProjectParameters == null)
            {
                _revitProjectParameters = new List<string>();
            }

            _config.SigmaFileName = null;
            _config.LibraryFileName = null;
            _config.UpdateSigmaFile = false;
            _config.OpenInSigmaAfterExport = true;
            
            // Scope otherwise keeps the enum's default value, and WizardPage1 writes it back into
            // ExportAllCategories when the page unloads.
            if (_config.ExportAllCategories)
            {
                _scope = WizardScope.AllElements;
            }
        }

        #endregion Constructor

        #region Methods

        /// <summary>
        /// Adds the fixed group-by choices in a set order; the three RegEx forms come last and only
        /// when includeRegExs is true.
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
            
            if (includeRegExs == true)
            {
                cmb.Items.Add("ContainsNumber");
                cmb.Items.Add("RegEx(\"expr1\";\"expr2\")");
                cmb.Items.Add("RegExAdv(FieldName, \"expr1\";\"expr2\")");
            }
        }

        /// <summary>
        /// The optional blank entry comes first, then the fixed choices, then additionals in their
        /// given order; additionals is enumerated directly, so it must not be null.
        /// </summary>
        internal void PopulateDropDown(ComboBox cmb, bool includeBlank, bool includeRegExs, List<string> additionals)
        {
            if (includeBlank)
            {
                cmb.Items.Add("");
            }
            PopulateDropDown(cmb, includeRegExs);

            foreach (var s in additionals)
            {
                cmb.Items.Add(s);
            }
        }

        /// <summary>
        /// A null parameter leaves the combo box unchanged.
        /// </summary>
        public void SetDropDownFromParameter(ComboBox cmb, GroupByParameter parameter)
        {
            if (parameter == null)
            {
                return;
            }
            switch (parameter.ParameterType)
            {
                case GroupByParameterType.Undefined:
                    cmb.Text = "";
                    break;

                case GroupByParameterType.NamedParameter:
                    cmb.Text = parameter.Value;
                    break;

                case GroupByParameterType.FixedText:
                    // The value is wrapped in quotes to match the "Fixed text" item style, so a
                    // value of abc is shown as "abc".
                    cmb.Text = $"\"{parameter.Value}\"";
                    break;

                case GroupByParameterType.RegEx:
                    cmb.Text = $"RegEx({parameter.Value})";
                    break;

                case GroupByParameterType.RegExAdv:
                    cmb.Text = $"RegExAdv({parameter.Value})";
                    break;

                // Any other type is matched by enum name against the items, ignoring case, so a
                // type named Level selects the "Level" item; if nothing matches, the selection
                // stays as it was.
                default:
                    var name = parameter.ParameterType.ToString();
                    for (var ix = 0; ix < cmb.Items.Count; ix++)
                    {
                        if (string.Compare(cmb.Items[ix].ToString(), name, true) == 0)
                        {
                            cmb.SelectedIndex = ix;
                            break;
                        }
                    }
                    break;
            }
        }

        #endregion Methods

        public ExportConfiguration.ExportConfiguration Config
        {
            get { return _config; }
        }

        public List<string> RevitProjectParameters
        {
            get { return _revitProjectParameters; }
        }

        public IExportConfigurationData ConfigData
        {
            get { return _exportConfigurationData; }
        }

        public string RevitFileName
        {
            get { return _revitFileName; }
            set { _revitFileName = value; }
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
            // The getter reads through to the configuration, so it always reflects the current
            // category choices.
            get => _config.IsAnyCategorySelected;
            set
            {
                // Nothing in particular are required to be done
            }
        }

        public bool UseTemplate
        {
            // Passes straight through to the configuration, with no separate copy.
            get { return _config.UseTemplateFile; }
            set { _config.UseTemplateFile = value; }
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
        /// A category is listed when any of its object types has Export set, or when
        /// ExportAllCategories is on and it has at least one object type. For example, Walls with
        /// an exported type, Doors with none and Floors with one give "Walls, Floors". A category
        /// with no object types is never listed.
        /// </summary>
        public string CategoriesStructureToString
        {
            get
            {
                var sb = new StringBuilder();
                foreach (var category in _config.Categories.Values)
                {
                    var writeName = false;
                    foreach (var ot in category.ObjectTypes.Values)
                    {
                        if (_config.ExportAllCategories || ot.Export)
                        {
                            writeName = true;
                            break;
                        }
                    }
                    if (writeName)
                    {
                        if (sb.Length > 0)
                        {
                            sb.Append(", ");
                        }

                        sb.Append(category.Name);
                    }
                }
                return sb.ToString();
            }
        }
    }
}
