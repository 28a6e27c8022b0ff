/*
 * Gives a property grid a modal lookup-dialog editor for a Sigma field name. It builds a "table
 * id.category.name" key for the edited property, and gathers the "category.name" keys of every
 * property in the same table that uses this editor. These go to LookupFileForm. When the dialog is
 * confirmed, the primary result becomes the edited value, and the secondary, third and additional
 * results are written into sibling properties whose "category.name" matches the names the form
 * returns.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Collections.Specialized;
using System.Windows.Forms.Design;
using System.Windows.Forms;

namespace AlviRia.Sigma.Integrations.Revit2020.ElementProperties
{
    public class ElementPropertiesLookupTypeEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            // Modal makes the grid offer a button that opens a dialog through EditValue rather
            // than a dropdown.
            return UITypeEditorEditStyle.Modal;
        }
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // Without the editor service no dialog is shown, and the incoming value is returned
            // unchanged.
            IWindowsFormsEditorService svc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
            if (svc != null)
            {
                Ralvavan.Windows.Forms.PropertyTable tbl = context.Instance as Ralvavan.Windows.Forms.PropertyTable;

                // create a mapper string from the revit category name and element field name
                string elementMapper = string.Format("{0}.{1}", context.PropertyDescriptor.Category, context.PropertyDescriptor.Name);
                // For example, table Id "T1", category "Walls" and name "Mark" give "Walls.Mark"
                // and then "T1.Walls.Mark".
                string libraryMapper = string.Format("{0}.{1}", tbl.Id, elementMapper);

                // value should be a string for the sigma field name
                string sfieldName = value == null ? "" : value.ToString();

                // additioal mapped fields from the same lookup form
                StringCollection additionals = new StringCollection();

                // the type name of this editor
                string editor = this.GetType().FullName;
                // The edited property also uses this editor, so its own key is among the
                // additionals.
                foreach (Ralvavan.Windows.Forms.PropertySpec p in tbl.Properties)
                {
                    // The match is on the editor's full type name, so properties bound to other
                    // editors are left out.
                    if (p.EditorTypeName == editor)
                        additionals.Add(string.Format("{0}.{1}", p.Category, p.Name));
                }

                try
                {
                    LookupFileForm f = new LookupFileForm(libraryMapper, elementMapper, sfieldName, additionals);
                    f.Text = context.PropertyDescriptor.Name;
                    // On any result other than OK, nothing is changed and the original value is
                    // returned.
                    if (svc.ShowDialog(f) == DialogResult.OK)
                    {
                        value = f.FormResult.PrimaryParameterValue;

                        // secondary mapped revit element
                        var variableName = f.FormResult.SecondaryParameterName;
                        // An empty name means no secondary mapping. A name that matches no
                        // property is skipped without error.
                        if (variableName.Length > 0)
                        {
                            foreach (Ralvavan.Windows.Forms.PropertySpec p in tbl.Properties)
                            {
                                if (string.Format("{0}.{1}", p.Category, p.Name) == variableName)
                                {
                                    // Matching uses the "category.name" key, but the table indexer
                                    // takes only the property name.
                                    tbl[p.Name] = f.FormResult.SecondaryParameterValue;
                                    break;
                                }
                            }
                        }

                        // tertiary mapped revit element
                        variableName = f.FormResult.ThirdParameterName;
                        // The third result uses the same lookup-and-assign rule as the secondary
                        // one.
                        if (variableName.Length > 0)
                        {
                            foreach (Ralvavan.Windows.Forms.PropertySpec p in tbl.Properties)
                            {
                                if (string.Format("{0}.{1}", p.Category, p.Name) == variableName)
                                {
                                    tbl[p.Name] = f.FormResult.ThirdParameterValue;
                                    break;
                                }
                            }
                        }

                        // additional mapped revit elements
                        foreach (AdditionalLibraryMapping m in f.FormResult.AdditionalLibraryMappings)
                        {
                            // Each additional mapping targets one property, and mappings with an
                            // empty name are skipped.
                            variableName = m.RevitParameterName;
                            if (variableName.Length > 0)
                            {
                                foreach (Ralvavan.Windows.Forms.PropertySpec p in tbl.Properties)
                                {
                                    if (string.Format("{0}.{1}", p.Category, p.Name) == variableName)
                                    {
                                        tbl[p.Name] = m.SigmaFieldValue;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    string message = ex.Message;
                    // A bare throw rethrows the exception with its original stack trace.
                    throw;
                }
            }

            // Returns the primary value chosen in the form, or the value passed in.
            return value;
        }
    }
}
