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
	public class ProjectInfo
	{
		private string exchangeDataField;
		
		private PropertiesPropertySet[] propertiesField;
		
		private KeyFiguresItem[] keyFiguresField;
		
		private string projectNameField;
		
		private string projectIdField;
		
		private string companyNameField;
		
		private string authorNameField;
		
		private string projectCommentField;
		
		private string templateFileNameField;
		
		private string projectFileNameField;
		
		private double vATField;
		
		private bool vATFieldSpecified;
		
		private bool useVATField;
		
		private bool useVATFieldSpecified;
		
		private string customerNameField;
		
		private string customerNumberField;
		
		private string projectNumberField;
		
		private string sTARKOrderNumberField;
		
		private string dBTypeValField;
		
		private string languageField;
		
		private float calculationIndexField;
		
		private bool calculationIndexFieldSpecified;
		
		private bool spellCheckLimitField;
		
		private bool spellCheckLimitFieldSpecified;
		
		private string spellCheckLevelsField;
		
		private bool roundingEnabledField;
		
		private bool roundingEnabledFieldSpecified;
		
		private string roundingNoOfDigitsField;
		
		private string roundingNoOfLevelsField;
		
		private string roundingColumnField;
		
		private string roundingDiffField;
		
		private bool allowEditEndSheetField;
		
		private bool allowEditEndSheetFieldSpecified;
		
		private bool allowEditResourceGridField;
		
		private bool allowEditResourceGridFieldSpecified;
		
		[XmlElement(Form = XmlSchemaForm.Unqualified)]
		public string ExchangeData
		{
			get
			{
				return this.exchangeDataField;
			}
			set
			{
				this.exchangeDataField = value;
			}
		}
		
		[XmlArray(Form = XmlSchemaForm.Unqualified)]
		[XmlArrayItem("PropertySet", Form = XmlSchemaForm.Unqualified, IsNullable = false)]
		public PropertiesPropertySet[] Properties
		{
			get
			{
				return this.propertiesField;
			}
			set
			{
				this.propertiesField = value;
			}
		}
		
		[XmlArray(Form = XmlSchemaForm.Unqualified)]
		[XmlArrayItem("Item", Form = XmlSchemaForm.Unqualified, IsNullable = false)]
		public KeyFiguresItem[] KeyFigures
		{
			get
			{
				return this.keyFiguresField;
			}
			set
			{
				this.keyFiguresField = value;
			}
		}
		
		[XmlElement(Form = XmlSchemaForm.Unqualified)]
		public string ProjectName
		{
			get
			{
				return this.projectNameField;
			}
			set
			{
				this.projectNameField = value;
			}
		}
		
		[XmlElement(Form = XmlSchemaForm.Unqualified)]
		public string ProjectId
		{
			get
			{
				return this.projectIdField;
			}
			set
			{
				this.projectIdField = value;
			}
		}
		
		[XmlElement(Form = XmlSchemaForm.Unqualified)]
		public string CompanyName
		{
			get
			{
				return this.companyNameField;
			}
			set
			{
				this.companyNameField = value;
			}
		}
		
		[XmlElement(Form = XmlSchemaForm.Unqualified)]
		public string AuthorName
		{
			get
			{
				return this.authorNameField;
			}
			set
			{
				this.authorNameField = value;
			}
		}
		
		[XmlElement(Form = XmlSchemaForm.Unqualified)]
		public string ProjectComment
		{
			get
			{
				return this.projectCommentField;
			}
			set
			{
				this.projectCommentField = value;
			}
		}
		
		[XmlElement(Form = XmlSchemaForm.Unqualified)]
		public string TemplateFileName
		{
			get
			{
				return this.templateFileNameField;
			}
			set
			{
				this.templateFileNameField = value;
			}
		}
		
		[XmlElement(Form = XmlSchemaForm.Unqualified)]
		public string ProjectFileName
		{
			get
			{
				return this.projectFileNameField;
			}
			set
			{
				this.projectFileNameField = value;
			}
		}
		
		[XmlElement(Form = XmlSchemaForm.Unqualified)]
		public double VAT
		{
			get
			{
				return this.vATField;
			}
			set
			{
				this.vATField = value;
			}
		}

		[XmlIgnore]
		public bool VATSpecified
		{
			get
			{
				return this.vATFieldSpecified;
			}
			set
			{
				this.vATFieldSpecified = value;
			}
		}
		
		[XmlElement(Form = XmlSchemaForm.Unqualified)]
		public bool UseVAT
		{
			get
			{
				return this.useVATField;
			}
			set
			{
				this.useVATField = value;
			}
		}

		[XmlIgnore]
		public bool UseVATSpecified
		{
			get
			{
				return this.useVATFieldSpecified;
			}
			set
			{
				this.useVATFieldSpecified = value;
			}
		}
		
		[XmlElement(Form = XmlSchemaForm.Unqualified)]
		public string CustomerName
		{
			get
			{
				return this.customerNameField;
			}
			set
			{
				this.customerNameField = value;
			}
		}
		
		[XmlElement(Form = XmlSchemaForm.Unqualified)]
		public string CustomerNumber
		{
			get
			{
				return this.customerNumberField;
			}
			set
			{
				this.customerNumberField = value;
			}
		}
		
		[XmlElement(Form = XmlSchemaForm.Unqualified)]
		public string ProjectNumber
		{
			get
			{
				return this.projectNumberField;
			}
			set
			{
				this.projectNumberField = value;
			}
		}
		
		[XmlElement(Form = XmlSchemaForm.Unqualified)]
		public string STARKOrderNumber
		{
			get
			{
				return this.sTARKOrderNumberField;
			}
			set
			{
				this.sTARKOrderNumberField = value;
			}
		}
		
		[XmlElement(Form = XmlSchemaForm.Unqualified)]
		public string DBTypeVal
		{
			get
			{
				return this.dBTypeValField;
			}
			set
			{
				this.dBTypeValField = value;
			}
		}
		
		[XmlElement(Form = XmlSchemaForm.Unqualified)]
		public string Language
		{
			get
			{
				return this.languageField;
			}
			set
			{
				this.languageField = value;
			}
		}
		
		[XmlElement(Form = XmlSchemaForm.Unqualified)]
		public float CalculationIndex
		{
			get
			{
				return this.calculationIndexField;
			}
			set
			{
				this.calculationIndexField = value;
			}
		}

		[XmlIgnore]
		public bool CalculationIndexSpecified
		{
			get
			{
				return this.calculationIndexFieldSpecified;
			}
			set
			{
				this.calculationIndexFieldSpecified = value;
			}
		}
		
		[XmlElement(Form = XmlSchemaForm.Unqualified)]
		public bool SpellCheckLimit
		{
			get
			{
				return this.spellCheckLimitField;
			}
			set
			{
				this.spellCheckLimitField = value;
			}
		}

		[XmlIgnore]
		public bool SpellCheckLimitSpecified
		{
			get
			{
				return this.spellCheckLimitFieldSpecified;
			}
			set
			{
				this.spellCheckLimitFieldSpecified = value;
			}
		}
		
		[XmlElement(Form = XmlSchemaForm.Unqualified, DataType = "nonNegativeInteger")]
		public string SpellCheckLevels
		{
			get
			{
				return this.spellCheckLevelsField;
			}
			set
			{
				this.spellCheckLevelsField = value;
			}
		}
		
		[XmlElement(Form = XmlSchemaForm.Unqualified)]
		public bool RoundingEnabled
		{
			get
			{
				return this.roundingEnabledField;
			}
			set
			{
				this.roundingEnabledField = value;
			}
		}

		[XmlIgnore]
		public bool RoundingEnabledSpecified
		{
			get
			{
				return this.roundingEnabledFieldSpecified;
			}
			set
			{
				this.roundingEnabledFieldSpecified = value;
			}
		}
		
		[XmlElement(Form = XmlSchemaForm.Unqualified, DataType = "integer")]
		public string RoundingNoOfDigits
		{
			get
			{
				return this.roundingNoOfDigitsField;
			}
			set
			{
				this.roundingNoOfDigitsField = value;
			}
		}
		
		[XmlElement(Form = XmlSchemaForm.Unqualified, DataType = "nonNegativeInteger")]
		public string RoundingNoOfLevels
		{
			get
			{
				return this.roundingNoOfLevelsField;
			}
			set
			{
				this.roundingNoOfLevelsField = value;
			}
		}
		
		[XmlElement(Form = XmlSchemaForm.Unqualified)]
		public string RoundingColumn
		{
			get
			{
				return this.roundingColumnField;
			}
			set
			{
				this.roundingColumnField = value;
			}
		}
		
		[XmlElement(Form = XmlSchemaForm.Unqualified)]
		public string RoundingDiff
		{
			get
			{
				return this.roundingDiffField;
			}
			set
			{
				this.roundingDiffField = value;
			}
		}
		
		[XmlElement(Form = XmlSchemaForm.Unqualified)]
		public bool AllowEditEndSheet
		{
			get
			{
				return this.allowEditEndSheetField;
			}
			set
			{
				this.allowEditEndSheetField = value;
			}
		}

		[XmlIgnore]
		public bool AllowEditEndSheetSpecified
		{
			get
			{
				return this.allowEditEndSheetFieldSpecified;
			}
			set
			{
				this.allowEditEndSheetFieldSpecified = value;
			}
		}
		
		[XmlElement(Form = XmlSchemaForm.Unqualified)]
		public bool AllowEditResourceGrid
		{
			get
			{
				return this.allowEditResourceGridField;
			}
			set
			{
				this.allowEditResourceGridField = value;
			}
		}

		[XmlIgnore]
		public bool AllowEditResourceGridSpecified
		{
			get
			{
				return this.allowEditResourceGridFieldSpecified;
			}
			set
			{
				this.allowEditResourceGridFieldSpecified = value;
			}
		}
	}
}
