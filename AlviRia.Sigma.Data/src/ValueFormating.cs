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
	public class ValueFormating
	{
		private double shownPercentageDecimalsField;
		
		private double shownQuantityDecimalsField;
		
		private double shownFloatDecimalsField;
		
		[XmlElement(Form = XmlSchemaForm.Unqualified)]
		public double ShownPercentageDecimals
		{
			get
			{
				return this.shownPercentageDecimalsField;
			}
			set
			{
				this.shownPercentageDecimalsField = value;
			}
		}
		
		[XmlElement(Form = XmlSchemaForm.Unqualified)]
		public double ShownQuantityDecimals
		{
			get
			{
				return this.shownQuantityDecimalsField;
			}
			set
			{
				this.shownQuantityDecimalsField = value;
			}
		}
		
		[XmlElement(Form = XmlSchemaForm.Unqualified)]
		public double ShownFloatDecimals
		{
			get
			{
				return this.shownFloatDecimalsField;
			}
			set
			{
				this.shownFloatDecimalsField = value;
			}
		}
	}
}
