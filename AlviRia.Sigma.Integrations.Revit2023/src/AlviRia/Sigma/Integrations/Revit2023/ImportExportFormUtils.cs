/*
 * Fills and reads the combo boxes of the import and export forms, and loads, saves and resets the
 * ExportConfiguration that those forms edit. Configurations are stored as an ExternalDataProvider
 * serialized to XML, either in a file or in the per-user settings, or are read from a matching
 * external data source inside a Sigma (.sig) file. The loaders change the passed configuration in
 * place rather than replacing it. LoadFactorySettings prefers a default.srixml beside the add-in
 * and otherwise writes hard-coded defaults. IsFileLocked lets callers test whether a file can be
 * opened for writing before they use it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Xml.Serialization;
using Autodesk.Revit.DB;
using AlviRia.Sigma.Data;
using AlviRia.Sigma.Integrations.Revit2023.ExportConfiguration;
using AlviRia.Sigma.Integrations.Revit2023.Properties;
using AlviRia.Sigma.Model;
using Exception = System.Exception;

// ReSharper disable once CheckNamespace
namespace AlviRia.Sigma.Integrations.Revit2023
{
  public static class ImportExportFormUtils
  {
    /// <summary>
    /// Adds the fixed grouping choices in a set order; the three regular expression entries come
    /// last and only when includeRegExs is true, so their positions depend on that flag.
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
    /// The order is the blank entry (if asked for), then the fixed choices, then each additional
    /// string; Items is not cleared, so calling this on a filled box appends duplicates.
    /// </summary>
    internal static void PopulateDropDown(ComboBox cmb, bool includeBlank, bool includeRegExs, List<string> additionals)
    {
      if (includeBlank) cmb.Items.Add("");
      PopulateDropDown(cmb, includeRegExs);
      foreach (string s in additionals)
      {
        cmb.Items.Add(s);
      }
    }

    /// <summary>
    /// Turns a stored grouping parameter back into combo box text: fixed text gets quotes, and
    /// regular expressions are wrapped as RegEx(...) or RegExAdv(...) around the stored Value. A
    /// null parameter leaves the box untouched.
    /// </summary>
    internal static void SetDropDownFromParameter(ComboBox cmb, GroupByParameter parameter)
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
        // Value is put inside the brackets as it is, so a Value of abc shows as RegEx(abc).
        case GroupByParameterType.RegEx:
          cmb.Text = string.Format("RegEx({0})", parameter.Value);
          break;
        case GroupByParameterType.RegExAdv:
          cmb.Text = string.Format("RegExAdv({0})", parameter.Value);
          break;
        // The remaining types, such as Category or Level, are matched by enum name against the
        // item texts, ignoring case; the first match is selected, and with no match the box keeps
        // its previous selection and text.
        default:
          string paramName = parameter.ParameterType.ToString();
          for (int i = 0; i < cmb.Items.Count; i++)
          {
            if (string.Compare(cmb.Items[i].ToString(), paramName, true) == 0)
            {
              cmb.SelectedIndex = i;
              return;
            }
          }
          break;
      }
    }

    /// <summary>
    /// Leaves config as it was unless the file exists, has the extension ".sig" (compared
    /// case-sensitively), loads, and holds a Revit external data source whose property matches
    /// revitProperty.
    /// </summary>
    internal static void LoadConfigFromSigmaFile(ExportConfiguration.ExportConfiguration config, string sigmaFileName, string revitProperty, Document doc)
    {
      // Try loading configuration from corresponding Sigma file
      if (File.Exists(sigmaFileName))
      {
        FileInfo info = new FileInfo(sigmaFileName);
        if (info.Extension == ".sig")
        {
          IDataProvider dp = new XmlFileDataProvider(sigmaFileName);
          var repo = new SigmaFileRepository();
          ExternalDataSource eds = null;
          SigmaFile fromFile = repo.Load(dp);
          if (fromFile != null)
          {
            // Check for the right sigma file - there could be many
            // If there is a fromFile with the right projectnumber, use that
            eds = repo.FindExternalDataSourceByTypeAndProperty(SigmaFileExporter.RevitExternalDataProviderTypeName
              , "projectnumber", revitProperty, fromFile);
            // A match on the project number wins; the path property is only tried when no source
            // matched by project number.
            if (eds == null)
            {
              eds = repo.FindExternalDataSourceByTypeAndProperty(SigmaFileExporter.RevitExternalDataProviderTypeName
                , "path", revitProperty, fromFile);
            }
          }
          if (eds != null)
          {
            // There is a file, so load the config from the file
            config.LoadFromProvider(eds.Provider, doc);
          }
        }
      }
    }


    /// <summary>
    /// Replaces the whole cost breakdown with two levels, category then object type.
    /// </summary>
    public static void SetCostBreakdownStructureForProjectLibrary(ExportConfiguration.ExportConfiguration config)
    {
      // For project library: Category, Object type
      config.CostBreakdownStructure.Clear();
      config.CostBreakdownStructure.Add(new GroupByParameter(GroupByParameterType.Category));
      config.CostBreakdownStructure.Add(new GroupByParameter(GroupByParameterType.ObjectType));
    }

    /// <summary>
    /// If a default.srixml file lies beside the add-in - use that, else load factory default...
    /// </summary>
    public static void LoadFactorySettings(ExportConfiguration.ExportConfiguration config, Document doc)
    {
      // Look for default.srixml in the same folder as the addin dll
      string xmlFileName = Path.Combine(
        Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "default.srixml");
      // The file wins outright: when it exists, none of the hard-coded values below are applied.
      if (File.Exists(xmlFileName))
      {
        LoadConfigFromFile(config, xmlFileName, doc);
        return;
      }
      // No custom file found - use hard-coded defaults
      // Optional properties
      config.CostBreakdownStructure.Clear();
      // Three-level breakdown: the fixed text "3D model" at the top, then category, then object
      // type.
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
      // defaults
      config.ObjectTypeCostReferenceParameter.ParameterType = GroupByParameterType.NamedParameter;
      // Together with the line above, this makes object types take their cost reference from the
      // parameter named Keynote.
      config.ObjectTypeCostReferenceParameter.Value = "Keynote";
      config.ElementCostReferenceParameter.FromString(null);
      config.TextFieldParameter.FromString(null);
      config.CategoryParameter.FromString(null);
      config.OperationParameter.FromString(null);
      // The mappings are rebuilt from scratch, so any mapping added before this call is removed;
      // each key with a Revit_ prefix is paired with a name such as Level or Unconnected Height.
      if (config.CustomFieldMappings == null)
        config.CustomFieldMappings = new Dictionary<string, string>();
      else
        config.CustomFieldMappings.Clear();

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

      // Category list - empty => all
      config.Categories.Clear();

      // Log exported
      config.LogExportedObjects = false;
      config.LogNonExportedObjects = false;
    }

    /// <summary>
    /// Stores the configuration as the XML text of an ExternalDataProvider in the application
    /// settings, replacing any default saved earlier; the StringWriter writes into the xml builder,
    /// which is read while the writer is still open.
    /// </summary>
    public static void SaveConfigForCurrentUser(ExportConfiguration.ExportConfiguration config)
    {
      StringBuilder xml = new StringBuilder();
      using (StringWriter output = new StringWriter(xml))
      {
        ExternalDataProvider edp = new ExternalDataProvider();
        config.SaveForProvider(edp);
        // serialize ExternalDataProvider as Xml
        XmlSerializer duhDp = new XmlSerializer(typeof(ExternalDataProvider));
        duhDp.Serialize(output, edp);
        Settings.Default.DefaultExportConfigurationXml = xml.ToString();
        Settings.Default.Save();
      }
    }

    /// <summary>
    /// Writes the same XML shape that LoadConfigFromFile reads back; FileMode.Create overwrites an
    /// existing file.
    /// </summary>
    internal static void SaveConfigToFile(ExportConfiguration.ExportConfiguration config, string filename)
    {
      ExternalDataProvider edp = new ExternalDataProvider();
      config.SaveForProvider(edp);
      using (FileStream fs = new FileStream(filename, FileMode.Create))
      {
        XmlSerializer xs = new XmlSerializer(typeof(ExternalDataProvider));
        xs.Serialize(fs, edp);
        fs.Close();
      }
    }

    /// <summary>
    /// Returns false only when the file does not exist; malformed XML makes Deserialize throw
    /// instead, before config is touched.
    /// </summary>
    internal static bool LoadConfigFromFile(ExportConfiguration.ExportConfiguration config, string filename, Document doc)
    {
      if (File.Exists(filename))
      {
        using (TextReader reader = new StreamReader(filename))
        {
          // deserialize ExternalDataProvider from Xml
          XmlSerializer xs = new XmlSerializer(typeof (ExternalDataProvider));
          ExternalDataProvider edp = (ExternalDataProvider) xs.Deserialize(reader);
          config.LoadFromProvider(edp, doc);
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Reports whether the file cannot currently be opened for reading and writing; a missing file
    /// counts as not locked.
    /// </summary>
    public static bool IsFileLocked(string filename)
    {
      if (!File.Exists(filename)) return false;
      try
      {
        // The stream is opened and disposed at once only to probe access; an IOException from the
        // open is taken to mean the file is locked.
        using (FileStream stream = File.Open(filename, FileMode.Open, FileAccess.ReadWrite)){}
      }
      catch (IOException)
      {
        //the file is unavailable because it is:
        //still being written to
        //or being processed by another thread
        //or does not exist (has already been processed)
        return true;
      }
      return false;
    }
  }
}
