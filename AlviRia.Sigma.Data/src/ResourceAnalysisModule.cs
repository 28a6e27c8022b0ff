using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace AlviRia.Sigma.Data
{
	[Serializable]
	[GeneratedCode("xsd", "4.8.3928.0")]
	[DebuggerStepThrough]
	[DesignerCategory("code")]
	public class ResourceAnalysisModule
	{
		private double defaultValueField;

		private List<ResourceAnalysisModuleItem> categoryItemsField;

		[XmlElement(Form = XmlSchemaForm.Unqualified)]
		public double DefaultValue
		{
			get
			{
				return this.defaultValueField;
			}
			set
			{
				this.defaultValueField = value;
			}
		}

		[XmlArray(Form = XmlSchemaForm.Unqualified)]
		[XmlArrayItem("Item", Form = XmlSchemaForm.Unqualified, IsNullable = false)]
		public List<ResourceAnalysisModuleItem> CategoryItems
		{
			get
			{
				return this.categoryItemsField;
			}
			set
			{
				this.categoryItemsField = value;
			}
		}
	}
}
