using System;
using System.IO;
using Autodesk.CoordinationModelDB;
using Autodesk.Revit;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

// The part keeps its server, file cache and sign-in state per process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The stand-in host with the part started by its application class, a project opened in a folder
/// of its own (that also holds the temporary files), and the test models copied beside it.
/// </summary>
public abstract class HostTest : IDisposable
{
    protected static readonly string Data = Path.Combine(AppContext.BaseDirectory, "Data");

    protected readonly string Folder = Directory.CreateTempSubdirectory("coordination").FullName;
    protected readonly Application Host = new Application();
    protected readonly ControlledApplication Controlled;
    protected readonly CoordinationModelDBApplication Part = new CoordinationModelDBApplication();
    private readonly string _tempFolder = Environment.GetEnvironmentVariable("TMPDIR");

    protected HostTest()
    {
        Environment.SetEnvironmentVariable("TMPDIR", Folder);
        Directory.CreateDirectory(Path.Combine(Folder, "models"));
        foreach (string model in Directory.GetFiles(Path.Combine(Data, "models")))
            File.Copy(model, Path.Combine(Folder, "models", Path.GetFileName(model)));
        File.WriteAllText(Path.Combine(Folder, "project.model"), "project; Title=Tower\nview; id=2; Name=3D\n");

        Controlled = new UIControlledApplication(new UIApplication(Host)).ControlledApplication;
        Assert.Equal(ExternalDBApplicationResult.Succeeded, Part.OnStartup(Controlled));
    }

    protected static BIM360ExternalDataTypeServer Server => BIM360ExternalDataTypeServer.GetBIM360ExternalDataTypeServer();

    protected Document Open() => Host.OpenDocumentFile(Path.Combine(Folder, "project.model"));

    /// <summary>Links a model file as the user does, by its path relative to the project.</summary>
    protected static (DirectShape Instance, ExternalDataType Data) Link(Document doc, string path)
    {
        DirectShape instance = ExternalDataTypeManager.CreateLink(doc, BIM360ExternalDataTypeServer.Id, path);
        return (instance, ExternalDataTypeManager.GetExternalDataType(doc, instance.GetTypeId()));
    }

    protected static void SignIn() => AdWebServicesBase.GetInstance().SignIn("tester", "token", DateTime.UtcNow.AddHours(1));

    public void Dispose()
    {
        if (Server != null) Part.OnShutdown(Controlled);
        AdWebServicesBase.GetInstance().SignOut();
        Environment.SetEnvironmentVariable("FORGE_ENVIRONMENT", null);
        Environment.SetEnvironmentVariable("TMPDIR", _tempFolder);
        Directory.Delete(Folder, true);
    }
}
