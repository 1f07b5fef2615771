/*
 * Fills the CuadernoAction details of actions that are already loaded and keyed by id, using
 * PV.CuadernoAction and its good-practice links. Load sends every dictionary key as a table
 * parameter, runs one joined query and passes the reader to Read. Read writes each row onto the
 * matching action. Errors go into the caller's Br, and the session is completed only while Br
 * reports success.
 */
using System;
using System.Collections.Generic;

using Lanlavik.Data;
using Lanlavik.Data.SqlClient;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Action.Cuaderno;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Core.Action.Cuaderno
{
    public class CuadernoActionDalLoader
    {
        private readonly CuadernoActionQueryBuilder _queryBuilder;

        public ConnectBase Connect { get; set; }

        public BusinessResult Br { get; }

        public CuadernoActionDalLoader(ConnectBase connect, BusinessResult br)
        {
            _queryBuilder = new CuadernoActionQueryBuilder();
            Connect = connect;
            Br = br;
        }

        /// <summary>
        /// The join returns one row per good practice of an action, or one row with a null
        /// GoodPracticeId when there are none. The scalar fields are therefore rewritten with the
        /// same values on each row, while the ids pile up: an action with practices 3 and 7 arrives
        /// as two rows and ends with GoodPracticeIds {3, 7}. The indexer throws
        /// KeyNotFoundException for an id that is not in the dictionary.
        /// </summary>
        static void Read(Dictionary<Guid, Common.Action.Action> actions, DataAccessReaderResult reader)
        {
            Common.Action.Action action = null;
            while (reader.Read())
            {
                action = actions[reader.GetGuidValue("ActionId")];
                // A CuadernoAction that already exists is reused, not replaced, so later rows for
                // the same action, and any list it already held, keep growing.
                action.CuadernoAction ??= new Common.Action.Cuaderno.CuadernoAction();

                action.CuadernoAction.ValidationDate = reader.GetNullableValue<DateTime>("ValidationDate");
                action.CuadernoAction.ValidationComment = reader.GetStringValue("ValidationComment");
                action.CuadernoAction.ContractValidation = reader.GetValue<bool>("ContractValidation");
                action.CuadernoAction.ValidationConfirmation = reader.GetValue<bool>("ValidationConfirmation");
                action.CuadernoAction.Validation = reader.GetValue<bool>("Validation");
                action.CuadernoAction.DryingDate = reader.GetNullableValue<DateTime>("DryingDate");
                action.CuadernoAction.FloodingDate = reader.GetNullableValue<DateTime>("FloodingDate");

                // A null here comes from the outer join when the action has no link rows;
                // GoodPracticeIds then stays null rather than becoming empty.
                if (reader.GetNullableValue<short>("GoodPracticeId") != null)
                {
                    if (action.CuadernoAction.GoodPracticeIds == null)
                    {
                        action.CuadernoAction.GoodPracticeIds = new List<short>();
                    }
                    action.CuadernoAction.GoodPracticeIds.Add(reader.GetValue<short>("GoodPracticeId"));
                }
            }
        }

        /// <summary>
        /// Actions with no PV.CuadernoAction row keep whatever CuadernoAction they had. The ORDER
        /// BY groups each action's rows together, though Read looks the action up again on every
        /// row.
        /// </summary>
        public void Load(Dictionary<Guid, Common.Action.Action> actions)
        {
            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerAction>(Connect, Br))
            {
                const string query = @"
                        SELECT
                                CuadernoAction.ActionId,
                                CA_GoodPractice.GoodPracticeId,
                                CuadernoAction.ValidationDate,
                                CuadernoAction.ValidationComment,
                                CuadernoAction.ContractValidation,
                                CuadernoAction.ValidationConfirmation,
                                CuadernoAction.Validation,
                                CuadernoAction.DryingDate,
                                CuadernoAction.FloodingDate
                        FROM
                                PV.CuadernoAction AS CuadernoAction
                                LEFT OUTER JOIN PV.CuadernoAction_GoodPractice AS CA_GoodPractice ON (CuadernoAction.ActionId = CA_GoodPractice.ActionId AND CuadernoAction.DomainId = CA_GoodPractice.DomainId)
                        WHERE
                                CuadernoAction.ActionId IN (SELECT Id FROM @ActionIds)
                        ORDER BY
                                CuadernoAction.ActionId 
                        ";

                using (var cmd = dataAccessSession.CreateSqlCommand(query))
                {
                    // The dictionary keys become the @ActionIds table that the WHERE clause
                    // filters on.
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ActionIds", actions.Keys));

                    using (var reader = cmd.ExecuteReader())
                    {
                        Read(actions, reader);
                    }
                }

                if (Br.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }
        }
    }
}
