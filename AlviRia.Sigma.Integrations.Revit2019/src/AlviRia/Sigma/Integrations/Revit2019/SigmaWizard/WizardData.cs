/*
 * Holds the state that every wizard page shares through its DataContext. This covers the export
 * configuration, the model's project parameter names, the storage access object, the chosen scope,
 * and the result that WizardCommand reads once the dialog closes. The constructor resets the
 * configuration's output settings on the caller's own object, so later page edits reach the
 * command directly. It also offers combo box helpers that fill the group-by choices and show a
 * GroupByParameter as text, plus a summary of the selected categories.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using AlviRia.Sigma.Integrations.Revit2019.ExportConfiguration;

namespace AlviRia.Sigma.Integrations.Revit2019.SigmaWizard
{
    /// <summary>
    /// WizardPage1 turns this into config.ExportAllCategories when it unloads.
    /// </summary>
    public enum WizardScope
    {
        SelectedElements,
        AllElements
    }

    /// <summary>
    /// WizardCommand reloads stored settings for RunAutomatic, exports the wizard's settings for
    /// Completed and opens the settings command for OpenAdvancedSettings.
    /// </summary>
    public enum WizardResult
    {
        RunAutomatic,
        Completed,
        OpenAdvancedSettings
    }

    public class WizardData
    {
        private string _revitFileName;
        private ExportConfiguration.ExportConfiguration _config = null;
        private List<string> _revitProjectParameters = null;

        private IExportConfigurationData _exportConfigurationData = null;

        private WizardScope _scope = WizardScope.SelectedElements;

        /// <summary>
        /// Starts true; WizardIntro's Next clears it, and WizardPage1 shows its advanced label only
        /// while it is true.
        /// </summary>
        private bool _advancedLink = true;

        /// <summary>
        /// Left unset it holds the first member, RunAutomatic, so a dialog closed without any page
        /// setting Result reads as RunAutomatic.
        /// </summary>
        private WizardResult _wizardResult;


        /// <summary>
        /// config and exportConfigurationData must not be null; revitFileName is not checked, and a
        /// null parameter list becomes an empty one.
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

            //clear some config parameters to let the wizard go on browsing Revit file
            _config.SigmaFileName = null;
            _config.LibraryFileName = null;
            _config.UpdateSigmaFile = false;
            _config.OpenInSigmaAfterExport = true;

            // Starts the scope on AllElements when the stored configuration already exports every
            // category.
            if (_config.ExportAllCategories)
            {
                _scope = WizardScope.AllElements;
            }
        }

        /// <summary>
        /// Adds ten fixed entries in a fixed order, plus three pattern entries when includeRegExs
        /// is true.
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
        /// With includeBlank the empty entry lands at index 0, ahead of the fixed entries; the
        /// additional names follow in list order.
        /// </summary>
        internal void PopulateDropDown(ComboBox cmb, bool includeBlank, bool includeRegExs, List<string> additionals)
        {
            if (includeBlank) cmb.Items.Add("");

            PopulateDropDown(cmb, includeRegExs);

            foreach (string s in additionals)
                cmb.Items.Add(s);

        }

        /// <summary>
        /// A null parameter leaves the combo box as it was. For example, FixedText with value abc
        /// shows "abc" in quotes, and RegEx with value "a";"b" shows RegEx("a";"b").
        /// </summary>
        public void SetDropDownFromParameter(ComboBox cmb, GroupByParameter parameter)
        {
            if (parameter == null) return;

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
                    // Other types are shown by selecting the item that matches the enum name,
                    // ignoring case, such as Level. If nothing matches, the selection stays
                    // unchanged.
                    string s = parameter.ParameterType.ToString();
                    for (int i = 0; i < cmb.Items.Count; i++)
                    {
                        string item = cmb.Items[i].ToString();
                        if (String.Compare(item, s, true) == 0)
                        {
                            cmb.SelectedIndex = i;
                            break;
                        }
                    }

                    break;
            }
        }

        public ExportConfiguration.ExportConfiguration Config { get { return _config; } }
        public List<string> RevitProjectParameters { get { return _revitProjectParameters; } }

        public IExportConfigurationData ConfigData { get { return _exportConfigurationData; } }

        public string RevitFileName { get { return _revitFileName; } set { _revitFileName = value; } }
        public WizardScope Scope { get { return _scope; } set { _scope = value; } }
        public bool IsAnyCategorySelected { get { return _config.IsAnyCategorySelected; } set { } }

        public bool UseTemplate { get { return _config.UseTemplateFile; } set { _config.UseTemplateFile = value; } }

        public bool AdvancedLink { get { return _advancedLink; } set { _advancedLink = value; } }

        public WizardResult Result { get { return _wizardResult; } set { _wizardResult = value; } }

        public String CategoriesStructureToString
        {
            get 
            {
                StringBuilder sb = new StringBuilder();
                foreach (ExportCategory thisCategory in _config.Categories.Values)
                {
                    bool bCategoryIsSelected = false;
                    foreach (ExportObjectType objectType in thisCategory.ObjectTypes.Values)
                    {
                        if (_config.ExportAllCategories || objectType.Export)
                        {
                            bCategoryIsSelected = true;
                            break;
                        }
                    }

                    if (bCategoryIsSelected)
                    {
                        if (sb.Length != 0) sb.Append(", ");
                        sb.Append(thisCategory.Name);
                    }
                }

                return sb.ToString();
            }
        }

    }
}
