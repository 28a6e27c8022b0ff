/*
 * Holds the settings for exporting a Revit model's categories, object types, materials and
 * adjacent elements to a Sigma file, and stores them as string properties of an
 * ExternalDataProvider. LoadFromProvider reads each named property back and applies a default when
 * one is missing. It parses separator-delimited lists with regular expressions, and reads the
 * mappings, quantity fields and category tree as nested XML. SaveForProvider writes the same names
 * in matching formats, so a save followed by a load restores the settings. The category tree can
 * be pruned to what is in the current model: clear the presence flags, mark the items found again,
 * then call RemoveNotPresentedElements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AlviRia.Sigma.Data;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml;
using System.IO;
using Autodesk.Revit.DB;
using System.Text.RegularExpressions;
using AlviRia.Sigma.Utilities;
using System.Windows;

namespace AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration
{
	/// <summary>
	/// Binary-serializable apart from the two NonSerialized collections; the category tree and
	/// quantity fields are persisted only through SaveForProvider and LoadFromProvider.
	/// </summary>
	[Serializable]
	public class ExportConfiguration
	{
		private string _sigmaFileName;
		private string _templateFileName;
        private string _measurementRulesFileName;

		/// <summary>
		/// Excluded from binary serialization; the category tree is written instead as XML under
		/// the "Categories" provider property.
		/// </summary>
		[NonSerialized]
		private readonly ExportCategoryCollection _categories = new ExportCategoryCollection();

		/// <summary>
		/// Ordered grouping levels; saved as one string in which each entry that is not Undefined
		/// is followed by the separator character, and rebuilt from that string on load.
		/// </summary>
		private readonly List<GroupByParameter> _costBreakdownStructure = new List<GroupByParameter>();

        /// <summary>
        /// The five single parameters below start as Undefined and are changed in place by
        /// FromString on load, so these readonly instances are kept and outside references to them
        /// stay current.
        /// </summary>
        private readonly GroupByParameter _textFieldParameter = new GroupByParameter(GroupByParameterType.Undefined);
        private readonly GroupByParameter _categoryParameter = new GroupByParameter(GroupByParameterType.Undefined);
        private readonly GroupByParameter _operationParameter = new GroupByParameter(GroupByParameterType.Undefined);
        private readonly GroupByParameter _objectTypeCostReferenceParameter = new GroupByParameter(GroupByParameterType.Undefined);
        private readonly GroupByParameter _elementCostReferenceParameter = new GroupByParameter(GroupByParameterType.Undefined);

		/// <summary>
		/// Keys compare case-insensitively in the invariant culture, so "M2" and "m2" are the same
		/// Revit unit name; on load the first of such duplicates wins.
		/// </summary>
		private readonly Dictionary<string, string> _unitTranslations = new Dictionary<string, string>(System.StringComparer.InvariantCultureIgnoreCase);
        /// <summary>
        /// Like the categories, left out of binary serialization and persisted as XML under
        /// "QuantityFields".
        /// </summary>
        [NonSerialized]
        private readonly RevitQuantityFieldCollection _quantityFields = new RevitQuantityFieldCollection();

		/// <summary>
		/// A null value reads back as an empty string, so callers never see null here; the
		/// measurement rules and template file names work the same way.
		/// </summary>
		public string SigmaFileName
		{
			get { return (_sigmaFileName ?? ""); }
			set { _sigmaFileName = value; }
		}

        public string MeasurementRulesFileName
        {
            get { return (_measurementRulesFileName ?? ""); }
            set { _measurementRulesFileName = value; }
        }

        public string MeasurementRuleInstanceParameter { get; set; }

        public string MeasurementRuleTypeParameter { get; set; }

		public bool UpdateSigmaFile { get; set; }

		public bool UseTemplateFile { get; set; }

        public bool UseMeasurementRules { get; set; }

		public bool HideGroupingText { get; set; }

		public string TemplateFileName
		{
			get { return (_templateFileName ?? ""); }
			set { _templateFileName = value; }
		}

		public string LibraryFileName { get; set; }

		public bool ItemizeElements { get; set; }
        public bool ExportAllCategories { get; set; }

		public List<GroupByParameter> CostBreakdownStructure
		{
			get { return _costBreakdownStructure; }
		}

		public GroupByParameter TextFieldParameter
		{
			get { return _textFieldParameter; }
		}

		public GroupByParameter CategoryParameter
		{
			get { return _categoryParameter; }
		}

		public GroupByParameter OperationParameter
		{
			get { return _operationParameter; }
		}

		public GroupByParameter ObjectTypeCostReferenceParameter
		{
			get { return _objectTypeCostReferenceParameter; }
		}

		public GroupByParameter ElementCostReferenceParameter
		{
			get { return _elementCostReferenceParameter; }
		}

		public bool UpdateCostPrice { get; set; }

		public bool UpdateDescription { get; set; }

		public bool UpdateStandardDeviation { get; set; }

		public bool UpdateSigmaFields { get; set; }

		/// <summary>
		/// Null until LoadFromProvider assigns a new dictionary; SaveForProvider stores an empty
		/// string when it is null.
		/// </summary>
		public Dictionary<string, string> ImportMappings { get; set; }

		public string StandardDeviationParameter { get; set; }

		/// <summary>
		/// Null until LoadFromProvider assigns a new dictionary; SaveForProvider writes nothing for
		/// it when it is null.
		/// </summary>
		public Dictionary<string, string> CustomFieldMappings { get; set; }

        public bool ExportAllParameters { get; set; }

        /// <summary>
        /// True at once when ExportAllCategories is set; otherwise true only if some object type in
        /// any category has Export set. A category's own Export flag is not consulted, so a
        /// category marked for export whose object types are all unexported counts as not selected.
        /// </summary>
        public bool IsAnyCategorySelected
        {
            get
            {
                if (this.ExportAllCategories)
                    return true;

                foreach (ExportCategory category in this.Categories.Values)
                {
                    foreach (ExportObjectType exportObjectType in category.ObjectTypes.Values)
                    {
                        if (exportObjectType.Export)
                            return true;
                    }
                }

                return false;
            }
        }

		/// <summary>
		/// False as soon as any object type has Grouping set. With no categories at all the result
		/// falls back to ItemizeElements; with categories but no grouped object types, including
		/// categories that hold no object types, it is true.
		/// </summary>
		public bool AllObjectTypesItemized
		{
			get
			{
				foreach (ExportCategory category in this.Categories.Values)
				{
					foreach (ExportObjectType exportObjectType in category.ObjectTypes.Values)
					{
                        if (exportObjectType.Grouping)
							return false;
					}
				}

				if (this.Categories.Count == 0)
					return this.ItemizeElements;

				return true;
			}
		}

		public Dictionary<string, string> UnitTranslations
		{
			get { return _unitTranslations; }
		}

		public ExportCategoryCollection Categories
		{
			get { return _categories; }
		}

        private bool _exportDWF;
        public bool ExportDWF
        {
            get { return _exportDWF; }
            set { _exportDWF = value; }
        }

        private bool _openInSigmaAfterExport = false;
        public bool OpenInSigmaAfterExport
        {
            get { return _openInSigmaAfterExport; }
            set { _openInSigmaAfterExport = value; }
        }
        private bool _logExportedObjects = false;
        public bool LogExportedObjects
        {
            get { return _logExportedObjects; }
            set { _logExportedObjects = value; }
        }
        private bool _logNonExportedObjects = false;
        public bool LogNonExportedObjects
        {
            get { return _logNonExportedObjects; }
            set { _logNonExportedObjects = value; }
        }

		public string SortBy { get; set; }

		/// <summary>
		/// Reads every setting from the provider's named properties; doc is used only to resolve
		/// the elements behind saved parameter groupings. A boolean is true only when its stored
		/// text is exactly "1", and a missing property gives the default chosen in each branch.
		/// String settings such as SigmaFileName, TemplateFileName and LibraryFileName are assigned
		/// only when their property exists; otherwise they keep the value the instance already had.
		/// </summary>
		public void LoadFromProvider(ExternalDataProvider provider, Document doc)
		{
			ExternalDataProviderProperty property = provider.FindPropertyByName("SigmaFileName");
			if (property != null)
				this.SigmaFileName = property.Value;

			// Missing means true here, as it does for UseTemplateFile, ItemizeElements,
			// ExportAllCategories, the Update flags and ExportAllParameters; HideGroupingText and
			// the DWF, open and log flags default to false.
			property = provider.FindPropertyByName("UpdateSigmaFile");
			if (property == null)
				this.UpdateSigmaFile = true;
			else
				this.UpdateSigmaFile = (property.Value == "1");

			property = provider.FindPropertyByName("UseTemplateFile");
			if (property == null)
				this.UseTemplateFile = true;
			else
				this.UseTemplateFile = (property.Value == "1");

			property = provider.FindPropertyByName("HideGroupingText");
			if (property == null)
				this.HideGroupingText = false;
			else
				this.HideGroupingText = (property.Value == "1");

			property = provider.FindPropertyByName("TemplateFileName");
			if (property != null)
				this.TemplateFileName = property.Value;

            property = provider.FindPropertyByName("MeasurementRulesFileName");
            if (property != null)
                this.MeasurementRulesFileName = property.Value;

            property = provider.FindPropertyByName("MeasurementRuleInstanceParameter");
            if (property != null)
                this.MeasurementRuleInstanceParameter = property.Value;

            property = provider.FindPropertyByName("MeasurementRuleTypeParameter");
            if (property != null)
                this.MeasurementRuleTypeParameter = property.Value;

			property = provider.FindPropertyByName("LibraryFileName");
			if (property != null)
				this.LibraryFileName = property.Value;

			// Without the property the list is emptied rather than left unchanged.
			property = provider.FindPropertyByName("GroupBy");
			if (property == null)
			{
				this.CostBreakdownStructure.Clear();
			}
			else
			{
				// Each match is a run of non-separator characters ended by the separator, which is
				// how SaveForProvider writes the list. For example, two names each followed by the
				// separator give two entries. Trailing text without a closing separator is not
				// matched and is dropped, and an empty string gives an empty list.
				Regex propertyRegex = new Regex("(?<GroupByParameter>[^�]*)�", RegexOptions.IgnoreCase | RegexOptions.Singleline);
				MatchCollection propertyMatches = propertyRegex.Matches(property.Value);

				this.CostBreakdownStructure.Clear();
				foreach (Match propertyMatch in propertyMatches)
					this.CostBreakdownStructure.Add(new GroupByParameter(propertyMatch.Groups["GroupByParameter"].Value));
			}

			// FromString updates the existing object; a missing property leaves its current
			// setting untouched.
			property = provider.FindPropertyByName("TextFieldParameter");
			if (property != null)
				this.TextFieldParameter.FromString(property.Value);

			property = provider.FindPropertyByName("CategoryParameter");
			if (property != null)
				this.CategoryParameter.FromString(property.Value);

			property = provider.FindPropertyByName("OperationParameter");
			if (property != null)
				this.OperationParameter.FromString(property.Value);

			property = provider.FindPropertyByName("ObjectTypeCostReferenceParameter");
			if (property != null)
				this.ObjectTypeCostReferenceParameter.FromString(property.Value);

			property = provider.FindPropertyByName("ElementCostReferenceParameter");
			if (property != null)
				this.ElementCostReferenceParameter.FromString(property.Value);

			property = provider.FindPropertyByName("ItemizeElements");
			if (property == null)
				this.ItemizeElements = true;
			else
				this.ItemizeElements = (property.Value == "1");

			property = provider.FindPropertyByName("ExportAllCategories");
			if (property == null)
				this.ExportAllCategories = true;
			else
				this.ExportAllCategories = (property.Value == "1");

			// Unlike the file-name strings, SortBy and StandardDeviationParameter are reset to
			// empty when their property is missing.
			property = provider.FindPropertyByName("SortBy");
			this.SortBy = (property != null ? property.Value : String.Empty);

			property = provider.FindPropertyByName("UpdateCostPrice");
			if (property == null)
				this.UpdateCostPrice = true;
			else
				this.UpdateCostPrice = (property.Value == "1");

			property = provider.FindPropertyByName("UpdateDescription");
			if (property == null)
				this.UpdateDescription = true;
			else
				this.UpdateDescription = (property.Value == "1");

			property = provider.FindPropertyByName("UpdateStandardDeviation");
			if (property == null)
				this.UpdateStandardDeviation = true;
			else
				this.UpdateStandardDeviation = (property.Value == "1");

			property = provider.FindPropertyByName("StandardDeviationParameter");
			this.StandardDeviationParameter = (property == null ? "" : property.Value);

			// The stored name "UpdateCustomFields" feeds UpdateSigmaFields; SaveForProvider writes
			// the flag under the same stored name.
			property = provider.FindPropertyByName("UpdateCustomFields");
			if (property == null)
				this.UpdateSigmaFields = true;
			else
				this.UpdateSigmaFields = (property.Value == "1");

			property = provider.FindPropertyByName("ImportMappings");
			// Always replaced with a fresh dictionary, so stored text that is absent or empty
			// yields no import mappings.
			this.ImportMappings = new Dictionary<string, string>();
			if (property != null && !String.IsNullOrEmpty(property.Value))
			{
				XmlDocument xmlDoc = new XmlDocument();
				// LoadXml throws on malformed text, and the exception leaves this method, so none
				// of the settings after this point are read.
				try
				{
					xmlDoc.LoadXml(property.Value);
				}
				catch (Exception)
				{
					throw;
				}

				// The first child node of the parsed document is taken as the container, and each
				// of its children must carry sigmafield and revitparameter attributes. A missing
				// attribute makes Attributes[...] null and the Value access throws. A repeated
				// sigmafield keeps the first revitparameter seen.
				foreach (XmlNode xmlNode in xmlDoc.ChildNodes[0].ChildNodes)
				{
					string sigmaField = xmlNode.Attributes["sigmafield"].Value.ToString();
					string revitParameter = xmlNode.Attributes["revitparameter"].Value.ToString();
                    if(!ImportMappings.ContainsKey(sigmaField))
					    this.ImportMappings.Add(sigmaField, revitParameter);
				}
			}

            // Get quantity fields
            property = provider.FindPropertyByName("QuantityFields");
            // Entries are added to the existing QuantityFields collection; nothing here clears it
            // first.
            if (property != null && !String.IsNullOrEmpty(property.Value))
            {
                XmlDocument xmlDoc = new XmlDocument();
                try
                {
                    xmlDoc.LoadXml(property.Value);
                }
                catch (Exception)
                {
                    throw;
                }

                // Each child supplies displayUnitType, a ForgeTypeId type id string written from
                // DisplayUnitType.TypeId on save, along with name and formula.
                foreach (XmlNode xmlNode in xmlDoc.ChildNodes[0].ChildNodes)
                {
                    ForgeTypeId spaceType = new ForgeTypeId(xmlNode.Attributes["displayUnitType"].Value.ToString());
                    string name = xmlNode.Attributes["name"].Value.ToString();
                    string formula = xmlNode.Attributes["formula"].Value.ToString();
                    // The same name is passed twice, once with its formula and once with its unit
                    // type, through separate Add overloads of RevitQuantityFieldCollection; how
                    // the two combine is decided by that collection.
                    QuantityFields.Add(name, formula);
                    QuantityFields.Add(name, spaceType);
                }
            }

			property = provider.FindPropertyByName("ExportAllParameters");
			if (property == null)
				this.ExportAllParameters= true;
			else
				this.ExportAllParameters = (property.Value == "1");

			property = provider.FindPropertyByName("CustomFieldMappings");
			// Always a fresh dictionary, so a property that is present but empty gives no
			// mappings.
			this.CustomFieldMappings = new Dictionary<string, string>();
			if (property != null)
			{
				// Each entry is a name, '=', a value, then the separator. The name stops at the
				// first '=' while the value may itself contain '='; for example "Cost=a=b"
				// followed by the separator maps "Cost" to "a=b". A name seen twice keeps its
				// first value.
				Regex propertyRegex = new Regex("(?<CustomFieldName>[^=]*)=(?<RevitParameterName>[^�]*)�", RegexOptions.IgnoreCase | RegexOptions.Singleline);
				MatchCollection propertyMatches = propertyRegex.Matches(property.Value);

				this.CustomFieldMappings.Clear();
				foreach (Match propertyMatch in propertyMatches)
				{
					string CustomFieldName = propertyMatch.Groups["CustomFieldName"].Value;
					string RevitParameterName = propertyMatch.Groups["RevitParameterName"].Value;
                    if(!CustomFieldMappings.ContainsKey(CustomFieldName))
					    this.CustomFieldMappings.Add(CustomFieldName, RevitParameterName);
				}
			}

			property = provider.FindPropertyByName("UnitTranslations");
			if (property == null)
			{
				this.UnitTranslations.Clear();
			}
			else
			{
				// Same entry format as CustomFieldMappings, but the dictionary is
				// case-insensitive, so "M2=x" followed by "m2=y" keeps only the first pair.
				Regex propertyRegex = new Regex("(?<RevitName>[^=]*)=(?<SigmaName>[^�]*)�", RegexOptions.IgnoreCase | RegexOptions.Singleline);
				MatchCollection propertyMatches = propertyRegex.Matches(property.Value);

				this.UnitTranslations.Clear();
				foreach (Match propertyMatch in propertyMatches)
				{
					string RevitName = propertyMatch.Groups["RevitName"].Value;
					string SigmaName = propertyMatch.Groups["SigmaName"].Value;
                    if(!UnitTranslations.ContainsKey(RevitName))
					    this.UnitTranslations.Add(RevitName, SigmaName);
				}
			}

			// Cleared before reading, so a "Categories" property that is missing, empty or
			// unparsable leaves the configuration with no categories.
			this.Categories.Clear();
			property = provider.FindPropertyByName("Categories");
			if (property != null && !String.IsNullOrEmpty(property.Value))
			{
				XmlDocument xmlDoc = new XmlDocument();
                // A parse failure is swallowed here: the document stays empty and SelectNodes
                // finds nothing.
                try { xmlDoc.LoadXml(property.Value); } catch { }

				// Expected shape: a Root element holding Category elements. Each Category holds
				// ObjectType children, and each ObjectType holds ParameterGroupings,
				// AvailableGroupingParameters, AvailableParameter, Material and AdjacentElement
				// children, matching what SaveForProvider writes.
				foreach (XmlElement categoryElem in xmlDoc.SelectNodes("/Root/Category"))
				{
					// Int32.Parse throws if id is missing or not numeric, which ends the load with
					// the categories read so far already added.
					int categoryId = Int32.Parse(categoryElem.GetAttribute("id"));
					string categoryName = categoryElem.GetAttribute("name");

					// Add returns the stored category, which then receives its flag and children.
					ExportCategory exportCategory = this.Categories.Add(new ExportCategory(categoryId, categoryName));
					string isExport = categoryElem.GetAttribute("export");
					// A category is exported only when its export attribute is present and not
					// "0"; GetAttribute returns an empty string for a missing attribute, so
					// absence means false here.
					exportCategory.Export = (!String.IsNullOrEmpty(isExport) && isExport != "0");

					foreach (XmlElement objectTypeElem in categoryElem.SelectNodes("ObjectType"))
					{
						// From here on, categoryId is reused to hold the id of the current object
						// type, material or adjacent element.
						categoryId = Int32.Parse(objectTypeElem.GetAttribute("id"));
						isExport = objectTypeElem.GetAttribute("export");
						string exportQuantityField = objectTypeElem.GetAttribute("exportQuantityField");
                        string exportFormula = "";
                        // Any bracketed span marks the value as a formula. For "[Width]*[Height]"
                        // the text moves to ExportFormula and ExportQuantityField becomes
                        // "Formula"; a plain field name such as "Area" is kept as it is, with an
                        // empty formula.
                        if (Regex.Matches(exportQuantityField, @"(\[.+?\])").Count > 0)
                        {
                            exportFormula = exportQuantityField;
                            exportQuantityField = "Formula";
                        }
						string exportUnit = objectTypeElem.GetAttribute("exportUnit");
						string grouping = objectTypeElem.GetAttribute("grouping");
						string name = objectTypeElem.GetAttribute("name");

						ExportObjectType exportObjectType = exportCategory.ObjectTypes.Add(new ExportObjectType(categoryId, exportCategory));
						// For object types, materials and adjacent elements only an explicit "0"
						// disables export, so a missing attribute means true; Grouping follows the
						// same rule.
						exportObjectType.Export = (isExport != "0");
						exportObjectType.ExportQuantityField = exportQuantityField;
                        exportObjectType.ExportFormula = exportFormula;
						exportObjectType.Name = name;
						exportObjectType.ExportUnit = StringToExportUnit(exportUnit);
						exportObjectType.Grouping = (grouping != "0");

                        foreach (XmlElement parameterGroupingsElem in objectTypeElem.SelectNodes("ParameterGroupings"))
                        {
                            string parameterId = parameterGroupingsElem.GetAttribute("parameterId");
                            string belongingElementId = parameterGroupingsElem.GetAttribute("belongingElementId");
                            string parameterName = parameterGroupingsElem.GetAttribute("parameterName");
                            string parameterIntervals = parameterGroupingsElem.GetAttribute("parameterIntervals");

                            // A saved element that no longer exists in doc is skipped silently, so
                            // its grouping is not written on the next save.
                            Element belongingElement = doc.GetElement(new ElementId(Int32.Parse(belongingElementId)));
                            if (belongingElement == null)
                                continue;
                            // Lookup order: the saved id cast to a BuiltInParameter, then the
                            // first parameter on the element with the saved name, then
                            // RevitUtilities.GetParameterFromObjectTypeOrFamilySymbol by name. If
                            // all three fail, the grouping is dropped.
                            Parameter parameter = belongingElement.get_Parameter((BuiltInParameter)Int32.Parse(parameterId));
                            if (parameter == null)
                            {
                                IList<Parameter> parameters = belongingElement.GetParameters(parameterName);
                                Definition parameterDefinitionName = parameters.Count == 0 ? null : parameters[0].Definition;
                                parameter = parameterDefinitionName == null ? null : belongingElement.get_Parameter(parameterDefinitionName);
                            }
                            if (parameter == null)
                                parameter = RevitUtilities.GetParameterFromObjectTypeOrFamilySymbol(belongingElement, parameterName);
                            if (parameter != null)
                            {
                                // Intervals are split on the separator without removing empty
                                // entries, which reverses the string.Join in SaveForProvider. For
                                // example, three values joined by two separators give a three-item
                                // list, and an empty attribute gives a list holding one empty
                                // string.
                                exportObjectType.ParameterGroupings.Add((parameter, parameterIntervals.Split(new[] { '�' }, StringSplitOptions.None).ToList()));
                            }
                        }

                        // Resolved by the same three-step lookup as the groupings, but with no
                        // intervals.
                        foreach (XmlElement availableGroupingParameterElem in objectTypeElem.SelectNodes("AvailableGroupingParameters"))
                        {
                            string parameterId = availableGroupingParameterElem.GetAttribute("parameterId");
                            string belongingElementId = availableGroupingParameterElem.GetAttribute("belongingElementId");
                            string parameterName = availableGroupingParameterElem.GetAttribute("parameterName");

                            Element belongingElement = doc.GetElement(new ElementId(Int32.Parse(belongingElementId)));
                            if (belongingElement == null)
                                continue;
                            Parameter parameter = belongingElement.get_Parameter((BuiltInParameter)Int32.Parse(parameterId));
                            if (parameter == null)
                            {
                                IList<Parameter> parameters = belongingElement.GetParameters(parameterName);
                                Definition parameterDefinitionName = parameters.Count == 0 ? null : parameters[0].Definition;
                                parameter = parameterDefinitionName == null ? null : belongingElement.get_Parameter(parameterDefinitionName);
                            }
                            if (parameter == null)
                                parameter = RevitUtilities.GetParameterFromObjectTypeOrFamilySymbol(belongingElement, parameterName);
                            if (parameter != null)
                            {                               
                                exportObjectType.AvailableGroupingParameters.Add(parameter);
                            }
                        }


						foreach (XmlElement availableParameterElem in objectTypeElem.SelectNodes("AvailableParameter"))
						{
							string key = availableParameterElem.GetAttribute("key");
							string parameterDisplayName = availableParameterElem.GetAttribute("name");

							// The indexer's result is used at once, so AvailableParameters must
							// yield an entry for every saved key; only its display name and units
							// are filled in here.
							ExportParameter exportParameter = exportObjectType.AvailableParameters[key];
							exportParameter.Name = parameterDisplayName;

							foreach (XmlElement availableUnitElem in availableParameterElem.SelectNodes("AvailableUnit"))
							{
								string unit = availableUnitElem.GetAttribute("unit");

								exportParameter.AvailableUnits.Add(StringToExportUnit(unit));
							}
						}

						foreach (XmlElement materialElem in objectTypeElem.SelectNodes("Material"))
						{
							categoryId = Int32.Parse(materialElem.GetAttribute("id"));
							isExport = materialElem.GetAttribute("export");
							exportQuantityField = materialElem.GetAttribute("exportQuantityField");
							exportUnit = materialElem.GetAttribute("exportUnit");
							string materialName = materialElem.GetAttribute("name");
							string materialDescription = materialElem.GetAttribute("description");
							string materialCode = materialElem.GetAttribute("code");

							ExportMaterial exportMaterial = exportObjectType.Materials.Add(new ExportMaterial(categoryId));
							exportMaterial.Export = (isExport != "0");
							// Matched case-insensitively, which accepts the enum names "Area" and
							// "Volume" written on save; any other value becomes Undefined.
							switch (exportQuantityField.ToLower())
							{
								case "area":
									exportMaterial.ExportQuantityField = ExportMaterialQuantityFields.Area;
									break;
								case "volume":
									exportMaterial.ExportQuantityField = ExportMaterialQuantityFields.Volume;
									break;
								default:
									exportMaterial.ExportQuantityField = ExportMaterialQuantityFields.Undefined;
									break;
							}
							exportMaterial.ExportUnit = StringToExportUnit(exportUnit);
							exportMaterial.Name = materialName;
							exportMaterial.Description = materialDescription;
							exportMaterial.Code = materialCode;

							foreach (XmlElement availableParameterElem in materialElem.SelectNodes("AvailableParameter"))
							{
								string key = availableParameterElem.GetAttribute("key");
								string parameterDisplayName = availableParameterElem.GetAttribute("name");

								ExportParameter exportParameter = exportMaterial.AvailableParameters[key];
								exportParameter.Name = parameterDisplayName;

								foreach (XmlElement availableUnitElem in availableParameterElem.SelectNodes("AvailableUnit"))
								{
									string unit = availableUnitElem.GetAttribute("unit");

									exportParameter.AvailableUnits.Add(StringToExportUnit(unit));
								}
							}
						}
						foreach (XmlElement adjacentElementElem in objectTypeElem.SelectNodes("AdjacentElement"))
						{
							categoryId = Int32.Parse(adjacentElementElem.GetAttribute("id"));
							string adjacentElementCode = adjacentElementElem.GetAttribute("code");
							isExport = adjacentElementElem.GetAttribute("export");
							exportQuantityField = adjacentElementElem.GetAttribute("exportQuantityField");
							exportUnit = adjacentElementElem.GetAttribute("exportUnit");
							string adjacentElementName = adjacentElementElem.GetAttribute("name");
							string adjacentElementDescription = adjacentElementElem.GetAttribute("description");
							string adjacentElementCodeNode = adjacentElementElem.GetAttribute("code");

							ExportAdjacentElement exportAdjacentElement = exportObjectType.AdjacentElements.Add(new ExportAdjacentElement(categoryId));
							exportAdjacentElement.Export = (isExport != "0");
							exportAdjacentElement.Code = adjacentElementCode;
							// Same scheme as for materials, with "length" and "area" as the
							// recognized values.
							switch (exportQuantityField.ToLower())
							{
								case "length":
									exportAdjacentElement.ExportQuantityField = ExportAdjacentElementQuantityFields.Length;
									break;
								case "area":
									exportAdjacentElement.ExportQuantityField = ExportAdjacentElementQuantityFields.Area;
									break;
								default:
									exportAdjacentElement.ExportQuantityField = ExportAdjacentElementQuantityFields.Undefined;
									break;
							}
							exportAdjacentElement.ExportUnit = StringToExportUnit(exportUnit);
							exportAdjacentElement.Name = adjacentElementName;
							exportAdjacentElement.Description = adjacentElementDescription;
							exportAdjacentElement.Code = adjacentElementCodeNode;
						}
					}
				}
			}

            

            // These four flags default to false when their property is absent.
            property = provider.FindPropertyByName("ExportDWF");
            if (property == null)
                this.ExportDWF = false;
            else
                this.ExportDWF = property.Value == "1";

            property = provider.FindPropertyByName("OpenInSigmaAfterExport");
            if (property == null)
                this.OpenInSigmaAfterExport = false;
            else
                this.OpenInSigmaAfterExport = property.Value == "1";

            property = provider.FindPropertyByName("LogExportedObjects");
            if (property == null)
                this.LogExportedObjects = false;
            else
                this.LogExportedObjects = property.Value == "1";

            property = provider.FindPropertyByName("LogNonExportedObjects");
            if (property == null)
                this.LogNonExportedObjects = false;
            else
                this.LogNonExportedObjects = property.Value == "1";
        }

        public RevitQuantityFieldCollection QuantityFields
        {
            get
            {
                return _quantityFields;
            }
        }

		/// <summary>
		/// Maps stored unit text to ExportUnits without regard to case; null, empty or unrecognized
		/// text gives Default. Both "feetfractionalinches" and "feet" map to Feet, so the former is
		/// written back as "Feet" on save. It accepts the enum names produced by
		/// ExportUnitToString, for example "m2" and "CubicFeet".
		/// </summary>
		public static ExportUnits StringToExportUnit(string exportUnit)
		{
			if (string.IsNullOrEmpty(exportUnit))
				return ExportUnits.Default;

			switch (exportUnit.ToLower())
			{
				case "pcs":
					return ExportUnits.Pcs;
				case "formula":
					return ExportUnits.Formula;
				case "mm":
					return ExportUnits.mm;
				case "mm2":
					return ExportUnits.mm2;
				case "mm3":
					return ExportUnits.mm3;
				case "m":
					return ExportUnits.m;
				case "m2":
					return ExportUnits.m2;
				case "m3":
					return ExportUnits.m3;
				case "feetfractionalinches":
					return ExportUnits.Feet;
				case "feet":
					return ExportUnits.Feet;
				case "squarefeet":
					return ExportUnits.SquareFeet;
				case "cubicfeet":
					return ExportUnits.CubicFeet;
				case "cubicyards":
					return ExportUnits.CubicYards;
				default:
					return ExportUnits.Default;
			}
		}

		/// <summary>
		/// Reverses StringToExportUnit. Default becomes an empty string, which reads back as
		/// Default; every other value becomes its enum name. For example, ExportUnits.SquareFeet
		/// gives "SquareFeet", which lowercases to "squarefeet" on load.
		/// </summary>
		public static string ExportUnitToString(ExportUnits exportUnit)
		{
			if (exportUnit == ExportUnits.Default)
				return ("");

			return (exportUnit.ToString());
		}

		/// <summary>
		/// Writes every setting under the property names LoadFromProvider reads, with booleans as
		/// "1" or "0" and lists in the formats its regular expressions and XML parsing expect. A
		/// null library, sort or standard deviation setting is written as an empty string.
		/// </summary>
		public void SaveForProvider(ExternalDataProvider provider)
		{
			provider.SetPropertyValue("SigmaFileName", this.SigmaFileName);
			provider.SetPropertyValue("UpdateSigmaFile", this.UpdateSigmaFile ? "1" : "0");
			provider.SetPropertyValue("UseTemplateFile", this.UseTemplateFile ? "1" : "0");
			provider.SetPropertyValue("HideGroupingText", this.HideGroupingText ? "1" : "0");
			provider.SetPropertyValue("TemplateFileName", this.TemplateFileName);
            provider.SetPropertyValue("MeasurementRulesFileName", this.MeasurementRulesFileName);
            provider.SetPropertyValue("MeasurementRuleInstanceParameter", this.MeasurementRuleInstanceParameter);
            provider.SetPropertyValue("MeasurementRuleTypeParameter", this.MeasurementRuleTypeParameter);
			provider.SetPropertyValue("LibraryFileName", String.IsNullOrEmpty(this.LibraryFileName) ? "" : this.LibraryFileName);

			// Undefined entries are skipped, so they do not survive a save and load; each kept
			// entry ends with the separator that the GroupBy regular expression requires.
			StringBuilder propertyValue = new StringBuilder();
			foreach (GroupByParameter groupByParameter in this.CostBreakdownStructure)
			{
				if (groupByParameter.ParameterType != GroupByParameterType.Undefined)
					propertyValue.AppendFormat("{0}�", groupByParameter.ToString());
			}
			provider.SetPropertyValue("GroupBy", propertyValue.ToString());

			provider.SetPropertyValue("TextFieldParameter", this.TextFieldParameter.ToString());
			provider.SetPropertyValue("CategoryParameter", this.CategoryParameter.ToString());
			provider.SetPropertyValue("OperationParameter", this.OperationParameter.ToString());
			provider.SetPropertyValue("ObjectTypeCostReferenceParameter", this.ObjectTypeCostReferenceParameter.ToString());
			provider.SetPropertyValue("ElementCostReferenceParameter", this.ElementCostReferenceParameter.ToString());
			provider.SetPropertyValue("ItemizeElements", this.ItemizeElements ? "1" : "0");
			provider.SetPropertyValue("ExportAllCategories", this.ExportAllCategories ? "1" : "0");
			provider.SetPropertyValue("SortBy", !String.IsNullOrEmpty(this.SortBy) ? this.SortBy : "");
			provider.SetPropertyValue("UpdateCostPrice", this.UpdateCostPrice ? "1" : "0");
			provider.SetPropertyValue("UpdateDescription", this.UpdateDescription ? "1" : "0");
			provider.SetPropertyValue("UpdateStandardDeviation", this.UpdateStandardDeviation ? "1" : "0");
            provider.SetPropertyValue("StandardDeviationParameter", !String.IsNullOrEmpty(this.StandardDeviationParameter) ? this.StandardDeviationParameter : "");
			provider.SetPropertyValue("UpdateCustomFields", this.UpdateSigmaFields ? "1" : "0");
			provider.SetPropertyValue("ExportAllParameters", this.ExportAllParameters ? "1" : "0");

			propertyValue = new StringBuilder();
			if (this.ImportMappings != null)
			{
				// Keys and values are escaped with SecurityElement.Escape, so quotes, ampersands
				// and angle brackets survive as XML attribute text. A null ImportMappings is
				// stored as an empty string, which loads back as an empty dictionary.
				propertyValue.Append("<importmappings>");
				foreach (string sigmaField in this.ImportMappings.Keys)
				{
					propertyValue.AppendFormat("<importmapping sigmafield=\"{0}\" revitparameter=\"{1}\" />",
						System.Security.SecurityElement.Escape(sigmaField), System.Security.SecurityElement.Escape(this.ImportMappings[sigmaField]));
				}
				propertyValue.Append("</importmappings>");
			}
			provider.SetPropertyValue("ImportMappings", propertyValue.ToString());

            propertyValue = new StringBuilder();
            if (this.QuantityFields != null)
            {
                propertyValue.Append("<quantityfields>");
                // Writes the type id string of each field's unit so the ForgeTypeId can be rebuilt
                // on load.
                foreach (RevitQuantityField quantityField in this.QuantityFields)
                {
                    string unitType = quantityField.DisplayUnitType.TypeId;
                    string name = quantityField.Name;
                    string formula = quantityField.Formula;
                    propertyValue.AppendFormat("<quantityfield displayUnitType=\"{0}\" name=\"{1}\" formula=\"{2}\" />", 
                        System.Security.SecurityElement.Escape(unitType), System.Security.SecurityElement.Escape(name), System.Security.SecurityElement.Escape(formula));
                }
                propertyValue.Append("</quantityfields>");
            }
            provider.SetPropertyValue("QuantityFields", propertyValue.ToString());

			propertyValue = new StringBuilder();
			if (this.CustomFieldMappings != null)
			{
				// Written unescaped as name=value followed by the separator. A name must therefore
				// not contain '=', and neither part may contain the separator, or the regular
				// expression on load splits the entries differently.
				foreach (string CustomFieldName in this.CustomFieldMappings.Keys)
				{
					propertyValue.AppendFormat("{0}={1}�", CustomFieldName, this.CustomFieldMappings[CustomFieldName]);
				}
			}
			provider.SetPropertyValue("CustomFieldMappings", propertyValue.ToString());

			propertyValue = new StringBuilder();
			foreach (string revitName in this.UnitTranslations.Keys)
			{
				propertyValue.AppendFormat("{0}={1}�", revitName, this.UnitTranslations[revitName]);
			}
			provider.SetPropertyValue("UnitTranslations", propertyValue.ToString());

			using (StringWriter stringWriter = new StringWriter())
			{
				// The category tree is built in memory as one XML string whose nesting mirrors the
				// SelectNodes paths in LoadFromProvider.
				XmlTextWriter writer = new XmlTextWriter(stringWriter);
				writer.WriteStartElement("Root");

				foreach (ExportCategory exportCategory in this.Categories.Values)
				{
					writer.WriteStartElement("Category");
					writer.WriteAttributeString("id", exportCategory.Id.ToString());
					writer.WriteAttributeString("name", exportCategory.Name);
					writer.WriteAttributeString("export", exportCategory.Export ? "1" : "0");

					foreach (ExportObjectType exportObjectType in exportCategory.ObjectTypes.Values)
					{
						writer.WriteStartElement("ObjectType");
						writer.WriteAttributeString("id", exportObjectType.Id.ToString());
						writer.WriteAttributeString("export", exportObjectType.Export ? "1" : "0");

                        // For a formula, the formula text itself goes into exportQuantityField; on
                        // load its brackets make it a formula again.
                        if (exportObjectType.IsFormula)
                            writer.WriteAttributeString("exportQuantityField", exportObjectType.ExportFormula);
                        else
						    writer.WriteAttributeString("exportQuantityField", exportObjectType.ExportQuantityField);

						writer.WriteAttributeString("exportUnit", ExportUnitToString(exportObjectType.ExportUnit));
                        writer.WriteAttributeString("grouping", exportObjectType.Grouping ? "1" : "0");
						writer.WriteAttributeString("name", exportObjectType.Name);

                        foreach ((Parameter parameter, List<string> parameterIntervals) in exportObjectType.ParameterGroupings)
                        {
                            writer.WriteStartElement("ParameterGroupings");
                            // The parameter id and owning element id are saved as integers in text
                            // form, together with the definition name that serves as the fallback
                            // lookup on load.
                            writer.WriteAttributeString("parameterId", parameter.Id.ToString());
                            writer.WriteAttributeString("belongingElementId", parameter.Element.Id.ToString());
                            writer.WriteAttributeString("parameterName", parameter.Definition.Name);
                            // Joined with the same separator that load splits on.
                            writer.WriteAttributeString("parameterIntervals", string.Join("�", parameterIntervals));
                            writer.WriteEndElement();
                        }

                        foreach (Parameter availableGroupingParameter in exportObjectType.AvailableGroupingParameters)
                        {
                            writer.WriteStartElement("AvailableGroupingParameters");
                            writer.WriteAttributeString("parameterId", availableGroupingParameter.Id.ToString());
                            writer.WriteAttributeString("belongingElementId", availableGroupingParameter.Element.Id.ToString());
                            writer.WriteAttributeString("parameterName", availableGroupingParameter.Definition.Name);

                            writer.WriteEndElement();
                        }

						foreach (KeyValuePair<string, ExportParameter> kvp in exportObjectType.AvailableParameters)
						{
							string key = kvp.Key;
							ExportParameter exportParameter = kvp.Value;

							writer.WriteStartElement("AvailableParameter");
							writer.WriteAttributeString("key", key);
							writer.WriteAttributeString("name", exportParameter.Name);

							foreach (ExportUnits availableUnit in exportParameter.AvailableUnits)
							{
								string unit = ExportUnitToString(availableUnit);

								// Default units give an empty string and are left out here. The
								// material units below are all written, a Default one as an empty
								// unit attribute that reads back as Default.
								if (!String.IsNullOrEmpty(unit))
								{
									writer.WriteStartElement("AvailableUnit");
									writer.WriteAttributeString("unit", unit);
									writer.WriteEndElement();
								}
							}
							writer.WriteEndElement();
						}

						foreach (ExportMaterial exportMaterial in exportObjectType.Materials.Values)
						{
							writer.WriteStartElement("Material");
							writer.WriteAttributeString("id", exportMaterial.Id.ToString());
							writer.WriteAttributeString("export", exportMaterial.Export ? "1" : "0");
							// The enum name written here, such as "Area", "Volume" or "Undefined",
							// is what the lowercase switch on load recognizes.
							writer.WriteAttributeString("exportQuantityField", exportMaterial.ExportQuantityField.ToString());
							writer.WriteAttributeString("exportUnit", ExportUnitToString(exportMaterial.ExportUnit));
							writer.WriteAttributeString("name", exportMaterial.Name);
							writer.WriteAttributeString("description", exportMaterial.Description);
							writer.WriteAttributeString("code", exportMaterial.Code);

							foreach (KeyValuePair<string, ExportParameter> kvp in exportMaterial.AvailableParameters)
							{
								string key = kvp.Key;
								ExportParameter exportParameter = kvp.Value;

								writer.WriteStartElement("AvailableParameter");
								writer.WriteAttributeString("key", key);
								writer.WriteAttributeString("name", exportParameter.Name);

								foreach (ExportUnits availableUnit in exportParameter.AvailableUnits)
								{
									writer.WriteStartElement("AvailableUnit");
									writer.WriteAttributeString("unit", ExportUnitToString(availableUnit));
									writer.WriteEndElement();
								}
								writer.WriteEndElement();
							}
							writer.WriteEndElement();
						}
						foreach (ExportAdjacentElement exportAdjacentElement in exportObjectType.AdjacentElements.Values)
						{
							writer.WriteStartElement("AdjacentElement");
							writer.WriteAttributeString("id", exportAdjacentElement.Id.ToString());
							writer.WriteAttributeString("code", exportAdjacentElement.Code);
							writer.WriteAttributeString("export", exportAdjacentElement.Export ? "1" : "0");
							writer.WriteAttributeString("exportQuantityField", exportAdjacentElement.ExportQuantityField.ToString());
							writer.WriteAttributeString("exportUnit", ExportUnitToString(exportAdjacentElement.ExportUnit));
							writer.WriteAttributeString("name", exportAdjacentElement.Name);
							writer.WriteAttributeString("description", exportAdjacentElement.Description);
							writer.WriteAttributeString("code", exportAdjacentElement.Code);
							writer.WriteEndElement();
						}
						writer.WriteEndElement();
					}
					writer.WriteEndElement();
				}
				writer.WriteEndElement();

				provider.SetPropertyValue("Categories", stringWriter.ToString());
			}

            provider.SetPropertyValue("ExportDWF", this.ExportDWF ? "1" : "0");
            provider.SetPropertyValue("OpenInSigmaAfterExport", this.OpenInSigmaAfterExport ? "1" : "0");
            provider.SetPropertyValue("LogExportedObjects", this.LogExportedObjects ? "1" : "0");
            provider.SetPropertyValue("LogNonExportedObjects", this.LogNonExportedObjects ? "1" : "0");
		}

		/// <summary>
		/// Empties the whole category tree, so the object types and materials held under each
		/// category go with it.
		/// </summary>
		public void RemoveAllCategories()
		{
			this.Categories.Clear();
		}

		public void ClearIsPresentFlag()
		{
			this.SetIsPresentFlag(false);
		}

		/// <summary>
		/// Sets the flag on every category, object type and material; adjacent elements carry no
		/// such flag here and are never removed by RemoveNotPresentedElements.
		/// </summary>
		public void SetIsPresentFlag(bool Value)
		{
			foreach (ExportCategory exportCategory in this.Categories.Values)
			{
				exportCategory.IsPresentInModel = Value;
				foreach (ExportObjectType exportObjectType in exportCategory.ObjectTypes.Values)
				{
					exportObjectType.IsPresentInModel = Value;
					foreach (ExportMaterial exportMaterial in exportObjectType.Materials.Values)
					{
						exportMaterial.IsPresentInModel = Value;
					}
				}
			}
		}

		/// <summary>
		/// Drops categories, then object types, then materials whose IsPresentInModel is false. It
		/// works from the top down, so the children of a removed category are never visited. Pairs
		/// with ClearIsPresentFlag: anything not set back to true between the two calls is removed.
		/// </summary>
		public void RemoveNotPresentedElements()
		{
			// Keys are gathered before removal so that no collection is changed while its Values
			// are being enumerated; the list is reused and cleared at each level.
			List<int> keysToRemove = new List<int>();

			foreach (ExportCategory exportCategory in this.Categories.Values.Where(c => !c.IsPresentInModel))
				keysToRemove.Add(exportCategory.Id);
			foreach (int key in keysToRemove)
				this.Categories.Remove(key);

			foreach (ExportCategory exportCategory in this.Categories.Values)
			{
				keysToRemove.Clear();
				foreach (ExportObjectType exportObjectType in exportCategory.ObjectTypes.Values.Where(ot => !ot.IsPresentInModel))
					keysToRemove.Add(exportObjectType.Id);
				foreach (int key in keysToRemove)
					exportCategory.ObjectTypes.Remove(key);

				foreach (ExportObjectType exportObjectType in exportCategory.ObjectTypes.Values)
				{
					keysToRemove.Clear();
					foreach (ExportMaterial exportMaterial in exportObjectType.Materials.Values.Where(m => !m.IsPresentInModel))
						keysToRemove.Add(exportMaterial.Id);
					foreach (int key in keysToRemove)
						exportObjectType.Materials.Remove(key);
				}
			}
		}

		/// <summary>
		/// Looks up the category, then the object type, by id with no existence check, so a missing
		/// id behaves as the collections' indexers do.
		/// </summary>
		public ExportObjectType FindExportObjectTypeInfConfig(int categoryId, int objectTypeId)
		{
			return this.Categories[categoryId].ObjectTypes[objectTypeId];
		}
	}
}
