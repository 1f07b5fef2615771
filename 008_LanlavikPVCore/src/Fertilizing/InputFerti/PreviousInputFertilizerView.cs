/*
 * Adds hand-written behaviour to the previous-fertilizer-input entity view: computed values
 * derived from FertilizerId and HasWarning, plus view-only diagnosis values that are not stored on
 * the entity. The static constructor wires three static handlers once for every instance: one
 * fills defaults on new entities, one reacts to warning changes, and one validates the intake
 * frequency before it changes.
 */
using System;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.ComponentModel;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Common.Supply;


namespace Lanlavik.PV.Core.Fertilizing.InputFerti
{
    
    public partial class PreviousInputFertilizerView : EntityViewBase<PreviousInputFertilizer>
    {
        [DependOnAttribute("FertilizerId")]
        public RightType IsFertilizerSetOverrideRightType
        {
            get
            {
                // An empty FertilizerId gives Modify, and any set fertilizer gives Readonly, so
                // the fertilizer can be chosen only while none is assigned yet.
                return this.FertilizerId.IsNullOrEmpty() ? RightType.Modify : RightType.Readonly;
            }
        }
        [DependOnAttribute("FertilizerId")]
        public string UnitLabel
        {
            get
            {
                if (Module!=null)
                {
                    // The unit symbol comes from the supply lookup for the current FertilizerId.
                    // With no Module or no matching supply, the result is an empty string rather
                    // than null.
                    LookupSupply lookUp = (Module).InstanceFor<LookupSupplyDataProvider>(LookupSupplyDataProvider.Description).GetEntity(FertilizerId);
                    if (lookUp != null)
                        return lookUp.UnitSymbol;
                }
                return string.Empty;
            }
        }

        public static readonly ViewValueProperty<PreviousInputFertilizerView, string> DiagnosisToolTipProperty = new ViewValueProperty<PreviousInputFertilizerView, string>("DiagnosisToolTip");
        public static readonly ViewValueProperty<PreviousInputFertilizerView, bool?> HasWarningProperty = new ViewValueProperty<PreviousInputFertilizerView, bool?>("HasWarning");

        
        [DependOnAttribute("HasWarning")]
        public string DiagnosisIcon
        {
            get
            {
                if (HasWarning.HasValue)
                {
                    // True maps to IconeAlerte2 and false maps to IconeAlerte1. A null HasWarning
                    // falls through to null, which means no icon.
                    return (HasWarning.HasValue && HasWarning.Value) ? "IconeAlerte2" : "IconeAlerte1";
                }               
                return null;
            }
        }
        public string DiagnosisToolTip
        {
            get => GetValue(DiagnosisToolTipProperty);
            set => SetValue(DiagnosisToolTipProperty, value);
        }
        public bool? HasWarning
        {
            get => GetValue(HasWarningProperty);
            set => SetValue(HasWarningProperty, value);
        }
        public string DiagnosisEmpty { get; set; } 


        /// <summary>
        /// Because the handlers are static, each one reaches the affected instance through
        /// e.EntityView or e.NewEntity.
        /// </summary>
        static PreviousInputFertilizerView()
        {
            PreviousInputFertilizerViewInstance.SetDefaultValues += PreviousInputFertilizerViewInstance_SetDefaultValues;
            HasWarningProperty.Changed += HasWarningProperty_Changed;
            GBRETGCOrganicIntakeFreqProperty.Changing += GBRETGCOrganicIntakeFreqProperty_Changing;
        }

        private static void GBRETGCOrganicIntakeFreqProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<PreviousInputFertilizer, PreviousInputFertilizerView, int?> e)
        {
            // Null values skip the check. A proposed 12 fails the 0 to 10 range and its error is
            // merged into the business result, while 5 passes.
            if (e.ProposedValue.HasValue)
                e.BusinessResult.Merge(ConsistencyRule.CheckIntegerRange(e.ProposedValue.Value, 0, 10, e.EntityView.Entity, e.Property.Name, "Core.Fertilizing.Message.GBRETGCOrganicIntakeFreqErrorConsistencyMessage"));
        }

        private static void HasWarningProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<PreviousInputFertilizer, PreviousInputFertilizerView, bool?> e)
        {
            // Only an explicit false clears the tooltip, so true or null leave it as it was.
            if (e.CurrentValue.HasValue && !e.CurrentValue.Value)
                e.EntityView.DiagnosisToolTip = null;
        }

        static void PreviousInputFertilizerViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<PreviousInputFertilizer, PreviousInputFertilizerView> e)
        {
            // Each new entity gets a fresh identifier, and its injected dose starts at 0 instead
            // of null.
            e.NewEntity.PreviousInputFertilizerId = Guid.NewGuid();
            e.NewEntity.PreviousDoseInjected  = 0 ;
        }
    }
}
