/*
 * Keeps the per-surface amount in step with the total amount and total surface, and rebuilds the
 * total surface from the support rows when rows are deleted. The handlers are static and receive
 * the affected view through the event arguments. Each value handler first opens an edit on the
 * view if none is active, so that the recalculated value is written inside an edit.
 */
using Lanlavik.Windows;
using Lanlavik.PV.Common.Economic.OtherCreditCost;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System.Windows;
using Lanlavik.Data;
using Lanlavik.Rights;

namespace Lanlavik.PV.Core.Economic.OtherCreditCost.InputOtherCreditCost
{
    public partial class OtherCreditCostView : EntityViewBase<global::Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCost>
    {
        #region Calcul properties
        private static void TotalAmountProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<global::Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCost, OtherCreditCostView, decimal?> e)
        {
            if (!e.EntityView.IsEditing)
                e.EntityView.BeginEdit();

            // The value is recalculated only for a positive surface, which also avoids dividing by
            // zero; otherwise the previous per-surface amount is kept. For example, 1200 over 40
            // gives 30, and a null total amount gives null.
            if (e.EntityView.TotalSurface > 0)
                e.EntityView.AmountPerSurface = e.EntityView.TotalAmount / e.EntityView.TotalSurface;
        }

        private static void TotalSurfaceProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<global::Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCost, OtherCreditCostView, decimal?> e)
        {
            if (!e.EntityView.IsEditing)
                e.EntityView.BeginEdit();

            // A null, zero or negative surface clears the per-surface amount instead of leaving a
            // stale quotient.
            if (e.EntityView.TotalSurface > 0)
                e.EntityView.AmountPerSurface = e.EntityView.TotalAmount / e.EntityView.TotalSurface;
            else
                e.EntityView.AmountPerSurface = null;
        }
        #endregion
        #region On delete list items
        private static void OtherCreditCostSupportsProperty_DeleteItems(object sender, DeleteItemsEventArgs<OtherCreditCostSupportView> e)
        {
            decimal? totalSurface;
            // Starting from zero means an empty list, or one with no positive surfaces, yields 0
            // rather than null.
            totalSurface = 0;
            foreach (OtherCreditCostSupportView otherCreditCostSupportView in ((OtherCreditCostView)e.DeleteItems[0].ParentView).OtherCreditCostSupports)
            {
                // A null surface compares false here, so null, zero and negative rows add nothing.
                if (otherCreditCostSupportView.Surface>0)
                {
                    totalSurface = totalSurface + otherCreditCostSupportView.Surface;
                }
            }
            ((OtherCreditCostView)e.DeleteItems[0].ParentView).TotalSurface = totalSurface;   
            
        }
        #endregion
    }
}
