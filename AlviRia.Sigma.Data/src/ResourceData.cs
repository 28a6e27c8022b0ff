using System;
using System.CodeDom.Compiler;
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
	public class ResourceData
	{
		private StructureItem[] structureField;

		private object[] itemField;

		[XmlArray(Form = XmlSchemaForm.Unqualified)]
		[XmlArrayItem("Item", Form = XmlSchemaForm.Unqualified, IsNullable = false)]
		public StructureItem[] Structure
		{
			get
			{
				return this.structureField;
			}
			set
			{
				this.structureField = value;
			}
		}

		[XmlElement("Item", Form = XmlSchemaForm.Unqualified)]
		public object[] Item
		{
			get
			{
				return this.itemField;
			}
			set
			{
				this.itemField = value;
			}
		}
	}
}
