/*
 * Tests the part's external data server on model files linked by relative path: status, outline,
 * picking, snaps, the model cache and the path helpers. Each test starts from the fresh project
 * folder, models and startup that HostTest gives it. DrawTower fixes one camera and viewport, so
 * pixel and world coordinates in the pick and snap tests stay the same from run to run.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.CoordinationModelDB;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.DirectContext3D;
using Xunit;

public class LocalLinkTests : HostTest
{
    /// <summary>
    /// Asks for the outline first and only then for the status, so the server has already been
    /// asked to read the link's data when its status is taken.
    /// </summary>
    private ExternalDataTypeStatus Status(Document doc, (DirectShape Instance, ExternalDataType Data) link)
    {
        Server.GetOutline(doc, doc.ActiveView, link.Data);
        return Server.GetStatus(doc, link.Instance.GetTypeId(), link.Data);
    }

    [Fact]
    public void LinkedModelReportsItsStatus()
    {
        Document doc = Open();
        var tower = Link(doc, "models/tower.nwc");

        // The link was made with a relative path, but DataSource holds the absolute path under the
        // project folder, and PathType records "Relative".
        Assert.Equal(Path.Combine(Folder, "models", "tower.nwc"), tower.Data.DataSource);
        Assert.Equal("Relative", tower.Data.GetProperty("PathType"));
        Assert.Equal(ExternalDataTypeStatus.Loaded, Status(doc, tower));
        Outline outline = Server.GetOutline(doc, doc.ActiveView, tower.Data);
        // Compares all six bounds of tower.nwc as one tuple, so a mismatch shows every coordinate
        // at once.
        Assert.Equal((0.0, 0.0, -1.0, 10.0, 10.0, 3.0), (outline.MinimumPoint.X, outline.MinimumPoint.Y, outline.MinimumPoint.Z,
            outline.MaximumPoint.X, outline.MaximumPoint.Y, outline.MaximumPoint.Z));

        Assert.Equal(ExternalDataTypeStatus.NotFound, Status(doc, Link(doc, "models/missing.nwc")));
        Assert.Equal(ExternalDataTypeStatus.InvalidData, Status(doc, Link(doc, "models/broken.nwc")));

        using (var unload = new Transaction(doc))
        {
            unload.Start();
            // Setting the type's external data status parameter to 0 unloads the link; this must
            // happen inside a transaction, after which the status turns Invalid.
            doc.GetElement(tower.Instance.GetTypeId()).get_Parameter(BuiltInParameter.ELEM_EXTERNAL_DATA_STATUS_PARAM).Set(0);
            unload.Commit();
        }
        Assert.Equal(ExternalDataTypeStatus.Invalid, Status(doc, tower));
        Assert.True(doc.Close(false));
    }

    private (Document, View, DirectShape, ExternalDataType) DrawTower(bool draw = true)
    {
        Document doc = Open();
        var tower = Link(doc, "models/tower.nwc");
        // The camera sits at (5, 0.5, 100), looks down −Z with Y up, and fills a 200×200 viewport
        // with no clip planes. Pixel (100, 100) is therefore the point straight below it.
        DrawContext.SetFrame(new Camera(new XYZ(5, 0.5, 100), new XYZ(0, 0, -1), XYZ.BasisY), new Rectangle(0, 0, 200, 200), new List<ClipPlane>());
        if (draw) Server.Draw(doc, doc.ActiveView, DisplayStyle.Shading, tower.Data, tower.Instance.Id);
        return (doc, doc.ActiveView, tower.Instance, tower.Data);
    }

    [Fact]
    public void PickedObjectShowsItsProperties()
    {
        var (doc, view, instance, data) = DrawTower(draw: false);
        // Before anything is drawn, picking returns no keys; the same pick after Draw returns
        // exactly one.
        Assert.Empty(Server.PickPoint(doc, view, data, instance.Id, 100, 100, 2.0));

        Server.Draw(doc, view, DisplayStyle.Shading, data, instance.Id);
        int key = Assert.Single(Server.PickPoint(doc, view, data, instance.Id, 100, 100, 2.0));

        Assert.Equal("wall-1", Server.GetExternalObjectOriginalId(data, key));
        Assert.Equal(new[] { "Element/Name", "Element/Material", "Model Categories/Category" },
            Server.GetObjectParameters(data, key).Select(p => p.CategoryDisplayName + "/" + p.DisplayName));
        Assert.Equal("Concrete", Server.GetParameterValue(data, key, "Element", "Material"));
        // The 20-pixel box around the centre yields wall-1 and then slab-1, in that order.
        Assert.Equal(new[] { "wall-1", "slab-1" },
            Server.PickBox(doc, view, data, instance.Id, 90, 90, 110, 110).Select(k => Server.GetExternalObjectOriginalId(data, k)));
    }

    [Fact]
    public void SnapsAreTheCornersAndEdgesUnderThePoint()
    {
        var (doc, view, instance, data) = DrawTower();
        var lines = new List<XYZ>();
        var points = new List<XYZ>();

        // The snap point has the camera's X and Y, so it lies under the centre of the view.
        Server.AddObjectSnaps(doc, view, instance.Id, new XYZ(5, 0.5, 0), ref lines, ref points);

        Assert.Equal(16, points.Count);
        Assert.Contains(points, p => p.X == 10 && p.Y == 1 && p.Z == 3);
        // The count is written as 2 × 24, two entries for each of 24 edges.
        Assert.Equal(2 * 24, lines.Count);
    }

    [Fact]
    public void ModelCopyStaysInTheCacheUntilTheLinkIsRemoved()
    {
        Document doc = Open();
        var tower = Link(doc, "models/tower.nwc");
        // HostTest points TMPDIR at Folder, so the part's model cache is created inside the test
        // folder.
        string cache = Path.Combine(Folder, "CoordinationModel");

        Server.GetOutline(doc, doc.ActiveView, tower.Data);
        // Reading the outline leaves exactly one file in the cache: an .nwc copy with the same
        // content as the linked model.
        string copy = Assert.Single(Directory.GetFiles(cache, "*", SearchOption.AllDirectories));
        Assert.Equal(".nwc", Path.GetExtension(copy));
        Assert.Equal(File.ReadAllText(tower.Data.DataSource), File.ReadAllText(copy));

        Server.DataRemoved(doc, tower.Data);
        Assert.Empty(Directory.GetFiles(cache, "*", SearchOption.AllDirectories));

        // DataRemoved empties the cache, but only OnShutdown removes the cache folder itself.
        Part.OnShutdown(Controlled);
        Assert.False(Directory.Exists(cache));
    }

    [Fact]
    public void PathsAreResolvedAgainstTheProjectFolder()
    {
        Document doc = Open();
        string model = Path.Combine(Folder, "models", "tower.nwc");

        Assert.Equal(Path.Combine("models", "tower.nwc"), PathUtilities.MakeRelativePathToDocument(doc, model));
        Assert.Equal(model, PathUtilities.MakeAbsolutePathFromDocument(doc, "models/tower.nwc"));
        // "../" resolves against the project's folder, so the result lies in the parent of Folder.
        Assert.Equal(Path.Combine(Path.GetDirectoryName(Folder), "other.nwc"), PathUtilities.MakeAbsolutePathFromDocument(doc, "../other.nwc"));
        // Without a document, the path comes back unchanged.
        Assert.Equal("models/tower.nwc", PathUtilities.MakeAbsolutePathFromDocument(null, "models/tower.nwc"));
        // A trailing slash and a different separator style still count as the same path.
        Assert.True(PathUtilities.AreThosePathsEquivalent(doc, "models/tower.nwc", model + "/"));
        Assert.False(PathUtilities.AreThosePathsEquivalent(doc, "models/tower.nwc", "models/broken.nwc"));
    }
}
