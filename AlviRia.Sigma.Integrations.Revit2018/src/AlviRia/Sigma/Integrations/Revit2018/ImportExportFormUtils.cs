/*
 * Provides helpers for the export and import configuration forms, plus small collections of Revit
 * categories and quantity fields. The combo helpers fill drop-downs with group-by choices, and
 * SetDropDownFromParameter turns a stored GroupByParameter back into combo text. Settings are
 * saved and loaded as an ExternalDataProvider serialized with XmlSerializer, whether the target is
 * a .sig file's external data source, user settings or a standalone XML file. GetDefaultConfig
 * reads the XML that SaveConfigForCurrentUser writes to user settings. Only when that XML is empty
 * does it fall back to LoadFactorySettings, which prefers a default.srixml file beside the
 * assembly and otherwise uses hard-coded values.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.IO;

using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;

using AlviRia.Sigma.Model;
using AlviRia.Sigma.Data;

namespace AlviRia.Sigma.Integrations.Revit2018
{static public class ImportExportFormUtils
   {
      /// <summary>
      /// Appends the fixed group-by choices without clearing the combo first, so calling it twice
      /// lists every item twice. The regex entries are syntax templates for the user to edit, not
      /// ready-made values.
      /// </summary>
      static internal void PopulateDropDown(ComboBox cmb, bool includeRegExs)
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
      /// The blank entry is added first so it lands at index 0, the standard choices follow, and
      /// the additionals go last. additionals must not be null, because the foreach would throw.
      /// </summary>
      static internal void PopulateDropDown(ComboBox cmb, bool includeBlank, bool includeRegExs, List<string> additionals)
      { 
         if (includeBlank)
            cmb.Items.Add("");

         PopulateDropDown(cmb, includeRegExs);
         foreach (string s in additionals)
            cmb.Items.Add(s);
      }

      /// <summary>
      /// Shows a stored parameter in the combo. Types that carry a value are written back as text
      /// in the same shape as the drop-down templates, and every other type selects the item whose
      /// text equals the enum name. A null parameter leaves the combo unchanged.
      /// </summary>
      static internal void SetDropDownFromParameter(ComboBox cmb, ExportConfiguration.GroupByParameter parameter)
      {
         if (parameter == null) return;

         switch (parameter.ParameterType)
         {
            case ExportConfiguration.GroupByParameterType.Undefined:
               cmb.Text = "";
               break;
            case ExportConfiguration.GroupByParameterType.NamedParameter:
               cmb.Text = parameter.Value;
               break;
            case ExportConfiguration.GroupByParameterType.FixedText: 
                // For example, FixedText with Value 3D model displays as "3D model" with the
                // quotes, matching the "Fixed text" template.
                cmb.Text = string.Format("\"{0}\"", parameter.Value); 
                break;
            case ExportConfiguration.GroupByParameterType.RegEx:
               // Value holds the whole argument list, so a Value of "a";"b" (quotes included) is
               // shown as RegEx("a";"b").
               cmb.Text = string.Format("RegEx({0})", parameter.Value);
               break;
            case ExportConfiguration.GroupByParameterType.RegExAdv:
               cmb.Text = string.Format("RegExAdv({0})", parameter.Value);
               break;
            default:
               // The comparison ignores case, so the enum name Category selects the item
               // "Category". If no item matches, the previous selection stays.
               string s = parameter.ParameterType.ToString();
               for (int i=0; i < cmb.Items.Count; i++)
               { 
                  string itemStr = cmb.Items[i].ToString();
                  if (string.Compare(itemStr, s, true) == 0)
                  { 
                     cmb.SelectedIndex = i;
                     break;
                  }
               } 
                  
               break;
         }

      }

      /// <summary>
      /// Only acts on an existing file whose extension is exactly ".sig". The comparison is
      /// case-sensitive, so ".SIG" is skipped. The Revit external data source is matched against
      /// revitProperty by project number first. If nothing matches, config is left as it was.
      /// </summary>
      internal static void LoadConfigFromSigmaFile(ExportConfiguration.ExportConfiguration config, 
		  												string sigmaFileName, string revitProperty)
      {
			if (File.Exists(sigmaFileName) && (new FileInfo(sigmaFileName).Extension == ".sig"))
			{
				IDataProvider provider = new XmlFileDataProvider(sigmaFileName);
				SigmaFileRepository sigmaFileRepository = new SigmaFileRepository();
				SigmaFile sigmaFile = sigmaFileRepository.Load(provider);
				ExternalDataSource externalSource = null;
				if (sigmaFile != null)
				{
					//Attempt to locate project number
					externalSource =
					    sigmaFileRepository.FindExternalDataSourceByTypeAndProperty(
					        SigmaFileExporter.RevitExternalDataProviderTypeName, "projectnumber",
					        revitProperty, sigmaFile);
               // Falls back to matching on the stored path when no source carries a matching
               // project number.
               if (externalSource == null)
               { 
					//Attempt to locate path reference
					externalSource = 
                        sigmaFileRepository.FindExternalDataSourceByTypeAndProperty(
                           SigmaFileExporter.RevitExternalDataProviderTypeName, "path",
                           revitProperty, sigmaFile);
					}
				}
				if (externalSource != null)
				{
					config.LoadFromProvider(externalSource.Provider);
				}
			}
		}

      /// <summary>
      /// ItemizeElements is set before any loading, so it stays true unless the stored XML
      /// overrides it. If the saved XML fails to deserialize, the empty catch keeps the earlier
      /// values, and factory settings are not applied in that case. They are used only when no XML
      /// is stored.
      /// </summary>
      public static void GetDefaultConfig(ExportConfiguration.ExportConfiguration config)
      {
         
         //Factory settings
         config.ItemizeElements = true;

         string xml = Properties.Settings.Default.DefaultExportConfigurationXml;
         
         if (xml != null && xml.Length > 0)
         {
            using (System.IO.StringReader sr = new System.IO.StringReader(xml))
            {
               try
               {
                  // Uses the same ExternalDataProvider type that SaveConfigForCurrentUser
                  // serializes, so the two round-trip.
                  XmlSerializer deserializer = new XmlSerializer(typeof (ExternalDataProvider));
                  object obj = deserializer.Deserialize(sr);
                  ExternalDataProvider provider = obj as ExternalDataProvider;
                  if (provider != null) config.LoadFromProvider(provider);
               }
               catch
               {
                  
               }
            }
         }
         else
         {
            LoadFactorySettings(config);
         }
      }

      /// <summary>
      /// Replaces the whole breakdown with two levels, Category and then ObjectType.
      /// </summary>
      public static void SetCostBreakdownStructureForProjectLibrary(ExportConfiguration.ExportConfiguration config)
      {
         config.CostBreakdownStructure.Clear();
         config.CostBreakdownStructure.Add(new ExportConfiguration.GroupByParameter(ExportConfiguration.GroupByParameterType.Category));
         config.CostBreakdownStructure.Add(new ExportConfiguration.GroupByParameter(ExportConfiguration.GroupByParameterType.ObjectType));
      }

      /// <summary>
      /// A default.srixml in the same folder as the executing assembly takes priority over the
      /// built-in values. Malformed XML in it makes LoadConfigFromFile throw out of this method.
      /// </summary>
      public static void LoadFactorySettings(ExportConfiguration.ExportConfiguration config)
      {
        	//Factory settings: Load from default.srixml if exists
			var codeBase = System.Reflection.Assembly.GetExecutingAssembly().Location;
			var dir = Path.GetDirectoryName(codeBase);
			var defaultFile = Path.Combine(dir, "default.srixml");
			if (File.Exists(defaultFile))
			{
				ImportExportFormUtils.LoadConfigFromFile(config, defaultFile);
			}
         else
         { 
         // The built-in breakdown groups everything under the fixed label "3D model", then by
         // category, then by object type.
         config.CostBreakdownStructure.Clear();
         config.CostBreakdownStructure.Add(new ExportConfiguration.GroupByParameter(ExportConfiguration.GroupByParameterType.FixedText, "3D model"));
         config.CostBreakdownStructure.Add(new ExportConfiguration.GroupByParameter(ExportConfiguration.GroupByParameterType.Category));
         config.CostBreakdownStructure.Add(new ExportConfiguration.GroupByParameter(ExportConfiguration.GroupByParameterType.ObjectType));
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
         // By default, object-type cost references are read from the Keynote parameter.
         config.ObjectTypeCostReferenceParameter.ParameterType = ExportConfiguration.GroupByParameterType.NamedParameter;
         config.ObjectTypeCostReferenceParameter.Value = "Keynote";
         config.ElementCostReferenceParameter.FromString(null);
         config.TextFieldParameter.FromString(null);
         config.CategoryParameter.FromString(null);
         config.OperationParameter.FromString(null);

         // The dictionary is cleared or created before the Add calls, because Dictionary.Add
         // throws on a key that already exists.
         if (config.CustomFieldMappings == null) config.CustomFieldMappings = new Dictionary<string, string>();
         else config.CustomFieldMappings.Clear();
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
         config.LogExportedObjects = false;
         config.LogNonExportedObjects = false;
		  }
      }

      /// <summary>
      /// Serializes the configuration through an ExternalDataProvider into the user setting that
      /// GetDefaultConfig reads back.
      /// </summary>
      public static void SaveConfigForCurrentUser(ExportConfiguration.ExportConfiguration config)
      {
         StringBuilder sb = new StringBuilder();
         using (StringWriter sw = new StringWriter(sb))
         {
            ExternalDataProvider provider = new ExternalDataProvider();
            config.SaveForProvider(provider);
            XmlSerializer serializer = new XmlSerializer(typeof(ExternalDataProvider));
            serializer.Serialize(sw, provider);
            Properties.Settings.Default.DefaultExportConfigurationXml = sb.ToString();
            Properties.Settings.Default.Save();
         }
      }

      /// <summary>
      /// FileMode.Create overwrites any existing file of the same name.
      /// </summary>
      internal static void SaveConfigToFile(ExportConfiguration.ExportConfiguration config, string filename)
      {
         ExternalDataProvider provider = new ExternalDataProvider();
         config.SaveForProvider(provider);
       
         using (FileStream fs = new FileStream(filename, FileMode.Create))
         {
            XmlSerializer serializer = new XmlSerializer(typeof (ExternalDataProvider));
            serializer.Serialize(fs, provider);
            fs.Close();
         } 
      }

      /// <summary>
      /// Returns false only when the file does not exist. A file holding invalid XML makes
      /// Deserialize throw instead of returning false.
      /// </summary>
      internal static bool LoadConfigFromFile(ExportConfiguration.ExportConfiguration config, string filename)
      {
         if (File.Exists(filename))
         {
            using (TextReader reader = new StreamReader(filename))
            {
               XmlSerializer serializer = new XmlSerializer(typeof (ExternalDataProvider));
               ExternalDataProvider provider = (ExternalDataProvider) serializer.Deserialize(reader);
               config.LoadFromProvider(provider);
               return true;
            } 
         }
         return false;
      }

		/// <summary>
		/// Treats a file as locked when it cannot be opened for read and write, whether because of
		/// an IOException or denied access. A missing file counts as not locked.
		/// </summary>
		public static bool IsFileLocked(string filename)
		{
		    // If the file can be opened for exclusive access it means that the file
		    // is no longer locked by another process.
		    if (File.Exists(filename))
		    {
		        try
		        {
		            using (FileStream fs = File.Open(filename, FileMode.Open, FileAccess.ReadWrite))
		            {
		                return false;
		            }
		        }
		        catch (IOException)
		        {
		            //the file is unavailable: being used by another process
		            return true;
		        }
		        catch (UnauthorizedAccessException)
		        {
		            return true;
		        }
		    }
		    return false;
		}

   }

   /// <summary>
   /// The hiding Add returns the item it added, so a new category can be stored and used in one
   /// expression. Calls made through a List&lt;RevitCategory&gt; reference use the base void Add.
   /// </summary>
   public class RevitCategoryCollection : List<RevitCategory> 
   {
      public new RevitCategory Add(RevitCategory category)
      {
         base.Add(category);
         return category;
      }
   }

   public class RevitCategory
   {
      public RevitCategoryCollection SubCategories = new RevitCategoryCollection();
      public RevitCategory(string name)
      {
         Name = name;
      }
      public string Name { get; set; }
   }

   public class RevitMaterialCollection : List<RevitMaterial> { }
   /// <summary>
   /// Keys are the lower-cased field names, so "Area" and "AREA" refer to the same field.
   /// </summary>
   public class RevitQuantityFieldCollection : System.Collections.ObjectModel.KeyedCollection<string, RevitQuantityField>
   {
      protected override string GetKeyForItem(RevitQuantityField item)
      {
         return item.Name.ToLower();
      }

      /// <summary>
      /// When the name is already present, returns the existing field and ignores dut and formula.
      /// Otherwise it creates a formula field if formula is non-empty, or a unit-based field if it
      /// is empty.
      /// </summary>
      private RevitQuantityField Add(string name, DisplayUnitType dut, string formula)
      {
         RevitQuantityField field;
         if (!IsValid(name))
         {
            if (string.IsNullOrEmpty(formula))
            {
               field = new RevitQuantityField(name, dut);
            }
            else
            {
               field = new RevitQuantityField(name, formula);
            }
            base.Add(field);
         }
         else
         {
            field = base[name.ToLower()];
         }
         return field;
      }

      public RevitQuantityField Add(string name, DisplayUnitType dut)
      {
         return Add(name, dut, "");
      }
      public RevitQuantityField Add(string name, string formula)
      {
         // DUT_CUSTOM here only marks the call as a formula field. The private Add decides by
         // whether formula is empty.
         return Add(name, DisplayUnitType.DUT_CUSTOM, formula);
      }

		public RevitQuantityField Add(Parameter param)
		{
			// The field takes the parameter definition's name and the display unit that
			// RevitUtilities derives for it.
			return Add(param.Definition.Name, RevitUtilities.GetDisplayUnitTypeForParameter(param), "");
		}

      /// <summary>
      /// "Valid" means that a field with this name, ignoring case, is already in the collection.
      /// </summary>
      public bool IsValid(string name)
      {
         return this.Contains(name.ToLower());
      }

      /// <summary>
      /// Names not in the collection report DUT_GENERAL.
      /// </summary>
      public DisplayUnitType DefaultDisplayUnitType(string name)
      {
         if (!IsValid(name))
         {
            return DisplayUnitType.DUT_GENERAL;
         }
         return base[name.ToLower()].DisplayUnitType;
      }

      /// <summary>
      /// Unknown names also map to Pcs here, because DefaultDisplayUnitType returns DUT_GENERAL for
      /// them.
      /// </summary>
      public string DefaultDisplayUnitTypeName(string name)
      {
         DisplayUnitType dut = DefaultDisplayUnitType(name);
         switch (dut)
         {
            case DisplayUnitType.DUT_CUSTOM:
               return ExportConfiguration.ExportUnits.Formula.ToString();
            case DisplayUnitType.DUT_GENERAL:
               return ExportConfiguration.ExportUnits.Pcs.ToString();
         }
         return RevitUtilities.GetFriendlyDisplayUnitTypeName(dut);
      }

   }

   /// <summary>
   /// Describes one quantity field, which is either unit-based or a formula. DisplayUnitType
   /// DUT_CUSTOM marks the formula kind.
   /// </summary>
   public class RevitQuantityField
   {
      private string _formula;

      public RevitQuantityField(string name, DisplayUnitType dut)
      {
         Name = name;
         DisplayUnitType = dut;
         _formula = "";
      }

      public RevitQuantityField(string name, string formula)
      {
         Name = name;
         DisplayUnitType = DisplayUnitType.DUT_CUSTOM;
         _formula = formula;
      }

      /// <summary>
      /// For a unit-based field the formula is built from the unit. A friendly unit name U and Name
      /// Area give "[U]=[Area]".
      /// </summary>
      public string Formula
      {
         get
         {
            if (DisplayUnitType == DisplayUnitType.DUT_CUSTOM)
            {
               return _formula;
            }
            else
            {
               return string.Format("[{0}]=[{1}]",
                  RevitUtilities.GetFriendlyDisplayUnitTypeName(this.DisplayUnitType), Name);
            }
         }
         // Assigning a formula turns the field into a custom one and drops its unit.
         set
         {
            DisplayUnitType = DisplayUnitType.DUT_CUSTOM;
            _formula = value;
         }
      }

      public string Name { get; set; }

      public DisplayUnitType DisplayUnitType { get; set; }
   }
}
