/*
 * Класс предназначен для работы с файлом в формате Сигма XML.
 */

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;

namespace AlviRia.Sigma.Model
{
    using AlviRia.Sigma.Data;

    /// <summary>
    /// Repository of SigmaFile. Serializes / Deserializes SigmaFile.xml
    /// </summary>
    public class SigmaFileRepository
    {
        /// <summary>
        /// Gets or sets a value indicating whether to sort nodes before save.
        /// </summary>
        public string SortBy { get; set; }

        /// <summary> 
        /// Constructor.
        /// </summary>
        public SigmaFileRepository()
        {
        }

        /// <summary>
        /// Создает пустой документ по умолчанию.
        /// </summary>
        /// <returns>sigmaFile</returns>
        public SigmaFile CreateDefaultSigmaFile()
        {
            // Builds a file with one root component named "New calculation" and an empty external
            // source list, so later lookups can iterate without null checks.
            SigmaFile file = new SigmaFile();
            file.Recalculate = true;
            file.RecalculateSpecified = true;

            // BuildNumber takes only the Revision part, while SigmaVersion keeps the full
            // four-part version string.
            System.Version version = typeof(SigmaFileRepository).Assembly.GetName().Version;
            file.BuildInfo = new BuildInfo();
            // Invariant culture keeps the timestamp layout fixed; with UtcNow the K specifier
            // writes "Z", for example "2020-01-31T14:05:09Z".
            file.BuildInfo.DateTime = DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ssK", CultureInfo.InvariantCulture);
            file.BuildInfo.SigmaLanguage = String.Empty;
            file.BuildInfo.BuildNumber = version.Revision.ToString();
            file.BuildInfo.SigmaVersion = version.ToString();
            // This stores the domain name of the current user, not the user name itself.
            file.BuildInfo.WindowsUser = System.Environment.UserDomainName;
            file.BuildInfo.SourceSpecified = true;
            file.BuildInfo.Source = BuildInfoSource.Sigma_Desktop;
            file.ProjectSettings = new ProjectSettings();
            file.ProjectSettings.ShowTree = true;
            file.ProjectSettings.DoAutoCalc = true;
            file.ProjectData = new SigmaFileProjectData
            {
                ProjectInfo = new ProjectInfo(),
                ComponentData = new ComponentData(),
                ExternalDataSources = new List<ExternalDataSource>()
            };

            // The root gets its default Position "1.1" and quantity 1 from CreateNewComponent,
            // then its name is replaced.
            file.ProjectData.ComponentData.Component = CreateNewComponent();
            file.ProjectData.ComponentData.Component.Name = new ComponentElementName();
            file.ProjectData.ComponentData.Component.Name.Value = "New calculation";
            return file;
        }

        /// <summary>
        /// Загружает файл, используя переданный провайдер.
        /// </summary>
        public SigmaFile Load(IDataProvider provider)
        {
            if (provider == null)
                throw new ArgumentNullException("provider");

            return provider.Load();
        }

        /// <summary>
        /// Сохраняет текущие данные в указанный файл xml SigmaFile.xml.
        /// </summary>
        /// <param name="provider"> The data provider to save with </param>
        public void Save(IDataProvider provider, SigmaFile file)
        {
            if (provider == null)
                throw new ArgumentNullException("provider");

            if (file == null)
                throw new ArgumentNullException("file");

            // The provider's file name is written into BuildInfo before saving, so BuildInfo must
            // not be null here.
            file.BuildInfo.FileName = provider.FileName;

            // Any non-empty SortBy turns sorting on; its value is not used to pick the sort order.
            if (!string.IsNullOrEmpty(this.SortBy))
            {
                // Sorting reorders the children lists in place, so the caller's in-memory tree
                // changes too, not just the saved output.
                this.SortAll(file);
            }

            provider.Save(file);
        }

        /// <summary>
        /// Sets every numeric field to zero except quantity, Regulation and ProductionRate, which
        /// start at 1, and ReAllocateInfo.MaxPercent, which starts at 100, and creates the wrapper
        /// objects so callers can set .Value without null checks.
        /// </summary>
        private static ComponentElement CreateNewComponent()
        {
            ComponentElement component = new ComponentElement();
            component.SetQuantity(1);
            component.AmountMin = 0;
            component.AmountTyp = new ComponentElementAmountTyp();
            component.AmountTyp.Value = 0;
            component.AmountMax = 0;
            component.UnitPrice = 0;
            component.UnitPriceMin = 0;
            component.UnitPriceTyp = 0;
            component.UnitPriceMax = 0;
            component.CostPrice = 0;
            component.ItemPrice = 0;
            component.RegCostPrice = new ComponentElementRegCostPrice();
            component.RegCostPrice.Value = 0;
            component.Regulation = new ComponentElementRegulation();
            component.Regulation.Value = 1;
            component.Profit = new ComponentElementProfit();
            component.Profit.Value = 0;
            component.Income = new ComponentElementIncome();
            component.Income.Value = 0;
            component.StdSpread = new ComponentElementStdSpread();
            component.StdSpread.Value = 0;
            component.Prioritet = 0;
            component.Remain = new ComponentElementRemain();
            component.Remain.Value = 0;
            component.RemainPercentage = new ComponentElementRemainPercentage();
            component.RemainPercentage.Value = 0;
            component.NowValue = new ComponentElementNowValue();
            component.NowValue.Value = 0;
            component.NowValuePercentage = new ComponentElementNowValuePercentage();
            component.NowValuePercentage.Value = 0;
            component.LegalCost = new ComponentElementLegalCost();
            component.LegalCost.Value = 0;
            component.LegalCostPercentage = new ComponentElementLegalCostPercentage();
            component.LegalCostPercentage.Value = 0;
            component.Currency = String.Empty;
            component.CompareUnitPrice = new ComponentElementCompareUnitPrice();
            component.CompareUnitPrice.Value = 0;
            component.CompareSalesPrice = new ComponentElementCompareSalesPrice();
            component.CompareSalesPrice.Value = 0;
            component.Position = "1.1";
            component.Flags = String.Empty;
            component.ProductionRate = new ComponentElementProductionRate();
            component.ProductionRate.Value = 1;
            component.ProductionUnit = string.Empty;
            component.ProductionUnitPrice = new ComponentElementProductionUnitPrice();
            component.ProductionUnitPrice.Value = 0;
            component.KeyWords = string.Empty;
            component.Damage = new ComponentElementDamage();
            component.Damage.Value = 0;
            component.DamagePercentage = new ComponentElementDamagePercentage();
            component.DamagePercentage.Value = 0;
            component.DamageQuantity = 0;
            // NowValuePercentage is assigned again here; the later assignment is the one that
            // stays.
            component.NowValuePercentage = new ComponentElementNowValuePercentage();
            component.NowValuePercentage.Value = 0;
            component.DamageNowValue = 0;
            component.ServiceUnitPrice = 0;
            component.ServiceTotalPrice = 0;
            component.ReAllocateInfo = new ComponentElementReAllocateInfo();
            component.ReAllocateInfo.Enabled = false;
            component.ReAllocateInfo.MaxPercent = 100;
            component.ExternalData = new ExternalDataElementItemCollection();
            component.Name = new ComponentElementName();
            component.Number = new ComponentElementNumber();
            component.Note = new ComponentElementNote();
            return component;
        }

        /// <summary>
        /// Create new component.
        /// </summary>
        /// <returns>new component</returns>
        public ComponentElement CreateComponent()
        {
            return SigmaFileRepository.CreateNewComponent();
        }

        /// <summary>
        /// Create new component as a child of parentComponent.
        /// </summary>
        /// <param name="parentComponent">The parent component.</param>
        /// <returns>new component</returns>
        public ComponentElement CreateComponent(ComponentElement parentComponent)
        {
            ComponentElement component = SigmaFileRepository.CreateNewComponent();
            this.AddComponentToParent(component, parentComponent);
            return component;
        }

        /// <summary>
        /// Adds the component to parent.
        /// </summary>
        /// <param name="component">The component.</param>
        /// <param name="parentComponent">The parent component.</param>
        public void AddComponentToParent(ComponentElement component, ComponentElement parentComponent)
        {
            if (parentComponent.Components == null)
                parentComponent.Components = new List<ComponentElement>();

            // BinarySearch expects the list to be already in ComponentElementComparer order. It
            // returns a non-negative index on a match and a negative complement when there is
            // none.
            int insertAfterIndex = parentComponent.Components.BinarySearch(component, new ComponentElementComparer());
            // Only a positive index inserts in place. A match at index 0 and every negative result
            // (no match) append to the end instead.
            if (insertAfterIndex > 0)
                parentComponent.Components.Insert(insertAfterIndex, component);
            else
                parentComponent.Components.Add(component);

            // Level is stored as a decimal string and is one more than the parent's; a parent
            // without a Level counts as level 0, so its children get "1". A non-numeric parent
            // Level makes int.Parse throw.
            if (parentComponent.Level == null)
                component.Level = "1";
            else
                component.Level = (int.Parse(parentComponent.Level) + 1).ToString();
        }

        /// <summary>
        /// Search component for name
        /// </summary>
        /// <param name="parent">parent component for search</param>
        /// <param name="name">name for search</param>
        /// <param name="unit">unit name for search. If null or empty unit will be ignored</param>
        /// <returns>component</returns>
        public ComponentElement FindComponentByName(ComponentElement parent, string name, string unit = null)
        {
            // Looks only at direct children, not deeper levels. Name and unit compare
            // case-insensitively, and the first match in list order wins.
            if (parent == null) throw new System.ArgumentNullException("parent");
            if (parent.Components == null)
                return null;

            foreach (ComponentElement e in parent.Components)
            {
                // e.Name must not be null for any child, or this line throws.
                if (string.Compare(e.Name.Value, name, true) == 0 && (string.IsNullOrEmpty(unit) || string.Compare(e.Unit, unit, true) == 0))
                    return e;
            }
            return null;
        }

        /// <summary>
        /// Search component for name
        /// </summary>
        /// <param name="offsetComponent">parent component for search</param>
        /// <param name="name">name for search</param>
        /// <returns>component</returns>
        public ComponentSearchResult FindComponentByNameRecusively(ComponentElement offsetComponent, string name)
        {
            // Breadth-first per level: all direct children are checked before any subtree. The
            // name compare here is ordinal and case-sensitive, unlike FindComponentByName. Returns
            // null when not found or when offsetComponent is null.
            ComponentSearchResult r = null;
            if ((offsetComponent == null) ||(offsetComponent.Components == null))
                return r;

            foreach (ComponentElement c in offsetComponent.Components)
            {
                if (c.Name.Value == name)
                {
                    r = new ComponentSearchResult();
                    r.Component = c;
                    r.ParentComponent = offsetComponent;
                    return r;
                }
            }

            foreach (ComponentElement c in offsetComponent.Components)
            {
                // Stops at the first subtree that returned a match, so earlier siblings' subtrees
                // take priority.
                if (r != null) return r;
                if (c.Components != null && c.Components.Count > 0)
                    r = this.FindComponentByNameRecusively(c, name);
            }
            return r;
        }

        /// <summary>
        /// Search component by name
        /// </summary>
        /// <param name="parent">Parent component for search</param>
        /// <param name="name">Name for search</param>
        /// <param name="useSubstring">Use substring instead line comparison</param>
        /// <returns>component</returns>
        public ComponentElement FindComponentByNumber(ComponentElement parent, string name, bool useSubstring)
        {
            if (parent == null) throw new System.ArgumentNullException("parent");
            if (parent.Components == null)
                return null;

            // A null or empty name never matches.
            if (string.IsNullOrEmpty(name))
                return null;

            // The name is lowercased once so the substring test can run without case. The exact
            // test compares Name, not Number, and ignores case anyway.
            name = name.ToLower();
            foreach (ComponentElement e in parent.Components)
            {
                if (useSubstring && e.Number.Value.ToLower().Contains(name))
                    return e;
                else if (string.Compare(e.Name.Value, name, true) == 0)
                    return e;
            }
            return null;
        }
        
        /// <summary>
        /// The id compare ignores case. ProjectData.ExternalDataSources must be non-null, or the
        /// loop throws.
        /// </summary>
        public ExternalDataSource FindExternalDataSourceById(string id, SigmaFile sigmaFile)
        {
            foreach (ExternalDataSource source in sigmaFile.ProjectData.ExternalDataSources)
            {
                if (string.Compare(id, source.Id, true) == 0)
                    return source;
            }
            return null;
        }

        /// <summary>
        /// Находит источник данных переданного типа с установленными значениями для указанного свойства.
        /// </summary>
        /// <param name="dataSourceType">Тип источника данных External Data.</param>
        /// <param name="propertyName">Название искомого свойства.</param>
        /// <param name="propertyValue">Значение искомого свойства.</param>
        /// <param name="sigmaFile">SigmaFile object</param>
        /// <returns>Найденный объект ExternalDataSource</returns>
        public ExternalDataSource FindExternalDataSourceByTypeAndProperty(string dataSourceType, string propertyName, string propertyValue, SigmaFile sigmaFile)
        {
            foreach (ExternalDataSource source in sigmaFile.ProjectData.ExternalDataSources)
            {
                if (source.Provider != null && string.Compare(dataSourceType, source.Provider.Type, true) == 0)
                {
                    // The property name "guid" is special: it is matched against source.Name
                    // rather than against the provider properties.
                    if (string.Compare(propertyName, "guid", true) == 0)
                    {
                        if (string.Compare(propertyValue, source.Name, true) == 0)
                            return source;
                    }
                    else if (source.Provider.Properties != null)
                    {
                        foreach (ExternalDataProviderProperty property in source.Provider.Properties)
                        {
                            // Both the property name and its value are compared without case; the
                            // first source in list order wins.
                            if (string.Compare(propertyName, property.Name, true) == 0 && string.Compare(propertyValue, property.Value, true) == 0)
                                return source;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        ///     Finds component in sigma file by dataSource and externalId.
        /// </summary>
        /// <param name="dataSource">External data source object to search in</param>
        /// <param name="externalId">ExternalID to search for</param>
        /// <param name="sigmaFile">Sigma file object</param>
        /// <returns>found component</returns>
        public ComponentSearchResult FindComponentByExternalId(ExternalDataSource dataSource, string externalId, SigmaFile sigmaFile)
        {
            // dataSource must not be null; it is dereferenced for its Id.
            return this.FindComponentByExternalId(dataSource.Id, externalId, sigmaFile);
        }
        /// <summary>
        /// Finds component in sigma file by dataSourceId and externalId.
        /// </summary>
        /// <param name="dataSourceId">ExternalData source ID to search for</param>
        /// <param name="externalId">ExternalID to search for</param>
        /// <param name="sigmaFile">Sigma file object</param>
        /// <returns>found component</returns>
        public ComponentSearchResult FindComponentByExternalId(string dataSourceId, string externalId, SigmaFile sigmaFile)
        {
            // Always returns a result object, never null; a miss leaves Component null, so callers
            // test r.Component.
            ComponentSearchResult r = new ComponentSearchResult();
            this.FindComponentByExternalIdRecursively(dataSourceId, externalId, sigmaFile.RootComponent, null, r);
            return r;
        }

        /// <summary>
        /// Finds component in sigma file by dataSourceId and externalId.
        /// </summary>
        /// <param name="dataSourceId">ExternalData source ID to search for</param>
        /// <param name="externalId">ExternalID to search for</param>
        /// <param name="parentComponent">Component to start search from</param>
        /// <returns>found component</returns>
        public ComponentSearchResult FindComponentByExternalId(string dataSourceId, string externalId, ComponentElement parentComponent)
        {
            ComponentSearchResult r = new ComponentSearchResult();
            this.FindComponentByExternalIdRecursively(dataSourceId, externalId, parentComponent, null, r);
            return r;
        }

        /// <summary>
        /// Depth-first pre-order search: a component's own ExternalData is checked before its
        /// children. ParentComponent of the result stays null when the start component itself
        /// matches.
        /// </summary>
        private void FindComponentByExternalIdRecursively(string dataSourceId, string externalId, ComponentElement sourceComponent, ComponentElement parentComponent, ComponentSearchResult result)
        {
            // sourceComponent is null-checked here but dereferenced unconditionally below, so a
            // null start still throws.
            if (sourceComponent != null && sourceComponent.ExternalData != null)
                foreach (var item in sourceComponent.ExternalData)
                {
                    // Both the source id and the external id must match, ignoring case.
                    if (string.Compare(item.DataSourceId, dataSourceId, true) == 0 && string.Compare(item.ExternalId, externalId, true) == 0)
                    {
                        result.Component = sourceComponent;
                        result.ParentComponent = parentComponent;
                        return;
                    }
                }

            if (sourceComponent.Components != null)
            {
                foreach (ComponentElement childComponent in sourceComponent.Components)
                {
                    FindComponentByExternalIdRecursively(dataSourceId, externalId, childComponent, sourceComponent, result);
                    // The shared result object doubles as the stop flag that ends the whole
                    // recursion after the first hit.
                    if (result.Component != null)
                        return;
                }
            }
        }

        /// <summary>
        /// Search entering sigma file component by componentPath. If the component does not exist, it will be created.
        /// </summary>
        /// <param name="componentPath">The component path. You may use simple "\" as delimiter for component path </param>
        /// <param name="sigmaFile">Sigma file</param>
        /// <returns>found or created component</returns>
        public ComponentElement FindOrCreateComponent(string componentPath, SigmaFile sigmaFile)
        {
            return FindOrCreateComponent(componentPath, sigmaFile.RootComponent);
        }

        /// <summary>
        /// Search entering sigma file component by componentPath. If the component does not exist, it will be created.
        /// </summary>
        /// <param name="componentPath">The component path. You may use simple "\" as delimiter for component path </param>
        /// <param name="fromComponent">Component to start search from</param>
        /// <returns>found or created component</returns>
        public ComponentElement FindOrCreateComponent(string componentPath, ComponentElement fromComponent)
        {
            // Empty segments keep the current component, so leading, trailing or doubled
            // backslashes are skipped; for example "\A\\B" resolves to A then B under
            // fromComponent. An empty path returns fromComponent.
            string[] parts = componentPath.Split('\\');
            ComponentElement parent = fromComponent;
            foreach (string part in parts)
            {
                ComponentElement c;

                if (part.Length == 0)
                    c = parent;
                else
                {
                    // Matching ignores case and unit. Missing segments are created and inserted
                    // through AddComponentToParent, so the Level gets set.
                    c = FindComponentByName(parent, part);
                    if (c == null)
                    {
                        c = CreateComponent(parent);
                        c.Name.Value = part;
                    }
                }
                parent = c;
            }
            return parent;
        }

        /// <summary>
        /// Returns N-parent components for received component.
        /// </summary>
        /// <param name="componentToFind">Target component</param>
        /// <param name="startFromComponent">Search start component</param>
        /// <returns>List of N-parent components for received component.</returns>
        public List<ComponentElement> GetParentsForComponent(ComponentElement componentToFind, ComponentElement startFromComponent)
        {
            // The list runs from the nearest parent up to startFromComponent. It is empty when the
            // target is the start itself or is not found.
            List<ComponentElement> parents = new List<ComponentElement>();
            FindComponentAndFillParents(componentToFind, startFromComponent, parents);
            return parents;
        }

        private bool FindComponentAndFillParents(ComponentElement componentToFind, ComponentElement parentComponent, List<ComponentElement> parents)
        {
            // Equals is used for the comparison, so the match may be identity or any equality
            // ComponentElement defines.
            if (componentToFind.Equals(parentComponent))
                return true;
            
            if (parentComponent.Components == null)
                return false;

            foreach (ComponentElement child in parentComponent.Components)
            {
                if (FindComponentAndFillParents(componentToFind, child, parents))
                {
                    // Parents are added while the recursion unwinds, which puts the closest parent
                    // first.
                    parents.Add(parentComponent);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Get definition for the custom field.
        /// </summary>
        /// <param name="file">Sigma file to search in.</param>
        /// <param name="customFieldId">Custom field ID.</param>
        /// <returns>Defenition of a custom fiels searching by ID.</returns>
        public CustomFieldDefinition GetCustomFieldDefinition(SigmaFile file, string customFieldId)
        {
            // A lookup also creates an empty definitions list as a side effect, so the file
            // changes even when nothing is found. CreateCustomFieldDefinition relies on this when
            // it calls Add.
            if (file.ProjectData.CustomFieldDefinitions == null)
                file.ProjectData.CustomFieldDefinitions = new List<CustomFieldDefinition>();

            foreach (CustomFieldDefinition customFieldDefinition in file.ProjectData.CustomFieldDefinitions)
            {
                // Ids are matched without case using invariant culture.
                if (string.Compare(customFieldDefinition.Id, customFieldId, StringComparison.InvariantCultureIgnoreCase) == 0)
                    return customFieldDefinition;
            }

            return null;
        }

        /// <summary>
        /// Get or create definition for the custom field.
        /// </summary>
        /// <param name="file">Sigma file to search in.</param>
        /// <param name="customFieldId">Custom field ID.</param>
        /// <returns>Defenition of a custom fiels searching by ID.</returns>
        public CustomFieldDefinition CreateCustomFieldDefinition(SigmaFile file, string customFieldId)
        {
            // Returns an existing definition unchanged, so it never creates a duplicate id.
            CustomFieldDefinition customFieldDefinition = this.GetCustomFieldDefinition(file, customFieldId);
            if (customFieldDefinition != null)
                return customFieldDefinition;

            customFieldDefinition = new CustomFieldDefinition();
            customFieldDefinition.Id = customFieldId;
            file.ProjectData.CustomFieldDefinitions.Add(customFieldDefinition);

            return customFieldDefinition;
        }

        /// <summary>
        /// Get custom field value of the component
        /// </summary>
        /// <param name="component">Component to get value from.</param>
        /// <param name="customFieldId">Custom field id.</param>
        /// <returns>The value of the custom field.</returns>
        public CustomFieldValue GetCustomFieldValue(ComponentElement component, string customFieldId)
        {
            // As with definitions, a lookup creates an empty values list; SetCustomFieldValue then
            // adds to it without a null check.
            if (component.CustomFieldValues == null)
                component.CustomFieldValues = new List<CustomFieldValue>();

            foreach (CustomFieldValue cfValue in component.CustomFieldValues)
            {
                if (string.Compare(customFieldId, cfValue.DefinitionId, StringComparison.InvariantCultureIgnoreCase) == 0)
                    return cfValue;
            }

            return null;
        }

        /// <summary>
        /// Set custom field value to the component
        /// </summary>
        /// <param name="component">Component to set data to.</param>
        /// <param name="customFieldId">Custom field id.</param>
        /// <param name="value">The value of the custom field.</param>
        public void SetCustomFieldValue(ComponentElement component, string customFieldId, string value)
        {
            // Updates a value in place when one exists; otherwise appends a new value. No check is
            // made that a matching definition exists.
            CustomFieldValue cfValue = GetCustomFieldValue(component, customFieldId);
            if (cfValue == null)
            {
                cfValue = new CustomFieldValue();
                cfValue.DefinitionId = customFieldId;
                component.CustomFieldValues.Add(cfValue);
            }

            cfValue.Value = value;
        }

        /// <summary>
        /// Set custom field value to the component
        /// </summary>
        /// <param name="file">Loaded Sigma file.</param>
        /// <param name="component">Component to set data to.</param>
        /// <param name="customFieldId">Custom field id.</param>
        /// <param name="customFieldName">Display name of the custom field.</param>
        /// <param name="customFieldValue">The value of the custom field.</param>
        public void SetOrCreateCustomField(SigmaFile file, ComponentElement component, string customFieldId, string customFieldName, string customFieldValue)
        {
            CustomFieldDefinition cfDefinition = GetCustomFieldDefinition(file, customFieldId);
            if (cfDefinition == null)
                cfDefinition = CreateCustomFieldDefinition(file, customFieldId);

            // DisplayName is overwritten even on an existing definition.
            cfDefinition.DisplayName = customFieldName;
            this.SetCustomFieldValue(component, customFieldId, customFieldValue);
        }

        /// <summary>
        /// Gest all components from file in flat list.
        /// </summary>
        /// <param name="sigmaFile">File object to find all components in</param>
        /// <returns>Flat list of all components from the file</returns>
        public List<ComponentElement> GetAllComponentsAsList(SigmaFile sigmaFile)
        {
            // Pre-order walk: each parent comes before its children, and the root comes first.
            List<ComponentElement> retComps = new List<ComponentElement>();
            this.RecursivelyFillListOfComponents(retComps, sigmaFile.RootComponent);
            return retComps;
        }

        /// <summary>
        /// Iterates through a component and its child and fills an input list with them.
        /// </summary>
        /// <param name="list">Input list of components to fill</param>
        /// <param name="componentElement">The component to iterate through.</param>
        private void RecursivelyFillListOfComponents(List<ComponentElement> list, ComponentElement componentElement)
        {
            list.Add(componentElement);
            if (componentElement.Components == null)
                return;
            foreach (ComponentElement child in componentElement.Components)
                RecursivelyFillListOfComponents(list, child);
        }

        /// <summary>
        /// Sorts all of the components recursively starting from RootComponent.
        /// </summary>
        /// <param name="sigmaFile">Loaded Sigma file.</param>
        private void SortAll(SigmaFile sigmaFile)
        {
            SortLevelComponents(sigmaFile.RootComponent, new ComponentElementComparer());
        }

        /// <summary>
        /// Sorts all components of the ComponentLevel (recursively).
        /// </summary>
        /// <param name="componentElement">The component element.</param>
        /// <param name="comparer">ComponentDataComparer to sort by</param>
        private void SortLevelComponents(ComponentElement componentElement, ComponentElementComparer comparer)
        {
            if (componentElement != null)
            {
                if (componentElement.Components != null && componentElement.Components.Count > 0)
                {
                    // List.Sort is unstable, so children the comparer rates as equal may change
                    // their relative order.
                    componentElement.Components.Sort(comparer);
                    foreach (ComponentElement component in componentElement.Components)
                        SortLevelComponents(component, comparer);
                }
            }
        }

        /// <summary>
        /// Clears quantity values for the data source
        /// </summary>
        /// <param name="dataSourceId">The id of the data source to clear values for</param>
        /// <param name="component">The component to start search from</param>
        public void ClearValuesForDataSource(string dataSourceId, ComponentElement component)
        {
            // Only leaves are cleared. A parent's own quantity stays as it is, even if the parent
            // carries data from that source.
            if (component.Components != null && component.Components.Count > 0)
            {
                foreach (ComponentElement childComponent in component.Components)
                {
                    ClearValuesForDataSource(dataSourceId, childComponent);
                }
            }
            else if (component.ExternalData.ContainsDataSource(dataSourceId))
            {
                component.SetQuantity(0);
            }
        }
    }
}
