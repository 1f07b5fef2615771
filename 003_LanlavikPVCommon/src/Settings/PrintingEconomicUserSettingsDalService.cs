/*
 * Stores printing economic settings, a supply cost kind and a harvest price kind, as one row per
 * third and domain, plus a row with a NULL ThirdId for the case without a third. Each method works
 * on a connection passed in by the caller and completes its session only while the BusinessResult
 * reports success. Save first tries an UPDATE and inserts only when nothing was updated. Load
 * reads either a third's row or the NULL-third row, depending on the context level. Delete removes
 * the rows of a list of thirds.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Common.Settings
{
    public class PrintingEconomicUserSettingsDalService : SettingsBaseDalService
    {
        /// <summary>
        /// Deletes the rows of every listed third in the current domain; an empty list deletes
        /// nothing. A null businessResult is replaced locally so that the IsSuccess test below has
        /// an object to read.
        /// </summary>
        public override void Delete(List<Guid> thirdIds, Connect connect, BusinessResult businessResult)
        {
            if (businessResult == null)
                businessResult = new BusinessResult();

            using (var session = new DataAccessSession<SqlDataExceptionHandler<PrintingEconomicUserSettings>>(connect, businessResult))
            {
                string query = @"DELETE FROM PV.PrintingEconomicUserSettings
                                                             WHERE PV.PrintingEconomicUserSettings.DomainId = @DomainId
                                                             AND PV.PrintingEconomicUserSettings.ThirdId In (SELECT Id FROM @ThirdIds);";
                using (var command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Clear();
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ThirdIds", thirdIds));
                    command.ExecuteNonQuery();
                }

                if (businessResult.IsSuccess)
                    session.Complete();
            }
        }

        public override void SaveDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId,
            SettingsBase settings, Connect connect, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            var printingEconomicUserSettings = (PrintingEconomicUserSettings)settings;

            using (var session = new DataAccessSession<SqlDataExceptionHandler<PrintingEconomicUserSettings>>(connect, businessResult))
            {
                int result = 0;
                //on fait l'update si le paramétrage existe déjà sinon on fait l'insert               

                string query = @"UPDATE PV.PrintingEconomicUserSettings
                                                SET PV.PrintingEconomicUserSettings.SupplyCostKindId = @SupplyCostKindId,
                                                PV.PrintingEconomicUserSettings.HarvestPriceKindId = @HarvestPriceKindId
                                                WHERE PV.PrintingEconomicUserSettings.DomainId = @DomainId
                                                AND PV.PrintingEconomicUserSettings.ThirdId ";

                // In SQL, '= NULL' never matches, so a null thirdId switches the filter to IS
                // NULL. For example, a null thirdId produces a WHERE clause ending in 'ThirdId IS
                // NULL;'.
                if (thirdId != null)
                    query += " = @ThirdId;";
                else 
                    query += " IS NULL;";
                    
                using (var command = session.CreateSqlCommand(query))
                {
                    command.ClearParams();
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.SetParam("@SupplyCostKindId", printingEconomicUserSettings.SupplyCostKindId);
                    command.SetParam("@HarvestPriceKindId", printingEconomicUserSettings.HarvestPriceKindId);
                    if(thirdId != null)
                        command.SetParam("@ThirdId", thirdId.Value);

                    // A result of 0 is treated as meaning no existing row, which triggers the
                    // INSERT below with SettingsId as the new row's Id.
                    result = command.ExecuteNonQuery().CommandResult;
                }
                if (result == 0)
                {
                    query = @"INSERT INTO PV.PrintingEconomicUserSettings(Id, ThirdId, DomainId, SupplyCostKindId, HarvestPriceKindId)
                                                    VALUES(@Id, @ThirdId, @DomainId, @SupplyCostKindId, @HarvestPriceKindId)";
                    using (var command = session.CreateSqlCommand(query))
                    {
                        command.ClearParams();
                        command.SetParam("@Id", printingEconomicUserSettings.SettingsId);
                        command.SetParam("@ThirdId", thirdId);
                        command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        command.SetParam("@SupplyCostKindId", printingEconomicUserSettings.SupplyCostKindId);
                        command.SetParam("@HarvestPriceKindId", printingEconomicUserSettings.HarvestPriceKindId);

                        command.ExecuteNonQuery();
                    }
                }

                if (businessResult.IsSuccess)
                    session.Complete();
            }
        }

        /// <summary>
        /// Returns null when no row matches; if several rows match, the loop keeps the last one
        /// read.
        /// </summary>
        public override SettingsBase LoadDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId,
            Connect connect, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            PrintingEconomicUserSettings printingEconomicUserSettings = null;

            using (var session = new DataAccessSession<SqlDataExceptionHandler<PrintingEconomicUserSettings>>(connect, businessResult))
            {
                string query = @"SELECT PV.PrintingEconomicUserSettings.Id, PV.PrintingEconomicUserSettings.SupplyCostKindId,
                                                       PV.PrintingEconomicUserSettings.HarvestPriceKindId
                                                       FROM PV.PrintingEconomicUserSettings
                                                       WHERE PV.PrintingEconomicUserSettings.DomainId = @DomainId
                                                       AND PV.PrintingEconomicUserSettings.ThirdId ";
                // Only the Client level with a third id reads that third's own row; any other
                // level, or a null third, reads the row whose ThirdId is NULL. A Client-level
                // third without its own row gets null rather than the NULL-third row.
                if (level == PVContextLevel.Client
                    && thirdId != null)
                    query += "= @ThirdId;";
                else
                    query += "IS NULL;";

                using (var command = session.CreateSqlCommand(query))
                {
                    command.ClearParams();
                    // The domain filter here uses the domainId argument.
                    command.SetParam("@DomainId", domainId);
                    if (level == PVContextLevel.Client
                        && thirdId != null)
                        command.SetParam("@ThirdId", thirdId.Value);

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            printingEconomicUserSettings = new PrintingEconomicUserSettings();
                            printingEconomicUserSettings.SettingsId = reader.GetGuidValue("Id");
                            printingEconomicUserSettings.SupplyCostKindId = reader.GetValue<int>("SupplyCostKindId");
                            // HarvestPriceKindId is read as Int16 and SupplyCostKindId as int, so
                            // the two columns must stay smallint and int respectively.
                            printingEconomicUserSettings.HarvestPriceKindId = reader.GetValue<Int16>("HarvestPriceKindId");
                        }
                    }
                }

                if (businessResult.IsSuccess)
                    session.Complete();
            }

            return printingEconomicUserSettings;
        }
    }
}       
