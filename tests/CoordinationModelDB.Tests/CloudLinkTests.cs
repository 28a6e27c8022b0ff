/*
 * Checks the cloud-link side of the coordination model part against a local data store: which
 * manifest resources get cached, the version list of a linked item behind sign-in, and moving a
 * linked model to a newer version. Each test runs on HostTest, which starts the part before the
 * test and shuts it down, signs out and resets the environment afterwards. This constructor runs
 * after HostTest's, so FORGE_ENVIRONMENT points at Data/store before any gateway or server call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autodesk.CoordinationModelDB;
using Autodesk.CoordinationModelDB.ForgeUtils;
using Autodesk.Revit.DB;
using LightboxCore.Derivatives;
using LightboxCore.Engine;
using Xunit;

public class CloudLinkTests : HostTest
{
    private const string Version2 = "dXJuOnY6aTE_dmVyc2lvbj0y";

    public CloudLinkTests()
    {
        // HostTest.Dispose sets this variable back to null, so each test starts from the same
        // store.
        Environment.SetEnvironmentVariable("FORGE_ENVIRONMENT", Path.Combine(Data, "store"));
    }

    [Fact]
    public async Task ManifestListsTheFilesOfItsSvfViews()
    {
        SignIn();
        Manifest manifest = await ForgeGateway.GetVersionManifest(Version2, "US");

        List<DerivativeResourceInfo> found = DerivativeManifestsUtils.FindRelevantResources(manifest);
        Assert.Equal(new[] { "tower.svf", "objects_attrs.json.gz", "objects_vals.json.gz", "objects_avs.json.gz", "objects_offs.json.gz",
            "objects_ids.json.gz", "3d.pf" }, found.Select(r => r.LocalFileName));
        Assert.Equal("urn:viewing:" + Version2 + "/output/0/objects_ids.json.gz", found[5].Urn);
        Assert.Equal("3D", found.Last().ViewableName);

        // A thumbnail outside the svf's folder is not cached and leaves the names short; a
        // graphics file there keeps every name of that derivative whole.
        manifest.Derivatives[0].Children.Add(new DerivativeResource { Role = DerivativeItem.DerivativeItemRole.thumbnail, Urn = "urn:viewing:" + Version2 + "/thumbs/big.png" });
        // Same names before and after.
        Assert.Equal(found.Select(r => r.LocalFileName), DerivativeManifestsUtils.FindRelevantResources(manifest).Select(r => r.LocalFileName));
        ((DerivativeGeometry)manifest.Derivatives[0].Children[2]).Children.Add(new DerivativeGeometryChild { Role = "graphics", Urn = "urn:viewing:" + Version2 + "/shared/1.pf" });
        // Once a graphics file sits outside output/0, names keep the urn's path after the version
        // id, so the svf becomes /output/0/tower.svf.
        Assert.Equal("/output/0/tower.svf", DerivativeManifestsUtils.FindRelevantResources(manifest)[0].LocalFileName);
    }

    [Fact]
    public void VersionsAreListedOnlyForASignedInUser()
    {
        // Without sign-in the call is refused, and the out list is empty rather than null.
        Assert.Equal(QueryResult.eUnauthorized, BIM360ExternalDataTypeServer.GetAllVersionsForCloudCoordinationModel("b.p1", "i1", out List<BIMVersion> versions));
        Assert.Empty(versions);

        SignIn();
        // An unknown item gives eNotFound.
        Assert.Equal(QueryResult.eNotFound, BIM360ExternalDataTypeServer.GetAllVersionsForCloudCoordinationModel("b.p1", "i2", out versions));
        Assert.Equal(QueryResult.eOk, BIM360ExternalDataTypeServer.GetAllVersionsForCloudCoordinationModel("b.p1", "i1", out versions));
        // Versions come newest first.
        Assert.Equal(new[] { 2, 1 }, versions.Select(v => v.VersionNumber));
        Assert.Equal(Version2, versions[0].Base64VersionId);
    }

    [Fact]
    public void NewerVersionReplacesTheLinkedOne()
    {
        SignIn();
        var current = new ExternalDataType(Guid.NewGuid(), BIM360ExternalDataTypeServer.Id, new Dictionary<string, string>
        {
            ["ProjectId"] = "b.p1", ["ItemId"] = "i1", ["ModelName"] = "tower.nwc", ["ViewName"] = "3D", ["Version"] = "1", ["DisplayVersion"] = "1",
            ["VersionUrn"] = "urn:v:i1?version=1", ["ProjectRegion"] = "US", ["Path"] = "Docs/hub-1/Tower/Models/tower.nwc"
        });
        current.DataSource = ForgeAddresses.GetModelDerivativeBasePath("US") + "dXJuOnY6aTE_dmVyc2lvbj0x/manifest/urn:viewing:dXJuOnY6aTE_dmVyc2lvbj0x/output/0/tower.svf";

        // Returns a new ExternalDataType describing the newest version of the same item.
        ExternalDataType newer = Server.GetLatestExternalData(ElementId.InvalidElementId, current);

        // The version number, display version and version urn all move to 2 together.
        Assert.Equal(("2", "2", "urn:v:i1?version=2"), (newer.GetProperty("Version"), newer.GetProperty("DisplayVersion"), newer.GetProperty("VersionUrn")));
        // The model name and the folder path are taken from the newer version, not kept from the
        // current link.
        Assert.Equal("tower-v2.nwc", newer.GetProperty("ModelName"));
        Assert.Equal("Docs/hub-1/Tower/Shared/tower.nwc", newer.GetProperty("Path"));
        Assert.Equal(ForgeAddresses.GetModelDerivativeBasePath("US") + Version2 + "/manifest/urn:viewing:" + Version2 + "/output/0/tower.svf", newer.DataSource);
        Assert.EndsWith(Version2 + "/views/view-3d", newer.GetProperty("ModelViewUrl"));
        // Object categories come from the newer version's data.
        Assert.Equal(new[] { "Floors", "Walls" }, newer.GetObjectCategories().OrderBy(c => c));

        // Asking again with the already-newest link gives null, meaning there is nothing newer.
        Assert.Null(Server.GetLatestExternalData(ElementId.InvalidElementId, newer));
    }
}
