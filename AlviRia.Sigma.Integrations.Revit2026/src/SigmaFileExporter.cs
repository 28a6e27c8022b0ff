/*
 * Exports the elements of the active Revit document into the component tree of an XML file handled
 * by SigmaFileRepository, either merging into an existing file, starting from a template, or
 * starting from a default file. Export finds or creates an external data source record for the
 * model and, for an existing source, collects every id already linked to it as a deletion
 * candidate. It then turns each selected element into a component, hangs it under a parent chain
 * built from the cost breakdown structure, and adds custom fields, material sub-components and
 * room wall and floor components. Ids met again are struck from the candidates, and the rest go
 * back in the ExportResult for DeleteComponentsFromSigmaFile, which reloads the file and removes
 * them. _sigmaFile and exportMappings are shared state changed by these calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Autodesk.Revit.DB;
using Element = Autodesk.Revit.DB.Element;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using Autodesk.Revit.UI;
using AlviRia.Sigma.Data;
using AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration;
using AlviRia.Sigma.Integrations.Revit2026.Helpers;
using AlviRia.Sigma.Integrations.Revit2026.ImportElement;
using AlviRia.Sigma.Model;
using FamilyInstance = Autodesk.Revit.DB.FamilyInstance;
using Level = Autodesk.Revit.DB.Level;
using Material = Autodesk.Revit.DB.Material;
using MessageBox = System.Windows.Forms.MessageBox;

namespace AlviRia.Sigma.Integrations.Revit2026
{
	public class SigmaFileExporter
	{
		/// <summary>
		/// Provider type written on new data sources and used as the first key when looking up
		/// existing ones; it is a public static non-readonly field, so changing it changes which
		/// earlier sources Export recognises.
		/// </summary>
		public static string RevitExternalDataProviderTypeName = "Autodesk Revit";

		private readonly SigmaFileRepository _repository;
		/// <summary>
		/// Starts as the repository's default file; Export replaces it with the loaded target file
		/// or template when one exists, and DeleteComponentsFromSigmaFile replaces it again with a
		/// fresh load.
		/// </summary>
		private SigmaFile _sigmaFile;
		/// <summary>
		/// Target path: the configured file name, or the library file name in library mode. Export
		/// also derives the log file names from it.
		/// </summary>
		private readonly string _sigmaFileName;
		private readonly ExportConfiguration.ExportConfiguration _config;
		/// <summary>
		/// Null until Export copies RevitUtilities.AllProjectParameters into it; SetExportMappings
		/// enumerates it in export-all mode, so the custom-field methods depend on Export having
		/// run RetrieveProjectParameters first.
		/// </summary>
		private List<string> projectParameters;
		/// <summary>
		/// Pseudo mapping values that SetComponentCustomFields resolves from FamilyInstance
		/// properties instead of from a named parameter; in export-all mode they are also added as
		/// mappings.
		/// </summary>
		private readonly List<string> familyInstanceParameters = new List<string>(){
			"Family",
			"Room",
			"FromRoom",
			"ToRoom"
		};

		/// <summary>
		/// Pseudo mapping values resolved by dedicated branches in SetComponentCustomFields (level,
		/// type, phases, category, direction); export-all mode adds each one as a mapping whose key
		/// equals its value.
		/// </summary>
		private readonly List<string> standardParameters = new List<string>(){
			"Level",
			"ObjectType",
			"PhaseCreated",
			"PhaseDemolished",
			"Category",
			"Direction"
		};

		/// <summary>
		/// Key is the custom field display name, value is what to read: a parameter name, a pseudo
		/// name, "ID" or quoted fixed text. In export-all mode entries only accumulate, so later
		/// elements also get keys first found on earlier ones. Otherwise the field is set to the
		/// configuration's own dictionary instance.
		/// </summary>
		private Dictionary<string, string> exportMappings = new Dictionary<string, string>();

		/// <summary>
		/// Pairs an id with a display value for one cost-breakdown level; the id, as text, becomes
		/// the external id of the group component, and is either a Revit element id or a hash of
		/// placeholder text.
		/// </summary>
		private class RevitElementInfo
		{
			public int Id { get; set; }
			public string Value { get; set; }

			public RevitElementInfo(int id, string value)
			{
				Id = id;
				Value = value;
			}
		}

		private class GroupElementInfo
		{
			public int Id { get; set; }
			public string Value { get; set; }
			public CustomParameterType CustomParameterType { get; set; }

			public GroupElementInfo(int id, string value, CustomParameterType customParameterType)
			{
				Id = id;
				Value = value;
				CustomParameterType = customParameterType;
			}
		}

		private enum CustomParameterType
		{
			Text,
			Number
		}

		private enum IntervalDesign
		{
			SmallerThan,
			LargerThan,
			SmallerOrEqualTo,
			LargerOrEqualTo
		}

		/// <summary>
		/// Library mode rewrites the config's cost breakdown structure and redirects output to the
		/// library file. Export later reloads the file from disk when it exists, and decides
		/// library mode from the loaded file's FileType, not from this argument.
		/// </summary>
		public SigmaFileExporter(ExportConfiguration.ExportConfiguration config, bool buildLibrary)
		{
			_repository = new SigmaFileRepository();
			_sigmaFile = _repository.CreateDefaultSigmaFile();
			_sigmaFileName = config.SigmaFileName;
			_config = config;

			if (buildLibrary)
			{
				ImportExportFormUtils.SetCostBreakdownStructureForProjectLibrary(_config);

				_sigmaFile.FileType = SigmaFileFileType.ProjectLibrary;
				_sigmaFileName = _config.LibraryFileName;
			}
		}

		/// <summary>
		/// Writes "name: value" to the detailed log, using the element's Name, or "name: null" when
		/// there is no element.
		/// </summary>
		void WriteElementPropertyName(string name, Autodesk.Revit.DB.Element elementProperty, StreamWriter sw)
		{
			if (elementProperty == null)
			{
				sw.WriteLine(string.Format("{0}: null", name));
				return;
			}
			sw.WriteLine(string.Format("{0}: {1}", name, elementProperty.Name));
		}

		/// <summary>
		/// Same line format as the Element overload, but prints the raw ElementId text instead of
		/// resolving it to a name.
		/// </summary>
		void WriteElementPropertyName(string name, Autodesk.Revit.DB.ElementId elementProperty, StreamWriter sw)
		{
			if (elementProperty == null)
			{
				sw.WriteLine(string.Format("{0}: null", name));
				return;
			}
			sw.WriteLine(string.Format("{0}: {1}", name, elementProperty.ToString()));
		}

		/// <summary>
		/// Writes one tab-separated row per element to the summary log and a multi-section dump to
		/// the detailed log. Only the summary writer is null-checked; Export opens both writers of
		/// each pair together, so the detailed one is present whenever the summary one is. Reading
		/// the name or category can throw for some elements, and then "?" is written instead.
		/// </summary>
		void WriteRevitElement(Autodesk.Revit.DB.Element element, StreamWriter log, StreamWriter detailedLog)
		{
			if (log != null)
			{
				detailedLog.WriteLine();

				string name;
				try
				{
					name = element.Name;
				}
				catch { name = "?"; }

				string category;
				try
				{
					category = element.Category == null ? "" : element.Category.Name;
				}
				catch { category = "?"; }

				log.WriteLine(string.Format("{0}\t{1}\t{2}\t{3}",
					name,
					category,
					element.GetType().FullName,
					element.Id.Value));

				string line = string.Format("{0} (Category: {1} - Type: {2})",
					name,
					category,
					element.GetType().FullName);

				detailedLog.WriteLine(line);

				// Underlines the header with as many dashes as it has characters, e.g. a
				// 40-character header gets 40 dashes.
				for (int i = 0; i < line.Length; i++)
				{
					detailedLog.Write("-");
				}
				detailedLog.WriteLine();

				// Null when the element has no type; then the ObjectType line prints "null" and
				// the type-parameter section is skipped.
				var elType = element.Document.GetElement(element.GetTypeId()) as ElementType;

				detailedLog.WriteLine("Id: {0}", element.Id.Value.ToString());
				WriteElementPropertyName("DesignOption", element.DesignOption, detailedLog);
				WriteElementPropertyName("Group", element.GroupId, detailedLog);
				WriteElementPropertyName("Level", element.LevelId, detailedLog);
				WriteElementPropertyName("ObjectType", elType, detailedLog);
				WriteElementPropertyName("PhaseCreated", element.CreatedPhaseId, detailedLog);
				WriteElementPropertyName("PhaseDemolished", element.DemolishedPhaseId, detailedLog);

				detailedLog.WriteLine();

				foreach (Parameter parameter in element.Parameters)
				{
					// Parameters without a definition have no name to print and are skipped.
					if (parameter.Definition == null) continue;

					string name2 = parameter.Definition.Name;
					string value = RevitUtilities.GetParameterValue(parameter);

					string unit;
					try
					{
						// Any exception from reading the unit, as for parameters that carry no
						// unit, is recorded as "?" so one parameter cannot stop the dump.
						unit = parameter.GetUnitTypeId().ToString();
					}
					catch { unit = "?"; }

					string st = parameter.Definition.GetDataType().ToString();

					detailedLog.WriteLine("{0}: {1} (unit:{2}; type:{3})", name2, value, unit, st);
				}

				if (elType != null)
				{
					detailedLog.WriteLine();
					detailedLog.WriteLine("    ObjectType parameters");
					detailedLog.WriteLine("    ---------------------");
					detailedLog.WriteLine("    Name: " + elType.Name);

					foreach (Parameter parameter in elType.Parameters)
					{
						if (parameter.Definition == null) continue;

						string name2 = parameter.Definition.Name;
						string value = RevitUtilities.GetParameterValue(parameter);

						string unit;
						try
						{
							unit = parameter.GetUnitTypeId().ToString();
						}
						catch { unit = "?"; }

						detailedLog.WriteLine("    {0}: {1} ({2})", name2, value, unit);
					}
				}

				if (element.Category != null)
				{
					detailedLog.WriteLine();
					detailedLog.WriteLine("    Category parameters");
					detailedLog.WriteLine("    -------------------");
					detailedLog.WriteLine("    Id: " + element.Category.Id?.ToString());
					detailedLog.WriteLine("    Name: " + element.Category.Name);

					detailedLog.WriteLine("    Subcategories:");
					foreach (Category subC in element.Category.SubCategories)
					{
						detailedLog.WriteLine(string.Format("    {0}", subC.Name));
					}
				}

				// Only family instances have a symbol; its parameters use RevitUtilities' display
				// unit lookup, again falling back to "?" on any exception.
				var instance = element as Autodesk.Revit.DB.FamilyInstance;
				if (instance != null)
				{
					var familyType = instance.Symbol;
					if (familyType != null)
					{
						detailedLog.WriteLine();
						detailedLog.WriteLine("    FamilySymbol parameters");
						detailedLog.WriteLine("    -----------------------");
						detailedLog.WriteLine("    Id: " + ((familyType as Element).Id as ElementId)?.ToString());
						detailedLog.WriteLine("    Name: " + ((Element)familyType).Name);

						foreach (Autodesk.Revit.DB.Parameter parameter in ((Element)familyType).Parameters)
						{
							if (parameter.Definition != null)
							{
								string name2 = parameter.Definition.Name;
								string value = RevitUtilities.GetParameterValue(parameter);

								string unit;
								try
								{
									unit = RevitUtilities.GetDisplayUnitTypeForParameter(parameter).ToString();
								}
								catch (Exception e)
								{
									unit = "?";
								}

								detailedLog.WriteLine("    {0}: {1} ({2})", name2, value, unit);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Throws ArgumentNullException for a null commandData or progressBar, and
		/// ArgumentException when no category is selected and export-all is off. guid is passed by
		/// ref because it is handed on by ref to SigmaRevitToolsApplication.ExtensibleStorage. The
		/// returned result holds the external ids of previously linked components that this run did
		/// not meet again.
		/// </summary>
		internal ExportResult Export(ref Guid guid, ExternalCommandData commandData, ProgressBarForm progressBar)
		{
			if (commandData == null)
			{
				throw new ArgumentNullException("commandData");
			}

			if (progressBar == null)
			{
				throw new ArgumentNullException("progressBar");
			}

			if (_config.Categories.Count == 0 &&
				!_config.ExportAllCategories)
			{
				throw new ArgumentException("No categories selected to export");
			}

			var result = new ExportResult();

			var dataProvider = new XmlFileDataProvider(_sigmaFileName);
			var document = commandData.Application.ActiveUIDocument.Document;

			RevitUtilities.RetrieveProjectParameters(document);
			projectParameters = RevitUtilities.AllProjectParameters;
			ExternalDataSource dataSource = null;

			// An existing data source is looked up in order: braced guid, project number, document
			// path, then the path under an older provider type name. A source found by a fallback
			// gets its Name set to the braced guid, the same form a new source is given.
			if (System.IO.File.Exists(_sigmaFileName))
			{
				_sigmaFile = _repository.Load(dataProvider);
				if (_sigmaFile != null)
				{
					dataSource = _repository.FindExternalDataSourceByTypeAndProperty(RevitExternalDataProviderTypeName, "guid", string.Format("{{{0}}}", guid.ToString()), _sigmaFile);
					if (dataSource == null)
					{
						dataSource = _repository.FindExternalDataSourceByTypeAndProperty(RevitExternalDataProviderTypeName, "projectnumber", commandData.Application.ActiveUIDocument.Document.ProjectInformation.Number, _sigmaFile);
						if (dataSource == null)
						{
							dataSource = _repository.FindExternalDataSourceByTypeAndProperty(RevitExternalDataProviderTypeName, "path", commandData.Application.ActiveUIDocument.Document.PathName, _sigmaFile);
							if (dataSource == null)
							{
								//check name first to accept some old ones that had that name
								dataSource = _repository.FindExternalDataSourceByTypeAndProperty("Autodesk Revit 9.1", "path", document.PathName, _sigmaFile);
							}
						}

						if (dataSource != null)
						{
							dataSource.Name = string.Format("{{{0}}}", guid.ToString());
						}
					}
				}
			}
			else if (_config.UseTemplateFile && !string.IsNullOrEmpty(_config.TemplateFileName) && System.IO.File.Exists(_config.TemplateFileName))
			{
				var templateDataProvider = new XmlFileDataProvider(_config.TemplateFileName);
				_sigmaFile = _repository.Load(templateDataProvider);
			}

			var newDataSource = false;
			// A new source gets the first free id in the sequence Revit_1, Revit_2 and so on; if
			// Revit_1 and Revit_2 already exist it becomes Revit_3. For a new source the deletion
			// list stays empty, because nothing can be linked to it yet.
			if (dataSource == null)
			{
				dataSource = new ExternalDataSource();
				int number = 0;

				do
				{
					number++;
					dataSource.Id = string.Format("Revit_{0}", number);
				} while (_repository.FindExternalDataSourceById(dataSource.Id, _sigmaFile) != null);

				dataSource.Name = string.Format("{{{0}}}", guid.ToString());
				dataSource.Provider.Type = RevitExternalDataProviderTypeName;
				dataSource.Provider.SetPropertyValue("projectnumber", document.ProjectInformation.Number);
				//next property used as path called by Sigma
				//no information about file name, since project like title can be "Project1 - New..."
				dataSource.Provider.SetPropertyValue("path", document.PathName);

				newDataSource = true;
				_sigmaFile.ProjectData.ExternalDataSources.Add(dataSource);
			}
			else
			{
				// Every id linked to this source anywhere in the tree starts as a deletion
				// candidate; ids matched during the element loop are removed, so what remains
				// belongs to components whose element is gone.
				FillListOfExternalIds(result.ExternalIdListOfDeletedComponents, dataSource.Id, _sigmaFile.RootComponent);
			}

			// The user is asked only when a rules file is configured; Yes turns rules on, and No
			// or any other result, such as closing the box, turns them off. The Revit main window
			// is the owner of the box.
			if (!string.IsNullOrEmpty(_config.MeasurementRulesFileName))
			{
				string messageText = "You have measurement rules configured. Apply them?";
				MessageBoxResult result2 = System.Windows.MessageBox.Show(System.Windows.Interop.HwndSource.FromHwnd(commandData.Application.MainWindowHandle).RootVisual as Window, messageText, "Measurement Rules", MessageBoxButton.YesNo, MessageBoxImage.Information);
				switch (result2)
				{
					case MessageBoxResult.Yes:
						_config.UseMeasurementRules = true;
						break;
					case MessageBoxResult.No:
						_config.UseMeasurementRules = false;
						break;
					default:
						_config.UseMeasurementRules = false;
						break;
				}
			}

			_config.SetIsPresentFlag(true);

			var fi = new FileInfo(_sigmaFileName);
			// Creates the output folder, if missing, before any log writer is opened there and
			// before the file is saved.
			fi.Directory.Create();

			StreamWriter elementLog = null;
			StreamWriter nonExportedLog = null;

			StreamWriter elementDetailedLog = null;
			StreamWriter nonExportedDetailedLog = null;

			if (_config.LogExportedObjects)
			{
				// Log names are the target name without its extension plus a suffix, in the same
				// folder; for example Job.xml gives Job.ExportedObjects.txt and
				// Job.ExportedObjectsDetailed.txt.
				elementLog = new StreamWriter(string.Format("{0}\\{1}.ExportedObjects.txt", fi.DirectoryName, fi.Name.Substring(0, fi.Name.Length - fi.Extension.Length)));
				elementLog.WriteLine("Name\tCategory\tType\tId");
				elementDetailedLog = new StreamWriter(string.Format("{0}\\{1}.ExportedObjectsDetailed.txt", fi.DirectoryName, fi.Name.Substring(0, fi.Name.Length - fi.Extension.Length)));
			}

			if (_config.LogNonExportedObjects)
			{
				nonExportedLog = new StreamWriter(string.Format("{0}\\{1}.NonExportedObjects.txt", fi.DirectoryName, fi.Name.Substring(0, fi.Name.Length - fi.Extension.Length)));
				nonExportedLog.WriteLine("Name\tCategory\tType\tId");
				nonExportedDetailedLog = new StreamWriter(string.Format("{0}\\{1}.NonExportedObjectsDetailed.txt", fi.DirectoryName, fi.Name.Substring(0, fi.Name.Length - fi.Extension.Length)));
			}

			// The element set comes from the configured categories; entries may be null, and those
			// are skipped in the loop.
			var revitElements = new ExportConfigurationData(document, SigmaRevitToolsApplication.ExtensibleStorage(ref guid, document)).PopulateCategoriesFromModel(_config, true);

			string message = "Exporting elements to Sigma...";
			bool buildLibrary = false;
			// Library mode is taken from the file actually loaded, so a library file stays in
			// library mode even when the constructor was not told so.
			if (_sigmaFile.FileType == SigmaFileFileType.ProjectLibrary)
			{
				message = "Exporting element types to Project Library...";
				buildLibrary = true;
			}

			if (document.Title != null)
			{
				// Every ".rvt" in the title is removed, e.g. "Tower.rvt" names the root "Tower".
				_sigmaFile.RootComponent.Name.Value = document.Title.Replace(".rvt", "");
			}
			// Turns on the Operation column, creating any missing settings objects on the way,
			// whenever an operation parameter is configured.
			if (_config.OperationParameter.ParameterType != GroupByParameterType.Undefined)
			{
				if (_sigmaFile.ProjectSettings == null) _sigmaFile.ProjectSettings = new ProjectSettings();
				if (_sigmaFile.ProjectSettings.ContentsSheet == null) _sigmaFile.ProjectSettings.ContentsSheet = new ContentsSheet();
				if (_sigmaFile.ProjectSettings.ContentsSheet.Columns == null) _sigmaFile.ProjectSettings.ContentsSheet.Columns = new ColumnState();
				_sigmaFile.ProjectSettings.ContentsSheet.Columns.Operation = Check.@true;
				_sigmaFile.ProjectSettings.ContentsSheet.Columns.OperationSpecified = true;
			}
			// Non-itemized components add each element's quantity onto the quantity already stored
			// (see the SetQuantity sums below), so values for this source are cleared through the
			// repository before the loop.
			if (!_config.AllObjectTypesItemized)
			{
				_repository.ClearValuesForDataSource(dataSource.Id, _sigmaFile.RootComponent);
			}

			try
			{
				var count = 0;
				var total = revitElements.Count();
				progressBar.Maximum = total;
				progressBar.Value = count;
				progressBar.Text = string.Format(message);
				foreach (var element in revitElements)
				{
					// The progress bar is refreshed only when count is a multiple of 17, which
					// keeps UI updates off most iterations.
					if (count % 17 == 0)
					{
						progressBar.Value = count;
						progressBar.Text = $"Exporting {count} out of {total} elements";
					}

					if (element == null)
					{
						count++;
						continue;
					}

					// A null import element means the factory rejects the element; it is logged as
					// not exported and gets no component.
					IRevitImportElement importElement = ElementFactory.GetImportElement(element, _config, buildLibrary, document);
					if (importElement == null)
					{
						WriteRevitElement(element, nonExportedLog, nonExportedDetailedLog);
						count++;
						continue;
					}
					else
					{
						WriteRevitElement(element, elementLog, elementDetailedLog);
					}

					var externalId = element.Id.Value.ToString();
					// Elements are matched to earlier components through their Revit element id,
					// as text, under this data source.
					var searchResult = _repository.FindComponentByExternalId(dataSource, externalId, _sigmaFile);

					var isNewComponent = searchResult.Component == null;

					ComponentElement sigmaComponent = null;
					// Itemized elements reuse their own earlier component when found. Otherwise,
					// and always for non-itemized elements, a fresh zero-quantity component is
					// built and may later be merged into an existing one.
					if (importElement.Itemize)
					{
						if (isNewComponent)
						{
							sigmaComponent = _repository.CreateComponent();
							sigmaComponent.SetQuantity(0);
						}
						else
						{
							sigmaComponent = searchResult.Component;
						}
					}
					else
					{
						sigmaComponent = _repository.CreateComponent();
						sigmaComponent.SetQuantity(0);
					}

					// A name already stored on a reused component wins over the populated one, so
					// names edited in the file survive a re-export; a fresh component has no name
					// and keeps the populated one.
					string manualNameOrNumber = sigmaComponent.Name.Value ?? "";
					importElement.PopulateSigmaComponent(sigmaComponent, document, _config, buildLibrary);
					if (manualNameOrNumber.Length > 0)
					{
						sigmaComponent.Name.Value = manualNameOrNumber;
					}

					if (sigmaComponent.Unit != null && _config.UnitTranslations.ContainsKey(sigmaComponent.Unit))
					{
						sigmaComponent.Unit = _config.UnitTranslations[sigmaComponent.Unit];
					}

					// As && binds tighter than ||, this skips an element whose regulated quantity
					// is 0 with no formula, or any element in a non-primary design option. Such an
					// element stays in the deletion list and its count is not advanced.
					if (sigmaComponent.GetRegulatedQuantity() == 0 && !sigmaComponent.HasFormula || (element.DesignOption != null && !element.DesignOption.IsPrimary))
					{
						continue;
					}

					if (sigmaComponent.Unit != null && _config.UnitTranslations.ContainsKey(sigmaComponent.Unit))
					{
						sigmaComponent.Unit = _config.UnitTranslations[sigmaComponent.Unit];
					}

					// The element cost reference fills Number first; the object-type reference is
					// read only when that left it empty.
					if (_config.ElementCostReferenceParameter.ParameterType != GroupByParameterType.Undefined)
					{
						sigmaComponent.Number.Value = RevitUtilities.GetParameterValueFromElementOrType(element, _config.ElementCostReferenceParameter);
					}
					if (string.IsNullOrEmpty(sigmaComponent.Number.Value) && _config.ObjectTypeCostReferenceParameter.ParameterType != GroupByParameterType.Undefined)
					{
						sigmaComponent.Number.Value = RevitUtilities.GetParameterValueFromElementOrType(element, _config.ObjectTypeCostReferenceParameter);
					}
					if (_config.CategoryParameter.ParameterType != GroupByParameterType.Undefined)
					{
						sigmaComponent.Category = RevitUtilities.GetParameterValueFromElementOrType(element, _config.CategoryParameter);
					}
					if (_config.OperationParameter.ParameterType != GroupByParameterType.Undefined)
					{
						sigmaComponent.Operation = RevitUtilities.GetParameterValueFromElementOrType(element, _config.OperationParameter);
					}
					// Unnamed components fall back to the category in parentheses, e.g. "(Walls)".
					if (string.IsNullOrEmpty(sigmaComponent.Name.Value) && element.Category != null)
					{
						sigmaComponent.Name.Value = string.Format("({0})", element.Category.Name);
					}
					// Builds or finds the chain of grouping components for this element; the
					// component's Number feeds the number and regex groupings.
					var parentComponent = FindOrCreateParentComponent(document, element, dataSource, sigmaComponent.Number.Value, buildLibrary, result);
					var oldQuantity = 0.0;
					// For a non-itemized element whose earlier component has a different unit
					// (compared case-insensitively, e.g. "m2" before, "m3" now), the element's id
					// is unlinked from it. Clearing ParentComponent then sends the element to the
					// name-based branch below instead of merging quantities with the wrong unit.
					if (!importElement.Itemize && searchResult.ParentComponent != null &&
						string.Compare(sigmaComponent.Unit, searchResult.Component.Unit, true) != 0)
					{
						//remove external id to be linked below
						searchResult.Component.ExternalData.Remove(new ExternalDataElementItem(dataSource.Id, element.Id.Value.ToString()));
						searchResult.ParentComponent = null;
					}
					// This branch handles itemized elements and non-itemized ones still linked to
					// a component. A non-itemized existing component receives this element's
					// quantity added to its own, and oldQuantity keeps its prior regulated
					// quantity for the material averaging below.
					if (importElement.Itemize || searchResult.ParentComponent != null)
					{
						if (isNewComponent)
						{
							_repository.AddComponentToParent(sigmaComponent, parentComponent);
						}

						//set custom fields also in case of update
						//more reliable but slower
						if (importElement.Itemize || isNewComponent)
						{
							SetComponentCustomFields(element, sigmaComponent);
							if (isNewComponent && !buildLibrary)
							{
								sigmaComponent.ExternalData.Add(new ExternalDataElementItem(dataSource.Id, element.Id.Value.ToString()));
							}
						}
						else
						{
							ComponentElement foundComponent = searchResult.Component;
							if (!buildLibrary)
							{
								oldQuantity = foundComponent.GetRegulatedQuantity();
								foundComponent.SetQuantity(foundComponent.QuantityUnregulated + sigmaComponent.QuantityUnregulated);
							}
							UpdateCustomFields(element, foundComponent);
							sigmaComponent = foundComponent;
						}
					}
					else
					{
						// The grouping suffix is appended to the name before the name lookup, so
						// elements falling into different intervals end up in different
						// components.
						if (importElement.ObjectType.AvailableGroupingParameters.Any())
						{
							sigmaComponent.Name.Value += FindOrCreateParentComponent(document, element, sigmaComponent, importElement.ObjectType);
						}

						// Non-itemized elements are merged by name and unit under the parent; a
						// match accumulates quantity and marks differing custom fields, no match
						// adds the new component.
						var componentFromName = _repository.FindComponentByName(parentComponent, sigmaComponent.Name.Value, sigmaComponent.Unit);
						if (componentFromName == null)
						{
							_repository.AddComponentToParent(sigmaComponent, parentComponent);
							SetComponentCustomFields(element, sigmaComponent);
						}
						else
						{
							if (!buildLibrary)
							{
								oldQuantity = componentFromName.GetRegulatedQuantity();
								componentFromName.SetQuantity(componentFromName.QuantityUnregulated + sigmaComponent.QuantityUnregulated);
							}
							UpdateCustomFields(element, componentFromName);
							sigmaComponent = componentFromName;
						}

						// The element id is linked even to a merged component, so one component
						// can carry the ids of many elements and each of them is struck from the
						// deletion list.
						if (!buildLibrary)
						{
							sigmaComponent.ExternalData.Add(new ExternalDataElementItem(dataSource.Id, element.Id.Value.ToString()));
						}
					}

					if (!string.IsNullOrEmpty(importElement.ObjectType.MeasurementRuleCustomFieldValue))
					{
						_repository.SetOrCreateCustomField(_sigmaFile, sigmaComponent, "Revit_Measurement_Rule", "Measurement Rule", importElement.ObjectType.MeasurementRuleCustomFieldValue);
					}

					// The "Cost" parameter is parsed with the current culture; a missing or
					// unparsable value sets the unit price to 0 rather than keeping the old one.
					if (_config.UpdateCostPrice)
					{
						double cost;
						if (!double.TryParse(RevitUtilities.GetParameterValueFromElementOrType(element, new GroupByParameter(GroupByParameterType.NamedParameter, "Cost")), out cost))
						{
							cost = 0.0;
						}
						sigmaComponent.UnitPrice = cost;
					}

					// continue the rest with adding quantities, etc.

					if (!buildLibrary)
					{
						// Material sub-components are built only for project files; library mode
						// skips materials and room adjacents.
						var materials = new RevitMaterialCollection();

						var materialIds = element.GetMaterialIds(false);
						foreach (var materialId in materialIds)
						{
							var materialElement = element.Document.GetElement(materialId) as Material;
							if (materialElement == null) continue;

							// Materials are looked up by the material element id narrowed to int.
							var materialObjectType = importElement.ObjectType.Materials[(int)materialElement.Id.Value];
							if (materialObjectType != null && materialObjectType.Export && materialObjectType.ExportQuantityField != ExportMaterialQuantityFields.None)
							{
								string newName = string.Format("Material: {0}", materialElement.Name);

								ComponentElement matComponent = null;
								// An existing child named "Material: <name>" is reused, so
								// re-exports and merged elements update one child per material.
								if (sigmaComponent.Components != null)
								{
									foreach (var sc in sigmaComponent.Components)
									{
										if (sc.Name.Value == newName)
										{
											matComponent = sc;
											break;
										}
									}
								}
								if (matComponent == null)
								{
									matComponent = _repository.CreateComponent(sigmaComponent);
									matComponent.SetQuantity(0);
									matComponent.Name.Value = newName;
								}

								// The unit is the document's display unit for area or volume when
								// none is set for the material, otherwise the configured one, and
								// the Revit value is converted to it.
								double quantity = 0;
								switch (materialObjectType.ExportQuantityField)
								{
									case ExportMaterialQuantityFields.Area:

										//use units settings
										ForgeTypeId unitTypeId;
										if (materialObjectType.ExportUnit == ExportElementQuantityUnit.Unset)
										{
											unitTypeId = document.GetUnits().GetFormatOptions(SpecTypeId.Area).GetUnitTypeId();
										}
										else
										{
											unitTypeId = RevitUtilities.GetRevitDisplayUnitType(materialObjectType.ExportUnit);
										}

										matComponent.Unit = RevitUtilities.GetFriendlyDisplayUnitTypeName(unitTypeId);
										if (matComponent.Unit != null && _config.UnitTranslations.ContainsKey(matComponent.Unit))
										{
											matComponent.Unit = _config.UnitTranslations[matComponent.Unit];
										}
										quantity = element.GetMaterialArea(materialId, false);
										quantity = Calculator.ConvertRevitQuantityToRealQuantity(quantity, unitTypeId);
										break;
									case ExportMaterialQuantityFields.Volume:

										//use units settings
										if (materialObjectType.ExportUnit == ExportElementQuantityUnit.Unset)
										{
											unitTypeId = document.GetUnits().GetFormatOptions(SpecTypeId.Volume).GetUnitTypeId();
										}
										else
										{
											unitTypeId = RevitUtilities.GetRevitDisplayUnitType(materialObjectType.ExportUnit);
										}

										matComponent.Unit = RevitUtilities.GetFriendlyDisplayUnitTypeName(unitTypeId);
										if (matComponent.Unit != null && _config.UnitTranslations.ContainsKey(matComponent.Unit))
										{
											matComponent.Unit = _config.UnitTranslations[matComponent.Unit];
										}
										quantity = element.GetMaterialVolume(materialId);
										quantity = Calculator.ConvertRevitQuantityToRealQuantity(quantity, unitTypeId);
										break;
									default:
										// An unknown quantity field aborts the export; the finally
										// block still closes the logs, but the file is not saved.
										throw new ApplicationException("Unknown export materials enum value");
								}

								// Material quantities are stored per unit of the parent. Itemized:
								// material area 30 on a wall of quantity 10 gives 3. Merged: old
								// parent quantity 10 at 3 per unit (30), plus 20 from this
								// element, over the new parent quantity 15 gives (30 + 20) / 15 ≈
								// 3.33.
								if (importElement.Itemize)
								{
									matComponent.SetQuantity(quantity / sigmaComponent.GetRegulatedQuantity());
								}
								else
								{
									matComponent.SetQuantity(((oldQuantity * matComponent.GetRegulatedQuantity()) + quantity) / sigmaComponent.GetRegulatedQuantity());
								}

								// The material's Keynote becomes the sub-component's number.
								matComponent.Number.Value = RevitUtilities.GetParameterValue(materialElement.Parameters, "Keynote");
							}
						}

						// Adjacent-element definitions apply to rooms: walls bounding the room and
						// the room floor become their own components with derived external ids.
						foreach (var adjacentElementDef in importElement.ObjectType.AdjacentElements.Values)
						{
							if (!adjacentElementDef.Export)
							{
								continue;
							}

							// The definition id is cast directly to the enum, so definition ids
							// must equal the option values.
							var exportAdjacentElementOption = (ExportAdjacentElementOption)adjacentElementDef.Id;
							switch (exportAdjacentElementOption)
							{
								case ExportAdjacentElementOption.Walls:
									var roomElem = element as Autodesk.Revit.DB.Architecture.Room;
									if (roomElem == null)
									{
										// This continue moves to the next adjacent definition, not
										// to the next element.
										continue;
									}

									var avs = AreaVolumeSettings.GetAreaVolumeSettings(element.Document);
									var options = new SpatialElementBoundaryOptions();
									options.SpatialElementBoundaryLocation = avs.GetSpatialElementBoundaryLocation(SpatialElementType.Room);
									// Boundary segments use the location set in the document's
									// area and volume settings for rooms.
									var boundaries = ((SpatialElement)roomElem).GetBoundarySegments(options);

									if (boundaries == null || boundaries.Count <= 0)
									{
										continue;
									}

									foreach (var arrBoundary in boundaries)
									{
										if (arrBoundary == null || arrBoundary.Count <= 0)
										{
											continue;
										}

										foreach (BoundarySegment boundary in arrBoundary)
										{
											var el = element.Document.GetElement(boundary.ElementId);
											if (!(el is Wall)) continue;

											// One component per room and wall pair, keyed "<room
											// id>_<wall id>", e.g. "1234_5678".
											var ext = string.Format("{0}_{1}", externalId, boundary.ElementId.Value);
											var wallCode = "";
											// The room's "Wall Finish Code" wins; the definition's
											// code is the fallback. It becomes the component
											// number and the number that drives number and regex
											// grouping for the parent.
											wallCode = RevitUtilities.GetParameterValue(element as Autodesk.Revit.DB.Architecture.Room, "Wall Finish Code");
											if (string.IsNullOrEmpty(wallCode))
											{
												wallCode = adjacentElementDef.Code;
											}

											ComponentElement adjSigmaComponent = null;
											var searchRes = _repository.FindComponentByExternalId(dataSource, ext, _sigmaFile);
											if (searchRes.Component != null)
											{
												adjSigmaComponent = searchRes.Component;
											}
											else
											{
												var parentSigmaComponent = FindOrCreateParentComponent(document, element as Autodesk.Revit.DB.Architecture.Room, dataSource, wallCode, false, result);
												adjSigmaComponent = _repository.CreateComponent(parentSigmaComponent);
												adjSigmaComponent.SetQuantity(0);

												if (!buildLibrary)
												{
													adjSigmaComponent.ExternalData.Add(new ExternalDataElementItem(dataSource.Id, ext));
												}
											}

											// The quantity is zeroed only the first time a pair is
											// met in this run, because this call removes the id
											// from the list; further segments of the same wall
											// then add their lengths onto it.
											if (result.ExternalIdListOfDeletedComponents.ContainsKey(ext))
											{
												//remove the ids from the deleted components list because they are being reused for an existing one
												//also zero the quantity to avoid defaulting to previous amount value
												RemoveExternalIdsForElement(result, document, el, ext);
												adjSigmaComponent.SetQuantity(0);
											}

											adjSigmaComponent.Number.Value = wallCode;
											adjSigmaComponent.Category = RevitUtilities.GetParameterValueFromElementOrType(el, _config.CategoryParameter);
											adjSigmaComponent.Operation = RevitUtilities.GetParameterValueFromElementOrType(el, _config.OperationParameter);
											adjSigmaComponent.Name.Value = RevitUtilities.GetElementName(el, _config.TextFieldParameter);
											adjSigmaComponent.Unit = RevitUtilities.GetFriendlyDisplayUnitTypeName(UnitTypeId.Meters);

											//add length and custom fields
											adjSigmaComponent.SetQuantity(adjSigmaComponent.Amount + Calculator.ConvertRevitQuantityToRealQuantity(boundary.GetCurve().Length, UnitTypeId.Meters));
											SetOrCreateCustomField(_repository, _sigmaFile, adjSigmaComponent, "Revit_Room", "Room", roomElem);
											SetOrCreateCustomField(_repository, _sigmaFile, adjSigmaComponent, "Revit_Level", "Level", (roomElem as SpatialElement).Level);
											var isParam = el.get_Parameter(BuiltInParameter.ROOM_HEIGHT);
											if (isParam != null)
											{
												_repository.SetOrCreateCustomField(_sigmaFile, adjSigmaComponent, "Revit_RoomHeight", "Room Height", Calculator.ConvertRevitQuantityToRealQuantity(isParam.AsDouble(), UnitTypeId.Meters).ToString());
											}
										}
									}

									break;
								// One floor component per room, keyed "Floor_<room id>", whose
								// quantity is set, not added, to the room area in square meters on
								// each export.
								case ExportAdjacentElementOption.Floor:
									var roomElem2 = element as Autodesk.Revit.DB.Architecture.Room;
									if (roomElem2 != null)
									{
										var floorCode = string.Format("Floor_{0}", externalId);
										var finishCode = "";
										finishCode = RevitUtilities.GetParameterValue(roomElem2, "Floor Finish Code");
										if (string.IsNullOrEmpty(finishCode))
										{
											finishCode = adjacentElementDef.Code;
										}

										ComponentElement floorSigmaComponent = null;
										var searchRes = _repository.FindComponentByExternalId(dataSource, floorCode, _sigmaFile);
										if (searchRes.Component != null)
										{
											floorSigmaComponent = searchRes.Component;
										}
										else
										{
											var parentSigmaComponent = FindOrCreateParentComponent(document, roomElem2, dataSource, finishCode, false, result);
											floorSigmaComponent = _repository.CreateComponent(parentSigmaComponent);
											floorSigmaComponent.SetQuantity(0);

											if (!buildLibrary)
											{
												floorSigmaComponent.ExternalData.Add(new ExternalDataElementItem(dataSource.Id, floorCode));
											}
										}

										if (result.ExternalIdListOfDeletedComponents.ContainsKey(floorCode))
										{
											//remove the ids from the deleted components list because they are being reused for an existing one
											//also zero the quantity to avoid defaulting to previous amount value
											RemoveExternalIdsForElement(result, document, roomElem2, floorCode);
											floorSigmaComponent.SetQuantity(0);
										}

										floorSigmaComponent.Number.Value = finishCode;
										floorSigmaComponent.Category = RevitUtilities.GetParameterValueFromElementOrType(roomElem2, _config.CategoryParameter);
										floorSigmaComponent.Operation = RevitUtilities.GetParameterValueFromElementOrType(roomElem2, _config.OperationParameter);
										floorSigmaComponent.Name.Value = string.Format("{0} (Floor)", RevitUtilities.GetElementName(roomElem2, _config.TextFieldParameter));
										floorSigmaComponent.Unit = RevitUtilities.GetFriendlyDisplayUnitTypeName(UnitTypeId.SquareMeters);

										floorSigmaComponent.SetQuantity(Calculator.ConvertRevitQuantityToRealQuantity(roomElem2.Area, UnitTypeId.SquareMeters));

										SetOrCreateCustomField(_repository, _sigmaFile, floorSigmaComponent, "Revit_Room", "Room", roomElem2);
										SetOrCreateCustomField(_repository, _sigmaFile, floorSigmaComponent, "Revit_Level", "Level", roomElem2.Level);
										var isParam = element.get_Parameter(BuiltInParameter.ROOM_HEIGHT);
										if (isParam != null)
										{
											_repository.SetOrCreateCustomField(_sigmaFile, floorSigmaComponent, "Revit_RoomHeight", "Room Height", Calculator.ConvertRevitQuantityToRealQuantity(isParam.AsDouble(), UnitTypeId.Meters).ToString());
										}
									}

									break;
							}
						}
					}

					//if we found it, remove it from deleted list
					if (!buildLibrary && !newDataSource)
					{
						RemoveExternalIdsForElement(result, document, element, externalId);
					}

					count++;
				}

				_sigmaFile.Recalculate = true;
				_sigmaFile.RecalculateSpecified = true;
				if (_config.HideGroupingText)
				{
					// With HideGroupingText, each component name is cut at "; Type Name=",
					// dropping that grouping part and everything after it.
					foreach (ComponentElement c in _repository.GetAllComponentsAsList(_sigmaFile))
					{
						// The name is cut at "; Type Name=". Names without that exact text are
						// left as they are.
						if (c.Name.Value.Contains("; Type Name="))
						{
							int typeNameIndex = c.Name.Value.IndexOf("; Type Name=");
							c.Name.Value = c.Name.Value.Substring(0, typeNameIndex);
						}
					}
				}

				// Sort order must be set on the repository before Save writes the file.
				_repository.SortBy = _config.SortBy;
				_repository.Save(dataProvider, _sigmaFile);
			}
			finally
			{
				// Log writers are closed whether or not the export succeeded.
				if (elementLog != null)
				{
					elementLog.Close();
					elementLog.Dispose();
				}

				if (elementDetailedLog != null)
				{
					elementDetailedLog.Close();
					elementDetailedLog.Dispose();
				}

				if (nonExportedLog != null)
				{
					nonExportedLog.Close();
					nonExportedLog.Dispose();
				}

				if (nonExportedDetailedLog != null)
				{
					nonExportedDetailedLog.Close();
					nonExportedDetailedLog.Dispose();
				}
			}

			return result;
		}

		/// <summary>
		/// Group components are linked through the ids of their grouping values (see
		/// FindOrCreateParentComponent), so those ids are struck as well; e.g. an element on level
		/// id 311 under level grouping also removes "311".
		/// </summary>
		private void RemoveExternalIdsForElement(ExportResult result, Document document, Element element, String externalId)
		{
			foreach (GroupByParameter groupPar in _config.CostBreakdownStructure)
			{
				RevitElementInfo itemInfo = GetElementInfoFromRevitParameter(document, element, groupPar);
				if (itemInfo != null)
				{
					if (result.ExternalIdListOfDeletedComponents.ContainsKey(itemInfo.Id.ToString()))
					{
						result.ExternalIdListOfDeletedComponents.Remove(itemInfo.Id.ToString());
					}
				}
			}
			if (result.ExternalIdListOfDeletedComponents.ContainsKey(externalId))
			{
				result.ExternalIdListOfDeletedComponents.Remove(externalId);
			}
		}

		/// <summary>
		/// Writes the element's Name into the custom field; a null element writes nothing and
		/// leaves any existing value in place.
		/// </summary>
		public void SetOrCreateCustomField(SigmaFileRepository repository, SigmaFile file, ComponentElement component, string customFieldId, string customFieldName, Autodesk.Revit.DB.Element element)
		{
			if (element == null)
			{
				return;
			}

			repository.SetOrCreateCustomField(file, component, customFieldId, customFieldName, element.Name);
		}

		/// <summary>
		/// Looks in the element's own parameters first, then in its type or family symbol.
		/// </summary>
		private Autodesk.Revit.DB.Parameter GetParameter(Element element, ParameterSet elementParamenters, string mapping)
		{
			var param = RevitUtilities.GetParameterByName(elementParamenters, mapping);
			if (param == null)
			{
				param = RevitUtilities.GetParameterFromObjectTypeOrFamilySymbol(element, mapping);
			}

			return param;
		}

		/// <summary>
		/// For each mapping it first tries a real parameter, then the quoted-text, "ID" and
		/// pseudo-name branches; one mapping can trigger more than one of these when a parameter's
		/// name matches a pseudo name. Field ids are "Revit_" plus the parameter name with spaces
		/// as underscores, e.g. "Revit_Base_Offset".
		/// </summary>
		private void SetComponentCustomFields(Element element, ComponentElement component)
		{
			SetExportMappings(element);

			var elementParameters = element.Parameters;
			var familyParameterAlreadyFound = false;
			foreach (KeyValuePair<string, string> mapping in exportMappings)
			{
				//get param value
				var p = GetParameter(element, elementParameters, mapping.Value);
				if (p != null)
				{
					//set float custom field value
					var customFieldDefinitionId = string.Format("Revit_{0}", p.Definition.Name.Replace(" ", "_"));
					var customFieldDefinitionUnit = "";
					if (p.StorageType == StorageType.Double)
					{
						customFieldDefinitionUnit = RevitUtilities.GetFriendlyDisplayUnitTypeName(RevitUtilities.GetDisplayUnitTypeForParameter(p));
						if (_config.UnitTranslations.ContainsKey(customFieldDefinitionUnit))
						{
							customFieldDefinitionUnit = _config.UnitTranslations[customFieldDefinitionUnit];
						}
						customFieldDefinitionUnit = string.Format("({0})", customFieldDefinitionUnit);
					}
					// Numeric parameters get the translated unit appended to the display name,
					// e.g. key "Area" with unit "m²" gives "Area(m²)".
					var customFieldDefinitionName = mapping.Key + (customFieldDefinitionUnit != string.Empty ? customFieldDefinitionUnit : "");
					var customFieldDefinitionValue = GetParameterValue(element, p);
					//first check if the definition exists to avoid extra load
					var customFieldDefinition = _repository.GetCustomFieldDefinition(_sigmaFile, customFieldDefinitionId);
					// An empty value creates no new definition; it is written only when a
					// definition already exists.
					if (customFieldDefinition != null || !string.IsNullOrEmpty(customFieldDefinitionValue))
					{
						//1. Family already was discovered/sent from Revit
						//2. Family is an additional info set from an Object Family
						//3. Family additional info set but without a value
						if (string.Compare(customFieldDefinitionId, "Revit_Family", StringComparison.InvariantCultureIgnoreCase) == 0)
						{
							// The flag stops the Family pseudo mapping from overwriting a real
							// "Family" parameter value, but only for mappings enumerated after it
							// for this element.
							familyParameterAlreadyFound = true;
						}

						//add extra param to library and set value
						if (customFieldDefinition == null)
						{
							customFieldDefinition = _repository.CreateCustomFieldDefinition(_sigmaFile, customFieldDefinitionId);
						}

						customFieldDefinition.DisplayName = customFieldDefinitionName;
						_repository.SetCustomFieldValue(component, customFieldDefinitionId, customFieldDefinitionValue);
					}
				}

				//fixed value with quotes
				if ((mapping.Value.StartsWith("\"") && mapping.Value.EndsWith("\"")))
				{
					//remove quotes
					var fixedText = mapping.Value.Trim().Substring(1, mapping.Value.Trim().Length - 2);
					_repository.SetOrCreateCustomField(_sigmaFile, component, string.Format("Revit_{0}", mapping.Key.Replace(" ", "_")), mapping.Key, fixedText);
				}

				// "ID" is matched case-insensitively and writes the element id.
				if (mapping.Value.ToUpper().Equals("ID"))
				{
					_repository.SetOrCreateCustomField(_sigmaFile, component, "Revit_ElementID", mapping.Key, element.Id.Value.ToString());
				}

				if (mapping.Value.Equals("Level"))
				{
					SetOrCreateCustomField(_repository, _sigmaFile, component, "Revit_Level", mapping.Key, element.Document.GetElement(element.LevelId));
				}

				if (mapping.Value.Equals("ObjectType"))
				{
					var elType = element.Document.GetElement(element.GetTypeId()) as ElementType;
					SetOrCreateCustomField(_repository, _sigmaFile, component, "Revit_ObjectType", mapping.Key, elType);
				}

				if (mapping.Value.Equals("PhaseCreated"))
				{
					SetOrCreateCustomField(_repository, _sigmaFile, component, "Revit_PhaseCreated", mapping.Key, element.Document.GetElement(element.CreatedPhaseId));
				}

				if (mapping.Value.Equals("PhaseDemolished"))
				{
					SetOrCreateCustomField(_repository, _sigmaFile, component, "Revit_PhaseDemolished", mapping.Key, element.Document.GetElement(element.DemolishedPhaseId));
				}

				if (element.Category != null && mapping.Value.Equals("Category"))
				{
					_repository.SetOrCreateCustomField(_sigmaFile, component, "Revit_Category", mapping.Key, element.Category.Name);
				}

				if (mapping.Value.Equals("Direction"))
				{
					var direction = RevitUtilities.GetDirectionForElement(element.Document, element);
					if (direction != RevitUtilities.ElementDirection.Undefined)
					{
						_repository.SetOrCreateCustomField(_sigmaFile, component, "Revit_Direction", mapping.Key, direction.ToString());
					}
				}

				if (familyInstanceParameters.Contains(mapping.Value))
				{
					var instance = element as Autodesk.Revit.DB.FamilyInstance;
					if (instance != null)
					{
						if (mapping.Value.Equals("Family"))
						{
							//see the family cases above, in familyParameterAlreadyFound definition
							if (!familyParameterAlreadyFound)
							{
								_repository.SetOrCreateCustomField(_sigmaFile, component, "Revit_Family", mapping.Key, instance.Name);
							}
						}

						if (mapping.Value.Equals("Room"))
						{
							// Any exception while reading the room is ignored and the field is
							// left unset.
							try
							{
								if (instance.Room != null)
								{
									_repository.SetOrCreateCustomField(_sigmaFile, component, "Revit_Room", mapping.Key, instance.Room.Name);
								}

								var room = element as Autodesk.Revit.DB.Architecture.Room;
								if (room != null)
								{
									_repository.SetOrCreateCustomField(_sigmaFile, component, "Revit_Room", "Revit_Room", room.Name);
								}
							}
							catch
							{
							}
						}

						if (mapping.Value.Equals("FromRoom"))
						{
							try
							{
								if (instance.FromRoom != null)
								{
									_repository.SetOrCreateCustomField(_sigmaFile, component, "Revit_FromRoom", mapping.Key, instance.FromRoom.Name);
								}
							}
							catch
							{
							}
						}

						if (mapping.Value.Equals("ToRoom"))
						{
							try
							{
								if (instance.ToRoom != null)
								{
									_repository.SetOrCreateCustomField(_sigmaFile, component, "Revit_ToRoom", mapping.Key, instance.ToRoom.Name);
								}
							}
							catch
							{
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Runs when an element is merged into an existing component. "ID" appends the new id to
		/// the stored list, e.g. "101" becomes "101, 205". Other fields change only when the
		/// component already has them and the new value is non-empty and differs by ordinal
		/// comparison; they then become "Varies (Multiple instances)". Missing fields are never
		/// added here.
		/// </summary>
		private void UpdateCustomFields(Element element, ComponentElement existingComponent)
		{
			SetExportMappings(element);

			var elementParameters = element.Parameters;
			foreach (KeyValuePair<string, string> mapping in exportMappings)
			{
				//get param value
				var customFieldDefinitionValue = (string)null;
				if (mapping.Value.ToUpper() == "ID")
				{
					customFieldDefinitionValue = element.Id.Value.ToString();
					//special case with an array
					//we remove previous created value and a new one with extra ID
					var idCustomField = existingComponent.CustomFieldValues.Find(cfv => cfv.DefinitionId == "Revit_ElementID");
					if (idCustomField != null)
					{
						idCustomField.Value += string.Format(", {0}", customFieldDefinitionValue);
					}
				}
				else
				{
					var p = GetParameter(element, elementParameters, mapping.Value);
					// Without a matching parameter the id comes from the mapping key, so pseudo
					// mappings are compared only when a parameter with that name exists, and then
					// the value is still null and nothing changes.
					var customFieldDefinitionId = string.Format("Revit_{0}", mapping.Key.Replace(" ", "_"));
					if (p != null)
					{
						customFieldDefinitionValue = GetParameterValue(element, p);
						customFieldDefinitionId = string.Format("Revit_{0}", p.Definition.Name.Replace(" ", "_"));
					}

					// Lookup is by the same "Revit_" id that the definitions are created with.
					var customFieldValue = existingComponent.CustomFieldValues.Find(cfv => cfv.DefinitionId == customFieldDefinitionId);
					if (customFieldValue != null && !string.IsNullOrEmpty(customFieldDefinitionValue))
					{
						//mark different values
						if (string.Compare(customFieldDefinitionValue, customFieldValue.Value) != 0)
						{
							customFieldValue.Value = "Varies (Multiple instances)";
						}
					}
				}
			}
		}

		/// <summary>
		/// Numeric values are converted to their display unit, formatted invariantly, parsed back
		/// and rounded to 2 decimals with Math.Round's default to-even midpoint rule, then
		/// formatted with the current culture, e.g. 3.14159 gives "3.14" or "3,14". Other storage
		/// types use the shared helper.
		/// </summary>
		private static string GetParameterValue(Element element, Autodesk.Revit.DB.Parameter parameter)
		{
			string parameterValueStr;
			if (parameter != null && parameter.StorageType == StorageType.Double)
			{
				parameterValueStr = Calculator.ConvertRevitQuantityToRealQuantity(parameter.AsDouble(), RevitUtilities.GetDisplayUnitTypeForParameter(parameter)).ToString(CultureInfo.InvariantCulture);

				//for floats with enough decimals they can sometimes be shorten to fit fewer decimals to avoid truncation
				double result;
				if (double.TryParse(parameterValueStr, NumberStyles.Any, CultureInfo.InvariantCulture, out result))
				{
					parameterValueStr = Math.Round(result, 2).ToString();
				}
			}
			else
			{
				parameterValueStr = RevitUtilities.GetParameterValue(parameter);
			}
			return parameterValueStr;
		}

		private void SetExportMappings(Element element)
		{
			if (_config.ExportAllParameters)
			{
				var allParams = element.Parameters;

				foreach (Autodesk.Revit.DB.Parameter p in allParams)
				{
					// Skipped are parameters without a definition, element-id parameters and
					// Yes/No parameters. The key is the name with spaces as underscores, the value
					// the name itself; the first element to supply a key fixes it.
					if (p.Definition == null ||
						p.StorageType == StorageType.ElementId ||
						RevitUtilities.IsOfForgeTypeId(p.Definition.GetDataType(), SpecTypeId.Boolean.YesNo))
					{
						continue;
					}

					if (!exportMappings.ContainsKey(p.Definition.Name.Replace(" ", "_")))
					{
						//no repeated names as keys please
						exportMappings.Add(p.Definition.Name.Replace(" ", "_"), p.Definition.Name);
					}
				}

				foreach (var t in standardParameters)
				{
					if (!exportMappings.ContainsKey(t))
					{
						exportMappings.Add(t, t);
					}
				}

				foreach (var t in familyInstanceParameters)
				{
					if (!exportMappings.ContainsKey(t))
					{
						exportMappings.Add(t, t);
					}
				}

				//add own project parameters
				foreach (var t in projectParameters)
				{
					if (!exportMappings.ContainsKey(t))
					{
						exportMappings.Add(t, t);
					}
				}
			}
			else
			{
				if (_config.CustomFieldMappings != null)
				{
					exportMappings = _config.CustomFieldMappings;
				}
			}
		}

		/// <summary>
		/// Walks the cost breakdown levels from the root downward, finding or creating one group
		/// component per level and returning the deepest. New groups have unit "sum" and quantity
		/// 1. Rooms may get one extra per-room level at the end.
		/// </summary>
		private ComponentElement FindOrCreateParentComponent(Document document, Element element, ExternalDataSource dataSource, string numberOfComponent, bool buildLibrary, ExportResult exportResult)
		{
			var parentSigmaComponent = _sigmaFile.RootComponent;
			GroupByParameter groupBy = null;
			for (int i = 0; i < _config.CostBreakdownStructure.Count; i++)
			{
				groupBy = _config.CostBreakdownStructure[i];
				RevitElementInfo itemInfo = GetElementInfoFromRevitParameter(document, element, groupBy);

				// Levels that give no info, such as Undefined, add no component and leave the
				// parent unchanged.
				if (itemInfo is null) continue;

				ComponentSearchResult searchResult;
				switch (groupBy.ParameterType)
				{
					case GroupByParameterType.ContainsNumber:
					case GroupByParameterType.RegEx:
					case GroupByParameterType.RegExAdv:
						searchResult = new ComponentSearchResult();
						searchResult.Component = null;
						searchResult.ParentComponent = parentSigmaComponent;

						// Without a number the element goes to one shared "No ..." group found or
						// created under the current parent.
						if (string.IsNullOrEmpty(numberOfComponent))
						{
							itemInfo.Value = string.Format("No {0}", string.IsNullOrEmpty(_config.ObjectTypeCostReferenceParameter.ToString()) ? "number" : _config.ObjectTypeCostReferenceParameter.ToString());
							itemInfo.Id = 0;
							searchResult.Component = _repository.FindOrCreateComponent(itemInfo.Value, parentSigmaComponent);
						}
						else
						{
							if (groupBy.ParameterType == GroupByParameterType.RegEx)
							{
								// RegEx values are two ';'-separated parts, each wrapped in one
								// delimiter character that Substring strips: a pattern and a name
								// template. Each "$<group name>" in the template, including "$0"
								// for the whole match, is replaced by that group's text; number
								// "2140" with pattern (\d\d) and template "Part $1" gives "Part
								// 21".
								var arrSplit = groupBy.Value.Split(';');
								if (arrSplit.Length == 2)
								{
									var strRegEx = arrSplit[0].Substring(1, arrSplit[0].Length - 2);
									var strCatName = arrSplit[1].Substring(1, arrSplit[1].Length - 2);
									var regExParser = new Regex(strRegEx);
									var match = regExParser.Match(numberOfComponent);
									for (int nGroup = 0; nGroup < match.Groups.Count; nGroup++)
									{
										var groupName = regExParser.GroupNameFromNumber(nGroup);
										strCatName = strCatName.Replace("$" + groupName, match.Groups[nGroup].Value);
									}
									itemInfo.Value = strCatName;
								}
								itemInfo.Id = 0;
								// Searches the whole subtree under the current parent for an
								// exact, case-insensitive number or name match.
								RecursivelyFindComponentByNumberOrText(parentSigmaComponent, itemInfo.Value, true, ref searchResult.Component);
							}
							else if (groupBy.ParameterType == GroupByParameterType.RegExAdv)
							{
								// RegExAdv has three parts: a parameter name (used as written), a
								// pattern and a template. The pattern runs on that parameter's
								// value instead of the component number, and numeric values there
								// include their display unit.
								var arrSplit = groupBy.Value.Split(';');
								if (arrSplit.Length == 3)
								{
									var strRegEx = arrSplit[1].Substring(1, arrSplit[1].Length - 2);
									var strCatName = arrSplit[2].Substring(1, arrSplit[2].Length - 2);

									//get desired param for regex
									var paramGroupBy = new GroupByParameter(GroupByParameterType.NamedParameter);
									paramGroupBy.Value = arrSplit[0];
									numberOfComponent = GetElementInfoFromRevitParameter(document, element, paramGroupBy).Value;
									var regExParser = new Regex(strRegEx);
									var match = regExParser.Match(numberOfComponent);
									for (int nGroup = 0; nGroup < match.Groups.Count; nGroup++)
									{
										var groupName = regExParser.GroupNameFromNumber(nGroup);
										strCatName = strCatName.Replace("$" + groupName, match.Groups[nGroup].Value);
									}
									itemInfo.Value = strCatName;
								}
								itemInfo.Id = 0;
								RecursivelyFindComponentByNumberOrText(parentSigmaComponent, itemInfo.Value, true, ref searchResult.Component);
							}
							else
							{
								// ContainsNumber looks only at direct children: a child matches
								// when the component number contains the child's Number, e.g.
								// "21.10.05" matches Number "21.10", or when the full text equals
								// the child's name.
								itemInfo.Value = numberOfComponent;
								itemInfo.Id = 0;
								//number of component sometimes is a prefix (title block number)
								var component = itemInfo.Value.ToLower();
								if (parentSigmaComponent.Components != null)
								{
									foreach (var c in parentSigmaComponent.Components)
									{
										if (!string.IsNullOrEmpty(c.Number.Value) && component.Contains(c.Number.Value.ToLower()) ||
											//use full text for names to force exactly, prefix, not one of various
											//otherwise double elements are created leading to naming confusion when user wants different nomenclatures
											string.Compare(component, c.Name.Value, StringComparison.InvariantCultureIgnoreCase) == 0)
										{
											searchResult.Component = c;
											break;
										}
									}
								}
							}
						}
						break;
					case GroupByParameterType.FixedText:
						searchResult = new ComponentSearchResult();
						// Fixed text groups are found or created by the repository directly, so
						// this case always has a component.
						searchResult.Component = _repository.FindOrCreateComponent(groupBy.Value, parentSigmaComponent);
						searchResult.ParentComponent = parentSigmaComponent;
						break;
					default:
						if (buildLibrary)
						{
							// Parameter-based levels match by name in library mode; in project
							// mode they match by the grouping id first, then by name.
							searchResult = _repository.FindComponentByNameRecusively(parentSigmaComponent, itemInfo.Value) ?? new ComponentSearchResult();
						}
						else
						{
							searchResult = _repository.FindComponentByExternalId(dataSource.Id, itemInfo.Id.ToString(), parentSigmaComponent);
							if (searchResult.Component == null)
							{	//Sigma Desktop sends the element name too as external id. This search is here to provide backwards compatibility.
								searchResult = _repository.FindComponentByNameRecusively(parentSigmaComponent, itemInfo.Value) ?? new ComponentSearchResult();
							}
						}
						break;
				}

				// Only parameter-based groups in project mode get the grouping id linked, which is
				// what RemoveExternalIdsForElement strikes later.
				if (searchResult.Component == null)
				{
					//add to sigma file
					parentSigmaComponent = _repository.CreateComponent(parentSigmaComponent);
					parentSigmaComponent.Name.Value = itemInfo.Value;
					parentSigmaComponent.Unit = "sum";
					parentSigmaComponent.SetQuantity(1);

					//do not include column grouping custom fields in library since they have no value as they group different
					//cells from a row
					if (!buildLibrary &&
						(groupBy.ParameterType != GroupByParameterType.FixedText &&
						groupBy.ParameterType != GroupByParameterType.ContainsNumber &&
						groupBy.ParameterType != GroupByParameterType.RegEx &&
						groupBy.ParameterType != GroupByParameterType.RegExAdv) &&
						!buildLibrary)
					{
						parentSigmaComponent.ExternalData.Add(new ExternalDataElementItem(dataSource.Id, itemInfo.Id.ToString()));
					}
				}
				else
				{
					parentSigmaComponent = searchResult.Component;
					//Sigma Desktop may send us regex results with an existent name, so number is filled with blank text and then search example is in name
					//this forces number to be filled also
					if (groupBy.ParameterType == GroupByParameterType.RegEx || groupBy.ParameterType == GroupByParameterType.RegExAdv)
					{
						if (string.IsNullOrEmpty(parentSigmaComponent.Number.Value))
						{
							parentSigmaComponent.Number.Value = parentSigmaComponent.Name.Value;
						}
					}
				}
			}

			//force one last room object to be separated from other rooms for better measurement rules filtering
			if (element as Autodesk.Revit.DB.Architecture.Room != null)
			{
				if (groupBy == null || (groupBy.ParameterType != GroupByParameterType.ContainsNumber &&
				    groupBy.ParameterType != GroupByParameterType.FixedText &&
					groupBy.ParameterType != GroupByParameterType.RegEx &&
				    groupBy.ParameterType != GroupByParameterType.RegExAdv))
				{
					//special case where "Type" parameter values might be out of sync and don't generate unique external IDs
					var newExternalId = string.Format("Room_{0}", (int)element.Id.Value);
					var searchResult = _repository.FindComponentByExternalId(dataSource, newExternalId, _sigmaFile);

					if (searchResult.Component != null)
					{
						RemoveExternalIdsForElement(exportResult, document, element, newExternalId);
						parentSigmaComponent = searchResult.Component;
					}
					else
					{
						parentSigmaComponent = _repository.CreateComponent(parentSigmaComponent);
						parentSigmaComponent.Name.Value = element.Name;
						parentSigmaComponent.Unit = "sum";
						parentSigmaComponent.SetQuantity(1);

						if (!buildLibrary)
						{
							parentSigmaComponent.ExternalData.Add(new ExternalDataElementItem(dataSource.Id, newExternalId));
						}
					}
				}
			}

			return parentSigmaComponent;
		}

		/// <summary>
		/// Evaluates each parameter grouping of the object type and returns "; Name=Group;
		/// Name2=Group; ", which Export appends to the component name. Intervals are tested in list
		/// order and the first match wins; "$" keeps the actual value; no match gives "No match".
		/// The same text without its leading "; " is stored as a custom field.
		/// </summary>
		private string FindOrCreateParentComponent(Document document, Element element, ComponentElement component, ExportObjectType objectType)
		{
			var additionalDescription = "; ";
			for (var i = 0; i < objectType.ParameterGroupings.Count; i++)
			{
				//if parameters were user selected, this collection must be ordered since they're user-generated to group elements  
				var targetParameter = objectType.ParameterGroupings[i].Item1;
				// No display unit is appended, so numeric values can be parsed below.
				RevitElementInfo itemInfo = GetElementInfoFromRevitParameter(document, element, new GroupByParameter(targetParameter.Definition.Name), false);
				var intervalMatched = "";
				var paramName = "";
				int? bestCase = null;
				//ordered list type guarantees ranges will work as desired (example: a parameter value is less than first interval value but larger than all others)
				for (var j = 0; j < objectType.ParameterGroupings[i].Item2.Count; j++)
				{
					var intervalValue = objectType.ParameterGroupings[i].Item2[j];
					paramName = objectType.ParameterGroupings[i].Item1.Definition.Name;

					if (targetParameter.Definition.Name.Equals("Type Name", StringComparison.CurrentCultureIgnoreCase))
					{
						var et = element.Document.GetElement(element.GetTypeId()) as ElementType;
						var typeName = et == null ? "" : et.Name;
						// "*" patterns use wildcard matching, "$" matches any type name, anything
						// else needs exact equality.
						var bMatch = intervalValue.Contains('*') ? WildcardMatch.EqualsWildcard(typeName, intervalValue, true) : intervalValue.Equals("$") || typeName.Equals(intervalValue);
						intervalMatched = typeName;
						if (bMatch)
						{
							bestCase = j;
							break;
						}
					}
					else if (targetParameter.Definition.Name.Equals("Family Name", StringComparison.CurrentCultureIgnoreCase))
					{
						try
						{
							// The cast throws for elements that are not family instances, and the
							// catch then matches against the category name instead.
							var familyInstance = (FamilyInstance)element;
							if (familyInstance?.Symbol?.Family == null) continue;

							var bMatch = intervalValue.Contains('*') ? WildcardMatch.EqualsWildcard(familyInstance.Symbol.Family.Name, intervalValue, true) : intervalValue.Equals("$") || familyInstance.Symbol.Family.Name.Equals(intervalValue);
							intervalMatched = familyInstance.Symbol.Family.Name;
							if (bMatch)
							{
								bestCase = j;
								break;
							}
						}
						catch (Exception e)
						{
							var bMatch = intervalValue.Contains('*') ? WildcardMatch.EqualsWildcard(element.Category.Name, intervalValue, true) : intervalValue.Equals("$") || element.Category.Name.Equals(intervalValue);
							intervalMatched = element.Category.Name;
							if (bMatch)
							{
								bestCase = j;
								break;
							}
						}
					}
					else
					{
						var dataType = targetParameter.Definition.GetDataType();
						if (RevitUtilities.IsOfForgeTypeNumberLike(dataType))
						{
							// float.TryParse uses the current culture, while the value was rounded
							// and formatted with the current culture, so both use the same decimal
							// separator. A placeholder for a missing value matches no interval.
							float paramValue;
							if (!float.TryParse(itemInfo.Value, out paramValue)) continue;
							if (intervalValue.Equals("*"))
							{
								bestCase = j;
								break;
							}
							else if (intervalValue.Equals("$"))
							{
								intervalMatched = paramValue.ToString();
								bestCase = j;
								break;
							}
							else
							{
								// The separator is the first of "-", "<=", ">=", "<", ">" that
								// occurs exactly once. "10-20" matches 10 to 20 inclusive and
								// "*-20" anything up to 20. A string with no such separator
								// matches nothing.
								var separator = "";
								var separators = new List<string>();
								separators.Add("-");
								separators.Add("<=");
								separators.Add(">=");
								separators.Add("<");
								separators.Add(">");

								//value separator should only exist once, otherwise a "-" might exist along ">" field
								foreach (var sep in separators)
								{
									var regEx = new Regex(Regex.Escape(sep));
									if (regEx.Matches(intervalValue).Count == 1)
									{
										separator = sep;
										break;
									}
								}
								var arr = intervalValue.Split(new string[] { separator }, StringSplitOptions.None);
								var bMatch = false;
								switch (separator)
								{
									case "-":
									case "<=":
										var value = arr[0];
										var value2 = arr[1];
										if (value.Equals("*"))
										{
											bMatch = paramValue <= float.Parse(value2);
										}
										else if (value2.Equals("*"))
										{
											bMatch = paramValue >= float.Parse(value);
										}
										else if (paramValue <= float.Parse(value2) && paramValue >= float.Parse(value))
										{
											bMatch = true;
										}
										break;
									case ">=":
										value = arr[1];
										value2 = arr[0];
										if (value.Equals("*"))
										{
											bMatch = paramValue >= float.Parse(value2);
										}
										else if (value2.Equals("*"))
										{
											bMatch = paramValue <= float.Parse(value);
										}
										else if (paramValue >= float.Parse(value2) && paramValue <= float.Parse(value))
										{
											bMatch = true;
										}
										break;
									case "<":
										value = arr[0];
										value2 = arr[1];
										if (value.Equals("*"))
										{
											bMatch = paramValue < float.Parse(value2);
										}
										else if (value2.Equals("*"))
										{
											bMatch = paramValue > float.Parse(value);
										}
										else if (paramValue < float.Parse(value2) && paramValue > float.Parse(value))
										{
											bMatch = true;
										}
										break;
									case ">":
										value = arr[1];
										value2 = arr[0];
										if (value.Equals("*"))
										{
											bMatch = paramValue > float.Parse(value2);
										}
										else if (value2.Equals("*"))
										{
											bMatch = paramValue < float.Parse(value);
										}
										else if (paramValue > float.Parse(value2) && paramValue < float.Parse(value))
										{
											bMatch = true;
										}
										break;
								}

								if (bMatch)
								{
									bestCase = j;
									break;
								}
							}
						}
						else if (RevitUtilities.IsOfForgeTypeTextLike(dataType))
						{
							if (intervalValue.Equals("$"))
							{
								intervalMatched = itemInfo.Value;
								bestCase = j;
								break;
							}
							else
							{
								// Text intervals: wildcard match with "*", otherwise exact
								// case-sensitive equality.
								var bMatch = intervalValue.Contains('*') ? WildcardMatch.EqualsWildcard(itemInfo.Value, intervalValue, true) : itemInfo.Value.Equals(intervalValue);
								if (bMatch)
								{
									bestCase = j;
									break;
								}
							}
						}
					}
				}

				//place element in catch-all interval since no match was found, but parameter was specified
				var groupValue = bestCase.HasValue ? objectType.ParameterGroupings[i].Item2[bestCase.Value] : "No match";
				//take last value of best match case (always exists, even if there's only one element in array)
				groupValue = groupValue.Equals("$") ? intervalMatched : groupValue;

				var keto = string.IsNullOrEmpty(paramName) ? objectType.ParameterGroupings[i].Item1.Definition.Name : paramName;
				additionalDescription = additionalDescription + keto + "=" + groupValue + "; ";
			}

			additionalDescription.Trim().TrimEnd(';');
			// E.g. Width grouped by "0-100" returns "; Width=0-100; " and stores "Width=0-100; ".
			_repository.SetOrCreateCustomField(_sigmaFile, component, "Revit_Grouping_Interval_Match", "Revit_GroupMatch", additionalDescription.Substring(2));
			return additionalDescription;
		}

		/// <summary>
		/// Checks all direct children before descending, so a match one level down beats deeper
		/// ones. Whole-text mode compares number or name exactly, case-insensitively; the other
		/// mode accepts a number contained in the search text.
		/// </summary>
		private void RecursivelyFindComponentByNumberOrText(ComponentElement parentComponent, string searchFor, bool matchWholeText, ref ComponentElement foundComponent)
		{
			//bottom parameter has no components, so the one above is allowed to have null for operations
			if (parentComponent == null || parentComponent.Components == null)
			{
				return;
			}

			foreach (var component in parentComponent.Components)
			{
				if (matchWholeText)
				{
					if (string.Compare(component.Number.Value, searchFor, StringComparison.InvariantCultureIgnoreCase) == 0 ||
						string.Compare(component.Name.Value, searchFor, StringComparison.InvariantCultureIgnoreCase) == 0)
					{
						foundComponent = component;
						return;
					}
				}
				else
				{
					var comparison = searchFor.ToLower();
					if (!string.IsNullOrEmpty(component.Number.Value) && comparison.Contains(component.Number.Value.ToLower()) ||
						//see above comment about external id and (do no use contains) do not use contains also here
						string.Compare(comparison, component.Name.Value, StringComparison.InvariantCultureIgnoreCase) == 0)
					{
						foundComponent = component;
						return;
					}
				}
			}

			foreach (var component in parentComponent.Components)
			{
				RecursivelyFindComponentByNumberOrText(component, searchFor, matchWholeText, ref foundComponent);
			}
		}

		/// <summary>
		/// Depth-first over the tree; the first component holding an id is the one recorded, with
		/// its name for reporting.
		/// </summary>
		private static void FillListOfExternalIds(Dictionary<string, ExportResult.DeletedComponent> listOfExternalIds, string dataSourceId, ComponentElement sourceComponent)
		{
			foreach (var tmp in sourceComponent.ExternalData)
			{
				if (tmp.DataSourceId == dataSourceId && !listOfExternalIds.ContainsKey(tmp.ExternalId))
				{
					listOfExternalIds.Add(tmp.ExternalId, new ExportResult.DeletedComponent(tmp.DataSourceId, tmp.ExternalId, sourceComponent.Name.Value));
				}
			}

			foreach (var tmp in sourceComponent.Components)
			{
				FillListOfExternalIds(listOfExternalIds, dataSourceId, tmp);
			}
		}

		/// <summary>
		/// Maps one grouping level to an id and display text for the element. Missing values become
		/// placeholders such as "(No Level)" whose id is the string's hash code, which .NET does
		/// not guarantee to be stable across processes; the name fallback in
		/// FindOrCreateParentComponent finds such groups by text.
		/// </summary>
		private RevitElementInfo GetElementInfoFromRevitParameter(Document document, Element element, GroupByParameter configParameter, bool includeDisplayUnit = true)
		{
			switch (configParameter.ParameterType)
			{
				case GroupByParameterType.Undefined:
					return null;
				case GroupByParameterType.Level:
					var levelCategoryName = LabelUtils.GetLabelFor(BuiltInCategory.OST_Stairs);
					// Stairs are grouped by their base level parameter, found by its localized
					// label, instead of by LevelId.
					if (string.Compare(element.Category.Name, levelCategoryName, StringComparison.InvariantCultureIgnoreCase) == 0)
					{
						var levelParameterName = LabelUtils.GetLabelFor(BuiltInParameter.STAIRS_BASE_LEVEL);
						var levelParameter = RevitUtilities.GetParameterByName(element, levelParameterName);
						if (levelParameter == null)
						{
							var noLevelValueText = "(No Level)";
							return new RevitElementInfo(noLevelValueText.GetHashCode(), noLevelValueText);
						}

						var levelElementId = levelParameter.AsElementId();
						var levelElement = document.GetElement(levelElementId) as Level;
						if (levelElement == null)
						{
							var noLevelValueText = "(No Level)";
							return new RevitElementInfo(noLevelValueText.GetHashCode(), noLevelValueText);
						}

						return new RevitElementInfo((int)levelElement.Id.Value, levelElement.Name);
					}

					// A LevelId value of -1 is the invalid id.
					if (element.LevelId == null || element.LevelId.Value == -1)
					{
						var noLevelValueText = "(No Level)";
						return new RevitElementInfo(noLevelValueText.GetHashCode(), noLevelValueText);
					}

					return new RevitElementInfo((int)element.LevelId.Value, element.Document.GetElement(element.LevelId).Name);
				case GroupByParameterType.Category:
					if (element.Category == null)
					{
						var noCatValueText = "(No Category)";
						return new RevitElementInfo(noCatValueText.GetHashCode(), noCatValueText);
					}
					return new RevitElementInfo((int)element.Category.Id.Value, element.Category.Name);
				case GroupByParameterType.Group:
					if (element.GroupId == null || element.GroupId == ElementId.InvalidElementId)
					{
						var noGroup = "(No Group)";
						return new RevitElementInfo(noGroup.GetHashCode(), noGroup);
					}
					return new RevitElementInfo((int)element.GroupId.Value, element.Document.GetElement(element.GroupId).Name);
				case GroupByParameterType.ObjectType:
					var elType = element.Document.GetElement(element.GetTypeId()) as ElementType;
					if (elType == null)
					{
						var noObjType = "(No ObjectType)";
						return new RevitElementInfo(noObjType.GetHashCode(), noObjType);
					}

					return new RevitElementInfo((int)elType.Id.Value, elType.Name);
				case GroupByParameterType.PhaseCreated:
					if (element.CreatedPhaseId == null || element.CreatedPhaseId == ElementId.InvalidElementId)
					{
						var noPhaseText = "(No PhaseCreated)";
						return new RevitElementInfo(noPhaseText.GetHashCode(), noPhaseText);
					}

					return new RevitElementInfo((int)element.CreatedPhaseId.Value, element.Document.GetElement(element.CreatedPhaseId).Name);
				case GroupByParameterType.PhaseDemolished:
					if (element.DemolishedPhaseId == null || element.DemolishedPhaseId == ElementId.InvalidElementId)
					{
						var noDemolishText = "(No PhaseDemolished)";
						return new RevitElementInfo(noDemolishText.GetHashCode(), noDemolishText);
					}

					return new RevitElementInfo((int)element.DemolishedPhaseId.Value, element.Document.GetElement(element.DemolishedPhaseId).Name);
				case GroupByParameterType.Family:
					var instance = element as Autodesk.Revit.DB.FamilyInstance;
					if (instance == null || instance.Symbol == null || instance.Symbol.Family == null)
					{
						var noFamilyText = "(No Family)";
						return new RevitElementInfo(noFamilyText.GetHashCode(), noFamilyText);
					}

					return new RevitElementInfo((int)instance.Symbol.Family.Id.Value, instance.Symbol.Family.Name);
				case GroupByParameterType.NamedParameter:
					var parameterName = configParameter.Value;
					// The element's own parameter wins over the type's. Numeric values may carry
					// the translated unit, e.g. "2.5 m", and an empty value becomes "(No <name>)".
					var parameter = RevitUtilities.GetParameterByName(element.Parameters, parameterName);
					if (parameter == null) //check ObjectType parameter (value goes to Group, instead of Object Type)
					{
						var type = element.Document.GetElement(element.GetTypeId()) as ElementType;
						if (type == null) //Family does not exist, e.g. Wall element in Revit 2014
						{
							var noFamilyText = string.Format("(No {0})", parameterName);
							return new RevitElementInfo(noFamilyText.GetHashCode(), noFamilyText);
						}

						parameter = RevitUtilities.GetParameterByName(type.Parameters, parameterName);
						if (parameter == null)
						{
							var noFamilyText = string.Format("(No {0})", parameterName);
							return new RevitElementInfo(noFamilyText.GetHashCode(), noFamilyText);
						}
					}

					var parameterValue = (string)null;
					parameterValue = GetParameterValue(element, parameter);

					if (parameter.StorageType == StorageType.Double)
					{
						var unit = RevitUtilities.GetFriendlyDisplayUnitTypeName(RevitUtilities.GetDisplayUnitTypeForParameter(parameter));
						if (_config.UnitTranslations.ContainsKey(unit))
						{
							unit = _config.UnitTranslations[unit];
						}

						parameterValue = includeDisplayUnit ? string.Format("{0} {1}", parameterValue, unit) : string.Format("{0}", parameterValue);
					}
					if (string.IsNullOrEmpty(parameterValue))
					{
						parameterValue = string.Format("(No {0})", parameterName);
					}

					return new RevitElementInfo(parameterValue.GetHashCode(), parameterValue);
				case GroupByParameterType.FixedText:
					// Strips at most one quote from each end, then trims, e.g. " \"Site\" " gives
					// "Site".
					var text = configParameter.Value.Trim();
					if (text.StartsWith("\""))
					{
						text = text.Substring(1, text.Length - 1);
					}
					if (text.EndsWith("\""))
					{
						text = text.Substring(0, text.Length - 1);
					}

					text = text.Trim();
					return new RevitElementInfo(text.GetHashCode(), text);
				case GroupByParameterType.ContainsNumber:
				case GroupByParameterType.RegEx:
				case GroupByParameterType.RegExAdv:
					//no type info, specify to get same hashcode on all
					return new RevitElementInfo(0, null);
				default:
					return null;
			}
		}

		/// <summary>
		/// Loads the file anew, replacing _sigmaFile, removes each listed component from its parent
		/// and saves. Ids that are not found, or that sit on a component without a parent, are left
		/// alone.
		/// </summary>
		internal void DeleteComponentsFromSigmaFile(Dictionary<string, ExportResult.DeletedComponent> deletedComponents, string sigmaFileName)
		{
			var dataProvider = new XmlFileDataProvider(sigmaFileName);
			_sigmaFile = _repository.Load(dataProvider);

			foreach (var deletedComponent in deletedComponents.Values)
			{
				var searchResult = _repository.FindComponentByExternalId(deletedComponent.DataSourceId, deletedComponent.ExternalId, _sigmaFile);
				if (searchResult != null && searchResult.ParentComponent != null)
				{
					searchResult.ParentComponent.Components.Remove(searchResult.Component);
				}
			}

			_repository.Save(dataProvider, _sigmaFile);
		}
	}
}
