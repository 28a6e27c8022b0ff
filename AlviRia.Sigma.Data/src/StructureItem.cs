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
	public class StructureItem
	{
		private string itemTypeField;
		
		private string subItemTypeField;
		
		private string customFieldIdField;
		
		private string treeCompIndexField;
		
		private string headingLevelField;
		
		private string valueField;
		
		[XmlAttribute]
		public string ItemType
		{
			get
			{
				return this.itemTypeField;
			}
			set
			{
				this.itemTypeField = value;
			}
		}
		
		[XmlAttribute]
		public string SubItemType
		{
			get
			{
				return this.subItemTypeField;
			}
			set
			{
				this.subItemTypeField = value;
			}
		}
		
		[XmlAttribute]
		public string CustomFieldId
		{
			get
			{
				return this.customFieldIdField;
			}
			set
			{
				this.customFieldIdField = value;
			}
		}
		
		[XmlAttribute]
		public string TreeCompIndex
		{
			get
			{
				return this.treeCompIndexField;
			}
			set
			{
				this.treeCompIndexField = value;
			}
		}
		
		[XmlAttribute(DataType = "integer")]
		public string HeadingLevel
		{
			get
			{
				return this.headingLevelField;
			}
			set
			{
				this.headingLevelField = value;
			}
		}
		
		[XmlText]
		public string Value
		{
			get
			{
				return this.valueField;
			}
			set
			{
				this.valueField = value;
			}
		}
	}
}
