/*
 * Drives the effluent stock transfer. Init takes the transfer parameters and dates them today;
 * once the manager's save has run, the handler turns the selected effluent stocks into supply
 * entries and submits them. One entry is made per farm, each holding one line per stock of that
 * farm, and all share the chosen date, the harvest year and a comment stamped with today's date.
 * EffluentStocks and HarvestYearId are set from outside and must be in place before the save and
 * before the label is read.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.PV.Common.Fertilizing.EffluentStock;
using Lanlavik.PV.Common.Fertilizing.EffluentStock.TransfertStock;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Core.Economic.Supply;
using Lanlavik.PV.Core.Fertilizing.EffluentStock.TransfertStock.TransfertEffluentStock;
using Lanlavik.PV.Core.Supply;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Fertilizing.EffluentStock.TransfertStock
{
    public class TransfertEffluentStockModule : UIItemModule<TransfertParameters, TransfertParametersView>
    {
        internal new static ObjectDescription<TransfertEffluentStockModule> Description = new ObjectDescription<TransfertEffluentStockModule>(ObjectScope.Instance);


        public List<Lanlavik.PV.Common.Fertilizing.EffluentStock.EffluentStock> EffluentStocks { get; set; }

        public Guid HarvestYearId { get; set; }

        public TransfertEffluentStockModule()
        {
            // The handler is attached once in the constructor, so every save run by the manager
            // produces a new set of supply entries.
            this.Manager.SaveExecuted += Manager_SaveExecuted;
        }

        private void Manager_SaveExecuted(object sender, Lanlavik.Windows.Data.ExecutedEventArgs e)
        {
            SupplyEntryCollection supplyEntryCollection = new SupplyEntryCollection();
            string commentText = ApplicationResources.Instance.GetString("Core.Fertilizing.EffluentStock.TransfertStock.TransfertEffluentStockForm.InvoiceComment", DateTime.Today.ToShortDateString());
            // Grouping by FarmId gives one SupplyEntry per farm; two stocks on farm A and one on
            // farm B give two entries, with two lines and one line.
            foreach (var farmGroup in this.EffluentStocks.GroupBy(item => item.FarmId))
            {
                SupplyEntry supplyEntry = new SupplyEntry();
                supplyEntry.Id = Guid.NewGuid();
                supplyEntry.SupplyEntryDescription = new SupplyEntryDescription();
                supplyEntry.SupplyEntryDescription.EntryDate = this.CurrentEntity.Date;
                supplyEntry.SupplyEntryDescription.FarmId = farmGroup.Key;
                supplyEntry.SupplyEntryDescription.HarvestYearId = this.HarvestYearId;
                supplyEntry.SupplyEntryDescription.SupplyEntryKind = 1;
                supplyEntry.SupplyEntryDescription.Comment = commentText;
                supplyEntry.ItemSupplyEntries = new ItemSupplyEntryCollection();
                foreach (var effluentStock in farmGroup.Select(item => item))
                {
                    ItemSupplyEntry itemSupplyEntry = new ItemSupplyEntry();
                    // Quantity is estimated production plus imports minus exports, e.g. 100 + 20 -
                    // 30 = 90.
                    itemSupplyEntry.Quantity = effluentStock.EstimatedProduction + effluentStock.ImportedQuantity - effluentStock.ExportedQuantity;
                    itemSupplyEntry.SupplyId = effluentStock.FertilizerId;
                    // The unit comes from the supply lookup for the stock's fertilizer.
                    LookupSupply lookupSupply = this.InstanceFor<LookupSupplyDataProvider>().GetEntity(effluentStock.FertilizerId);
                    itemSupplyEntry.UnitId = lookupSupply.UnitId;
                    itemSupplyEntry.PurchaseUnit = false;
                    supplyEntry.ItemSupplyEntries.Add(itemSupplyEntry);
                }
                supplyEntryCollection.Add(supplyEntry);
            }
            // All farms' entries go in one call; the stock view update and the message happen only
            // on success.
            BusinessResult saveResult = ServiceProviderHelper<IInputSupplyEntryService>.Instance.Add(supplyEntryCollection);
            if (saveResult.IsSuccess)
            {
                UpdateStockUIHelper.AddedEntries(supplyEntryCollection, this.Context);
                DialogBox.ShowInformation("Core.Fertilizing.EffluentStock.TransfertStock.TransfertEffluentStockForm.SuccessMessage");
            }
        }

        /// <summary>
        /// Must run before a save, since the handler reads CurrentEntity.Date; the edit begun here
        /// is left open for the form.
        /// </summary>
        public void Init(TransfertParameters param)
        {
            this.CurrentEntity = param;
            this.CurrentItem.BeginEdit();
            this.CurrentItem.Date = DateTime.Today;
        }

        public string LabelSelectedEffluent
        {
            get
            {
                // More than one stock uses the plural text with the count; one or zero stocks use
                // the singular text.
                if (EffluentStocks.Count > 1)
                {
                    return ApplicationResources.Instance.GetString("Core.Fertilizing.EffluentStock.TransfertStock.TransfertEffluentStockForm.SelectedEffluents", EffluentStocks.Count);
                }
                return ApplicationResources.Instance.GetString("Core.Fertilizing.EffluentStock.TransfertStock.TransfertEffluentStockForm.SelectedEffluent");
            }
        }
    }
}
