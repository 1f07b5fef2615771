/*
 * Exposes the fields of a LookupEquipmentFilter to the equipment lookup UI. Each static descriptor
 * names one filter field, and the matching instance property reads and writes it only through
 * GetValue and SetValue with that descriptor. The Is* properties sit on top of EquipmentKindKinds:
 * each turns one flag into 0 or 1 for binding and, when set, writes the whole combined flag value
 * back through the EquipmentKindKinds property. Two descriptors carry Guid lists; the others carry
 * single values.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.Rights;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Lookup;

namespace Lanlavik.PV.Core.Equipment
{
    /// <summary>
    /// View of the filter bound to equipment lookup UI.
    /// </summary>
    public class LookupEquipmentFilterView : LookupFilterBaseView<LookupEquipmentFilter, Guid>
    {

        /// <summary>
        /// Class's constructor.
        /// </summary>
        public LookupEquipmentFilterView()
            : base()
        {
        }

        #region Declarations (view instance property)

        /// <summary>
        /// Instance property.
        /// </summary>
        public static readonly EntityInstanceProperty<LookupEquipmentFilter, LookupEquipmentFilterView> LookupEquipmentFilterViewInstance = new EntityInstanceProperty<LookupEquipmentFilter, LookupEquipmentFilterView>();

        #endregion

        #region Declarations (view properties)

        /// <summary>
        /// Gets(R)/Sets(W) CompanyNameOverrideRightType entity.
        /// </summary>
        public static readonly EntityValueProperty<LookupEquipmentFilter, LookupEquipmentFilterView, RightType> CompanyNameOverrideRightTypeProperty =
            new EntityValueProperty<LookupEquipmentFilter, LookupEquipmentFilterView, RightType>("CompanyNameOverrideRightType");

        /// <summary>
        /// Gets(R)/Sets(W) EquipmentIds entity.
        /// </summary>
        public static readonly EntityListPrimitiveProperty<LookupEquipmentFilter, LookupEquipmentFilterView, Guid> EquipmentIdsProperty =
            new EntityListPrimitiveProperty<LookupEquipmentFilter, LookupEquipmentFilterView, Guid>("EquipmentIds");

        /// <summary>
        /// Gets(R)/Sets(W) HarvestYearId entity.
        /// </summary>
        public static readonly EntityValueProperty<LookupEquipmentFilter, LookupEquipmentFilterView, Guid> HarvestYearIdProperty =
            new EntityValueProperty<LookupEquipmentFilter, LookupEquipmentFilterView, Guid>("HarvestYearId");

        /// <summary>
        /// Gets(R)/Sets(W) UsedActionOnly entity.
        /// </summary>
        public static readonly EntityValueProperty<LookupEquipmentFilter, LookupEquipmentFilterView, bool?> UsedActionOnlyProperty =
            new EntityValueProperty<LookupEquipmentFilter, LookupEquipmentFilterView, bool?>("UsedActionOnly");

        /// <summary>
        /// Gets(R)/Sets(W) CurrentEquipmentId entity.
        /// </summary>
        public static readonly EntityValueProperty<LookupEquipmentFilter, LookupEquipmentFilterView, Guid> CurrentEquipmentIdProperty =
            new EntityValueProperty<LookupEquipmentFilter, LookupEquipmentFilterView, Guid>("CurrentEquipmentId");

        /// <summary>
        /// Gets(R)/Sets(W) FarmGroupIds entity.
        /// </summary>
        public static readonly EntityListPrimitiveProperty<LookupEquipmentFilter, LookupEquipmentFilterView, Guid> FarmGroupIdsProperty =
            new EntityListPrimitiveProperty<LookupEquipmentFilter, LookupEquipmentFilterView, Guid>("FarmGroupIds");

        /// <summary>
        /// Gets(R)/Sets(W) EquipmentKindKinds entity.
        /// </summary>
        public static readonly EntityValueProperty<LookupEquipmentFilter, LookupEquipmentFilterView, EquipmentKindKinds> EquipmentKindKindsProperty =
            new EntityValueProperty<LookupEquipmentFilter, LookupEquipmentFilterView, EquipmentKindKinds>("EquipmentKindKinds");

        /// <summary>
        /// Gets(R)/Sets(W) InputKind entity.
        /// </summary>
        public static readonly EntityValueProperty<LookupEquipmentFilter, LookupEquipmentFilterView, InputKinds> InputKindProperty =
            new EntityValueProperty<LookupEquipmentFilter, LookupEquipmentFilterView, InputKinds>("InputKind");

        /// <summary>
        /// Gets(R)/Sets(W) IsFilterShown entity.
        /// </summary>
        public static readonly EntityValueProperty<LookupEquipmentFilter, LookupEquipmentFilterView, bool?> IsFilterShownProperty =
            new EntityValueProperty<LookupEquipmentFilter, LookupEquipmentFilterView, bool?>("IsFilterShown");

        #endregion

        #region Properties

        /// <summary>
        /// Shows the Other flag as 0 or 1. With EquipmentKindKinds at Other|Sowing, this returns 1;
        /// setting 0 leaves just Sowing; setting any value other than 0 or 1 changes nothing.
        /// </summary>
        public short IsOther
        {
            // HasFlag is true only when every bit of Other is present in the current value, and
            // the result is turned into a short 1 or 0.
            get { return (short)(EquipmentKindKinds.HasFlag(EquipmentKindKinds.Other) ? 1 : 0); }
            set
            {
                // AND with the complement removes only this flag and keeps every other kind
                // already selected.
                if (value == 0)
                    EquipmentKindKinds &= ~EquipmentKindKinds.Other;

                // OR adds the flag, so setting 1 twice leaves the value the same as setting it
                // once.
                if (value == 1)
                    EquipmentKindKinds |= EquipmentKindKinds.Other;
            }
        }

        /// <summary>
        /// Same 0/1 mapping for Maintenance; the getter reads EquipmentKindKinds again on each
        /// call, so it follows changes made through any other Is* property.
        /// </summary>
        public short IsMaintenance
        {
            get { return (short)(EquipmentKindKinds.HasFlag(EquipmentKindKinds.Maintenance) ? 1 : 0); }
            set
            {
                // Each toggle is a read-modify-write through the EquipmentKindKinds property, so
                // the full combined value goes back through SetValue, not just this one bit.
                if (value == 0)
                    EquipmentKindKinds &= ~EquipmentKindKinds.Maintenance;

                if (value == 1)
                    EquipmentKindKinds |= EquipmentKindKinds.Maintenance;
            }
        }

        /// <summary>
        /// Same mapping for Spreading; the two ifs are separate checks, and a value such as 2 or -1
        /// matches neither.
        /// </summary>
        public short IsSpreading
        {
            get { return (short)(EquipmentKindKinds.HasFlag(EquipmentKindKinds.Spreading) ? 1 : 0); }
            set
            {
                if (value == 0)
                    EquipmentKindKinds &= ~EquipmentKindKinds.Spreading;

                if (value == 1)
                    EquipmentKindKinds |= EquipmentKindKinds.Spreading;
            }
        }

        /// <summary>
        /// Same mapping for Irrigation; clearing a flag that is not set leaves the value unchanged.
        /// </summary>
        public short IsIrrigation
        {
            get { return (short)(EquipmentKindKinds.HasFlag(EquipmentKindKinds.Irrigation) ? 1 : 0); }
            set
            {
                if (value == 0)
                    EquipmentKindKinds &= ~EquipmentKindKinds.Irrigation;

                if (value == 1)
                    EquipmentKindKinds |= EquipmentKindKinds.Irrigation;
            }
        }

        /// <summary>
        /// Same mapping for Handling; with EquipmentKindKinds at Handling alone, setting 0 leaves
        /// no flag set.
        /// </summary>
        public short IsHandling
        {
            get { return (short)(EquipmentKindKinds.HasFlag(EquipmentKindKinds.Handling) ? 1 : 0); }
            set
            {
                if (value == 0)
                    EquipmentKindKinds &= ~EquipmentKindKinds.Handling;

                if (value == 1)
                    EquipmentKindKinds |= EquipmentKindKinds.Handling;
            }
        }

        /// <summary>
        /// Same mapping for Sowing; turning it on keeps flags already set, so Traction|Sowing stays
        /// Traction|Sowing.
        /// </summary>
        public short IsSowing
        {
            get { return (short)(EquipmentKindKinds.HasFlag(EquipmentKindKinds.Sowing) ? 1 : 0); }
            set
            {
                if (value == 0)
                    EquipmentKindKinds &= ~EquipmentKindKinds.Sowing;

                if (value == 1)
                    EquipmentKindKinds |= EquipmentKindKinds.Sowing;
            }
        }

        /// <summary>
        /// Same mapping for Transport.
        /// </summary>
        public short IsTransport
        {
            get { return (short)(EquipmentKindKinds.HasFlag(EquipmentKindKinds.Transport) ? 1 : 0); }
            set
            {
                if (value == 0)
                    EquipmentKindKinds &= ~EquipmentKindKinds.Transport;

                if (value == 1)
                    EquipmentKindKinds |= EquipmentKindKinds.Transport;
            }
        }

        /// <summary>
        /// Same mapping for Harvest; setting 1 on Harvest and then 0 on Other gives Harvest without
        /// Other.
        /// </summary>
        public short IsHarvest
        {
            get { return (short)(EquipmentKindKinds.HasFlag(EquipmentKindKinds.Harvest) ? 1 : 0); }
            set
            {
                if (value == 0)
                    EquipmentKindKinds &= ~EquipmentKindKinds.Harvest;

                if (value == 1)
                    EquipmentKindKinds |= EquipmentKindKinds.Harvest;
            }
        }

        /// <summary>
        /// Same mapping for Cultivation.
        /// </summary>
        public short IsCultivation
        {
            get { return (short)(EquipmentKindKinds.HasFlag(EquipmentKindKinds.Cultivation) ? 1 : 0); }
            set
            {
                if (value == 0)
                    EquipmentKindKinds &= ~EquipmentKindKinds.Cultivation;

                if (value == 1)
                    EquipmentKindKinds |= EquipmentKindKinds.Cultivation;
            }
        }

        /// <summary>
        /// Same mapping for Spraying; HasFlag in the getter reports 1 only while the Spraying bit
        /// is present.
        /// </summary>
        public short IsSpraying
        {
            get { return (short)(EquipmentKindKinds.HasFlag(EquipmentKindKinds.Spraying) ? 1 : 0); }
            set
            {
                if (value == 0)
                    EquipmentKindKinds &= ~EquipmentKindKinds.Spraying;

                if (value == 1)
                    EquipmentKindKinds |= EquipmentKindKinds.Spraying;
            }
        }

        /// <summary>
        /// Same mapping for Traction.
        /// </summary>
        public short IsTraction
        {
            get { return (short)(EquipmentKindKinds.HasFlag(EquipmentKindKinds.Traction) ? 1 : 0); }
            set
            {
                if (value == 0)
                    EquipmentKindKinds &= ~EquipmentKindKinds.Traction;

                if (value == 1)
                    EquipmentKindKinds |= EquipmentKindKinds.Traction;
            }
        }

        /// <summary>
        /// Same mapping for Vehicle, the last flag wrapper; every Is* property touches only its own
        /// flag.
        /// </summary>
        public short IsVehicle
        {
            get { return (short)(EquipmentKindKinds.HasFlag(EquipmentKindKinds.Vehicle) ? 1 : 0); }
            set
            {
                if (value == 0)
                    EquipmentKindKinds &= ~EquipmentKindKinds.Vehicle;

                if (value == 1)
                    EquipmentKindKinds |= EquipmentKindKinds.Vehicle;
            }
        }

        /// <summary>
        /// Gets/Sets CompanyNameOverrideRightType entity.
        /// </summary>
        public RightType CompanyNameOverrideRightType
        {
            // Read from the filter field named CompanyNameOverrideRightType through its
            // descriptor.
            get { return GetValue(CompanyNameOverrideRightTypeProperty); }
            set { SetValue(CompanyNameOverrideRightTypeProperty, value); }
        }

        /// <summary>
        /// Gets/Sets EquipmentIds entity.
        /// </summary>
        public IList<Guid> EquipmentIds
        {
            // The getter returns whatever list is held for EquipmentIdsProperty, and the setter
            // replaces it with the given list.
            get { return GetValue(EquipmentIdsProperty); }
            set { SetValue(EquipmentIdsProperty, value); }
        }

        /// <summary>
        /// Gets/Sets HarvestYearId entity.
        /// </summary>
        public Guid HarvestYearId
        {
            // Single Guid field on the filter, read and written only through
            // HarvestYearIdProperty.
            get { return GetValue(HarvestYearIdProperty); }
            set { SetValue(HarvestYearIdProperty, value); }
        }

        /// <summary>
        /// Gets/Sets UsedActionOnly entity.
        /// </summary>
        public bool? UsedActionOnly
        {
            // Nullable, so the filter can hold null as well as true or false.
            get { return GetValue(UsedActionOnlyProperty); }
            set { SetValue(UsedActionOnlyProperty, value); }
        }

        /// <summary>
        /// Gets/Sets CurrentEquipmentId entity.
        /// </summary>
        public Guid CurrentEquipmentId
        {
            // Single Guid field, read and written through CurrentEquipmentIdProperty.
            get { return GetValue(CurrentEquipmentIdProperty); }
            set { SetValue(CurrentEquipmentIdProperty, value); }
        }

        /// <summary>
        /// Gets/Sets FarmGroupIds entity.
        /// </summary>
        public IList<Guid> FarmGroupIds
        {
            // Like EquipmentIds, this list is swapped as a whole by the setter.
            get { return GetValue(FarmGroupIdsProperty); }
            set { SetValue(FarmGroupIdsProperty, value); }
        }

        /// <summary>
        /// Gets/Sets EquipmentKindKinds entity.
        /// </summary>
        public EquipmentKindKinds EquipmentKindKinds
        {
            // Backing value for all the Is* properties. Setting it directly replaces every flag at
            // once, for example setting Sowing alone makes IsSowing 1 and every other Is* property
            // 0.
            get { return GetValue(EquipmentKindKindsProperty); }
            set { SetValue(EquipmentKindKindsProperty, value); }
        }

        /// <summary>
        /// Gets/Sets InputKind entity.
        /// </summary>
        public InputKinds InputKind
        {
            // Single InputKinds value, read and written through InputKindProperty.
            get { return GetValue(InputKindProperty); }
            set { SetValue(InputKindProperty, value); }
        }

        /// <summary>
        /// Nullable flag, so null is a third state next to true and false.
        /// </summary>
        public bool? IsFilterShown
        {
            get { return GetValue(IsFilterShownProperty); }
            set { SetValue(IsFilterShownProperty, value); }
        }
        #endregion

    }
}
