/*
 * Reads, writes and deletes the print-zone settings row (printing format, scale, north
 * orientation) in PV.PrintingZoneSettings for a domain. The row is either domain-wide, where
 * ThirdId is NULL, or belongs to one third party. Loading and saving each open a DataAccessSession
 * bound to the caller's connect and to the result object they return, and the session is completed
 * only while that result is still successful. Saving runs an UPDATE first and falls back to an
 * INSERT when it reports no matched row, so one call both creates and modifies. Deletion is handed
 * to the shared base-class routine with this table's name.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Sync;
using Lanlavik.Progiciel.Data;
using Lanlavik.Data.SqlClient;
using System.Transactions;

namespace Lanlavik.PV.Core.Settings
{
    /// <summary>
    /// PrintingZoneSettingsDalService
    /// </summary>
    public class PrintingZoneSettingsDalService : SettingsBaseDalService
    {
        /// <summary>
        /// Type de synchro
        /// </summary>
        public static SyncConcept SyncConcept
        {
            // This static property reports the Settings synchronisation concept for the service as
            // a whole, not per instance.
            get { return SyncConcept.Settings; }
        }

        /// <summary>
        /// Charge les paramètres d'IxMaps depuis la base
        /// </summary>
        /// <param name="level">Niveaux de lecture des paramètres (client ou exploitation)</param>
        /// <param name="param">Id de l'exploitation si le niveau est Tiers</param>
        /// <param name="thirdId">Identifiant du tiers</param>
        /// <param name="domainId">Identifiant du domaine</param>
        /// <param name="connect">Connect de l'utilisateur</param>
        /// <returns>Résultat du chargement des paramètres</returns>
        public override BusinessResult<SettingsBase> LoadDataBaseSettings(PVContextLevel level, object param, Guid? thirdId, int domainId, Connect connect)
        {
            // The same result object is handed to the session below and checked for IsSuccess
            // before completing; its Value is set only after the session is disposed.
            BusinessResult<SettingsBase> businessResult = new BusinessResult<SettingsBase>();
            PrintingZoneSettings printingZoneSettings = null;

            using (DataAccessSession<SqlDataExceptionHandler<PrintingZoneSettings>> session = new DataAccessSession<SqlDataExceptionHandler<PrintingZoneSettings>>(connect, businessResult))
            {
                string request = @"
SELECT 
	PV.PrintingZoneSettings.Id,
	PV.PrintingZoneSettings.PrintingFormat,
    PV.PrintingZoneSettings.Scale,
    PV.PrintingZoneSettings.IsNorthOriented
FROM PV.PrintingZoneSettings
WHERE PV.PrintingZoneSettings.DomainId = @DomainId";
                // The third-party filter applies only when the level is Exploitation and a thirdId
                // is given; any other combination, such as Exploitation with a null thirdId, reads
                // the domain-wide row where ThirdId IS NULL.
                if (level == PVContextLevel.Exploitation && thirdId.HasValue)
                {
                    request += @"
AND PV.PrintingZoneSettings.ThirdId = @ThirdId";
                }
                else
                {
                    request += @"
AND PV.PrintingZoneSettings.ThirdId IS NULL;";
                }
                using (DataAccessCommand command = session.CreateSqlCommand(request))
                {
                    command.SetParam("@DomainId", domainId);
                    // This condition must stay identical to the one that built the SQL, so
                    // @ThirdId is set exactly when the query references it.
                    if (level == PVContextLevel.Exploitation && thirdId.HasValue)
                    {
                        command.SetParam("@ThirdId", thirdId.Value);
                    }
                        
                    using (DataAccessReaderResult dataReader = command.ExecuteReader())
                    {
                        // Each row overwrites printingZoneSettings, so if several rows match, the
                        // last one read wins; with no row the method returns a null Value.
                        while (dataReader.Read())
                        {
                            printingZoneSettings = new PrintingZoneSettings()
                            {
                                SettingsId = dataReader.GetValue<Guid>("Id"),
                                PrintingFormat = (PredefinedPrintingFormats)dataReader.GetValue<int>("PrintingFormat"),
                                Scale = dataReader.GetNullableValue<double>("Scale"),
                                IsNorthOriented = dataReader.GetValue<short>("IsNorthOriented") != 0,
                            };
                        }
                    }
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            businessResult.Value = printingZoneSettings;
            return businessResult;
        }

        /// <summary>
        /// Enregistre les paramètres d'IxMaps en base
        /// </summary>
        /// <param name="level">Niveaux d'enregistrement des paramètres (client ou exploitation)</param>
        /// <param name="thirdId">Identifiant du tiers si le niveau d'enregistrement est l'exploitation</param>
        /// <param name="domainId">Identifiant du domaine</param>
        /// <param name="settings">Les paramètres IxMaps à enregistrer</param>
        /// <param name="connect">Connect de l'utilisateur</param>
        /// <returns>Résultat de l'enregistrement des paramètres</returns>
        public override BusinessResult SaveDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, SettingsBase settings,
            Connect connect)
        {
            BusinessResult businessResult = new BusinessResult();
            // The cast requires the caller to pass a PrintingZoneSettings; any other SettingsBase
            // subtype throws InvalidCastException here, before any database work.
            PrintingZoneSettings printingZoneSettings = (PrintingZoneSettings)settings;

            int nbUpdate = 0;

            using (DataAccessSession<SqlDataExceptionHandler<PrintingZoneSettings>> session = new DataAccessSession<SqlDataExceptionHandler<PrintingZoneSettings>>(connect, businessResult))
            {
                string request = @"
UPDATE PV.PrintingZoneSettings
SET Scale = @Scale, PrintingFormat = @PrintingFormat, IsNorthOriented = @IsNorthOriented
WHERE DomainId = @DomainId";
                // The row to update is chosen from thirdId alone: with no thirdId the domain-wide
                // row (ThirdId IS NULL) is targeted, otherwise that third party's row.
                if (!thirdId.HasValue)
                {
                    request += @"
AND ThirdId IS NULL;";
                }
                else
                {
                    request += @"
AND ThirdId = @ThirdId;";
                }

                using (DataAccessCommand command = session.CreateSqlCommand(request))
                {
                    command.ClearParams();
                    command.SetParam("@DomainId", domainId);
                    // The enum is written as its integer value and the flag as 1 or 0, the same
                    // encodings LoadDataBaseSettings decodes.
                    command.SetParam("@PrintingFormat", (int)printingZoneSettings.PrintingFormat);
                    command.SetParam("@IsNorthOriented", printingZoneSettings.IsNorthOriented ? 1 : 0);
                    command.SetParam("@Scale", printingZoneSettings.Scale);
                    if (thirdId.HasValue)
                    {                        
                        command.SetParam("@ThirdId", thirdId);
                    }

                    // nbUpdate receives the CommandResult of the UPDATE, and the code treats 0 as
                    // meaning no matching row exists yet, which triggers the INSERT below.
                    nbUpdate = command.ExecuteNonQuery().CommandResult;
                }

                // Runs only when the UPDATE matched nothing; the new row's Id is taken from
                // printingZoneSettings.SettingsId rather than generated here, so the caller
                // decides it.
                if (nbUpdate == 0)
                {
                    request = @"
INSERT INTO PV.PrintingZoneSettings(Id, ThirdId, DomainId, PrintingFormat, Scale, IsNorthOriented)
VALUES(@Id,	@ThirdId, @DomainId, @PrintingFormat, @Scale, @IsNorthOriented)";
                    using (DataAccessCommand command = session.CreateSqlCommand(request))
                    {
                        command.ClearParams();
                        command.SetParam("@Id", printingZoneSettings.SettingsId);
                        command.SetParam("@DomainId", domainId);
                        command.SetParam("@PrintingFormat", (int)printingZoneSettings.PrintingFormat);
                        command.SetParam("@Scale", printingZoneSettings.Scale);
                        command.SetParam("@IsNorthOriented", printingZoneSettings.IsNorthOriented ? 1 : 0);
                        // Unlike in the UPDATE, @ThirdId is set unconditionally because the INSERT
                        // column list always includes ThirdId.
                        command.SetParam("@ThirdId", thirdId);

                        command.ExecuteNonQuery();
                    }
                }
                

                // IsSuccess is checked after both statements, so an error recorded by either one
                // keeps the session from being completed.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Suppression des %th%Settings en base. 
        /// Les %th%Settings sont les param/tres de IxMaps.
        /// </summary>
        /// <param name="thirdIds">Un tableau d'identifiants tiers</param>
        /// <param name="connect">Connection à la base</param>
        /// <param name="businessResult">out : résultat de la suppression en base</param>
        public override void Delete(List<Guid> thirdIds, Connect connect, BusinessResult businessResult)
        {
            // Removal for all given third parties is done by the base class against
            // PV.PrintingZoneSettings, using this type's exception handler.
            base.DeleteSettings<PrintingZoneSettings, SqlDataExceptionHandler<PrintingZoneSettings>>(thirdIds, "PV.PrintingZoneSettings",
                connect, businessResult);
        }
    }
}
