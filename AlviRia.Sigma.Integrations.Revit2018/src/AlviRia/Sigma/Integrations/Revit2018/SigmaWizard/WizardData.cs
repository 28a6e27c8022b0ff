/*
 * Holds the state shared by every wizard page: the export configuration, the project parameter
 * names, the configuration data source, the chosen scope and the outcome reported back to
 * WizardCommand. The constructor edits the caller's configuration object in place, clearing output
 * file names and setting export flags. It derives the starting scope from ExportAllCategories.
 * Pages use it as their DataContext. Its helper methods fill group-by combo boxes and select the
 * matching entry, and CategoriesStructureToString summarizes which categories will be exported.
 */
using Autodesk.Revit.DB;
using AlviRia.Sigma.Integrations.Revit2018.ExportConfiguration;
using AlviRia.Sigma.Integrations.Revit2018.RevitProjectParameters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Controls;

namespace AlviRia.Sigma.Integrations.Revit2018.SigmaWizard
{
    public enum WizardScope { AllElements, SelectedElements, CategoryType };

    public class WizardData
    {
        private string _revitFileName;
        private ExportConfiguration.ExportConfiguration _config = null;
        private List<string> _revitProjectParameters = null;
        private IExportConfigurationData _exportConfigurationData = null;
        /// <summary>
        /// Starts as SelectedElements unless the configuration already exports all categories.
        /// </summary>
        private WizardScope _scope = WizardScope.SelectedElements;
        /// <summary>
        /// Stays true until the intro page's Next clears it; WizardPage1 shows its advanced label
        /// only while it is true.
        /// </summary>
        private bool _advancedLink = true;

        /// <summary>
        /// Written by a page just before it closes the dialog, and read by WizardCommand
        /// afterwards.
        /// </summary>
        private WizardResult _wizardResult;

        public WizardData(string revitFileName, AlviRia.Sigma.Integrations.Revit2018.ExportConfiguration.ExportConfiguration config, List<string> revitProjectParameters, IExportConfigurationData exportConfigurationData)
        {
            // The configuration and its data source are required, but revitFileName may be null.
            if (config == null) throw new ArgumentNullException("config");
            if (exportConfigurationData == null) throw new ArgumentNullException("exportConfigurationData");

            _revitFileName = revitFileName;
            _config = config;
            _exportConfigurationData = exportConfigurationData;

            _revitProjectParameters = revitProjectParameters;
            // A null parameter list is replaced by an empty one, so RevitProjectParameters is
            // never null.
            if (_revitProjectParameters == null) _revitProjectParameters = new List<string>();

            // This modifies the same configuration instance WizardCommand holds, so these resets
            // are visible to it after the dialog closes.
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
        /// Item text is what SetDropDownFromParameter matches against, so renaming an entry breaks
        /// the selection of that parameter type.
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
        /// Items are added in this order: optional blank, the standard list, then additionals;
        /// additionals must not be null.
        /// </summary>
        internal void PopulateDropDown(ComboBox cmb, bool includeBlank, bool includeRegExs, List<string> additionals)
        {
            if (includeBlank) cmb.Items.Add("");
            PopulateDropDown(cmb, includeRegExs);
            foreach (string add in additionals) cmb.Items.Add(add);
        }

        /// <summary>
        /// Turns a stored parameter back into combo text; for example FixedText with value Wall
        /// shows as "Wall" in quotes, and RegEx with value "a";"b" shows as RegEx("a";"b").
        /// </summary>
        public void SetDropDownFromParameter(System.Windows.Controls.ComboBox cmb, GroupByParameter parameter)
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
                    cmb.Text = string.Format("\"{0}\"", parameter.Value);
                    break;
                case GroupByParameterType.RegEx:
                    cmb.Text = string.Format("RegEx({0})", parameter.Value);
                    break;
                case GroupByParameterType.RegExAdv:
                    cmb.Text = string.Format("RegExAdv({0})", parameter.Value);
                    break;
                default:
                    // Other types select the item whose text equals the enum name, ignoring case,
                    // so Level selects "Level"; with no match the selection is left unchanged.
                    string typeName = parameter.ParameterType.ToString();
                    for (int i = 0; i < cmb.Items.Count; i++)
                    {
                        string itemStr = cmb.Items[i].ToString();
                        if (string.Compare(itemStr, typeName, true) == 0)
                        {
                            cmb.SelectedIndex = i;
                            break;
                        }
                    }
                    break;
            }
            
        }

        #region Properties
        public AlviRia.Sigma.Integrations.Revit2018.ExportConfiguration.ExportConfiguration Config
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
            get { return _scope; }
            set { _scope = value; }
        }

        public bool IsAnyCategorySelected
        {
            // The getter reads the configuration, and the setter discards any value assigned.
            get { return _config.IsAnyCategorySelected; }
            set 
            {
            }
        }
        
        public bool UseTemplate
        {
            // Reads and writes straight through to the configuration's UseTemplateFile.
            get { return _config.UseTemplateFile; }
            set 
            { 
                _config.UseTemplateFile = value;
            }
        }

        public bool AdvancedLink
        {
            get { return _advancedLink; }
            set { _advancedLink = value; }
        }

        public WizardResult Result
        {
            get { return _wizardResult; }
            set
            {
                _wizardResult = value;
            }
        }

        public string CategoriesStructureToString
        {
            get
            {
                StringBuilder s = new StringBuilder();

                // A category is listed if any of its object types is marked for export, or
                // whenever ExportAllCategories is set; a category with no object types is never
                // listed. For example, Walls with one exported type and Doors with none gives
                // "Walls".
                foreach (ExportCategory category in _config.Categories.Values)
                {
                    bool inc = false;

                    foreach (ExportObjectType objectType in category.ObjectTypes.Values)
                    {
                        if (_config.ExportAllCategories || objectType.Export)
                        {
                            inc = true;
                            break;
                        }
                    }

                    if (inc)
                    {
                        if (s.Length != 0) s.Append(", ");
                        s.Append(category.Name);
                    }
                }

                return s.ToString();

            }
        }

        #endregion

    }
}
