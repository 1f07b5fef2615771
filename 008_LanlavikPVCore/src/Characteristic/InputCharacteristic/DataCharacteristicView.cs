namespace Lanlavik.PV.Core.Characteristic.InputCharacteristic
{
    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Characteristic;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;
    using Lanlavik.Windows.Lookups;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;

    public class DataCharacteristicView : EntityViewBase<DataCharacteristic>
    {
        private DynamicCell _dynamicCell = null;

        /// <summary>
        /// concept of plot
        /// </summary>
        public Concept Concept { get; set; }

        static DataCharacteristicView()
        {
            ValueProperty.Changing += (sender, e) => e.EntityView.ValueProperty_Changing(sender, e);
            ValueProperty.Changed += (sender, e) => e.EntityView.ValueProperty_Changed(sender, e);
        }

        /// <summary>
        /// check the range of the proposed value of numeric columns
        /// </summary>
        private void ValueProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<DataCharacteristic, DataCharacteristicView, object> e)
        {
            if (e.EntityView.Kind == CharacteristicKind.Numeric && (e.ProposedValue is string) && e.ProposedValue != null && e.ProposedValue.ToString() != string.Empty)
            {
                //décimal limitation
                Characteristic characteristic = GetCharacteristic();
                if (characteristic != null)
                {
                    decimal decimalValue = decimal.Parse(e.ProposedValue.ToString(),System.Globalization.CultureInfo.CurrentCulture);
                    e.BusinessResult.Merge(ConsistencyRule.CheckNumberRange(decimalValue, characteristic.MinValue, characteristic.MaxValue, e.EntityView, "Value", CommonRule.GetNumericFormat(characteristic.IntegerNumber, characteristic.DecimalNumber)));
                }
            }
        }

        /// <summary>
        /// change current value of numeric columns
        /// </summary>
        private void ValueProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<DataCharacteristic, DataCharacteristicView, object> e)
        {
            if (e.EntityView.Kind == CharacteristicKind.Numeric)
            {
                e.EntityView.Value = (e.CurrentValue != null && e.CurrentValue.ToString() != string.Empty ? (object)decimal.Parse(e.CurrentValue.ToString(), System.Globalization.CultureInfo.CurrentCulture) : null);
            }
        }


        /// <summary>
        /// create dynamic cell that define behavior of columns in the list
        /// </summary>
        public DynamicCell DynamicCell
        {
            get
            {
                if (_dynamicCell == null)
                {
                    switch (Kind)
                    {
                        case CharacteristicKind.Text:
                            _dynamicCell = new DynamicCell(this, ValueProperty.Name, DynamicDataType.Text) { MaxLength = MaxLength.Value };
                            break;
                        case CharacteristicKind.Numeric:
                            _dynamicCell = new DynamicCell(this, ValueProperty.Name, DynamicDataType.Decimal)
                            {
                                FixedDecimal = true,
                                FixedInteger = true,
                                PasteOnlyNumericCharacters = true,
                                FormatText = CommonRule.GetNumericFormat(this.IntegerNumber, this.DecimalNumber)
                            };
                            break;

                        case CharacteristicKind.List:
                            _dynamicCell = new DynamicCell(this, ValueProperty.Name, DynamicDataType.Lookup) { LookupKind = LookupKindsManager.GetKind("LookupCharacteristicValueItems") };
                            LookupCharacteristicValueItemsModule.LookupEvents[_dynamicCell].Initialize += DataCharacteristicView_Initialize;
                            break;

                        case CharacteristicKind.Date:
                            _dynamicCell = new DynamicCell(this, ValueProperty.Name, DynamicDataType.Date);
                            break;

                        case CharacteristicKind.Boolean:
                            _dynamicCell = new DynamicCell(this, ValueProperty.Name, DynamicDataType.Boolean);
                            break;
                    }
                }
                return _dynamicCell;
            }
        }

        void DataCharacteristicView_Initialize(object sender, InitializeLookupModuleEventArgs<LookupCharacteristicValueFilter> e)
        {
            e.Params.CharacteristicId = this.CharacteristicId;
            InitializeConcept();
        }

        /// <summary>
        /// tool tip based on FMO
        /// </summary>
        public string Tooltip
        {
            get
            {
                Characteristic characteristic = GetCharacteristic();
                if (characteristic != null)
                {
                    return characteristic.Tooltip;
                }
                return string.Empty;
            }
        }



        /// <summary>
        /// property to display line if visible
        /// </summary>
        public Visibility RowVisibility
        {
            get
            {
                if (IsVisible == null || !IsVisible.Value)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }
        /// <summary>
        /// get characteristic from entity view
        /// </summary>
        private Characteristic GetCharacteristic()
        {
            BusinessResult<List<Characteristic>> characteristics = Module.InstanceFor<CharacteristicDataProvider>(CharacteristicDataProvider.Description).Load(this.Concept);
            CheckBusinessResult(characteristics);
            return characteristics.Value.FirstOrDefault(c => c.Id == CharacteristicId);

        }

        private void InitializeConcept()
        {
            if (ParentView is Lanlavik.PV.Core.Third.Farm.InputFarm.FarmView)
            {
                this.Concept = Concept.Farm;
            }
            else if (ParentView is Lanlavik.PV.Core.Parcels.Plot.InputPlot.PlotView)
            {
                this.Concept = Concept.Plot;
            }
            else
            {
                this.Concept = Concept.Unknown;
            }
        }

        /// <summary>
        /// Nom de la caractéristique. S'il est associé à un unit, il est affiché en même temps. 
        /// </summary>
        public string NameWithUnit
        {
            get
            {
                if (StringHelper.IsNullOrEmpty(UnitName))
                {
                    return Name;
                }
                else
                {
                    return Name + " (" + UnitName + ")";
                }
            }
        }

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.Guid CharacteristicId
		{
            get { return GetValue<global::System.Guid>(CharacteristicIdProperty); }
            set { SetValue(CharacteristicIdProperty, value); }
        }
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public global::System.Guid DataId
		{
            get { return GetValue<global::System.Guid>(DataIdProperty); }
            set { SetValue(DataIdProperty, value); }
        }
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public object Value
		{
            get { return GetValue<object>(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Name
		{
            get { return GetValue<string>(NameProperty); }
            set { SetValue(NameProperty, value); }
        }
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public CharacteristicKind Kind
		{
            get { return GetValue<CharacteristicKind>(KindProperty); }
            set { SetValue(KindProperty, value); }
        }
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public short? MaxLength
		{
            get { return GetValue<short?>(MaxLengthProperty); }
            set { SetValue(MaxLengthProperty, value); }
        }
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public short? DecimalNumber
		{
            get { return GetValue<short?>(DecimalNumberProperty); }
            set { SetValue(DecimalNumberProperty, value); }
        }
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public short? IntegerNumber
		{
            get { return GetValue<short?>(IntegerNumberProperty); }
            set { SetValue(IntegerNumberProperty, value); }
        }
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string UnitName
		{
            get { return GetValue<string>(UnitNameProperty); }
            set { SetValue(UnitNameProperty, value); }
        }
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? MinValue
		{
            get { return GetValue<decimal?>(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? MaxValue
		{
            get { return GetValue<decimal?>(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? IsVisible
		{
            get { return GetValue<bool?>(IsVisibleProperty); }
            set { SetValue(IsVisibleProperty, value); }
        }
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? IsVisibleInMaster
		{
            get { return GetValue<bool?>(IsVisibleInMasterProperty); }
            set { SetValue(IsVisibleInMasterProperty, value); }
        }
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ListView<ItemListVariableView> ItemLists
		{
            get { return GetValue<ListView<ItemListVariableView>>(ItemListsProperty); }
        }
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<DataCharacteristic, DataCharacteristicView> DataCharacteristicViewInstance = new EntityInstanceProperty<DataCharacteristic, DataCharacteristicView>();
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<DataCharacteristic, DataCharacteristicView, global::System.Guid> CharacteristicIdProperty = new EntityValueProperty<DataCharacteristic, DataCharacteristicView, global::System.Guid>("CharacteristicId");
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<DataCharacteristic, DataCharacteristicView, global::System.Guid> DataIdProperty = new EntityValueProperty<DataCharacteristic, DataCharacteristicView, global::System.Guid>("DataId");
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<DataCharacteristic, DataCharacteristicView, object> ValueProperty = new EntityValueProperty<DataCharacteristic, DataCharacteristicView, object>("Value");
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<DataCharacteristic, DataCharacteristicView, string> NameProperty = new EntityValueProperty<DataCharacteristic, DataCharacteristicView, string>("Name");
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<DataCharacteristic, DataCharacteristicView, CharacteristicKind> KindProperty = new EntityValueProperty<DataCharacteristic, DataCharacteristicView, CharacteristicKind>("Kind");
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<DataCharacteristic, DataCharacteristicView, short?> MaxLengthProperty = new EntityValueProperty<DataCharacteristic, DataCharacteristicView, short?>("MaxLength");
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<DataCharacteristic, DataCharacteristicView, short?> DecimalNumberProperty = new EntityValueProperty<DataCharacteristic, DataCharacteristicView, short?>("DecimalNumber");
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<DataCharacteristic, DataCharacteristicView, short?> IntegerNumberProperty = new EntityValueProperty<DataCharacteristic, DataCharacteristicView, short?>("IntegerNumber");
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<DataCharacteristic, DataCharacteristicView, string> UnitNameProperty = new EntityValueProperty<DataCharacteristic, DataCharacteristicView, string>("UnitName");
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<DataCharacteristic, DataCharacteristicView, decimal?> MinValueProperty = new EntityValueProperty<DataCharacteristic, DataCharacteristicView, decimal?>("MinValue");
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<DataCharacteristic, DataCharacteristicView, decimal?> MaxValueProperty = new EntityValueProperty<DataCharacteristic, DataCharacteristicView, decimal?>("MaxValue");
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<DataCharacteristic, DataCharacteristicView, bool?> IsVisibleProperty = new EntityValueProperty<DataCharacteristic, DataCharacteristicView, bool?>("IsVisible");
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<DataCharacteristic, DataCharacteristicView, bool?> IsVisibleInMasterProperty = new EntityValueProperty<DataCharacteristic, DataCharacteristicView, bool?>("IsVisibleInMaster");
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityListProperty<DataCharacteristic, DataCharacteristicView, ItemListVariable, ItemListVariableView> ItemListsProperty = new EntityListProperty<DataCharacteristic, DataCharacteristicView, ItemListVariable, ItemListVariableView>("ItemLists");
    }
}
