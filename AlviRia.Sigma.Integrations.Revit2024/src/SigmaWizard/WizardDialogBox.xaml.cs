/*
 * Hosts the wizard pages in a WPF navigation window owned by Revit's main window, together with
 * WizardData, the state object that every page uses as its DataContext. The constructor picks the
 * first page: the intro when .srixml configuration files exist in the configuration folder,
 * otherwise WizardPage1. Pages record the user's choice in WizardData.Result and close the window
 * with DialogResult true, and WizardCommand reads that result after ShowDialog returns. WizardData
 * also fills the group-by combo boxes, turns a GroupByParameter back into combo text and
 * summarises the categories that will be exported.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Navigation;
using System.Windows.Threading;
using Autodesk.Revit.DB;
using AlviRia.Sigma.Integrations.Revit2024.ExportConfiguration;
using AlviRia.Sigma.Integrations.Revit2024.RevitMappingData;

namespace AlviRia.Sigma.Integrations.Revit2024.SigmaWizard
{
    /// <summary>
    /// Interaction logic for WizardDialogBox.xaml
    /// </summary>
    public partial class WizardDialogBox : NavigationWindow
    {
        private readonly WizardData wizardData;
        /// <summary>
        /// Minimum height from the markup, taken before any AdjustHeight call; shrinking never goes
        /// below it.
        /// </summary>
        private readonly double _defaultMinHeight;
        public WizardData WizardData { get { return this.wizardData; } }
        
        public WizardDialogBox(Document doc, ExportConfiguration.ExportConfiguration config, List<string> revitProjectParameters, IExportConfigurationData exportConfigurationData)
        {
            InitializeComponent();

            // Setting the owner through the interop helper keeps the dialog above Revit, and
            // CenterOwner needs that owner to position the window.
            System.Windows.Interop.IWin32Window win32Window =
              new RevitUtilities.WindowHandle(Autodesk.Windows.ComponentManager.ApplicationWindow);
            
            WindowInteropHelper helper = new WindowInteropHelper(this);
            helper.Owner = win32Window.Handle;
            this.WindowStartupLocation= WindowStartupLocation.CenterOwner;

            _defaultMinHeight = MinHeight;

            this.wizardData = new WizardData(doc.PathName, config, revitProjectParameters, exportConfigurationData);

            // Uses the same top-folder .srixml check as WizardIntro, so the intro only appears
            // when it has files to list.
            if(ConfigurationFilesExist(wizardData.ConfigData.ExtensibleStorage.ConfigPath))
            {
                WizardIntro intro = new WizardIntro(wizardData, doc);
                NavigationService.Navigate(intro);
            }
            else
            {
                WizardPage1 page = new WizardPage1(wizardData);
                NavigationService.Navigate(page);
            }
        }

        /// <summary>
        /// A null, empty or missing path gives false; GetFiles without a SearchOption looks only at
        /// the top folder, so subfolders are not searched.
        /// </summary>
        private bool ConfigurationFilesExist(string path)
        {
            if(!String.IsNullOrEmpty(path) && Directory.Exists(path))
            {
                string[] srixmlFiles = Directory.GetFiles(path, "*.srixml");

                return srixmlFiles.Length > 0;
            }

            return false;
        }

        /// <summary>
        /// Example: with MinHeight 500, a default of 400 and shrink 150, the floor becomes 350 and
        /// is clamped to 400, so a request for 380 is raised to 400. With shrink 0 and MinHeight
        /// 600, a request for 550 is raised to 600, and nothing changes if Height is already 600.
        /// </summary>
        public void AdjustHeight(double newHeight, double shrink)
        {            
            double currentMinHeight = MinHeight;
            if (shrink > 0)
            {
                currentMinHeight -= shrink;
                if (currentMinHeight < _defaultMinHeight)
                {
                    currentMinHeight = _defaultMinHeight;
                }
            }
            if (newHeight < currentMinHeight)
            {
                newHeight = currentMinHeight;
            }
            // MinHeight follows the new height, so only a positive shrink can let a later call go
            // lower.
            if (Height != newHeight)
            {
                MinHeight = newHeight;
                Height = newHeight;
            }
        }        
    }

    /// <summary>
    /// Shared state for the dialog and its pages. It holds the same configuration object that
    /// WizardCommand later exports, so every page edits that object in place.
    /// </summary>
    public class WizardData
    {
        private string _revitFileName;
        private readonly ExportConfiguration.ExportConfiguration _config;
        private readonly List<string> _revitProjectParameters;
        private readonly IExportConfigurationData _exportConfigurationData;
        private WizardScope _scope;
        private WizardResult _wizardResult;
        /// <summary>
        /// True by default so WizardPage1 shows its advanced settings label; the intro's Next
        /// button clears it.
        /// </summary>
        private bool _advancedLink = true;

        public WizardData(string revitFileName, ExportConfiguration.ExportConfiguration config,
            List<string> revitProjectParameters, IExportConfigurationData exportConfigurationData)
        {
            _revitFileName = revitFileName;
            // A null config or configuration data is rejected at once, while a null parameter list
            // becomes an empty one.
            _config = config ?? throw new ArgumentNullException("config");
            _exportConfigurationData = exportConfigurationData ?? throw new ArgumentNullException("exportConfigurationData");
            _revitProjectParameters = revitProjectParameters;
            if (_revitProjectParameters == null)
            {
                _revitProjectParameters = new List<string>();
            }
            // Each wizard run starts with no Sigma or library file, no update of an existing file,
            // and opening in Sigma after export; WizardCommand later sets the Sigma file name.
            _config.SigmaFileName = null;
            _config.LibraryFileName = null;
            _config.UpdateSigmaFile = false;
            _config.OpenInSigmaAfterExport = true;
            // Otherwise the scope keeps the enum's default value; WizardPage1 writes the scope
            // back into ExportAllCategories when it unloads.
            if (_config.ExportAllCategories)
            {
                _scope = WizardScope.AllElements;
            }
        }

        /// <summary>
        /// The RegEx entries are templates with placeholder expressions for the user to edit.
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
        /// Order is: the optional blank entry, then the fixed list, then the additionals in their
        /// given order. additionals must not be null, since foreach over null throws.
        /// </summary>
        internal void PopulateDropDown(System.Windows.Controls.ComboBox cmb, bool includeBlank, bool includeRegExs, List<string> additionals)
        {
            if (includeBlank)
            {
                cmb.Items.Add("");
            }
            this.PopulateDropDown(cmb, includeRegExs);
            foreach (string item in additionals)
            {
                cmb.Items.Add(item);
            }
        }

        /// <summary>
        /// A null parameter leaves the combo unchanged.
        /// </summary>
        public void SetDropDownFromParameter(System.Windows.Controls.ComboBox cmb, GroupByParameter parameter)
        {
            string result;
            if (parameter == null)
            {
                return;
            }
            switch (parameter.ParameterType)
            {
                case GroupByParameterType.Undefined:
                    {
                        cmb.Text = "";
                        return;
                    }
                case GroupByParameterType.NamedParameter:
                    {
                        cmb.Text = parameter.Value;
                        return;
                    }
                case GroupByParameterType.FixedText:
                    {
                        // Quoted the same way as the "Fixed text" entry, so the text reads back as
                        // fixed text.
                        cmb.Text = String.Format("\"{0}\"", parameter.Value);
                        return;
                    }
                case GroupByParameterType.RegEx:
                    {
                        cmb.Text = String.Format("RegEx({0})", parameter.Value);
                        return;
                    }
                case GroupByParameterType.RegExAdv:
                    {
                        cmb.Text = String.Format("RegExAdv({0})", parameter.Value);
                        return;
                    }
                // Other types are matched by enum name against the items, ignoring case; for
                // example, a type whose name is "family" selects "Family". If nothing matches, the
                // selection is left as it was.
                default:
                    {
                        result = parameter.ParameterType.ToString();
                        for (int i = 0; i < cmb.Items.Count; i++)
                        {
                            if (String.Compare(cmb.Items[i].ToString(), result, true) == 0)
                            {
                                cmb.SelectedIndex = i;
                                return;
                            }
                        }
                        break;
                    }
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

        /// <summary>
        /// Lists the categories that have at least one object type, as comma-separated names in the
        /// order of the dictionary's values. When not every category is exported, a category also
        /// needs at least one object type with Export set. Example: Walls with one exported type
        /// and Doors with none gives "Walls". A category with no object types is never listed.
        /// </summary>
        public string CategoriesStructureToString
        {
            get
            {
                System.Text.StringBuilder catsString = new System.Text.StringBuilder();

                foreach (ExportCategory cat in _config.Categories.Values)
                {
                    bool catFound = false;
                    foreach (ExportObjectType objType in cat.ObjectTypes.Values)
                    {
                        if (_config.ExportAllCategories)
                        {
                            catFound = true;
                            break;
                        }
                        else
                        {
                            if(objType.Export)
                            {
                                catFound = true;
                                break;
                            }
                        }                        
                    }

                    if (catFound)
                    {
                        if (catsString.Length > 0)
                        {
                            catsString.Append(", ");
                        }
                        catsString.Append(cat.Name);
                    }
                }

                return catsString.ToString();
            }
        }
    }
}
