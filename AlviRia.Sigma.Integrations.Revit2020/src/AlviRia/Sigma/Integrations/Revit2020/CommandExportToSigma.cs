/*
 * Exports the active Revit document to a Sigma project file, optionally builds a project library
 * file and a DWFX of the active view, and then opens the results in Sigma. Execute runs
 * internalExecute with no configuration, so the settings come from the document's extensible
 * storage. liveExecute passes a configuration and a window name and returns the projects that were
 * opened. internalExecute turns type coding off, closes or rejects locked files, runs each export
 * in its own Revit transaction, then opens the projects and may update them from the type coding
 * libraries. The opened projects are kept in the two fields so liveExecute can read them once the
 * call returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Xml.Serialization;
using AlviRia.Sigma.Integrations.Revit2026;
using AlviRia.Sigma.Connector;
using AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration;
using Sigma;

namespace AlviRia.Sigma.Integrations.Revit2026
{
    /// <summary>
    /// Manual transaction mode is needed because the command starts and commits its own
    /// transactions around each export.
    /// </summary>
    [TransactionAttribute(TransactionMode.Manual), RegenerationAttribute(RegenerationOption.Manual)]
    class CommandExportToSigma : IExternalCommand
    {
        /// <summary>
        /// Filled by internalExecute when it opens the exported Sigma file, and returned by
        /// liveExecute. It keeps its value across calls on the same instance.
        /// </summary>
        ISigmaProject sigmaProject = null;
        /// <summary>
        /// Filled only when a library build was requested and a library file name is set. Otherwise
        /// it stays null or keeps the value from an earlier call.
        /// </summary>
        ISigmaProject projectLibrary = null;
        public Autodesk.Revit.UI.Result Execute(Autodesk.Revit.UI.ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {

            // A null configuration makes internalExecute load its settings from extensible storage
            // and skip Sigma Live. The "update" window keeps an existing Sigma file instead of
            // deleting it.
            return internalExecute(commandData, ref message, elements, null, false, "update");
        }

        /// <summary>
        /// Returns the opened Sigma project and sets refLibrary only when internalExecute reports
        /// Succeeded. The early exit that asks the user to save the Sigma file also reports
        /// Succeeded but opens nothing, so the fields then return their earlier values (null on a
        /// new instance). refLibrary is left untouched on failure.
        /// </summary>
        public ISigmaProject liveExecute(Autodesk.Revit.UI.ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements, ExportConfiguration.ExportConfiguration config,bool buildLibrary, ref ISigmaProject refLibrary, string window) 
        {
            Autodesk.Revit.UI.Result result = internalExecute(commandData, ref message, elements, config, buildLibrary, window);
            
            if (result == Autodesk.Revit.UI.Result.Succeeded)
            {
                refLibrary = projectLibrary;
                return sigmaProject;
            }
            else
                return null;
        }

        private Autodesk.Revit.UI.Result internalExecute(Autodesk.Revit.UI.ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements, ExportConfiguration.ExportConfiguration config, bool buildLibrary, string window)
        {
             try
            {
                // Type coding stays off for the whole command. Both normal exits call
                // EnableTypeCoding again.
                RevitUtilities.DisableTypeCoding(commandData.Application);

                Autodesk.Revit.DB.Document doc = commandData.Application.ActiveUIDocument.Document;
                RevitUtilities.DoStuff(doc.PathName);
                Guid revitModelGuid = Guid.Empty;
                // Fills revitModelGuid by reference. The same Guid is then passed by reference to
                // each exporter, so a value set during the model export carries over into the
                // library export.
                SigmaExtensibleStorage es = SigmaRevitToolsApplication.ExtensibleStorage(ref revitModelGuid, doc);
                
                // A null configuration marks the automatic path. It loads stored settings, skips
                // Sigma Live, and opens the Sigma file even when the operation was not started.
                bool autoConfiguration = config == null;

                if (autoConfiguration)
                {
                    config = new ExportConfiguration.ExportConfiguration();
                    es.LoadConfig(config);
                }
                
                // The Sigma file defaults to the document path with a .sig extension, so
                // "tower.rvt" becomes "tower.sig". An unsaved document has an empty PathName and
                // gets no default.
                if (!string.IsNullOrEmpty(doc.PathName) && string.IsNullOrWhiteSpace(config.SigmaFileName)) config.SigmaFileName = Path.ChangeExtension(doc.PathName, ".sig");
                bool startOperation = true;

                // Only a file that Sigma reports as mtProject counts as existing. This also
                // decides which extension is swapped for .dwfx further down.
                bool sigmaFileExists = SigmaRevitToolsApplication.Sigma.ProjectType(config.SigmaFileName) == SigmaConnectorProjectType.mtProject;

                // When the caller supplies a configuration and the project already exists, the
                // user is told to save in Sigma. The command then stops after turning type coding
                // back on.
                if (!autoConfiguration && sigmaFileExists) 
                {
                    System.Windows.Forms.MessageBox.Show(
                    "Please save your Sigma file to Connect to 5D Model.",
                    "Sigma Revit Integration",
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Exclamation);
                    RevitUtilities.EnableTypeCoding(commandData.Application);
                    return Autodesk.Revit.UI.Result.Succeeded;

                }
                TristateBool updateFromLibrary = es.UpdateFromLibrary;
                // Updating from the library is turned off whenever the feature is unsupported or
                // no type coding library is selected. In that case the user is never asked.
                if (!SigmaRevitToolsApplication.SupportedFeatures.UpdateFromLibrary || !es.TypeCodingLibs.AnySelected)
                {
                    updateFromLibrary = TristateBool.False;
                }

                // Close the file if an operation would require it.
                string dwfFileName = string.Empty;

                if (ImportExportFormUtils.IsFileLocked(config.SigmaFileName))
                {
                    // CloseProject shows its own error and returns false if the open project
                    // cannot be saved and removed. A false result blocks the export.
                    startOperation = CloseProject(config.SigmaFileName, config.UpdateSigmaFile);
                }

                if (buildLibrary && !string.IsNullOrEmpty(config.LibraryFileName) && ImportExportFormUtils.IsFileLocked(config.LibraryFileName))
                {
                    // CloseProject runs before the && test, so the library file is still closed
                    // even if closing the Sigma file failed.
                    startOperation = CloseProject(config.LibraryFileName, false) && startOperation;
                }

                if (config.ExportDWF) 
                {
                    if (sigmaFileExists)
                    {
                        // Replaces the ".sig" text with ".dwfx", so "tower.sig" becomes
                        // "tower.dwfx". The other branch replaces ".sit" instead.
                        dwfFileName = config.SigmaFileName.Replace(".sig", ".dwfx");
                    }
                    else
                    {
                        dwfFileName = config.SigmaFileName.Replace(".sit", ".dwfx");
                    }

       
                    // A locked DWF file stops the whole operation, not just the DWF step.
                    if (ImportExportFormUtils.IsFileLocked(dwfFileName))
                    {
                        startOperation = false;
                        System.Windows.Forms.MessageBox.Show(string.Format("The DWF file, \"{0}\", is locked. Please verify that it isn't opened in another program.", dwfFileName),
                            "Sigma Revit Integration",
                            System.Windows.Forms.MessageBoxButtons.OK,
                            System.Windows.Forms.MessageBoxIcon.Error);
                    }
                }

                if (!autoConfiguration && startOperation && sigmaFileExists)
                {
                    startOperation = false;
                    System.Windows.Forms.MessageBox.Show(
                        "Please save the project in Sigma before attempting to do a refresh!",
                        "Sigma Revit Integration",
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Warning);
                }

                // Outside the "update" window, an existing Sigma file and its DWF file are deleted
                // so the export writes them fresh. In the update window only the DWF file is
                // removed, and the Sigma file stays for the exporter.
                if (startOperation && System.IO.File.Exists(config.SigmaFileName) && window != "update")
                {
                    System.IO.File.Delete(config.SigmaFileName);
                    if (config.ExportDWF && !string.IsNullOrEmpty(dwfFileName) && System.IO.File.Exists(dwfFileName))
                        System.IO.File.Delete(dwfFileName);

                }
				else if (startOperation && System.IO.File.Exists(config.SigmaFileName) && window == "update")
                {               
                    if (startOperation && config.ExportDWF && !string.IsNullOrEmpty(dwfFileName) && System.IO.File.Exists(dwfFileName)) 
                        System.IO.File.Delete(dwfFileName);
                }

                if (startOperation)
                {
                    // Export the model to the Sigma file.
                    Transaction trans = new Transaction(doc, "Export to Sigma");
                    // The model export runs in its own transaction. On any exception it is rolled
                    // back and the exception is rethrown to the outer handler, which builds the
                    // command result.
                    trans.Start();

                    try
                    {
                        SigmaFileExporter exporter = new SigmaFileExporter(config, false);

                        using (ProgressBarForm progress = new ProgressBarForm("Preparing send to Sigma..."))
                        {
                            // The progress form is closed before the deleted-components dialog
                            // opens, so only one of them is shown at a time.
                            ExportResult exportResult = exporter.Export(ref revitModelGuid, commandData, progress);
                            progress.Close();

                            //Deleted Components form
                            if (exportResult.ExternalIdListOfDeletedComponents.Count > 0)
                            {
                                using (DeletedComponentsForm deletedComponentsForm = new DeletedComponentsForm(exportResult.ExternalIdListOfDeletedComponents))
                                {
                                    // The dialog receives the list and can update it before the
                                    // components it names are removed from the Sigma file. Any
                                    // result other than OK leaves the exported file as written.
                                    if (deletedComponentsForm.ShowDialog() == DialogResult.OK)
                                    {
                                        deletedComponentsForm.UpdateListOfDeletedComponents(exportResult.ExternalIdListOfDeletedComponents);
                                        exporter.DeleteComponentsFromSigmaFile(exportResult.ExternalIdListOfDeletedComponents, config.SigmaFileName);
                                    }
                                }
                            }
                        }

                        trans.Commit();
                    }
                    catch (Exception)
                    {
                        trans.RollBack();
                        throw;
                    }

                    // Export the configurations to the Library file.
                    if (buildLibrary && !string.IsNullOrEmpty(config.LibraryFileName))
                    {
                        if (File.Exists(config.LibraryFileName))
                        {
                            // Any previous library file is deleted so that the library is rebuilt
                            // from scratch.
                            File.Delete(config.LibraryFileName);
                        }

                        Transaction trans2 = new Transaction(doc, "Build of Project Library");
                        trans2.Start();
                        try
                        {
                            // Unlike the model export, the exporter is constructed with true here.
                            var exporter = new SigmaFileExporter(config, true);

                            using (ProgressBarForm progress = new ProgressBarForm("Preparing build of Project Library..."))
                            {
                                ExportResult exportResult = exporter.Export(ref revitModelGuid, commandData, progress);
                                progress.Close();
                            }

                            trans2.Commit();
                        }
                        catch (Exception)
                        {
                            trans2.RollBack();
                            throw;
                        }
                    }

                    //Create DWF
                    if (config.ExportDWF)
                    {
                        // DWF export covers only the active view. A view that cannot be printed
                        // produces a message, and no file is written.
                        if (doc.ActiveView.CanBePrinted && !string.IsNullOrEmpty(dwfFileName)) 
                        {
                            Transaction transExportDWF = new Transaction(doc, "Export to DWF");
                            transExportDWF.Start();

                            try
                            {
                                ViewSet viewsToExport = new ViewSet();
                                viewsToExport.Insert(doc.ActiveView);
                                
                                DWFXExportOptions dwfxOptions = new DWFXExportOptions()
                                {
                                    ExportObjectData = true
                                };
                                
                                // Document.Export takes the folder and the file name as separate
                                // arguments, so the full DWF path is split here.
                                string dwfFile = Path.GetFileName(dwfFileName);
                                string path = Path.GetDirectoryName(dwfFileName);
                                
                                bool success = doc.Export(path, dwfFile, viewsToExport, dwfxOptions);

                                transExportDWF.Commit();
                            }
                            catch (Exception)
                            {
                                transExportDWF.RollBack();
                                throw;
                            }
                        }
                        else
                            System.Windows.Forms.MessageBox.Show("DWF file not created. The current View does not support it.",
                            "Sigma Revit Integration",
                            System.Windows.Forms.MessageBoxButtons.OK,
                            System.Windows.Forms.MessageBoxIcon.Asterisk);
                    } //End DWF


                }

                // Open the file just generated and do the extra procedures.
                if (autoConfiguration || startOperation)
                {
                    // Open Library file
                    if (buildLibrary && !string.IsNullOrEmpty(config.LibraryFileName))
                    {
                        // The library project is opened before the Sigma project. It is only
                        // opened when a library build was requested and a file name is set.
                        projectLibrary = SigmaRevitToolsApplication.Sigma.OpenProject(config.LibraryFileName);
                    }

                    sigmaProject = SigmaRevitToolsApplication.Sigma.OpenProject(config.SigmaFileName);

                    // Sigma Live
                    if (!autoConfiguration)
                    {
                        AlviRia.Sigma.Integrations.Revit2026.SigmaLive.SigmaLiveCommand sigmaLive = new SigmaLive.SigmaLiveCommand();
                        // Sigma Live receives both projects. projectLibrary may be null when no
                        // library was built.
                        sigmaLive.Execute(commandData, ref message, elements, sigmaProject, projectLibrary);
                    }

                    // Check with the user about updating from the library.
                    if (updateFromLibrary == TristateBool.Undefined)
                    {
                        // Cancel leaves the choice undefined and does not store it, so the user is
                        // asked again next time. Yes or No is saved to extensible storage and the
                        // question is not asked again.
                        var answer = System.Windows.Forms.MessageBox.Show("Do you want to update the project from the Type Coding Library",
                            "Sigma Revit Integration",
                            System.Windows.Forms.MessageBoxButtons.YesNoCancel,
                            System.Windows.Forms.MessageBoxIcon.Question);

                        if (answer != System.Windows.Forms.DialogResult.Cancel)
                        {
                            if (answer == System.Windows.Forms.DialogResult.Yes)
                            {
                                updateFromLibrary = TristateBool.True;
                            }
                            else
                            {
                                updateFromLibrary = TristateBool.False;
                            }

                            es.UpdateFromLibrary = updateFromLibrary;
                        }
                    }

                    // Update project from library.
                    if (updateFromLibrary == TristateBool.True)
                    {
                        using (ProgressBarForm progress2 = new ProgressBarForm("Updating project from Type Coding libraries..."))
                        {
                            // The bar advances once for each library. Libraries that are not
                            // marked UpdateAfterExport still count toward the maximum.
                            progress2.Maximum = es.TypeCodingLibs.Count;
                            foreach (KeyValuePair<string, TypeCodingLib> keyValuePair in es.TypeCodingLibs.Collection)
                            {
                                progress2.IncrementValue();
                                if (keyValuePair.Value.UpdateAfterExport)
                                {
                                    // The updater configuration combines the library file name,
                                    // its link field and the running Sigma version. It is applied
                                    // to the freshly opened project.
                                    string udpCfg = RevitUtilities.BuildComponentUpdaterConfig(keyValuePair.Value.FileName, keyValuePair.Value.LinkSigmaField, SigmaRevitToolsApplication.Sigma.Version);
                                    sigmaProject.UpdateFromLibrary(udpCfg);
                                }
                            }
                            progress2.Close();
                        }
                    }
                }

                RevitUtilities.EnableTypeCoding(commandData.Application);

                return Autodesk.Revit.UI.Result.Succeeded;
            }
            catch (Exception ex)
            {
                // Any exception from the steps above, including the rethrown transaction errors,
                // is turned into the command result by the handler. It can also set message.
                return RevitUtilities.ExternalCommandExceptionHandler(ex, ref message);
            }
        }

        /// <summary>
        /// Frees a file held open in Sigma by saving the matching project and then removing it from
        /// the open projects collection. The project is found by searching the collection by
        /// reference. Returns false and shows an error if the project is not found, cannot be
        /// saved, or is not in the collection.
        /// </summary>
        private bool CloseProject(string fileName, bool save) 
        {
            bool successCase = false;

            ISigmaProject project = SigmaRevitToolsApplication.Sigma.Projects.FindProjectByFilename(fileName, false);
            if (project != null && project.Save())
            {
                for (int index = 0; index < SigmaRevitToolsApplication.Sigma.Projects.Count; index++)
                {
                    if (SigmaRevitToolsApplication.Sigma.Projects[index] == project)
                    {
                        SigmaRevitToolsApplication.Sigma.Projects.Remove(index);
                        successCase = true;
                        break;
                    }
                }
            }

            if (!successCase)
            {
                System.Windows.Forms.MessageBox.Show(string.Format("The specified file, \"{0}\", is locked. Please verify that it isn't open in Sigma already.", fileName),
                    "Sigma Revit Integration",
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Error);
            }
            return successCase;


        }
    }

}
