/*
 * Carries values collected by a form: a primary value, two more name/value parameter pairs, and
 * library mappings.
 */
using System.Collections.Generic;
using System.Windows;

namespace AlviRia.Sigma.Integrations.Revit2020.ElementProperties
{
   public class FormResult
   {
      public string PrimaryParameterValue = "";
      public string SecondaryParameterName = "";
      public string SecondaryParameterValue = "";
      public string ThirdParameterName = "";
      public string ThirdParameterValue = "";
      /// <summary>
      /// Starts null, unlike the string fields.
      /// </summary>
      public List<AdditionalLibraryMapping> AdditionalLibraryMappings { get; set; }
   }
}
