/*
 * Hosts the export wizard as a WPF navigation window owned by the Revit main window. It also
 * defines WizardData, the state object that every wizard page shares through its DataContext. The
 * constructor picks the first page: the intro page when the configuration folder holds .srixml
 * files, otherwise WizardPage1. Pages write their choice to WizardData.Result, set DialogResult
 * and close the window, and the caller reads the choice from the WizardData property. WizardData
 * also fills and sets the group-by combo boxes used by the pages.
 */
using System;
using System.Windows.Navigation;
using Autodesk.Revit.UI;
using System.Windows.Interop;
using Sigma;
using System.Windows;
using AlviRia.Sigma.Integrations.Revit2020.ExportConfiguration;
using System.Collections.Generic;
using System.IO;

namespace AlviRia.Sigma.Integrations.Revit2020.SigmaWizard
{
    /// <summary>
    /// Interaction logic for WizardDialogBox.xaml
    /// </summary>
    public partial class WizardDialogBox : NavigationWindow
    {
        private WizardData wizardData = null;

        public WizardData WizardData { get { return this.wizardData; } }

        /// <summary>
        /// Height limit taken from the XAML before any page changes MinHeight; AdjustHeight never
        /// shrinks MinHeight below it.
        /// </summary>
        private double _defaultMinHeight;
        public WizardDialogBox(string revitFileName, ExportConfiguration.ExportConfiguration config, List<string> revitProjectParameters, IExportConfigurationData exportConfigurationData)
        {
            InitializeComponent();

            // Makes the Revit application window the owner of this WPF window, so the dialog stays
            // above Revit and CenterOwner has a window to centre on.
            System.Windows.Interop.IWin32Window win = new RevitUtilities.WindowHandle(Autodesk.Windows.ComponentManager.ApplicationWindow);
            WindowInteropHelper helper = new WindowInteropHelper(this);
            helper.Owner = win.Handle;

            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            _defaultMinHeight = this.MinHeight;

            wizardData = new WizardData(revitFileName, config, revitProjectParameters, exportConfigurationData);

            // Uses the same test as WizardIntro's file list, so the intro page is shown only when
            // it will have files to list.
            if (ConfigurationFilesExist(wizardData.ConfigData.ExtensibleStorage.ConfigPath))
            {
                WizardIntro page = new WizardIntro(wizardData);
                this.NavigationService.Navigate(page);
            }
            else
            {
                WizardPage1 page = new WizardPage1(wizardData);
                this.NavigationService.Navigate(page);
            }
        }

        /// <summary>
        /// Returns false for a null, empty or missing folder, and searches only the top level of
        /// the folder.
        /// </summary>
        private bool ConfigurationFilesExist(string path)
        {
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
                return false;

            string[] files = Directory.GetFiles(path, "*.srixml");

            return files.Length > 0;
        }

        /// <summary>
        /// The new height becomes the new MinHeight as well, so a window only gets smaller when a
        /// positive shrink is given. For example, with MinHeight 500, a default of 400 and shrink
        /// 150, the limit is 350 and is raised to 400. A request for 380 is then raised to 400, and
        /// both MinHeight and Height become 400.
        /// </summary>
        public void AdjustHeight(double newHeight, double shrink)
        {
            double min = this.MinHeight;

            if (shrink > 0)
            {
                min -= shrink;
                if (min < _defaultMinHeight)
                {
                    min = _defaultMinHeight;
                }
            }

            if (newHeight < min)
                newHeight = min;

            if (this.Height != newHeight)
            {
                this.MinHeight = newHeight;
                this.Height = newHeight;
            }
        }
    }

    public class WizardData
    {
        private string _revitFileName;
        private WizardResult _wizardResult;

        private ExportConfiguration.ExportConfiguration _config = null;
        private List<string> _revitProjectParameters = null;
        private IExportConfigurationData _exportConfigurationData = null;

        /// <summary>
        /// Starts at SelectedElements unless the configuration already exports all categories.
        /// </summary>
        private WizardScope _scope = WizardScope.SelectedElements;
        /// <summary>
        /// Stays true unless the intro page's Next button clears it; WizardPage1 shows its advanced
        /// label only while it is true.
        /// </summary>
        private bool _advancedLink = true;

        public WizardData(
            string revitFileName,
            ExportConfiguration.ExportConfiguration config,
            List<string> revitProjectParameters, 
            IExportConfigurationData exportConfigurationData)
        {
            // config and exportConfigurationData are required, revitFileName may be null, and a
            // null parameter list becomes an empty one.
            if (config == null) throw new System.ArgumentNullException("config");
            if (exportConfigurationData == null) throw new System.ArgumentNullException("exportConfigurationData");

            _revitFileName = revitFileName;
            _config = config;
            _exportConfigurationData = exportConfigurationData;

            _revitProjectParameters = revitProjectParameters;
            if (_revitProjectParameters == null)
                _revitProjectParameters = new List<string>();

            // Changes the caller's configuration object itself: the output and library names are
            // cleared, the file is never updated in place, and Sigma opens after export.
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
        /// Most of these entries must spell their GroupByParameterType names, because the default
        /// case of SetDropDownFromParameter selects items by matching the enum name without regard
        /// to case.
        /// </summary>
        internal void PopulateDropDown(System.Windows.Controls.ComboBox cmb, bool includeRegExs)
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
        /// The optional blank goes first, so it sits at index 0, and the extra names come after the
        /// standard entries. additionals must not be null.
        /// </summary>
        internal void PopulateDropDown(System.Windows.Controls.ComboBox cmb, bool includeBlank, bool includeRegExs, List<string> additionals)
        {
            if (includeBlank)
                cmb.Items.Add("");

            PopulateDropDown(cmb, includeRegExs);

            foreach (string t in additionals)
                cmb.Items.Add(t);
        }

        /// <summary>
        /// Turns a stored group-by setting back into combo-box text. Fixed text is wrapped in
        /// quotes, so abc shows as "abc", and regular expressions are wrapped as RegEx(...) or
        /// RegExAdv(...). Any other type selects the item whose text equals the enum name, for
        /// example Level. If no item matches, the selection is left unchanged, and a null parameter
        /// leaves the box untouched.
        /// </summary>
        public void SetDropDownFromParameter(System.Windows.Controls.ComboBox cmb, GroupByParameter parameter)
        {
            if (parameter == null)
                return;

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
                    string key = parameter.ParameterType.ToString();
                    for (int i = 0; i < cmb.Items.Count; i++)
                    {
                        string val = cmb.Items[i].ToString();
                        if (string.Compare(val, key, true) == 0)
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

        /// <summary>
        /// The setter ignores the value; the result always comes from the configuration.
        /// </summary>
        public bool IsAnyCategorySelected { get { return _config.IsAnyCategorySelected; } set { } }

        public bool UseTemplate
        {
            get { return _config.UseTemplateFile; }
            set { _config.UseTemplateFile = value; }
        }

        public bool AdvancedLink
        {
            get { return _advancedLink; }
            set { _advancedLink = value; }
        }

        public WizardResult Result
        {
            get { return _wizardResult; }
            set { _wizardResult = value; }
        }

        /// <summary>
        /// Lists the categories with at least one exported object type, separated by commas, in the
        /// order the dictionary yields them. When ExportAllCategories is set, every category with
        /// any object type is listed. For example, Walls with one exported type, Doors with none
        /// and Floors with one give "Walls, Floors". A category with no object types never appears.
        /// </summary>
        public string CategoriesStructureToString
        {
            get
            {
                System.Text.StringBuilder strBuilder = new System.Text.StringBuilder();
                foreach (var eCategory in _config.Categories.Values)
                {
                    bool catExportable = false;
                    foreach (var eType in eCategory.ObjectTypes.Values)
                    {
                        if (_config.ExportAllCategories || eType.Export)
                        {
                            catExportable = true;
                            break;
                        }
                    }
                    if (catExportable)
                    {
                        if (strBuilder.Length != 0)
                            strBuilder.Append(", ");
                        strBuilder.Append(eCategory.Name);
                    }
                }

                return strBuilder.ToString();
            }
        }
    }
}
