/*
 * Holds the values a form returns for an element's parameters; every string field starts empty,
 * while AdditionalLibraryMappings stays null until assigned.
 */
using System.Collections.Generic;

namespace AlviRia.Sigma.Integrations.Revit2024.ElementProperties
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
