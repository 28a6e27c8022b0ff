/*
 * Each test builds its own estimate on disk, a concrete wall and a brick wall, through the Sigma
 * data repository, then drives SigmaConnector against the running Sigma application. The
 * constructor writes the file and Dispose shuts Sigma down, restores its default version and
 * deletes the folder, so no test sees another's open project or version. The tests cover version
 * checks, project opening and reuse, project type by extension, event subscription, key-figure
 * evaluation and custom-field lookup in a library.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AlviRia.Sigma.Connector;
using AlviRia.Sigma.Data;
using AlviRia.Sigma.Model;
using Sigma;
using Xunit;

// The connector runs against the Sigma stand-in (stubs/Sigma), one running Sigma per test.
public class SigmaConnectorTests : IDisposable
{
    /// <summary>
    /// A fresh random folder per instance; xUnit makes a new instance for each test, so each test
    /// gets its own estimate file.
    /// </summary>
    private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    private readonly string estimate;

    public SigmaConnectorTests()
    {
        Directory.CreateDirectory(folder);
        var repository = new SigmaFileRepository();
        SigmaFile file = repository.CreateDefaultSigmaFile();
        ComponentElement concrete = repository.FindOrCreateComponent(@"Walls\Concrete", file);
        // Quantity 10 at unit price 80 makes this wall's total 800; with the brick's 5 at 20, the
        // estimate totals 900 over 15 units.
        concrete.SetQuantity(10);
        concrete.UnitPrice = 80;
        concrete.ExternalData.Add(new ExternalDataElementItem("Revit_1", "42"));
        ComponentElement brick = repository.FindOrCreateComponent(@"Walls\Brick", file);
        brick.SetQuantity(5);
        brick.UnitPrice = 20;
        // Gives the brick the custom field CF1, shown as Code, with value 21.1; the key-figure and
        // library tests search for it.
        repository.SetOrCreateCustomField(file, brick, "CF1", "Code", "21.1");
        file.ProjectData.ExternalDataSources.Add(new ExternalDataSource { Id = "Revit_1", Name = "{model}" });
        estimate = Path.Combine(folder, "estimate.sig");
        repository.Save(new XmlFileDataProvider(estimate), file);
    }

    public void Dispose()
    {
        // Shutdown runs before the version reset so the next test starts with no open project and
        // the default version 6.0.0.9614, which ConnectsWhenSigmaIsRecentEnough expects without
        // setting it.
        SigmaApplication.Shutdown();
        SigmaApplication.Version = new Version(6, 0, 0, 9614);
        Directory.Delete(folder, true);
    }

    [Fact]
    public void ConnectsWhenSigmaIsRecentEnough()
    {
        var sigma = new SigmaConnector(new Version(5, 1, 0, 9065));
        Assert.True(sigma.IsValid);
        Assert.Equal(new Version(6, 0, 0, 9614), sigma.Version);

        // 9000 is below the required build 9065, so the second connector is invalid, yet it still
        // reports the version it found.
        SigmaApplication.Version = new Version(5, 1, 0, 9000);
        var old = new SigmaConnector(new Version(5, 1, 0, 9065));
        Assert.False(old.IsValid);
        Assert.Equal(new Version(5, 1, 0, 9000), old.Version);
    }

    [Fact]
    public void OpensAProjectOnceAndReusesItWhileOpen()
    {
        var sigma = new SigmaConnector();
        ISigmaProject project = sigma.OpenProject(estimate);

        Assert.Equal(estimate, project.Filename);
        Assert.Same(project, sigma.ActiveProject);
        Assert.Same(project, sigma.OpenProject(estimate));
        // A second connector returns the very same project object, so open projects are shared by
        // the running Sigma, not held per connector.
        Assert.Same(project, new SigmaConnector().OpenProject(estimate));
        Assert.Equal(1, sigma.Projects.Count);
        Assert.Throws<FileNotFoundException>(() => sigma.OpenProject(Path.Combine(folder, "missing.sig")));
    }

    [Fact]
    public void ProjectTypeFollowsTheExtension()
    {
        var sigma = new SigmaConnector();
        Assert.Equal(SigmaConnectorProjectType.mtLibrary, sigma.ProjectType(@"C:\lib\Walls.sli"));
        // The extension is matched regardless of case: .SIT gives a template.
        Assert.Equal(SigmaConnectorProjectType.mtTemplate, sigma.ProjectType("5D Wizard.SIT"));
        Assert.Equal(SigmaConnectorProjectType.mtProject, sigma.ProjectType("estimate.sig"));
        // A name without extension counts as a project.
        Assert.Equal(SigmaConnectorProjectType.mtProject, sigma.ProjectType("estimate"));
        Assert.Equal(SigmaConnectorProjectType.mtNone, sigma.ProjectType((ISigmaProject)null));
    }

    [Fact]
    public void SubscriberHearsSelectionsAndShutdown()
    {
        var sigma = new SigmaConnector(new Version(5, 1, 0, 9065));
        ISigmaProject project = sigma.OpenProject(estimate);
        var heard = new List<string>();
        EventHandler<ProjectNotifyEventArgs> onProject = (s, e) => heard.Add(e.Notification + " " + sigma.IsRunning(e.Project));
        EventHandler<ProjectNotifyItemEventArgs> onItem = (s, e) => heard.Add(e.Notification + " " + string.Join(",", Ids(e.Item)));

        // The estimate is a project, so subscribing it as a library is refused.
        Assert.False(sigma.Subscribe(project, SigmaConnectorProjectType.mtLibrary, onProject, onItem));
        Assert.Same(project, sigma.Subscribe(SigmaConnectorProjectType.mtProject, onProject, onItem));
        Assert.True(sigma.IsRunning(project));

        // Sigma's user selects the concrete wall; the model element 42 is linked to it.
        project.SelectedItem = project.FindItemByExternalID("{model}", "42");
        // The add-in selects the walls group.
        project.SelectedItem = project.FindItemByPosition("1.");
        SigmaApplication.Shutdown();

        // Both selections report 42 only: the walls group's leaf IDs contain just the concrete
        // wall's link, as the brick has none. During deactivate and shutdown the project still
        // counts as running.
        Assert.Equal(new[] { "sinSelected 42", "sinSelected 42", "spnDeactivate True", "spnShutdown True" }, heard);
        Assert.False(sigma.IsRunning(project));
    }

    [Fact]
    public void KeyFiguresAreComputedFromTheItems()
    {
        var sigma = new SigmaConnector();
        ISigmaProject project = sigma.OpenProject(estimate);
        var cost = new SigmaConnectorKeyfigure { Name = "Cost", Expression = "Sum(Total) / Sum(Quantity)" };

        // Summing all items: 900 / 15 = 60.
        Assert.Equal(900.0 / 15, cost.Evaluate(project, false));
        project.SelectedItem = project.FindItemByCustomValue("CF1", "21.1");
        // With only the selected brick counted: 100 / 5 = 20.
        Assert.Equal(20, cost.Evaluate(project, true));
        // A null project evaluates to 0 rather than throwing.
        Assert.Equal(0, cost.Evaluate(null, false));

        var bad = new SigmaConnectorKeyfigure { Expression = "Sum(Price)" };
        ArgumentException error = Assert.Throws<ArgumentException>(() => bad.Evaluate(project, false));
        // An unknown column in the expression throws an ArgumentException naming the whole
        // expression as its parameter.
        Assert.Equal("Sum(Price)", error.ParamName);
        Assert.StartsWith("Sigma: ", error.Message);
    }

    [Fact]
    public void LibraryCustomFieldsAreFoundByDisplayName()
    {
        string library = Path.ChangeExtension(estimate, ".sli");
        // The same content under the .sli extension, so the connector opens it as a library.
        File.Copy(estimate, library);
        var sigma = new SigmaConnector();

        var fields = new SigmaConnectorCustomFieldDefinitionCollection(sigma, library);

        Assert.Equal("CF1", fields.GetFromDisplayName("Code").Id);
        Assert.Null(fields.GetFromDisplayName("Colour"));
        Assert.Equal(new[] { "Code" }, fields.Select(field => field.DisplayName));
        // Building the field collection opened the library and made it the active project.
        Assert.Equal(SigmaConnectorProjectType.mtLibrary, sigma.ProjectType(sigma.ActiveProject));
    }

    private static IEnumerable<string> Ids(ISigmaItem item)
    {
        // ISigmaStrings is read by index; the iterator yields lazily, so the join in onItem runs
        // it while the event's item is current.
        ISigmaStrings ids = item.GetLeafExternalIDs("{model}");
        for (int i = 0; i < ids.Count; i++)
            yield return ids[i];
    }
}
