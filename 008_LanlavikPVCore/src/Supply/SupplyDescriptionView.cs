/*
 * Keeps a supply description's stocking unit, purchase unit and conversion factor consistent and
 * adds computed display properties over the generated fields. When either unit changes, the
 * Changing handler can cancel after a stock recomputation prompt, and the Changed handler looks up
 * both units and recomputes PurchaseUnitConversion. A private copy of the conversion is
 * range-checked both while the value changes and when the instance validates. The computed
 * properties are read-only apart from IsLockedConvertedForGrouping, and DependOn ties each one to
 * the stored fields it reads.
 */
using System;
using System.ComponentModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.Data;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Common.UIEntityForm;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.Windows.Rights;
using System.CodeDom.Compiler;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Core.UIEntityForm;

namespace Lanlavik.PV.Core.Supply {
    /// <summary>
    /// Vue de <see cref="SupplyDescription"/>.
    /// </summary>
    public partial class SupplyDescriptionView : EntityViewBase<SupplyDescription> {
        /// <summary>
        /// Set to false only when the user confirms the prompt in CancelComputeStocks. The next
        /// conversion Changing then skips asking again and resets it to true.
        /// </summary>
        private bool _needComputeStocksConfirmation = true;
        /// <summary>
        /// Copy of the conversion that CheckPurchaseUnitConversion reads. It is set to the proposed
        /// value during Changing, before the property holds it, and to the recomputed value after
        /// each unit change.
        /// </summary>
        private decimal? _purchaseUnitConversion;

        /// <summary>
        /// View-only property that is not stored on the SupplyDescription entity; setting it causes
        /// validation.
        /// </summary>
        public static readonly ViewValueProperty<SupplyDescription, SupplyDescriptionView, string> TmpNameProperty = new ViewValueProperty<SupplyDescription, SupplyDescriptionView, string>("TmpName", ViewPropertyOptions.CausesValidation);

        /// <summary>
        /// The property descriptors are static, so these lengths and the static Initialized handler
        /// apply to every instance.
        /// </summary>
        static SupplyDescriptionView() {
            NameProperty.MaxLength = 30;
            CommentProperty.MaxLength = 500;
            CodeProperty.MaxLength = 20;
            SupplyDescriptionViewInstance.Initialized += SupplyDescriptionViewInstance_Initialized;
        }

        /// <summary>
        /// Constructeur.
        /// </summary>
        public SupplyDescriptionView() {
            // Units are hooked on Changing, which may cancel after a prompt, and on Changed, which
            // recomputes the conversion. The conversion itself is hooked only on Changing, where
            // it is range-checked.
            UnitIdProperty.Changed += UnitIdProperty_Changed;
            UnitIdProperty.Changing += UnitIdProperty_Changing;
            PurchaseUnitIdProperty.Changed += PurchaseUnitIdProperty_Changed;
            PurchaseUnitIdProperty.Changing += PurchaseUnitIdProperty_Changing;
            PurchaseUnitConversionProperty.Changing += PurchaseUnitConversionProperty_Changing;
            SupplyDescriptionViewInstance.Validating += SupplyDescriptionViewInstance_Validating;
        }

        private void PurchaseUnitIdProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<SupplyDescription, SupplyDescriptionView, Guid?> e) {
            // The current conversion is passed, so no prompt appears when it is still null.
            e.CancelValue = CancelComputeStocks(PurchaseUnitConversion);
        }

        private void UnitIdProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<SupplyDescription, SupplyDescriptionView, Guid> e) {
            e.CancelValue = CancelComputeStocks(PurchaseUnitConversion);
        }

        /// <summary>
        /// Seeds TmpName from Name whenever an instance is initialized, except when the trigger is
        /// an entity copy.
        /// </summary>
        private static void SupplyDescriptionViewInstance_Initialized(object sender, EntityInstancePropertyInitializedEventArgs<SupplyDescription, SupplyDescriptionView> e) {
            // Sur les copies on réinitialise pas le champ TmpName. Car la valeur a déjà été changée par l'équipe de dvpt.
            if (e.Trigger == EntityInstancePropertyInitializedTrigger.CopyEntity)
                return;

            e.EntityView.TmpName = e.EntityView.Name;
        }

        /// <summary>
        /// Looks up the stocking unit and the old and new purchase units; each lookup is skipped
        /// when its id is missing, leaving that unit null.
        /// </summary>
        private void PurchaseUnitIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<SupplyDescription, SupplyDescriptionView, System.Guid?> e) {
            LookupUnit unitToPurchase = null;
            LookupUnit oldPurchaseUnit = null;
            LookupUnit currentPurchaseUnit = null;

            if (!GuidHelper.IsNullOrEmpty(UnitId)) {
                unitToPurchase = Module.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(UnitId);
            }

            if (e.OldValue.HasValue) {
                oldPurchaseUnit = Module.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(e.OldValue.Value);
            }

            if (e.CurrentValue.HasValue) {
                currentPurchaseUnit = Module.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(e.CurrentValue.Value);
            }

            // When both units share a kind, the factor is a ratio of their conversions, e.g.
            // purchase Conversion 12 and stocking Conversion 1 give 12 / 1 = 12. Otherwise
            // SupplyRule derives it from the old and new purchase units.
            if (unitToPurchase != null && currentPurchaseUnit != null && unitToPurchase.UnitKinds == currentPurchaseUnit.UnitKinds) {
                PurchaseUnitConversion = currentPurchaseUnit.Conversion / unitToPurchase.Conversion;
            } else {
                PurchaseUnitConversion = new SupplyRule<Lanlavik.PV.Common.Supply.Supply>().UpdatePurchaseUnitConversion(PurchaseUnitConversion, oldPurchaseUnit, currentPurchaseUnit, SupplyUnitKind.Purchasing);
            }

            // Keeps the checked copy in step with the recomputed value, then drops earlier
            // business messages on the view.
            _purchaseUnitConversion = PurchaseUnitConversion;
            e.EntityView.ClearBusinessResult();
        }

        /// <summary>
        /// Mirror of the purchase-unit handler, with the stocking unit changing and the purchase
        /// unit held fixed.
        /// </summary>
        private void UnitIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<SupplyDescription, SupplyDescriptionView, System.Guid> e) {
            LookupUnit purchasingUnit = null;
            LookupUnit oldStockingUnit = null;
            LookupUnit currentStockingUnit = null;

            if (!GuidHelper.IsNullOrEmpty(PurchaseUnitId)) {
                purchasingUnit = Module.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(PurchaseUnitId.Value);
            }

            if (!GuidHelper.IsNullOrEmpty(e.OldValue)) {
                oldStockingUnit = Module.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(e.OldValue);
            }

            if (!GuidHelper.IsNullOrEmpty(e.CurrentValue)) {
                currentStockingUnit = Module.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(e.CurrentValue);
            }
            // Same direction as the other handler: purchase conversion divided by stocking
            // conversion.
            if (currentStockingUnit != null && purchasingUnit != null && currentStockingUnit.UnitKinds == purchasingUnit.UnitKinds) {
                PurchaseUnitConversion = purchasingUnit.Conversion / currentStockingUnit.Conversion;
            } else {
                PurchaseUnitConversion = new SupplyRule<Lanlavik.PV.Common.Supply.Supply>().UpdatePurchaseUnitConversion(PurchaseUnitConversion, oldStockingUnit, currentStockingUnit, SupplyUnitKind.Stocking);
            }

            _purchaseUnitConversion = PurchaseUnitConversion;
            e.EntityView.ClearBusinessResult();
        }

        private void PurchaseUnitConversionProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<SupplyDescription, SupplyDescriptionView, decimal?> e) {
            // Stored first because CheckPurchaseUnitConversion reads the field, not
            // e.ProposedValue.
            _purchaseUnitConversion = e.ProposedValue;
            e.BusinessResult.Merge(CheckPurchaseUnitConversion(e.EntityView.Entity));

            // The prompt appears only for a value that passes the range check and only if no
            // earlier prompt was already confirmed.
            if (!e.BusinessResult.HasViolations() && _needComputeStocksConfirmation) {
                e.CancelValue = CancelComputeStocks(e.CurrentValue);
            }

            _needComputeStocksConfirmation = true; // Réinitialisation utile uniquement pour le cas où on change la valeur via le code (pas via l'IHM) car l'événement Changing n'est pas déclanché.
        }

        private void SupplyDescriptionViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<SupplyDescription, SupplyDescriptionView> e) {
            // On validation the same range check is run, this time against UpdatingEntity.
            e.BusinessResult.Merge(CheckPurchaseUnitConversion(e.EntityView.UpdatingEntity));
        }

        /// <summary>
        /// A null conversion adds no violation. A value outside 0.0001 to 9999999.9999, e.g.
        /// 0.00005, adds an Error-level violation on PurchaseUnitConversion.
        /// </summary>
        private BusinessResult CheckPurchaseUnitConversion(SupplyDescription supplyDescription) {
            BusinessResult businessResult = new BusinessResult();

            if (_purchaseUnitConversion.HasValue) {
                ConsistencyRule.CheckNumberRange(_purchaseUnitConversion.Value, 0.0001m, 9999999.9999m, supplyDescription, "PurchaseUnitConversion", businessResult, BusinessViolationLevel.Error);
            }
            return businessResult;
        }

        private bool CancelComputeStocks(decimal? purchaseUnitConversion) {
            bool cancel = false;

            // No prompt when the conversion is null or the parent view is added or being added.
            if (purchaseUnitConversion.HasValue && !(ParentView as UpdatableObjectBase).IsAdded && !(ParentView as UpdatableObjectBase).IsAdding) {
                // Cancel is true only when the user answers something other than OK; OK instead
                // clears the confirmation flag.
                if (DialogBox.Confirm(ApplicationResources.Instance.GetString("Core.Supply.Message.ComputeStocksConfirmation")) != System.Windows.MessageBoxResult.OK) {
                    cancel = true;
                } else {
                    _needComputeStocksConfirmation = false;
                }
            }
            return cancel;
        }

        public string TmpName {
            get {
                return GetValue(TmpNameProperty);
            }
            set {
                SetValue(TmpNameProperty, value);
            }
        }

        #region Champs de calcul

        [DependOn("ReferentialSupplyId")]
        public string ReferentialForeground {
            get {
                // Falls back to "Black" when there is no referential id or the lookup returns
                // null.
                LookupSupply referentialSupply = ReferentialSupplyId.HasValue ? Module.InstanceFor<LookupSupplyDataProvider>(LookupSupplyDataProvider.Description).GetEntity(ReferentialSupplyId.Value) : null;
                if (referentialSupply != null) {
                    return PVLookupHelper.GetForeground(referentialSupply.IsReferential, referentialSupply.IsVisible);
                }
                return "Black";
            }
        }

        [DependOn("UnitId")]
        public string UnitSymbol {
            get {
                // An empty symbol is returned when no unit is found for UnitId.
                LookupUnit unit = Module.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(UnitId);

                if (unit == null) {
                    return string.Empty;
                }
                return unit.Symbol;
            }
        }

        [DependOn("ReferentialSupplyId")]
        [DependOn("IsLocked")]
        public RightType IsLockedCellOverrideRightType {
            get {
                // Only IsLocked equal to 1 makes the cell read-only; null and 0 leave it
                // authorized.
                return IsLocked == 1 ? RightType.ReadOnly : RightType.Authorized;
            }
        }

        [DependOn("ReferentialSupplyId")]
        public RightType CanLockCellOverrideRightType {
            get {
                // The lock cell is editable only when a non-empty referential supply id is set.
                return ReferentialSupplyId.HasValue && ReferentialSupplyId != System.Guid.Empty ? RightType.Authorized : RightType.ReadOnly;
            }
        }

        [DependOn("SupplyKindId")]
        [DependOn("ImageId")]
        public object PathImageComputed {
            get {
                // An empty ImageId yields null instead of an image resource.
                if (ImageId != Guid.Empty) {
                    var imageDataProvider = Module.InstanceFor<ImageDataProvider>(ImageDataProvider.ContextDescription);
                    return imageDataProvider.KeyToImage(ImageId).IdResource;
                } else {
                    return null;
                }
            }
        }

        [DependOn("UnitId")]
        [DependOn("PurchaseUnitId")]
        [DependOn("PurchaseUnitConversion")]
        public string PurchaseUnitConversionLabel {
            get {
                string label = string.Empty;
                string purchasingUnit = string.Empty;
                string stockingUnit = string.Empty;
                string conversion = string.Empty;

                // The label stays empty unless both units are set.
                if (!GuidHelper.IsNullOrEmpty(UnitId) && !GuidHelper.IsNullOrEmpty(PurchaseUnitId)) {
                    stockingUnit = Module.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(UnitId).Symbol;
                    purchasingUnit = Module.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(PurchaseUnitId.Value).Symbol;

                    if (PurchaseUnitConversion.HasValue) {
                        // Group separators and up to four decimals, e.g. 1234.5 becomes "1,234.5"
                        // under an English culture; "__" stands in when the conversion is null.
                        conversion = string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0:##,##0.####}", PurchaseUnitConversion);
                    } else {
                        conversion = "__";
                    }

                    // Arguments are passed in the order purchase symbol, conversion, stocking
                    // symbol.
                    label = ApplicationResources.Instance.GetString("Core.Supply.Message.SupplyPurchaseConversionLabel", purchasingUnit, conversion, stockingUnit);
                }

                return label;
            }
        }

        [DependOn("UnitId")]
        [DependOn("PurchaseUnitId")]
        public RightType PurchaseUnitConversionRightType {
            get {
                // Without that function right the field is unauthorized, whatever the units.
                if (FunctionManager.Instance.GetFunction("150").RightType == RightType.Authorized) {
                    if (!GuidHelper.IsNullOrEmpty(UnitId) && !GuidHelper.IsNullOrEmpty(PurchaseUnitId)) {
                        LookupUnit purchasingUnit = Module.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(PurchaseUnitId.Value);
                        LookupUnit stockingUnit = Module.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(UnitId);

                        // The factor is editable only when the kinds differ; for the same kind the
                        // Changed handlers compute it as a ratio.
                        if (stockingUnit.UnitKinds != purchasingUnit.UnitKinds) {
                            return RightType.Authorized;
                        } else {
                            return RightType.ReadOnly;
                        }
                    } else {
                        return RightType.ReadOnly;
                    }
                } else {
                    return RightType.Unauthorized;
                }
            }
        }

        [DependOn("IsLocked")]
        public bool IsLockedConvertedForGrouping {
            get {
                // The grouping value is true only when IsLocked is 1; null reads as false.
                return IsLocked == 1; //Convert bool to Short : 1 = true, 0 = false;
            }
            set {
                // Writing always stores 1 or 0, never null.
                IsLocked = (Int16)(value == true ? 1 : 0);
            }
        }
        #endregion
    }
}
