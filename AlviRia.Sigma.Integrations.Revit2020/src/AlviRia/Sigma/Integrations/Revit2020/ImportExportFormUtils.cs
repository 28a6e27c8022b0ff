/*
 * Fills WinForms combo boxes with the grouping choices a user can pick, and shows a stored
 * GroupByParameter back in such a box. It also moves an ExportConfiguration between several
 * stores: a .sig file's external data source, the per-user settings XML, a default.srixml file
 * beside the assembly, hard-coded factory values and any XML file. Every store goes through an
 * ExternalDataProvider. Saving fills one from the config with SaveForProvider and XML-serializes
 * it, and loading deserializes one and hands it to LoadFromProvider. GetDefaultConfig falls back
 * to LoadFactorySettings when no user default is stored, and LoadFactorySettings in turn prefers
 * default.srixml over its hard-coded values.
 */
using System.Collections.Generic;
using System.Text;
using AlviRia.Sigma.Integrations.Revit2020.ExportConfiguration;

using System.Windows.Forms;
using System.Xml.Serialization;
using AlviRia.Sigma.Data;
using AlviRia.Sigma.Model;
using System.IO;

namespace AlviRia.Sigma.Integrations.Revit2020
{
	public static class ImportExportFormUtils
	{
		/// <summary>
		/// SetDropDownFromParameter's default branch matches these item texts against enum names,
		/// ignoring case, so renaming an entry such as "Category" stops that value from being
		/// restored. The quoted and RegEx entries are templates the user edits, and the three regex
		/// templates are appended only when includeRegExs is true.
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
		/// Items end up in this order: the optional blank entry, then the standard entries, then
		/// each of additionals in list order. A null additionals list makes the foreach throw.
		/// </summary>
		internal static void PopulateDropDown(ComboBox cmb, bool includeBlank, bool includeRegExs, List<string> additionals)
		{
			if (includeBlank) cmb.Items.Add("");
			PopulateDropDown(cmb, includeRegExs);
			foreach (var item in additionals) cmb.Items.Add(item);
		}

		/// <summary>
		/// A null parameter leaves the box untouched. Text-like kinds are written back in the form
		/// the user types them. For example, FixedText with Value 3D model shows "3D model" in
		/// quotes, and RegEx with Value "a";"b" shows RegEx("a";"b"). Every other kind selects the
		/// item whose text equals the enum name, ignoring case, so Category selects "Category". If
		/// no item matches, the current selection stays as it was.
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
				case GroupByParameterType.RegEx:
					cmb.Text = string.Format("RegEx({0})", parameter.Value);
					break;
				case GroupByParameterType.RegExAdv:
					cmb.Text = string.Format("RegExAdv({0})", parameter.Value);
					break;
				default:
					string parametertype = parameter.ParameterType.ToString();
					for (int i = 0; i < cmb.Items.Count; i++)
					{
						string item = cmb.Items[i].ToString();
						if (string.Compare(item, parametertype, true) == 0)
						{
							cmb.SelectedIndex = i;
							break;
						}
					}
					break;
			}
		}

		internal static void LoadConfigFromSigmaFile(ExportConfiguration.ExportConfiguration config, string sigmaFileName, string revitProperty)
		{
			// The extension check is case-sensitive, so a file ending in .SIG is skipped. A
			// missing file or any other extension leaves config unchanged.
			if (File.Exists(sigmaFileName) && new FileInfo(sigmaFileName).Extension == ".sig")
			{
				IDataProvider provider = new XmlFileDataProvider(sigmaFileName);
				SigmaFileRepository repo = new SigmaFileRepository();
				ExternalDataSource eds = null;
				var sigmaFile = repo.Load(provider);
				if (sigmaFile != null)
				{
					// try to find an external data source using the 
					// project number property
					eds = repo.FindExternalDataSourceByTypeAndProperty(SigmaFileExporter.RevitExternalDataProviderTypeName, "projectnumber", revitProperty, sigmaFile);

					if (eds == null)
					{
						// try to find an external data source using the 
						// document path property
						eds = repo.FindExternalDataSourceByTypeAndProperty(SigmaFileExporter.RevitExternalDataProviderTypeName, "path", revitProperty, sigmaFile);
					}
				}

				if (eds != null)
				{
					config.LoadFromProvider(eds.Provider);
				}
			}
		}



		public static void GetDefaultConfig(ExportConfiguration.ExportConfiguration config)
		{
			// force items to be exported and lines should be itemized
			config.ItemizeElements = true;

            // ItemizeElements has already been forced to true before either branch runs.
            string xml = Properties.Settings.Default.DefaultExportConfigurationXml;

			// there was a default export configuration: 
            // load this into the config
			if (xml != null && xml.Length > 0)
			{
                using (System.IO.StringReader sr = new System.IO.StringReader(xml))
                {
                    try
                    {
                        XmlSerializer ser = new XmlSerializer(typeof(ExternalDataProvider));
                        var obj = ser.Deserialize(sr);
                        var provider = obj as ExternalDataProvider;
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

        public static void SetCostBreakdownStructureForProjectLibrary(ExportConfiguration.ExportConfiguration config)
        {
            // The whole structure is replaced with two levels, Category and then ObjectType, in
            // that order.
            config.CostBreakdownStructure.Clear();
            config.CostBreakdownStructure.Add(new GroupByParameter(GroupByParameterType.Category));
            config.CostBreakdownStructure.Add(new GroupByParameter(GroupByParameterType.ObjectType));
        }


        public static void LoadFactorySettings(ExportConfiguration.ExportConfiguration config)
        {
			// default.srixml is looked up in the folder of the running assembly, not in the
			// working directory.
			var path = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            var defaultsfile = Path.Combine(path, "default.srixml");
            if (File.Exists(defaultsfile))
            {
                LoadConfigFromFile(config, defaultsfile);
            }
            else
            {
                // set default cost breakdown structure
                config.CostBreakdownStructure.Clear();
                config.CostBreakdownStructure.Add(new GroupByParameter(GroupByParameterType.FixedText, "3D model"));
                config.CostBreakdownStructure.Add(new GroupByParameter(GroupByParameterType.Category));
                config.CostBreakdownStructure.Add(new GroupByParameter(GroupByParameterType.ObjectType));


                // set default filename, bools etc.
                config.SigmaFileName = string.Empty;
                config.UpdateSigmaFile = false;
                config.UseTemplateFile = false;
                config.ExportAllCategories = true;
                config.ExportAllParameters = false;
                config.ExportDWF = false;
                config.ItemizeElements = true;
                config.SortBy = string.Empty;
                config.OpenInSigmaAfterExport = true;
                config.UnitTranslations.Clear(); // unit translations are not stored in the default prefs...
                config.LibraryFileName = string.Empty;

                // reset all parameter fields to their factory default
                config.ObjectTypeCostReferenceParameter.ParameterType = GroupByParameterType.NamedParameter;
                config.ObjectTypeCostReferenceParameter.Value = "Keynote";
                config.ElementCostReferenceParameter.FromString(null);
                config.TextFieldParameter.FromString(null);
                config.CategoryParameter.FromString(null);
                config.OperationParameter.FromString(null);

                // add custom field mappings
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

				// logging options
				config.LogExportedObjects =false;
				config.LogNonExportedObjects = false;
            }
        }

		public static void SaveConfigForCurrentUser(ExportConfiguration.ExportConfiguration config)
        {
            // The XML is written to the user setting and saved right away. GetDefaultConfig reads
            // this same setting back on the next load.
            StringBuilder sb = new StringBuilder();
            using (StringWriter writer = new StringWriter(sb))
            {
                ExternalDataProvider edp = new ExternalDataProvider();
                config.SaveForProvider(edp);
                XmlSerializer ser = new XmlSerializer(typeof(ExternalDataProvider));
                ser.Serialize(writer, edp);
                Properties.Settings.Default.DefaultExportConfigurationXml = sb.ToString();
                Properties.Settings.Default.Save();
            }
        }

		internal static void SaveConfigToFile(ExportConfiguration.ExportConfiguration config, string filename)
        {
            ExternalDataProvider edp = new ExternalDataProvider();
            config.SaveForProvider(edp);
            // FileMode.Create truncates an existing file, so the previous contents are lost even
            // if serialization fails partway.
            using (FileStream writer = new FileStream(filename, FileMode.Create))
            {
                XmlSerializer ser = new XmlSerializer(typeof(ExternalDataProvider));
                ser.Serialize(writer, edp);
                writer.Close();
            }
        }

        internal static bool LoadConfigFromFile(ExportConfiguration.ExportConfiguration config, string filename)
        {
            // The method returns false only when the file is missing. A file that is not valid XML
            // for ExternalDataProvider makes Deserialize throw instead, and config is then left
            // unchanged.
            if (File.Exists(filename))
            {
                using (TextReader reader = new StreamReader(filename))
                {
                    XmlSerializer ser = new XmlSerializer(typeof(ExternalDataProvider));
                    ExternalDataProvider edp = (ExternalDataProvider)ser.Deserialize(reader);
                    config.LoadFromProvider(edp);
                    return true;
                }
            }
            else
                return false;
        }

        /// <summary>
        /// checks if a file is locked
        /// </summary>
        /// <param name="filename">name of file to check</param>
        /// <returns>true if the file is locked</returns>
        public static bool IsFileLocked(string filename)
        {
            // A missing file is reported as not locked. Otherwise the file is opened for
            // read-write and closed at once, and an IOException counts as locked. Other
            // exceptions, such as UnauthorizedAccessException, are not caught and reach the
            // caller.
            if (!File.Exists(filename))
                return false;

            try
            {
                using (File.Open(filename, FileMode.Open, FileAccess.ReadWrite)) { }
            }
            catch (IOException)
            {
                return true;
            }

            return false;
        }

    }
}
