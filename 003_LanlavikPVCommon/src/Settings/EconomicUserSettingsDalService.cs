/*
 * Reads, writes and deletes rows of PV.EconomicUserSettings, where each row belongs to a domain
 * and to either one third or, with a null ThirdId, the domain as a whole, and holds a supply cost
 * kind and a harvest price kind. The class plugs into SettingsBaseDalService by overriding its
 * Delete, SaveDataBaseSettings and LoadDataBaseSettings hooks. The base class's LoadSettings and
 * SaveSettings call these hooks after they have turned a context level into a third id and a
 * domain id. Each method opens its own DataAccessSession over the given connection and business
 * result, and completes it only while the result still reports success.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Transactions;

namespace Lanlavik.PV.Common.Settings
{
    #region Class EconomicUserSettingsDalService

    /// <summary>
    /// Classe <c>EconomicUserSettingsDalService</c>.
    /// Cette classe est le Dal service de l'objet EconomicUserSettings.
    /// </summary>
    /// <remarks>
    /// This type is thread safe.
    /// </remarks>
    public partial class EconomicUserSettingsDalService : SettingsBaseDalService
    {
        #region SettingsBaseDalService Méthodes

        /// <summary>
        /// Removes the rows of the current domain whose ThirdId appears in thirdIds, which is sent
        /// as a table-valued parameter; an empty list matches no row. The domain comes from
        /// SqlQueryService.CreateDomainIdParameter, not from an argument.
        /// </summary>
        public override void Delete(List<Guid> thirdIds, Connect connect, BusinessResult businessResult)
        {
            // A null result is replaced by a local one so the session still has somewhere to
            // record SQL errors, but the caller then never sees them.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            using (var session = new DataAccessSession<SqlDataExceptionHandler<EconomicUserSettings>>(connect, businessResult))
            {
                const string query = @"DELETE FROM PV.EconomicUserSettings
                                                             WHERE PV.EconomicUserSettings.DomainId = @DomainId
                                                             AND PV.EconomicUserSettings.ThirdId In (SELECT Id FROM @ThirdIds);";
                using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                {
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ThirdIds", thirdIds));
                    cmd.ExecuteNonQuery();
                }

                // Completes the session only when no error was recorded, so a failed delete is not
                // committed.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <inheritdoc />
        public override void SaveDataBaseSettings(
            PVContextLevel level,
            Guid? thirdId,
            int domainId,
            SettingsBase settings,
            Connect connect,
            out BusinessResult businessResult)
        {
            // Works as an upsert: an UPDATE on the row matching the current domain and the third,
            // then an INSERT if no row was touched. The level and domainId arguments are not read;
            // the domain is taken from SqlQueryService.GetCurrentDomainId.
            businessResult = new BusinessResult();
            // Throws InvalidCastException if the settings passed in are of another settings type.
            var epSettings = (EconomicUserSettings)settings;
            // Sauvegarde du paramétrage en base
            string query;
            using(DataAccessSession<SqlDataExceptionHandler<EconomicUserSettings>> session = new DataAccessSession<SqlDataExceptionHandler<EconomicUserSettings>>(connect, businessResult))
            {
                int res = 0;
                query = @"UPDATE PV.EconomicUserSettings
                                                SET PV.EconomicUserSettings.SupplyCostKindId = @SupplyCostKindId,
                                                PV.EconomicUserSettings.HarvestPriceKindId = @HarvestPriceKindId
                                                WHERE PV.EconomicUserSettings.DomainId = @DomainId
                                                AND PV.EconomicUserSettings.ThirdId ";

                // In SQL "= NULL" never matches, so a null third needs IS NULL to reach the
                // domain-wide row.
                if (thirdId != null)
                {
                    query += " = @ThirdId;";
                }
                else
                {
                    query += " IS NULL;";
                }
                //Update du paramétrage actif (s'il existe)
                using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                {
                    cmd.ClearParams();
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.SetParam("@SupplyCostKindId", epSettings.SupplyCostKindId);
                    // The harvest price kind is written as an int here and read back as Int16 in
                    // LoadDataBaseSettings.
                    cmd.SetParam("@HarvestPriceKindId", (int)epSettings.HarvestPriceKindId);
                    if (thirdId != null)
                        cmd.SetParam("@ThirdId", (Guid)thirdId);
                    // CommandResult holds the number of affected rows. For example, the first save
                    // for a third touches 0 rows, so the INSERT below runs.
                    res = cmd.ExecuteNonQuery().CommandResult;
                }

                //Update ne marche pas -> insert
                if (res == 0)
                {
                    query =
                       @"INSERT INTO PV.EconomicUserSettings(Id, ThirdId, DomainId, SupplyCostKindId, HarvestPriceKindId)
                                                    VALUES(@Id, @ThirdId, @DomainId, @SupplyCostKindId, @HarvestPriceKindId)";
                    using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                    {
                        cmd.ClearParams();
                        cmd.SetParam("@Id", epSettings.SettingsId);
                        // thirdId is bound even when null, so the domain-wide row is inserted with
                        // a null ThirdId and is later found by the IS NULL branch.
                        cmd.SetParam("@ThirdId", thirdId);
                        cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId()); //domainId parfois nullable -> SqlQueryService.GetCurrentDomainId();
                        cmd.SetParam("@SupplyCostKindId", epSettings.SupplyCostKindId);
                        cmd.SetParam("@HarvestPriceKindId", (int)epSettings.HarvestPriceKindId);
                        cmd.ExecuteNonQuery();
                    }
                }
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
        }


        /// <summary>
        /// Returns null when no row matches. The base class's LoadSettings treats null as "nothing
        /// at this level" and falls back to the next level.
        /// </summary>
        public override SettingsBase LoadDataBaseSettings(
            PVContextLevel level,
            Guid? thirdId,
            int domainId,
            Connect connect,
            out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            EconomicUserSettings epSettings = null;
            using (DataAccessSession<SqlDataExceptionHandler<EconomicUserSettings>> session = new DataAccessSession<SqlDataExceptionHandler<EconomicUserSettings>>(connect, businessResult))
            {
                #region requete

                string query =
@"SELECT PV.EconomicUserSettings.Id, PV.EconomicUserSettings.SupplyCostKindId, PV.EconomicUserSettings.HarvestPriceKindId
                                                       FROM PV.EconomicUserSettings
                                                       WHERE PV.EconomicUserSettings.DomainId = @DomainId
                                                       AND PV.EconomicUserSettings.ThirdId ";
                // Only the User level with a known third filters on ThirdId. Domain, Lanlavik, or
                // User without a third read the null-ThirdId row of the domainId passed in.
                if (level == PVContextLevel.User && thirdId != null)
                {
                    query = query + "= @ThirdId;";
                }
                else
                {
                    query = query + "IS NULL;";
                }
                #endregion

                #region remplacement des parametres

                using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                {
                    cmd.ClearParams();
                    cmd.SetParam("@DomainId", domainId);
                    if (level == PVContextLevel.User && thirdId != null)
                        cmd.SetParam("@ThirdId", (Guid)thirdId);

                    #endregion

                    #region execution et stockage des parametres de la requete

                    using (DataAccessReaderResult result = cmd.ExecuteReader())
                    {
                        // If several rows match, each one overwrites epSettings, so the last row
                        // read is returned.
                        while (result.Read())
                        {
                            epSettings = new EconomicUserSettings();
                            epSettings.SettingsId = result.GetGuidValue("Id");
                            epSettings.SupplyCostKindId = result.GetValue<int>("SupplyCostKindId");
                            epSettings.HarvestPriceKindId = result.GetValue<Int16>("HarvestPriceKindId");
                        }
                    }
                }

                #endregion

                // Completes the session only on success; epSettings is returned even when an error
                // was recorded.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return epSettings;
        }

        #endregion
    }

    #endregion
}
