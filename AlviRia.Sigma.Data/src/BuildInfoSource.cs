using System;
using System.CodeDom.Compiler;

namespace AlviRia.Sigma.Data
{
    [Serializable]
    [GeneratedCode("xsd", "4.8.3928.0")]
    public enum BuildInfoSource
    {
        Sigma_Desktop,
    }
}
