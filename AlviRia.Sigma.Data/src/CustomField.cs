using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace AlviRia.Sigma.Data
{
    [Serializable]
    [GeneratedCode("xsd", "4.8.3928.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public class CustomFieldDefinition
    {
        [XmlAttribute]
        public string Id { get; set; }

        [XmlAttribute]
        public string DisplayName { get; set; }
    }

    [Serializable]
    [GeneratedCode("xsd", "4.8.3928.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public class CustomFieldValue
    {
        [XmlAttribute]
        public string DefinitionId { get; set; }

        [XmlText]
        public string Value { get; set; }
    }

    /// <summary>
    /// An extra Revit parameter filled from a field of a looked-up library item.
    /// </summary>
    [Serializable]
    [GeneratedCode("xsd", "4.8.3928.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public class AdditionalLibraryMapping
    {
        [XmlAttribute]
        public string RevitParameterName { get; set; }

        [XmlAttribute]
        public string SigmaFieldValue { get; set; }
    }
}
