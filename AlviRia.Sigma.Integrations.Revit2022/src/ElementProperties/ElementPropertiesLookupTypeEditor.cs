/*
 * Provides a modal property-grid editor that opens a lookup dialog for one property of a
 * PropertyTable and writes the picked values back into that table. EditValue builds a
 * "Category.Name" key for the edited property and prefixes it with the table's Id. It also
 * collects the names of the table's properties that use this same editor and passes them to the
 * dialog. On OK, the primary value becomes the edited property's new value. The secondary, third
 * and additional mapped values go into the table properties whose "Category.Name" matches the
 * names the dialog returns.
 */
using AlviRia.Sigma.Data;
using Ralvavan.Windows.Forms;

using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;

namespace AlviRia.Sigma.Integrations.Revit2026.ElementProperties
{
    public class ElementPropertiesLookupTypeEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            // Modal makes the property grid show an ellipsis button that calls EditValue when
            // clicked.
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // Without this service no dialog is shown and the incoming value is returned
            // unchanged.
            IWindowsFormsEditorService edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));

            if (edSvc != null)
            {
                PropertyTable valueList = context.Instance as PropertyTable;
                string categoryNameValue = string.Format(@"{0}.{1}", context.PropertyDescriptor.Category, context.PropertyDescriptor.Name);
                // For example, table Id "42", category "Library" and name "Code" give
                // "42.Library.Code".
                string categoryNameValueKey = string.Format(@"{0}.{1}", valueList.Id, categoryNameValue);
                // A null property value reaches the dialog as an empty string.
                string primaryParameterValue = value == null ? string.Empty : value.ToString();

                StringCollection additionalPropertyNames = new StringCollection();
                // Comparing each PropertySpec's editor name with this type's full name picks out
                // properties edited by this same lookup, the edited property included.
                string propertyEditorTypeName = GetType().FullName;

                //iterate the valueList properties to find the additional properties used for this property
                foreach (PropertySpec pspec in valueList.Properties)
                {
                    if (pspec.EditorTypeName == propertyEditorTypeName)
                        additionalPropertyNames.Add(string.Format(@"{0}.{1}", pspec.Category, pspec.Name));
                }

                try
                {
                    LookupFileForm lookupFileForm = new LookupFileForm(
                        categoryNameValueKey,
                        categoryNameValue,
                        primaryParameterValue,
                        additionalPropertyNames
                        )
                    { Text = context.PropertyDescriptor.Name };

                    if (edSvc.ShowDialog(lookupFileForm) == System.Windows.Forms.DialogResult.OK)
                    {
                        // Assigning value here is what makes the grid apply the primary result to
                        // the edited property when it is returned below.
                        value = lookupFileForm.FormResult.PrimaryParameterValue;

                        string categoryNameName = lookupFileForm.FormResult.SecondaryParameterName;

                        // An empty name means no secondary target; otherwise only the first
                        // property whose Category.Name matches is set, because of the break.
                        if (categoryNameName.Length > 0)
                        {
                            foreach (PropertySpec pspec in valueList.Properties)
                            {
                                if (string.Format(@"{0}.{1}", pspec.Category, pspec.Name) == categoryNameName)
                                {
                                    valueList[pspec.Name] = lookupFileForm.FormResult.SecondaryParameterValue;

                                    break;
                                }
                            }
                        }

                        // The same variable is reused for the third target, matched the same way.
                        categoryNameName = lookupFileForm.FormResult.ThirdParameterName;

                        if (categoryNameName.Length > 0)
                        {
                            foreach (PropertySpec pspec in valueList.Properties)
                            {
                                if (string.Format(@"{0}.{1}", pspec.Category, pspec.Name) == categoryNameName)
                                {
                                    valueList[pspec.Name] = lookupFileForm.FormResult.ThirdParameterValue;

                                    break;
                                }
                            }
                        }

                        // Mappings are applied in order, so a later mapping naming the same
                        // property overwrites an earlier one.
                        foreach (AdditionalLibraryMapping additionalLibraryMapping in lookupFileForm.FormResult.AdditionalLibraryMappings)
                        {
                            categoryNameName = additionalLibraryMapping.RevitParameterName;

                            if (categoryNameName.Length > 0)
                            {
                                foreach (PropertySpec pspec in valueList.Properties)
                                {
                                    if (string.Format(@"{0}.{1}", pspec.Category, pspec.Name) == categoryNameName)
                                    {
                                        valueList[pspec.Name] = additionalLibraryMapping.SigmaFieldValue;

                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    string s = ex.Message;
                    // The bare throw rethrows the original exception with its stack trace, so
                    // dialog failures still reach the caller.
                    throw;
                }
            }
            // If the dialog is cancelled, the original value comes back and the grid keeps it.
            return value;
        }
    }
}
