/*
 * Exposes a transfer invoice entity to the UI through shared static property descriptors, and each
 * instance property reads and writes its value through GetValue and SetValue on its descriptor.
 * The static constructor hooks two events once for the type: validation of the whole view merges
 * the required-field check, and a change of source farm can clear the destination farm.
 * TotalPrice, DestinationFarmRightType and DeleteLabel are read-only values computed from the
 * stored fields, the item list and, for the label, a farm lookup through Module.
 */
#region Sources
using System;
using System.Globalization;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Economic.Supply.TransferInvoice;

#endregion

namespace Lanlavik.PV.Core.Economic.Supply.TransferInvoice.InputTransferInvoice
{
	/// <summary>
	/// Interface de saisie de transfert de factures : TransferInvoice
	/// </summary>
	public class TransferInvoiceView : Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Economic.Supply.TransferInvoice.TransferInvoice>
	{
		/// <summary>
		/// Descriptor for the view as a whole; the static constructor subscribes to its Validating
		/// event.
		/// </summary>
		public static readonly EntityInstanceProperty<Lanlavik.PV.Common.Economic.Supply.TransferInvoice.TransferInvoice, TransferInvoiceView> TransferInvoiceViewInstance =
			new EntityInstanceProperty<Lanlavik.PV.Common.Economic.Supply.TransferInvoice.TransferInvoice, TransferInvoiceView>();

		/// <summary>
		/// The value descriptors are static, so one instance serves every view, and the accessors
		/// further down pass them to GetValue and SetValue.
		/// </summary>
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.TransferInvoice.TransferInvoice, TransferInvoiceView, Guid> IdProperty =
			new EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.TransferInvoice.TransferInvoice, TransferInvoiceView, Guid>("Id");

		public static readonly EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.TransferInvoice.TransferInvoice, TransferInvoiceView, DateTime?> InvoiceDateProperty =
			new EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.TransferInvoice.TransferInvoice, TransferInvoiceView, DateTime?>("InvoiceDate");

		public static readonly EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.TransferInvoice.TransferInvoice, TransferInvoiceView, Guid> HarvestYearIdProperty =
			new EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.TransferInvoice.TransferInvoice, TransferInvoiceView, Guid>("HarvestYearId");

		public static readonly EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.TransferInvoice.TransferInvoice, TransferInvoiceView, Guid> SourceFarmIdProperty =
			new EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.TransferInvoice.TransferInvoice, TransferInvoiceView, Guid>("SourceFarmId");

		public static readonly EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.TransferInvoice.TransferInvoice, TransferInvoiceView, Guid> DestinationFarmIdProperty =
			new EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.TransferInvoice.TransferInvoice, TransferInvoiceView, Guid>("DestinationFarmId");

		public static readonly EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.TransferInvoice.TransferInvoice, TransferInvoiceView, string> CommentProperty =
			new EntityValueProperty<Lanlavik.PV.Common.Economic.Supply.TransferInvoice.TransferInvoice, TransferInvoiceView, string>("Comment");

		/// <summary>
		/// Wraps each TransferInvoiceItem in a TransferInvoiceItemView; the matching property
		/// further down is read-only.
		/// </summary>
		public static readonly EntityListProperty<Lanlavik.PV.Common.Economic.Supply.TransferInvoice.TransferInvoice, TransferInvoiceView, TransferInvoiceItem, TransferInvoiceItemView> TransferInvoiceItemsProperty =
			new EntityListProperty<Lanlavik.PV.Common.Economic.Supply.TransferInvoice.TransferInvoice, TransferInvoiceView, TransferInvoiceItem, TransferInvoiceItemView>("TransferInvoiceItems");

		/// <summary>
		/// Declares that TotalPrice depends on the TotalPrice of every item in the list.
		/// </summary>
		[Lanlavik.Data.DependOnAttribute("TransferInvoiceItems[AnyItems].TotalPrice")]
		public decimal? TotalPrice
		{
			get
			{
				decimal? totalPrice = null;
				// A null list and an empty list both leave the total null, not zero, so an invoice
				// without lines shows no total.
				if (TransferInvoiceItems?.Count > 0)
				{
					// LINQ's Sum over nullable decimals ignores null item totals, for example 10,
					// null and 5 give 15, and it gives 0 when every item total is null.
					totalPrice = TransferInvoiceItems.Sum(item => item.TotalPrice);
				}

				return totalPrice;
			}
		}


		/// <summary>
		/// Declares that this value depends on SourceFarmId.
		/// </summary>
		[Lanlavik.Data.DependOnAttribute("SourceFarmId")]
		public RightType DestinationFarmRightType
		{
			get
			{
				// With no source farm chosen the destination farm gets Creation, and once a source
				// farm is set it gets Update.
				if (GuidHelper.IsNullOrEmpty(SourceFarmId))
				{
					return RightType.Creation;
				}
				return RightType.Update;
			}
		}


		public string DeleteLabel
		{
			get
			{
				// Short date pattern of the current culture; a null InvoiceDate formats as an
				// empty string.
				string deleteLabel = string.Format(CultureInfo.CurrentCulture, "{0:d}", InvoiceDate);

				// Without a module or a source farm the label is just the date.
				if (Module != null && !GuidHelper.IsNullOrEmpty(SourceFarmId))
				{
					LookupFarm farm = Module.InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).GetEntity(SourceFarmId);
					// If the farm is not found the name is null, so the label ends with " - " and
					// nothing after it.
					deleteLabel += " - " + (farm?.Name);
				}

				return deleteLabel;
			}
		}

        /// <summary>
        /// Handlers are static lambdas, so they hold no view; each one calls the handler on the
        /// view carried in the event arguments.
        /// </summary>
        static TransferInvoiceView()
        {
            // These handlers are added to static properties once for the type and forward each
            // event to the view it concerns.
            TransferInvoiceViewInstance.Validating += (sender, e) => e.EntityView.TransferInvoiceViewInstance_Validating(sender, e);
            SourceFarmIdProperty.Changed += (sender, e) => e.EntityView.SourceFarmIdProperty_Changed(sender, e);
        }

		/// <summary>
		/// Modification de la ferme source.
		/// <remarks>RGM_CONTRAT_SYNC_68630</remarks>
		/// </summary>
		private void SourceFarmIdProperty_Changed(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Common.Economic.Supply.TransferInvoice.TransferInvoice, TransferInvoiceView, Guid> e)
		{
			bool isResetFarmDestinationIsNeeded = false;

			//Controller la valeur saisie de la ferme source de la facture
			if ((GuidHelper.IsNullOrEmpty(e.CurrentValue)) || (e.CurrentValue.Equals(e.EntityView.DestinationFarmId)))
			{
				isResetFarmDestinationIsNeeded = true;
			}
			else if ((Module != null) && (!GuidHelper.IsNullOrEmpty(e.OldValue)))
			{
				LookupFarmDataProvider dataProvider = Module.InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description);
				LookupFarm currentFarm = dataProvider.GetEntity(e.OldValue);
				LookupFarm farm = dataProvider.GetEntity(e.CurrentValue);

				//Raz de la ferme destination si le groupe de ferme de la ferme source est différente de la ferme destination 
                if (currentFarm != null && farm != null)
                {
                    // Example: moving the source from a farm in group A to one in group B clears
                    // the destination, while a move within group A keeps it.
                    if (!currentFarm.FarmGroupId.Equals(farm.FarmGroupId))
                    {
                        isResetFarmDestinationIsNeeded = true;
                    }
                }
            }

			if (isResetFarmDestinationIsNeeded)
			{
				// Guid.Empty is the cleared state tested with GuidHelper.IsNullOrEmpty elsewhere.
				e.EntityView.DestinationFarmId = Guid.Empty;
            }
        }

        private void TransferInvoiceViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<Common.Economic.Supply.TransferInvoice.TransferInvoice, TransferInvoiceView> e)
        {
            // Merging adds the required-field results to those already in e.BusinessResult instead
            // of replacing them; the check runs on the entity being updated.
            e.BusinessResult.Merge(TransferInvoiceRule.CheckRequiredFields(e.EntityView.UpdatingEntity));
        }

		public Guid Id
		{
			get { return GetValue<Guid>(IdProperty); }
			set { SetValue<Guid>(IdProperty, value); }
		}

		public DateTime? InvoiceDate
		{
			get { return GetValue<DateTime?>(InvoiceDateProperty); }
			set { SetValue<DateTime?>(InvoiceDateProperty, value); }
		}

		public Guid HarvestYearId
		{
			get { return GetValue<Guid>(HarvestYearIdProperty); }
			set { SetValue<Guid>(HarvestYearIdProperty, value); }
		}

		public Guid SourceFarmId
		{
			get { return GetValue<Guid>(SourceFarmIdProperty); }
			set { SetValue<Guid>(SourceFarmIdProperty, value); }
		}

		public Guid DestinationFarmId
		{
			get { return GetValue<Guid>(DestinationFarmIdProperty); }
			set { SetValue<Guid>(DestinationFarmIdProperty, value); }
		}

		public string Comment
		{
			get { return GetValue<string>(CommentProperty); }
			set { SetValue<string>(CommentProperty, value); }
		}

		public Lanlavik.Windows.Data.ListView<TransferInvoiceItemView> TransferInvoiceItems
		{
			// No setter: the list is obtained from its descriptor and changed in place.
			get { return GetValue<Lanlavik.Windows.Data.ListView<TransferInvoiceItemView>>(TransferInvoiceItemsProperty); }
		}
	}
}
