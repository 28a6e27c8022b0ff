using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace AlviRia.Sigma.Data
{
    [Serializable]
    [GeneratedCode("xsd", "4.8.3928.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true)]
    public class SigmaFileProjectData
    {
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public ProjectInfo ProjectInfo { get; set; }

        [XmlArray(Form = XmlSchemaForm.Unqualified)]
        [XmlArrayItem("Item", Form = XmlSchemaForm.Unqualified)]
        public List<ExternalDataSource> ExternalDataSources { get; set; }

        [XmlArray(Form = XmlSchemaForm.Unqualified)]
        [XmlArrayItem("Item", Form = XmlSchemaForm.Unqualified)]
        public List<CustomFieldDefinition> CustomFieldDefinitions { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public ComponentData ComponentData { get; set; }
    }

    [Serializable]
    [GeneratedCode("xsd", "4.8.3928.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public class ComponentData
    {
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public ComponentElement Component { get; set; }
    }
}
