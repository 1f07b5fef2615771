/*
 * Adds the per-surface amount as a value held only by the view. It is filled in when an existing
 * entity is loaded and rewrites the total amount when the user edits it. It also adds access
 * rights that depend on the farm and on the surface, and a label built from the cost kind and the
 * input date. The _loadingAmountPerSurface flag separates the load-time calculation from user
 * edits, so loading does not start an edit or write back the total.
 */
using System;
using Lanlavik.Rights;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Economic.OtherCreditCost;

namespace Lanlavik.PV.Core.Economic.OtherCreditCost.InputOtherCreditCost
{
    public partial class OtherCreditCostView : EntityViewBase<global::Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCost>
    {
        #region OtherCreditCostViewInstance

        /// <summary>
        /// True only while Initialized sets the per-surface amount, so that
        /// AmountPerSurfaceProperty_Changed ignores that assignment.
        /// </summary>
        private bool _loadingAmountPerSurface;

        private static void OtherCreditCostViewInstance_Initialized(object sender, EntityInstancePropertyInitializedEventArgs<global::Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCost, global::Lanlavik.PV.Core.Economic.OtherCreditCost.InputOtherCreditCost.OtherCreditCostView> e)
        {
            // New instances have nothing to derive, so the per-surface amount stays unset.
            if (e.Trigger == global::Lanlavik.Windows.Data.PropertyDescription.EntityInstancePropertyInitializedTrigger.NewInstance)
                return;

            if (e.EntityView.TotalSurface > 0)
            {
                e.EntityView._loadingAmountPerSurface = true;
                // The finally block resets the flag even if the setter throws; a flag left set
                // would make every later user edit of the per-surface amount be ignored.
                try
                {
                    e.EntityView.AmountPerSurface = e.EntityView.TotalAmount / e.EntityView.TotalSurface;
                }
                finally
                {
                    e.EntityView._loadingAmountPerSurface = false;
                }
            }
        }

        #endregion

        #region AmountPerSurface Properties

        private static void AmountPerSurfaceProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<global::Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCost, OtherCreditCostView, global::System.Nullable<global::System.Decimal>> e)
        {
            if (e.EntityView._loadingAmountPerSurface)
                return;

            if (!e.EntityView.IsEditing)
                e.EntityView.BeginEdit();

            // A value is multiplied back into the total, e.g. 30 × 40 gives 1200; a null surface
            // gives a null total.
            if (e.EntityView.AmountPerSurface != null)
            {
                e.EntityView.TotalAmount = e.EntityView.AmountPerSurface * e.EntityView.TotalSurface;
            }
            else
            {
                // Clearing the per-surface amount clears the total only when a positive surface
                // exists; otherwise the entered total is kept.
                if (e.EntityView.TotalSurface > 0)
                    e.EntityView.TotalAmount = null;
            }
        }

        public decimal? AmountPerSurface
        {
            get
            {
                return GetValue<decimal?>(AmountPerSurfaceProperty);
            }
            set
            {
                SetValue<decimal?>(AmountPerSurfaceProperty, value);
            }
        }
        #endregion

        #region Rights Properties

        [DependOn("FarmId")]
        public RightType ThirdCellOverrideRightType
        {
            get
            {
                // Full rights when a farm is set, read-only otherwise; DependOn refreshes this
                // value whenever FarmId changes.
                return !Lanlavik.GuidHelper.IsNullOrEmpty(FarmId) ? RightType.Max : RightType.Read;
            }
        }

        [DependOn("TotalSurface")]
        public RightType NoPlotRightType
        {
            get
            {               
                // A null, zero or negative surface gives read-only rights.
                if (TotalSurface != null && TotalSurface > 0)
                {
                    return RightType.Max;
                }
                else
                {                    
                    return RightType.Read;
                }
            }
        }

        #endregion

        #region Delete void properties

        [DependOn("EconomicItemId")]
        public string DeleteLabel
        {
            get
            {
                string theLabel = "";
                // If no cost kind is found for EconomicItemId, the label stays empty.
                LookupOtherCreditCostKind theOtherCreditCostKindItem =  InstanceFor< LookupOtherCreditCostDataProvider>().GetEntity(EconomicItemId);
                if (theOtherCreditCostKindItem != null)
                {                   
                    // The date uses the current culture's short date pattern; a null InputDate
                    // formats as empty, giving "Name ()".
                    theLabel = theOtherCreditCostKindItem.Name + " (" + string.Format(System.Globalization.CultureInfo.CurrentCulture,"{0:d}",InputDate) + ")"; 
                }
                return theLabel;
            }
        }

        #endregion
    }

}
