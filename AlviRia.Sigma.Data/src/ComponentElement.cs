using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace AlviRia.Sigma.Data
{
    /// <summary>
    /// One line of the cost breakdown: a component with its quantity, prices, links to model
    /// elements (ExternalData), custom field values and child components.
    /// </summary>
    [Serializable]
    [GeneratedCode("xsd", "4.8.3928.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public class ComponentElement
    {
        [XmlAttribute]
        public string Level { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string Position { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public ComponentElementNumber Number { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public ComponentElementName Name { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public ComponentElementNote Note { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string Operation { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string Category { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string Unit { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public double AmountMin { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public ComponentElementAmountTyp AmountTyp { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public double AmountMax { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public double Amount { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string ProductionUnit { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public ComponentElementProductionRate ProductionRate { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public double QuantityUnregulated { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public double UnitPriceMin { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public double UnitPriceTyp { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public double UnitPriceMax { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public double UnitPrice { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public ComponentElementProductionUnitPrice ProductionUnitPrice { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string Currency { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public double CostPrice { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public double ItemPrice { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public ComponentElementRegCostPrice RegCostPrice { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public ComponentElementRegulation Regulation { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public ComponentElementStdSpread StdSpread { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public int Prioritet { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public ComponentElementProfit Profit { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public ComponentElementIncome Income { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string Flags { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public ComponentElementCompareUnitPrice CompareUnitPrice { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public ComponentElementCompareSalesPrice CompareSalesPrice { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public ComponentElementNowValuePercentage NowValuePercentage { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public ComponentElementNowValue NowValue { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public ComponentElementRemainPercentage RemainPercentage { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public ComponentElementRemain Remain { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public ComponentElementDamagePercentage DamagePercentage { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public double DamageQuantity { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public ComponentElementDamage Damage { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public double DamageNowValue { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public ComponentElementLegalCostPercentage LegalCostPercentage { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public ComponentElementLegalCost LegalCost { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string KeyWords { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public double ServiceUnitPrice { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public double ServiceTotalPrice { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public ComponentElementReAllocateInfo ReAllocateInfo { get; set; }

        [XmlArray(Form = XmlSchemaForm.Unqualified)]
        [XmlArrayItem("Item", Form = XmlSchemaForm.Unqualified)]
        public ExternalDataElementItemCollection ExternalData { get; set; }

        [XmlArray(Form = XmlSchemaForm.Unqualified)]
        [XmlArrayItem("Item", Form = XmlSchemaForm.Unqualified)]
        public List<CustomFieldValue> CustomFieldValues { get; set; }

        [XmlArray(Form = XmlSchemaForm.Unqualified)]
        [XmlArrayItem("Component", Form = XmlSchemaForm.Unqualified)]
        public List<ComponentElement> Components { get; set; }

        /// <summary>
        /// Whether the quantity was given as a formula (kept in AmountTyp.Formula).
        /// </summary>
        [XmlIgnore]
        public bool HasFormula
        {
            get { return !string.IsNullOrEmpty(AmountTyp?.Formula); }
        }

        /// <summary>
        /// Sets the quantity: minimum, typical, maximum and the unregulated quantity all take the
        /// value, and a formula given before is dropped.
        /// </summary>
        public void SetQuantity(double quantity)
        {
            if (AmountTyp == null)
                AmountTyp = new ComponentElementAmountTyp();
            AmountTyp.Value = quantity;
            AmountTyp.Formula = null;
            AmountMin = quantity;
            AmountMax = quantity;
            Amount = quantity;
            QuantityUnregulated = quantity;
        }

        /// <summary>
        /// Sets the quantity from an arithmetic formula with invariant numbers, such as
        /// "2.5*3/2"; the formula is kept beside its result.
        /// </summary>
        public void SetQuantity(string formula)
        {
            SetQuantity(Convert.ToDouble(new DataTable { Locale = CultureInfo.InvariantCulture }.Compute(formula, null), CultureInfo.InvariantCulture));
            AmountTyp.Formula = formula;
        }

        /// <summary>
        /// The quantity after regulation: the unregulated quantity times the Regulation factor.
        /// </summary>
        public double GetRegulatedQuantity()
        {
            return QuantityUnregulated * (Regulation == null ? 1 : Regulation.Value);
        }

        /// <summary>
        /// The value of the named property (case ignored) as invariant text; the wrapper
        /// properties give their Value. Null when there is no such property or it has no value.
        /// </summary>
        public string GetPropertyValue(string propertyName)
        {
            PropertyInfo property = GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            object value = property?.GetValue(this, null);
            PropertyInfo wrapped = value?.GetType().GetProperty("Value");
            if (wrapped != null)
                value = wrapped.GetValue(value, null);
            return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }

    [Serializable]
    [GeneratedCode("xsd", "4.8.3928.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true)]
    public class ComponentElementReAllocateInfo
    {
        [XmlAttribute]
        public bool Enabled { get; set; }

        [XmlAttribute]
        public double MaxPercent { get; set; }
    }
}
