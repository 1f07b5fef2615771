using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Engine.Tfi;
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Crop;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Tfi.Invalidater
{
    /// <summary>
    /// Responsible to invalidate TFI on the following data:
    /// - National data is written for Crop (updated (or inserted) crop field value, national id, associated plots crop id)
    /// - User domain Data is written for Crop (updated (or inserted) crop field value, national id, associated plots crop id)
    /// - User domain Data is written for Plot (only impacted if the NatioinalCropId is modified or inserted in plot)
    /// The TFI is recomputed for the following data:
    /// - plot the crop associated to impacted crop or plot in user data
    /// </summary>
    public sealed class TfiInvalidaterCrop
    {
        /// <summary>
        /// Gets or sets the connection for transaction sharing
        /// </summary>
        public ConnectBase Connect { get; set; }

        /// <summary>
        /// Gets or sets the business result which collect messages and errors
        /// </summary>
        public BusinessResult BR { get; set; }

        /// <summary>
        /// Gets or sets the Crop for which a TFI invalidation should be made
        /// </summary>
        public IEnumerable<Crop> Crops { get; set; }

        /// <summary>
        /// Gets or sets the context of the invalidation of the TFI
        /// </summary>
        public InvalidationContext Context { get; set; }

        /// <summary>
        /// Local temp table, valid only on the connection given, which is the session's connection
        /// in Execute.
        /// </summary>
        private static TempTable GetCropTempTable(ConnectBase connect)
        {
            return new TempTable(connect, "#Crops", @"
                   CropId UNIQUEIDENTIFIER
                   , DomainId INT
                   , NationalCropId UNIQUEIDENTIFIER
                   , MinistryCode NVARCHAR(40)");
        }

        private void InsertIntoCropTempTable(DataAccessSession<SqlDataExceptionHandlerActionSupportSupplyTfi> session)
        {
            using (var command = session.CreateSqlCommand("INSERT INTO #Crops VALUES (@CropId, @DomainId, @NationalCropId, @MinistryCode)"))
            {
                //0. domain id
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                //1. id
                var paramId = SqlQueryService.CreateGuidParameter("@CropId", Guid.Empty);
                // Guid.Empty is only the starting value; each crop sets a real id or DBNull.
                var paramNationalCropId = SqlQueryService.CreateGuidParameter("@NationalCropId", Guid.Empty);
                var paramMinistryCode = SqlQueryService.CreateStringParameter("@MinistryCode", null, false);
                command.Parameters.Add(paramId);
                command.Parameters.Add(paramNationalCropId);
                command.Parameters.Add(paramMinistryCode);

                foreach (var crop in Crops)
                {
                    // crop
                    paramId.Value = crop.Id;

                    // An empty national id is stored as NULL so the comparison below treats it the
                    // same as a missing one.
                    if (!GuidHelper.IsNullOrEmpty(crop.CropDescription.NationalId))
                    {
                        paramNationalCropId.Value = crop.CropDescription.NationalId;
                    }
                    else
                    {
                        paramNationalCropId.Value = DBNull.Value;
                    }

                    // A null ministry code is stored as NULL; the query compares NULL and empty
                    // text as equal.
                    if (crop.CropDescription.MinistryCode != null)
                    {
                        paramMinistryCode.Value = crop.CropDescription.MinistryCode;
                    }
                    else
                    {
                        paramMinistryCode.Value = DBNull.Value;
                    }

                    command.ExecuteNonQuery();
                }
            }
        }

        private string GetInvalidateQuery()
        {
            var sql = new StringBuilder();
            sql.AppendLine(@"UPDATE ASSI 
                            SET ASSI.TfiComputedStateId = @TfiComputedStateId
                            , ASSI.ComputedValue = NULL
                            , ASSI.DigitalSignature = NULL
                            , ASSI.SegmentCode = NULL
                            , ASSI.ReferentialDose = NULL
                            , ASSI.WarningCode = NULL
                            , ASSI.UnitCode = NULL
                            , ASSI.TfiId = NULL
                            FROM PV.ActionSupportSupplyTfi ASSI
                            INNER JOIN PV.Plot P ON (P.SupportId = ASSI.SupportId AND P.DomainId = ASSI.DomainId)
                            INNER JOIN PV.Crop C ON (C.CropId = P.CropId AND C.DomainId = P.DomainId)");

            // User data: the temp table holds the domain's own crop ids, so the match is on crop
            // id and domain and only the current domain is updated.
            if (Context == InvalidationContext.UserData)
            {
                sql.Append(@"INNER JOIN #Crops ON (#Crops.CropId = C.CropId AND #Crops.DomainId = C.DomainId)
                            WHERE ASSI.DomainId = @DomainId
                            AND ");
            }
            else if (Context == InvalidationContext.ReferentialData)
            {
                // Reference data: the temp table holds national crop ids, so every domain's crops
                // derived from them are matched, with no domain filter.
                sql.Append(@"INNER JOIN #Crops ON (#Crops.CropId = C.NationalCropId)
                            WHERE ");
            }

            // With no WHERE prefix this line would be invalid SQL, which is why a context of None
            // is refused in Execute.
            sql.AppendLine("ISNULL(#Crops.MinistryCode,'') <> ISNULL(C.MinistryCode,'') ");

            // A change of national id can only happen in user data; in reference data the join
            // itself uses the national id.
            if (Context != InvalidationContext.ReferentialData)
            {
                // The two comparisons are joined by OR with no brackets; in user data AND binds
                // first, so the domain filter applies only to the code comparison.
                sql.AppendLine(" OR ISNULL(CAST(#Crops.NationalCropId as nvarchar(36)),'') <> ISNULL(CAST(C.NationalCropId as nvarchar(36)),'');");
            }
            return sql.ToString();
        }

        private void SetCommandParameters(IDataParameterCollection parameters)
        {
            if (Context == InvalidationContext.UserData)
            {
                // @DomainId appears only in the user-data query text, so it is added only there.
                parameters.Add(SqlQueryService.CreateDomainIdParameter());
            }
            parameters.Add(SqlQueryService.CreateIntParameter("@TfiComputedStateId", 0));
        }

        /// <summary>
        /// Update TFI in database
        /// </summary>
        public void Execute()
        {
            if (BR == null)
            {
                throw new InvalidOperationException("BR should be set !");
            }

            if (Crops == null || !Crops.Any())
            {
                throw new InvalidOperationException("Crops should be set and not empty !");
            }

            // None yields no join on #Crops and a broken query, so it is refused before anything
            // runs.
            if (Context == InvalidationContext.None)
            {
                throw new InvalidOperationException("Context should not set to None !");
            }

            using (var session = new DataAccessSession<SqlDataExceptionHandlerActionSupportSupplyTfi>(Connect, BR))
            {
                // On crée necessairement avec la même connexion que le dataAccessSession
                // Car ne sommes pas sur de l'instanciation explicite de la connexion ci dessus
                using (GetCropTempTable(session.Connection))
                {
                    // On alimente la table temporaire des cultures
                    InsertIntoCropTempTable(session);

                    // The query text is built at this point because it depends on Context.
                    using (var command = session.CreateSqlCommand(GetInvalidateQuery()))
                    {
                        SetCommandParameters(command.Parameters);
                        command.ExecuteNonQuery();
                    }
                }

                // On commit les changements si il n'y a pas d'erreurs
                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }
        }
    }
}
