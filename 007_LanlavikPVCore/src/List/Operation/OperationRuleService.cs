/*
 * Supplies database-backed helpers that validate operations and prepare their aspects before they
 * are saved. AddAspects gives every operation a new aspect copied from a source aspect: for
 * operations with a NationalId the source is the national operation's aspect, found by
 * GetOperationAspectIds; for the others it is the aspect of their operation kind, found by
 * GetOperationKindAspectIds. AspectDalService makes the copies. The Check methods compare an
 * incoming operation with its stored row or with the rest of its batch, and record problems as
 * violations in a BusinessResult. Some methods open their own Connect for each call; others run in
 * a DataAccessSession, which is completed only while the BusinessResult still reports success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Lanlavik.Data;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.Action.Support;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using Lanlavik.PV.Common.Right;
using System.IO;
using System.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.Rights;

namespace Lanlavik.PV.Core.List.Operation
{
    /// <summary>
    /// Has no fields, so the instance methods do not share state between calls, and each call opens
    /// its own connection.
    /// </summary>
    public class OperationRuleService
    {
      

        #region Public Methods

        /// <summary>
        /// Retrieve operation aspects by duplicating them from national ones
        /// Do nothing if operation is not national
        /// </summary>
        /// <param name="operations"></param>
        /// <param name="connect"></param>
        public static void AddAspects(IEnumerable<Common.List.Operation.Operation> operations, Lanlavik.Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            // National operations are those with a NationalId. Their source aspect is looked up
            // among operations of the domain returned by GetLanlavikDomainId.
            var nationalOperations = operations.Where(item => item.NationalId != null).ToList();
            // The ids are deduplicated before the query. If a NationalId has no row in that
            // domain, the dictionary indexer in the next statement throws KeyNotFoundException.
            Dictionary<Guid, Guid> aspectIdIndexedByOperationRnIds = GetOperationAspectIds(nationalOperations
                .Select(item => (Guid)item.NationalId)
                .Distinct(), SqlQueryService.GetLanlavikDomainId(connect), connect, businessResult)
                .ToDictionary(item=> item.Item1,item=>item.Item2);
            Lanlavik.PV.Core.Map.Representation.AspectDalService aspectDalService = new AspectDalService();
            // One source aspect is passed per operation, in list order, so two operations that
            // point at the same national operation each get their own copy. Item2 of each returned
            // pair is used as the new aspect id.
            List<Tuple<Guid, Guid>> duplicateOperationAspects =
                aspectDalService.DuplicateAspects(connect, businessResult, nationalOperations.Select(item => aspectIdIndexedByOperationRnIds[(Guid)item.NationalId])
                .ToList());

            // Result i is paired with operation i, so this relies on DuplicateAspects returning
            // one pair per input, in input order. For example, three national operations give
            // three pairs, and pair 2 goes to operation 2. Only the Id of the new Aspect is set.
            for (int i = 0; i < nationalOperations.Count; i++)
                nationalOperations[i].Aspect = new Aspect() { Id = duplicateOperationAspects[i].Item2 };
            
            // Operations without a NationalId take the aspect of their OperationKindId. That
            // lookup is not filtered by domain.
            var domainOperations = operations.Where(item => item.NationalId == null).ToList();
            //get current aspects of the operation kinds of operations
            Dictionary<int, Guid> aspectIdIndexedByOperationKindIds = GetOperationKindAspectIds(domainOperations.Select(item => item.OperationKindId).Distinct(), connect, businessResult)
                .ToDictionary(item => item.Item1, item => item.Item2);
            // Works like the national branch: a kind missing from OperationKind_Aspect makes the
            // indexer throw, and copies are matched to operations by position.
            List<Tuple<Guid, Guid>> duplicateOperationKindAspects = aspectDalService.DuplicateAspects(connect, businessResult,
             domainOperations.Select(item => aspectIdIndexedByOperationKindIds[item.OperationKindId]).ToList());
            for (int j = 0; j < domainOperations.Count; j++)
                domainOperations[j].Aspect = new Aspect() { Id = duplicateOperationKindAspects[j].Item2 };
        }
        /// <summary>
        /// Get OperationIds and their corresponding AspectIds.
        /// </summary>
        /// <param name="operationIds">List of operation ids to get the operation aspects for.</param>
        /// <returns>List of tuples such as Item1=OperationId, Item2=AspectId</returns>
        public static List<Tuple<Guid, Guid>> GetOperationAspectIds(IEnumerable<Guid> operationIds, int domainId, Lanlavik.Data.ConnectBase connect, BusinessResult br)
        {
            // With empty input the empty list is returned and no session is opened.
            List<Tuple<Guid, Guid>> aspectIds = new List<Tuple<Guid, Guid>>();
            if (!operationIds.Any())
                return aspectIds;
            using (DataAccessSession<SqlDataExceptionHandler<Object>> session = new DataAccessSession<SqlDataExceptionHandler<Object>>(connect, br))
            {
                // Ids that belong to another domain are dropped, so the result can hold fewer
                // tuples than ids were given.
                string query = @"
SELECT O.Id, O.AspectId
FROM PV.Operation O
WHERE O.DomainId = @DomainId AND O.Id IN (SELECT Id FROM @Ids); ";
                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                    // The ids are sent as a table-valued parameter, so the IN clause reads them
                    // with a subquery and the ids are never concatenated into the SQL text.
                    command.Parameters.Add(SqlQueryService.CreateTableParameter("@Ids", operationIds));
                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Rows come back in the server's order, not the input order, so
                            // callers match them on Item1.
                            aspectIds.Add(Tuple.Create(reader.GetValue<Guid>("Id"), reader.GetValue<Guid>("AspectId")));
                        }
                    }
                    // The session is completed only if the BusinessResult still reports success
                    // after reading.
                    if (br.IsSuccess)
                        session.Complete();
                }
            }
            return aspectIds;
        }

        /// <summary>
        /// Get OperationKindsIds and their corresponding AspectIds.
        /// </summary>
        /// <param name="operationKindIds">List of operation kind ids to get the corresponding aspects for.</param>
        /// <returns>List of tuples such as Item1=OperationKindId, Item2=AspectId</returns>
        public static List<Tuple<int, Guid>> GetOperationKindAspectIds(IEnumerable<int> operationKindIds, Lanlavik.Data.ConnectBase connect, BusinessResult br)
        {
            // With empty input the empty list is returned without opening a session.
            List<Tuple<int, Guid>> aspectIds = new List<Tuple<int, Guid>>();
            if (!operationKindIds.Any())
                return aspectIds;
            using (DataAccessSession<SqlDataExceptionHandler<Object>> session = new DataAccessSession<SqlDataExceptionHandler<Object>>(connect, br))
            {
                // There is no domain filter. If a kind has several aspect rows, several tuples are
                // returned for it, and the ToDictionary call in AddAspects then throws on the
                // duplicate key.
                string query = @"
SELECT OKA.OperationKindId, OKA.AspectId
FROM PV.OperationKind_Aspect OKA
WHERE OKA.OperationKindId IN (SELECT Id FROM @Ids); ";
                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    // Unlike GetOperationAspectIds, this uses the int variant of the table
                    // parameter because kind ids are integers.
                    command.Parameters.Add(SqlQueryService.CreateIntTableParameter("@Ids", operationKindIds));
                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            aspectIds.Add(Tuple.Create(reader.GetValue<int>("OperationKindId"), reader.GetValue<Guid>("AspectId")));
                        }
                    }
                    if (br.IsSuccess)
                        session.Complete();
                }
            }
            return aspectIds;
        }
       
        /// <summary>
        /// Check operations 
        /// </summary>
        /// <param name="operations">operations to update</param>
        /// <param name="businessResult">result with all the informations regarding errors</param>
        public void CheckOperations(OperationCollection operations, BusinessResult businessResult)
        {
            // Null arguments fail here, before any query runs. Unicity is tested on names as
            // received, and forbidden characters are stripped only afterwards.
            ParameterHelper.CheckNullParameter(operations, "operations");
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");
            //Check name unicity
            CheckOperationUnicity(operations, businessResult);
            // Remove forbidden characters from operation names
            CheckForbiddenCharacters(operations);
        }

        /// <summary>
        /// Check if an operation is used in an action.
        /// </summary>
        /// <param name="operation">Operation to check</param>
        /// <param name="businessResult">BusinessResult for alerts when operation is used in an action</param>
        public void CheckOperationUsed(Common.List.Operation.Operation operation, out BusinessResult businessResult)
        {
            // The out result below is always a new BusinessResult, so violations already held by
            // the caller are not carried into it.
            ParameterHelper.CheckNullParameter(operation, "operation");
            string query;
            businessResult = new BusinessResult();

            using (Connect connect = new Connect())
            {
                // An operation with an empty or null Name skips the check, and the caller gets
                // back an empty result.
                if (operation != null && !string.IsNullOrEmpty(operation.Name))
                {
                    // Returns 1 when the operation is referenced by an equipment maintenance or by
                    // an action in the current domain, and 0 otherwise.
                    query = @"
IF EXISTS (SELECT OperationId FROM PV.EquipmentMaintenance WHERE OperationId = @OperationId AND DomainId = @DomainId) OR
   EXISTS (SELECT OperationId FROM PV.Action WHERE OperationId = @OperationId AND DomainId = @DomainId)
    SELECT 1
ELSE
    SELECT 0 ;";
                    using (SqlCommand command = connect.CreateSqlCommand(query))
                    {
                        connect.Open();
                        try
                        {
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@OperationId", operation.Id));
                            // Supplies the @DomainId that both EXISTS clauses read.
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            // The usage violation is attached to the OperationKindId property,
                            // with the operation name as the message argument.
                            if ((int)command.ExecuteScalar() > 0)
                                businessResult.EntitiesRef[operation].PropertiesRef["OperationKindId"].Violations.Add(
                                    BusinessErrorKindsPV.EntityRef.UsingError,
                                    BusinessViolationLevel.Critical,
                                    "Core.List.Operation.InputOperationForm.OperationUsed",
                                    new string[] {
                                    operation.Name}
                                    );
                            return;
                        }
                        catch (SqlException sex)
                        {
                            // The exception is first translated into violations on businessResult
                            // and then rethrown, so the caller gets both the exception and the
                            // details.
                            new SqlDataExceptionHandlerOperation().Analyze(sex, operation, businessResult);
                            throw;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Make a national operation name unique by adding The RnOperation Name at the end
        /// </summary>
        /// <param name="rnOperationId"></param>
        /// <returns></returns>
        public static string MakeUniqueOperationNameFromRnOperation(Guid rnOperationId)
        {
            // Both an empty Guid and a missing id are rejected before any query runs.
            if (GuidHelper.IsNullOrEmpty(rnOperationId))
                throw new ArgumentNullException("rnOperationId");
            var operationName = "";

            // The BusinessResult is created locally and is not returned, so the caller gets only
            // the name.
            using (var session = new DataAccessSession<SqlDataExceptionHandler<Object>>(new BusinessResult()))
            {
                // Finds the national operation's name N, joins current-domain operations whose
                // name starts with N, reads the text after N as an integer, sorts that number in
                // descending order and builds N plus the top number plus one. For example, N
                // "Semis" with domain names "Semis1" and "Semis2" gives "Semis3". When no domain
                // name matches, the sum is NULL and ISNULL returns N unchanged.
                string query =
                @"   SELECT TOP 1 ISNULL(OpRN.Name + CAST((TRY_CAST(SUBSTRING(OpDomain.Name,LEN(OpRN.Name)+1,LEN(OpDomain.Name)) AS INT) + 1) AS NVARCHAR),OpRN.Name)
                                    FROM PV.Operation OpRN
                                    LEFT JOIN PV.Operation OpDomain ON OpDomain.Name like ''+ OpRN.Name + '%' AND OpDomain.DomainId = @DomainId
                                    WHERE  OpRN.Id = @RNOperationId AND OpRN.DomainId = @NationalDomainId
                                    ORDER BY (TRY_CAST(SUBSTRING(OpDomain.Name,LEN(OpRN.Name)+1,LEN(OpDomain.Name)) AS INT)) DESC ;";

                using (var command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // The national operation is read from the domain given by
                    // CreateLanlavikDomainIdParameter, while the names that may clash are read
                    // from the current domain.
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@NationalDomainId"));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@RNOperationId",rnOperationId));

                    using (var dataReader = command.ExecuteReader())
                    {
                        // Only column 0 of the first row is read, which matches the TOP 1 in the
                        // query.
                        dataReader.Read();
                        operationName = dataReader.GetString(0);
                    }
                }
            }
            return operationName;
        }

        #endregion

        #region Private Method

        /// <summary>
        /// Check if operations haven't the same name in the same service
        /// </summary>
        /// <param name="operations"></param>
        /// <param name="businessResult"></param>
        public void CheckOperationUnicity(OperationCollection operations, BusinessResult businessResult)
        {
            Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(operations, "operations");
            // When no BusinessResult is given, a local one is used, and the violations found are
            // not visible to the caller.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            // Holds the first operation seen for each name. Later operations with the same name
            // get a unicity violation and are not checked against the database. Names are compared
            // here with exact, case-sensitive equality and are not trimmed.
            OperationCollection operationCollection = new OperationCollection();
            string query;
            foreach (var operation in operations)
            {
                if (operationCollection.Find(op => op.Name == operation.Name) == null)
                    operationCollection.Add(operation);
                else
                {
                    businessResult.EntitiesRef[operation].PropertiesRef["Name"].Violations.Add(
                            BusinessErrorKindsPV.FieldRef.Unicity,
                            BusinessViolationLevel.Critical,
                            "Core.List.Operation.Message.OperationUnicityError",
                            new string[] {
                                    operation.Name}
                    );
                }
            }
            // One connection serves every database check, and one query runs for each distinct
            // name in the batch.
            using (Connect connect = new Connect())
            {
                // check if a operation with the same name already exists in database
                foreach (var operation in operationCollection)
                {
                    if (operation != null && !string.IsNullOrEmpty(operation.Name))
                    {
                        // The operation's own Id is excluded, so an update that keeps the same
                        // name does not collide with its own stored row.
                        query = @"IF EXISTS (SELECT Id
                                            FROM PV.Operation
                                            WHERE Name = @Name
                                            AND DomainId = @DomainId
                                            AND Id <> @OperationId)
                                    SELECT 1
                                ELSE
                                    SELECT 0;";

                        using (SqlCommand command = connect.CreateSqlCommand(query))
                        {
                            connect.Open();
                            try
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@OperationId", operation.Id));
                                // The name is trimmed only for this database comparison, not for
                                // the in-batch check above.
                                command.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", operation.Name.Trim(), false));
                                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                if ((int)command.ExecuteScalar() > 0)
                                    businessResult.EntitiesRef[operation].PropertiesRef["Name"].Violations.Add(
                                        BusinessErrorKindsPV.FieldRef.Unicity,
                                        BusinessViolationLevel.Critical,
                                        "Core.List.Operation.Message.OperationUnicityError",
                                        new string[] {
                                    operation.Name}
                                 );
                            }
                            catch (SqlException sex)
                            {
                                new SqlDataExceptionHandlerOperation().Analyze(sex, operation, businessResult);
                                throw;
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when the stored IsHarvestVisible differs from the incoming value. For
        /// example, stored 1 and incoming 0 give true. If a SqlException occurs, it is analyzed
        /// into businessResult and the method returns true, as if the value had changed.
        /// </summary>
        public bool CheckOperationIsHarvestVisible(Lanlavik.PV.Common.List.Operation.Operation operation, BusinessResult businessResult)
        {
            string query = string.Empty;
            SqlCommand command;
            SqlDataReader reader;
            // The value 2 means that no row was read. An operation not yet stored in the domain
            // keeps 2, and the method returns false.
            short smallValue = 2;

            ParameterHelper.CheckNullParameter(operation, "operation");
            if (businessResult == null)
                businessResult = new BusinessResult();
        
            using (Connect connect = new Connect())
            {
                connect.Open();
                //Checking if IsHarvestVisible changed
                query = @"SELECT
                                            PV.Operation.IsHarvestVisible
                                        FROM
                                            PV.Operation
                                        WHERE
                                            PV.Operation.Id = @OperationId
                                            AND PV.Operation.DomainId = @DomainId;";

                try
                {
                    using (command = connect.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@OperationId", operation.Id));
                        using (reader = command.ExecuteReader())
                        {
                            // If several rows were returned, the last one read would decide the
                            // result.
                            while (reader.Read())
                            {
                                smallValue = SqlQueryService.GetSmallIntFromDataReader(reader, "IsHarvestVisible");
                            }
                        }
                    }
                }
                catch (SqlException sex)
                {
                    new SqlDataExceptionHandlerOperation().Analyze(sex, businessResult);
                    return true;
                }
            }

            // The change test is only made when a stored row was found.
            if (smallValue != 2)
                if (smallValue != operation.IsHarvestVisible)
                    return true;
            return false;
        }


        /// <summary>
        /// check if the action type changed
        /// </summary>
        /// <param name="operation">opertation to check</param>
        /// <param name="businessResult">businessresult</param>
        /// <returns>is true if the type changed</returns>
        public bool CheckOperationKindIdChanged(Lanlavik.PV.Common.List.Operation.Operation operation, BusinessResult businessResult)
        {
            // Returns true when the stored OperationKindId differs from the incoming one. A
            // SqlException is also reported as a change.
            string query = string.Empty;
            SqlCommand command;
            SqlDataReader reader;
            // Zero is the default when no row is read, so an operation that is not yet stored,
            // such as one with kind 5, compares 0 with 5 and returns true. This differs from the
            // IsHarvestVisible check, which uses a sentinel and returns false in that case.
            int value = 0;

            ParameterHelper.CheckNullParameter(operation, "operation");
            if (businessResult == null)
                businessResult = new BusinessResult();

            using (Connect connect = new Connect())
            {
                connect.Open();
                //Checking if OperationKindId changed
                query = @"SELECT
                                            PV.Operation.OperationKindId
                                        FROM
                                            PV.Operation
                                        WHERE
                                            PV.Operation.Id = @OperationId
                                            AND PV.Operation.DomainId = @DomainId;";

                try
                {
                    using (command = connect.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@OperationId", operation.Id));
                        using (reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                value = SqlQueryService.GetIntFromDataReader(reader, "OperationKindId");
                            }
                        }
                    }
                }
                catch (SqlException sex)
                {
                    new SqlDataExceptionHandlerOperation().Analyze(sex, businessResult);
                    return true;
                }
            }

            // A stored kind equal to the incoming kind is the only case that returns false, apart
            // from the no-row case where the incoming kind is also 0.
            if (value != operation.OperationKindId) 
                    return true;
            return false;
        }

        /// <summary>
        /// Returns true when the stored IsVisible differs from the incoming one. A SqlException is
        /// reported as a change after being analyzed into businessResult.
        /// </summary>
        public bool CheckOperationIsVisibleChanged(Lanlavik.PV.Common.List.Operation.Operation operation, BusinessResult businessResult)
        {
            string query = string.Empty;
            SqlCommand command;
            SqlDataReader reader;
            // Null means that no row was read, and then the method returns false, as the
            // IsHarvestVisible check does with its sentinel.
            short? smallValue = null;

            ParameterHelper.CheckNullParameter(operation, "operation");
            if (businessResult == null)
                businessResult = new BusinessResult();

            using (Connect connect = new Connect())
            {
                connect.Open();
                query = @"SELECT
                                            PV.Operation.IsVisible
                                        FROM
                                            PV.Operation
                                        WHERE
                                            PV.Operation.Id = @OperationId
                                            AND PV.Operation.DomainId = @DomainId;";

                try
                {
                    using (command = connect.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@OperationId", operation.Id));
                        using (reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                smallValue = SqlQueryService.GetSmallIntFromDataReader(reader, "IsVisible");
                            }
                        }
                    }
                }
                catch (SqlException sex)
                {
                    new SqlDataExceptionHandlerOperation().Analyze(sex, businessResult);
                    return true;
                }
            }

            if (smallValue != null)
                if (smallValue != operation.IsVisible)
                    return true;
            return false;
        }

        public static Dictionary<Guid, OperationSupportKindInfo> GetCurrentAndStoredOperationSupportKinds(IEnumerable<Common.List.Operation.Operation> operations, BusinessResult br)
        {
            // A null argument fails, an empty sequence throws ArgumentException and br must not be
            // null. These checks come before any database work.
            ParameterHelper.CheckNullParameter(operations, "operations");
            if (!operations.Any())
                throw new ArgumentException("operations should not be empty !");
            ParameterHelper.CheckNullParameter(br, "br");
            // Every operation gets a default entry before any query, so even an early return has
            // one entry per id. A duplicate Id among the operations makes ToDictionary throw.
            var operationSupportKinds = operations.ToDictionary(op => op.Id, op => new OperationSupportKindInfo());
            // An already failed br stops the work here, and the default entries are returned.
            if (!br.IsSuccess)
                return operationSupportKinds;

            //retrieve current operation kinds
            var currentOperationKinds = operations.ToDictionary(op => op.Id, op => op.OperationKindId);

            // No connection is passed, and the session's Connection is cast with as, which gives
            // null if it is not a Lanlavik.Progiciel.Data.Connect.
            using (DataAccessSession<SqlDataExceptionHandler<Object>> session = new DataAccessSession<SqlDataExceptionHandler<Object>>(null, br))
            {
                //retrieve operation kinds
                var operationKindResult = OperationKindDalService.LoadOperationKinds(new OperationKindFilter(), session.Connection as Lanlavik.Progiciel.Data.Connect);
                // Messages from loading the operation kinds are merged into br, so a failed load
                // ends the method with the default entries.
                br.Merge(operationKindResult);
                if (!br.IsSuccess)
                    return operationSupportKinds;
                // All operation kinds are loaded with an empty filter and indexed by Id, so that a
                // SupportKindId can be found for any current kind.
                var operationKinds = operationKindResult.Value.ToDictionary(opK => opK.Id, opK => opK);

                //retrieve stored operation support kinds
                var storedOperationKinds = OperationDalService.GetSupportKinds(operations.Select(op => op.Id), session.Connection, br);
                if (!br.IsSuccess)
                    return operationSupportKinds;

                // The stored support kinds come from the GetSupportKinds result. An operation id
                // missing from it, or a current kind id missing from the loaded kinds, makes the
                // indexer throw KeyNotFoundException.
                foreach (var operationId in operations.Select(op => op.Id))
                {
                    // A kind id of 0 means that no kind is set, so Current becomes None. Otherwise
                    // the kind's SupportKindId is cast to SupportKinds. For example, a kind whose
                    // SupportKindId matches Equipment gives Current = Equipment.
                    if (currentOperationKinds[operationId] == 0)
                        operationSupportKinds[operationId].Current = SupportKinds.None;
                    else
                        operationSupportKinds[operationId].Current = (SupportKinds)operationKinds[currentOperationKinds[operationId]].SupportKindId;
                    operationSupportKinds[operationId].Stored = storedOperationKinds[operationId];
                }
                // The session is completed only when every step left br successful.
                if (br.IsSuccess)
                    session.Complete();
            }
            return operationSupportKinds;

        }
        
        /// <summary>
        /// Will check return a warning if support kinds is plot and equipment should be set
        /// </summary>
        /// <param name="operations"></param>
        /// <param name="br"></param>
        public static void CheckOperationSupportKindPlotAndEquipmentConsistency(IEnumerable<Common.List.Operation.Operation> operations, BusinessResult br)
        {
            // These checks are repeated inside GetCurrentAndStoredOperationSupportKinds, so the
            // same rules hold whichever method is called first.
            ParameterHelper.CheckNullParameter(operations, "operations");
            if (!operations.Any())
                throw new ArgumentException("operations should not be empty !");
            ParameterHelper.CheckNullParameter(br, "br");
            if (!br.IsSuccess)
                return;
            // Gives, for each operation id, the support kind of the incoming kind and the support
            // kind stored in the database. A failure while loading stops the method without adding
            // any consistency errors.
            var operationSupportKinds = GetCurrentAndStoredOperationSupportKinds(operations, br);
            if (!br.IsSuccess)
                return;
            foreach (var operation in operations)
            {
                // Only a move from stored Plot to current Equipment raises an error; every other
                // combination passes.
                if (operationSupportKinds[operation.Id].Current == SupportKinds.Equipment
                    && operationSupportKinds[operation.Id].Stored == SupportKinds.Plot)
                    br.AddError(() => operation.OperationKindId, BusinessErrorKindsPV.FieldRef.Consistency, "Core.List.Operation.Message.OperationSupportKindFromPlotToEquipmentError");
            }
        }
       
        /// <summary>
        /// Remove forbidden characters in operation name
        /// </summary>
        /// <param name="operations"></param>
        private static void CheckForbiddenCharacters(OperationCollection operations)
        {

            // Rewrites each Name in place instead of reporting anything, so the operations passed
            // in are modified.
            foreach (var op in operations)
            {
                op.Name = CommonRule.RemoveForbiddenCharacters(op.Name);
            }
        }
        

        /// <summary>
        /// Check if NationalId has changed to access AGROSYST
        /// </summary>
        /// <param name="operation"></param>
        public static bool CheckNationalIdTratamientosEnSemillasChanged(Common.List.Operation.Operation operation, BusinessResult br)
        {
            // Stays Guid.Empty when no stored row is found, and then the final test returns false.
            Guid nationalId = Guid.Empty;
            using (Connect connect = new Connect())
            {
                // Reads the computed right for function "303". When its RightType is None, the
                // method returns false without querying the operation.
                var vrfFunctionAgrosyst = ComputeRightDalService.GetFunctions(connect, br, false).GetFunction("303");

                if (vrfFunctionAgrosyst.RightType == RightType.None)
                    return false;
                // The session is completed only when br is still successful after the read.
                using (DataAccessSession<SqlDataExceptionHandlerOperation> session = new DataAccessSession<SqlDataExceptionHandlerOperation>(connect, br))
                {
                    string query = @"SELECT NationalId
FROM PV.Operation
WHERE Id = @OperationId
AND Domainid = @DomainId;";

                    using (Lanlavik.Data.SqlClient.DataAccessCommand command = session.CreateSqlCommand(query))
                    {
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@OperationId", operation.Id));
                        using (Lanlavik.Data.SqlClient.DataAccessReaderResult drdatas = command.ExecuteReader())
                        {
                            while (drdatas.Read())
                            {
                                nationalId = drdatas.GetGuidValue("NationalId");
                            }
                        }
                    }
                    if (br.IsSuccess)
                        session.Complete();
                }
            }
            // Returns true only when the stored NationalId equals this fixed Guid and the incoming
            // NationalId differs from it. For example, a stored fixed id with an incoming id of
            // another operation gives true, while any other stored id gives false.
            if (GuidHelper.IsEqual(nationalId, new Guid("1DAB3263-B6D0-4B3C-BDBD-3377E9AFFA97")) && !GuidHelper.IsEqual(nationalId, operation.NationalId))
                return true;
            return false;
        }

        /// <summary>
        /// Add an error if operation is used
        /// </summary>
        /// <param name="operation"></param>
        public static void CheckTratamientosEnSemillasIsNotUsed(Lanlavik.PV.Common.List.Operation.Operation operation, BusinessResult br)
        {
            // Adds a critical violation on NationalId when the operation is used by an action of
            // the current domain in the Prise status.
            using (Connect connect = new Connect())
            {
                using (DataAccessSession<SqlDataExceptionHandlerOperation> session = new DataAccessSession<SqlDataExceptionHandlerOperation>(connect, br))
                {
                    // Returns 1 when at least one such action exists and 0 otherwise. Actions in
                    // any other status are ignored.
                    string query = @"IF EXISTS(SELECT OperationId
                                                FROM PV.Action
                                                WHERE OperationId = @OperationId
                                                AND Domainid = @DomainId
                                                AND ActionStatusId = @ActionStatusId)
                                            SELECT 1
                                        ELSE
                                            SELECT 0;";

                    using (Lanlavik.Data.SqlClient.DataAccessCommand command = session.CreateSqlCommand(query))
                    {
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@OperationId", operation.Id));
                        // The status id comes from the data value of ActionStatuses.Prise, which
                        // is parsed as an int. A non-numeric value would make int.Parse throw
                        // FormatException.
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", int.Parse(EnumHelper.GetDataValue(ActionStatuses.Prise))));
                        // Only a result of exactly 1 adds the violation.
                        if (command.ExecuteScalar().CommandResultAsInt == 1)
                            br.EntitiesRef[operation].PropertiesRef["NationalId"].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError,BusinessViolationLevel.Critical,"Core.List.Operation.InputOperationForm.NationalOperationUsed");
                    }
                    // The session is completed only when br still reports success, including after
                    // this violation has been added.
                    if (br.IsSuccess)
                        session.Complete();
                }
            }
        }
        #endregion
    }
  
}
