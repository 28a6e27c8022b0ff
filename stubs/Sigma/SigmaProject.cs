// Part of the stand-in for the Sigma desktop application (see SigmaApplication.cs): a project opened
// from a Sigma file, its items, subscribers and custom fields.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using AlviRia.Sigma.Data;
using AlviRia.Sigma.Model;

namespace Sigma
{
    internal class SigmaProject : ISigmaProject
    {
        private readonly SigmaFileRepository repository = new SigmaFileRepository();
        private readonly List<ISigmaProjectNotification> sinks = new List<ISigmaProjectNotification>();
        /// <summary>
        /// Every item, root first, each made once so that callers can compare them.
        /// </summary>
        private readonly List<SigmaItem> items = new List<SigmaItem>();
        private readonly SigmaItem root;
        private ISigmaItem selected;

        public SigmaProject(string filename)
        {
            Filename = filename;
            File = repository.Load(new XmlFileDataProvider(filename));
            root = Load(File.RootComponent, "");
        }

        internal SigmaFile File { get; }

        public string Filename { get; set; }

        public ISigmaItem RootItem => root;

        /// <summary>
        /// Setting it is how both a caller and Sigma's user select an item; subscribers are told
        /// sinSelected.
        /// </summary>
        public ISigmaItem SelectedItem
        {
            get { return selected; }
            set
            {
                selected = value;
                foreach (ISigmaProjectNotification sink in sinks.ToArray())
                    sink.ProjectNotifyItem(this, value, SigmaItemNotification.sinSelected);
            }
        }

        public ISigmaItem ActiveItem => selected;

        public object Subscribe(ISigmaProjectNotification EventSink)
        {
            sinks.Add(EventSink);
            EventSink.ProjectNotifySubscribe(this, true);
            return EventSink;
        }

        public ISigmaKeyfigures KeyFigures => new SigmaKeyfigures(this);

        public ISigmaCustomFieldCollection CustomFields => new SigmaCustomFieldCollection(Definitions);

        public string FindExternalID(string ModelName)
        {
            return DataSource(ModelName)?.Id ?? "";
        }

        public ISigmaItem FindItemByExternalID(string ModelName, string ExternalID)
        {
            ExternalDataSource source = DataSource(ModelName);
            ComponentElement component = source == null ? null : repository.FindComponentByExternalId(source, ExternalID, File).Component;
            return items.Find(item => item.Component == component);
        }

        /// <summary>
        /// A position is the path of 1-based child indices, each followed by a dot ("2.3."); the
        /// root's is empty.
        /// </summary>
        public ISigmaItem FindItemByPosition(string Position)
        {
            return items.Find(item => item.Position == (Position ?? ""));
        }

        public ISigmaItem FindItemByValue(string Field, string Value)
        {
            return items.Find(item => Convert.ToString(item.Field(Field)) == Value);
        }

        public ISigmaItem FindItemByCustomValue(string CustomFieldId, string Value)
        {
            return items.Find(item => item.CustomValue(CustomFieldId) == Value);
        }

        public ISigmaInsightViewList InsightViews => new SigmaInsightView(this);

        /// <summary>
        /// Writes the project to its file; false when the file can't be written.
        /// </summary>
        public bool Save()
        {
            Notify(SigmaProjectNotification.spnSaving);
            try
            {
                new XmlFileDataProvider(Filename).Save(File);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return false;
            }
            Notify(SigmaProjectNotification.spnSaved);
            return true;
        }

        /// <summary>
        /// Each item whose link value (the LinkField, or the custom field CustomFieldId) matches a
        /// library item's takes that item's text, unit and unit cost.
        /// </summary>
        public void UpdateFromLibrary(string Config)
        {
            XElement config = XElement.Parse(Config);
            string field = (string)config.Attribute("LinkField");
            string customFieldId = (string)config.Attribute("CustomFieldId");
            SigmaProject library = new SigmaProject((string)config.Attribute("Library"));
            Func<SigmaItem, string> link = item => string.IsNullOrEmpty(customFieldId) ? Convert.ToString(item.Field(field)) : item.CustomValue(customFieldId);
            foreach (SigmaItem item in items)
            {
                string value = link(item);
                SigmaItem source = string.IsNullOrEmpty(value) ? null : library.items.Find(libraryItem => link(libraryItem) == value);
                if (source != null)
                {
                    item.Component.Name.Value = source.Component.Name.Value;
                    item.Component.Unit = source.Component.Unit;
                    item.Component.UnitPrice = source.Component.UnitPrice;
                }
            }
            Notify(SigmaProjectNotification.spnRecalculate);
        }

        internal List<CustomFieldDefinition> Definitions => File.ProjectData.CustomFieldDefinitions ?? new List<CustomFieldDefinition>();

        internal void Notify(SigmaProjectNotification notification)
        {
            foreach (ISigmaProjectNotification sink in sinks.ToArray())
                sink.ProjectNotify(this, notification);
        }

        /// <summary>
        /// The data source of a model, found by its name (the model's guid).
        /// </summary>
        internal ExternalDataSource DataSource(string modelName)
        {
            return File.ProjectData.ExternalDataSources?.Find(source => string.Equals(source.Name, modelName, StringComparison.OrdinalIgnoreCase));
        }

        private SigmaItem Load(ComponentElement component, string position)
        {
            SigmaItem item = new SigmaItem(this, component, position);
            items.Add(item);
            foreach (ComponentElement child in component.Components ?? new List<ComponentElement>())
                item.Children.Add(Load(child, position + (item.Children.Count + 1) + "."));
            return item;
        }
    }

    internal class SigmaCustomFieldCollection : ISigmaCustomFieldCollection
    {
        private readonly List<CustomFieldDefinition> definitions;

        public SigmaCustomFieldCollection(List<CustomFieldDefinition> definitions)
        {
            this.definitions = definitions;
        }

        public int Count => definitions.Count;

        public ISigmaCustomField this[int Index] => new SigmaCustomField(definitions[Index]);
    }

    internal class SigmaCustomField : ISigmaCustomField
    {
        private readonly CustomFieldDefinition definition;

        public SigmaCustomField(CustomFieldDefinition definition)
        {
            this.definition = definition;
        }

        public string Id => definition.Id;

        public string DisplayName => definition.DisplayName;
    }
}
