using System.ComponentModel;

namespace AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration
{
    /// <summary>
    /// The type of itemizing to use when adding component children.
    /// </summary>
    public enum GroupByParameterType
    {
        /// <summary>
        /// Undefined is invalid.
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// Uses the value from the elements level.
        /// </summary>
        Level = 1,

        /// <summary>
        /// Uses the value from the elements category.
        /// </summary>
        Category = 2,

        /// <summary>
        /// Uses the family name of the element
        /// </summary>
        Family = 3,

        /// <summary>
        /// Uses the group of the element
        /// </summary>
        Group = 4,

        /// <summary>
        /// Uses the type name of the element.
        /// </summary>
        ObjectType = 5,

        /// <summary>
        /// Uses the value from the created phase element parameter.
        /// </summary>
        PhaseCreated = 6,

        /// <summary>
        /// Uses the value from the demolished phase element parameter.
        /// </summary>
        PhaseDemolished = 7,

        /// <summary>
        /// Uses the value from an element parameter value.
        /// </summary>
        NamedParameter = 8,

        /// <summary>
        /// Entirely different value of your choice.
        /// </summary>
        FixedText = 9,

        /// <summary>
        /// does the parameter value contain a certain number?
        /// </summary>
        ContainsNumber = 10,

        /// <summary>
        /// does the parameter value fit a certain regex?
        /// </summary>
        RegEx = 11,

        /// <summary>
        /// does the parameter value fit a certain regex and is obtained with a target value?
        /// </summary>
        RegExAdv = 12
    }
}
