// Stand-in for the Revit API (Autodesk.Revit.ApplicationServices, Autodesk.Revit.Creation): the
// host application with its open documents, shared parameter file and document events.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.ApplicationServices
{
    public class ControlledApplication
    {
        internal ControlledApplication(Application application) { Application = application; }
        internal Application Application { get; }

        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened;
        public event EventHandler<DocumentClosingEventArgs> DocumentClosing;
        public event EventHandler<DocumentClosedEventArgs> DocumentClosed;

        public void WriteJournalComment(string comment, bool timeStamp) => Application.WriteJournalComment(comment, timeStamp);

        internal void RaiseDocumentOpened(Document document) => DocumentOpened?.Invoke(Application, new DocumentOpenedEventArgs(document));
        internal void RaiseDocumentClosing(Document document) => DocumentClosing?.Invoke(Application, new DocumentClosingEventArgs(document));
        internal void RaiseDocumentClosed() => DocumentClosed?.Invoke(Application, new DocumentClosedEventArgs());
    }

    public class Application
    {
        private readonly Dictionary<string, DefinitionFile> _sharedParameterFiles = new Dictionary<string, DefinitionFile>();

        public Application() { ControlledApplication = new ControlledApplication(this); }

        internal ControlledApplication ControlledApplication { get; }
        internal readonly List<Document> OpenDocuments = new List<Document>();

        public Creation.Application Create { get; } = new Creation.Application();
        public string SharedParametersFilename { get; set; } = "";
        public IEnumerable<Document> Documents => OpenDocuments.ToList();

        /// <summary>The shared parameter file named by SharedParametersFilename, or null when it names no file.</summary>
        public DefinitionFile OpenSharedParameterFile()
        {
            if (string.IsNullOrEmpty(SharedParametersFilename) || !File.Exists(SharedParametersFilename)) return null;
            var key = Path.GetFullPath(SharedParametersFilename);
            if (!_sharedParameterFiles.TryGetValue(key, out var file)) _sharedParameterFiles[key] = file = new DefinitionFile();
            return file;
        }

        /// <summary>Writes a comment to the host's journal, here the trace output.</summary>
        public void WriteJournalComment(string comment, bool timeStamp) =>
            System.Diagnostics.Trace.WriteLine((timeStamp ? DateTime.Now.ToString("s") + " " : "") + "Jrn.Comment: " + comment);

        // The host's in-house debugging: messages go to the trace output, and the debug modes set are the
        // names listed, separated by ';', in the REVIT_DEBUG_MODES setting.
        public static void PostInHouseDbgWarn(string message) => System.Diagnostics.Trace.WriteLine("Warning: " + message);
        public static void PostInHouseDbgWarn(string message, string owner, string date) => PostInHouseDbgWarn(message);
        public static void PostInHouseDbgInfo(string message, string owner, string date, int line, string file) => System.Diagnostics.Trace.WriteLine("Info: " + message);
        public static bool IsDebugModeSet(string mode) => (Environment.GetEnvironmentVariable("REVIT_DEBUG_MODES") ?? "").Split(';').Contains(mode);

        /// <summary>Opens a model file of the stand-in's own format (see ModelFile) and raises DocumentOpened.</summary>
        public Document OpenDocumentFile(string modelPathName)
        {
            var document = ModelFile.Read(this, modelPathName);
            OpenDocuments.Add(document);
            ControlledApplication.RaiseDocumentOpened(document);
            return document;
        }

        internal void Close(Document document)
        {
            if (OpenDocuments.Contains(document)) ControlledApplication.RaiseDocumentClosing(document);
            if (OpenDocuments.Remove(document)) ControlledApplication.RaiseDocumentClosed();
        }
    }
}

namespace Autodesk.Revit.Creation
{
    public class Application
    {
        public Options NewGeometryOptions() => new Options();
        public CategorySet NewCategorySet() => new CategorySet();
        public InstanceBinding NewInstanceBinding(CategorySet categories) => new InstanceBinding(categories);
        public TypeBinding NewTypeBinding(CategorySet categories) => new TypeBinding(categories);
    }
}
