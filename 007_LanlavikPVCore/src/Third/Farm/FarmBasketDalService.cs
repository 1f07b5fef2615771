/*
 * Loads farm groups together with their farms in one SQL query and groups the flat rows into
 * FarmGroupBasket objects as the reader advances. The query always filters on the current domain,
 * and it is narrowed to the given group ids only when some are supplied. Rows are ordered by group
 * id and then by farm name, so all rows of a group arrive together. A change of group id between
 * rows starts a new basket. The list is stored in the returned result even when the read fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;

namespace Lanlavik.PV.Core.Third.Farm
{
    public static class FarmBasketDalService
    {
        #region Methods

        /// <summary>
        /// Chargement des informations de la liste des FarmGroup et des FarmBasket associés
        /// </summary>
        public static BusinessResult<List<FarmGroupBasket>> LoadData(HashSet<Guid> farmGroupIds)
        {
            BusinessResult<List<FarmGroupBasket>> businessResult = new BusinessResult<List<FarmGroupBasket>>();
            List<FarmGroupBasket> farmGroupBaskets = new List<FarmGroupBasket>();
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                string commandString = $@"SELECT	FG.Id FarmGroupId,
		                                FG.Name FarmGroupName,
		                                F.Code FarmCode,
		                                CF.Name FarmCityName,
		                                TF.Name FarmName,
		                                F.PACIdentification FarmPACIdentification,
		                                TF.NationalIdentification FarmSiret		
                                 FROM PV.FarmGroup FG
";

                // The join to the table parameter is added only when ids are supplied, so a null
                // or empty set loads every farm group of the domain instead of none.
                if (farmGroupIds != null && farmGroupIds.Any())
                {
                    commandString += $@"INNER JOIN @FarmGroupIds FGI on FGI.Id = FG.Id
";
                }

                // These are inner joins, so a group with no farm, or a farm without a matching
                // third party or city, is left out of the result. Each join also matches DomainId,
                // so rows from another domain are never mixed in.
                commandString += $@"INNER JOIN PV.Farm F ON F.FarmGroupId = FG.Id AND F.DomainId = FG.DomainId
                           INNER JOIN PV.Third TF ON TF.Id = F.FarmId AND TF.DomainId = F.DomainId
                           INNER JOIN PV.City CF ON CF.Id = TF.CityId AND CF.DomainId = TF.DomainId
                           WHERE FG.DomainId = @DomainId
                           ORDER BY FG.Id, TF.Name";

                using (DataAccessCommand cmd = session.CreateSqlCommand(commandString))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // This is the same test that added the join above, so the @FarmGroupIds
                    // parameter exists exactly when the query text refers to it.
                    if (farmGroupIds != null && farmGroupIds.Any())
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", farmGroupIds));
                    }

                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        // Grouping depends on the ORDER BY FG.Id clause. If the rows of one group
                        // were not contiguous, that group would be split into several baskets.
                        FarmGroupBasket currentFarmGroupBasket = null;
                        Guid currentFarmGroupId = Guid.Empty;
                        while (reader.Read())
                        {
                            Guid farmGroupId = reader.GetGuidValue("FarmGroupId");
                            // Example: rows with group ids A, A, B. The first A row creates basket
                            // A, the second A row only adds a farm to it, and the B row creates a
                            // new basket.
                            if ((currentFarmGroupId == Guid.Empty || currentFarmGroupId != farmGroupId))
                            {
                                currentFarmGroupBasket = new FarmGroupBasket()
                                {
                                    Id = farmGroupId,
                                    Name = reader.GetStringValue("FarmGroupName"),
                                    FarmBaskets = new List<FarmBasket>(),
                                };
                                farmGroupBaskets.Add(currentFarmGroupBasket);
                                currentFarmGroupId = farmGroupId;
                            }

                            FarmBasket farmBasket = new FarmBasket()
                            {
                                Code = reader.GetStringValue("FarmCode"),
                                CityName = reader.GetStringValue("FarmCityName"),
                                Name = reader.GetStringValue("FarmName"),
                                PACIdentification = reader.GetStringValue("FarmPACIdentification"),
                                Siret = reader.GetStringValue("FarmSiret")
                            };

                            currentFarmGroupBasket.FarmBaskets.Add(farmBasket);
                        }
                    }
                }

                // The session is completed only on success. Otherwise it is disposed without
                // Complete.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            // This is assigned after the session ends, whatever the outcome. A failed read
            // therefore returns the rows read so far, possibly an empty list, along with the
            // error.
            businessResult.Value = farmGroupBaskets;

            return businessResult;
        }
        #endregion
    }
}
