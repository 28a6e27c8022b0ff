/*
 * Exercises SigmaFileRepository on files built in memory: an XML save and load round trip, the
 * component lookups by name, number, external id and path, the data source lookups, and flattening
 * and clearing quantities. Each test builds its own default file, and only the round trip touches
 * disk, through a temporary file deleted in a finally block.
 */
using System.IO;
using System.Linq;
using AlviRia.Sigma.Data;
using AlviRia.Sigma.Model;
using Xunit;

public class SigmaFileRepositoryTests
{
    private readonly SigmaFileRepository repository = new SigmaFileRepository();

    [Fact]
    public void DefaultFileIsSavedAndLoadedBackAsXml()
    {
        SigmaFile file = repository.CreateDefaultSigmaFile();
        ComponentElement wall = repository.FindOrCreateComponent(@"Walls\Concrete", file);
        wall.ExternalData.Add(new ExternalDataElementItem("revit", "42"));
        // The quantity is given as a formula, so after loading the regulated quantity is 2.5 * 4 =
        // 10 and HasFormula is set.
        wall.SetQuantity("2.5*4");
        repository.SetOrCreateCustomField(file, wall, "CF1", "Code", "21.1");
        string path = Path.GetTempFileName();
        try
        {
            var provider = new XmlFileDataProvider(path);
            repository.Save(provider, file);
            SigmaFile loaded = repository.Load(provider);

            // The loaded file records the path it was read from.
            Assert.Equal(path, loaded.BuildInfo.FileName);
            Assert.Equal(BuildInfoSource.Sigma_Desktop, loaded.BuildInfo.Source);
            Assert.Equal("New calculation", loaded.RootComponent.Name.Value);
            // The path is given in lower case and still finds the saved component, which sits at
            // level "2" below the root.
            ComponentElement concrete = repository.FindOrCreateComponent(@"walls\concrete", loaded);
            Assert.Equal("2", concrete.Level);
            Assert.Equal(10, concrete.GetRegulatedQuantity());
            Assert.True(concrete.HasFormula);
            // The custom field id is matched regardless of case.
            Assert.Equal("21.1", repository.GetCustomFieldValue(concrete, "cf1").Value);
            Assert.Equal("Code", repository.GetCustomFieldDefinition(loaded, "CF1").DisplayName);
            Assert.Equal("42", concrete.ExternalData.Single().ExternalId);
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void ComponentsAreFoundByNameNumberExternalIdAndPath()
    {
        SigmaFile file = repository.CreateDefaultSigmaFile();
        // A leading backslash still places Walls directly under the root.
        ComponentElement walls = repository.FindOrCreateComponent(@"\Walls", file);
        ComponentElement brick = repository.CreateComponent(walls);
        brick.Name.Value = "Brick";
        brick.Number.Value = "21.2-B";
        brick.Unit = "m2";
        brick.ExternalData.Add(new ExternalDataElementItem("Revit_1", "7"));

        // Name and unit are matched regardless of case, but a different unit gives no match.
        Assert.Same(brick, repository.FindComponentByName(walls, "BRICK", "M2"));
        Assert.Null(repository.FindComponentByName(walls, "Brick", "m3"));
        Assert.Same(brick, repository.FindComponentByNameRecusively(file.RootComponent, "Brick").Component);
        // The recursive name search is case-sensitive, unlike FindComponentByName.
        Assert.Null(repository.FindComponentByNameRecusively(file.RootComponent, "brick"));
        // With true, "2-b" finds the number "21.2-B"; with false, "brick" finds it too, though the
        // number holds no such text.
        Assert.Same(brick, repository.FindComponentByNumber(walls, "2-b", true));
        Assert.Same(brick, repository.FindComponentByNumber(walls, "brick", false));
        // The data source id is matched regardless of case, and the result also names the parent
        // the component sits under.
        ComponentSearchResult found = repository.FindComponentByExternalId("revit_1", "7", file);
        Assert.Same(brick, found.Component);
        Assert.Same(walls, found.ParentComponent);
        // A miss still returns a result object; only its Component is null.
        Assert.Null(repository.FindComponentByExternalId("revit_1", "8", file).Component);
        // Parents are listed from the nearest one up to the root.
        Assert.Equal(new[] { walls, file.RootComponent }, repository.GetParentsForComponent(brick, file.RootComponent));
    }

    [Fact]
    public void DataSourcesAreFoundByIdTypeAndProperty()
    {
        SigmaFile file = repository.CreateDefaultSigmaFile();
        var source = new ExternalDataSource { Id = "DS1", Name = "guid-1", Provider = new ExternalDataProvider { Type = "Revit" } };
        source.Provider.SetPropertyValue("path", @"C:\model.rvt");
        // Property keys ignore case, so this second call replaces the first value instead of
        // adding a property.
        source.Provider.SetPropertyValue("PATH", @"C:\other.rvt");
        file.ProjectData.ExternalDataSources.Add(source);

        Assert.Single(source.Provider.Properties);
        Assert.Same(source, repository.FindExternalDataSourceById("ds1", file));
        // The "guid" property is matched against the source's Name, and type and value are
        // compared regardless of case.
        Assert.Same(source, repository.FindExternalDataSourceByTypeAndProperty("revit", "guid", "GUID-1", file));
        Assert.Same(source, repository.FindExternalDataSourceByTypeAndProperty("Revit", "Path", @"c:\other.rvt", file));
        Assert.Null(repository.FindExternalDataSourceByTypeAndProperty("Ifc", "path", @"C:\other.rvt", file));
    }

    [Fact]
    public void FlattenListsAllAndClearZeroesOnlyLinkedLeaves()
    {
        SigmaFile file = repository.CreateDefaultSigmaFile();
        ComponentElement linked = repository.FindOrCreateComponent(@"A\Linked", file);
        ComponentElement other = repository.FindOrCreateComponent(@"A\Other", file);
        linked.ExternalData.Add(new ExternalDataElementItem("DS", "1"));
        linked.SetQuantity(5);
        other.SetQuantity(3);

        // Four components: the root, A, Linked and Other.
        Assert.Equal(4, repository.GetAllComponentsAsList(file).Count);
        // Only leaves carrying an entry of the source ("ds" matches "DS") are zeroed; Other keeps
        // its 3.
        repository.ClearValuesForDataSource("ds", file.RootComponent);
        Assert.Equal(0, linked.QuantityUnregulated);
        Assert.Equal(3, other.QuantityUnregulated);
    }
}
