using Lanlavik.PV.Core.Action.InputAction;
using System.Linq;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.Data;
using System.Collections.Generic;
using Lanlavik.PV.Common.Parcels.Plot;
using System;

namespace Lanlavik.PV.Core.Action.PostTreatment;

public static class ActionPostTreatmentUIRule
{
    /// <summary>
    /// reset the post treatement infos
    /// </summary>
    /// <param name="view"></param>
    public static void ClearPostTreamentData(this ActionView view)
    {
        if (view.ActionSupplies == null)
        { return; }

        foreach (ActionSupplyView ActionSupplyView in view.ActionSupplies)
        {
            // BeginEdit is called on each supply and each product before its fields are written.
            // No EndEdit or CancelEdit is issued here, so committing the edits is left to the
            // caller.
            ActionSupplyView.BeginEdit();
            ActionSupplyView.TotalPostTreatmentDose = 0;
            ActionSupplyView.TotalPostTreatmentQuantity = 0;
            ActionSupplyView.TotalActionQuantity = 0;
            ActionSupplyView.TotalActionRatio = 0;
            ActionSupplyView.DelayAfterApplication = null;
            if (ActionSupplyView.ActionSupportProdFacts != null)
            {
                foreach (ActionSupportSupplyView ActionProdFactProd in ActionSupplyView.ActionSupportProdFacts)
                {
                    ActionProdFactProd.BeginEdit();
                    ActionProdFactProd.Ratio = 0;
                    ActionProdFactProd.Quantity = 0;
                    ActionProdFactProd.PostTreatmentDose = 0;
                    ActionProdFactProd.PostTreatmentQuantity = 0;
                }
            }
        }
    }

    /// <summary>
    /// Operation change
    /// </summary>
    /// <param name="actionView"></param>
    /// <param name="lookupOldOperation"></param>
    /// <param name="lookupOperation"></param>
    public static void OperationIdChanged(this ActionView actionView, LookupOperation lookupOldOperation, LookupOperation lookupOperation)
    {
        if (actionView != null)
        {
            // remove post treatement infos if operation is not post treatment or if if was post treatment before
            if (lookupOldOperation != null && lookupOldOperation.IsPostTreatment != lookupOperation.IsPostTreatment)
            {
                // The clear has to run before the init, so the initialization starts from zeroed
                // doses, quantities and delays.
                ClearPostTreamentData(actionView);
                if (lookupOperation.IsPostTreatment)
                {
                    InitPostTreatmentInfos(actionView);
                }
            }
            else if (lookupOldOperation == null && lookupOperation.IsPostTreatment)
            {
                InitPostTreatmentInfos(actionView);
            }
        }
    }

    private static void InitPostTreatmentInfos(ActionView actionView)
    {
        actionView.InitializePostTreatmentQuantities();
        if (actionView.ActionSupplies != null)
        {
            foreach (var supply in actionView.ActionSupplies)
                InitializeDelayAfterApplication(supply);
        }
    }

    /// <summary>
    /// Update on each line quantity total
    /// Compute total quantity by sum of each quantities of products
    /// </summary>
    /// <param name="view"></param>
    public static void UpdateTotalActionQuantityBySum(this ActionSupplyView view)
    {
        if (view.ActionSupportProdFacts == null)
        { return; }
        // Sum over an empty list gives 0, so an empty product list resets the total.
        view.TotalActionQuantity = view.ActionSupportProdFacts.Sum(s => s.Quantity);
    }

    /// <summary>
    /// Update on each line quantity total
    /// Compute total quantity using post tretement infos
    /// </summary>
    /// <param name="view"></param>
    public static void UpdateTotalActionQuantityByPostTreatmentData(this ActionSupplyView view)
    {
        // The total is dose × quantity, the inverse of UpdateTotalPostTreatmentDose. Example: 0.25
        // × 200 = 50.
        view.TotalActionQuantity = view.TotalPostTreatmentDose * view.TotalPostTreatmentQuantity;
    }

    /// <summary>
    /// Update each line quantity total
    /// Compute each quantity using post tretement infos
    /// </summary>
    /// <param name="view"></param>
    public static void UpdateQuantityByPostTreatmentData(this ActionSupplyView view)
    {
        if (view.ActionSupportProdFacts == null)
        { return; }

        foreach (var supportProdFact in view.ActionSupportProdFacts)
        {
            supportProdFact.BeginEdit();
            supportProdFact.UpdateQuantityByPostTreatmentData();
        }
    }

    /// <summary>
    /// Set each product doses
    /// Set the post treatment dose to the total treatment dose
    /// Only if the post treatment quantity is different from zero or the total dose is zero
    /// </summary>
    /// <param name="view"></param>
    public static void SetActionProdFactTreatmentDose(this ActionSupplyView view)
    {
        if (view.ActionSupportProdFacts == null)
        { return; }

        foreach (var supportProdFact in view.ActionSupportProdFacts)
        {
            supportProdFact.BeginEdit();
            // An explicit zero dose is pushed to every product. A non-zero dose is pushed only to
            // products that carry a post treatment quantity, so products with no quantity keep
            // their current dose.
            if (supportProdFact.PostTreatmentQuantity != 0 || view.TotalPostTreatmentDose == 0)
                supportProdFact.PostTreatmentDose = view.TotalPostTreatmentDose;
        }
    }

    /// <summary>
    /// Initialize the delay after application using the selected operation and supply
    /// </summary>
    /// <param name="view"></param>
    public static void InitializeDelayAfterApplication(this ActionSupplyView view)
    {
        if (view.Module != null)
        {
            // The supply lookup happens even when the delay will be cleared. A null entity leaves
            // DelayAfterApplication null.
            var supply = view.LookupSupplyDataProviderDescription.GetEntity(view.ProdFactId);
            if (view.IsPostTreatment)
            {
                // copy delay after application from supply
                view.DelayAfterApplication = supply?.DelayAfterApplication;
            }
            else
            {
                view.DelayAfterApplication = null;
            }
        }
    }

    /// <summary>
    /// Update total post treatement quantity by sum of the post treatement quantities
    /// of each product
    /// </summary>
    /// <param name="view"></param>
    public static void UpdateTotalPostTreatmentQuantity(this ActionSupplyView view)
    {
        if (view.ActionSupportProdFacts == null)
        {
            return;
        }
        else
        {
            view.TotalPostTreatmentQuantity = view.ActionSupportProdFacts.Sum(item => item.PostTreatmentQuantity);
        }
    }

    /// <summary>
    /// Update total post treatement dose using tatal post treatement quantity
    /// and total action quantity
    /// </summary>
    /// <param name="view"></param>
    public static void UpdateTotalPostTreatmentDose(this ActionSupplyView view)
    {
        // tout calcul fait par rapport au total post treatment
        // car c'est ce dernier qui est editable et modifiable !
        if (view.TotalPostTreatmentQuantity > 0)
        {
            // The dose is derived as quantity per unit of post treatment quantity. Example: a
            // total action quantity of 50 over 200 gives a dose of 0.25. The guard avoids a
            // division by zero and also maps negative totals to a zero dose.
            view.TotalPostTreatmentDose = view.TotalActionQuantity / view.TotalPostTreatmentQuantity;
        }
        else
        {
            view.TotalPostTreatmentDose = 0;
        }
    }

    #region repartition
    /// <summary>
    /// Gets the initial post treatment quantities :
    /// if quantities are null, we use surface of plot
    /// </summary>
    /// <param name="view"></param>
    /// <returns></returns>
    public static Dictionary<Guid, decimal> GetInitialPostTreatmentQuantities(this ActionSupplyView view)
    {
        Dictionary<Guid, decimal> initialValues = new Dictionary<Guid, decimal>();
        foreach (var item in view.ActionSupportProdFacts)
        {
            // Add throws on a duplicate SupportId, so each support may appear only once per
            // supply. Unlike the getter below, this loop has no null check, so
            // ActionSupportProdFacts must be set.
            initialValues.Add(item.SupportId, item.CalcPostTreatmentQuantity());
        }

        // if all value are null, we take surface instead
        if (initialValues.Values.All(item => item == 0))
        {
            foreach (var item in view.ActionSupportProdFacts)
            {
                // Reading CurrentPlot.Surface here needs a plot on every product.
                // CalcPostTreatmentQuantity tolerates a null plot, but this fallback does not.
                initialValues[item.SupportId] = item.CurrentPlot.Surface;
            }
        }

        return initialValues;
    }

    /// <summary>
    /// Gets the current post treatment quantities : keep actual values
    /// </summary>
    /// <param name="view"></param>
    /// <returns></returns>
    public static Dictionary<Guid, decimal> GetCurrentPostTreatmentQuantities(this ActionSupplyView view)
    {
        Dictionary<Guid, decimal> initialValues = new Dictionary<Guid, decimal>();
        // A null or empty product list yields an empty dictionary rather than throwing.
        if (view.ActionSupportProdFacts.IsNotNullOrEmpty())
        {
            foreach (var item in view.ActionSupportProdFacts)
            {
                initialValues.Add(item.SupportId, item.PostTreatmentQuantity);
            }
        }

        return initialValues;
    }

    /// <summary>
    /// Applies post treatment quantities
    /// </summary>
    /// <param name="view"></param>
    /// <param name="postTreatmentQuantities"></param>
    public static void ApplyPostTreatmentQuantities(this ActionSupplyView view, Dictionary<Guid, decimal> postTreatmentQuantities)
    {
        // A null or empty set of products, or a null map, makes this a no-op.
        if (view.ActionSupportProdFacts.IsNullOrEmpty() || postTreatmentQuantities == null)
        {
            return;
        }

        foreach (var item in view.ActionSupportProdFacts)
        {
            // we want to ignore supports for holes => minus remove
            if (postTreatmentQuantities.ContainsKey(item.SupportId))
            {
                item.BeginEdit();
                item.PostTreatmentQuantity = postTreatmentQuantities[item.SupportId];
            }
        }
    }

    /// <summary>
    /// calculate the PostTreatment quantity for the plot linked to the ActionSupport
    /// </summary>
    /// <param name="view"></param>
    /// <returns></returns>
    public static decimal CalcPostTreatmentQuantity(this ActionSupportSupplyView view)
    {
        LookupPlot plot = view.CurrentPlot;
        decimal quantity = 0;
        // Only a strictly positive realized yield counts. A missing plot, a missing yield or a
        // zero yield all give a weight of zero.
        if (plot != null && plot.RealizedYield.HasValue && plot.RealizedYield.Value > 0)
        {
            quantity = plot.Surface * plot.RealizedYield.Value;
        }
        return quantity;
    }

    /// <summary>
    /// Update line of each plot quantity row
    /// </summary>
    /// <param name="view"></param>
    public static void UpdateQuantityByPostTreatmentData(this ActionSupportSupplyView view)
    {
        view.Quantity = view.PostTreatmentDose * view.PostTreatmentQuantity;
    }

    /// <summary>
    /// Update line of each plot quantity row
    /// </summary>
    /// <param name="view"></param>
    public static void UpdatePostTreatmentDose(this ActionSupportSupplyView view)
    {
        if (view.PostTreatmentQuantity > 0)
        {
            // Per-plot counterpart of the total dose. A zero or negative post treatment quantity
            // gives a zero dose instead of dividing.
            view.PostTreatmentDose = view.Quantity / view.PostTreatmentQuantity;
        }
        else
        {
            view.PostTreatmentDose = 0;
        }
    }

    /// <summary>
    /// Sets the quantities by repartition of the actionQuantity
    /// </summary>
    /// <param name="view"></param>
    public static void UpdateQuantityByRepartition(this ActionSupportSupplyView view)
    {
        ActionSupplyView parent = view.Parent;
        if (parent == null)
        {
            return;
        }

        Dictionary<Guid, decimal> values = parent.GetInitialPostTreatmentQuantities();
        decimal totalQuantitiesCalculated = values.Sum(q => q.Value);

        if (totalQuantitiesCalculated > 0)
        {
            // Proportional split of the total action quantity by yield × surface, or by surface
            // alone when no plot has a yield. Example: weights 20 and 60 with a total of 100 give
            // 25 and 75. The weights are recomputed from the plots on each call, so the current
            // per-plot quantities are not used.
            view.Quantity = parent.TotalActionQuantity * (values[view.SupportId] / totalQuantitiesCalculated);
        }
        else
        {
            view.Quantity = 0;
        }
    }

    /// <summary>
    /// Sets the quantities by repartition of the actionQuantity
    /// </summary>
    /// <param name="view"></param>
    public static void UpdatePostTreatmentQuantityByRepartition(this ActionSupportSupplyView view)
    {
        ActionSupplyView parent = view.Parent;
        if (parent == null)
        {
            return;
        }

        Dictionary<Guid, decimal> values = parent.GetInitialPostTreatmentQuantities();
        decimal totalQuantitiesCalculated = values.Sum(q => q.Value);

        if (totalQuantitiesCalculated > 0)
        {
            // Same weighting as the quantity split, applied to the total post treatment quantity.
            // A support id missing from the weights would throw KeyNotFoundException, so the
            // dictionary has to cover every product of the parent.
            view.PostTreatmentQuantity = parent.TotalPostTreatmentQuantity * (values[view.SupportId] / totalQuantitiesCalculated);
        }
        else
        {
            view.PostTreatmentQuantity = 0;
        }
    }
    #endregion
}
