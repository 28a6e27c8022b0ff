using System;
using System.CodeDom.Compiler;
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
    public class ProjectSettings
    {
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public bool ShowTree { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public bool DoAutoCalc { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public ContentsSheet ContentsSheet { get; set; }
    }

    [Serializable]
    [GeneratedCode("xsd", "4.8.3928.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public class ContentsSheet
    {
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public ColumnState Columns { get; set; }
    }
}
