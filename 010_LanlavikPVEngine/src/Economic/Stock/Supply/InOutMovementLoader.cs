/*
 * Builds the detail showing which inputs were consumed by each output of one supply on one farm in
 * one harvest year, and turns it into a printable table. LoadDisplayComputeSupplyPrice runs a
 * PriceLoader for the single supply. It then walks the harvest year's outputs in date order and
 * emits one row per input origin of each output, filling the output columns only on the first row.
 * LoadInOutMovements calls it with the printing filter's ids and copies the rows, filtered by
 * period, into a DataTable. It returns a reader over that table.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.PV.Engine.Economic.Price;
using Lanlavik.PV.Engine.Economic.Utility;
using Lanlavik.PV.Engine.Printing.DalFilters;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace Lanlavik.PV.Engine.Economic.Stock.Supply
{
    public static class InOutMovementLoader
    {
        public static BusinessResult<DisplayComputeSupplyPrice> LoadDisplayComputeSupplyPrice(Guid supplyId, Guid farmId, Guid harvestYearId, ConnectBase connect)
        {
            BusinessResult<DisplayComputeSupplyPrice> businessResult = new BusinessResult<DisplayComputeSupplyPrice>();
            DisplayComputeSupplyPrice item = new DisplayComputeSupplyPrice();
            businessResult.Value = item;

            PriceLoader loader = new Price.PriceLoader(businessResult, connect);
            loader.FarmId = farmId;
            loader.SupplyIds = new HashSet<Guid>() { supplyId };
            loader.HarvestYearId = harvestYearId;
            loader.LoadUpdatedPrice = true;

            loader.Execute();

            // On failure Movements is still null, which is why LoadInOutMovements tests it before
            // filling the table.
            if (!businessResult.IsSuccess)
                return businessResult;

            // The collection is created before the output checks below, so a supply with no
            // outputs yields an empty, non-null list.
            item.Movements = new ItemDisplayComputeSupplyPriceCollection();
            item.HasEnoughtEntriesToCompute = true;
            item.HasEntry = loader.SuppliesInputs.HasInput;

            HarvestYearOutputs outputs = loader.SuppliesOutputs.Get(loader.Supplies.Get(supplyId));
            HarvestYear currentHarvestYear = loader.HarvestYears.Get(harvestYearId);
            // Either the supply has no outputs at all or none fall in this harvest year. Both
            // leave definedOutputs null.
            List<Output> definedOutputs = outputs?.Get(currentHarvestYear);

            if (definedOutputs == null)
                return businessResult;

            foreach (Output output in definedOutputs.OrderBy(item => item.Date))
            {
                // Once any output is a return, HasRecoveries stays true for the rest of the loop.
                if(!item.HasRecoveries)
                {
                    item.HasRecoveries = output.IsReturn;
                }
                item.HasEnoughtEntriesToCompute = (output.GetAffectedQuantity() == output.Quantity);
                bool isFirstInput = true;

                foreach (var info in output.Origins)
                {
                    Input origin = info.Key;
                    decimal price = origin.Price;
                    // For a return, the row shows the input price minus the output's price: an
                    // input at 10 returned at 2 gives 8.
                    if (output.IsReturn)
                    {
                        price -= output.Price.Value;
                    }

                    ItemDisplayComputeSupplyPrice priceItem = new ItemDisplayComputeSupplyPrice()
                    {
                        InputDate = origin.Date,
                        InputHarvestYearName = origin.HarvestYear.YearId.ToString(CultureInfo.InvariantCulture),
                        InputKind = origin.ItemKind,
                        InputPrice = price,
                        InputQuantity = info.Value,
                        Conversion = origin.Supply.Unit.Conversion,
                        RealOutputDate = output.Date
                    };

                    // Only the first origin row of an output carries its date, kind and affected
                    // quantity. Later rows keep the defaults, while RealOutputDate is set on every
                    // row.
                    if (isFirstInput)
                    {
                        priceItem.OutputDate = output.Date;
                        priceItem.OutputKind = output.ItemKind;
                        priceItem.OutputQuantity = output.GetAffectedQuantity();
                    }
                    isFirstInput = false;

                    item.Movements.Add(priceItem);
                }
            }
            return businessResult;
        }

        public static IDataReader LoadInOutMovements(InOutMovementPrintingFilter filter, ConnectBase connect)
        {
            // Missing filter ids become Guid.Empty through GetValueOrDefault.
            BusinessResult<DisplayComputeSupplyPrice> businessresult = LoadDisplayComputeSupplyPrice(filter.SupplyId.GetValueOrDefault(), filter.FarmId.GetValueOrDefault(), filter.HarvestYearId.GetValueOrDefault(), connect);
            DataTable dt = CreateDatable();

            if (businessresult.Value.Movements != null)
                PopulateDataTable(dt, businessresult.Value.Movements, filter);

            return dt.CreateDataReader();
        }

        private static void PopulateDataTable(DataTable dt, ItemDisplayComputeSupplyPriceCollection movements, InOutMovementPrintingFilter filter)
        {
            foreach (ItemDisplayComputeSupplyPrice item in movements)
            {
                // PeriodKindId 2 keeps every row. PeriodKindId 1 keeps rows whose output date lies
                // between StartingDate and EndingDate inclusive. Any other value keeps none.
                if (filter.PeriodKindId != 2)
                {
                    if (filter.PeriodKindId != 1)
                        continue;


                    // RealOutputDate is tested rather than OutputDate because continuation rows
                    // leave OutputDate unset, and they must stay with their output.
                    if (!(item.RealOutputDate >= filter.StartingDate))
                        continue;


                    if (!(item.RealOutputDate <= filter.EndingDate))
                        continue;
                }

                // Values are positional and must follow the column order built in CreateDatable.
                dt.Rows.Add(new object[]
                {
                    item.OutputDate,
                    Lanlavik.PV.Common.Printing.ResourceHelper.GetItemKindLabel( item.OutputKind),
                    item.OutputQuantity,
                    item.InputDate,
                    Lanlavik.PV.Common.Printing.ResourceHelper.GetItemKindLabel(item.InputKind),
                    item.InputHarvestYearName,
                    item.InputQuantity,
                    item.InputPrice,
                    item.Conversion
                });
            }
        }

        private static DataTable CreateDatable()
        {
            // Column names and order must match the value arrays added in PopulateDataTable.
            return new DataTable()
            {
                Locale = CultureInfo.CurrentCulture,
                Columns =
                {
                    { "DATE_SORTIE", typeof(DateTime) },
                    { "TYPE_SORTIE", typeof(string) },
                    { "QUANTITE_SORTIE", typeof(decimal) },
                    { "DATE_ENTREE", typeof(DateTime) },
                    { "TYPE_ENTREE", typeof(string) },
                    { "ANNEE_CAMPAGNE", typeof(string) },
                    { "QUANTITE_ENTREE", typeof(decimal) },
                    { "PRIX_ENTREE", typeof(decimal) },
                    { "CONVERSION", typeof(decimal) }
                }
            };
        }
    }
}
