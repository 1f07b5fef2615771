/*
 * Presents a PERMethanation record for editing. The identifiers, digestate kind id, quantity and N
 * and P contents are stored through static property descriptors. The unit, unit symbol, labels and
 * one right type are derived on each read from the lookup entry of the selected kind. The kind-id
 * descriptor carries two static handlers: one records a Required error when the kind id is 0, and
 * the other refills or resets N and P after a change. Each derived member that needs the kind
 * treats a null or zero id as no kind and skips the lookup; otherwise it fetches the entry from
 * the module's LookupOFAGMethanationKindDataProvider.
 */
using System;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common.Fertilizing.Methanation;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Fertilizing.Methanation.InputPERMethanation
{
    using System;
    
    
    /// <summary>
    /// Description of PERMethanationView.
    /// </summary>
    public class PERMethanationView : Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Fertilizing.Methanation.PERMethanation>
    {
        /// <summary>
        /// Identifies <see cref="InputPropertyDescriptor{TBusinessEntity, TEntityView}.EntityInstance"/> property.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<PERMethanation, PERMethanationView> PERMethanationViewInstance = new EntityInstanceProperty<PERMethanation, PERMethanationView>();
        
        /// <summary>
        /// Identifies <see cref="Id"/> property.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PERMethanation, PERMethanationView, System.Guid> IdProperty = new EntityValueProperty<PERMethanation, PERMethanationView, System.Guid>("Id");
        
        /// <summary>
        /// Identifies <see cref="HarvestYearId"/> property.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PERMethanation, PERMethanationView, System.Guid> HarvestYearIdProperty = new EntityValueProperty<PERMethanation, PERMethanationView, System.Guid>("HarvestYearId");
        
        /// <summary>
        /// Identifies <see cref="FarmId"/> property.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PERMethanation, PERMethanationView, System.Guid> FarmIdProperty = new EntityValueProperty<PERMethanation, PERMethanationView, System.Guid>("FarmId");
        
        /// <summary>
        /// Identifies <see cref="OFAGMethanationKindId"/> property.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PERMethanation, PERMethanationView, System.Nullable<int>> OFAGMethanationKindIdProperty = new EntityValueProperty<PERMethanation, PERMethanationView, System.Nullable<int>>("OFAGMethanationKindId");
        
        /// <summary>
        /// Identifies <see cref="Quantity"/> property.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PERMethanation, PERMethanationView, System.Nullable<decimal>> QuantityProperty = new EntityValueProperty<PERMethanation, PERMethanationView, System.Nullable<decimal>>("Quantity");
        
        /// <summary>
        /// Identifies <see cref="N"/> property.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PERMethanation, PERMethanationView, System.Nullable<decimal>> NProperty = new EntityValueProperty<PERMethanation, PERMethanationView, System.Nullable<decimal>>("N");
        
        /// <summary>
        /// Identifies <see cref="P"/> property.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PERMethanation, PERMethanationView, System.Nullable<decimal>> PProperty = new EntityValueProperty<PERMethanation, PERMethanationView, System.Nullable<decimal>>("P");

        /// <summary>
        /// Wires the kind-id handlers once for the type, so every view of this type validates
        /// and refills N and P when the digestate kind changes.
        /// </summary>
        static PERMethanationView()
        {
            // The handlers are added to the static property descriptor, not to an instance, so
            // they are added once for the type and every handler receives the affected view
            // through e.EntityView.
            OFAGMethanationKindIdProperty.Changed += OFAGMethanationKindIdProperty_Changed;
            OFAGMethanationKindIdProperty.Changing += OFAGMethanationKindIdProperty_Changing;
        }

        /// <summary>
        /// Checks the kind id on UpdatingEntity, not on the view, and only the value 0 raises the
        /// Required error on the OFAGMethanationKindId property. A null id passes, since a null
        /// int? never equals 0.
        /// </summary>
        private static void OFAGMethanationKindIdProperty_Changing(
            object sender,
            UpdatablePropertyChangingEventArgs<PERMethanation, PERMethanationView, int?> e
        )
        {
            if (e.EntityView.UpdatingEntity.OFAGMethanationKindId == 0)
            {
                e.BusinessResult
                 .EntitiesRef[e.EntityView]
                 .PropertiesRef[nameof(OFAGMethanationKindId)]
                 .Violations
                 .Add(
                    BusinessErrorKindsPV.FieldRef.Required,
                    BusinessViolationLevel.Error,
                    "Core.Fertilizing.Methanation.Message.OFAGMethanationKindRequired"
                  );
            }
        }

        /// <summary>
        /// Runs after the kind id changes and uses e.OldValue to decide whether values taken from
        /// the previous kind must be cleared.
        /// </summary>
        private static void OFAGMethanationKindIdProperty_Changed(
            object sender,
            UpdatablePropertyChangedEventArgs<PERMethanation, PERMethanationView, int?> e
        )
        {
            // This reads e.EntityView's OFAGMethanationKindId, and the writes below go to
            // e.EntityView. Both must name the same view for the refill to apply to the right
            // record.
            if (e.EntityView.OFAGMethanationKindId == null)
            {
                return;
            }

            // Zero is handled like null: no lookup is made, and N and P keep their current values.
            if (e.EntityView.OFAGMethanationKindId == 0)
            {
                return;
            }
            LookupOFAGMethanationKind newKind = e.EntityView.Module
                                               .InstanceFor<LookupOFAGMethanationKindDataProvider>(LookupOFAGMethanationKindDataProvider.Description)
                                               .GetEntity(e.EntityView.OFAGMethanationKindId.Value);

            // A kind that is not manageable supplies its own N and P, which overwrite whatever the
            // view held.
            if (newKind.IsManageable == false)
            {
                e.EntityView.N = newKind.N;
                e.EntityView.P = newKind.P;
            }
            else
            {
                // For a manageable new kind, N and P are reset only when the previous kind was a
                // non-zero, non-manageable one. Example: switching from non-manageable kind A with
                // N 5 to manageable kind B gives N 0 and P 0. Switching between two manageable
                // kinds, or from null or 0, leaves N and P untouched.
                if (e.OldValue != null && e.OldValue != 0)
                {
                    LookupOFAGMethanationKind oldKind = e.EntityView.Module
                                                       .InstanceFor<LookupOFAGMethanationKindDataProvider>(LookupOFAGMethanationKindDataProvider.Description)
                                                       .GetEntity(e.OldValue.Value);
                    if (oldKind.IsManageable == false)
                    {
                        // Zero rather than null is written, so N and P read as 0 after the reset.
                        e.EntityView.N = 0;
                        e.EntityView.P = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Guid.Empty stands for no unit when the kind id is null or 0; otherwise the unit comes
        /// from the selected kind's lookup entry.
        /// </summary>
        [DependOn(nameof(OFAGMethanationKindId))]
        public Guid UnitId
        {
            get
            {
                if (OFAGMethanationKindId == null)
                {
                    return Guid.Empty;
                }

                if (OFAGMethanationKindId == 0)
                {
                    return Guid.Empty;
                }
                // UnitId, TeneurOverrideRightType and the Changed handler each fetch the kind
                // entry separately, by the current id, from LookupOFAGMethanationKindDataProvider.
                LookupOFAGMethanationKind kind = Module
                                                .InstanceFor<LookupOFAGMethanationKindDataProvider>(LookupOFAGMethanationKindDataProvider.Description)
                                                .GetEntity(OFAGMethanationKindId.Value);

                return kind.UnitId;
            }
        }

        /// <summary>
        /// Derived through UnitId on every read, so one read can cost two lookups, one for the kind
        /// and one for the unit. Without a unit the symbol is an empty string.
        /// </summary>
        public string UnitSymbol
        {
            get
            {
                if (UnitId.IsNullOrEmpty())
                {
                    return "";
                }
                return Module
                      .InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription)
                      .GetEntity(UnitId)
                      .Symbol;
            }
        }


        /// <summary>
        /// ReadOnly when no kind is chosen or the kind is manageable. NoAccess applies only to a
        /// non-manageable kind, whose N and P are copied from the lookup by the Changed handler.
        /// </summary>
        [DependOn(nameof(OFAGMethanationKindId))]
        public RightType TeneurOverrideRightType
        {
            get
            {
                if (OFAGMethanationKindId == null)
                {
                    return RightType.ReadOnly;
                }

                if (OFAGMethanationKindId == 0)
                {
                    return RightType.ReadOnly;
                }
                LookupOFAGMethanationKind kind = Module
                                                  .InstanceFor<LookupOFAGMethanationKindDataProvider>(LookupOFAGMethanationKindDataProvider.Description)
                                                  .GetEntity(OFAGMethanationKindId.Value);
                if (kind.IsManageable)
                {
                    return RightType.ReadOnly;
                }
                return RightType.NoAccess;
            }
        }

        /// <summary>
        /// Carries a DependOn on the kind id, since both the label choice and the unit symbol
        /// follow from it.
        /// </summary>
        [DependOn(nameof(OFAGMethanationKindId))]
        public string NLabel
        {
            get {
                // Only kind id 1 selects the NDispLabel resource; every other value, including
                // null and 0, selects NStockLabel. Both are formatted with UnitSymbol.
                if (OFAGMethanationKindId == 1)
                {
                    return ApplicationResources.Instance.GetString(
                        "Core.Fertilizing.Methanation.InputPERMethanationForm.NDispLabel",
                         UnitSymbol
                    );
                }
                return  ApplicationResources.Instance.GetString(
                    "Core.Fertilizing.Methanation.InputPERMethanationForm.NStockLabel",
                     UnitSymbol
                );
            }
        }

        /// <summary>
        /// The resource key is the same for every kind; the kind id affects the text only through
        /// UnitSymbol.
        /// </summary>
        [DependOn(nameof(OFAGMethanationKindId))]
        public string PLabel
        {
            get
            {
                return ApplicationResources.Instance.GetString(
                    "Core.Fertilizing.Methanation.InputPERMethanationForm.PLabel",
                     UnitSymbol
                );
            }
        }

        /// <summary>
        /// Each stored property below reads and writes through the matching static descriptor
        /// declared at the top of the class.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid Id
        {
            get { return GetValue<System.Guid>(IdProperty); }
            set { SetValue<System.Guid>(IdProperty, value); }
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid HarvestYearId
        {
            get { return GetValue<System.Guid>(HarvestYearIdProperty); }
            set { SetValue<System.Guid>(HarvestYearIdProperty, value); }
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid FarmId
        {
            get { return GetValue<System.Guid>(FarmIdProperty); }
            set { SetValue<System.Guid>(FarmIdProperty, value); }
        }

        /// <summary>
        /// Setting this goes through OFAGMethanationKindIdProperty, the descriptor whose Changing
        /// and Changed handlers are wired in the static constructor.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<int> OFAGMethanationKindId
        {
            get { return GetValue<System.Nullable<int>>(OFAGMethanationKindIdProperty); }
            set { SetValue<System.Nullable<int>>(OFAGMethanationKindIdProperty, value); }
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> Quantity
        {
            get { return GetValue<System.Nullable<decimal>>(QuantityProperty); }
            set { SetValue<System.Nullable<decimal>>(QuantityProperty, value); }
        }

        /// <summary>
        /// N and P are also written by the Changed handler, which copies them from a non-manageable
        /// kind or resets them to 0.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> N
        {
            get { return GetValue<System.Nullable<decimal>>(NProperty); }
            set { SetValue<System.Nullable<decimal>>(NProperty, value); }
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> P
        {
            get { return GetValue<System.Nullable<decimal>>(PProperty); }
            set { SetValue<System.Nullable<decimal>>(PProperty, value); }
        }
    }
}
