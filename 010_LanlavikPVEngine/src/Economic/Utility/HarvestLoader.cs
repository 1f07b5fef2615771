/*
 * Loads harvests by Id for the current domain in one query and collects their unit Ids while
 * reading. A UnitLoader then fetches those units in one batch, and each harvest's stub Unit is
 * replaced with the loaded one. Both steps run inside one data-access session, which is completed
 * only while BusinessResult still reports success.
 */
namespace Lanlavik.PV.Engine.Economic.Utility
{
    using System.Collections.Generic;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.Data;
    using Lanlavik.Data.SqlClient;
    using System.Linq;
    using System;

    public class HarvestLoader
    {
        public BusinessResult BusinessResult { get; set; }

        public ConnectBase Connect { get; set; }

        public HarvestLoader(BusinessResult businessResult, ConnectBase connect)
        {
            this.BusinessResult = businessResult;
            this.Connect = connect;
        }

        /// <summary>
        /// Returns an empty Harvests when no Ids are given. An Id with no row in the domain is
        /// absent from the result, and so is one whose BotanicalSpeciesId has no species row,
        /// because the join is an inner join.
        /// </summary>
        public Harvests GetHarvests(IEnumerable<Guid> harvestIds)
        {
            Harvests results = new Harvests();

            if (!harvestIds.Any())
                return results;

            String queryGetHarvest =
                        @"SELECT 
    PV.Harvest.Id,
    PV.Harvest.Name,
    PV.Harvest.HarvestKindId,
    PV.Harvest.UnitId,
    PV_System.BotanicalSpecies.Name as BotanicalSpeciesName,
    PV.Harvest.VegetalProductId AS VegetalProductId
FROM PV.Harvest
INNER JOIN PV_System.BotanicalSpecies ON PV_System.BotanicalSpecies.Id = PV.Harvest.BotanicalSpeciesId
WHERE PV.Harvest.DomainId = @DomainId
AND PV.Harvest.Id IN (SELECT Id FROM @Ids)";

            // A set, so a unit shared by many harvests is requested only once.
            HashSet<Guid> unitIds = new HashSet<Guid>();

            using (DataAccessSession<SqlDataExceptionHandler<Object>> session = new DataAccessSession<SqlDataExceptionHandler<Object>>(this.Connect, this.BusinessResult))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(queryGetHarvest))
                {
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    // All Ids go in as one table-valued parameter, so any number of them fits the
                    // IN (SELECT Id FROM @Ids) filter.
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", harvestIds));

                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Harvest harvest = new Harvest();

                            harvest.Id = reader.GetValue<Guid>("Id");
                            harvest.HarvestKindId = reader.GetValue<Int32>("HarvestKindId");
                            harvest.Name = reader.GetStringValue("Name");
                            harvest.BotanicalSpeciesName = reader.GetStringValue("BotanicalSpeciesName");
                            harvest.VegetalProductId = SqlQueryService.GetNullableSmallIntFromDataReader(reader, "VegetalProductId");
                            // Only the unit Id is known from this row; the stub carries it until
                            // the batch unit lookup below.
                            harvest.Unit = new Unit();
                            harvest.Unit.Id = reader.GetValue<Guid>("UnitId");
                            unitIds.Add(harvest.Unit.Id);

                            // Harvests.Add throws on a repeated Id, so a second row for the same
                            // harvest stops the read.
                            results.Add(harvest);
                        }
                    }
                }

                // =======================================================================

                UnitLoader loader = new UnitLoader(this.BusinessResult, (Lanlavik.Progiciel.Data.Connect)this.Connect);

                Units units = loader.Load(unitIds);

                // Content returns a new list holding the same Harvest objects as results, so
                // assigning Unit here updates them. Units.Get yields null for any Id the unit
                // query did not return.
                foreach (Harvest harvest in results.Content)
                    harvest.Unit = units.Get(harvest.Unit.Id);

                if (this.BusinessResult.IsSuccess)
                    session.Complete();
            }

            return results;
        }
    }
}
