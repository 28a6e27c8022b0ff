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
	public class TopPercentageModule
	{
		private bool includeOtherField;

		private bool includeOtherFieldSpecified;

		private bool useSalesPriceField;

		private bool useSalesPriceFieldSpecified;

		private List<TopPercentageModuleItem> percentageRowsField;

		[XmlElement(Form = XmlSchemaForm.Unqualified)]
		public bool IncludeOther
		{
			get
			{
				return this.includeOtherField;
			}
			set
			{
				this.includeOtherField = value;
			}
		}

		[XmlIgnore]
		public bool IncludeOtherSpecified
		{
			get
			{
				return this.includeOtherFieldSpecified;
			}
			set
			{
				this.includeOtherFieldSpecified = value;
			}
		}

		[XmlElement(Form = XmlSchemaForm.Unqualified)]
		public bool UseSalesPrice
		{
			get
			{
				return this.useSalesPriceField;
			}
			set
			{
				this.useSalesPriceField = value;
			}
		}

		[XmlIgnore]
		public bool UseSalesPriceSpecified
		{
			get
			{
				return this.useSalesPriceFieldSpecified;
			}
			set
			{
				this.useSalesPriceFieldSpecified = value;
			}
		}

		[XmlArray(Form = XmlSchemaForm.Unqualified)]
		[XmlArrayItem("Item", Form = XmlSchemaForm.Unqualified, IsNullable = false)]
		public List<TopPercentageModuleItem> PercentageRows
		{
			get
			{
				return this.percentageRowsField;
			}
			set
			{
				this.percentageRowsField = value;
			}
		}
	}
}
