/*
 * Reads and writes one row of external technical itinerary print settings per domain, optional
 * third and document in PV.ExternalTechnicalItineraryPrintingSettings. The document id travels
 * through the _documentId field. The LoadSettings and SaveSettings overloads that take a
 * documentId store it and then call the base methods, and LoadDataBaseSettings and
 * SaveDataBaseSettings read it when they build their queries. Loading maps at most one row into a
 * settings object. Saving runs a single MERGE that updates the matching row or inserts a new one,
 * and both database methods complete their DataAccessSession only when their BusinessResult
 * reports success.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Progiciel.Data;
using System;
using System.Collections.Generic;
using System.Transactions;

namespace Lanlavik.PV.Engine.Printing.PrintingSettingsService
{
    public class ExternalTechnicalItineraryPrintingSettingsDalService : SettingsBaseDalService
    {
        /// <summary>
        /// Kept between calls on the same instance and starts as Guid.Empty, so the database
        /// methods filter on an empty document id until one of the documentId overloads has run.
        /// </summary>
        private Guid _documentId = Guid.Empty;

        /// <summary>
        /// Returns null when no row matches. The DocumentId on the returned object is copied from
        /// the field, not read from the row.
        /// </summary>
        public override SettingsBase LoadDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, Connect connect, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            ExternalTechnicalItineraryPrintingSettings settings = null;

            using (var dataSession = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                string sql = @"SELECT     S.Id,
                                            S.PeriodKindId,
                                            S.StartingDate,
                                            S.EndingDate,
                                            S.IsRealizedAction,
                                            S.IsPlannedAction,
                                            S.IsCostDisplayed
                                 FROM       PV.ExternalTechnicalItineraryPrintingSettings S
                                 WHERE      S.DomainId = @DomainId";

                // Both conditions are needed: level OnThird with a null thirdId falls through to
                // the ThirdId IS NULL branch and reads the domain-wide row.
                if (level is PVContextLevel.OnThird && thirdId != null)
                {
                    sql += " AND S.ThirdId = @ThirdId ";
                }
                else
                {
                    sql += " AND S.ThirdId IS NULL ";
                }
                // Appended after the third filter in both branches, so every variant of the query
                // also filters on the document.
                sql += " AND S.DocumentId = @DocumentId ";

                using (DataAccessCommand command = dataSession.CreateSqlCommand(sql))
                {
                    command.Parameters.Clear();
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", _documentId));
                    // Repeats the condition used to build the SQL, so @ThirdId is bound only when
                    // the query text contains it.
                    if (level is PVContextLevel.OnThird && thirdId != null)
                    {
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", (Guid)thirdId));
                    }
                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        // Only the first row is read; if several rows matched, the rest are
                        // ignored.
                        if (reader.Read())
                        {
                            settings = new ExternalTechnicalItineraryPrintingSettings
                            {
                                SettingsId = SqlQueryService.GetGuidFromDataReader(reader, "Id"),
                                DocumentId = _documentId,
                                PeriodKindId = SqlQueryService.GetIntFromDataReader(reader, "PeriodKindId"),
                                StartingDate = SqlQueryService.GetNullableDateFromDataReader(reader, "StartingDate", DateTimeKind.Unspecified),
                                EndingDate = SqlQueryService.GetNullableDateFromDataReader(reader, "EndingDate", DateTimeKind.Unspecified),
                                IsRealizedAction = SqlQueryService.GetBoolFromDataReader(reader, "IsRealizedAction"),
                                IsPlannedAction = SqlQueryService.GetBoolFromDataReader(reader, "IsPlannedAction"),
                                IsCostDisplayed = SqlQueryService.GetBoolFromDataReader(reader, "IsCostDisplayed")
                            };
                        }
                    }
                }

                // Complete is skipped when businessResult holds a failure, so the session is left
                // uncompleted in that case.
                if (businessResult.IsSuccess)
                {
                    dataSession.Complete();
                }
            }

            return settings;
        }

        /// <summary>
        /// Binds every parameter the MERGE references. The thirdId is bound as nullable so a null
        /// third id reaches SQL as NULL and takes the IS NULL branch of the ON clause.
        /// </summary>
        private static void AddParameters(Guid? thirdId, int domainId, ExternalTechnicalItineraryPrintingSettings settings, DataAccessCommand command, Guid documentId)
        {
            command.Parameters.Clear();
            command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", documentId));
            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
            command.Parameters.Add(SqlQueryService.CreateIntParameter("@PeriodKindId", settings.PeriodKindId));
            command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@StartingDate", settings.StartingDate));
            command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndingDate", settings.EndingDate));
            command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsRealizedAction", settings.IsRealizedAction));
            command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsPlannedAction", settings.IsPlannedAction));
            command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsCostDisplayed", settings.IsCostDisplayed));
        }

        /// <summary>
        /// The cast below throws InvalidCastException for any other SettingsBase subtype. Unlike
        /// loading, the level is not consulted here: the row is keyed only by domain, document and
        /// whatever thirdId is passed.
        /// </summary>
        public override void SaveDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, SettingsBase settings, Connect connect, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            ExternalTechnicalItineraryPrintingSettings externalTechnicalItineraryPrintingSettings = (ExternalTechnicalItineraryPrintingSettings)settings;

            using (var dataSession = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                // The ON clause spells out the NULL case because ThirdId = NULL is never true in
                // SQL. With @ThirdId NULL, the row for this domain and document whose ThirdId IS
                // NULL is updated; with a given third id, only that third's row is updated. A new
                // row gets its Id from NEWID(), so settings.SettingsId is not written, and an
                // existing row keeps its Id.
                string sql = @"
                    MERGE INTO PV.ExternalTechnicalItineraryPrintingSettings AS target
                    USING (SELECT 
                                @DomainId AS DomainId, 
                                @DocumentId AS DocumentId, 
                                @ThirdId AS ThirdId, 
                                @PeriodKindId AS PeriodKindId, 
                                @StartingDate AS StartingDate, 
                                @EndingDate AS EndingDate, 
                                @IsRealizedAction AS IsRealizedAction, 
                                @IsPlannedAction AS IsPlannedAction, 
                                @IsCostDisplayed AS IsCostDisplayed) AS source
                    ON (target.DomainId = source.DomainId 
                        AND target.DocumentId = source.DocumentId 
                        AND ((@ThirdId IS NULL AND target.ThirdId IS NULL) OR (target.ThirdId = source.ThirdId)))
                    WHEN MATCHED THEN
                        UPDATE SET 
                            PeriodKindId = source.PeriodKindId,
                            StartingDate = source.StartingDate,
                            EndingDate = source.EndingDate,
                            IsRealizedAction = source.IsRealizedAction,
                            IsPlannedAction = source.IsPlannedAction,
                            IsCostDisplayed = source.IsCostDisplayed
                    WHEN NOT MATCHED THEN
                        INSERT (Id, DomainId, DocumentId, ThirdId, PeriodKindId, StartingDate, EndingDate, IsRealizedAction, IsPlannedAction, IsCostDisplayed)
                        VALUES (NEWID(), source.DomainId, source.DocumentId, source.ThirdId, source.PeriodKindId, source.StartingDate, source.EndingDate, source.IsRealizedAction, source.IsPlannedAction, source.IsCostDisplayed);";

                using (DataAccessCommand command = dataSession.CreateSqlCommand(sql))
                {
                    // The document id comes from the field, so it is the one stored by the latest
                    // documentId overload call on this instance.
                    AddParameters(thirdId, domainId, externalTechnicalItineraryPrintingSettings, command, _documentId);
                    command.ExecuteNonQuery();
                }

                if (businessResult.IsSuccess)
                {
                    dataSession.Complete();
                }
            }
        }

        /// <summary>
        /// Hides the base LoadSettings with new rather than overriding it. A call through a
        /// SettingsBaseDalService reference reaches the base method and leaves _documentId
        /// unchanged.
        /// </summary>
        public new SettingsBase LoadSettings(PVContextLevel level, Guid documentId, Connect connect, out BusinessResult businessResult)
        {
            _documentId = documentId;
            return base.LoadSettings(level, connect, out businessResult);
        }

        /// <summary>
        /// Has a different parameter list from the base SaveSettings, so it adds an overload beside
        /// it. Storing the id first makes the MERGE key on this document.
        /// </summary>
        public void SaveSettings(SettingsBase settings, PVContextLevel level, Guid documentId, out BusinessResult businessResult)
        {
            _documentId = documentId;
            base.SaveSettings(settings, level, out businessResult);
        }

        public override void Delete(List<Guid> thirdIds, Connect connect, BusinessResult businessResult)
        {
            throw new NotImplementedException();
        }

        public override SettingsBaseCollection LoadAllClientLevelsSettings(Common.BusinessFilter.FilterBase filterBase, Guid? thirdId, Connect connect, out BusinessResult businessResult)
        {
            throw new NotImplementedException();
        }

        public override void SaveAllClientLevelsSettings(SettingsBaseCollection settingsBases, Connect connect, out BusinessResult businessResult)
        {
            throw new NotImplementedException();
        }
    }
}
