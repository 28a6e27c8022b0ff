/*
 * Holds the state shared by every page of the wizard: the export configuration being edited, the
 * project parameter names, the configuration data source, the chosen scope and the result the
 * pages report back. The constructor resets the output fields of the configuration it is given.
 * That object is the one WizardCommand later saves and exports, so edits made on the pages flow
 * straight through. The class also fills group-by combo boxes with the fixed choices, maps a
 * stored GroupByParameter back to combo text, and renders the exported categories as a display
 * string.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Windows.Controls;

using AlviRia.Sigma.Integrations.Revit2023.ExportConfiguration;

namespace AlviRia.Sigma.Integrations.Revit2023.SigmaWizard
{
	[SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
	public class WizardData
	{
		private string _revitFileName;
		private readonly ExportConfiguration.ExportConfiguration _config;
        private readonly List<string> _revitProjectParameters;
        private readonly IExportConfigurationData _exportConfigurationData;

		public ExportConfiguration.ExportConfiguration Config {get{return this._config;}}
        public List<string> RevitProjectParameters { get { return _revitProjectParameters; } }

        public IExportConfigurationData ConfigData { get { return _exportConfigurationData; } }

        private WizardScope _scope;
		public string RevitFileName {get{return this._revitFileName;} set{this._revitFileName = value;}}
        public WizardScope Scope {get{return this._scope; }set {this._scope = value;}}
        /// <summary>
        /// Writes are accepted and discarded; the value is always read from the configuration.
        /// </summary>
        public bool IsAnyCategorySelected  {get {return this._config.IsAnyCategorySelected; } set{}}
		public bool UseTemplate {get{return this._config.UseTemplateFile;} set{this._config.UseTemplateFile = value;}}
        /// <summary>
        /// True by default; WizardIntro clears it before moving to WizardPage1, which shows its
        /// advanced link only while it is set.
        /// </summary>
        private bool _advancedLink = true;
        public bool AdvancedLink {get{return _advancedLink; } set {_advancedLink = value;}}
        
        private WizardResult _wizardResult;
        public WizardResult Result {get{return _wizardResult; } set {_wizardResult = value;}}

        /// <summary>
        /// Throws ArgumentNullException for a null config or exportConfigurationData; a null
        /// parameter list is replaced by an empty one.
        /// </summary>
        public WizardData(String revitFileName, ExportConfiguration.ExportConfiguration config, List<string> revitProjectParameters, IExportConfigurationData exportConfigurationData)
        {
            this._revitFileName = revitFileName;

            this._config = config ?? throw new ArgumentNullException("config");
            this._exportConfigurationData = exportConfigurationData ?? throw new ArgumentNullException("exportConfigurationData");
            
            this._revitProjectParameters = revitProjectParameters;
            if (this._revitProjectParameters == null)
            {
                this._revitProjectParameters = new List<string>();
            }

            // These writes change the caller's configuration object, so stored file names do not
            // carry into the wizard run.
            this._config.SigmaFileName = null;
            this._config.LibraryFileName = null;
            this._config.UpdateSigmaFile = false;
            this._config.OpenInSigmaAfterExport = true;

            // Otherwise Scope keeps its enum default.
            if (_config.ExportAllCategories)
            {
                _scope = WizardScope.AllElements;
            }
        }

        /// <summary>
        /// Appends ten fixed choices, or thirteen when includeRegExs is set, without clearing
        /// existing items. The quoted and RegEx entries show the same syntax that
        /// SetDropDownFromParameter writes back.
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
        /// Order is an optional blank entry, then the fixed choices, then additionals; additionals
        /// must not be null, because foreach would throw on it.
        /// </summary>
        internal void PopulateDropDown(ComboBox cmb, bool includeBlank, bool includeRegExs, List<String> additionals)
        {
            if (includeBlank)
            {
                cmb.Items.Add("");
            }
            this.PopulateDropDown(cmb, includeRegExs);

            foreach (string additional in additionals)
            {
                cmb.Items.Add(additional);
            }
        }

        /// <summary>
        /// A null parameter leaves the combo untouched. Text-based types write text: FixedText with
        /// Value Walls gives "Walls" in quotes, and RegEx with Value "a";"b" gives RegEx("a";"b").
        /// Every other type selects the first item whose text equals the enum name, ignoring case.
        /// When no item matches, the combo is left as it was.
        /// </summary>
        public void SetDropDownFromParameter(ComboBox cmb, GroupByParameter parameter)
        {
            if (parameter == null)
                return;

            string name;

            switch (parameter.ParameterType)
            {
                case GroupByParameterType.Undefined:
                    cmb.Text = "";
                    break;

                case GroupByParameterType.NamedParameter:
                    cmb.Text = parameter.Value;
                    break;

                case GroupByParameterType.FixedText:
                    cmb.Text = String.Format("\"{0}\"", parameter.Value);
                    break;

                case GroupByParameterType.RegEx:
                    cmb.Text = String.Format("RegEx({0})", parameter.Value);
                    break;

                case GroupByParameterType.RegExAdv:
                    cmb.Text = String.Format("RegExAdv({0})", parameter.Value);
                    break;

                default:
                    name = parameter.ParameterType.ToString();
                    for (int n = 0; n < cmb.Items.Count; n++)
                    {
                        if (String.Compare(cmb.Items[n].ToString(), name, true) == 0)
                        {
                            cmb.SelectedIndex = n;
                            break;
                        }
                    }
                    break;
            }
        }


        /// <summary>
        /// Comma-separated names of the categories that have at least one object type to export.
        /// For example, Walls with an exported type, Doors with none and Floors with one give
        /// "Walls, Floors". With ExportAllCategories set, every category that has any object type
        /// is listed; categories without object types are never listed.
        /// </summary>
        public string CategoriesStructureToString
        {
            get
            {
                StringBuilder sb = new StringBuilder();

                foreach (ExportCategory cat in this._config.Categories.Values)
                {
                    bool export = false;

                    foreach (ExportObjectType objType in cat.ObjectTypes.Values)
                    {
                        if (this._config.ExportAllCategories || objType.Export)
                        {
                            export = true;
                            break;
                        }
                    }

                    if (!export)
                    {
                        continue;
                    }

                    // The separator goes only between names, so there is no leading or trailing
                    // comma.
                    if (sb.Length != 0)
                    {
                        sb.Append(", ");
                    }
                    sb.Append(cat.Name);
                }
                
                return sb.ToString();
            }
        }
	}
}
