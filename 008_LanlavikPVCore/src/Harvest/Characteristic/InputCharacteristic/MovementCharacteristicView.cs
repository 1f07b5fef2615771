using System;
using System.CodeDom.Compiler;
using Lanlavik.Data;
using Lanlavik.PV.Common.Characteristic;
using Lanlavik.PV.Common.Harvest.Characteristic;
using Lanlavik.PV.Core.Characteristic;
using Lanlavik.PV.Core.Characteristic.InputCharacteristic;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Internal;

namespace Lanlavik.PV.Core.Harvest.Characteristic.InputCharacteristic
{
    public class MovementCharacteristicView : EntityViewBase<MovementCharacteristic>
    {
        /// <summary>
        /// Characteristic name (with unit if present).
        /// </summary>
        public string NameWithUnit
        {
            get
            {
                if (UnitName.IsNullOrEmpty())
                    return Name;

                return Name + " (" + UnitName + ")";
            }
        }

        private DynamicCell _dynamicCell;

        public DynamicCell DynamicCell
        {
            get
            {
                if (_dynamicCell == null)
                {
                    switch (Kind)
                    {
                        case CharacteristicKind.Numeric:
                            _dynamicCell = new DynamicCell(this, ValueProperty.Name, DynamicDataType.Text) { MaxLength = MaxLength.Value };
                            break;
                        case CharacteristicKind.DecimalNumber:
                            _dynamicCell = new DynamicCell(this, ValueProperty.Name, DynamicDataType.Decimal) { FixedDecimal = true, FixedInteger = true, FormatText = CharacteristicColumnHelper.GenerateFormatText(IntegerNumber.HasValue ? IntegerNumber.Value : (short)0, DecimalNumber.HasValue ? DecimalNumber.Value : (short)0) };
                            break;
                        case CharacteristicKind.ListVariable:
                            _dynamicCell = new DynamicCell(this, ValueProperty.Name, DynamicDataType.List)
                            {
                                LookupKind = LookupKindsManager.GetKind("LookupCharacteristicValueItems")
                            };
                            UILookupModuleBase<LookupCharacteristicValueItemsModule, LookupItemListVariable, EntityViewBase<LookupItemListVariable>, Guid, LookupCharacteristicValueFilter, EntityViewBase<LookupCharacteristicValueFilter>>.LookupEvents[_dynamicCell].Initialize += MovementCharacteristicView_Initialize;
                            break;
                    }
                }
                return _dynamicCell;
            }
        }

        void MovementCharacteristicView_Initialize(object sender, Lanlavik.Windows.Lookups.InitializeLookupModuleEventArgs<LookupCharacteristicValueFilter> e)
        {
            e.Params.CharacteristicId = CharacteristicId;
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid CharacteristicId
        {
            get { return GetValue<Guid>(CharacteristicIdProperty); }
            set { SetValue<Guid>(CharacteristicIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid MovementId
        {
            get { return GetValue<Guid>(MovementIdProperty); }
            set { SetValue<Guid>(MovementIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public object Value
        {
            get { return GetValue<object>(ValueProperty); }
            set { SetValue<object>(ValueProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Name
        {
            get { return GetValue<string>(NameProperty); }
            set { SetValue<string>(NameProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public CharacteristicKind Kind
        {
            get { return GetValue<CharacteristicKind>(KindProperty); }
            set { SetValue<CharacteristicKind>(KindProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public short? MaxLength
        {
            get { return GetValue<short?>(MaxLengthProperty); }
            set { SetValue<short?>(MaxLengthProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public short? DecimalNumber
        {
            get { return GetValue<short?>(DecimalNumberProperty); }
            set { SetValue<short?>(DecimalNumberProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public short? IntegerNumber
        {
            get { return GetValue<short?>(IntegerNumberProperty); }
            set { SetValue<short?>(IntegerNumberProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string UnitName
        {
            get { return GetValue<string>(UnitNameProperty); }
            set { SetValue<string>(UnitNameProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? IsVisible
        {
            get { return GetValue<bool?>(IsVisibleProperty); }
            set { SetValue<bool?>(IsVisibleProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ListView<ItemListVariableView> ItemLists
        {
            get { return GetValue<ListView<ItemListVariableView>>(ItemListsProperty); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<MovementCharacteristic, MovementCharacteristicView> MovementCharacteristicViewInstance = new EntityInstanceProperty<MovementCharacteristic, MovementCharacteristicView>();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<MovementCharacteristic, MovementCharacteristicView, Guid> CharacteristicIdProperty = new EntityValueProperty<MovementCharacteristic, MovementCharacteristicView, Guid>("CharacteristicId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<MovementCharacteristic, MovementCharacteristicView, Guid> MovementIdProperty = new EntityValueProperty<MovementCharacteristic, MovementCharacteristicView, Guid>("MovementId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<MovementCharacteristic, MovementCharacteristicView, object> ValueProperty = new EntityValueProperty<MovementCharacteristic, MovementCharacteristicView, object>("Value");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<MovementCharacteristic, MovementCharacteristicView, string> NameProperty = new EntityValueProperty<MovementCharacteristic, MovementCharacteristicView, string>("Name");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<MovementCharacteristic, MovementCharacteristicView, CharacteristicKind> KindProperty = new EntityValueProperty<MovementCharacteristic, MovementCharacteristicView, CharacteristicKind>("Kind");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<MovementCharacteristic, MovementCharacteristicView, short?> MaxLengthProperty = new EntityValueProperty<MovementCharacteristic, MovementCharacteristicView, short?>("MaxLength");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<MovementCharacteristic, MovementCharacteristicView, short?> DecimalNumberProperty = new EntityValueProperty<MovementCharacteristic, MovementCharacteristicView, short?>("DecimalNumber");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<MovementCharacteristic, MovementCharacteristicView, short?> IntegerNumberProperty = new EntityValueProperty<MovementCharacteristic, MovementCharacteristicView, short?>("IntegerNumber");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<MovementCharacteristic, MovementCharacteristicView, string> UnitNameProperty = new EntityValueProperty<MovementCharacteristic, MovementCharacteristicView, string>("UnitName");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<MovementCharacteristic, MovementCharacteristicView, bool?> IsVisibleProperty = new EntityValueProperty<MovementCharacteristic, MovementCharacteristicView, bool?>("IsVisible");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<MovementCharacteristic, MovementCharacteristicView, ItemListVariable, ItemListVariableView> ItemListsProperty = new EntityListProperty<MovementCharacteristic, MovementCharacteristicView, ItemListVariable, ItemListVariableView>("ItemLists");
    }
}
