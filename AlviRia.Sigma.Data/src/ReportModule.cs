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
	public class ReportModule
	{
		private string[] reportConstantsField;
		
		[XmlArray(Form = XmlSchemaForm.Unqualified)]
		[XmlArrayItem("Item", Form = XmlSchemaForm.Unqualified, IsNullable = false)]
		public string[] ReportConstants
		{
			get
			{
				return this.reportConstantsField;
			}
			set
			{
				this.reportConstantsField = value;
			}
		}
	}
}
