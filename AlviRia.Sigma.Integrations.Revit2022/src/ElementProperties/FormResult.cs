/*
 * Holds the values a form returns: a primary value and two name/value string pairs, all starting
 * as empty strings, plus a list of additional library mappings that stays null until set.
 */
using System.Collections.Generic;

namespace AlviRia.Sigma.Integrations.Revit2022.ElementProperties
{
    public class FormResult
    {
        public string PrimaryParameterValue = "";
        public string SecondaryParameterName = "";
        public string SecondaryParameterValue = "";
        public string ThirdParameterName = "";
        public string ThirdParameterValue = "";
        public List<AdditionalLibraryMapping> AdditionalLibraryMappings { get; set; }
    }
}
