// Part of the stand-in for the Sigma desktop application (see SigmaApplication.cs): its insight view,
// a tree of the items with their quantities and costs, written to a stream as XML.
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace Sigma
{
    /// <summary>
    /// The project's one insight view ("Estimate"); the object is its list, its setup and its trees.
    /// </summary>
    internal class SigmaInsightView : ISigmaInsightViewList, ISigmaInsightView, ISigmaInsightViewSetup, ISigmaInsightViewTree
    {
        /// <summary>
        /// The columns: item field, header, and the type of its values ("" for text).
        /// </summary>
        private static readonly string[,] columns =
        {
            { "Quantity", "Quantity", "Quantity" },
            { "Unit", "Unit", "" },
            { "UnitCost", "Unit cost", "Number" },
            { "Total", "Total", "Number" },
        };

        private readonly SigmaProject project;
        private SigmaItem root;

        public SigmaInsightView(SigmaProject project)
        {
            this.project = project;
        }

        public int Count => 1;

        public ISigmaInsightView this[int Index] => Index == 0 ? this : throw new ArgumentOutOfRangeException(nameof(Index));

        public string Name => "Estimate";

        public ISigmaInsightViewSetup Setup => this;

        public ISigmaInsightViewTree CreateTree()
        {
            return new SigmaInsightView(project);
        }

        public void Build(ISigmaItem RootItem)
        {
            root = (SigmaItem)(RootItem ?? project.RootItem);
        }

        /// <summary>
        /// Writes &lt;ViewData&gt; with the root &lt;Item ExpandToLevel&gt;: its text and columns with
        /// their headers, the custom field definitions, then the sub items, each with its text,
        /// columns, custom field values and own sub items.
        /// </summary>
        public void SaveToStream(COMSVCSLib.IStream Stream)
        {
            MemoryStream buffer = new MemoryStream();
            using (XmlWriter writer = XmlWriter.Create(buffer, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("ViewData");
                WriteItem(writer, root, true);
                writer.WriteEndElement();
            }
            Stream.Write(buffer.ToArray(), (int)buffer.Length, IntPtr.Zero);
        }

        private void WriteItem(XmlWriter writer, SigmaItem item, bool isRoot)
        {
            writer.WriteStartElement("Item");
            if (isRoot)
                writer.WriteAttributeString("ExpandToLevel", "1");
            WriteField(writer, "Text", isRoot ? "Text" : null, null, item.Field("Text"));
            for (int i = 0; i < columns.GetLength(0); i++)
                WriteField(writer, columns[i, 0], isRoot ? columns[i, 1] : null, isRoot && columns[i, 2] != "" ? columns[i, 2] : null, item.Field(columns[i, 0]));
            if (isRoot)
            {
                foreach (var definition in project.Definitions)
                {
                    writer.WriteStartElement("CustomFieldDefinition");
                    writer.WriteAttributeString("ID", definition.Id);
                    writer.WriteAttributeString("Header", definition.DisplayName);
                    writer.WriteEndElement();
                }
            }
            else
            {
                writer.WriteStartElement("CustomFieldValues");
                foreach (var definition in project.Definitions)
                {
                    writer.WriteStartElement("Value");
                    writer.WriteAttributeString("DefinitionId", definition.Id);
                    writer.WriteString(item.CustomValue(definition.Id));
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            foreach (SigmaItem child in item.Children)
                WriteItem(writer, child, false);
            writer.WriteEndElement();
        }

        private static void WriteField(XmlWriter writer, string name, string header, string fieldType, object value)
        {
            writer.WriteStartElement(name);
            if (header != null)
                writer.WriteAttributeString("Header", header);
            if (fieldType != null)
                writer.WriteAttributeString("FieldType", fieldType);
            writer.WriteString(Convert.ToString(value, CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }
    }
}
