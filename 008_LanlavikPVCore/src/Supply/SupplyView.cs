using Lanlavik.Data;
using Lanlavik.PV.Common.Contracts;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Supply;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System;
using System.CodeDom.Compiler;
using System.Windows;

namespace Lanlavik.PV.Core.Supply {
    /// <summary>
    /// Define base fields and methods for Supply and SupplyReferential
    /// </summary>
    /// <typeparam name="T">type of entity</typeparam>
    public class SupplyView<T> : EntityViewBase<T> where T : Common.Supply.Supply {
        #region Fields

        private int _refreshSynthesisFlag;

        /// <summary>
        /// Property descriptor of <see cref="OldToxicitiesRightType"/>.
        /// </summary>
        public static readonly ViewValueProperty<SupplyView<T>, Lanlavik.Rights.RightType> OldToxicitiesRightTypeProperty = new ViewValueProperty<SupplyView<T>, Lanlavik.Rights.RightType>("OldToxicitiesRightType", Lanlavik.Rights.RightType.None);

        /// <summary>
        /// Property descriptor of <see cref="ToxicitiesRightType"/>.
        /// </summary>
        public static readonly ViewValueProperty<SupplyView<T>, Lanlavik.Rights.RightType> ToxicitiesRightTypeProperty = new ViewValueProperty<SupplyView<T>, Lanlavik.Rights.RightType>("ToxicitiesRightType", Lanlavik.Rights.RightType.Read);

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<T, SupplyView<T>> SupplyViewInstance = new EntityInstanceProperty<T, SupplyView<T>>();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<T, SupplyView<T>, Guid> IdProperty = new EntityValueProperty<T, SupplyView<T>, Guid>("Id");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<T, SupplyView<T>, SupplyDescription, SupplyDescriptionView> SupplyDescriptionProperty = new EntityReferenceProperty<T, SupplyView<T>, SupplyDescription, SupplyDescriptionView>("SupplyDescription");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<T, SupplyView<T>, ToxicityDescription, ToxicityDescriptionView> ToxicityDescriptionProperty = new EntityReferenceProperty<T, SupplyView<T>, ToxicityDescription, ToxicityDescriptionView>("ToxicityDescription");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<T, SupplyView<T>, RiskAndSafetyPhrasesDescription, RiskAndSafetyPhrasesDescriptionView> RiskAndSafetyPhrasesDescriptionProperty = new EntityReferenceProperty<T, SupplyView<T>, RiskAndSafetyPhrasesDescription, RiskAndSafetyPhrasesDescriptionView>("RiskAndSafetyPhrasesDescription");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<T, SupplyView<T>, short?> OldLockStatusProperty = new EntityValueProperty<T, SupplyView<T>, short?>("OldLockStatus");

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SupplyView{T}"/> class.
        /// </summary>
        public SupplyView() {
            ToxicityDescriptionView.ToxicityDescriptionViewInstance.Initialized += ToxicityDescriptionViewInstance_Initialized;
            SupplyDescriptionView.UnitIdProperty.Changed += UnitIdProperty_Changed;
        }

        #endregion

        #region Methods

        private void ToxicityDescriptionViewInstance_Initialized(object sender, EntityInstancePropertyInitializedEventArgs<ToxicityDescription, ToxicityDescriptionView> e) {
            if (e.Trigger == EntityInstancePropertyInitializedTrigger.Create) {
                return;
            }
            ComputeToxicitiesRightType();
        }

        private void UnitIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<SupplyDescription, SupplyDescriptionView, Guid> e) {
            LookupUnit currentUnit = Module.InstanceFor<List.Unit.LookupUnitDataProvider>(List.Unit.LookupUnitDataProvider.ApplicationDescription).GetEntity(e.CurrentValue);
            LookupUnit oldUnit = Module.InstanceFor<List.Unit.LookupUnitDataProvider>(List.Unit.LookupUnitDataProvider.ApplicationDescription).GetEntity(e.OldValue);
            if (oldUnit != null && currentUnit != null && !Equals(currentUnit.UnitKinds, oldUnit.UnitKinds) && !IsAdding && GuidHelper.IsNullOrEmpty(SupplyDescription.ReferentialSupplyId) && IsUsed()) {
                var message = "Core.Supply.Message.CheckAfterUnitModification";
                DialogBox.ShowInformation(message);
            }
        }

        #endregion

        /// <summary>
        /// Right type for modification of the obsolete toxicities
        /// </summary>
        public Lanlavik.Rights.RightType OldToxicitiesRightType {
            get { return GetValue(OldToxicitiesRightTypeProperty); }
            set { SetValue(OldToxicitiesRightTypeProperty, value); }
        }

        /// <summary>
        /// Right type for modification of the toxicities
        /// </summary>
        public Lanlavik.Rights.RightType ToxicitiesRightType {
            get { return GetValue(ToxicitiesRightTypeProperty); }
            set { SetValue(ToxicitiesRightTypeProperty, value); }
        }

        /// <summary>
        /// Gets the next integer for the <see cref="RefreshSynthesisFlag"/> value.
        /// </summary>
        /// <remarks>
        /// No real underlying data is regenerated in this context, it then becomes like a 'Ping' mechanism used in dependent properties where
        /// validation is needed across property defined in differents nested objects.
        /// Note: each increment is leading to a new <see cref="RefreshSynthesisFlag"/> value to be read.
        /// Note: field initialization doesn't rely on property but actual field (i.e. '_refreshSynthesisFlag'), in order to avoid any recursion on custom validation rules (e.g. call to property 'Description' within validation rules which on its turn triggers a call to property 'RefreshSynthesisFlag').
        /// <br />Dependent ancestors: <see cref="Toxicities"/>.
        /// </remarks>
        [DependOn("SupplyDescription.Name")]
        [DependOn("SupplyDescription.SupplyKindId")]
        [DependOn("SupplyDescription.UnitSymbol")]
        [DependOn("ToxicityDescription.Toxicities")]
        [DependOn("RiskAndSafetyPhrasesDescription.RiskPhrases[AnyItems].Id")]
        [DependOn("RiskAndSafetyPhrasesDescription.RiskPhrases.Count")]
        [DependOn("RiskAndSafetyPhrasesDescription.SafetyPhrases[AnyItems].Id")]
        [DependOn("RiskAndSafetyPhrasesDescription.SafetyPhrases.Count")]
        public virtual int RefreshSynthesisFlag {
            get {
                return _refreshSynthesisFlag++;
            }
        }

        /// <summary>
        /// Computes the toxicities right type.
        /// </summary>
        public void ComputeToxicitiesRightType() {
            if (ToxicityDescription != null && ToxicityDescription.Toxicities != Common.Supply.Toxicities.None && (int)ToxicityDescription.Toxicities < 1024) {
                OldToxicitiesRightType = Lanlavik.Rights.RightType.Read;
                ToxicitiesRightType = Lanlavik.Rights.RightType.None;
            }
            else {
                OldToxicitiesRightType = Lanlavik.Rights.RightType.None;
                ToxicitiesRightType = Lanlavik.Rights.RightType.Read;
            }
        }

        private bool IsUsed() {
            var result = ServiceProviderHelper<ISupplyRuleService>.Instance.CheckSupplyUsed(Entity.Id);
            CheckBusinessResult(result);
            return result.Value;
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid Id {
            get { return GetValue<Guid>(IdProperty); }
            set { SetValue<Guid>(IdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public SupplyDescriptionView SupplyDescription {
            get { return GetValue<SupplyDescriptionView>(SupplyDescriptionProperty); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ToxicityDescriptionView ToxicityDescription {
            get { return GetValue<ToxicityDescriptionView>(ToxicityDescriptionProperty); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public RiskAndSafetyPhrasesDescriptionView RiskAndSafetyPhrasesDescription {
            get { return GetValue<RiskAndSafetyPhrasesDescriptionView>(RiskAndSafetyPhrasesDescriptionProperty); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public short? OldLockStatus {
            get { return GetValue<short?>(OldLockStatusProperty); }
            set { SetValue<short?>(OldLockStatusProperty, value); }
        }
    }
}
