/*
 * Loads an export configuration from the document's extensible storage, pairs model elements with
 * their element types, and lets the user edit measurement rules for them in a dialog. The
 * configuration is written back only when the dialog returns OK. The same guid, passed by ref, is
 * used for both the load and save calls to ExtensibleStorage.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration;

using static System.Linq.Enumerable;

namespace AlviRia.Sigma.Integrations.Revit2026.MeasurementRules;

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
internal class MeasurementRulesCommand : IExternalCommand
{
	public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
	{
		Document document = commandData.Application.ActiveUIDocument.Document;
		var guid = Guid.NewGuid();
		var config = new ExportConfiguration.ExportConfiguration();
		var storage = SigmaRevitToolsApplication.ExtensibleStorage(ref guid, document);
		storage.LoadConfig(config);

		var build = new ExportConfigurationData(document, storage);

		// The element-type pairs are deduplicated by TupleElementTypeComparer, and pairs with a
		// null element or type are dropped. The query is lazy, so it runs only when the dialog
		// enumerates it.
		var Categories = build.PopulateCategoriesFromModel(config, false)
			.Select(x => (x, document.GetElement(x.GetTypeId()) as ElementType))
			.Distinct(new TupleElementTypeComparer())
			.Where(x => x.x != null && x.Item2 != null);

		using var configDialog = new MeasurementRulesConfiguration(config, Categories);
		if (configDialog.ShowDialog() == DialogResult.OK)
		{
			// A cancelled dialog skips this save, so any in-memory edits to config are not stored.
			SigmaRevitToolsApplication.ExtensibleStorage(ref guid, document).SaveConfig(config);
		}
		else
		{
			configDialog.Close();
		}

		return Result.Succeeded;
	}

	/// <summary>
	/// Scans every non-type element in the document, so the cost grows with model size.
	/// </summary>
	private static IEnumerable<Element> GetInstancesOfElementType(ElementType type)
	{
		return new FilteredElementCollector(type.Document)
				  .WhereElementIsNotElementType()
				  .ToElements()
				  .Where(instance =>
				  {
					  return instance.GetTypeId().Value.Equals(type.Id.Value);
				  }).ToList();
	}
}
