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
	public class CorrectedRounding
	{
		private string roundingNodeField;
		
		private double roundingValueField;
		
		private bool roundingValueFieldSpecified;
		
		[XmlElement(Form = XmlSchemaForm.Unqualified)]
		public string RoundingNode
		{
			get
			{
				return this.roundingNodeField;
			}
			set
			{
				this.roundingNodeField = value;
			}
		}
		
		[XmlElement(Form = XmlSchemaForm.Unqualified)]
		public double RoundingValue
		{
			get
			{
				return this.roundingValueField;
			}
			set
			{
				this.roundingValueField = value;
			}
		}

		[XmlIgnore]
		public bool RoundingValueSpecified
		{
			get
			{
				return this.roundingValueFieldSpecified;
			}
			set
			{
				this.roundingValueFieldSpecified = value;
			}
		}
	}
}
