/*
 * Holds what a property form returns: a primary value, two more name/value pairs that start as
 * empty strings, and a list of extra library mappings.
 */
using System.Collections.Generic;

namespace AlviRia.Sigma.Integrations.Revit2023.ElementProperties
{
    public class FormResult
    {
        public string PrimaryParameterValue = "";
        public string SecondaryParameterName = "";
        public string SecondaryParameterValue = "";
        public string ThirdParameterName = "";
        public string ThirdParameterValue = "";

        /// <summary>
        /// Unlike the string fields this list has no initializer, so it stays null until a caller
        /// sets it.
        /// </summary>
        public List<AdditionalLibraryMapping> AdditionalLibraryMappings { get; set; }
    }
}
