/*
 * Stores and reads one RespectSupplyLabel flag per domain, document and third in
 * PV.CanadaGAPPrintingSettings, where a NULL ThirdId holds the row that is not tied to a
 * cultivator. The public SaveSettings and LoadSettings overloads put the document in _documentId
 * and then hand off to the base class. SaveDataBaseSettings and LoadDataBaseSettings read that
 * field rather than taking the document as a parameter, so it must be set before they run. Saving
 * is an update followed by an insert when no row matched, and both paths run in a
 * DataAccessSession that is completed only while the business result reports success.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Settings;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;

namespace Lanlavik.PV.Engine.Printing.PrintingSettingsService
{
    /// <summary>
    /// Service d'accès aux données pour les paramètres d'impressions du Canada Gap.
    /// </summary>
    public class CanadaGAPPrintingSettingsDalService : SettingsBaseDalService
    {
        /// <summary>
        /// Instance state shared by the save and load paths: the last document given to
        /// SaveSettings or LoadSettings is the one every later query on this instance filters or
        /// writes with, and it is Guid.Empty until one of them is called.
        /// </summary>
        private Guid _documentId = Guid.Empty;
        /// <summary>
        /// Runs only when the update in SaveDataBaseSettings touched no row; the new row's Id comes
        /// from the settings' SettingsId.
        /// </summary>
        private const string _addQuery = @"INSERT INTO PV.CanadaGAPPrintingSettings(Id,ThirdId,DomainId,DocumentId,RespectSupplyLabel)
                     VALUES(@Id,@ThirdId,@DomainId,@DocumentId,@RespectSupplyLabel);";
        /// <summary>
        /// Enregistrement des paramètres stockés dans la structure CanadaGAPPrintingSettings.
        /// </summary>
        /// <param name="settings">Paramètres Canada Gap à sauvegarder.</param>
        /// <param name="level">Niveau d'enregistrement.</param>
        /// <param name="documentId">Identifiant du document.</param>
        /// <param name="businessResult">Résultat du métier de l'opération.</param>
        public void SaveSettings(SettingsBase settings, PVContextLevel level, Guid documentId, out BusinessResult businessResult)
        {
            _documentId = documentId;
            base.SaveSettings(settings, level, out businessResult);
        }

        /// <summary>
        /// Upsert for one settings row: the update built by GetUpdateQuery runs first and its
        /// affected-row count decides whether the insert is needed, so an existing row for the same
        /// domain, third and document keeps its Id.
        /// </summary>
        public override void SaveDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, SettingsBase settings, Progiciel.Data.Connect connect, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            CanadaGAPPrintingSettings canadaGAPPrintingSettings = (CanadaGAPPrintingSettings)settings;
            int rowsCount = 0;

            using (DataAccessSession<SqlDataExceptionHandlerCanadaGAPPrintingSettings> session = new DataAccessSession<SqlDataExceptionHandlerCanadaGAPPrintingSettings>(connect, businessResult))
            {
                using (var command = session.CreateSqlCommand(GetUpdateQuery(thirdId)))
                {
                    command.SetParam("@DomainId", domainId);
                    command.SetParam("@DocumentId", _documentId);
                    command.SetParam("@RespectSupplyLabel", canadaGAPPrintingSettings.RespectSupplyLabel);
                    // The third is bound only when one is given, matching GetUpdateQuery, which
                    // writes ThirdId IS NULL instead when thirdId is null.
                    if (thirdId.HasValue)
                    {
                        command.SetParam("ThirdId", thirdId.Value);
                    }
                    using (DataAccessNonQueryResult res = command.ExecuteNonQuery())
                    {
                        rowsCount = res.CommandResult;
                    }
                }

                // Zero rows means nothing matched the domain, third and document, for example on
                // the first save of a document, so a row is created.
                if (rowsCount == 0)
                {
                    using (var command = session.CreateSqlCommand(_addQuery))
                    {
                        command.SetParam("@Id", canadaGAPPrintingSettings.SettingsId);
                        command.SetParam("@DomainId", domainId);
                        command.SetParam("@DocumentId", _documentId);
                        command.SetParam("ThirdId", thirdId);
                        command.SetParam("@RespectSupplyLabel", canadaGAPPrintingSettings.RespectSupplyLabel);
                        command.ExecuteNonQuery();
                    }
                }
                // The session is completed only when neither command recorded a failure in
                // businessResult.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Unlike the load query, the level is not consulted here: any supplied thirdId targets
        /// that third's row, and a null one targets the ThirdId IS NULL row.
        /// </summary>
        private static string GetUpdateQuery(Guid? thirdId)
        {
            StringBuilder query = new StringBuilder(@"  UPDATE PV.CanadaGAPPrintingSettings
                                                        SET RespectSupplyLabel = @RespectSupplyLabel
                                                        WHERE DomainId = @DomainId ");

            if (!thirdId.HasValue)
            {
                query.Append(" AND ThirdId IS NULL ");
            }
            else
            {
                query.Append($" AND ThirdId = @ThirdId ");
            }

            query.Append(" AND  DocumentId = @DocumentId; ");

            return query.ToString();
        }

        /// <summary>
        /// Chargement des paramètres stockés dans la structure CanadaGAPPrintingSettings.
        /// </summary>
        /// <param name="level">Niveau de chargement.</param>
        /// <param name="documentId">Identifiant du document.</param>
        /// <param name="connect">Connexion vers les données.</param>
        /// <param name="businessResult">Résultat du métier de l'opération.</param>
        public SettingsBase LoadSettings(PVContextLevel level, Guid documentId, Progiciel.Data.Connect connect, out BusinessResult businessResult)
        {
            _documentId = documentId;
            return base.LoadSettings(level, connect, out businessResult);
        }

        /// <summary>
        /// Reads the row for the domain, document and third chosen by GetLoadCanadaGAPSettingsQuery
        /// and maps it into a new CanadaGAPPrintingSettings; returns null when no row matches.
        /// </summary>
        public override SettingsBase LoadDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, Progiciel.Data.Connect connect, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            CanadaGAPPrintingSettings canadaGAPPrintingSettings = null;

            using (DataAccessSession<SqlDataExceptionHandlerCanadaGAPPrintingSettings> session = new DataAccessSession<SqlDataExceptionHandlerCanadaGAPPrintingSettings>(connect, businessResult))
            {
                using (var command = session.CreateSqlCommand(GetLoadCanadaGAPSettingsQuery(level, thirdId)))
                {
                    command.SetParam("@DomainId", domainId);
                    command.SetParam("@DocumentId", _documentId);
                    // Same condition as in GetLoadCanadaGAPSettingsQuery, so the parameter exists
                    // exactly when the query text refers to it.
                    if (level == PVContextLevel.Cultivator && thirdId.HasValue)
                    {
                        command.SetParam("@ThirdId", thirdId.Value);
                    }

                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        // Each row replaces the previous object, so if several rows match, the
                        // last one read is returned.
                        while (reader.Read())
                        {
                            canadaGAPPrintingSettings = new CanadaGAPPrintingSettings();
                            canadaGAPPrintingSettings.SettingsId = reader.GetGuidValue("Id");
                            canadaGAPPrintingSettings.DocumentId = _documentId;
                            canadaGAPPrintingSettings.RespectSupplyLabel = reader.GetValue<bool>("RespectSupplyLabel");
                        }
                    }
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return canadaGAPPrintingSettings;
        }

        /// <summary>
        /// The third filter applies only at the Cultivator level with a thirdId; every other level,
        /// and Cultivator without a third, reads the ThirdId IS NULL row.
        /// </summary>
        private static string GetLoadCanadaGAPSettingsQuery(PVContextLevel level, Guid? thirdId)
        {
            StringBuilder query = new StringBuilder(@"SELECT    Id AS Id,
                                                                RespectSupplyLabel AS RespectSupplyLabel
                                                        FROM PV.CanadaGAPPrintingSettings
                                                        WHERE DomainId = @DomainId AND  DocumentId = @DocumentId");

            if (level == PVContextLevel.Cultivator && thirdId.HasValue)
            {
                query.Append(" AND ThirdId = @ThirdId;");
            }
            else
            {
                query.Append(" AND ThirdId IS NULL;");
            }

            return query.ToString();
        }

        /// <param name="thirdIds">La liste d'Id des agriculteurs.</param>
        /// <param name="connect">La connexion vers la base de données.</param>
        /// <param name="businessResult">Le résultat de l'opération.</param>
        public override void Delete(List<Guid> thirdIds, Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            // Removal is delegated to the base DeleteSettings with this service's table name and
            // settings type.
            base.DeleteSettings<CanadaGAPPrintingSettings, Common.DalTools.SqlDataExceptionHandler<CanadaGAPPrintingSettings>>(thirdIds, "PV.CanadaGAPPrintingSettings", connect, businessResult);
        }

        /// <summary>
        /// Always throws NotSupportedException, as does LoadAllClientLevelsSettings below.
        /// </summary>
        public override void SaveAllClientLevelsSettings(SettingsBaseCollection settingsBases, Progiciel.Data.Connect connect, out BusinessResult businessResult)
        {
            throw new NotSupportedException();
        }

        public override SettingsBaseCollection LoadAllClientLevelsSettings(FilterBase filterBase, Guid? thirdId, Progiciel.Data.Connect connect, out BusinessResult businessResult)
        {
            throw new NotSupportedException();
        }
    }
}
