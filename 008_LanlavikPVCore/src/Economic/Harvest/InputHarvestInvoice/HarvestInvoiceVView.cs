/*
 * Editable view over a harvest invoice that holds its description and two line lists, stock lines
 * and delivery lines, and keeps a view-only TotalPrice equal to the sum of both lists' line
 * totals. The total is recomputed when the view is initialized, when line views report edits
 * through their Parent, and when lines are deleted from either list. New invoices start with empty
 * line lists. Validation merges the required-field check on the description's updating entity into
 * the business result. DeleteLabel builds a short caption from the invoice date and the external
 * third's name.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Economic.Harvest;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System.Linq;

namespace Lanlavik.PV.Core.Economic.Harvest.InputHarvestInvoice
{
    public class HarvestInvoiceVView : EntityViewBase<HarvestInvoiceV>
    {
        public static readonly EntityInstanceProperty<HarvestInvoiceV, HarvestInvoiceVView> HarvestInvoiceVViewInstance = new EntityInstanceProperty<HarvestInvoiceV, HarvestInvoiceVView>();
        public static readonly EntityValueProperty<HarvestInvoiceV, HarvestInvoiceVView, Guid> IdProperty = new EntityValueProperty<HarvestInvoiceV, HarvestInvoiceVView, Guid>("Id");
        public static readonly EntityReferenceProperty<HarvestInvoiceV, HarvestInvoiceVView, HarvestInvoiceDescription, HarvestInvoiceDescriptionView> DescriptionProperty = new EntityReferenceProperty<HarvestInvoiceV, HarvestInvoiceVView, HarvestInvoiceDescription, HarvestInvoiceDescriptionView>("Description");
        public static readonly EntityListProperty<HarvestInvoiceV, HarvestInvoiceVView, StockHarvestInvoiceLine, StockHarvestInvoiceLineView> StockHarvestInvoiceLinesProperty = new EntityListProperty<HarvestInvoiceV, HarvestInvoiceVView, StockHarvestInvoiceLine, StockHarvestInvoiceLineView>("StockHarvestInvoiceLines");
        public static readonly EntityListProperty<HarvestInvoiceV, HarvestInvoiceVView, DeliveryHarvestInvoiceLine, DeliveryHarvestInvoiceLineView> DeliveryHarvestInvoiceLinesProperty = new EntityListProperty<HarvestInvoiceV, HarvestInvoiceVView, DeliveryHarvestInvoiceLine, DeliveryHarvestInvoiceLineView>("DeliveryHarvestInvoiceLines");
        /// <summary>
        /// Like the line totals, this exists only on the view and is rebuilt by UpdateTotalPrice
        /// rather than read from the entity.
        /// </summary>
        public static readonly ViewValueProperty<HarvestInvoiceVView, decimal> TotalPriceProperty = new ViewValueProperty<HarvestInvoiceVView, decimal>("TotalPrice");

        /// <summary>
        /// Registered once per type; each handler receives the affected view through its event
        /// args.
        /// </summary>
        static HarvestInvoiceVView()
        {
            HarvestInvoiceVViewInstance.Validating += HarvestInvoiceVViewInstance_Validating;
            HarvestInvoiceVViewInstance.SetDefaultValues += HarvestInvoiceVViewInstance_SetDefaultValues;
            HarvestInvoiceVViewInstance.Initialized += HarvestInvoiceVViewInstance_Initialized;
        }

        #region Constructor

        /// <summary>
        /// Deleting lines changes the sum, so the delete events of both lists trigger a
        /// recomputation of the total.
        /// </summary>
        public HarvestInvoiceVView()
        {
            StockHarvestInvoiceLinesProperty.DeleteItems += StockHarvestInvoiceLines_DeleteItems;
            DeliveryHarvestInvoiceLinesProperty.DeleteItems += DeliveryHarvestInvoiceLines_DeleteItems;
        }

        #endregion

        /// <summary>
        /// Sums the totals of the lines already loaded, which the line views computed in their own
        /// Initialized handlers.
        /// </summary>
        private static void HarvestInvoiceVViewInstance_Initialized(object sender,
            EntityInstancePropertyInitializedEventArgs<HarvestInvoiceV, HarvestInvoiceVView> e)
        {
            e.EntityView.UpdateTotalPrice();
        }

        /// <summary>
        /// New invoices get non-null, empty line lists, so ComputeTotalPrice sees zero lines and
        /// returns 0.
        /// </summary>
        private static void HarvestInvoiceVViewInstance_SetDefaultValues(object sender,
            EntityInstancePropertySetDefaultValuesEventArgs<HarvestInvoiceV, HarvestInvoiceVView> e)
        {
            e.NewEntity.DeliveryHarvestInvoiceLines = new List<DeliveryHarvestInvoiceLine>();
            e.NewEntity.StockHarvestInvoiceLines = new List<StockHarvestInvoiceLine>();
        }

        /// <summary>
        /// Only the description's updating entity is checked here; line contents are not validated
        /// by this handler.
        /// </summary>
        private static void HarvestInvoiceVViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<HarvestInvoiceV, HarvestInvoiceVView> e)
        {
            e.BusinessResult.Merge(HarvestInvoiceRule.CheckRequiredFields(e.EntityView.Description.UpdatingEntity));
        }

        #region Properties

        public Guid Id
        {
            get { return GetValue(IdProperty); }
            set { SetValue(IdProperty, value); }
        }

        public HarvestInvoiceDescriptionView Description
        {
            get { return GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        public ListView<StockHarvestInvoiceLineView> StockHarvestInvoiceLines
        {
            get { return GetValue(StockHarvestInvoiceLinesProperty); }
            set { SetValue(StockHarvestInvoiceLinesProperty, value); }
        }

        public ListView<DeliveryHarvestInvoiceLineView> DeliveryHarvestInvoiceLines
        {
            get { return GetValue(DeliveryHarvestInvoiceLinesProperty); }
            set { SetValue(DeliveryHarvestInvoiceLinesProperty, value); }
        }

        public decimal TotalPrice
        {
            get { return GetValue(TotalPriceProperty); }
            set { SetValue(TotalPriceProperty, value); }
        }

        public void UpdateTotalPrice()
        {
            decimal totalPrice = ComputeTotalPrice();
            TotalPrice = totalPrice;
        }

        /// <summary>
        /// Adds the TotalPrice of every stock line and every delivery line, and a null or empty
        /// list adds nothing. For example, stock lines of 10 and 5 plus one delivery line of 12
        /// give 27, and an invoice with no lines gives 0.
        /// </summary>
        private decimal ComputeTotalPrice()
        {
            decimal totalPrice = 0;
            if (StockHarvestInvoiceLines != null && StockHarvestInvoiceLines.Count != 0)
            {
                totalPrice += StockHarvestInvoiceLines.Sum(item => item.TotalPrice);
            }
            if (DeliveryHarvestInvoiceLines != null && DeliveryHarvestInvoiceLines.Count != 0)
            {
                totalPrice += DeliveryHarvestInvoiceLines.Sum(item => item.TotalPrice);
            }
            return totalPrice;
        }

        /// <summary>
        /// Starts with the description date in the current culture's short date pattern, then
        /// appends " - " and the external third's name only when ThirdId has a value and the lookup
        /// finds that third.
        /// </summary>
        public string DeleteLabel
        {
            get
            {
                var deleteLabel = "";
                deleteLabel = string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0:d}",
                    Description.Date);

                if (Description.ThirdId.IsNotNull())
                {
                    var externalThird = Module.InstanceFor<Third.ExternalThird.LookupExternalThirdDataProvider>(Third.ExternalThird.LookupExternalThirdDataProvider.Description).GetEntity(Description.ThirdId.Value);

                    if (externalThird != null) deleteLabel += " - " + externalThird.Name;
                }


                return deleteLabel;
            }
        }

        #endregion

        void StockHarvestInvoiceLines_DeleteItems(object sender, DeleteItemsEventArgs<StockHarvestInvoiceLineView> e)
        {
            UpdateTotalPrice();
        }

        void DeliveryHarvestInvoiceLines_DeleteItems(object sender, DeleteItemsEventArgs<DeliveryHarvestInvoiceLineView> e)
        {
            UpdateTotalPrice();
        }
    }
}
