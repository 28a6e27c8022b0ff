/*
 * Opens a modal lookup dialog for one property of a property table. The chosen primary value
 * becomes the new property value, and the secondary, third and additional mapped values are
 * written into other properties of the same table. Both the dialog's parameter names and the
 * table's properties are identified by "Category.Name" keys.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using AlviRia.Sigma.Data.EfCore;
using Ralvavan.Windows.Forms;

namespace AlviRia.Sigma.Integrations.Revit2026.ElementProperties
{
    public class ElementPropertiesLookupTypeEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            // Modal makes the property grid offer an ellipsis button that calls EditValue.
            return UITypeEditorEditStyle.Modal;
        }

        public override Object EditValue(ITypeDescriptorContext context, IServiceProvider provider, Object value)
        {
            var editorService = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));

            // Without the editor service no dialog is shown and the incoming value is returned
            // unchanged.
            if (editorService != null)
            {
                var table = context.Instance as PropertyTable;
                var elementName = String.Format("{0}.{1}", context.PropertyDescriptor.Category, context.PropertyDescriptor.Name);
                // For example, table Id "T1", category "Door" and name "Code" give "Door.Code" and
                // then "T1.Door.Code".
                var fullName = String.Format("{0}.{1}", table.Id, elementName);
                // A null value reaches the dialog as an empty string.
                var elementValue = value == null ? "" : value.ToString();
                var additionalParameters = new StringCollection();
                var typeName = GetType().FullName;

                // Every property whose editor is this same type is passed to the dialog as a
                // "Category.Name" key, including the property being edited.
                foreach (var propertySpec in table.Properties)
                {
                    if (propertySpec.EditorTypeName == typeName) 
                        additionalParameters.Add(String.Format("{0}.{1}", propertySpec.Category, propertySpec.Name));
                }

                try
                {
                    var form = new LookupFileForm(fullName, elementName, elementValue, additionalParameters)
                    {
                        Text = context.PropertyDescriptor.Name
                    };

                    var result = editorService.ShowDialog(form);

                    // Any other result leaves the returned value as it came in and the table
                    // untouched.
                    if (result == DialogResult.OK)
                    {
                        value = form.FormResult.PrimaryParameterValue;
                        var name = form.FormResult.SecondaryParameterName;

                        // An empty name means no secondary target. Otherwise the first property
                        // whose key matches is assigned through the table indexer by Name, and an
                        // unmatched name is ignored.
                        if (name.Length > 0)
                        {
                            foreach (var propertySpec in table.Properties)
                            {
                                if (String.Format("{0}.{1}", propertySpec.Category, propertySpec.Name) == name)
                                {
                                    table[propertySpec.Name] = form.FormResult.SecondaryParameterValue;
                                    break;
                                }
                            }
                        }
                        // The third parameter uses the same key lookup as the secondary one.
                        name = form.FormResult.ThirdParameterName;
                        if (name.Length > 0)
                        {
                            foreach (var propertySpec in table.Properties)
                            {
                                if (String.Format("{0}.{1}", propertySpec.Category, propertySpec.Name) == name)
                                {
                                    table[propertySpec.Name] = form.FormResult.ThirdParameterValue;
                                    break;
                                }
                            }
                        }

                        //logic to apply additional created values
                        foreach (var additionalMapping in form.FormResult.AdditionalLibraryMappings)
                        {
                            // Each additional mapping is matched by key the same way. Mappings
                            // with empty or unmatched names are skipped.
                            name = additionalMapping.RevitParameterName;
                            if (name.Length > 0)
                            {
                                foreach (var propertySpec in table.Properties)
                                {
                                    if (String.Format("{0}.{1}", propertySpec.Category, propertySpec.Name) == name)
                                    {
                                        table[propertySpec.Name] = additionalMapping.SigmaFieldValue;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // A bare throw rethrows with the original stack trace intact.
                    throw;//don't handle these exceptions
                }
            }

            return value;
        }
    }
}
