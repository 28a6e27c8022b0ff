using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using AlviRia.Sigma.Data;
using AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration;
using AlviRia.Sigma.Integrations.Revit2026.Properties;
using AlviRia.Sigma.Model;

namespace AlviRia.Sigma.Integrations.Revit2026;

/// <summary>
/// Contains functions used in the import and export dialogue forms
/// </summary>
public static class ImportExportFormUtils
{
    /// <summary>
    /// Populates the drop down.
    /// </summary>
    /// <param name="cmb">The CMB.</param>
    /// <param name="includeRegExs">if set to <c>true</c> [include reg exs].</param>
    internal static void PopulateDropDown(ComboBox cmb, bool includeRegExs)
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
        // The quotes are part of the item text and mark the fixed-text option, matching the format
        // written by SetDropDownFromParameter.
        cmb.Items.Add("\"Fixed text\"");

        if (includeRegExs)
        {
            cmb.Items.Add("ContainsNumber");
            cmb.Items.Add("RegEx(\"expr1\";\"expr2\")");
            cmb.Items.Add("RegExAdv(Fieldname;\"expr1\";\"expr2\")");
        }
    }

    /// <summary>
    /// Populates the drop down.
    /// </summary>
    /// <param name="cmb">The comboBox to populate.</param>
    /// <param name="includeBlank">if set to <c>true</c> an empty entry is included.</param>
    /// <param name="includeRegExs">if set to <c>true</c> regular expression entries are included</param>
    /// <param name="additionals">Additional items to include</param>
    internal static void PopulateDropDown(ComboBox cmb, bool includeBlank, bool includeRegExs, List<string> additionals)
    {
        if (includeBlank)
        {
            // The blank entry goes first, ahead of the standard items.
            cmb.Items.Add("");
        }

        // Additional items are appended after the standard and regex entries, so the standard
        // indexes keep their positions.
        PopulateDropDown(cmb, includeRegExs);

        // Additionals to the dropdown
        foreach (var add in additionals)
        {
            cmb.Items.Add(add);
        }
    }

    /// <summary>
    /// Sets up the drop down from a specified parameter definition, with correct values
    /// selected and textbox text displayed
    /// </summary>
    /// <param name="cmb">The comboBox to set up</param>
    /// <param name="parameter">The parameter definition.</param>
    internal static void SetDropDownFromParameter(ComboBox cmb, GroupByParameter parameter)
    {
        // A null parameter leaves the combo box untouched.
        if (parameter == null)
            return;

        // Check the source type and find corresponding dd option
        switch (parameter.ParameterType)
        {
            case GroupByParameterType.Undefined:
                cmb.Text = "";
                break;
            case GroupByParameterType.NamedParameter:
                cmb.Text = parameter.Value;
                break;
            case GroupByParameterType.FixedText:
                // Fixed text is wrapped in quotes, as in the drop-down entry, so it can be told
                // apart from a parameter name.
                cmb.Text = $"\"{parameter.Value}\"";
                break;
            case GroupByParameterType.RegEx:
                cmb.Text = $"RegEx({parameter.Value})";
                break;
            case GroupByParameterType.RegExAdv:
                cmb.Text = $"RegExAdv({parameter.Value})";
                break;
            default:
                // Default - simply load corresponding DD value
                var val = parameter.ParameterType.ToString();
                for (var i = 0; i < cmb.Items.Count; i++)
                {
                    if (string.Compare(cmb.Items[i].ToString(), val, true) == 0)
                    {
                        cmb.SelectedIndex = i;
                        break;
                    }
                }

                break;
        }
    }

    /// <summary>
    /// Loads the configuration from SIGMA file.
    /// </summary>
    /// <param name="config">The configuration.</param>
    /// <param name="sigmaFileName">Name of the SIGMA file.</param>
    /// <param name="revitProperty">The revit property.</param>
    /// <param name="doc">The document.</param>
    internal static void LoadConfigFromSigmaFile(ExportConfiguration.ExportConfiguration config, string sigmaFileName, string revitProperty, Document doc)
    {
        // Load configuration from Sigma file, if exists
        if (File.Exists(sigmaFileName) && new FileInfo(sigmaFileName).Extension == ".sig")
        {
            IDataProvider provider = new XmlFileDataProvider(sigmaFileName);
            var repository = new SigmaFileRepository();
            ExternalDataSource source = null;

            var sf = repository.Load(provider);
            if (sf != null)
            {
                // The project-number match is tried first; the path match is used only when that
                // finds nothing.
                source = repository.FindExternalDataSourceByTypeAndProperty(SigmaFileExporter.RevitExternalDataProviderTypeName, "projectnumber", revitProperty, sf);
                if (source == null)
                {
                    source = repository.FindExternalDataSourceByTypeAndProperty(SigmaFileExporter.RevitExternalDataProviderTypeName, "path", revitProperty, sf);
                }
            }

            if (source != null)
            {
                // If corresponding configuration found, copy over into export configuration
                config.LoadFromProvider(source.Provider, doc);
            }
        }
    }

    /// <summary>
    /// Loads Sigma default settings for project library exports.
    /// </summary>
    /// <param name="config">The configuration.</param>
    public static void SetCostBreakdownStructureForProjectLibrary(ExportConfiguration.ExportConfiguration config)
    {
        // Build Cost Breakdown Structure from defaults settings
        config.CostBreakdownStructure.Clear();
        config.CostBreakdownStructure.Add(new GroupByParameter(GroupByParameterType.Category));
        config.CostBreakdownStructure.Add(new GroupByParameter(GroupByParameterType.ObjectType));
    }

    /// <summary>
    /// Loads Sigma default settings for project model exports.
    /// </summary>
    /// <param name="config">The configuration.</param>
    /// <param name="doc">The document.</param>
    public static void LoadFactorySettings(ExportConfiguration.ExportConfiguration config, Document doc)
    {
        // A default.srixml file placed next to the add-in assembly replaces the built-in defaults
        // below.
        var filename = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "default.srixml");

        if (File.Exists(filename))
        {
            LoadConfigFromFile(config, filename, doc);
        }
        else
        {
            // Build Cost Breakdown Structure from defaults settings
            config.CostBreakdownStructure.Clear();
            // Default grouping order: the fixed text "3D model" at the top, then Category, then
            // ObjectType.
            config.CostBreakdownStructure.Add(new GroupByParameter(GroupByParameterType.FixedText, "3D model"));
            config.CostBreakdownStructure.Add(new GroupByParameter(GroupByParameterType.Category));
            config.CostBreakdownStructure.Add(new GroupByParameter(GroupByParameterType.ObjectType));

            // Load factory settings into export configuration
            config.SigmaFileName = string.Empty;
            config.UpdateSigmaFile = false;
            config.UseTemplateFile = false;
            config.ExportAllCategories = true;
            config.ExportAllParameters = false;
            config.ExportDWF = false;
            config.ItemizeElements = true;
            config.SortBy = string.Empty;
            config.OpenInSigmaAfterExport = true;
            config.UnitTranslations.Clear();
            config.LibraryFileName = string.Empty;

            // Default ObjectType CostReference field settings
            config.ObjectTypeCostReferenceParameter.ParameterType = GroupByParameterType.NamedParameter;
            config.ObjectTypeCostReferenceParameter.Value = "Keynote";

            // Default Element CostReference field settings
            config.ElementCostReferenceParameter.FromString(null);

            // Default TextField field settings
            config.TextFieldParameter.FromString(null);

            // Default Category field settings
            config.CategoryParameter.FromString(null);

            // Default Operation field settings
            config.OperationParameter.FromString(null);

            // Clearing first avoids duplicate-key exceptions from the Add calls below when the
            // dictionary already holds entries.
            if (config.CustomFieldMappings == null)
            {
                config.CustomFieldMappings = new Dictionary<string, string>();
            }
            else
            {
                config.CustomFieldMappings.Clear();
            }

            // Default Mappings
            config.CustomFieldMappings.Add("Revit_Level", "Level");
            config.CustomFieldMappings.Add("Revit_ObjectType", "ObjectType");
            config.CustomFieldMappings.Add("Revit_PhaseCreated", "PhaseCreated");
            config.CustomFieldMappings.Add("Revit_PhaseDemolished", "PhaseDemolished");
            config.CustomFieldMappings.Add("Revit_Category", "Category");
            config.CustomFieldMappings.Add("Revit_Keynote", "Keynote");
            config.CustomFieldMappings.Add("Revit_Family", "Family");
            config.CustomFieldMappings.Add("Revit_Group", "Group");
            config.CustomFieldMappings.Add("Revit_Height", "Height");
            config.CustomFieldMappings.Add("Revit_Unconnected_Height", "Unconnected Height");
            config.CustomFieldMappings.Add("Revit_Width", "Width");
            config.CustomFieldMappings.Add("Revit_Length", "Length");
            config.CustomFieldMappings.Add("Revit_OmniClass_Number", "OmniClass Number");
            config.CustomFieldMappings.Add("Revit_OmniClass_Title", "OmniClass Title");

            // Default Category settings
            config.Categories.Clear();
            config.LogExportedObjects = false;
            config.LogNonExportedObjects = false;
        }
    }

    /// <summary>
    /// Stores the configuration in user settings
    /// </summary>
    public static void SaveConfigForCurrentUser(ExportConfiguration.ExportConfiguration config)
    {
        var sb = new StringBuilder();
        using (var sw = new StringWriter(sb))
        {
            var provider = new ExternalDataProvider();
            config.SaveForProvider(provider);
            var xmls = new System.Xml.Serialization.XmlSerializer(typeof(ExternalDataProvider));
            xmls.Serialize(sw, provider);

            Properties.Settings.Default.DefaultExportConfigurationXml = sb.ToString();
            Properties.Settings.Default.Save();
        }
    }

    internal static void SaveConfigToFile(ExportConfiguration.ExportConfiguration config, string filename)
    {
        var provider = new ExternalDataProvider();
        config.SaveForProvider(provider);
        // FileMode.Create truncates any existing file.
        using (var fs = new FileStream(filename, FileMode.Create))
        {
            var xmls = new System.Xml.Serialization.XmlSerializer(typeof(ExternalDataProvider));
            xmls.Serialize(fs, provider);
            fs.Close();
        }
    }

    /// <summary>
    /// Loads the configuration from specified file.
    /// </summary>
    /// <param name="config">The config.</param>
    /// <param name="filename">The filename.</param>
    /// <param name="doc">The Revit document</param>
    /// <returns>True if file is valid and was loaded.</returns>
    internal static bool LoadConfigFromFile(ExportConfiguration.ExportConfiguration config, string filename, Document doc)
    {
        // Returns false only when the file is missing; malformed XML makes Deserialize throw
        // rather than return false.
        if (!File.Exists(filename)) return false;
        using (TextReader reader = new StreamReader(filename))
        {
            var xmls = new System.Xml.Serialization.XmlSerializer(typeof(ExternalDataProvider));
            var provider = (ExternalDataProvider)xmls.Deserialize(reader);
            config.LoadFromProvider(provider, doc);
            return true;
        }
    }

    /// <summary>
    /// Determines whether the specified file is locked.
    /// </summary>
    /// <param name="filename">The filename.</param>
    /// <returns>
    /// true if the file is locked; otherwise, false.
    /// </returns>
    public static bool IsFileLocked(string filename)
    {
        // A missing file counts as not locked.
        if (!File.Exists(filename)) return false;
        try
        {
            // Try to open the file for reading and writing without changing it
            using (File.Open(filename, FileMode.Open, FileAccess.ReadWrite))
            {
                return false;
            }
        }
        catch (IOException)
        {
            // Either no permission or in use, either way, locked
            return true;
        }
        catch (UnauthorizedAccessException)
        {
            return true;
        }
    }
}
