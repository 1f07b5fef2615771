using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Engine.Tfi;
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Tfi.Invalidater
{
    /// <summary>
    /// Responsible to invalidate TFI on the following actions
    /// </summary>
    public class TfiInvalidaterAction
    {
        /// <summary>
        /// Gets or sets the connection for transaction sharing
        /// </summary>
        public ConnectBase Connect { get; set; }

        /// <summary>
        /// Gets or sets the business result which collect messages and errors
        /// </summary>
        public BusinessResult BusinessResult { get; set; }

        /// <summary>
        /// Gets or sets the actions for which a TFI invalidation should be made
        /// </summary>
        public IEnumerable<PV.Common.Action.Action> Actions { get; set; }

        /// <summary>
        /// Update TFI in database
        /// </summary>
        public void Execute()
        {
            // Messages and errors go into the business result, and the commit decision depends on
            // it, so it must be set.
            if (BusinessResult == null)
            {
                throw new InvalidOperationException("BR should be set !");
            }

            if (Actions == null || !Actions.Any())
            {
                throw new InvalidOperationException("Actions should be set and not empty !");
            }

            // Temp table, inserts and update share one session so they run in one transaction and
            // see the same #Actions.
            using (var session = new DataAccessSession<SqlDataExceptionHandlerActionSupportSupplyTfi>(Connect, BusinessResult))
            {
                // On crée necessairement avec la même connexion que le dataAccessSession
                // Car ne sommes pas sur de l'instanciation explicite de la connexion ci dessus
                using (GetTempTable(session.Connection))
                {
                    // On alimente la table temporaire des actions
                    InsertIntoTempTable(session);

                    using (var command = session.CreateSqlCommand(Query))
                    {
                        SetCommandParameters(command.Parameters);
                        command.ExecuteNonQuery();
                    }
                }

                // On commit les changements si il n'y a pas d'erreurs
                if (BusinessResult.IsSuccess)
                {
                    // Without Complete the session is disposed uncommitted, so any error recorded
                    // in the business result undoes the invalidation.
                    session.Complete();
                }
            }
        }

        // Sets the parameters for the TFI invalidation query
        private static void SetCommandParameters(IDataParameterCollection parameters)
        {
            parameters.Add(SqlQueryService.CreateDomainIdParameter());
            // State 0 marks a row as not computed so the index is computed again.
            parameters.Add(SqlQueryService.CreateIntParameter("@TfiComputedStateId", 0));
        }

        // Gets the temp table we use to store the actions
        private static TempTable GetTempTable(ConnectBase connect)
        {
            // A local temp table is visible only on the connection that created it, hence the
            // session's connection is passed.
            return new TempTable(connect, "#Actions", @"
                   Id UNIQUEIDENTIFIER
                   , DomainId INT
                   , DrenchVolume decimal(18,7) NULL");
        }

        // The TFI invalidation query
        private static string Query
        {
            get
            {
                return @"
UPDATE ASST
SET ASST.TfiComputedStateId = @TfiComputedStateId
    , ASST.ComputedValue = NULL
    , ASST.DigitalSignature = NULL
    , ASST.SegmentCode = NULL
    , ASST.ReferentialDose = NULL
    , ASST.WarningCode = NULL
    , ASST.UnitCode = NULL
    , ASST.TfiId = NULL
FROM PV.ActionSupportSupplyTfi ASST
INNER JOIN PV.Action A ON A.Id = ASST.ActionId AND A.DomainId = ASST.DomainId
INNER JOIN #Actions ON (#Actions.Id = A.Id AND #Actions.DomainId = A.DomainId)
WHERE ASST.DomainId = @DomainId
AND ISNULL(A.DrenchVolume, -1) <> ISNULL(#Actions.DrenchVolume, -1)";
            }
        }

        // Insert actions in the temp table
        private void InsertIntoTempTable(DataAccessSession<SqlDataExceptionHandlerActionSupportSupplyTfi> session)
        {
            // Actions without a description have no drench volume to compare and are left out; if
            // all are left out, nothing is updated.
            var toLoad = Actions.Where(item => item.ActionDescription != null);
            using (var command = session.CreateSqlCommand(@"INSERT INTO #Actions VALUES (@Id, @DomainId, @DrenchVolume)"))
            {
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                // Parameters are created once and only their values change per action, so each
                // action is a separate insert of one row.
                var paramId = SqlQueryService.CreateGuidParameter("@Id", Guid.Empty);
                var paramDrench = SqlQueryService.CreateNullableDecimalParameter("@DrenchVolume");

                command.Parameters.Add(paramId);
                command.Parameters.Add(paramDrench);

                foreach (var action in toLoad)
                {
                    paramId.Value = action.Id;
                    paramDrench.Value = (object)action.ActionDescription.DrenchVolume ?? DBNull.Value;

                    command.ExecuteNonQuery();
                }
            }
        }

    }
}
