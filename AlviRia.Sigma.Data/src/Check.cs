using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace AlviRia.Sigma.Data
{
    /// <summary>
    /// State of a column of the contents sheet (see ColumnState).
    /// </summary>
    [Serializable]
    [GeneratedCode("xsd", "4.8.3928.0")]
    public enum Check
    {
        Yes,
    }
}
