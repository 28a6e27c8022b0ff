namespace AlviRia.Sigma.Data {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class ColumnState {
        private Check positionField;
        
        private bool positionFieldSpecified;
        
        private Check damagePercentageSelectedField;
        
        private bool damagePercentageSelectedFieldSpecified;
        
        private Check numberField;
        
        private bool numberFieldSpecified;
        
        private Check nameField;
        
        private bool nameFieldSpecified;
        
        private Check dependencyField;
        
        private bool dependencyFieldSpecified;
        
        private Check noteMarkField;
        
        private bool noteMarkFieldSpecified;
        
        private Check operationField;
        
        private bool operationFieldSpecified;
        
        private Check categoryField;
        
        private bool categoryFieldSpecified;

        private Check unitField;

        private bool unitFieldSpecified;

        private Check amountMinField;

        private bool amountMinFieldSpecified;

        private Check amountTypField;

        private bool amountTypFieldSpecified;

        private Check amountMaxField;

        private bool amountMaxFieldSpecified;

        private Check amountField;

        private bool amountFieldSpecified;

        private Check productionUnitField;

        private bool productionUnitFieldSpecified;

        private Check productionRateField;

        private bool productionRateFieldSpecified;

        private Check absoluteQuantityUnregulatedField;

        private bool absoluteQuantityUnregulatedFieldSpecified;

        private Check absoluteQuantityField;

        private bool absoluteQuantityFieldSpecified;

        private Check unitPriceMinField;

        private bool unitPriceMinFieldSpecified;

        private Check unitPriceTypField;

        private bool unitPriceTypFieldSpecified;

        private Check unitPriceMaxField;

        private bool unitPriceMaxFieldSpecified;

        private Check unitPriceField;

        private bool unitPriceFieldSpecified;

        private Check productionUnitPriceField;

        private bool productionUnitPriceFieldSpecified;

        private Check currencyField;

        private bool currencyFieldSpecified;

        private Check costPriceField;

        private bool costPriceFieldSpecified;

        private Check itemPriceField;

        private bool itemPriceFieldSpecified;

        private Check regCostPriceField;

        private bool regCostPriceFieldSpecified;

        private Check absoluteRegCostPriceField;

        private bool absoluteRegCostPriceFieldSpecified;

        private Check regulationField;

        private bool regulationFieldSpecified;

        private Check stdSpreadField;

        private bool stdSpreadFieldSpecified;

        private Check prioritetField;

        private bool prioritetFieldSpecified;

        private Check nowValueFollowPercentageField;

        private bool nowValueFollowPercentageFieldSpecified;

        private Check profitField;

        private bool profitFieldSpecified;

        private Check incomeField;

        private bool incomeFieldSpecified;

        private Check unitIncomeField;

        private bool unitIncomeFieldSpecified;

        private Check costPriceContribution1Field;

        private bool costPriceContribution1FieldSpecified;

        private Check costPriceContribution2Field;

        private bool costPriceContribution2FieldSpecified;

        private Check costPriceContribution3Field;

        private bool costPriceContribution3FieldSpecified;

        private Check costPriceContribution4Field;

        private bool costPriceContribution4FieldSpecified;

        private Check costPriceContribution5Field;

        private bool costPriceContribution5FieldSpecified;

        private Check costPriceWithContributionField;

        private bool costPriceWithContributionFieldSpecified;

        private Check absoluteCostPriceWithContributionField;

        private bool absoluteCostPriceWithContributionFieldSpecified;

        private Check salesPriceContribution1Field;

        private bool salesPriceContribution1FieldSpecified;

        private Check salesPriceContribution2Field;

        private bool salesPriceContribution2FieldSpecified;

        private Check salesPriceContribution3Field;

        private bool salesPriceContribution3FieldSpecified;

        private Check salesPriceContribution4Field;

        private bool salesPriceContribution4FieldSpecified;

        private Check salesPriceContribution5Field;

        private bool salesPriceContribution5FieldSpecified;

        private Check reallocatedIncomeField;

        private bool reallocatedIncomeFieldSpecified;

        private Check salesPriceBeforeDiscountField;

        private bool salesPriceBeforeDiscountFieldSpecified;

        private Check absoluteSalesPriceBeforeDiscountField;

        private bool absoluteSalesPriceBeforeDiscountFieldSpecified;

        private Check discountContribution1Field;

        private bool discountContribution1FieldSpecified;

        private Check discountContribution2Field;

        private bool discountContribution2FieldSpecified;

        private Check discountContribution3Field;

        private bool discountContribution3FieldSpecified;

        private Check discountContribution4Field;

        private bool discountContribution4FieldSpecified;

        private Check discountContribution5Field;

        private bool discountContribution5FieldSpecified;

        private Check discountContributionPercentageField;

        private bool discountContributionPercentageFieldSpecified;

        private Check discountContributionAdjustmentField;

        private bool discountContributionAdjustmentFieldSpecified;

        private Check totalDiscountPercentageField;

        private bool totalDiscountPercentageFieldSpecified;

        private Check totalDiscountAmountField;

        private bool totalDiscountAmountFieldSpecified;

        private Check unitDiscountField;

        private bool unitDiscountFieldSpecified;

        private Check flagsField;

        private bool flagsFieldSpecified;

        private Check noteField;

        private bool noteFieldSpecified;

        private Check unitSalesPriceField;

        private bool unitSalesPriceFieldSpecified;

        private Check salesPriceField;

        private bool salesPriceFieldSpecified;

        private Check absoluteSalesPriceField;

        private bool absoluteSalesPriceFieldSpecified;

        private Check totalProfitMarginField;

        private bool totalProfitMarginFieldSpecified;

        private Check totalIncomeField;

        private bool totalIncomeFieldSpecified;

        private Check absoluteTotalIncomeField;

        private bool absoluteTotalIncomeFieldSpecified;

        private Check compareUnitPriceField;

        private bool compareUnitPriceFieldSpecified;

        private Check compareSalesPriceField;

        private bool compareSalesPriceFieldSpecified;

        private Check absoluteComparePriceField;

        private bool absoluteComparePriceFieldSpecified;

        private Check nowValuePercentageField;

        private bool nowValuePercentageFieldSpecified;

        private Check nowValueField;

        private bool nowValueFieldSpecified;

        private Check remainPercentageField;

        private bool remainPercentageFieldSpecified;

        private Check remainField;

        private bool remainFieldSpecified;

        private Check damagePercentageField;

        private bool damagePercentageFieldSpecified;

        private Check damageQuantityField;

        private bool damageQuantityFieldSpecified;

        private Check damageField;

        private bool damageFieldSpecified;

        private Check damageNowValueField;

        private bool damageNowValueFieldSpecified;

        private Check damageBaseField;

        private bool damageBaseFieldSpecified;

        private Check damageBaseNowValueField;

        private bool damageBaseNowValueFieldSpecified;

        private Check legalCostPercentageField;

        private bool legalCostPercentageFieldSpecified;

        private Check legalCostField;

        private bool legalCostFieldSpecified;

        private Check keyWordsField;

        private bool keyWordsFieldSpecified;

        private Check serviceUnitPriceField;

        private bool serviceUnitPriceFieldSpecified;

        private Check serviceTotalPriceField;

        private bool serviceTotalPriceFieldSpecified;

        private Check unitTimeField;

        private bool unitTimeFieldSpecified;

        private Check totalTimeField;

        private bool totalTimeFieldSpecified;

        private Check roundingField;

        private bool roundingFieldSpecified;

        private Check quantityUnregulatedField;

        private bool quantityUnregulatedFieldSpecified;

        private Check quantityRegulationField;

        private bool quantityRegulationFieldSpecified;

        private Check quantityRegulatedField;

        private bool quantityRegulatedFieldSpecified;

        private Check relativeQuantityUnregulatedField;

        private bool relativeQuantityUnregulatedFieldSpecified;

        private Check relativeQuantityField;

        private bool relativeQuantityFieldSpecified;

        private Check relativeSalesPriceField;

        private bool relativeSalesPriceFieldSpecified;

        private Check projectTotalIncomeField;

        private bool projectTotalIncomeFieldSpecified;

        private Check projectRegCostPriceField;

        private bool projectRegCostPriceFieldSpecified;

        private Check projectComparePriceField;

        private bool projectComparePriceFieldSpecified;

        private Check projectSalesPriceField;

        private bool projectSalesPriceFieldSpecified;

        private Check relativeTotalIncomeField;

        private bool relativeTotalIncomeFieldSpecified;

        private Check relativeComparePriceField;

        private bool relativeComparePriceFieldSpecified;

        private Check relativeRegCostPriceField;

        private bool relativeRegCostPriceFieldSpecified;

        private Check relativeCostPriceWithContributionField;

        private bool relativeCostPriceWithContributionFieldSpecified;

        private Check projectCostPriceWithContributionField;

        private bool projectCostPriceWithContributionFieldSpecified;

        private Check dBResAField;

        private bool dBResAFieldSpecified;

        private Check dBResBField;

        private bool dBResBFieldSpecified;

        private Check dBResCField;

        private bool dBResCFieldSpecified;

        private Check dBResDField;

        private bool dBResDFieldSpecified;

        private Check dBResEField;

        private bool dBResEFieldSpecified;

        private Check dBResSubTotalField;

        private bool dBResSubTotalFieldSpecified;

        private Check dBResSalesAField;

        private bool dBResSalesAFieldSpecified;

        private Check dBResSalesBField;

        private bool dBResSalesBFieldSpecified;

        private Check dBResSalesCField;

        private bool dBResSalesCFieldSpecified;

        private Check dBResSalesDField;

        private bool dBResSalesDFieldSpecified;

        private Check dBResSalesEField;

        private bool dBResSalesEFieldSpecified;

        private Check totalItemPriceField;

        private bool totalItemPriceFieldSpecified;

        private Check totalSalesPriceField;

        private bool totalSalesPriceFieldSpecified;

        private Check totalProfitField;

        private bool totalProfitFieldSpecified;

        private Check reAllocatedIncomeField;

        private bool reAllocatedIncomeFieldSpecified;

        private Check projectQuantityUnregulatedField;

        private bool projectQuantityUnregulatedFieldSpecified;

        private Check projectQuantityField;

        private bool projectQuantityFieldSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check Position {
            get {
                return this.positionField;
            }
            set {
                this.positionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PositionSpecified {
            get {
                return this.positionFieldSpecified;
            }
            set {
                this.positionFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check DamagePercentageSelected {
            get {
                return this.damagePercentageSelectedField;
            }
            set {
                this.damagePercentageSelectedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DamagePercentageSelectedSpecified {
            get {
                return this.damagePercentageSelectedFieldSpecified;
            }
            set {
                this.damagePercentageSelectedFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check Number {
            get {
                return this.numberField;
            }
            set {
                this.numberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NumberSpecified {
            get {
                return this.numberFieldSpecified;
            }
            set {
                this.numberFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NameSpecified {
            get {
                return this.nameFieldSpecified;
            }
            set {
                this.nameFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check Dependency {
            get {
                return this.dependencyField;
            }
            set {
                this.dependencyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DependencySpecified {
            get {
                return this.dependencyFieldSpecified;
            }
            set {
                this.dependencyFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check NoteMark {
            get {
                return this.noteMarkField;
            }
            set {
                this.noteMarkField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NoteMarkSpecified {
            get {
                return this.noteMarkFieldSpecified;
            }
            set {
                this.noteMarkFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check Operation {
            get {
                return this.operationField;
            }
            set {
                this.operationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool OperationSpecified {
            get {
                return this.operationFieldSpecified;
            }
            set {
                this.operationFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check Category {
            get {
                return this.categoryField;
            }
            set {
                this.categoryField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CategorySpecified {
            get {
                return this.categoryFieldSpecified;
            }
            set {
                this.categoryFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check Unit {
            get {
                return this.unitField;
            }
            set {
                this.unitField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UnitSpecified {
            get {
                return this.unitFieldSpecified;
            }
            set {
                this.unitFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check AmountMin {
            get {
                return this.amountMinField;
            }
            set {
                this.amountMinField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AmountMinSpecified {
            get {
                return this.amountMinFieldSpecified;
            }
            set {
                this.amountMinFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check AmountTyp {
            get {
                return this.amountTypField;
            }
            set {
                this.amountTypField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AmountTypSpecified {
            get {
                return this.amountTypFieldSpecified;
            }
            set {
                this.amountTypFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check AmountMax {
            get {
                return this.amountMaxField;
            }
            set {
                this.amountMaxField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AmountMaxSpecified {
            get {
                return this.amountMaxFieldSpecified;
            }
            set {
                this.amountMaxFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check Amount {
            get {
                return this.amountField;
            }
            set {
                this.amountField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AmountSpecified {
            get {
                return this.amountFieldSpecified;
            }
            set {
                this.amountFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check ProductionUnit {
            get {
                return this.productionUnitField;
            }
            set {
                this.productionUnitField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ProductionUnitSpecified {
            get {
                return this.productionUnitFieldSpecified;
            }
            set {
                this.productionUnitFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check ProductionRate {
            get {
                return this.productionRateField;
            }
            set {
                this.productionRateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ProductionRateSpecified {
            get {
                return this.productionRateFieldSpecified;
            }
            set {
                this.productionRateFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check AbsoluteQuantityUnregulated {
            get {
                return this.absoluteQuantityUnregulatedField;
            }
            set {
                this.absoluteQuantityUnregulatedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AbsoluteQuantityUnregulatedSpecified {
            get {
                return this.absoluteQuantityUnregulatedFieldSpecified;
            }
            set {
                this.absoluteQuantityUnregulatedFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check AbsoluteQuantity {
            get {
                return this.absoluteQuantityField;
            }
            set {
                this.absoluteQuantityField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AbsoluteQuantitySpecified {
            get {
                return this.absoluteQuantityFieldSpecified;
            }
            set {
                this.absoluteQuantityFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check UnitPriceMin {
            get {
                return this.unitPriceMinField;
            }
            set {
                this.unitPriceMinField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UnitPriceMinSpecified {
            get {
                return this.unitPriceMinFieldSpecified;
            }
            set {
                this.unitPriceMinFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check UnitPriceTyp {
            get {
                return this.unitPriceTypField;
            }
            set {
                this.unitPriceTypField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UnitPriceTypSpecified {
            get {
                return this.unitPriceTypFieldSpecified;
            }
            set {
                this.unitPriceTypFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check UnitPriceMax {
            get {
                return this.unitPriceMaxField;
            }
            set {
                this.unitPriceMaxField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UnitPriceMaxSpecified {
            get {
                return this.unitPriceMaxFieldSpecified;
            }
            set {
                this.unitPriceMaxFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check UnitPrice {
            get {
                return this.unitPriceField;
            }
            set {
                this.unitPriceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UnitPriceSpecified {
            get {
                return this.unitPriceFieldSpecified;
            }
            set {
                this.unitPriceFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check ProductionUnitPrice {
            get {
                return this.productionUnitPriceField;
            }
            set {
                this.productionUnitPriceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ProductionUnitPriceSpecified {
            get {
                return this.productionUnitPriceFieldSpecified;
            }
            set {
                this.productionUnitPriceFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check Currency {
            get {
                return this.currencyField;
            }
            set {
                this.currencyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CurrencySpecified {
            get {
                return this.currencyFieldSpecified;
            }
            set {
                this.currencyFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check CostPrice {
            get {
                return this.costPriceField;
            }
            set {
                this.costPriceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CostPriceSpecified {
            get {
                return this.costPriceFieldSpecified;
            }
            set {
                this.costPriceFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check ItemPrice {
            get {
                return this.itemPriceField;
            }
            set {
                this.itemPriceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ItemPriceSpecified {
            get {
                return this.itemPriceFieldSpecified;
            }
            set {
                this.itemPriceFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check RegCostPrice {
            get {
                return this.regCostPriceField;
            }
            set {
                this.regCostPriceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RegCostPriceSpecified {
            get {
                return this.regCostPriceFieldSpecified;
            }
            set {
                this.regCostPriceFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check AbsoluteRegCostPrice {
            get {
                return this.absoluteRegCostPriceField;
            }
            set {
                this.absoluteRegCostPriceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AbsoluteRegCostPriceSpecified {
            get {
                return this.absoluteRegCostPriceFieldSpecified;
            }
            set {
                this.absoluteRegCostPriceFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check Regulation {
            get {
                return this.regulationField;
            }
            set {
                this.regulationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RegulationSpecified {
            get {
                return this.regulationFieldSpecified;
            }
            set {
                this.regulationFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check StdSpread {
            get {
                return this.stdSpreadField;
            }
            set {
                this.stdSpreadField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool StdSpreadSpecified {
            get {
                return this.stdSpreadFieldSpecified;
            }
            set {
                this.stdSpreadFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check Prioritet {
            get {
                return this.prioritetField;
            }
            set {
                this.prioritetField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PrioritetSpecified {
            get {
                return this.prioritetFieldSpecified;
            }
            set {
                this.prioritetFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check NowValueFollowPercentage {
            get {
                return this.nowValueFollowPercentageField;
            }
            set {
                this.nowValueFollowPercentageField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NowValueFollowPercentageSpecified {
            get {
                return this.nowValueFollowPercentageFieldSpecified;
            }
            set {
                this.nowValueFollowPercentageFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check Profit {
            get {
                return this.profitField;
            }
            set {
                this.profitField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ProfitSpecified {
            get {
                return this.profitFieldSpecified;
            }
            set {
                this.profitFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check Income {
            get {
                return this.incomeField;
            }
            set {
                this.incomeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IncomeSpecified {
            get {
                return this.incomeFieldSpecified;
            }
            set {
                this.incomeFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check UnitIncome {
            get {
                return this.unitIncomeField;
            }
            set {
                this.unitIncomeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UnitIncomeSpecified {
            get {
                return this.unitIncomeFieldSpecified;
            }
            set {
                this.unitIncomeFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check CostPriceContribution1 {
            get {
                return this.costPriceContribution1Field;
            }
            set {
                this.costPriceContribution1Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CostPriceContribution1Specified {
            get {
                return this.costPriceContribution1FieldSpecified;
            }
            set {
                this.costPriceContribution1FieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check CostPriceContribution2 {
            get {
                return this.costPriceContribution2Field;
            }
            set {
                this.costPriceContribution2Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CostPriceContribution2Specified {
            get {
                return this.costPriceContribution2FieldSpecified;
            }
            set {
                this.costPriceContribution2FieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check CostPriceContribution3 {
            get {
                return this.costPriceContribution3Field;
            }
            set {
                this.costPriceContribution3Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CostPriceContribution3Specified {
            get {
                return this.costPriceContribution3FieldSpecified;
            }
            set {
                this.costPriceContribution3FieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check CostPriceContribution4 {
            get {
                return this.costPriceContribution4Field;
            }
            set {
                this.costPriceContribution4Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CostPriceContribution4Specified {
            get {
                return this.costPriceContribution4FieldSpecified;
            }
            set {
                this.costPriceContribution4FieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check CostPriceContribution5 {
            get {
                return this.costPriceContribution5Field;
            }
            set {
                this.costPriceContribution5Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CostPriceContribution5Specified {
            get {
                return this.costPriceContribution5FieldSpecified;
            }
            set {
                this.costPriceContribution5FieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check CostPriceWithContribution {
            get {
                return this.costPriceWithContributionField;
            }
            set {
                this.costPriceWithContributionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CostPriceWithContributionSpecified {
            get {
                return this.costPriceWithContributionFieldSpecified;
            }
            set {
                this.costPriceWithContributionFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check AbsoluteCostPriceWithContribution {
            get {
                return this.absoluteCostPriceWithContributionField;
            }
            set {
                this.absoluteCostPriceWithContributionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AbsoluteCostPriceWithContributionSpecified {
            get {
                return this.absoluteCostPriceWithContributionFieldSpecified;
            }
            set {
                this.absoluteCostPriceWithContributionFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check SalesPriceContribution1 {
            get {
                return this.salesPriceContribution1Field;
            }
            set {
                this.salesPriceContribution1Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SalesPriceContribution1Specified {
            get {
                return this.salesPriceContribution1FieldSpecified;
            }
            set {
                this.salesPriceContribution1FieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check SalesPriceContribution2 {
            get {
                return this.salesPriceContribution2Field;
            }
            set {
                this.salesPriceContribution2Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SalesPriceContribution2Specified {
            get {
                return this.salesPriceContribution2FieldSpecified;
            }
            set {
                this.salesPriceContribution2FieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check SalesPriceContribution3 {
            get {
                return this.salesPriceContribution3Field;
            }
            set {
                this.salesPriceContribution3Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SalesPriceContribution3Specified {
            get {
                return this.salesPriceContribution3FieldSpecified;
            }
            set {
                this.salesPriceContribution3FieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check SalesPriceContribution4 {
            get {
                return this.salesPriceContribution4Field;
            }
            set {
                this.salesPriceContribution4Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SalesPriceContribution4Specified {
            get {
                return this.salesPriceContribution4FieldSpecified;
            }
            set {
                this.salesPriceContribution4FieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check SalesPriceContribution5 {
            get {
                return this.salesPriceContribution5Field;
            }
            set {
                this.salesPriceContribution5Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SalesPriceContribution5Specified {
            get {
                return this.salesPriceContribution5FieldSpecified;
            }
            set {
                this.salesPriceContribution5FieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check ReallocatedIncome {
            get {
                return this.reallocatedIncomeField;
            }
            set {
                this.reallocatedIncomeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ReallocatedIncomeSpecified {
            get {
                return this.reallocatedIncomeFieldSpecified;
            }
            set {
                this.reallocatedIncomeFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check SalesPriceBeforeDiscount {
            get {
                return this.salesPriceBeforeDiscountField;
            }
            set {
                this.salesPriceBeforeDiscountField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SalesPriceBeforeDiscountSpecified {
            get {
                return this.salesPriceBeforeDiscountFieldSpecified;
            }
            set {
                this.salesPriceBeforeDiscountFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check AbsoluteSalesPriceBeforeDiscount {
            get {
                return this.absoluteSalesPriceBeforeDiscountField;
            }
            set {
                this.absoluteSalesPriceBeforeDiscountField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AbsoluteSalesPriceBeforeDiscountSpecified {
            get {
                return this.absoluteSalesPriceBeforeDiscountFieldSpecified;
            }
            set {
                this.absoluteSalesPriceBeforeDiscountFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check DiscountContribution1 {
            get {
                return this.discountContribution1Field;
            }
            set {
                this.discountContribution1Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DiscountContribution1Specified {
            get {
                return this.discountContribution1FieldSpecified;
            }
            set {
                this.discountContribution1FieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check DiscountContribution2 {
            get {
                return this.discountContribution2Field;
            }
            set {
                this.discountContribution2Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DiscountContribution2Specified {
            get {
                return this.discountContribution2FieldSpecified;
            }
            set {
                this.discountContribution2FieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check DiscountContribution3 {
            get {
                return this.discountContribution3Field;
            }
            set {
                this.discountContribution3Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DiscountContribution3Specified {
            get {
                return this.discountContribution3FieldSpecified;
            }
            set {
                this.discountContribution3FieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check DiscountContribution4 {
            get {
                return this.discountContribution4Field;
            }
            set {
                this.discountContribution4Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DiscountContribution4Specified {
            get {
                return this.discountContribution4FieldSpecified;
            }
            set {
                this.discountContribution4FieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check DiscountContribution5 {
            get {
                return this.discountContribution5Field;
            }
            set {
                this.discountContribution5Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DiscountContribution5Specified {
            get {
                return this.discountContribution5FieldSpecified;
            }
            set {
                this.discountContribution5FieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check DiscountContributionPercentage {
            get {
                return this.discountContributionPercentageField;
            }
            set {
                this.discountContributionPercentageField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DiscountContributionPercentageSpecified {
            get {
                return this.discountContributionPercentageFieldSpecified;
            }
            set {
                this.discountContributionPercentageFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check DiscountContributionAdjustment {
            get {
                return this.discountContributionAdjustmentField;
            }
            set {
                this.discountContributionAdjustmentField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DiscountContributionAdjustmentSpecified {
            get {
                return this.discountContributionAdjustmentFieldSpecified;
            }
            set {
                this.discountContributionAdjustmentFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check TotalDiscountPercentage {
            get {
                return this.totalDiscountPercentageField;
            }
            set {
                this.totalDiscountPercentageField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TotalDiscountPercentageSpecified {
            get {
                return this.totalDiscountPercentageFieldSpecified;
            }
            set {
                this.totalDiscountPercentageFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check TotalDiscountAmount {
            get {
                return this.totalDiscountAmountField;
            }
            set {
                this.totalDiscountAmountField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TotalDiscountAmountSpecified {
            get {
                return this.totalDiscountAmountFieldSpecified;
            }
            set {
                this.totalDiscountAmountFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check UnitDiscount {
            get {
                return this.unitDiscountField;
            }
            set {
                this.unitDiscountField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UnitDiscountSpecified {
            get {
                return this.unitDiscountFieldSpecified;
            }
            set {
                this.unitDiscountFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check Flags {
            get {
                return this.flagsField;
            }
            set {
                this.flagsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FlagsSpecified {
            get {
                return this.flagsFieldSpecified;
            }
            set {
                this.flagsFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check Note {
            get {
                return this.noteField;
            }
            set {
                this.noteField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NoteSpecified {
            get {
                return this.noteFieldSpecified;
            }
            set {
                this.noteFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check UnitSalesPrice {
            get {
                return this.unitSalesPriceField;
            }
            set {
                this.unitSalesPriceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UnitSalesPriceSpecified {
            get {
                return this.unitSalesPriceFieldSpecified;
            }
            set {
                this.unitSalesPriceFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check SalesPrice {
            get {
                return this.salesPriceField;
            }
            set {
                this.salesPriceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SalesPriceSpecified {
            get {
                return this.salesPriceFieldSpecified;
            }
            set {
                this.salesPriceFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check AbsoluteSalesPrice {
            get {
                return this.absoluteSalesPriceField;
            }
            set {
                this.absoluteSalesPriceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AbsoluteSalesPriceSpecified {
            get {
                return this.absoluteSalesPriceFieldSpecified;
            }
            set {
                this.absoluteSalesPriceFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check TotalProfitMargin {
            get {
                return this.totalProfitMarginField;
            }
            set {
                this.totalProfitMarginField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TotalProfitMarginSpecified {
            get {
                return this.totalProfitMarginFieldSpecified;
            }
            set {
                this.totalProfitMarginFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check TotalIncome {
            get {
                return this.totalIncomeField;
            }
            set {
                this.totalIncomeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TotalIncomeSpecified {
            get {
                return this.totalIncomeFieldSpecified;
            }
            set {
                this.totalIncomeFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check AbsoluteTotalIncome {
            get {
                return this.absoluteTotalIncomeField;
            }
            set {
                this.absoluteTotalIncomeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AbsoluteTotalIncomeSpecified {
            get {
                return this.absoluteTotalIncomeFieldSpecified;
            }
            set {
                this.absoluteTotalIncomeFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check CompareUnitPrice {
            get {
                return this.compareUnitPriceField;
            }
            set {
                this.compareUnitPriceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CompareUnitPriceSpecified {
            get {
                return this.compareUnitPriceFieldSpecified;
            }
            set {
                this.compareUnitPriceFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check CompareSalesPrice {
            get {
                return this.compareSalesPriceField;
            }
            set {
                this.compareSalesPriceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CompareSalesPriceSpecified {
            get {
                return this.compareSalesPriceFieldSpecified;
            }
            set {
                this.compareSalesPriceFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check AbsoluteComparePrice {
            get {
                return this.absoluteComparePriceField;
            }
            set {
                this.absoluteComparePriceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AbsoluteComparePriceSpecified {
            get {
                return this.absoluteComparePriceFieldSpecified;
            }
            set {
                this.absoluteComparePriceFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check NowValuePercentage {
            get {
                return this.nowValuePercentageField;
            }
            set {
                this.nowValuePercentageField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NowValuePercentageSpecified {
            get {
                return this.nowValuePercentageFieldSpecified;
            }
            set {
                this.nowValuePercentageFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check NowValue {
            get {
                return this.nowValueField;
            }
            set {
                this.nowValueField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NowValueSpecified {
            get {
                return this.nowValueFieldSpecified;
            }
            set {
                this.nowValueFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check RemainPercentage {
            get {
                return this.remainPercentageField;
            }
            set {
                this.remainPercentageField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RemainPercentageSpecified {
            get {
                return this.remainPercentageFieldSpecified;
            }
            set {
                this.remainPercentageFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check Remain {
            get {
                return this.remainField;
            }
            set {
                this.remainField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RemainSpecified {
            get {
                return this.remainFieldSpecified;
            }
            set {
                this.remainFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check DamagePercentage {
            get {
                return this.damagePercentageField;
            }
            set {
                this.damagePercentageField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DamagePercentageSpecified {
            get {
                return this.damagePercentageFieldSpecified;
            }
            set {
                this.damagePercentageFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check DamageQuantity {
            get {
                return this.damageQuantityField;
            }
            set {
                this.damageQuantityField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DamageQuantitySpecified {
            get {
                return this.damageQuantityFieldSpecified;
            }
            set {
                this.damageQuantityFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check Damage {
            get {
                return this.damageField;
            }
            set {
                this.damageField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DamageSpecified {
            get {
                return this.damageFieldSpecified;
            }
            set {
                this.damageFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check DamageNowValue {
            get {
                return this.damageNowValueField;
            }
            set {
                this.damageNowValueField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DamageNowValueSpecified {
            get {
                return this.damageNowValueFieldSpecified;
            }
            set {
                this.damageNowValueFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check DamageBase {
            get {
                return this.damageBaseField;
            }
            set {
                this.damageBaseField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DamageBaseSpecified {
            get {
                return this.damageBaseFieldSpecified;
            }
            set {
                this.damageBaseFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check DamageBaseNowValue {
            get {
                return this.damageBaseNowValueField;
            }
            set {
                this.damageBaseNowValueField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DamageBaseNowValueSpecified {
            get {
                return this.damageBaseNowValueFieldSpecified;
            }
            set {
                this.damageBaseNowValueFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check LegalCostPercentage {
            get {
                return this.legalCostPercentageField;
            }
            set {
                this.legalCostPercentageField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LegalCostPercentageSpecified {
            get {
                return this.legalCostPercentageFieldSpecified;
            }
            set {
                this.legalCostPercentageFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check LegalCost {
            get {
                return this.legalCostField;
            }
            set {
                this.legalCostField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LegalCostSpecified {
            get {
                return this.legalCostFieldSpecified;
            }
            set {
                this.legalCostFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check KeyWords {
            get {
                return this.keyWordsField;
            }
            set {
                this.keyWordsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool KeyWordsSpecified {
            get {
                return this.keyWordsFieldSpecified;
            }
            set {
                this.keyWordsFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check ServiceUnitPrice {
            get {
                return this.serviceUnitPriceField;
            }
            set {
                this.serviceUnitPriceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ServiceUnitPriceSpecified {
            get {
                return this.serviceUnitPriceFieldSpecified;
            }
            set {
                this.serviceUnitPriceFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check ServiceTotalPrice {
            get {
                return this.serviceTotalPriceField;
            }
            set {
                this.serviceTotalPriceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ServiceTotalPriceSpecified {
            get {
                return this.serviceTotalPriceFieldSpecified;
            }
            set {
                this.serviceTotalPriceFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check UnitTime {
            get {
                return this.unitTimeField;
            }
            set {
                this.unitTimeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UnitTimeSpecified {
            get {
                return this.unitTimeFieldSpecified;
            }
            set {
                this.unitTimeFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check TotalTime {
            get {
                return this.totalTimeField;
            }
            set {
                this.totalTimeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TotalTimeSpecified {
            get {
                return this.totalTimeFieldSpecified;
            }
            set {
                this.totalTimeFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check Rounding {
            get {
                return this.roundingField;
            }
            set {
                this.roundingField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RoundingSpecified {
            get {
                return this.roundingFieldSpecified;
            }
            set {
                this.roundingFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check QuantityUnregulated {
            get {
                return this.quantityUnregulatedField;
            }
            set {
                this.quantityUnregulatedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool QuantityUnregulatedSpecified {
            get {
                return this.quantityUnregulatedFieldSpecified;
            }
            set {
                this.quantityUnregulatedFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check QuantityRegulation {
            get {
                return this.quantityRegulationField;
            }
            set {
                this.quantityRegulationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool QuantityRegulationSpecified {
            get {
                return this.quantityRegulationFieldSpecified;
            }
            set {
                this.quantityRegulationFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check QuantityRegulated {
            get {
                return this.quantityRegulatedField;
            }
            set {
                this.quantityRegulatedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool QuantityRegulatedSpecified {
            get {
                return this.quantityRegulatedFieldSpecified;
            }
            set {
                this.quantityRegulatedFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check RelativeQuantityUnregulated {
            get {
                return this.relativeQuantityUnregulatedField;
            }
            set {
                this.relativeQuantityUnregulatedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RelativeQuantityUnregulatedSpecified {
            get {
                return this.relativeQuantityUnregulatedFieldSpecified;
            }
            set {
                this.relativeQuantityUnregulatedFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check RelativeQuantity {
            get {
                return this.relativeQuantityField;
            }
            set {
                this.relativeQuantityField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RelativeQuantitySpecified {
            get {
                return this.relativeQuantityFieldSpecified;
            }
            set {
                this.relativeQuantityFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check RelativeSalesPrice {
            get {
                return this.relativeSalesPriceField;
            }
            set {
                this.relativeSalesPriceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RelativeSalesPriceSpecified {
            get {
                return this.relativeSalesPriceFieldSpecified;
            }
            set {
                this.relativeSalesPriceFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check ProjectTotalIncome {
            get {
                return this.projectTotalIncomeField;
            }
            set {
                this.projectTotalIncomeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ProjectTotalIncomeSpecified {
            get {
                return this.projectTotalIncomeFieldSpecified;
            }
            set {
                this.projectTotalIncomeFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check ProjectRegCostPrice {
            get {
                return this.projectRegCostPriceField;
            }
            set {
                this.projectRegCostPriceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ProjectRegCostPriceSpecified {
            get {
                return this.projectRegCostPriceFieldSpecified;
            }
            set {
                this.projectRegCostPriceFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check ProjectComparePrice {
            get {
                return this.projectComparePriceField;
            }
            set {
                this.projectComparePriceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ProjectComparePriceSpecified {
            get {
                return this.projectComparePriceFieldSpecified;
            }
            set {
                this.projectComparePriceFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check ProjectSalesPrice {
            get {
                return this.projectSalesPriceField;
            }
            set {
                this.projectSalesPriceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ProjectSalesPriceSpecified {
            get {
                return this.projectSalesPriceFieldSpecified;
            }
            set {
                this.projectSalesPriceFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check RelativeTotalIncome {
            get {
                return this.relativeTotalIncomeField;
            }
            set {
                this.relativeTotalIncomeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RelativeTotalIncomeSpecified {
            get {
                return this.relativeTotalIncomeFieldSpecified;
            }
            set {
                this.relativeTotalIncomeFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check RelativeComparePrice {
            get {
                return this.relativeComparePriceField;
            }
            set {
                this.relativeComparePriceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RelativeComparePriceSpecified {
            get {
                return this.relativeComparePriceFieldSpecified;
            }
            set {
                this.relativeComparePriceFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check RelativeRegCostPrice {
            get {
                return this.relativeRegCostPriceField;
            }
            set {
                this.relativeRegCostPriceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RelativeRegCostPriceSpecified {
            get {
                return this.relativeRegCostPriceFieldSpecified;
            }
            set {
                this.relativeRegCostPriceFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check RelativeCostPriceWithContribution {
            get {
                return this.relativeCostPriceWithContributionField;
            }
            set {
                this.relativeCostPriceWithContributionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RelativeCostPriceWithContributionSpecified {
            get {
                return this.relativeCostPriceWithContributionFieldSpecified;
            }
            set {
                this.relativeCostPriceWithContributionFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check ProjectCostPriceWithContribution {
            get {
                return this.projectCostPriceWithContributionField;
            }
            set {
                this.projectCostPriceWithContributionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ProjectCostPriceWithContributionSpecified {
            get {
                return this.projectCostPriceWithContributionFieldSpecified;
            }
            set {
                this.projectCostPriceWithContributionFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check DBResA {
            get {
                return this.dBResAField;
            }
            set {
                this.dBResAField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DBResASpecified {
            get {
                return this.dBResAFieldSpecified;
            }
            set {
                this.dBResAFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check DBResB {
            get {
                return this.dBResBField;
            }
            set {
                this.dBResBField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DBResBSpecified {
            get {
                return this.dBResBFieldSpecified;
            }
            set {
                this.dBResBFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check DBResC {
            get {
                return this.dBResCField;
            }
            set {
                this.dBResCField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DBResCSpecified {
            get {
                return this.dBResCFieldSpecified;
            }
            set {
                this.dBResCFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check DBResD {
            get {
                return this.dBResDField;
            }
            set {
                this.dBResDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DBResDSpecified {
            get {
                return this.dBResDFieldSpecified;
            }
            set {
                this.dBResDFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check DBResE {
            get {
                return this.dBResEField;
            }
            set {
                this.dBResEField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DBResESpecified {
            get {
                return this.dBResEFieldSpecified;
            }
            set {
                this.dBResEFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check DBResSubTotal {
            get {
                return this.dBResSubTotalField;
            }
            set {
                this.dBResSubTotalField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DBResSubTotalSpecified {
            get {
                return this.dBResSubTotalFieldSpecified;
            }
            set {
                this.dBResSubTotalFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check DBResSalesA {
            get {
                return this.dBResSalesAField;
            }
            set {
                this.dBResSalesAField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DBResSalesASpecified {
            get {
                return this.dBResSalesAFieldSpecified;
            }
            set {
                this.dBResSalesAFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check DBResSalesB {
            get {
                return this.dBResSalesBField;
            }
            set {
                this.dBResSalesBField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DBResSalesBSpecified {
            get {
                return this.dBResSalesBFieldSpecified;
            }
            set {
                this.dBResSalesBFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check DBResSalesC {
            get {
                return this.dBResSalesCField;
            }
            set {
                this.dBResSalesCField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DBResSalesCSpecified {
            get {
                return this.dBResSalesCFieldSpecified;
            }
            set {
                this.dBResSalesCFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check DBResSalesD {
            get {
                return this.dBResSalesDField;
            }
            set {
                this.dBResSalesDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DBResSalesDSpecified {
            get {
                return this.dBResSalesDFieldSpecified;
            }
            set {
                this.dBResSalesDFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check DBResSalesE {
            get {
                return this.dBResSalesEField;
            }
            set {
                this.dBResSalesEField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DBResSalesESpecified {
            get {
                return this.dBResSalesEFieldSpecified;
            }
            set {
                this.dBResSalesEFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check TotalItemPrice {
            get {
                return this.totalItemPriceField;
            }
            set {
                this.totalItemPriceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TotalItemPriceSpecified {
            get {
                return this.totalItemPriceFieldSpecified;
            }
            set {
                this.totalItemPriceFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check TotalSalesPrice {
            get {
                return this.totalSalesPriceField;
            }
            set {
                this.totalSalesPriceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TotalSalesPriceSpecified {
            get {
                return this.totalSalesPriceFieldSpecified;
            }
            set {
                this.totalSalesPriceFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check TotalProfit {
            get {
                return this.totalProfitField;
            }
            set {
                this.totalProfitField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TotalProfitSpecified {
            get {
                return this.totalProfitFieldSpecified;
            }
            set {
                this.totalProfitFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check ReAllocatedIncome {
            get {
                return this.reAllocatedIncomeField;
            }
            set {
                this.reAllocatedIncomeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ReAllocatedIncomeSpecified {
            get {
                return this.reAllocatedIncomeFieldSpecified;
            }
            set {
                this.reAllocatedIncomeFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check ProjectQuantityUnregulated {
            get {
                return this.projectQuantityUnregulatedField;
            }
            set {
                this.projectQuantityUnregulatedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ProjectQuantityUnregulatedSpecified {
            get {
                return this.projectQuantityUnregulatedFieldSpecified;
            }
            set {
                this.projectQuantityUnregulatedFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Check ProjectQuantity {
            get {
                return this.projectQuantityField;
            }
            set {
                this.projectQuantityField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ProjectQuantitySpecified {
            get {
                return this.projectQuantityFieldSpecified;
            }
            set {
                this.projectQuantityFieldSpecified = value;
            }
        }
    }
}
