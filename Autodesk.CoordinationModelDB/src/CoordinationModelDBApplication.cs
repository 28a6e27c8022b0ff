using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.ExternalService;

namespace Autodesk.CoordinationModelDB
{
    /// <summary>
    /// Starts the coordination model part: registers the external data type server with the host's
    /// external data type service, keeps the file cache of local model copies and the journal,
    /// follows the state of the open documents, and initialises authentication.
    /// </summary>
    public class CoordinationModelDBApplication : IExternalDBApplication
    {
        private static ControlledApplication _application;
        private static FileCache _fileCache;
        private static BIM360ExternalDataTypeServer _server;

        public ExternalDBApplicationResult OnStartup(ControlledApplication application)
        {
            _application = application;

            // Copies of model files go to a new folder of their own under the temporary folder, so
            // that several sessions can share it.
            _fileCache = new FileCache();
            _fileCache.InitSubdirectories(Path.GetTempPath(), new List<string>() { "CoordinationModel" }, true);

            AuthenticationProviderImpl.Initialize();

            _server = new BIM360ExternalDataTypeServer();
            GetService().AddServer(_server);

            application.DocumentOpened += OnDocumentOpened;
            application.DocumentClosing += OnDocumentClosing;

            return ExternalDBApplicationResult.Succeeded;
        }

        public ExternalDBApplicationResult OnShutdown(ControlledApplication application)
        {
            application.DocumentOpened -= OnDocumentOpened;
            application.DocumentClosing -= OnDocumentClosing;

            GetService().RemoveServer(BIM360ExternalDataTypeServer.Id);
            _server.RemoveDataCache();
            _fileCache.EmptyCache(true);

            _server = null;
            _fileCache = null;
            _application = null;

            return ExternalDBApplicationResult.Succeeded;
        }

        public static FileCache GetFileCache()
        {
            return _fileCache;
        }

        /// <summary>
        /// Writes to the host's journal; nothing is written while the part is not started.
        /// </summary>
        public static void WriteJournalComment(string comment)
        {
            _application?.WriteJournalComment(comment, false);
        }

        private static MultiServerService GetService()
        {
            return ExternalServiceRegistry.GetService(ExternalServices.BuiltInExternalServices.ExternalDataTypeService) as MultiServerService;
        }

        private static void OnDocumentOpened(object sender, DocumentOpenedEventArgs e)
        {
            RvtDocumentState.Add(e.Document);
            _server.UpdateOnDocumentOpened(e.Document);
        }

        private static void OnDocumentClosing(object sender, DocumentClosingEventArgs e)
        {
            _server.CollectCoordinationModelDocStatistics(e.Document);
            RvtDocumentState.Remove(e.Document);
        }
    }
}
