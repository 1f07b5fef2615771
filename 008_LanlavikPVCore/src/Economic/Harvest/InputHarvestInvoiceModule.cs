/*
 * Computes whether each part of a harvest invoice form is hidden, visible or required, based on
 * the form kind, the current item's farm, third party and invoice kind, and how many items are
 * selected. Each DependOn attribute names the property paths whose changes should trigger a new
 * evaluation of the property below it. The currency labels are rebuilt from localized resources on
 * every read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.Economic.Harvest;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Economic.Harvest.InputHarvestInvoice;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Rights;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Rights;


namespace Lanlavik.PV.Core.Economic.Harvest
{
    public partial class InputHarvestInvoiceModule : PVModule<HarvestInvoiceV, InputHarvestInvoice.HarvestInvoiceVView>
    {
        public List<SaveHistoryRec> SaveHistory { get; private set; }
        private System.Guid? _lastThirdId;
        private HarvestInvoiceKind _lastKind;
        private List<DeliveryHarvestInvoiceLine> _deliveryLinesDeleting;
        private List<StockHarvestInvoiceLine> _stockLinesDeleting;
        /// <summary>
        /// Readonly keeps the same set instance for the module's lifetime while its contents can
        /// still change, and a HashSet holds each id at most once.
        /// </summary>
        private readonly HashSet<System.Guid> _usedHarvestMovementIds;
        private readonly HashSet<System.Guid> _updatedPickedSupplyIds;
        private bool _skipUpdateRemaining = false;
        /// <summary>
        /// Expression-bodied, so the main currency symbol is fetched again on every access rather
        /// than cached.
        /// </summary>
        public static string TotalWithCurrencyLabel => ApplicationResources.Instance.GetString("Core.Economic.Harvest.InputHarvestInvoiceForm.NetTotal", FunctionManagerClientHelper.GetSolutionMainCurrencySymbol(FunctionManager.Instance).CurrencySymbol);
        public static string UnitPriceWithCurrencyLabel => ApplicationResources.Instance.GetString("Core.Economic.Harvest.InputHarvestInvoiceForm.UnitPrice", FunctionManagerClientHelper.GetSolutionMainCurrencySymbol(FunctionManager.Instance).CurrencySymbol);
        public static string LineTotalWithCurrencyLabel => ApplicationResources.Instance.GetString("Core.Economic.Harvest.InputHarvestInvoiceForm.LineTotal", FunctionManagerClientHelper.GetSolutionMainCurrencySymbol(FunctionManager.Instance).CurrencySymbol);
        
        /// <summary>
        /// The checks run in order: the PickingAndAutoConsumption form always hides the field, then
        /// a present function "127" whose right is not Visible forces Visible, and only then does
        /// the farm decide.
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.Description.FarmId")]
        public RightType ThirdOverrideRightType
        {
            get
            {
                if (FormKind == HarvestInvoiceFormKind.PickingAndAutoConsumption)
                {
                    return RightType.Hidden;
                }
                else if(FunctionManager.Instance.GetFunction("127") != null && FunctionManager.Instance.GetFunction("127").RightType!=RightType.Visible)
                {
                    return RightType.Visible;
                }
                else
                {
                    // A missing current item or description sends a null FarmId to the check
                    // through the null-conditional chain instead of throwing.
                    return !GuidHelper.IsNullOrEmpty((CurrentItems?.CurrentItem?.Description)?.FarmId) ? RightType.Visible : RightType.Required;
                }
            }
        }

        [DependOn("CurrentItems.CurrentPosition")]
        [DependOn("CurrentItems.CurrentItem.Description.HarvestInvoiceKindId")]
        public RightType StockedDetailTabRightType
        {
            get
            {
                // A null current item or description makes the switch value null, which falls to
                // default and hides the tab.
                switch (CurrentItems?.CurrentItem?.Description?.HarvestInvoiceKindId)
                {
                    case HarvestInvoiceKind.Stocked:
                    case HarvestInvoiceKind.Picking:
                    case HarvestInvoiceKind.PickingAndAutoConsumption:
                        return RightType.Visible;
                    // Delivered shares the default branch, so delivered invoices never show the
                    // stocked tab.
                    case HarvestInvoiceKind.Delivered:
                    default:
                        return RightType.Hidden;
                }
            }
        }

        [DependOn("CurrentItems.CurrentPosition")]
        [DependOn("CurrentItems.CurrentItem.Description.HarvestInvoiceKindId")]
        [DependOn("CurrentItems.CurrentItem.Description.ThirdId")]
        public RightType DeliveryDetailTabRightType
        {
            get
            {
                // Once the kind compares equal to Delivered, the item and description are known
                // non-null, so the inner access needs no null-conditional.
                if ((CurrentItems?.CurrentItem?.Description)?.HarvestInvoiceKindId == HarvestInvoiceKind.Delivered)
                {
                    return GuidHelper.IsNullOrEmpty(CurrentItems.CurrentItem.Description.ThirdId)
                        ? RightType.Required
                        : RightType.Visible;
                }

                return RightType.Hidden;
            }
        }
        /// <summary>
        /// Visible needs exactly one selected item with a farm set; zero or several selections, or
        /// no farm, make the tab Required.
        /// </summary>
        [DependOn("CurrentItems[AnyItems].IsSelected")]
        [DependOn("CurrentItems.CurrentItem.Description.FarmId")]
        public RightType ContentDetailTabRightType
        {
            get
            {
                if (CurrentItems.SelectedItems.Count == 1 && CurrentItems.CurrentItem != null &&
                    CurrentItems.CurrentItem.Description != null && !GuidHelper.IsNullOrEmpty((CurrentItems.CurrentItem.Description).FarmId))
                {
                    return RightType.Visible;
                }

                return RightType.Required;
            }
        }
        /// <summary>
        /// Sums over every item in CurrentItems, not only the selected ones; an empty list gives 0.
        /// </summary>
        [DependOn("CurrentItems[AnyItems].TotalPrice")]
        public decimal InvoicesTotalAmount => CurrentItems.Sum(item => item.TotalPrice);

        [DependOn("CurrentItems[AnyItems].IsSelected")]
        [DependOn("CurrentItems.CurrentItem.Description.ThirdId")]
        [DependOn("CurrentItems.CurrentItem.Description.HarvestInvoiceKindId")]
        [DependOn("CurrentItems.CurrentPosition")]
        public RightType NavigatorRightType
        {
            get
            {
                // Starts Visible and switches to Hidden when any one of the three conditions below
                // holds.
                RightType functionRightType = RightType.Visible;
                //Si multi sélection
                if (CurrentItems.SelectedItems.Count > 1
                    //OU pas de document
                    || !this.CurrentItems.Any()
                    //OU document de livraison sans tiers
                    || (this.CurrentItems != null && this.CurrentItems.CurrentItem !=null && this.CurrentItems.CurrentItem.Description.HarvestInvoiceKindId == HarvestInvoiceKind.Delivered && GuidHelper.IsNullOrEmpty(CurrentItems.CurrentItem.Description.ThirdId)))
                {
                    functionRightType = RightType.Hidden;
                }

                return functionRightType;
            }
        }

        /// <summary>
        /// Reads only FormKind, so the result stays the same for the module's lifetime.
        /// </summary>
        public RightType IsPickingAndAutoConsumptionReverseRightType
        {
            get
            {
                if (FormKind == HarvestInvoiceFormKind.PickingAndAutoConsumption)
                {
                    return RightType.Hidden;
                }

                return RightType.Visible;
            }
        }

        /// <summary>
        /// Only the plain Picking kind shows this; PickingAndAutoConsumption and every other kind
        /// hide it.
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.Description.HarvestInvoiceKindId")]
        [DependOn("CurrentItems.CurrentPosition")]
        [DependOn("CurrentItems[AnyItems].IsSelected")]
        public RightType IsPickingRightType
                => CurrentItems.CurrentItem != null
                    && CurrentItems.CurrentItem.Description.HarvestInvoiceKindId == HarvestInvoiceKind.Picking
                        ? RightType.Visible
                        : RightType.Hidden;

        /// <summary>
        /// The setter is private, so the form kind comes from inside the class, such as through the
        /// constructor chain.
        /// </summary>
        public HarvestInvoiceFormKind FormKind { get; private set; }

        /// <summary>
        /// The parameterless constructor defaults to the StockedAndDelivered form kind by chaining
        /// to the constructor that takes a kind.
        /// </summary>
        public InputHarvestInvoiceModule() : this(HarvestInvoiceFormKind.StockedAndDelivered)
        {
        }
    }
}
