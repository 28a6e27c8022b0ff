/*
 * Helpers behind the export settings form: they fill combo boxes with grouping choices, show a
 * GroupByParameter in that same text syntax, and move an ExportConfiguration in and out of
 * storage. Both save paths copy the configuration into an ExternalDataProvider and XML-serialise
 * it, to a file or to user settings. Loads reverse this, or take the provider from a matching
 * external data source inside a .sig file. Factory settings come from a default.srixml next to the
 * assembly when present, otherwise from hard-coded values.
 */
using AlviRia.Sigma.Data;
using AlviRia.Sigma.Integrations.Revit2025.ExportConfiguration;
using AlviRia.Sigma.Model;
using AlviRia.Sigma.Model.Libraries;

using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using ComboBox = System.Windows.Forms.ComboBox;

namespace AlviRia.Sigma.Integrations.Revit2025;

public static class ImportExportFormUtils
{
    /// <summary>
    /// Adds the fixed grouping choices in a set order; the three regular-expression forms are
    /// appended only when includeRegExs is true.
    /// </summary>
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
        cmb.Items.Add("\"Fixed text\"");
        if (includeRegExs)
        {
            cmb.Items.Add("ContainsNumber");
            cmb.Items.Add("RegEx(\"expr1\";\"expr2\")");
            cmb.Items.Add("RegExAdv(Fieldname;\"expr1\";\"expr2\")");
        }
    }

    /// <summary>
    /// An optional blank entry goes first so it sits at index 0, then the built-in choices, then
    /// the caller's extra entries; additionals must not be null or the loop throws.
    /// </summary>
    internal static void PopulateDropDown(ComboBox cmb, bool includeBlank, bool includeRegExs, List<string> additionals)
    {
        if (includeBlank)
        {
            cmb.Items.Add("");
        }
        PopulateDropDown(cmb, includeRegExs);
        foreach (var additional in additionals)
        {
            cmb.Items.Add(additional);
        }
    }

    /// <summary>
    /// A null parameter leaves the combo box untouched. Text forms match the drop-down syntax, e.g.
    /// FixedText with value 3D model shows as "3D model" in quotes, and RegEx with "a";"b" shows as
    /// RegEx("a";"b").
    /// </summary>
    internal static void SetDropDownFromParameter(ComboBox cmb, GroupByParameter parameter)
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
                cmb.Text = $"\"{parameter.Value}\"";
                break;
            case GroupByParameterType.RegEx:
                cmb.Text = $"RegEx({parameter.Value})";
                break;
            case GroupByParameterType.RegExAdv:
                cmb.Text = $"RegExAdv({parameter.Value})";
                break;
            default:
                // Remaining types, such as Category or ObjectType, select the item whose text
                // equals the enum name ignoring case; with no such item the selection does not
                // change.
                var text = parameter.ParameterType.ToString();
                for (var i = 0; i < cmb.Items.Count; i++)
                {
                    if (string.Compare(cmb.Items[i].ToString(), text, true) == 0)
                    {
                        cmb.SelectedIndex = i;
                        break;
                    }
                }
                break;
        }
    }

    internal static void LoadConfigFromSigmaFile(ExportConfiguration.ExportConfiguration config, string sigmaFileName, string revitProperty, Document doc)
    {
        if (File.Exists(sigmaFileName))
        {
            FileInfo fileInfo = new FileInfo(sigmaFileName);
            // The extension check is case-sensitive, so only a lowercase .sig is read; any other
            // file leaves config unchanged.
            if (fileInfo.Extension == ".sig")
            {
                var dataProvider = new XmlFileDataProvider(sigmaFileName);
                SigmaFileRepository repository = new SigmaFileRepository();
                ExternalDataSource externalDataProvider = null;
                var sigmaFile = repository.Load(dataProvider);
                if (sigmaFile != null)
                {
                    // The source is matched on projectnumber first and on path only if that fails;
                    // when neither matches, config is not changed.
                    externalDataProvider = repository.FindExternalDataSourceByTypeAndProperty(SigmaFileExporter.RevitExternalDataProviderTypeName, "projectnumber", revitProperty, sigmaFile);
                    if (externalDataProvider == null)
                    {
                        externalDataProvider = repository.FindExternalDataSourceByTypeAndProperty(SigmaFileExporter.RevitExternalDataProviderTypeName, "path", revitProperty, sigmaFile);
                    }
                }
                if (externalDataProvider != null)
                {
                    config.LoadFromProvider(externalDataProvider.Provider, doc);
                }
            }
        }
    }

    /// <summary>
    /// Replaces any existing breakdown with Category followed by ObjectType.
    /// </summary>
    public static void SetCostBreakdownStructureForProjectLibrary(ExportConfiguration.ExportConfiguration config)
    {
        config.CostBreakdownStructure.Clear();
        config.CostBreakdownStructure.Add(new GroupByParameter(GroupByParameterType.Category));
        config.CostBreakdownStructure.Add(new GroupByParameter(GroupByParameterType.ObjectType));
    }

    public static void LoadFactorySettings(ExportConfiguration.ExportConfiguration config, Document doc)
    {
        // A default.srixml beside the add-in assembly overrides every hard-coded default below.
        var path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)!, "default.srixml");
        if (File.Exists(path))
        {
            LoadConfigFromFile(config, path, doc);
        }
        else
        {
            config.CostBreakdownStructure.Clear();
            // The fixed text 3D model forms the top breakdown level, above Category and
            // ObjectType.
            config.CostBreakdownStructure.Add(new GroupByParameter(GroupByParameterType.FixedText, "3D model"));
            config.CostBreakdownStructure.Add(new GroupByParameter(GroupByParameterType.Category));
            config.CostBreakdownStructure.Add(new GroupByParameter(GroupByParameterType.ObjectType));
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
            // Object type cost references default to the Keynote parameter, while the other
            // reference parameters are reset by FromString(null).
            config.ObjectTypeCostReferenceParameter.ParameterType = GroupByParameterType.NamedParameter;
            config.ObjectTypeCostReferenceParameter.Value = "Keynote";
            config.ElementCostReferenceParameter.FromString(null);
            config.TextFieldParameter.FromString(null);
            config.CategoryParameter.FromString(null);
            config.OperationParameter.FromString(null);

            // The dictionary is created or emptied before the fixed pairs are added, since adding
            // a key already present would throw.
            if (config.CustomFieldMappings == null)
            {
                config.CustomFieldMappings = new Dictionary<string, string>();
            }
            else
            {
                config.CustomFieldMappings.Clear();
            }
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
            config.Categories.Clear();
            config.LogExportedObjects = false;
            config.LogNonExportedObjects = false;
        }
    }

    /// <summary>
    /// Stores the serialised configuration as XML text in the user settings and persists them with
    /// Save.
    /// </summary>
    public static void SaveConfigForCurrentUser(ExportConfiguration.ExportConfiguration config)
    {
        var sb = new StringBuilder();
        using (TextWriter writer = new StringWriter(sb))
        {
            var dataProvider = new ExternalDataProvider();
            config.SaveForProvider(dataProvider);

            XmlSerializer mySerializer =
                new XmlSerializer(typeof(ExternalDataProvider));

            mySerializer.Serialize(writer, dataProvider);
            Properties.Settings.Default.DefaultExportConfigurationXml = sb.ToString();
            Properties.Settings.Default.Save();
        }
    }

    /// <summary>
    /// FileMode.Create overwrites an existing file; the XML written here is the format
    /// LoadConfigFromFile reads back.
    /// </summary>
    internal static void SaveConfigToFile(ExportConfiguration.ExportConfiguration config, string filename)
    {
        var dataProvider = new ExternalDataProvider();
        config.SaveForProvider(dataProvider);
        using (FileStream writer = new FileStream(filename, FileMode.Create))
        {
            var xmlSerializer = new XmlSerializer(typeof(ExternalDataProvider));

            xmlSerializer.Serialize(writer, dataProvider);
            writer.Close();
        }
    }

    /// <summary>
    /// Returns false only when the file is missing; read or deserialisation errors propagate to the
    /// caller.
    /// </summary>
    internal static bool LoadConfigFromFile(ExportConfiguration.ExportConfiguration config, string filename, Document doc)
    {
        if (File.Exists(filename))
        {
            using (TextReader reader = new StreamReader(filename))
            {
                var mySerializer = new XmlSerializer(typeof(ExternalDataProvider));

                var dataProvider = (ExternalDataProvider)mySerializer.Deserialize(reader);
                config.LoadFromProvider(dataProvider, doc);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Only IOException counts as locked; other exceptions, such as UnauthorizedAccessException,
    /// propagate.
    /// </summary>
    public static bool IsFileLocked(string filename)
    {
        //Check if the file does not exist already
        if (!File.Exists(filename))
        {
            return false;
        }

        //Check if opening the file throws an exception, which indicates the file is locked (by another program)
        try
        {
            using (File.Open(filename, FileMode.Open, FileAccess.ReadWrite))
            {
                //The file is not locked
                return false;
            }
        }
        catch (IOException)
        {
            //The file is locked
            return true;
        }
    }

}
