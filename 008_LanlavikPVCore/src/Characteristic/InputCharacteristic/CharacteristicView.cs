using System;
using System.CodeDom.Compiler;
using System.Text;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Characteristic;
using Lanlavik.Rights;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Characteristic.InputCharacteristic
{
    public class CharacteristicView : EntityViewBase<Common.Characteristic.Characteristic>
    {
        #region Property descriptors

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<Common.Characteristic.Characteristic, CharacteristicView> CharacteristicViewInstance =
            new EntityInstanceProperty<Common.Characteristic.Characteristic, CharacteristicView>();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.Characteristic.Characteristic, CharacteristicView, Guid> IdProperty =
            new EntityValueProperty<Common.Characteristic.Characteristic, CharacteristicView, Guid>("Id");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.Characteristic.Characteristic, CharacteristicView, int?> OrderProperty =
            new EntityValueProperty<Common.Characteristic.Characteristic, CharacteristicView, int?>("Order");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.Characteristic.Characteristic, CharacteristicView, bool?> IsVisibleProperty =
            new EntityValueProperty<Common.Characteristic.Characteristic, CharacteristicView, bool?>("IsVisible");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.Characteristic.Characteristic, CharacteristicView, bool?> IsVisibleInMasterProperty =
            new EntityValueProperty<Common.Characteristic.Characteristic, CharacteristicView, bool?>("IsVisibleInMaster");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.Characteristic.Characteristic, CharacteristicView, string> NameProperty =
            new EntityValueProperty<Common.Characteristic.Characteristic, CharacteristicView, string>("Name");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.Characteristic.Characteristic, CharacteristicView, CharacteristicKind> KindProperty =
            new EntityValueProperty<Common.Characteristic.Characteristic, CharacteristicView, CharacteristicKind>("Kind");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.Characteristic.Characteristic, CharacteristicView, short?> MaxLengthProperty =
            new EntityValueProperty<Common.Characteristic.Characteristic, CharacteristicView, short?>("MaxLength");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.Characteristic.Characteristic, CharacteristicView, short?> DecimalNumberProperty =
            new EntityValueProperty<Common.Characteristic.Characteristic, CharacteristicView, short?>("DecimalNumber");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.Characteristic.Characteristic, CharacteristicView, short?> IntegerNumberProperty =
            new EntityValueProperty<Common.Characteristic.Characteristic, CharacteristicView, short?>("IntegerNumber");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.Characteristic.Characteristic, CharacteristicView, string> UnitNameProperty =
            new EntityValueProperty<Common.Characteristic.Characteristic, CharacteristicView, string>("UnitName");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.Characteristic.Characteristic, CharacteristicView, bool?> IsSystemProperty =
            new EntityValueProperty<Common.Characteristic.Characteristic, CharacteristicView, bool?>("IsSystem");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<Common.Characteristic.Characteristic, CharacteristicView, BotaSpe, BotaSpeView> BotanicalSpeciesProperty =
            new EntityListProperty<Common.Characteristic.Characteristic, CharacteristicView, BotaSpe, BotaSpeView>("BotanicalSpecies");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<Common.Characteristic.Characteristic, CharacteristicView, ItemListVariable, ItemListVariableView> ItemListsProperty =
            new EntityListProperty<Common.Characteristic.Characteristic, CharacteristicView, ItemListVariable, ItemListVariableView>("ItemLists");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.Characteristic.Characteristic, CharacteristicView, decimal?> MinValueProperty =
            new EntityValueProperty<Common.Characteristic.Characteristic, CharacteristicView, decimal?>("MinValue");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.Characteristic.Characteristic, CharacteristicView, decimal?> MaxValueProperty =
            new EntityValueProperty<Common.Characteristic.Characteristic, CharacteristicView, decimal?>("MaxValue");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.Characteristic.Characteristic, CharacteristicView, string> TooltipProperty =
            new EntityValueProperty<Common.Characteristic.Characteristic, CharacteristicView, string>("Tooltip");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.Characteristic.Characteristic, CharacteristicView, Concept> ConceptProperty =
            new EntityValueProperty<Common.Characteristic.Characteristic, CharacteristicView, Concept>("Concept");
        #endregion

        #region Constructors

        static CharacteristicView()
        {
            NameProperty.MaxLength = NameMaxLength;

            MaxLengthProperty.FilterCharMode = FilterCharMode.Authorized;
            MaxLengthProperty.FilterChar = ANOrListMaxLengthAuthorizedChar;
            MaxLengthProperty.MaxLength = ANOrListMaxLength;
            MaxLengthProperty.MinValue = ANOrListMinValue;
            MaxLengthProperty.MaxValue = ANOrListMaxValue;

            UnitNameProperty.MaxLength = UnitMaxLength;

            IntegerNumberProperty.FilterCharMode = FilterCharMode.Authorized;
            IntegerNumberProperty.FilterChar = IntegerNumberAuthorizedChar;
            IntegerNumberProperty.MaxLength = IntegerNumberMaxLength;
            IntegerNumberProperty.MinValue = IntegerNumberMinValue;
            IntegerNumberProperty.MaxValue = IntegerNumberMaxValue;

            DecimalNumberProperty.FilterCharMode = FilterCharMode.Authorized;
            DecimalNumberProperty.FilterChar = DecimalNumberAuthorizedChar;
            DecimalNumberProperty.MaxLength = DecimalNumberMaxLength;
            DecimalNumberProperty.MinValue = DecimalNumberMinValue;
            DecimalNumberProperty.MaxValue = DecimalNumberMaxValue;

            KindProperty.Changed += (s, e) => e.EntityView.KindPropertyChanged(s, e);
            MaxLengthProperty.Changing += (s, e) => e.EntityView.MaxLengthPropertyChanging(s, e);
            IntegerNumberProperty.Changing += (s, e) => e.EntityView.IntegerNumberPropertyChanging(s, e);
            CharacteristicViewInstance.Validating += (s, e) => e.EntityView.CharacteristicViewInstanceValidating(s, e);
        }

        #endregion

        #region ANOrListMaxLength

        private const int NameMaxLength = 20;
        private const string ANOrListMaxLengthAuthorizedChar = "0123456789";
        private const int ANOrListMaxLength = 2;
        private const int ANOrListMinValue = 1;
        private const int ANOrListMaxValue = 20;

        private const int UnitMaxLength = 10;
        private const string IntegerNumberAuthorizedChar = "123456";
        private const int IntegerNumberMaxLength = 1;
        private const int IntegerNumberMinValue = 1;
        private const int IntegerNumberMaxValue = 6;

        private const string DecimalNumberAuthorizedChar = "01234";
        private const int DecimalNumberMaxLength = 1;
        private const int DecimalNumberMinValue = 0;
        private const int DecimalNumberMaxValue = 4;
        #endregion

        #region Right

        [DependOn("Kind")]
        public RightType ANOrListAreaRight
        {
            get
            {
                if (Kind == Common.Characteristic.CharacteristicKind.ALPHANUMERIC_ANSWER
                    || Kind == Common.Characteristic.CharacteristicKind.CHOICE_LIST)
                    return RightType.Write;

                return RightType.None;
            }
        }

        [DependOn("Kind")]
        public RightType NumericAreaRight
        {
            get
            {
                if (Kind == Common.Characteristic.CharacteristicKind.NUMERIC)
                    return RightType.Write;

                return RightType.None;
            }
        }

        [DependOn("Kind")]
        public RightType ItemListRight
        {
            get
            {
                if (Kind == Common.Characteristic.CharacteristicKind.CHOICE_LIST)
                    return RightType.Write;

                return RightType.None;
            }
        }

        [DependOn("IsSystem")]
        public RightType NameRight
        {
            get
            {
                if (IsSystem != null && IsSystem.Value == false)
                {
                    return RightType.Write;
                }

                return RightType.Read;
            }
        }

        [DependOn("IsAdding")]
        public RightType KindRight
        {
            get
            {
                if (IsAdding)
                {
                    return RightType.Write;
                }

                return RightType.Read;
            }
        }

        private bool DeliveredFeature
        {
            get
            {
                return Concept == Concept.LECTIONARY || Concept == Concept.ITEM || Concept == Concept.TYPE_PARCELLAIRE_REFERENTIEL;
            }
        }

        [DependOn("Concept")]
        public RightType DeliveredFeatureRight
        {
            get
            {
                if (DeliveredFeature)
                {
                    return RightType.Write;
                }

                return RightType.None;
            }
        }

        [DependOn("Concept")]
        [DependOn("Kind")]
        public RightType DeliveredFeatureForNumericAreaRight
        {
            get
            {
                if (DeliveredFeature)
                {
                    return NumericAreaRight;
                }

                return RightType.None;
            }
        }
        #endregion

        #region Private Event Methode

        private void KindPropertyChanged(object sender, UpdatablePropertyChangedEventArgs<Common.Characteristic.Characteristic,
            CharacteristicView, CharacteristicKind> e)
        {
            CharacteristicKindChangeSetter changeSetter = new CharacteristicKindChangeSetter();
            changeSetter.Characteristic = CloneableManager.DeepCopy(e.EntityView.UpdatingEntity);
            changeSetter.FromKind = e.OldValue;
            changeSetter.ToKind = e.CurrentValue;

            changeSetter.Execute();
            e.EntityView.MaxLength = changeSetter.Characteristic.MaxLength;
            e.EntityView.DecimalNumber = changeSetter.Characteristic.DecimalNumber;
            e.EntityView.IntegerNumber = changeSetter.Characteristic.IntegerNumber;
            e.EntityView.MinValue = changeSetter.Characteristic.MinValue;
            e.EntityView.MaxValue = changeSetter.Characteristic.MaxValue;
            e.EntityView.UnitName = changeSetter.Characteristic.UnitName;

            e.EntityView.ItemLists.Clear();
            e.EntityView.ItemLists.AddRangeEntity(changeSetter.Characteristic.ItemLists);
        }

        private void MaxLengthPropertyChanging(object sender, UpdatablePropertyChangingEventArgs<Common.Characteristic.Characteristic,
            CharacteristicView, short?> e)
        {
            if (Kind == CharacteristicKind.ALPHANUMERIC_ANSWER || Kind == CharacteristicKind.CHOICE_LIST)
            {
                if (e.EntityView.IsAdding == false || e.EntityView.ItemLists.Count > 0)
                {
                    Common.Characteristic.Characteristic charToCheck = e.EntityView.UpdatingEntity;
                    CharacteristicChecker checker = new CharacteristicChecker();
                    checker.BR = e.BusinessResult;
                    checker.CheckMaxLengthChange(charToCheck, e.ProposedValue != null ? (int?)e.ProposedValue : null);
                }
            }

            if (e.BusinessResult.IsSuccess && e.ProposedValue != null)
            {
                Lanlavik.PV.Core.Characteristic.InputCharacteristic.ItemListVariableView.NameProperty.MaxLength = (int)e.ProposedValue.Value;
            }
        }

        private void IntegerNumberPropertyChanging(object sender, UpdatablePropertyChangingEventArgs<Common.Characteristic.Characteristic,
            CharacteristicView, short?> e)
        {
            if (e.EntityView.IsAdding == false)
            {
                Common.Characteristic.Characteristic charToCheck = e.EntityView.UpdatingEntity;
                CharacteristicChecker checker = new CharacteristicChecker();
                checker.BR = e.BusinessResult;
                checker.CheckIntegerNumberChange(charToCheck, e.ProposedValue != null ? (int?)e.ProposedValue : null);
            }
        }

        private void CharacteristicViewInstanceValidating(object sender, EntityInstancePropertyValidatingEventArgs<Common.Characteristic.Characteristic,
            CharacteristicView> e)
        {
            CharacteristicChecker checker = new CharacteristicChecker();
            Common.Characteristic.Characteristic charToCheck = e.EntityView.UpdatingEntity;
            checker.BR = e.BusinessResult;
            checker.Check(charToCheck);
        }

        #endregion

        #region Personnalized code

        [DependOn("IntegerNumber")]
        [DependOn("DecimalNumber")]
        public string ValueFormatText
        {
            get
            {
                StringBuilder builder = new StringBuilder();

                for (int i = 1; i < IntegerNumber; i++)
                {
                    builder.Append("#");
                }
                builder.Append("0.");

                for (int i = 1; i <= DecimalNumber; i++)
                {
                    builder.Append("0");
                }
                return builder.ToString();
            }
        }
        #endregion

        #region Properties

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid Id
        {
            get { return GetValue<Guid>(IdProperty); }
            set { SetValue<Guid>(IdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? Order
        {
            get { return GetValue<int?>(OrderProperty); }
            set { SetValue<int?>(OrderProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? IsVisible
        {
            get { return GetValue<bool?>(IsVisibleProperty); }
            set { SetValue<bool?>(IsVisibleProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? IsVisibleInMaster
        {
            get { return GetValue<bool?>(IsVisibleInMasterProperty); }
            set { SetValue<bool?>(IsVisibleInMasterProperty, value); }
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
        public bool? IsSystem
        {
            get { return GetValue<bool?>(IsSystemProperty); }
            set { SetValue<bool?>(IsSystemProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ListView<BotaSpeView> BotanicalSpecies
        {
            get { return GetValue<ListView<BotaSpeView>>(BotanicalSpeciesProperty); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ListView<ItemListVariableView> ItemLists
        {
            get { return GetValue<ListView<ItemListVariableView>>(ItemListsProperty); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? MinValue
        {
            get { return GetValue<decimal?>(MinValueProperty); }
            set { SetValue<decimal?>(MinValueProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? MaxValue
        {
            get { return GetValue<decimal?>(MaxValueProperty); }
            set { SetValue<decimal?>(MaxValueProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Tooltip
        {
            get { return GetValue<string>(TooltipProperty); }
            set { SetValue<string>(TooltipProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Concept Concept
        {
            get { return GetValue<Concept>(ConceptProperty); }
            set { SetValue<Concept>(ConceptProperty, value); }
        }
        #endregion
    }
}
