using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace AlviRia.Sigma.Data
{
    /// <summary>
    /// A model that feeds quantities into the file (for example one Revit document).
    /// </summary>
    [Serializable]
    [GeneratedCode("xsd", "4.8.3928.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public class ExternalDataSource
    {
        [XmlAttribute]
        public string Id { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public ExternalDataProvider Provider { get; set; }
    }

    [Serializable]
    [GeneratedCode("xsd", "4.8.3928.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public class ExternalDataProvider
    {
        [XmlAttribute]
        public string Type { get; set; }

        [XmlArray(Form = XmlSchemaForm.Unqualified)]
        [XmlArrayItem("Property", Form = XmlSchemaForm.Unqualified)]
        public List<ExternalDataProviderProperty> Properties { get; set; } = new List<ExternalDataProviderProperty>();

        /// <summary>
        /// The property with this name (case ignored), or null.
        /// </summary>
        public ExternalDataProviderProperty FindPropertyByName(string name)
        {
            return Properties?.Find(p => string.Compare(p.Name, name, true) == 0);
        }

        /// <summary>
        /// Sets the value of the named property, adding the property when it is missing.
        /// </summary>
        public void SetPropertyValue(string name, string value)
        {
            ExternalDataProviderProperty property = FindPropertyByName(name);
            if (property == null)
            {
                if (Properties == null)
                    Properties = new List<ExternalDataProviderProperty>();
                property = new ExternalDataProviderProperty { Name = name };
                Properties.Add(property);
            }
            property.Value = value;
        }
    }

    [Serializable]
    [GeneratedCode("xsd", "4.8.3928.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true)]
    public class ExternalDataProviderProperty
    {
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// The text of the property; an empty element reads back as "" (not null).
        /// </summary>
        [XmlText]
        public string Value { get; set; } = "";
    }

    /// <summary>
    /// The links of a component to elements of external data sources.
    /// </summary>
    [Serializable]
    [GeneratedCode("xsd", "4.8.3928.0")]
    [DesignerCategory("code")]
    public class ExternalDataElementItemCollection : List<ExternalDataElementItem>
    {
        /// <summary>
        /// Whether any link belongs to the given data source (id compared without case).
        /// </summary>
        public bool ContainsDataSource(string dataSourceId)
        {
            return Exists(item => string.Compare(item.DataSourceId, dataSourceId, true) == 0);
        }

        /// <summary>
        /// Removes the link with the same data source id and external id (case ignored).
        /// </summary>
        public new bool Remove(ExternalDataElementItem item)
        {
            return RemoveAll(i => string.Compare(i.DataSourceId, item.DataSourceId, true) == 0
                && string.Compare(i.ExternalId, item.ExternalId, true) == 0) > 0;
        }
    }
}
