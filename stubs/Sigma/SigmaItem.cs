// Part of the stand-in for the Sigma desktop application (see SigmaApplication.cs): an item of a
// project, over a component of its Sigma file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using AlviRia.Sigma.Data;
using AlviRia.Sigma.Model;

namespace Sigma
{
    internal class SigmaItem : ISigmaItemInsight, ISigmaItemCollection, ISigmaValueCollection
    {
        private readonly SigmaProject project;

        public SigmaItem(SigmaProject project, ComponentElement component, string position)
        {
            this.project = project;
            Component = component;
            Position = position;
        }

        internal ComponentElement Component { get; }

        internal string Position { get; }

        internal List<SigmaItem> Children { get; } = new List<SigmaItem>();

        public ISigmaItemCollection Items => this;

        IEnumerator ISigmaItemCollection.GetEnumerator() => Children.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => Children.GetEnumerator();

        public ISigmaValueCollection CustomValues => this;

        ISigmaValue ISigmaValueCollection.this[object Index] => new SigmaValue(this, Convert.ToString(Index));

        /// <summary>
        /// Writing a field is an edit in Sigma: Quantity (unregulated), or a text field of the
        /// component (Unit, ...); Sigma then recalculates.
        /// </summary>
        public dynamic this[object Index]
        {
            get { return Field(Convert.ToString(Index)); }
            set
            {
                string name = Convert.ToString(Index);
                object field = value;
                if (name == "Quantity")
                    Component.SetQuantity(Convert.ToDouble(field, CultureInfo.InvariantCulture));
                else
                    Component.GetType().GetProperty(name).SetValue(Component, Convert.ToString(field, CultureInfo.InvariantCulture));
                project.Notify(SigmaProjectNotification.spnRecalculate);
            }
        }

        /// <summary>
        /// The external ids that the leaf items under this one hold from the model's data source.
        /// </summary>
        public ISigmaStrings GetLeafExternalIDs(string Name)
        {
            ExternalDataSource source = project.DataSource(Name);
            List<string> ids = new List<string>();
            foreach (SigmaItem leaf in Leaves())
                foreach (ExternalDataElementItem data in leaf.Component.ExternalData ?? new ExternalDataElementItemCollection())
                    if (source != null && string.Equals(data.DataSourceId, source.Id, StringComparison.OrdinalIgnoreCase))
                        ids.Add(data.ExternalId);
            return new SigmaStrings(ids);
        }

        /// <summary>
        /// A field as Sigma shows it: Position, Text, Quantity (regulated), UnitCost, Total (of the
        /// leaf items under this one), or any other field of the component (Number, Unit, ...).
        /// </summary>
        internal object Field(string name)
        {
            switch (name)
            {
                case "Position": return Position;
                case "Text": return Component.Name?.Value;
                case "Quantity": return Component.GetRegulatedQuantity();
                case "UnitCost": return Component.UnitPrice;
                case "Total": return Leaves().Sum(leaf => leaf.Component.GetRegulatedQuantity() * leaf.Component.UnitPrice);
            }
            return Component.GetPropertyValue(name);
        }

        internal string CustomValue(string id)
        {
            return new SigmaFileRepository().GetCustomFieldValue(Component, id)?.Value;
        }

        /// <summary>
        /// The items without children under this one, or this one itself.
        /// </summary>
        internal IEnumerable<SigmaItem> Leaves()
        {
            if (Children.Count == 0)
                yield return this;
            foreach (SigmaItem child in Children)
                foreach (SigmaItem leaf in child.Leaves())
                    yield return leaf;
        }
    }

    internal class SigmaValue : ISigmaValue
    {
        private readonly SigmaItem item;
        private readonly string id;

        public SigmaValue(SigmaItem item, string id)
        {
            this.item = item;
            this.id = id;
        }

        public dynamic Value
        {
            get { return item.CustomValue(id); }
            set { new SigmaFileRepository().SetCustomFieldValue(item.Component, id, Convert.ToString((object)value)); }
        }
    }

    internal class SigmaStrings : ISigmaStrings
    {
        private readonly List<string> values;

        public SigmaStrings(List<string> values)
        {
            this.values = values;
        }

        public string this[int Index] => values[Index];

        public int Count => values.Count;

        public IEnumerator GetEnumerator() => values.GetEnumerator();
    }
}
