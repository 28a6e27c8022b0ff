using System;

namespace AlviRia.Sigma.Integrations.Revit2022.ExportConfiguration
{
    /// <summary>
    /// Undefined is zero and means no grouping; later members depend on order, so append new kinds
    /// at the end to keep stored values stable.
    /// </summary>
    public enum GroupByParameterType
    {
        Undefined = 0,
        Level,                          // by Level
        Category,                       // by Category
        Family,                         // by Family
        Group,
        ObjectType,                     // by Object Type
        PhaseCreated,                   // by Phase - Created
        PhaseDemolished,                // by Phase - Demolished
        NamedParameter,
        FixedText,                      // by Fixed Text
        ContainsNumber,
        RegEx,
        RegExAdv
    }
}
