/*
 * Loads supplies by Id for the current domain in one query. Each supply's economic item comes from
 * its kind, its botanical species name comes through the seed, variety and harvest joins, and its
 * last date of use comes from its phyto row. Use and purchase unit Ids are gathered while reading.
 * One UnitLoader batch on the session's connection then fills in full Unit objects, and the
 * session is completed only while BusinessResult reports success.
 */
using System;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Data.SqlClient;
using System.Collections.Generic;
using System.Transactions;

namespace Lanlavik.PV.Engine.Economic.Utility
{
    public class SupplyLoader
    {
        public BusinessResult BusinessResult { get; set; }

        public ConnectBase Connect { get; set; }

        public SupplyLoader(BusinessResult businessResult, ConnectBase connect)
        {
            this.BusinessResult = businessResult;
            this.Connect = connect;
        }

        /// <summary>
        /// Returns an empty Supplies when no Ids are given; an Id without a row in the domain is
        /// absent from the result.
        /// </summary>
        public Supplies GetSupplies(IEnumerable<Guid> supplyIds)
        {
            Supplies results = new Supplies();

            if (!supplyIds.Any())
                return results;

            // The inner join drops any supply whose kind has no economic item mapping in the
            // Lanlavik domain. The outer joins add the species name and last date of use only when
            // those rows exist. If the mapping yields several rows for one supply, Supplies.Add
            // throws on the repeated Id.
            String queryGetSupply =
                        @"SELECT 
    PV.Supply.Id,
    PV.Supply.Name,
    PV.Supply.SupplyKindId,
    PV.SupplyKind_EconomicItem.EconomicItemId,
    PV.Supply.PurchaseUnitId, 
    PV.Supply.PurchaseUnitConversion as PurchaseUnitConversion, 
    PV.Supply.UnitId,
    B.Name AS BotanicalSpeciesName,
    PV.Phyto.LastDateForUse
FROM PV.Supply
INNER JOIN PV.SupplyKind_EconomicItem ON PV.SupplyKind_EconomicItem.SupplyKindId = PV.Supply.SupplyKindId AND PV.SupplyKind_EconomicItem.DomainId = @LanlavikDomainId
LEFT OUTER JOIN PV.Seed S ON S.SeedId = PV.Supply.Id AND S.DomainId = PV.Supply.DomainId
LEFT OUTER JOIN PV.Variety V ON V.VarietyId = S.VarietyId AND V.DomainId = S.DomainId
LEFT OUTER JOIN PV.Harvest H ON H.Id = V.VarietyId AND H.DomainId = V.DomainId
LEFT OUTER JOIN PV_System.BotanicalSpecies B ON B.Id = H.BotanicalSpeciesId AND B.DomainId = @LanlavikDomainId
LEFT OUTER JOIN PV.Phyto ON PV.Phyto.PhytoId = PV.Supply.Id AND PV.Phyto.DomainId = PV.Supply.DomainId
WHERE PV.Supply.DomainId = @DomainId
AND PV.Supply.Id IN (SELECT Id FROM @Ids)";

				// One set serves both use and purchase units, so each unit Id is queried once.
				HashSet<Guid> unitIds = new HashSet<Guid>();

                using (DataAccessSession<SqlDataExceptionHandler<Object>> session = new DataAccessSession<SqlDataExceptionHandler<Object>>(this.Connect, this.BusinessResult))
                {
                    using (DataAccessCommand cmd = session.CreateSqlCommand(queryGetSupply))
                    {
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                        cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", supplyIds));
               
                        using (DataAccessReaderResult reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                Supply supply = new Supply();
                                supply.Id = reader.GetValue<Guid>("Id");
                                supply.SupplyKindId = reader.GetValue<Int32>("SupplyKindId");
                                supply.Name = reader.GetStringValue("Name");
                                // Stays null when the column is null, which makes
                                // ConvertPurchaseQuantity and ConvertPurchasePrice return the
                                // unconverted value.
                                supply.PurchaseUnitConversion = reader.GetNullableValue<Decimal>("PurchaseUnitConversion");
                                supply.EconomicItemId = reader.GetValue<Guid>("EconomicItemId");
                                supply.BotanicalSpeciesName = reader.GetStringValue("BotanicalSpeciesName");
                                supply.LastDateForUse = reader.GetNullableValue<DateTime>("LastDateForUse");

                                Guid? purchaseUnitId = reader.GetNullableValue<Guid>("PurchaseUnitId");
                                // A supply without a purchase unit keeps PurchaseUnit null, which
                                // the conversion methods also treat as no conversion.
                                if (purchaseUnitId.HasValue)
                                {
                                    Unit purchaseUnit = new Unit();
                                    purchaseUnit.Id = purchaseUnitId.Value;
                                    supply.PurchaseUnit = purchaseUnit;

                                    unitIds.Add(purchaseUnit.Id);
                                }

                                // Id-only stub until the unit batch below replaces it.
                                supply.Unit = new Unit();
                                supply.Unit.Id = reader.GetValue<Guid>("UnitId");

                                unitIds.Add(supply.Unit.Id);

                                results.Add(supply);
                            }
                        }
                    }

                    // =======================================================================

                    UnitLoader loader = new UnitLoader(this.BusinessResult, (Lanlavik.Progiciel.Data.Connect)session.Connection);

                    // UnitLoader receives this session's Connection, cast to Connect, rather than
                    // this.Connect as HarvestLoader passes.
                    Units units = loader.Load(unitIds);

                    // Content returns the same Supply objects held in results, so these
                    // assignments update them. A unit Id that the unit query did not return leaves
                    // null in Unit or PurchaseUnit.
                    foreach (Supply supply in results.Content)
                    {
                        supply.Unit = units.Get(supply.Unit.Id);
                        if (supply.PurchaseUnit != null)
                            supply.PurchaseUnit = units.Get(supply.PurchaseUnit.Id);
                    }

                    if (this.BusinessResult.IsSuccess)
                        session.Complete();
                }
            
            return results;
        }
    }
}
