using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace AlviRia.Sigma.Data
{
    /// <summary>
    /// Root of the Sigma XML file (.sig project, .sit template, .sli library).
    /// </summary>
    [Serializable]
    [GeneratedCode("xsd", "4.8.3928.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlRoot("SigmaFile")]
    public class SigmaFile
    {
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public BuildInfo BuildInfo { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public ProjectSettings ProjectSettings { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public SigmaFileProjectData ProjectData { get; set; }

        [XmlAttribute]
        public bool Recalculate { get; set; }

        [XmlIgnore]
        public bool RecalculateSpecified { get; set; }

        [XmlAttribute]
        public SigmaFileFileType FileType { get; set; }

        [XmlIgnore]
        public bool FileTypeSpecified
        {
            get { return FileType != SigmaFileFileType.Project; }
            set { }
        }

        /// <summary>
        /// The top component of the cost breakdown (ProjectData.ComponentData.Component).
        /// </summary>
        [XmlIgnore]
        public ComponentElement RootComponent
        {
            get { return ProjectData?.ComponentData?.Component; }
        }
    }
}
