using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace AlviRia.Sigma.Data
{
	[Serializable]
	[GeneratedCode("xsd", "4.8.3928.0")]
	[DebuggerStepThrough]
	[DesignerCategory("code")]
	[XmlType(AnonymousType = true)]
	public class TopPercentageModuleItem
	{
		private string nameField;
		
		private string addTypeField;
		
		private double percentageMinValueField;
		
		private string percentageMinValueFormulaField;
		
		private double percentageTypValueField;
		
		private string percentageTypValueFormulaField;
		
		private double percentageMaxValueField;
		
		private string percentageMaxValueFormulaField;
		
		private double percentageValueField;
		
		private string percentageValueFormulaField;
		
		private string baseValueField;
		
		private double regValueField;
		
		[XmlAttribute]
		public string Name
		{
			get
			{
				return this.nameField;
			}
			set
			{
				this.nameField = value;
			}
		}
		
		[XmlAttribute]
		public string AddType
		{
			get
			{
				return this.addTypeField;
			}
			set
			{
				this.addTypeField = value;
			}
		}
		
		[XmlAttribute]
		public double PercentageMinValue
		{
			get
			{
				return this.percentageMinValueField;
			}
			set
			{
				this.percentageMinValueField = value;
			}
		}
		
		[XmlAttribute]
		public string PercentageMinValueFormula
		{
			get
			{
				return this.percentageMinValueFormulaField;
			}
			set
			{
				this.percentageMinValueFormulaField = value;
			}
		}
		
		[XmlAttribute]
		public double PercentageTypValue
		{
			get
			{
				return this.percentageTypValueField;
			}
			set
			{
				this.percentageTypValueField = value;
			}
		}
		
		[XmlAttribute]
		public string PercentageTypValueFormula
		{
			get
			{
				return this.percentageTypValueFormulaField;
			}
			set
			{
				this.percentageTypValueFormulaField = value;
			}
		}
		
		[XmlAttribute]
		public double PercentageMaxValue
		{
			get
			{
				return this.percentageMaxValueField;
			}
			set
			{
				this.percentageMaxValueField = value;
			}
		}
		
		[XmlAttribute]
		public string PercentageMaxValueFormula
		{
			get
			{
				return this.percentageMaxValueFormulaField;
			}
			set
			{
				this.percentageMaxValueFormulaField = value;
			}
		}
		
		[XmlAttribute]
		public double PercentageValue
		{
			get
			{
				return this.percentageValueField;
			}
			set
			{
				this.percentageValueField = value;
			}
		}
		
		[XmlAttribute]
		public string PercentageValueFormula
		{
			get
			{
				return this.percentageValueFormulaField;
			}
			set
			{
				this.percentageValueFormulaField = value;
			}
		}
		
		[XmlAttribute(DataType = "nonNegativeInteger")]
		public string BaseValue
		{
			get
			{
				return this.baseValueField;
			}
			set
			{
				this.baseValueField = value;
			}
		}
		
		[XmlAttribute]
		public double RegValue
		{
			get
			{
				return this.regValueField;
			}
			set
			{
				this.regValueField = value;
			}
		}
	}
}
