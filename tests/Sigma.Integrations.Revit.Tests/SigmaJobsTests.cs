/*
 * Builds a temporary folder holding a text model of two types and three elements, opens it and
 * tags it through extensible storage to get the model's guid string. It then saves an estimate
 * whose leaves carry element ids under data source Revit_1, named after that guid, plus a wall
 * library coded through custom field CF1. Each test opens these through one connector and checks
 * what a job reads or writes. Dispose shuts the Sigma application down before deleting the folder.
 * The live link handler is reached entirely through reflection, with its private fields set by
 * hand.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using AlviRia.Sigma.Connector;
using AlviRia.Sigma.Data;
using AlviRia.Sigma.Integrations.Revit2026;
using AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration;
using AlviRia.Sigma.Integrations.Revit2026.SigmaDashboard;
using AlviRia.Sigma.Integrations.Revit2026.SigmaLive;
using AlviRia.Sigma.Integrations.Revit2026.SigmaTypeCoding;
using AlviRia.Sigma.Model;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

namespace Sigma.Integrations.Revit.Tests
{
    // The jobs that talk to Sigma (live link, type coding, dashboard, quantity extraction) on a stand-in model and
    // Sigma files opened in the Sigma stand-in. Of their event handlers only the live link's loads under Mono (the
    // others hold their WPF window); its methods run here as far as they don't reach SigmaRevitToolsApplication.
    public class SigmaJobsTests : IDisposable
    {
        /// <summary>
        /// The binding flags used for every private field and method lookup on the handler.
        /// </summary>
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        /// <summary>
        /// The handler type is fetched by its full name from the assembly that holds
        /// RevitUtilities; a null here makes every reflective call below fail.
        /// </summary>
        private static readonly Type LiveHandler = typeof(RevitUtilities).Assembly.GetType("AlviRia.Sigma.Integrations.Revit2026.SigmaLive.SigmaLiveEventHandler");

        /// <summary>
        /// A random folder name keeps repeated or parallel runs from sharing files.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly UIApplication _uiApp = new UIApplication(new Application());
        private readonly UIDocument _uiDoc;
        private readonly SigmaExtensibleStorage _storage = new SigmaExtensibleStorage();
        private readonly string _model;
        private readonly string _library;
        /// <summary>
        /// One connector serves every project in a test; Link subscribes through it, and the
        /// shutdown test checks IsRunning through it.
        /// </summary>
        private readonly SigmaConnector _sigma = new SigmaConnector(new Version(5, 1, 0, 9065));
        private readonly ISigmaProject _project;

        public SigmaJobsTests()
        {
            Directory.CreateDirectory(_folder);
            string model = Path.Combine(_folder, "house.model");
            // Type 10 carries the Keynote BW-1 and element 101 its own code CW-1, which the type
            // coding test reads; the three areas feed the quantities used later.
            File.WriteAllLines(model, new[]
            {
                "type; id=10; Category=Walls; Name=Brick 300; Keynote=BW-1",
                "type; id=11; Category=Floors; Name=Slab 200",
                "element; id=100; Category=Walls; Type=10; Area:readonly=21.6 m2",
                "element; id=101; Category=Walls; Type=10; Area:readonly=16.2 m2; Sigma Element Code=CW-1",
                "element; id=102; Category=Floors; Type=11; Area:readonly=48 m2",
            });
            _uiDoc = _uiApp.OpenAndActivateDocument(model);
            // The storage's guid string becomes the model's name in Sigma, so the estimate's data
            // source below must carry exactly this value.
            _storage.SetDocument(Guid.Empty, _uiDoc.Document);
            _model = _storage.GuidAsString;

            // The estimate, linked to the model: its leaf items hold the elements' ids.
            var repository = new SigmaFileRepository();
            SigmaFile estimate = repository.CreateDefaultSigmaFile();
            ComponentElement brick = repository.FindOrCreateComponent(@"Walls\Brick", estimate);
            // 37.8 is 21.6 + 16.2, the areas of walls 100 and 101; at unit price 80 the dashboard
            // test expects 37.8 * 80 = 3024.
            brick.SetQuantity(37.8);
            brick.UnitPrice = 80;
            brick.ExternalData.Add(new ExternalDataElementItem("Revit_1", "100"));
            brick.ExternalData.Add(new ExternalDataElementItem("Revit_1", "101"));
            ComponentElement slab = repository.FindOrCreateComponent(@"Floors\Slab", estimate);
            slab.ExternalData.Add(new ExternalDataElementItem("Revit_1", "102"));
            // "x" is an external id that no element has; the live link test expects it dropped
            // when item 2. is selected.
            slab.ExternalData.Add(new ExternalDataElementItem("Revit_1", "x"));
            // Naming the source after the model's guid string is what lets FindExternalID map the
            // model to "Revit_1".
            estimate.ProjectData.ExternalDataSources.Add(new ExternalDataSource { Id = "Revit_1", Name = _model });
            // The dashboard test reads this "Cost" figure back as the first row of the evaluated
            // key figures.
            estimate.ProjectData.ProjectInfo.KeyFigures = new[] { new KeyFiguresItem { Name = "Cost", Value = "Sum(Total)" } };
            repository.Save(new XmlFileDataProvider(Path.Combine(_folder, "house.sig")), estimate);

            // The type coding library: a group of walls with their codes in the Number field and a custom field.
            SigmaFile library = repository.CreateDefaultSigmaFile();
            ComponentElement brickWall = repository.FindOrCreateComponent(@"Walls\Brick wall", library);
            // The test that links through the Number field expects this "21.1" as the link.
            brickWall.Number = new ComponentElementNumber { Value = "21.1" };
            brickWall.Unit = "m2";
            brickWall.UnitPrice = 85;
            // BW-1 and CW-1 match the Keynote of type 10 and the code of element 101, so coded
            // model types lead back to these items.
            repository.SetOrCreateCustomField(library, brickWall, "CF1", "Code", "BW-1");
            repository.SetOrCreateCustomField(library, repository.FindOrCreateComponent(@"Walls\Concrete wall", library), "CF1", "Code", "CW-1");
            _library = Path.Combine(_folder, "walls.sli");
            repository.Save(new XmlFileDataProvider(_library), library);

            // The estimate is opened only after both files are saved, so the project sees the
            // finished file.
            _project = _sigma.OpenProject(Path.Combine(_folder, "house.sig"));
        }

        public void Dispose()
        {
            // Shutdown comes before the delete, so the projects opened from the folder are ended
            // first.
            SigmaApplication.Shutdown();
            Directory.Delete(_folder, true);
        }

        private Element Element(int id) => _uiDoc.Document.GetElement(new ElementId(id));

        // The live link's handler as its Start and Run leave it: the model's name, the project, the external event,
        // running, and its notification handlers subscribed to the project through the connector.
        private IExternalEventHandler Link()
        {
            // Passing true allows a non-public constructor.
            var handler = (IExternalEventHandler)Activator.CreateInstance(LiveHandler, true);
            LiveHandler.GetField("modelName", Private).SetValue(handler, _model);
            LiveHandler.GetField("_project", Private).SetValue(handler, _project);
            // The external event wraps the handler itself; the selection test reads IsPending on
            // it to see that a notification queued Execute.
            LiveHandler.GetField("_event", Private).SetValue(handler, ExternalEvent.Create(handler));
            LiveHandler.GetField("_running", Private).SetValue(handler, true);
            // Subscribe must succeed, or the handler never hears the project's selection and
            // shutdown notifications that the tests provoke.
            Assert.True(_sigma.Subscribe(_project, SigmaConnectorProjectType.mtProject, Handler<ProjectNotifyEventArgs>(handler, "OnProjectNotify"),
                Handler<ProjectNotifyItemEventArgs>(handler, "OnProjectNotifyItem")));
            return handler;
        }

        /// <summary>
        /// CreateDelegate binds the handler's private method as an instance delegate; it throws if
        /// the method's signature does not fit EventHandler&lt;T&gt;.
        /// </summary>
        private static EventHandler<T> Handler<T>(object handler, string method) =>
            (EventHandler<T>)Delegate.CreateDelegate(typeof(EventHandler<T>), handler, LiveHandler.GetMethod(method, Private));

        private static object Field(object handler, string name) => LiveHandler.GetField(name, Private).GetValue(handler);

        /// <summary>
        /// The private SelectElements fills the list it is given; the ids are turned into long
        /// values so tests can compare them with plain numbers.
        /// </summary>
        private static List<long> SelectElements(object handler, ISigmaItem item)
        {
            var ids = new List<ElementId>();
            LiveHandler.GetMethod("SelectElements", Private).Invoke(handler, new object[] { ids, item });
            return ids.Select(id => id.Value).ToList();
        }

        [Fact]
        public void LiveLinkSelectsTheElementsOfTheItemSelectedInSigma()
        {
            // SigmaLiveCommand takes the open estimate that knows the model as the linked one.
            Assert.Equal("Revit_1", _project.FindExternalID(_model));
            IExternalEventHandler handler = Link();

            ISigmaItem walls = _project.FindItemByPosition("1.");
            // Changing Sigma's selection raises the project notification, which the handler turns
            // into the pending event, action and item asserted next.
            _project.SelectedItem = walls;

            Assert.True(((ExternalEvent)Field(handler, "_event")).IsPending);
            Assert.Equal(SigmaLiveAction.SelectElements, Field(handler, "_eventAction"));
            Assert.Same(walls, Field(handler, "_eventSigmaItem"));
            // What Execute selects: the ids under the item's leaves, each once; ids that are no element ids are left out.
            Assert.Equal(new long[] { 100, 101 }, SelectElements(handler, walls));
            // Item 2. holds "102" and "x"; only 102 survives because "x" is no element id.
            Assert.Equal(new long[] { 102 }, SelectElements(handler, _project.FindItemByPosition("2.")));
            // After the second call the field holds the element of that call's item.
            Assert.Equal(new ElementId(102), Field(handler, "selectedIdRevit"));
        }

        [Fact]
        public void LiveLinkWatchesTheModelSelectionAndFindsItsItemInSigma()
        {
            // The watcher learns of changes only when the application's Idle runs, so each Idle
            // call below is a chance for it to notice one.
            var watcher = new SelectionChangedWatcher(new UIControlledApplication(_uiApp));
            int changes = 0;
            watcher.SelectionChanged += (sender, args) => changes++;
            _uiApp.Idle();
            _uiDoc.Selection.SetElementIds(new[] { new ElementId(101) });
            _uiApp.Idle();
            _uiApp.Idle();

            // Three idle passes around one selection change must give exactly two notifications.
            Assert.Equal(2, changes);
            Assert.Same(_uiDoc, watcher.ActiveUIDocument);
            ElementId selected = watcher.SelectedIds.Single();
            Assert.Equal(101, selected.Value);
            // The handler's lookup of the selected element in Sigma.
            Assert.Same(_project.FindItemByPosition("1.1."), _project.FindItemByExternalID(_model, selected.ToString()));
            // No item carries 103, so the lookup returns null.
            Assert.Null(_project.FindItemByExternalID(_model, "103"));
        }

        [Fact]
        public void SigmaShuttingDownEndsTheLiveLink()
        {
            var handler = Link();
            Assert.True(_sigma.IsRunning(_project));

            // Shutting Sigma down reaches the handler through its subscription and must stop it,
            // not only the connector's project.
            SigmaApplication.Shutdown();

            Assert.False((bool)LiveHandler.GetProperty("IsRunning").GetValue(handler));
            Assert.False(_sigma.IsRunning(_project));
        }

        [Fact]
        public void TypeCodingTakesTheCodeOfALibraryItemAndFindsItAgainFromTheCodedType()
        {
            ISigmaProject library = _sigma.OpenProject(_library);
            // The .sli file opens as a library, not as a project.
            Assert.Equal(SigmaConnectorProjectType.mtLibrary, _sigma.ProjectType(library));
            // The library as the handler stores it in the model, with the custom field as its link.
            _storage.TypeCodingLibs[_storage.TypeCodingLibs.UniqueKey] = new TypeCodingLib(_library, new LinkSigmaField("CF1", "Code"), true);
            var stored = new SigmaExtensibleStorage();
            stored.SetDocument(Guid.Empty, _uiDoc.Document);
            TypeCodingLib lib = stored.TypeCodingLibs[RevitUtilities.DefaultLibraryKey];
            Assert.Equal(_library, lib.FileName);
            Assert.Equal(("CF1", "Code", true), (lib.LinkSigmaField.CustomFieldId, lib.LinkSigmaField.Name, lib.UpdateAfterExport));

            // The items under the library's walls, as the type coding window lists them.
            List<SigmaElement> items = new SigmaElement().LoadElements(library, "0", library.FindItemByPosition("1."), lib.LinkSigmaField);
            Assert.Equal(new[] { "BW-1", "CW-1" }, items.Select(item => item.Link));
            SigmaElement brick = items[0];
            Assert.Equal(("1.1.", "Brick wall", "m2", 85.0), (brick.Position, brick.Text, brick.Unit, brick.UnitCost));
            // With the Number field as link, the same first item yields its number 21.1.
            Assert.Equal("21.1", new SigmaElement().LoadElements(library, "0", library.FindItemByPosition("1."), new LinkSigmaField("Number"))[0].Link);

            // A type coded with it (the configuration's cost reference parameter, Keynote by default) leads back to the item.
            var config = new ExportConfiguration();
            // LoadConfig fills the cost reference parameters from storage, Keynote by default for
            // types.
            _storage.LoadConfig(config);
            // Element 100's code comes from its type 10's Keynote, BW-1, which must equal the
            // library item's link.
            string code = RevitUtilities.TypeCode(Element(100), config.ObjectTypeCostReferenceParameter, config.ElementCostReferenceParameter);
            string key = RevitUtilities.LibraryKey(Element(100), false);
            Assert.Equal(brick.Link, code);
            // The library key picks the stored library entry, whose custom field id (CF1) finds
            // the same item as the position 1.1.
            Assert.Same(library.FindItemByPosition(brick.Position), library.FindItemByCustomValue(stored.TypeCodingLibs[key].LinkSigmaField.CustomFieldId, code));
            // Element 102's type 11 has no Keynote, so it is not coded.
            Assert.False(RevitUtilities.IsTypeCoded(Element(102), config.ObjectTypeCostReferenceParameter, config.ElementCostReferenceParameter));
            // An element coded itself goes by its own code.
            config.ElementCostReferenceParameter.FromString(RevitUtilities.DefaultElementCostReferenceParameterName);
            Assert.Equal("CW-1", RevitUtilities.TypeCode(Element(101), config.ObjectTypeCostReferenceParameter, config.ElementCostReferenceParameter));
        }

        [Fact]
        public void DashboardShowsKeyFiguresAndInsightDataOfTheActiveItem()
        {
            _project.SelectedItem = _project.FindItemByPosition("1.");

            // The result is a two-dimensional array: column 0 of row 0 is the figure's name,
            // column 3 its value as text.
            Array figures = _project.KeyFigures.EvaluateProjectKeyfigures(_project.ActiveItem);
            var cost = new SigmaKeyfigure { Name = figures.GetValue(0, 0) as string, Value = figures.GetValue(0, 3) as string };
            Assert.Equal("Cost", cost.Name);
            // DiagramValue is the figure's value as a number: 37.8 * 80 = 3024, compared to six
            // decimals.
            Assert.Equal(37.8 * 80, cost.DiagramValue, 6);

            ISigmaInsightViewTree tree = _project.InsightViews[0].Setup.CreateTree();
            tree.Build(_project.ActiveItem);
            var stream = new ComStream();
            // SaveToStream leaves the position at the end, so the stream is rewound before the XML
            // is loaded.
            tree.SaveToStream(stream.UnderlyingStream);
            stream.Seek(0, SeekOrigin.Begin);
            var view = new XmlDocument();
            view.Load(stream);
            Assert.Equal("Walls", view.SelectSingleNode("/ViewData/Item/Text").InnerText);
            Assert.Equal("Brick", view.SelectSingleNode("/ViewData/Item/Item/Text").InnerText);
            // Parsing with the invariant culture reads the decimal point the same way on any
            // machine locale.
            Assert.Equal(37.8 * 80, double.Parse(view.SelectSingleNode("/ViewData/Item/Item/Total").InnerText, System.Globalization.CultureInfo.InvariantCulture), 6);
        }

        [Fact]
        public void QuantityExtractionSendsAnElementsQuantityToTheActiveItem()
        {
            // Position 2.1. is the Slab, linked to element 102.
            _project.SelectedItem = _project.FindItemByPosition("2.1.");
            // The quantity and unit that the window offers for the element's area.
            Parameter area = Element(102).LookupParameter("Area");
            ForgeTypeId unit = RevitUtilities.GetDisplayUnitTypeForParameter(area);
            // The area is converted from Revit's internal units into the display unit and rounded
            // to two decimals, giving 48 for the 48 m2 slab.
            double quantity = Math.Round(Calculator.ConvertRevitQuantityToRealQuantity(area.AsDouble(), unit), 2);

            ISigmaItem item = _project.ActiveItem;
            item["Quantity"] = quantity;
            item["Unit"] = RevitUtilities.GetFriendlyDisplayUnitTypeName(unit);
            // The values are written through the item and then saved, so the file on disk can be
            // checked independently of the open project.
            Assert.True(_project.Save());

            // Components[1].Components[0] is Floors\Slab: the root's second child, after Walls,
            // and its first leaf.
            ComponentElement slab = new SigmaFileRepository().Load(new XmlFileDataProvider(_project.Filename)).RootComponent.Components[1].Components[0];
            Assert.Equal(48, slab.GetRegulatedQuantity(), 6);
            Assert.Equal("m2", slab.Unit);
        }
    }
}
