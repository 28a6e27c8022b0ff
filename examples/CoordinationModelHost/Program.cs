using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.CoordinationModelDB;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.DirectContext3D;
using Autodesk.Revit.UI;

namespace CoordinationModelHost
{
    /// <summary>
    /// The short host example of the coordination model part: starts the part on the Revit stand-in,
    /// opens a project, links each coordination model named on the command line as the user's "link"
    /// command does, draws each link once and prints its status, outline and objects with their
    /// properties, then closes the project and shuts the part down.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: CoordinationModelHost <project model file> <coordination model>...");
                return 2;
            }

            string cacheRoot = Path.Combine(Path.GetTempPath(), "CoordinationModel");
            string[] CacheFolders() => Directory.Exists(cacheRoot) ? Directory.GetDirectories(cacheRoot) : new string[0];
            string[] foldersBefore = CacheFolders();

            var host = new Application();
            ControlledApplication controlled = new UIControlledApplication(new UIApplication(host)).ControlledApplication;
            var part = new CoordinationModelDBApplication();
            Console.WriteLine($"OnStartup: {part.OnStartup(controlled)}");
            string cache = CacheFolders().Except(foldersBefore).FirstOrDefault();
            Console.WriteLine($"File cache: {cache}");
            BIM360ExternalDataTypeServer server = BIM360ExternalDataTypeServer.GetBIM360ExternalDataTypeServer();

            string project = Path.GetFullPath(args[0]);
            Document doc = host.OpenDocumentFile(project);
            Console.WriteLine($"Project \"{doc.Title}\", view \"{doc.ActiveView.Name}\"");

            foreach (string model in args.Skip(1))
            {
                string source = Path.GetRelativePath(Path.GetDirectoryName(project), Path.GetFullPath(model));
                DirectShape instance = ExternalDataTypeManager.CreateLink(doc, BIM360ExternalDataTypeServer.Id, source);
                ExternalDataType data = ExternalDataTypeManager.GetExternalDataType(doc, instance.GetTypeId());
                Console.WriteLine($"Link \"{source}\" ({data.DataSource})");

                // The host draws a frame that shows the whole outline, looking down at it, one model unit a
                // pixel; a model that isn't there has an inverted outline, and a frame of no size.
                Outline outline = server.GetOutline(doc, doc.ActiveView, data);
                XYZ min = outline.MinimumPoint, max = outline.MaximumPoint;
                bool bounded = min.X <= max.X && min.Y <= max.Y;
                int width = bounded ? (int)Math.Ceiling(max.X - min.X) + 2 : 0, height = bounded ? (int)Math.Ceiling(max.Y - min.Y) + 2 : 0;
                DrawContext.SetFrame(new Camera(new XYZ((min.X + max.X) / 2, (min.Y + max.Y) / 2, Math.Max(min.Z, max.Z) + 1), new XYZ(0, 0, -1), new XYZ(0, 1, 0)),
                    new Rectangle(0, 0, width, height), new List<ClipPlane>());
                server.Draw(doc, doc.ActiveView, DisplayStyle.Shading, data, instance.Id);

                Console.WriteLine($"  status: {server.GetStatus(doc, instance.GetTypeId(), data)}");
                Console.WriteLine($"  outline: {Point(min)} - {Point(max)}");
                IList<ExternalDataPropertyInfo> parameters = server.GetAllParameters(data);
                foreach (int key in server.PickBox(doc, doc.ActiveView, data, instance.Id, 0, 0, width, height))
                {
                    Console.WriteLine($"  object \"{server.GetExternalObjectOriginalId(data, key)}\"");
                    foreach (ExternalDataPropertyInfo parameter in parameters)
                    {
                        string value = server.GetParameterValue(data, key, parameter.CategoryName, parameter.KeyName);
                        if (!string.IsNullOrEmpty(value)) Console.WriteLine($"    {parameter.CategoryDisplayName}/{parameter.DisplayName}: {value}");
                    }
                }
            }

            doc.Close(false);
            Console.WriteLine($"OnShutdown: {part.OnShutdown(controlled)}");
            Console.WriteLine(cache != null && !Directory.Exists(cache) ? "File cache removed" : "File cache left behind");
            return 0;
        }

        private static string Point(XYZ p) => $"({p.X}, {p.Y}, {p.Z})";
    }
}
