/*
 * Wraps one lookup target row for display. Each field is exposed as a typed property that reads
 * and writes through a static EntityValueProperty descriptor built from the field's name and value
 * type. UnitName is the only computed member: it loads the numerator and denominator units through
 * the unit data provider and joins their symbols. LookupActionSupplyTargetModule produces these
 * views and reads the target name of the underlying entity for autocompletion.
 */
namespace Lanlavik.PV.Core.List.Target
{
    using System;
    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.List.Crop;
    using Lanlavik.PV.Common.List.Target;
    using Lanlavik.PV.Common.List.Unit;
    using Lanlavik.PV.Core.List.Crop;
    using Lanlavik.PV.Core.List.Unit;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;

    public class LookupActionSupplyTargetView : EntityViewBase<LookupActionSupplyTarget>
    {
        /// <summary>
        /// Instance descriptor that ties the view type to its entity type, created once and shared
        /// by all views.
        /// </summary>
        public static readonly EntityInstanceProperty<LookupActionSupplyTarget, LookupActionSupplyTargetView> LookupActionSupplyTargetViewInstance = new EntityInstanceProperty<LookupActionSupplyTarget, LookupActionSupplyTargetView>();

        /// <summary>
        /// Each value descriptor carries a field name and the value type. The matching property
        /// below passes it to GetValue and SetValue with the same type argument, so a change to one
        /// type must be mirrored in the other.
        /// </summary>
        public static readonly EntityValueProperty<LookupActionSupplyTarget, LookupActionSupplyTargetView, EntityKey> ActionSupplyTargetIdProperty =
            new EntityValueProperty<LookupActionSupplyTarget, LookupActionSupplyTargetView, EntityKey>("ActionSupplyTargetId");

        public static readonly EntityValueProperty<LookupActionSupplyTarget, LookupActionSupplyTargetView, decimal?> ApprovedDosisProperty =
            new EntityValueProperty<LookupActionSupplyTarget, LookupActionSupplyTargetView, decimal?>("ApprovedDosis");

        public static readonly EntityValueProperty<LookupActionSupplyTarget, LookupActionSupplyTargetView, Guid?> CropIdProperty =
            new EntityValueProperty<LookupActionSupplyTarget, LookupActionSupplyTargetView, Guid?>("CropId");

        public static readonly EntityValueProperty<LookupActionSupplyTarget, LookupActionSupplyTargetView, Guid?> DenominatorUnitIdProperty =
            new EntityValueProperty<LookupActionSupplyTarget, LookupActionSupplyTargetView, Guid?>("DenominatorUnitId");

        /// <summary>
        /// IsVisible is held as a short, not a bool, so callers compare numbers rather than test a
        /// flag.
        /// </summary>
        public static readonly EntityValueProperty<LookupActionSupplyTarget, LookupActionSupplyTargetView, short> IsVisibleProperty =
            new EntityValueProperty<LookupActionSupplyTarget, LookupActionSupplyTargetView, short>("IsVisible");

        public static readonly EntityValueProperty<LookupActionSupplyTarget, LookupActionSupplyTargetView, DateTime?> WithdrawalDateProperty =
            new EntityValueProperty<LookupActionSupplyTarget, LookupActionSupplyTargetView, DateTime?>("WithdrawalDate");

        public static readonly EntityValueProperty<LookupActionSupplyTarget, LookupActionSupplyTargetView, Guid?> NumeratorUnitIdProperty =
            new EntityValueProperty<LookupActionSupplyTarget, LookupActionSupplyTargetView, Guid?>("NumeratorUnitId");

        public static readonly EntityValueProperty<LookupActionSupplyTarget, LookupActionSupplyTargetView, Guid?> PhytoIdProperty =
            new EntityValueProperty<LookupActionSupplyTarget, LookupActionSupplyTargetView, Guid?>("PhytoId");

        public static readonly EntityValueProperty<LookupActionSupplyTarget, LookupActionSupplyTargetView, Guid?> PhytoUseIdProperty =
            new EntityValueProperty<LookupActionSupplyTarget, LookupActionSupplyTargetView, Guid?>("PhytoUseId");

        public static readonly EntityValueProperty<LookupActionSupplyTarget, LookupActionSupplyTargetView, Guid> TargetIdProperty =
            new EntityValueProperty<LookupActionSupplyTarget, LookupActionSupplyTargetView, Guid>("TargetId");

        public static readonly EntityValueProperty<LookupActionSupplyTarget, LookupActionSupplyTargetView, string> TargetNameProperty =
            new EntityValueProperty<LookupActionSupplyTarget, LookupActionSupplyTargetView, string>("TargetName");

        public static readonly EntityValueProperty<LookupActionSupplyTarget, LookupActionSupplyTargetView, int> TargetKindIdProperty =
            new EntityValueProperty<LookupActionSupplyTarget, LookupActionSupplyTargetView, int>("TargetKindId");

        public static readonly EntityValueProperty<LookupActionSupplyTarget, LookupActionSupplyTargetView, string> TargetKindNameProperty =
            new EntityValueProperty<LookupActionSupplyTarget, LookupActionSupplyTargetView, string>("TargetKindName");

        public static readonly EntityValueProperty<LookupActionSupplyTarget, LookupActionSupplyTargetView, Guid?> TreatmentKindIdProperty =
            new EntityValueProperty<LookupActionSupplyTarget, LookupActionSupplyTargetView, Guid?>("TreatmentKindId");

        public static readonly EntityValueProperty<LookupActionSupplyTarget, LookupActionSupplyTargetView, string> TreatmentKindNameProperty =
            new EntityValueProperty<LookupActionSupplyTarget, LookupActionSupplyTargetView, string>("TreatmentKindName");

        /// <summary>
        /// Computed on each read, not stored: every get makes up to two provider calls, one per
        /// unit id that is set.
        /// </summary>
        public string UnitName
        {
            get
            {
                LookupUnit nu = null;
                LookupUnit du = null;
                // GuidHelper.IsNullOrEmpty skips the lookup when the id is null or empty, so Value
                // is only read on a real id.
                if (!GuidHelper.IsNullOrEmpty(NumeratorUnitId))
                {
                    // Uses the provider's ApplicationDescription, while the lookup module resolves
                    // its target provider by Description.
                    nu = Module.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(NumeratorUnitId.Value);
                }
                if (!GuidHelper.IsNullOrEmpty(DenominatorUnitId))
                {
                    du = Module.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(DenominatorUnitId.Value);
                }
                // Both units are needed. With a numerator symbol "L" and a denominator symbol "ha"
                // the result is "L/ha". If either id is missing or its lookup returns null, the
                // result is an empty string rather than half a unit.
                if (nu != null && du != null)
                {
                    return string.Format("{0}/{1}", nu.Symbol, du.Symbol);
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Typed as EntityKey, the key type the lookup module uses in KeyToEntity.
        /// </summary>
        public EntityKey ActionSupplyTargetId
        {
            get { return GetValue<EntityKey>(ActionSupplyTargetIdProperty); }
            set { SetValue<EntityKey>(ActionSupplyTargetIdProperty, value); }
        }

        /// <summary>
        /// Nullable, so a row may carry no approved dose at all.
        /// </summary>
        public decimal? ApprovedDosis
        {
            get { return GetValue<decimal?>(ApprovedDosisProperty); }
            set { SetValue<decimal?>(ApprovedDosisProperty, value); }
        }

        public Guid? CropId
        {
            get { return GetValue<Guid?>(CropIdProperty); }
            set { SetValue<Guid?>(CropIdProperty, value); }
        }

        public Guid? DenominatorUnitId
        {
            get { return GetValue<Guid?>(DenominatorUnitIdProperty); }
            set { SetValue<Guid?>(DenominatorUnitIdProperty, value); }
        }

        /// <summary>
        /// Read and written as a short through IsVisibleProperty, whose type argument must stay
        /// short as well.
        /// </summary>
        public short IsVisible
        {
            get { return GetValue<short>(IsVisibleProperty); }
            set { SetValue<short>(IsVisibleProperty, value); }
        }

        public DateTime? WithdrawalDate
        {
            get { return GetValue<DateTime?>(WithdrawalDateProperty); }
            set { SetValue<DateTime?>(WithdrawalDateProperty, value); }
        }

        public Guid? NumeratorUnitId
        {
            get { return GetValue<Guid?>(NumeratorUnitIdProperty); }
            set { SetValue<Guid?>(NumeratorUnitIdProperty, value); }
        }

        public Guid? PhytoId
        {
            get { return GetValue<Guid?>(PhytoIdProperty); }
            set { SetValue<Guid?>(PhytoIdProperty, value); }
        }

        public Guid? PhytoUseId
        {
            get { return GetValue<Guid?>(PhytoUseIdProperty); }
            set { SetValue<Guid?>(PhytoUseIdProperty, value); }
        }

        /// <summary>
        /// Unlike the other ids here, TargetId is a non-nullable Guid, so an unset value reads as
        /// Guid.Empty rather than null.
        /// </summary>
        public Guid TargetId
        {
            get { return GetValue<Guid>(TargetIdProperty); }
            set { SetValue<Guid>(TargetIdProperty, value); }
        }

        public string TargetName
        {
            get { return GetValue<string>(TargetNameProperty); }
            set { SetValue<string>(TargetNameProperty, value); }
        }

        /// <summary>
        /// An int, which the module turns into a string to compare with each family's data value
        /// when filtering in modal mode.
        /// </summary>
        public int TargetKindId
        {
            get { return GetValue<int>(TargetKindIdProperty); }
            set { SetValue<int>(TargetKindIdProperty, value); }
        }

        /// <summary>
        /// Kind name for display. The module sorts rows on the entity's field of the same name
        /// before it sorts by target name.
        /// </summary>
        public string TargetKindName
        {
            get { return GetValue<string>(TargetKindNameProperty); }
            set { SetValue<string>(TargetKindNameProperty, value); }
        }

        /// <summary>
        /// Nullable id, set alongside TreatmentKindName below.
        /// </summary>
        public Guid? TreatmentKindId
        {
            get { return GetValue<Guid?>(TreatmentKindIdProperty); }
            set { SetValue<Guid?>(TreatmentKindIdProperty, value); }
        }

        public string TreatmentKindName
        {
            get { return GetValue<string>(TreatmentKindNameProperty); }
            set { SetValue<string>(TreatmentKindNameProperty, value); }
        }
    }
}
