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
    public class BuildInfo
    {
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string DateTime { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string SigmaVersion { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string BuildNumber { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string SigmaLanguage { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string WindowsUser { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string FileName { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public BuildInfoSource Source { get; set; }

        [XmlIgnore]
        public bool SourceSpecified { get; set; }
    }
}
