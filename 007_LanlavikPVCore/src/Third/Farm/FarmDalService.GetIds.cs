/*
 * Looks up farm-related identifiers and names with parameterized SQL, always filtered on the
 * current domain through the @DomainId parameter built by SqlQueryService. Most methods take a
 * ConnectBase and open a DataAccessSession bound to a BusinessResult. They read rows into the
 * result's Value and call session.Complete only while the result still reports success. Lists of
 * ids or SIRETs go to the server as table-valued parameters and are matched with IN or a join.
 * GetFarmFarmerIds and GetFarmFarmLaborIds instead open their own Progiciel.Data.Connect inside a
 * new TransactionScope and return plain lists, while GetAspectIds runs on a connection obtained
 * from DalHelper.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Rules;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.Farm;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;

namespace Lanlavik.PV.Core.Third.Farm
{
    /// <summary>
    /// Métier d'accès aux données de la gestion des exploitations
    /// </summary>
    public partial class FarmDalService : ThirdDalService, IFarmDataAccess
    {
        /// <summary>
        /// Obtient les identifiants des exploitations correspondant à une liste de SIRETs
        /// </summary>
        /// <param name="connect">la connexion à la base de donnée</param>
        public static BusinessResult<Dictionary<string, Guid>> GetFarmIds(List<string> siretsToCheck, ConnectBase connect)
        {
            // The result object is handed to the session below, so the session and this method
            // share it, and its IsSuccess decides at the end whether the session is completed.
            BusinessResult<Dictionary<string, Guid>> br = new BusinessResult<Dictionary<string, Guid>>();

            using (DataAccessSession<SqlDataExceptionHandlerFarm> session = new DataAccessSession<SqlDataExceptionHandlerFarm>(connect, br))
            {
                // Farms are tied to their Third row on both Id and DomainId, and the SIRET is read
                // from NationalIdentification. A SIRET with no matching farm simply produces no
                // row.
                string select = @"SELECT F.FarmId, T.NationalIdentification 
                                FROM PV.Farm F
                                JOIN PV.Third T ON (T.Id = F.FarmId AND T.DomainId = F.DomainId)
                                WHERE T.NationalIdentification IN (SELECT Code FROM @Sirets)
                                AND	F.DomainId = @DomainId";

                using (DataAccessCommand cmd = session.CreateSqlCommand(select))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // The SIRETs travel as one table parameter; because matching uses IN, a SIRET
                    // repeated in siretsToCheck still yields one row per matching farm, not one
                    // per copy.
                    cmd.Parameters.Add(SqlQueryService.CreateStringTableParameter("@Sirets", siretsToCheck));

                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        // Value is created only after the reader opens. Dictionary.Add throws if
                        // two farms come back with the same NationalIdentification, so callers get
                        // at most one farm id per SIRET.
                        br.Value = new Dictionary<string, Guid>();
                        while (reader.Read())
                        {
                            br.Value.Add(reader.GetStringValue("NationalIdentification"), reader.GetGuidValue("FarmId"));
                        }
                    }
                }
                // Completing the session only on success leaves a failed read uncommitted instead
                // of finalizing it.
                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }
            return br;
        }

        /// <summary>
        /// Obtient les identifiants des exploitations demandées, regroupés selon le nom de leur groupe d'exploitations
        /// </summary>
        /// <param name="connect">la connexion à la base de donnée</param>
        public static BusinessResult<List<Guid>> GetFarmIdsSortedByFarmGroupName(List<Guid> farmIds, ConnectBase connect)
        {
            BusinessResult<List<Guid>> br = new BusinessResult<List<Guid>>();

            using (DataAccessSession<SqlDataExceptionHandlerFarm> session = new DataAccessSession<SqlDataExceptionHandlerFarm>(connect, br))
            {
                // GROUP BY on T.Name and F.FarmId removes duplicate rows, and ORDER BY T.Name
                // sorts farms by group name. For example, farms in groups "B" and "A" come back
                // with A's farms first, while the order among farms of the same group is not
                // fixed.
                string select = @"SELECT F.FarmId 
                                FROM PV.Farm F
                                JOIN PV.FarmGroup T ON (T.Id = F.FarmGroupId AND T.DomainId = F.DomainId)
                                WHERE F.FarmId IN (SELECT Id FROM @Ids)
                                AND	F.DomainId = @DomainId Group By T.Name, F.FarmId ORDER BY T.Name";

                using (DataAccessCommand cmd = session.CreateSqlCommand(select))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // Ids not found in PV.Farm for this domain, or whose FarmGroupId matches no
                    // group, are dropped, so the returned list can be shorter than farmIds.
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", farmIds));

                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        // The list keeps the row order of the query, which is the only ordering
                        // guarantee this method offers.
                        br.Value = new List<Guid>();
                        while (reader.Read())
                        {
                            br.Value.Add(reader.GetGuidValue("FarmId"));
                        }
                    }
                }
                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }
            return br;
        }

        /// <summary>
        /// Obtient les SIRETs correspondant à une liste d'identifiants d'exploitations
        /// </summary>
        /// <param name="farmIds">la liste des id des exploitations</param>
        /// <param name="connect">la connexion à la base de donnée</param>
        public BusinessResult<Dictionary<Guid, string>> GetFarmSirets(List<Guid> farmIds, ConnectBase connect)
        {
            // Unlike the other list lookups in this class, a null farmIds is rejected here before
            // any session is opened.
            ParameterHelper.CheckNullParameter(farmIds, "farmIds");

            BusinessResult<Dictionary<Guid, string>> br = new BusinessResult<Dictionary<Guid, string>>();

            using (DataAccessSession<SqlDataExceptionHandlerFarm> session = new DataAccessSession<SqlDataExceptionHandlerFarm>(connect, br))
            {
                // This is the reverse of GetFarmIds: the same Farm–Third join, but keyed by farm
                // id and returning the SIRET.
                string select = @"SELECT F.FarmId, T.NationalIdentification 
                                 FROM PV.Farm F
                                 INNER JOIN PV.Third T ON (T.Id = F.FarmId AND T.DomainId = F.DomainId)
                                 WHERE F.DomainId = @DomainId AND F.FarmId IN (SELECT Id FROM @FarmIds) ;";


                using (DataAccessCommand cmd = session.CreateSqlCommand(select))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farmIds));

                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        br.Value = new Dictionary<Guid, string>();
                        while (reader.Read())
                        {
                            // A farm without a matching Third row is absent from the dictionary
                            // rather than mapped to null.
                            br.Value.Add(reader.GetGuidValue("FarmId"), reader.GetStringValue("NationalIdentification"));
                        }
                    }
                }

                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }


            return br;
        }

        /// <summary>
        /// Renvoie les id des employés liés à une exploitation
        /// </summary>
        /// <param name="farmId">id de l'exploitation concernée</param>
        /// <returns>ensemble des id des employés de l'exploitation</returns>
        public static List<Guid> GetFarmFarmerIds(Guid farmId)
        {
            ParameterHelper.CheckNullParameter(farmId, "farmId");

            List<Guid> farmLaborIds = new List<Guid>();

            // RequiresNew makes this read run in its own transaction, separate from any ambient
            // one the caller may hold.
            using (TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                // This connection is created and owned here, so it is closed when the using block
                // ends, independently of any connection the caller has.
                using (var conn = new Progiciel.Data.Connect())
                {
                    conn.Open();

                    // The rows come from the link table between farms and labor, so only ids
                    // linked to the farm in this domain are returned. An unknown farmId yields an
                    // empty list.
                    string query = string.Concat(@" SELECT FarmLaborId
                                        FROM PV.Farm_FarmLabor
                                        WHERE PV.Farm_FarmLabor.FarmId = @FarmId
                                        AND PV.Farm_FarmLabor.DomainId = @DomainId;");
                    using (var cmd = conn.CreateSqlCommand(query))
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                        using (var dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                // Each FarmLaborId is read by column name through SqlQueryService
                                // and appended in reader order, without removing duplicates.
                                Guid id = SqlQueryService.GetGuidFromDataReader(dr, "FarmLaborId");
                                farmLaborIds.Add(id);
                            }
                        }
                    }
                }
            }
            return farmLaborIds;
        }

        /// <summary>
        /// Renvoie les id des employés administratifs liés à un groupe d'exploitations
        /// </summary>
        /// <param name="farmGroupId">id du groupe d'exploitations concerné</param>
        /// <returns>ensemble des id des employés administratifs du groupe d'exploitations</returns>
        private static List<Guid> GetFarmFarmLaborIds(Guid farmGroupId)
        {
            ParameterHelper.CheckNullParameter(farmGroupId, "farmGroupId");

            List<Guid> farmLaborIds = new List<Guid>();

            // As in GetFarmFarmerIds, the query runs in a new transaction on a connection opened
            // and disposed inside this method.
            using (TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Progiciel.Data.Connect connect = new Progiciel.Data.Connect())
                {
                    connect.Open();

                    // Rows are filtered on the group, on FarmLaborKindId equal to 1 and on the
                    // domain. A group with no such rows gives an empty list, not null.
                    string query = @" SELECT FarmLaborId
                                        FROM PV.FarmLabor
                                        WHERE PV.FarmLabor.FarmGroupId = @FarmGroupId
                                        AND PV.FarmLabor.FarmLaborKindId=1
                                        AND PV.FarmLabor.DomainId = @DomainId;";
                    using (SqlCommand cmd = connect.CreateSqlCommand(query))
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", farmGroupId));
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                        using (SqlDataReader dataReader = cmd.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                Guid id = SqlQueryService.GetGuidFromDataReader(dataReader, "FarmLaborId");
                                farmLaborIds.Add(id);
                            }
                        }
                    }
                }
            }
            return farmLaborIds;
        }

        /// <summary>
        /// Obtient la liste des identifiants des aspects correspondant à une liste d'identifiants d'exploitations
        /// </summary>
        /// <param name="connect">la connexion à la base de donnée</param>
        /// <param name="farmIds">la liste des id des exploitations</param>
        private List<Guid> GetAspectIds(List<Guid> farmIds, Progiciel.Data.Connect connect)
        {
            // The table parameter name @farmIds must match the name used when the parameter is
            // added below.
            string select = @"SELECT PV.Farm.AspectId FROM PV.Farm
                                    WHERE PV.Farm.FarmId IN (SELECT Id FROM @farmIds)
                                                    AND DomainId = @DomainId;";

            List<Guid> listAspects;

            // The connection comes from DalHelper, based on the caller's connect. The finally
            // block passes both back to DalHelper.DisposeConnectLocal, so the release runs even if
            // the command throws.
            Progiciel.Data.Connect cnx = DalHelper.GetConnectLocal(connect);
            try
            {
                using (SqlCommand cmd = cnx.CreateSqlCommand(select))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@farmIds", farmIds));
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        // The list is created only once the reader opens. If ExecuteReader throws,
                        // the exception leaves the method after the finally block runs, so the
                        // filter below is not reached.
                        listAspects = new List<Guid>();
                        while (reader.Read())
                        {
                            listAspects.Add(SqlQueryService.GetGuidFromDataReader(reader, "AspectId"));
                        }
                    }
                }
            }
            finally
            {
                DalHelper.DisposeConnectLocal(cnx, connect);
            }

            // Farms whose AspectId is null or empty are dropped, and duplicates are kept when
            // farms share an aspect. The result has no link back to which farm each aspect came
            // from and may be shorter than farmIds.
            return listAspects.Where(guid => !GuidHelper.IsNullOrEmpty(guid)).ToList();
        }


        #region [Fonctions libres]

        /// <summary>
        /// Obtient la liste des identifiants des sociétés correspondant à une liste d'identifiants d'exploitations
        /// </summary>
        /// <param name="connect">la connexion à la base de donnée</param>
        /// <param name="farmIds">la liste des id des exploitations</param>
        public static BusinessResult<Dictionary<Guid, Guid?>> GetCompanyIds(IEnumerable<Guid> farmIds, ConnectBase connect)
        {
            BusinessResult<Dictionary<Guid, Guid?>> br = new BusinessResult<Dictionary<Guid, Guid?>>();

            using (DataAccessSession<SqlDataExceptionHandlerFarm> session = new DataAccessSession<SqlDataExceptionHandlerFarm>(connect, br))
            {
                // The join with @FarmIds plays the role of the IN filter used elsewhere. Columns
                // are selected in the order FarmId then CompanyId, which the ordinal reads below
                // depend on.
                string select = @"  SELECT F.FarmId, FG.CompanyId 
                                FROM PV.Farm F 
                                INNER JOIN PV.FarmGroup FG ON F.FarmGroupId = FG.Id AND F.DomainId = FG.DomainId
                                INNER JOIN @FarmIds FIds ON F.FarmId = FIds.Id 
                                WHERE F.DomainId = @DomainId;";

                using (DataAccessCommand cmd = session.CreateSqlCommand(select))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farmIds));


                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        // Every requested id is first mapped to null, so ids with no farm or no
                        // matching group still appear in the result. For example, input {A, B}
                        // where only A joins a group gives {A: its CompanyId, B: null}.
                        br.Value = new Dictionary<Guid, Guid?>();
                        // farmIds is enumerated a second time here, after being used for the table
                        // parameter. A repeated id in the input makes Dictionary.Add throw.
                        foreach (Guid farmId in farmIds)
                        {
                            br.Value.Add(farmId, null);
                        }
                        while (reader.Read())
                        {
                            // The indexer overwrites the null placeholder set above. Column 0 is
                            // FarmId and column 1 is CompanyId, following the SELECT order.
                            br.Value[reader.GetGuid(0)] = reader.GetGuid(1);
                        }
                    }
                }
                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }
            return br;
        }


        #endregion
        /// <summary>
        /// Returns the ids of the domain's farm groups of one OrganismClientKinds value whose
        /// CustomerId is null or differs from the chosen customer id.
        /// </summary>
        public static BusinessResult<List<Guid>> GetFarmGroupFromFarmGroupId(string mobileOnlyOADCustomerId, string mobileOnlyCustomerId, ConnectBase connect)
        {
            BusinessResult<List<Guid>> br = new BusinessResult<List<Guid>>();

            // The query text is built by concatenation, with CRLF and spaces embedded for layout.
            // Only the Id column is read back.
            string businessQuery = "   SELECT Id" +
                                    "\r\n                                    FROM PV.FarmGroup fg" +
                                    "\r\n                                    WHERE (fg.CustomerId <> @newCustomerId or fg.CustomerId is null)" +
                                    "\r\n                                          AND fg.OrganismClientKindId = @organismClientKindId " +
                                    "\r\n                                          AND fg.domainId = @DomainId";

            using (DataAccessSession<SqlDataExceptionHandler<FarmGroup>> session = new DataAccessSession<SqlDataExceptionHandler<FarmGroup>>(connect, br))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(businessQuery))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                    // The OAD id wins whenever it is non-empty. For example, OAD "" with mobile
                    // "X" binds "X", while OAD "Y" binds "Y" whatever the mobile id is.
                    cmd.Parameters.Add(string.IsNullOrEmpty(mobileOnlyOADCustomerId) ? SqlQueryService.CreateStringParameter("@newCustomerId", mobileOnlyCustomerId, false) :
                                                                                        SqlQueryService.CreateStringParameter("@newCustomerId", mobileOnlyOADCustomerId, false));
                    // The kind depends on whether mobileOnlyCustomerId is null, not on which id
                    // fed @newCustomerId, so an empty but non-null mobile id still selects
                    // OrganismClientKinds.Mobile.
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@organismClientKindId", mobileOnlyCustomerId != null ? (int)OrganismClientKinds.Mobile : (int)OrganismClientKinds.OAD));

                    DataAccessReaderResult reader = cmd.ExecuteReader();
                    // Rows are read and Value is created only if executing the command left the
                    // result successful. Otherwise Value stays unset.
                    if (br.IsSuccess)
                    {
                        br.Value = new List<Guid>();
                        while (reader.Read())
                        {
                            br.Value.Add(reader.GetGuidValue("Id"));
                        }
                        reader.Close();
                    }
                }
                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return br;
        }

        /// <summary>
        /// Reads the Name of the Third row with this id in the current domain. Errors are recorded
        /// on the caller's br, while the name itself is the return value.
        /// </summary>
        public static string GetName(Guid id, ConnectBase conn, BusinessResult br)
        {
            // An unknown id leaves the empty string as the result.
            string result = string.Empty;
            const string businessQuery = @"
SELECT Name 
FROM PV.Third 
WHERE DomainId = @DomainId AND Id = @Id;
";
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(conn, br))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(businessQuery))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", id));
                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        // Each row read overwrites result, so if several rows matched, the last
                        // one read would be returned.
                        while (reader.Read())
                        {
                            result = SqlQueryService.GetStringFromDataReader(reader, "Name");
                        }
                    }
                    // Here Complete is called inside the command's using block, before the command
                    // is disposed, unlike the other methods that complete after it.
                    if (br.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Obtient la collection d'identifiants des exploitations correspondant à la collection d'identifiants des groupes d'exploitation.
        /// </summary>
        public static BusinessResult<List<Guid>> LoadFarmIdsFromFarmGroupIds(IEnumerable<Guid> farmGroupIds, ConnectBase connect)
        {
            // A null collection is rejected before the result or session is created.
            ParameterHelper.CheckNullParameter(farmGroupIds, "farmGroupIds");

            // Value is set before the session opens, so the caller gets an empty list rather than
            // null when no group matches or the read stops early.
            BusinessResult<List<Guid>> br = new BusinessResult<List<Guid>> { Value = new List<Guid>() };

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            {
                // Each PV.Farm row passes the IN filter at most once, so repeated group ids in
                // farmGroupIds do not duplicate farm ids in the result.
                string select = @"   SELECT F.FarmId AS FarmId
                                    FROM PV.Farm F
                                    WHERE F.DomainId = @DomainId
                                    AND F.FarmGroupId IN (SELECT Id FROM @FarmGroupIds);";

                using (DataAccessCommand cmd = session.CreateSqlCommand(select))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", farmGroupIds));
                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Guid farmId = reader.GetGuidValue("FarmId");
                            // Farm ids are appended in reader order with no sorting. Farms of all
                            // requested groups are mixed in a single list.
                            br.Value.Add(farmId);
                        }
                    }
                }

                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return br;
        }
    }
}
