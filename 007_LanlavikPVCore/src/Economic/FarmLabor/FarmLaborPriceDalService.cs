/*
 * Reads, saves and deletes farm labor prices for the current domain. Loading runs one joined query
 * and folds its rows into one FarmLaborPrice per third, each holding its dated price items. Saving
 * runs a FarmLaborPriceUpdater once per entry. Deleting removes every ThirdPrice row of the given
 * thirds. After saving and before deleting, FarmLaborDalService.InvalidateEconomic is called for
 * the thirds involved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Economic.FarmLabor;
using Lanlavik.PV.Core.Third.FarmLabor;

namespace Lanlavik.PV.Core.Economic.FarmLabor
{
    public static class FarmLaborPriceDalService
    {
        /// <summary>
        /// A null id list means no filter on that column. An empty list adds the IN clause against
        /// an empty table and so returns no rows.
        /// </summary>
        public static BusinessResult<FarmLaborPriceCollection> LoadFarmLaborPrices(List<Guid> farmGroupIds, List<Guid> thirdIds, ConnectBase connect)
        {
            BusinessResult<FarmLaborPriceCollection> businessResult = new BusinessResult<FarmLaborPriceCollection>();
            businessResult.Value = new FarmLaborPriceCollection();
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                // The left join keeps thirds that have no price: such a third yields one row whose
                // ThirdPriceId is null.
                var sql = @"SELECT 
                                        PV.Third.Id,
                                        PV.FarmGroup.Name as FarmGroupName, 
                                        PV.FarmGroup.Id as FarmGroupId, 
                                        PV.Third.FirstName, 
                                        PV.Third.Name, 
                                        PV.ThirdPrice.StartingDate,
                                        PV.ThirdPrice.EndingDate,
                                        PV.ThirdPrice.Price,
                                        PV.ThirdPrice.Id as ThirdPriceId,
                                        PV_System.FarmLaborKind.Code,
                                        PV.FarmLaborKind_EconomicItem.EconomicItemId
                                        FROM PV.Third
                                        INNER JOIN PV.FarmLabor on PV.Third.Id = PV.FarmLabor.FarmLaborId 
                                         AND PV.Third.DomainId = PV.FarmLabor.DomainId
                                        INNER JOIN PV.FarmGroup ON PV.FarmGroup.Id = PV.FarmLabor.FarmGroupId 
                                        AND PV.FarmGroup.DomainId = PV.FarmLabor.DomainId
                                        INNER JOIN PV_System.FarmLaborKind ON PV_System.FarmLaborKind.Id = PV.FarmLabor.FarmLaborKindId
                                        INNER JOIN PV.FarmLaborKind_EconomicItem ON PV.FarmLaborKind_EconomicItem.FarmLaborKindId = PV.FarmLabor.FarmLaborKindId
                                        LEFT OUTER JOIN PV.ThirdPrice ON PV.ThirdPrice.ThirdId = PV.Third.Id
                                        AND PV.ThirdPrice.DomainId = PV.Third.DomainId
                                        WHERE PV.FarmLabor.DomainId = @DomainId";
                if (farmGroupIds != null)
                {
                    sql += " AND PV.FarmLabor.FarmGroupId IN (Select Value FROM @FarmGroupIds) ";
                }
                if (thirdIds != null)
                {
                    sql += " AND PV.Third.Id IN (Select Value FROM @ThirdIds) ";
                }
                // Ordering by third id is what lets the reader loop group rows. Each third's rows
                // must be consecutive, or one third would produce several entries.
                sql += " ORDER BY PV.Third.Id, PV.ThirdPrice.StartingDate;";
                using (var command = session.CreateSqlCommand(sql))
                {
                    businessResult.Value = new FarmLaborPriceCollection();
                    command.ClearParams();

                    if (farmGroupIds != null)
                    {
                        var idTable = new DataAccessTableParameterGuid("@FarmGroupIds");
                        farmGroupIds.ForEach(farmGroupId => idTable.AddLine(farmGroupId));
                        command.SetParam(idTable);
                    }
                    if (thirdIds != null)
                    {
                        var idTable = new DataAccessTableParameterGuid("@ThirdIds");
                        // Each third id is added as a line of the @ThirdIds table parameter.
                        thirdIds.ForEach(farmGroupId => idTable.AddLine(farmGroupId));
                        command.SetParam(idTable);
                    }

                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

                    using (var reader = command.ExecuteReader())
                    {
                        // Holds the entry for the third currently being read. A new entry starts
                        // whenever the id changes. Example: rows A,p1 / A,p2 / B,null give entry A
                        // with two price items and entry B with an empty list.
                        FarmLaborPrice farmLaborPrice = null;
                        while (reader.Read())
                        {
                            Guid thirdId = reader.GetGuidValue("Id");

                            if (farmLaborPrice == null || farmLaborPrice.ThirdId != thirdId)
                            {
                                farmLaborPrice = new FarmLaborPrice();
                                farmLaborPrice.ThirdId = thirdId;
                                // The kind name is the localized resource found under the form's
                                // key prefix joined with the kind's Code column.
                                farmLaborPrice.FarmLaborKindName = ApplicationResources.Instance.GetString("Core.Third.FarmLabor.InputFarmLaborForm."+ reader.GetValue<string>("Code", ""));
                                farmLaborPrice.FarmGroupName = reader.GetValue<string>("FarmGroupName", "");
                                farmLaborPrice.FarmGroupId = reader.GetGuidValue("FarmGroupId");
                                farmLaborPrice.FarmLaborFirstName = reader.GetValue<string>("FirstName", "");
                                farmLaborPrice.FarmLaborName = reader.GetValue<string>("Name", "");
                                // A null EconomicItemId becomes Guid.Empty.
                                farmLaborPrice.EconomicItemId = reader.GetValue<Guid>("EconomicItemId", Guid.Empty);

                                businessResult.Value.Add(farmLaborPrice);
                            }

                            // The list is created even for thirds without prices, so callers get
                            // an empty list rather than null.
                            if (farmLaborPrice.FarmLaborPrices == null)
                            {
                                farmLaborPrice.FarmLaborPrices = new List<ItemFarmLaborPrice>();
                            }

                            // Only rows with a ThirdPriceId add a price item; Price and both dates
                            // may still be null.
                            Guid? itemFarmLaborPriceId = reader.GetNullableValue<Guid>("ThirdPriceId");

                            if (itemFarmLaborPriceId.HasValue)
                            {
                                ItemFarmLaborPrice itemFarmLaborPrice = new ItemFarmLaborPrice();
                                farmLaborPrice.FarmLaborPrices.Add(itemFarmLaborPrice);

                                itemFarmLaborPrice.Id = itemFarmLaborPriceId.Value;
                                itemFarmLaborPrice.Price = reader.GetNullableValue<decimal>("Price");
                                itemFarmLaborPrice.StartingDate = reader.GetNullableValue<DateTime>("StartingDate");
                                itemFarmLaborPrice.EndingDate = reader.GetNullableValue<DateTime>("EndingDate");
                            }
                        }
                    }
                }

                // The session is completed only if no error was recorded while reading.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// A single updater is reused, with PriceToUpdate set before each Execute. The loop stops
        /// at the first entry whose update fails.
        /// </summary>
        public static BusinessResult UpdateFarmLaborPrices(FarmLaborPriceCollection farmLaborPriceCollection, ConnectBase connect)
        {
            BusinessResult businessResult = new BusinessResult();

            using (FarmLaborPriceUpdater farmLaborPriceUpdater = new FarmLaborPriceUpdater(connect, businessResult))
            {
                foreach (FarmLaborPrice priceToUpdate in farmLaborPriceCollection)
                {
                    farmLaborPriceUpdater.PriceToUpdate = priceToUpdate;
                    farmLaborPriceUpdater.Execute();

                    if (!farmLaborPriceUpdater.BusinessResult.IsSuccess)
                    {
                        break;
                    }
                }
            }

            // Invalidation covers every third in the collection, including ones after the entry
            // where the loop stopped.
            FarmLaborDalService.InvalidateEconomic(farmLaborPriceCollection.Select(item => item.ThirdId), connect, businessResult);

            return businessResult;
        }

        /// <summary>
        /// The caller's businessResult collects errors from both invalidation and deletion. The
        /// session is completed only if neither recorded a failure.
        /// </summary>
        public static void DeleteFarmLaborPrices(List<Guid> farmLaborIds, ConnectBase connect, BusinessResult businessResult)
        {
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                // Invalidation runs on the session's connection before the rows are deleted.
                FarmLaborDalService.InvalidateEconomic(farmLaborIds, session.Connection, businessResult);

                #region Delete

                // All price rows of the listed thirds in the current domain are removed, whatever
                // their dates.
                var sql = $@"DELETE PV.ThirdPrice 
													FROM PV.ThirdPrice 
													WHERE PV.ThirdPrice.ThirdId IN (Select Value FROM @ThirdIds)
													AND PV.ThirdPrice.DomainId = @DomainId;";

                using (var command = session.CreateSqlCommand(sql))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

                    var idsTable = new DataAccessTableParameterGuid("@ThirdIds");
                    farmLaborIds.ForEach(farmLaborId => idsTable.AddLine(farmLaborId));
                    command.SetParam(idsTable);

                    command.ExecuteNonQuery();
                }

                #endregion

                // A failure recorded by either step leaves the session uncompleted.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
        }
    }
}
