/*
 * A Revit command that loads the export configuration from the document's extensible storage and
 * collects the model's categorized elements paired with their element types. It then shows the
 * measurement rules dialog over them. The same configuration object handed to the dialog is saved
 * when the dialog returns Yes; any other result closes the dialog without saving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;


namespace AlviRia.Sigma.Integrations.Revit2026.MeasurementRules
{
   [Transaction(TransactionMode.Manual)]
   [Regeneration(RegenerationOption.Manual)]
   internal class MeasurementRulesCommand : IExternalCommand
   {
      public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
      {
         var revitDocument = commandData.Application.ActiveUIDocument.Document;

         // The same id variable is passed by reference to both storage calls below.
         var id = Guid.NewGuid();
         var exportConfiguration = new ExportConfiguration.ExportConfiguration();
         var ext = SigmaRevitToolsApplication.ExtensibleStorage(ref id, revitDocument);
         ext.LoadConfig(exportConfiguration);

         var exportData = new ExportConfigurationData(revitDocument, ext);

         var types = exportData.PopulateCategoriesFromModel(exportConfiguration, false);

         // Each element is paired with its type, pairs are de-duplicated with
         // TupleElementTypeComparer, and pairs whose element or type is null are dropped, such as
         // an element whose type id resolves to no ElementType.
         var filteredElements = types.Select(x => (x, revitDocument.GetElement(x.GetTypeId()) as ElementType)).Distinct(new ExportConfiguration.TupleElementTypeComparer())
                                     .Where(x => x.Item1 != null && x.Item2 != null);

         using (var measurementRulesConfiguration = new MeasurementRulesConfiguration(exportConfiguration, filteredElements))
         {
            var result = measurementRulesConfiguration.ShowDialog();

            switch (result)
            {
               //Save
               case DialogResult.Yes: 
                  SigmaRevitToolsApplication.ExtensibleStorage(ref id, revitDocument).SaveConfig(exportConfiguration);
                  break;
               default:
                  measurementRulesConfiguration.Close();
                  break;
            }
         }

         return Result.Succeeded;
      }

      /// <summary>
      /// Scans every non-type element in the type's document and keeps those whose type id equals
      /// the type's id, returning the matches as a list.
      /// </summary>
      private static IEnumerable<Element> GetInstancesOfElementType(ElementType type)
      {
         return
            new FilteredElementCollector(type.Document).WhereElementIsNotElementType().ToElements().Where(
               instance => instance.GetTypeId().IntegerValue.Equals(type.Id.IntegerValue)).ToList();
      }
   }
}
