/*
 * Holds the settings for exporting a Revit model's quantities to a Sigma file and turns them to
 * and from the string properties of an ExternalDataProvider. LoadFromProvider reads each named
 * property, applies defaults for missing ones and rebuilds a tree of categories, object types,
 * materials and adjacent elements from an XML string. SaveForProvider writes the same properties
 * back in the formats the load expects: "1"/"0" flags, "¤"-terminated lists and XML.
 * SetIsPresentFlag, ClearIsPresentFlag and RemoveNotPresentedElements work on that tree, letting
 * callers mark the parts found in a model and drop the others.
 */
using System;
using System.Text;
using System.Xml;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Sigma.Connect;
using AlviRia.Sigma.Data;

namespace AlviRia.Sigma.Integrations.Revit2020.ExportConfiguration {
    /// <summary>
    /// Adjacent elements keyed by their Id. Add returns its argument so the caller can go on
    /// setting properties on it. Because it calls Dictionary.Add, a second element with the same Id
    /// throws ArgumentException, so duplicate AdjacentElement ids in the saved XML make
    /// LoadFromProvider fail.
    /// </summary>
    public class ExportAdjacentElementCollection : Dictionary<int, ExportAdjacentElement> {

        public ExportAdjacentElement Add(ExportAdjacentElement adjacentElement) {
            base.Add(adjacentElement.Id, adjacentElement);
            return adjacentElement;
        }

    }

    /// <summary>
    /// One category node of the export tree, holding its object types plus per-category export and
    /// itemize flags that LoadFromProvider reads from the Categories XML.
    /// </summary>
    public class ExportCategory {
        private string _name = "";

        private ExportObjectTypeCollection _objectTypes = new ExportObjectTypeCollection();

        public ExportCategory(int id, string name) {
            this.Id = id;
            this.Name = name;
        }

        public int Id { get; set; }

        public string Name {
            // A null name is read back as an empty string, so SaveForProvider never writes a null
            // "name" attribute.
            get { return _name == null ? "" : _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Read-only and created once with the category, so loaded object types are added to this
        /// instance rather than replacing it.
        /// </summary>
        public ExportObjectTypeCollection ObjectTypes {
            get { return _objectTypes; }
        }

        /// <summary>
        /// Set and cleared by SetIsPresentFlag and read by RemoveNotPresentedElements; it is
        /// neither saved nor loaded.
        /// </summary>
        public bool IsPresentInModel { get; set; }
        public bool Export { get; set; }

        public bool Itemize { get; set; }
    }

    /// <summary>
    /// Categories keyed by Id. Unlike Dictionary.Add, a category whose Id is already present
    /// replaces the stored one, so if the XML repeats an id the later entry wins and the earlier
    /// entry's object types are dropped.
    /// </summary>
    public class ExportCategoryCollection : Dictionary<int, ExportCategory> {

        public ExportCategory Add(ExportCategory category) {
            if (this.ContainsKey(category.Id))
                base[category.Id] = category;
            else
                base.Add(category.Id, category);
            return category;
        }
        
    }

    /// <summary>
    /// With [Serializable], the fields marked [NonSerialized] are left out of serialized output;
    /// the category tree is persisted only through the "Categories" property written by
    /// SaveForProvider.
    /// </summary>
    [Serializable]
    public class ExportConfiguration {
        private string _sigmaFileName, _templateFileName;

        [NonSerialized]
        private ExportCategoryCollection _categories = new ExportCategoryCollection();

        private List<GroupByParameter> _costBreakdownStructure = new List<GroupByParameter>();

        /// <summary>
        /// All five grouping parameters start as Undefined. Their properties have no setter, so
        /// LoadFromProvider changes them in place with FromString. If a property is missing from
        /// the provider, the parameter keeps whatever value it already had.
        /// </summary>
        private GroupByParameter _textFieldParameter = new GroupByParameter(GroupByParameterType.Undefined), _categoryParameter = new GroupByParameter(GroupByParameterType.Undefined), _operationParameter = new GroupByParameter(GroupByParameterType.Undefined), _objectTypeCostReferenceParameter = new GroupByParameter(GroupByParameterType.Undefined), _elementCostReferenceParameter = new GroupByParameter(GroupByParameterType.Undefined);

        /// <summary>
        /// Keys compare case-insensitively, so "MM" and "mm" count as one unit name; on load the
        /// first of such a pair is kept.
        /// </summary>
        private Dictionary<string, string> _unitTranslations = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

        [NonSerialized]
        private RevitQuantityFieldCollection _quantityFields = new RevitQuantityFieldCollection();

        /// <summary>
        /// Path and name of Sigma file
        /// </summary>
        public string SigmaFileName
        {
            // Missing values read as an empty string. The same applies to TemplateFileName, so
            // SaveForProvider always has a non-null value to write.
            get { return _sigmaFileName == null ? "" : _sigmaFileName; }
            set { _sigmaFileName = value; }
        }

        /// <summary>
        /// Shall Sigma file be updated with quantities from revit model?
        /// </summary>
        public bool UpdateSigmaFile { get; set; }

        /// <summary>
        /// Shall a template file be used when creating Sigma file?
        /// </summary>
        public bool UseTemplateFile { get; set; }

        /// <summary>
        /// Path and name of template file used when creating a new Sigma file
        /// </summary>
        public string TemplateFileName
        {
            get { return _templateFileName == null ? "" : _templateFileName; }
            set { _templateFileName = value; }
        }

        /// <summary>
        /// Path and name of library file
        /// </summary>
        public string LibraryFileName { get; set; }

        /// <summary>
        /// True if every single object shall be itemized, false if export shall contain summarized objects
        /// </summary>
        public bool ItemizeElements { get; set; }

        /// <summary>
        /// Shall all categories be exported (otherwise just the categories configured with export flag set to true will be exported)
        /// </summary>
        public bool ExportAllCategories { get; set; }

        /// <summary>
        /// List of parameters that builds the cost breakdown structure
        /// </summary>
        public List<GroupByParameter> CostBreakdownStructure
        { 
            // No setter. LoadFromProvider clears and refills this same list, so a reference held
            // by a caller sees the reloaded entries.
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
        public Dictionary<string, string> ImportMappings { get; set; }
        public string StandardDeviationParameter { get; set; }

        public Dictionary<string, string> CustomFieldMappings { get; set; }

        public bool ExportAllParameters { get; set; }

        /// <summary>
        /// Checks if at least one object type or if export of all categories is selected
        /// </summary>
        public bool IsAnyCategorySelected
        {
            get
            {
                // Export of all categories wins outright, whatever the per-object-type flags say.
                if (this.ExportAllCategories) {
                    return true;
                }
                else {
                    // Only object-type Export flags count here, not category.Export. A category
                    // marked for export with no exported object types, or with none at all, still
                    // gives false.
                    foreach (var category in this.Categories.Values)
                    {
                        foreach (var objectType in category.ObjectTypes.Values)
                        {
                            if (objectType.Export)
                            {
                                return true;
                            }
                        }
                    }
                    return false;
                }
            }
        }

        public bool AllObjectTypesItemized
        {
            get
            {
                // Any single object type with Itemize false makes the answer false.
                foreach (var category in this.Categories.Values)
                {
                    foreach (var objectType in category.ObjectTypes.Values)
                    {
                        if (!objectType.Itemize)
                        {
                            return false;
                        }
                    }
                }
                // With no categories, the global ItemizeElements decides. With categories but no
                // object types in any of them, the loops find nothing and the result is true.
                return this.Categories.Count == 0 ? this.ItemizeElements : true;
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

        public string SortBy { get; set; }

        public bool ExportDWF { get; set; }

        public bool OpenInSigmaAfterExport { get; set; }

        public bool LogExportedObjects { get; set; }

        public bool LogNonExportedObjects { get; set; }

        /// <summary>
        /// Fills this instance from the provider's named properties. Boolean properties count as
        /// true only when the value is exactly "1", so "true" or "yes" read as false. When a
        /// boolean property is missing, the update and export options default to true, while
        /// ExportDWF, OpenInSigmaAfterExport and both logging flags default to false. Missing file
        /// names leave earlier values unchanged. ItemizeElements is read before Categories because
        /// category and object-type itemize flags fall back to it.
        /// </summary>
        public void LoadFromProvider(ExternalDataProvider provider) {
            ExternalDataProviderProperty property;

            property = provider.FindPropertyByName("SigmaFileName");
            if (property != null)
                this.SigmaFileName = property.Value;

            property = provider.FindPropertyByName("UpdateSigmaFile");
            if (property == null)
                this.UpdateSigmaFile = true;
            else
                this.UpdateSigmaFile = property.Value == "1";

            property = provider.FindPropertyByName("UseTemplateFile");
            if (property == null)
                this.UseTemplateFile = true;
            else
                this.UseTemplateFile = property.Value == "1";

            property = provider.FindPropertyByName("TemplateFileName");
            if (property != null)
                this.TemplateFileName = property.Value;

            property = provider.FindPropertyByName("LibraryFileName");
            if (property != null)
                this.LibraryFileName = property.Value;

            // A missing GroupBy property clears the breakdown instead of leaving earlier entries
            // in place.
            property = provider.FindPropertyByName("GroupBy");
            if (property == null)
            {
                this.CostBreakdownStructure.Clear();
            }
            else
            {
                // Each entry is the text before a "¤" terminator. For example, "Level¤Phase¤"
                // yields two parameters, "Level" and "Phase". Text after the last "¤" is ignored,
                // and "¤¤" yields an entry built from an empty string.
                System.Text.RegularExpressions.Regex Regex = new System.Text.RegularExpressions.Regex(@"(?<GroupByParameter>[^¤]*)¤",
                    RegexOptions.Singleline | RegexOptions.IgnoreCase);
                var Matches = Regex.Matches(property.Value);

                this.CostBreakdownStructure.Clear();
                foreach (System.Text.RegularExpressions.Match Match in Matches)
                {
                    this.CostBreakdownStructure.Add(new GroupByParameter(Match.Groups["GroupByParameter"].Value));
                }
            }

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
                this.ItemizeElements = property.Value == "1";

            property = provider.FindPropertyByName("ExportAllCategories");
            if (property == null)
                this.ExportAllCategories = true;
            else
                this.ExportAllCategories = property.Value == "1";

            // A missing SortBy becomes an empty string, not null, unlike LibraryFileName, which
            // stays as it was.
            property = provider.FindPropertyByName("SortBy");
            this.SortBy = property != null ? property.Value : String.Empty;

            property = provider.FindPropertyByName("UpdateCostPrice");
            if (property == null)
                this.UpdateCostPrice = true;
            else
                this.UpdateCostPrice = property.Value == "1";

            property = provider.FindPropertyByName("UpdateDescription");
            if (property == null)
                this.UpdateDescription = true;
            else
                this.UpdateDescription = property.Value == "1";

            property = provider.FindPropertyByName("UpdateStandardDeviation");
            if (property == null)
                this.UpdateStandardDeviation = true;
            else
                this.UpdateStandardDeviation = property.Value == "1";

            property = provider.FindPropertyByName("StandardDeviationParameter");
            this.StandardDeviationParameter = property == null ? "" : property.Value;

            property = provider.FindPropertyByName("UpdateCustomFields");
            if (property == null)
                this.UpdateSigmaFields = true;
            else
                this.UpdateSigmaFields = property.Value == "1";

            // A new dictionary replaces the old one on every load, so references to the earlier
            // instance no longer follow this configuration.
            property = provider.FindPropertyByName("ImportMappings");
            this.ImportMappings = new Dictionary<string, string>();
            if (property != null)
            {
                if (!String.IsNullOrEmpty(property.Value))
                {
                    XmlDocument Xml = new XmlDocument();
                    try
                    {
                        // Parse errors are rethrown unchanged, so malformed ImportMappings XML
                        // makes the whole load fail.
                        Xml.LoadXml(property.Value);
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                    // Reads the children of the document's first node. The string written by
                    // SaveForProvider has no XML declaration, so that node is the importmappings
                    // root. Each child must carry sigmafield and revitparameter attributes.
                    foreach (XmlNode Node in Xml.ChildNodes[0].ChildNodes)
                    {
                        string SigmaField = Node.Attributes["sigmafield"].Value.ToString();
                        string RevitParameter = Node.Attributes["revitparameter"].Value.ToString();
                        // If a Sigma field appears more than once, the first mapping is kept and
                        // later ones are ignored.
                        if (!this.ImportMappings.ContainsKey(SigmaField))
                            this.ImportMappings.Add(SigmaField, RevitParameter);
                    }
                }
            }

            property = provider.FindPropertyByName("ExportAllParameters");
            if (property == null)
                this.ExportAllParameters = true;
            else
                this.ExportAllParameters = property.Value == "1";

            property = provider.FindPropertyByName("CustomFieldMappings");
            this.CustomFieldMappings = new Dictionary<string, string>();
            if (property != null)
            {
                // Entries have the form name=value¤. The name stops at the first "=", and the
                // value runs to the next "¤". For example, "Width=b¤Height=h¤" maps Width to b and
                // Height to h.
                System.Text.RegularExpressions.Regex Regex = new System.Text.RegularExpressions.Regex(@"(?<CustomFieldName>[^=]*)=(?<RevitParameterName>[^¤]*)¤",
                    RegexOptions.Singleline | RegexOptions.IgnoreCase);
                var Matches = Regex.Matches(property.Value);

                this.CustomFieldMappings.Clear();
                foreach (System.Text.RegularExpressions.Match Match in Matches)
                {
                    string customFieldName = Match.Groups["CustomFieldName"].Value;
                    string revitParameterName = Match.Groups["RevitParameterName"].Value;
                    if (!this.CustomFieldMappings.ContainsKey(customFieldName))
                        this.CustomFieldMappings.Add(customFieldName, revitParameterName);
                }
            }

            property = provider.FindPropertyByName("UnitTranslations");
            if (property == null)
            {
                this.UnitTranslations.Clear();
            }
            else
            {
                System.Text.RegularExpressions.Regex Regex = new System.Text.RegularExpressions.Regex(@"(?<RevitName>[^=]*)=(?<SigmaName>[^¤]*)¤",
                    RegexOptions.Singleline | RegexOptions.IgnoreCase);
                var Matches = Regex.Matches(property.Value);

                // Cleared in place because UnitTranslations has no setter. Because the
                // dictionary's keys ignore case, "MM=mm¤mm=x¤" keeps only MM→mm.
                this.UnitTranslations.Clear();
                foreach (System.Text.RegularExpressions.Match Match in Matches)
                {
                    string revitName = Match.Groups["RevitName"].Value;
                    string sigmaName = Match.Groups["SigmaName"].Value;
                    if (!this.UnitTranslations.ContainsKey(revitName))
                        this.UnitTranslations.Add(revitName, sigmaName);
                }
            }

            // Cleared before the property is looked up, so a missing or empty Categories value
            // leaves the tree empty.
            this.Categories.Clear();
            property = provider.FindPropertyByName("Categories");
            if (property != null)
            {
                if (!String.IsNullOrEmpty(property.Value))
                {
                    XmlDocument Xml = new XmlDocument();
                    // A parse failure is swallowed. The document then stays empty, SelectNodes
                    // finds no categories, and the load carries on with an empty tree.
                    try
                    {
                        Xml.LoadXml(property.Value);
                    }
                    catch
                    {
                    }

                    foreach (XmlElement Category in Xml.SelectNodes("/Root/Category"))
                    {
                        // GetAttribute returns an empty string for a missing attribute, so a
                        // Category with no numeric id makes int.Parse throw and stops the load.
                        int CategoryId = int.Parse(Category.GetAttribute("id"));
                        string CategoryName = Category.GetAttribute("name");

                        var ExportCategory = this.Categories.Add(new ExportCategory(CategoryId, CategoryName));

                        string Export = Category.GetAttribute("export");
                        // A category is exported only when its attribute is present and not "0". A
                        // missing attribute means not exported.
                        ExportCategory.Export = !string.IsNullOrEmpty(Export) && Export != "0";
                        string Itemize = Category.GetAttribute("itemize");
                        // A missing itemize attribute inherits the global ItemizeElements that was
                        // read earlier in this method.
                        ExportCategory.Itemize = !string.IsNullOrEmpty(Itemize) ? Itemize != "0" : this.ItemizeElements;

                        foreach (XmlElement ObjectType in Category.SelectNodes("ObjectType"))
                        {
                            // The CategoryId variable is reused here and in the nested loops to
                            // hold each object type's, material's or adjacent element's own id.
                            CategoryId = int.Parse(ObjectType.GetAttribute("id"));
                            Export = ObjectType.GetAttribute("export");
                            string ExportQuantityField = ObjectType.GetAttribute("exportQuantityField");
                            string exportFormula = "";
                            // A value holding any bracketed token counts as a formula. For
                            // example, "[Length]*[Width]" is stored whole in ExportFormula and the
                            // field becomes "Formula", while "Area" or an empty value is kept as
                            // the field name.
                            var matchRes = System.Text.RegularExpressions.Regex.Matches(ExportQuantityField, @"(\[.+?\])");
                            if(matchRes.Count > 0) {
                                exportFormula = ExportQuantityField;
                                ExportQuantityField = "Formula";
                            }
                            string exportUnit = ObjectType.GetAttribute("exportUnit");
                            Itemize = ObjectType.GetAttribute("itemize");

                            var exportObjectType = ExportCategory.ObjectTypes.Add(new ExportObjectType(CategoryId, ExportCategory));

                            // Unlike a category, a missing export attribute here gives true,
                            // because only the exact value "0" turns export off. The same rule
                            // applies to materials and adjacent elements.
                            exportObjectType.Export = Export != "0";
                            exportObjectType.ExportQuantityField = ExportQuantityField;
                            exportObjectType.ExportFormula = exportFormula;
                            exportObjectType.ExportUnit = ExportConfiguration.StringToExportUnit(exportUnit);
                            // Itemize falls back through the tree: object-type attribute, then
                            // category Itemize, then ItemizeElements. For example, with
                            // ItemizeElements true and category itemize="0", an object type with
                            // no attribute is not itemized.
                            exportObjectType.Itemize = !string.IsNullOrEmpty(Itemize) ? Itemize != "0" : ExportCategory.Itemize;
                            
                            foreach (XmlElement Material in ObjectType.SelectNodes("Material"))
                            {
                                CategoryId = int.Parse(Material.GetAttribute("id"));
                                Export = Material.GetAttribute("export");
                                string ExportQuantityField2 = Material.GetAttribute("exportQuantityField");
                                exportUnit = Material.GetAttribute("exportUnit");

                                var exportMaterial = exportObjectType.Materials.Add(new ExportMaterial(CategoryId));

                                exportMaterial.Export = Export != "0";

                                // Matching ignores case, so the enum names that SaveForProvider
                                // writes ("Area", "Volume", "Undefined") read back as the same
                                // values. Any other text becomes Undefined.
                                switch (ExportQuantityField2.ToLower()) {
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

                                exportMaterial.ExportUnit = ExportConfiguration.StringToExportUnit(exportUnit);
                            }
                            foreach (XmlElement AdjacentElement in ObjectType.SelectNodes("AdjacentElement"))
                            {
                                CategoryId = int.Parse(AdjacentElement.GetAttribute("id"));
                                string code = AdjacentElement.GetAttribute("code");
                                Export = AdjacentElement.GetAttribute("export");
                                string exportQuantityField = AdjacentElement.GetAttribute("exportQuantityField");
                                exportUnit = AdjacentElement.GetAttribute("exportUnit");

                                // Goes through ExportAdjacentElementCollection.Add, which throws
                                // on a repeated id within one object type.
                                var exportAdjacentElement = exportObjectType.AdjacentElements.Add(new ExportAdjacentElement(CategoryId));

                                exportAdjacentElement.Export = Export != "0";
                                exportAdjacentElement.Code = code;

                                // "Length" and "Area" are recognised without regard to case.
                                // Anything else, including an empty attribute, becomes Undefined.
                                switch (exportQuantityField.ToLower()) {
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

                                exportAdjacentElement.ExportUnit = ExportConfiguration.StringToExportUnit(exportUnit);
                            }
                        }
                    }

                }
            }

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
            get { return _quantityFields; }
        }

        /// <summary>
        /// Maps a unit name, ignoring case, to ExportUnits. Null, empty or unknown text gives
        /// Default. Both "feetfractionalinches" and "feet" give Feet, so a value saved as
        /// "FeetFractionalInches" would come back as Feet.
        /// </summary>
        public static ExportUnits StringToExportUnit(string exportUnit) {
            if (string.IsNullOrEmpty(exportUnit))
                return ExportUnits.Default;

            switch (exportUnit.ToLower()) {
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
        /// Inverse of StringToExportUnit for saving. Default becomes an empty string, which
        /// StringToExportUnit maps back to Default.
        /// </summary>
        public static string ExportUnitToString(ExportUnits exportUnit) {
            if (exportUnit == ExportUnits.Default)
                return "";

            // The enum member name, such as "m2" or "Pcs", which StringToExportUnit reads back by
            // its lower-case form.
            return exportUnit.ToString();
        }

        /// <summary>
        /// Writes every setting as a provider string property in the format LoadFromProvider reads:
        /// flags as "1"/"0", lists as "¤"-terminated entries, and mappings and categories as XML.
        /// Null strings become empty strings.
        /// </summary>
        public void SaveForProvider(ExternalDataProvider provider) {
             provider.SetPropertyValue("SigmaFileName", this.SigmaFileName);
             provider.SetPropertyValue("UpdateSigmaFile", this.UpdateSigmaFile ? "1" : "0");
             provider.SetPropertyValue("UseTemplateFile", this.UseTemplateFile ? "1" : "0");
             provider.SetPropertyValue("TemplateFileName", this.TemplateFileName);
             provider.SetPropertyValue("LibraryFileName", !string.IsNullOrEmpty(this.LibraryFileName) ? this.LibraryFileName : "");

            StringBuilder SB = new StringBuilder();
            foreach (GroupByParameter Parameter in this.CostBreakdownStructure)
            {
                // Undefined parameters are left out, so a save followed by a load drops them from
                // the breakdown.
                if (Parameter.ParameterType == GroupByParameterType.Undefined)
                    continue;
                SB.AppendFormat("{0}¤", Parameter.ToString());
            }
            provider.SetPropertyValue("GroupBy", SB.ToString());

            provider.SetPropertyValue("TextFieldParameter", this.TextFieldParameter.ToString());

            provider.SetPropertyValue("CategoryParameter", this.CategoryParameter.ToString());

            provider.SetPropertyValue("OperationParameter", this.OperationParameter.ToString());

            provider.SetPropertyValue("ObjectTypeCostReferenceParameter", this.ObjectTypeCostReferenceParameter.ToString());

            provider.SetPropertyValue("ElementCostReferenceParameter", this.ElementCostReferenceParameter.ToString());

            provider.SetPropertyValue("ItemizeElements", this.ItemizeElements ? "1" : "0");

            provider.SetPropertyValue("ExportAllCategories", this.ExportAllCategories ? "1" : "0");
            provider.SetPropertyValue("SortBy", !string.IsNullOrEmpty(this.SortBy) ? this.SortBy : "");

            provider.SetPropertyValue("UpdateCostPrice", this.UpdateCostPrice ? "1" : "0");

            provider.SetPropertyValue("UpdateDescription", this.UpdateDescription ? "1" : "0");

            provider.SetPropertyValue("UpdateStandardDeviation", this.UpdateStandardDeviation ? "1" : "0");

            provider.SetPropertyValue("StandardDeviationParameter", !string.IsNullOrEmpty(this.StandardDeviationParameter) ? this.StandardDeviationParameter : "");

            provider.SetPropertyValue("UpdateCustomFields", this.UpdateSigmaFields ? "1" : "0");

            provider.SetPropertyValue("ExportAllParameters", this.ExportAllParameters ? "1" : "0");

            SB = new StringBuilder();
            // A null ImportMappings is written as an empty string, which LoadFromProvider treats
            // as no mappings.
            if (this.ImportMappings != null)
            {
                SB.Append("<importmappings>");
                foreach (string sigmaFieldName in this.ImportMappings.Keys)
                {
                    // Names are XML-escaped so quotes, ampersands or angle brackets in them do not
                    // break the markup parsed on load.
                    SB.AppendFormat("<importmapping sigmafield=\"{0}\" revitparameter=\"{1}\" />", System.Security.SecurityElement.Escape(sigmaFieldName), System.Security.SecurityElement.Escape(this.ImportMappings[sigmaFieldName]));
                }
                SB.Append("</importmappings>");
            }
            provider.SetPropertyValue("ImportMappings", SB.ToString());

            SB = new StringBuilder();
            if (this.CustomFieldMappings != null)
            {
                foreach (string sigmaCustomFieldName in this.CustomFieldMappings.Keys)
                {
                    // Same name=value¤ format that LoadFromProvider parses with its
                    // CustomFieldMappings pattern; values are written unescaped.
                    SB.AppendFormat("{0}={1}¤", sigmaCustomFieldName, this.CustomFieldMappings[sigmaCustomFieldName]);
                }
            }

            provider.SetPropertyValue("CustomFieldMappings", SB.ToString());

            SB = new StringBuilder();

            foreach (string revitUnitName in this.UnitTranslations.Keys)
            {
                SB.AppendFormat("{0}={1}¤", revitUnitName, this.UnitTranslations[revitUnitName]);
            }
            provider.SetPropertyValue("UnitTranslations", SB.ToString());

            // Builds the Categories XML with no declaration. The root name "Root" must match the
            // "/Root/Category" path that LoadFromProvider selects.
            using (System.IO.StringWriter stringWriter = new System.IO.StringWriter())
            {
                XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter);
                xmlWriter.WriteStartElement("Root");

                foreach (var category in this.Categories.Values)
                {
                    xmlWriter.WriteStartElement("Category");
                    xmlWriter.WriteAttributeString("id", category.Id.ToString());
                    xmlWriter.WriteAttributeString("name", category.Name);
                    xmlWriter.WriteAttributeString("export", category.Export ? "1" : "0");
                    xmlWriter.WriteAttributeString("itemize", category.Itemize ? "1" : "0");

                    foreach (var objectType in category.ObjectTypes.Values)
                    {
                        xmlWriter.WriteStartElement("ObjectType");
                        xmlWriter.WriteAttributeString("id", objectType.Id.ToString());
                        xmlWriter.WriteAttributeString("export", objectType.Export ? "1" : "0");
                        // For an object type that reports IsFormula, the formula text is written
                        // in place of the field name. On load the bracket test sees it again and
                        // restores ExportFormula and the "Formula" field.
                        var exportQuantityField1 = objectType.IsFormula ? objectType.ExportFormula : objectType.ExportQuantityField;
                        xmlWriter.WriteAttributeString("exportQuantityField", exportQuantityField1);
                        xmlWriter.WriteAttributeString("exportUnit", ExportConfiguration.ExportUnitToString(objectType.ExportUnit));
                        xmlWriter.WriteAttributeString("itemize", objectType.Itemize ? "1" : "0");

                        foreach (var Material in objectType.Materials.Values)
                        {
                            xmlWriter.WriteStartElement("Material");
                            xmlWriter.WriteAttributeString("id", Material.Id.ToString());
                            xmlWriter.WriteAttributeString("export", Material.Export ? "1" : "0");
                            // Written as the enum name, which the load's case-insensitive switch
                            // maps back.
                            xmlWriter.WriteAttributeString("exportQuantityField", Material.ExportQuantityField.ToString());
                            xmlWriter.WriteAttributeString("exportUnit", ExportConfiguration.ExportUnitToString(Material.ExportUnit));
                            xmlWriter.WriteEndElement();
                        }

                        foreach (var adjacentElement in objectType.AdjacentElements.Values)
                        {
                            xmlWriter.WriteStartElement("AdjacentElement");
                            xmlWriter.WriteAttributeString("id", adjacentElement.Id.ToString());
                            // The adjacent element's code is saved here and read back into Code on
                            // load.
                            xmlWriter.WriteAttributeString("code", adjacentElement.Code);
                            xmlWriter.WriteAttributeString("export", adjacentElement.Export ? "1" : "0");
                            xmlWriter.WriteAttributeString("exportQuantityField", adjacentElement.ExportQuantityField.ToString());
                            xmlWriter.WriteAttributeString("exportUnit", ExportConfiguration.ExportUnitToString(adjacentElement.ExportUnit));
                            xmlWriter.WriteEndElement();
                        }
                        xmlWriter.WriteEndElement();
                    }
                    xmlWriter.WriteEndElement();
                }

                xmlWriter.WriteEndElement();

                provider.SetPropertyValue("Categories", stringWriter.ToString());
            }

            provider.SetPropertyValue("ExportDWF", this.ExportDWF ? "1" : "0");

            provider.SetPropertyValue("OpenInSigmaAfterExport", this.OpenInSigmaAfterExport ? "1" : "0");

            provider.SetPropertyValue("LogExportedObjects", this.LogExportedObjects ? "1" : "0");

            provider.SetPropertyValue("LogNonExportedObjects", this.LogNonExportedObjects ? "1" : "0");
        }

        /// <summary>
        /// Resets IsPresentInModel on categories, object types and materials so a later model scan
        /// can mark only what it finds. Calling RemoveNotPresentedElements straight after this
        /// empties Categories.
        /// </summary>
        public void ClearIsPresentFlag() {
            this.SetIsPresentFlag(false);
        }

        /// <summary>
        /// Sets one flag value through three levels: categories, their object types and those
        /// types' materials. Adjacent elements are not touched.
        /// </summary>
        public void SetIsPresentFlag(bool Value) {
            foreach (var category in this.Categories.Values) {
                category.IsPresentInModel = Value;
                foreach (var objectType in category.ObjectTypes.Values) {
                    objectType.IsPresentInModel = Value;
                    foreach (var material in objectType.Materials.Values) {
                        material.IsPresentInModel = Value;
                    }
                }
            }
        }

        /// <summary>
        /// Drops categories, object types and materials whose IsPresentInModel flag is false. Ids
        /// are gathered into a list first and removed afterwards, because removing from a
        /// Dictionary while enumerating it throws InvalidOperationException.
        /// </summary>
        public void RemoveNotPresentedElements() {
            var elements = new List<int>();

            foreach (var category in this.Categories.Values.Where(c => !c.IsPresentInModel)) {
                elements.Add(category.Id);
            }

            foreach (var id in elements) {
                // Removing a category drops its whole subtree, even object types or materials
                // flagged as present.
                this.Categories.Remove(id);
            }

            // The same list is cleared and reused for each level, so it must be emptied before
            // collecting the next set of ids.
            foreach (var category in this.Categories.Values) {
                elements.Clear();
                foreach (var objectType in category.ObjectTypes.Values.Where(ot => !ot.IsPresentInModel)) {
                    elements.Add(objectType.Id);
                }
                foreach (var id in elements) {
                    category.ObjectTypes.Remove(id);
                }

                // Materials are checked only under object types that survived the removal above.
                // Adjacent elements are never removed here.
                foreach (var objectType in category.ObjectTypes.Values) {
                    elements.Clear();
                    foreach (var material in objectType.Materials.Values.Where(m => !m.IsPresentInModel)) {
                        elements.Add(material.Id);
                    }
                    foreach (var id in elements) {
                        objectType.Materials.Remove(id);
                    }
                }
            }
        }

    }

}
