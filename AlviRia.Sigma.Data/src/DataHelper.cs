using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.IO.Compression;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace AlviRia.Sigma.Data
{
    [Serializable]
    [GeneratedCode("xsd", "4.8.3928.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true)]
    public class ExternalDataElementItem
    {
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string DataSourceId { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string ExternalId { get; set; }

        public ExternalDataElementItem()
        {
        }

        public ExternalDataElementItem(string dataSourceId, string externalId)
            : this()
        {
            DataSourceId = dataSourceId;
            ExternalId = externalId;
        }
    }

    [Serializable]
    [GeneratedCode("xsd", "4.8.3928.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true)]
    public class ComponentElementPricePerCategory
    {
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string Category { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public double RegCostPrice { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public double Quantity { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public double QuantityUnregulated { get; set; }

        [XmlIgnore]
        public bool QuantityUnregulatedSpecified { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string Units { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public bool UnitAgree { get; set; }

        public ComponentElementPricePerCategory()
        {
        }
    }

    [Serializable]
    [GeneratedCode("xsd", "4.8.3928.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true)]
    public class ComponentElementReadOnly
    {
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public ColumnState Columns { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public bool PreventDeletion { get; set; }

        public ComponentElementReadOnly()
        {
        }
    }
}
