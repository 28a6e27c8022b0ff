/*
 * Drives the add-in's element commands and property dialog against a small model file whose
 * element 100 is preselected. The hide, isolate and reset commands are loaded by name and run as
 * Revit would run them, then checked through the view's temporary visibility. The property dialog
 * and the keynote lookup dialog are modal, so the tests do the user's part from a timer tick or a
 * Shown handler, keep any exception, close the dialog with OK and rethrow afterwards. Thus a
 * failed check cannot leave a dialog open and hang the run.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using AlviRia.Sigma.Data;
using AlviRia.Sigma.Integrations.Revit2026;
using AlviRia.Sigma.Integrations.Revit2026.ElementProperties;
using AlviRia.Sigma.Model;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Ralvavan.Windows.Forms;
using Xunit;
using Application = Autodesk.Revit.ApplicationServices.Application;
using Form = System.Windows.Forms.Form;
using View = Autodesk.Revit.DB.View;

namespace Sigma.Integrations.Revit.Tests
{
    /// <summary>The "View Properties" and "Element Properties" panels: hide, isolate, reset; the property grid and its lookup.</summary>
    public class ElementPropertiesTests
    {
        private readonly UIApplication _uiApplication = new UIApplication(new Application());
        private readonly Document _document;

        /// <summary>
        /// Element 100 carries a material and a read-only Area; the selection line makes 100 the
        /// active document's selection, which the commands act on.
        /// </summary>
        public ElementPropertiesTests()
        {
            string path = Path.GetTempFileName();
            File.WriteAllLines(path, new[]
            {
                "material; id=20; Name=Concrete; Keynote=M-01",
                "type; id=10; Category=Walls; Family=Basic Wall; Name=Brick 300; Description=Cavity wall; Keynote=21.1",
                "element; id=100; Category=Walls; Type=10; Length=8 m; Area:readonly=21.6 m2; Comments=South; Materials=20 21.6 m2 4.32 m3",
                "element; id=101; Category=Walls; Type=10; Length=6 m",
                "selection; ids=100",
            });
            // OpenAndActivateDocument makes the model the active UI document, so ActiveView and
            // ActiveUIDocument.Selection are available; once it is open the file is no longer
            // needed.
            _document = _uiApplication.OpenAndActivateDocument(path).Document;
            File.Delete(path);
        }

        private Element Element(int id) => _document.GetElement(new ElementId(id));

        private Result Run(string command)
        {
            string message = "";
            // The command class is found by name in the add-in's assembly; the true argument makes
            // a misspelt name throw instead of returning null.
            var type = typeof(RevitUtilities).Assembly.GetType("AlviRia.Sigma.Integrations.Revit2026.ElementProperties." + command, true);
            // The message the command could fill in is discarded; only the Result is checked.
            return ((IExternalCommand)Activator.CreateInstance(type)).Execute(new ExternalCommandData(_uiApplication), ref message, new ElementSet());
        }

        /// <summary>
        /// Visibility as seen through the view's temporary hide/isolate mode, which all three
        /// commands change.
        /// </summary>
        private bool Shown(View view, int id) => view.IsElementVisibleInTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate, new ElementId(id));

        [Fact]
        public void TheSelectionIsHiddenOrIsolatedUntilTheViewIsReset()
        {
            View view = _document.ActiveView;
            Assert.Equal(Result.Succeeded, Run("HideElementsCommand"));
            Assert.False(Shown(view, 100));
            Assert.True(Shown(view, 101));
            Assert.Equal(Result.Succeeded, Run("ResetElementsCommand"));
            Assert.True(Shown(view, 100));

            Assert.Equal(Result.Succeeded, Run("IsolateElementsCommand"));
            Assert.True(Shown(view, 100));
            Assert.False(Shown(view, 101));
            _uiApplication.ActiveUIDocument.Selection.SetElementIds(new ElementId[0]);
            Assert.Equal(Result.Succeeded, Run("HideElementsCommand"));
            Assert.False(Shown(view, 101));
            Assert.Equal(Result.Succeeded, Run("ResetElementsCommand"));
            // Reset ends the temporary mode entirely, not just the last hide.
            Assert.False(view.IsInTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate));
        }

        [Fact]
        public void ThePropertyGridShowsTheElementAndWritesEditedValuesBack()
        {
            string[] tabs = null, rows = null;
            UITypeEditor commentsEditor = null, areaEditor = null;
            Exception error = null;
            // ShowElementProperties blocks in a modal dialog, so the form is reached from a timer
            // whose ticks run inside that dialog's message loop, polling every 100 ms until the
            // form exists.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                var form = System.Windows.Forms.Application.OpenForms.OfType<ElementPropertiesForm>().FirstOrDefault();
                if (form == null) return;
                // The timer stops before any work so the checks and the OK click run once only.
                timer.Stop();
                try
                {
                    tabs = form.Controls.OfType<TabControl>().Single().TabPages.Cast<TabPage>().Select(p => p.Text).ToArray();
                    var grids = form.Controls.OfType<TabControl>().Single().TabPages.Cast<TabPage>().Select(p => p.Controls.OfType<PropertyGrid>().Single()).ToArray();
                    GridItem root = grids[0].SelectedGridItem;
                    while (root.Parent != null) root = root.Parent;
                    var items = root.GridItems.Cast<GridItem>().SelectMany(category => category.GridItems.Cast<GridItem>()).ToList();
                    // Each property becomes "Category.Label=Value", such as "Data.Comments=South".
                    rows = items.Select(i => $"{i.Parent.Label}.{i.Label}={i.Value}").ToArray();
                    commentsEditor = (UITypeEditor)items.Single(i => i.Label == "Comments").PropertyDescriptor.GetEditor(typeof(UITypeEditor));
                    areaEditor = (UITypeEditor)items.Single(i => i.Label == "Area").PropertyDescriptor.GetEditor(typeof(UITypeEditor));
                    items.Single(i => i.Label == "Comments").PropertyDescriptor.SetValue(grids[0].SelectedObject, "North");
                    items.Single(i => i.Label == "Area").PropertyDescriptor.SetValue(grids[0].SelectedObject, "99 m2");
                    TypeDescriptor.GetProperties(grids[1].SelectedObject)["Description"].SetValue(grids[1].SelectedObject, "Garden wall");
                }
                catch (Exception ex) { error = ex; }
                form.Controls.OfType<Button>().Single(b => b.Text == "OK").PerformClick();
            };
            timer.Start();

            // The private static method is chosen by its exact signature (UIApplication, Element,
            // bool).
            var show = typeof(RevitUtilities).Assembly.GetType("AlviRia.Sigma.Integrations.Revit2026.ElementProperties.ElementPropertiesCommand")
                .GetMethod("ShowElementProperties", BindingFlags.NonPublic | BindingFlags.Static, null, new[] { typeof(UIApplication), typeof(Element), typeof(bool) }, null);
            // The dialog writes edited values into the document, which needs an open transaction;
            // Commit keeps them for the checks below.
            using (var transaction = new Transaction(_document, "Show Element Properties"))
            {
                transaction.Start();
                Assert.True((bool)show.Invoke(null, new object[] { _uiApplication, Element(100), false }));
                transaction.Commit();
            }
            timer.Dispose();
            if (error != null) throw error;

            // One tab for the element, one for its type and one for each material, here Concrete.
            Assert.Equal(new[] { "Element", "Object type", "Concrete" }, tabs);
            Assert.Contains("General.Category=Walls", rows);
            Assert.Contains("Data.Comments=South", rows);
            Assert.Contains("Data.Area=21.6 m2", rows);
            Assert.IsType<ElementPropertiesLookupTypeEditor>(commentsEditor);
            // A read-only parameter offers no lookup editor.
            Assert.Null(areaEditor);
            Assert.Equal("North", Element(100).LookupParameter("Comments").AsString());
            Assert.Equal("21.6 m2", Element(100).LookupParameter("Area").AsValueString());
            Assert.Equal("Garden wall", Element(10).LookupParameter("Description").AsString());
        }

        [Fact]
        public void ACodeIsLookedUpInASigmaFileWithItsName()
        {
            string sigmaFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".sig");
            var repository = new SigmaFileRepository();
            SigmaFile file = repository.CreateDefaultSigmaFile();
            // Two components numbered 21.1 and 21.2; the lookup should preselect the type's
            // current keynote and return the one picked.
            repository.FindOrCreateComponent("Cavity wall", file).Number.Value = "21.1";
            repository.FindOrCreateComponent("Concrete wall", file).Number.Value = "21.2";
            repository.Save(new XmlFileDataProvider(sigmaFile), file);

            var table = new PropertyTable("ObjectType");
            RevitUtilities.CollectParameters(Element(10).Parameters, table);
            // The table is built from type 10's parameters, so its Keynote is 21.1 and its
            // Description "Cavity wall".
            PropertyDescriptor keynote = TypeDescriptor.GetProperties(table)["Keynote"];
            var service = new EditorService(form =>
            {
                // The typed path is what the lookup dialog loads its components from and later
                // remembers.
                form.Controls.OfType<TextBox>().Single().Text = sigmaFile;
                ListView components = form.Controls.OfType<ListView>().Single();
                Assert.Equal("21.1", components.SelectedItems[0].Text);
                components.Items.Cast<ListViewItem>().Single(i => i.Text == "21.2").Selected = true;
                // The combo box names the table property that receives the picked component's
                // name.
                Assert.Equal("Data.Description", form.Controls.OfType<ComboBox>().Single().SelectedItem);
            });

            object value = keynote.GetEditor(typeof(UITypeEditor)) is UITypeEditor editor ? editor.EditValue(new Context(table, keynote), service, "21.1") : null;
            File.Delete(sigmaFile);

            Assert.Equal("21.2", value);
            // Picking 21.2 also wrote its component's name, "Concrete wall", into Description.
            Assert.Equal("Concrete wall", table["Description"]);
            // The file name is remembered under the property's full key,
            // "ObjectType.Data.Keynote".
            Assert.Equal(sigmaFile, LookupFileForm.GetLookupSigmaFileName("ObjectType.Data.Keynote"));
        }

        /// <summary>
        /// The minimum context an editor needs: the edited object and its property; with no
        /// container or services, and changes always allowed.
        /// </summary>
        private class Context : ITypeDescriptorContext
        {
            public Context(object instance, PropertyDescriptor property) { Instance = instance; PropertyDescriptor = property; }
            public IContainer Container => null;
            public object Instance { get; }
            public PropertyDescriptor PropertyDescriptor { get; }
            public object GetService(Type serviceType) => null;
            public void OnComponentChanged() { }
            public bool OnComponentChanging() => true;
        }

        /// <summary>Shows the editor's dialog as the grid does; the user's part is done when it is shown, then OK.</summary>
        private class EditorService : IWindowsFormsEditorService, IServiceProvider
        {
            private readonly Action<Form> _user;
            public EditorService(Action<Form> user) { _user = user; }
            /// <summary>
            /// Answers only for the editor service, so the editor shows its dialog through
            /// ShowDialog below.
            /// </summary>
            public object GetService(Type serviceType) => serviceType == typeof(IWindowsFormsEditorService) ? this : null;
            public void CloseDropDown() { }
            public void DropDownControl(Control control) { }

            public DialogResult ShowDialog(Form dialog)
            {
                Exception error = null;
                dialog.Shown += (s, e) =>
                {
                    try { _user(dialog); } catch (Exception ex) { error = ex; }
                    // OK is clicked even after a failed check so the modal dialog closes.
                    dialog.AcceptButton.PerformClick();
                };
                DialogResult result = dialog.ShowDialog();
                // The failure is thrown only once the dialog is gone.
                return error == null ? result : throw error;
            }
        }
    }
}
