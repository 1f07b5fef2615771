/*
 * Checks Target rules against the database. CheckTargets runs the name uniqueness check for each
 * target into one shared BusinessResult, and CheckTargetUnicity opens its own connection and adds
 * a fatal Unicity violation on Name when another target in the domain already uses that name.
 * CheckNationalTargetDesassociated tells whether a target whose NationalId is now empty still has
 * a NationalId stored; it runs inside a transaction scope on a local connection derived from the
 * caller's. SQL errors are turned into violations by SqlDataExceptionHandlerTarget.
 */
namespace Lanlavik.PV.Core.List.Target;

using Lanlavik.Data;
using System.Data.Common;
using Microsoft.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Common.List.Target;
using Lanlavik.PV.Common.Sync;

public class TargetRuleService
{
    public BusinessResult CheckTargets(TargetCollection targets)
    {
        ParameterHelper.CheckNullParameter(targets, nameof(targets));

        // Création du BusinessResult pour la collection
        BusinessResult businessResult = new BusinessResult();
        
        foreach (Target target in targets)
        {
            // Every target reports into the same result, so violations build up across the
            // collection. Only stored rows are queried, so two unsaved targets in this collection
            // that share a name are not compared with each other.
            CheckTargetUnicity(target, businessResult);
        }

        // Retour du BusinessResult
        return businessResult;
    }

    #region Unicity Check

    public void CheckTargetUnicity(Target target, BusinessResult businessResult)
    {
        ParameterHelper.CheckNullParameter(target, nameof(target));

        // Création du BusinessResult si nécessaire
        if (businessResult == null)
        {
            businessResult = new BusinessResult();
        }

        // Uses a new connection of its own instead of a caller's connection, and disposes it when
        // the check ends.
        using (Lanlavik.Progiciel.Data.Connect connect = new Lanlavik.Progiciel.Data.Connect())
        {
            try
            {
                connect.Open();
                // Returns 1 when another row in the same domain has this name with a different Id.
                // Excluding the target's own Id lets a saved target keep its name: updating target
                // A, still named "X", matches only A's row and so returns 0.
                using (SqlCommand cmd = connect.CreateSqlCommand("IF EXISTS (SELECT PV.Target.Name\r\n" +
                                                                                        "                                                                                        FROM PV.Target\r\n" +
                                                                                        "                                                                                        WHERE PV.Target.Name = @Name\r\n" +
                                                                                        "                                                                                        AND PV.Target.DomainId = @DomainId\r\n" +
                                                                                        "                                                                                        AND PV.Target.Id <> @Id)\r\n" +
                                                                                        "                                                                                    SELECT 1\r\n" +
                                                                                        "                                                                                ELSE\r\n" +
                                                                                        "                                                                                    SELECT 0;"))
                {
                    // Parameters are cleared before the three values are added, so the command
                    // starts with none but these.
                    cmd.Parameters.Clear();

                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", target.Id));
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", target.Name, false));


                    // Exécution de la requête
                    if ((int)cmd.ExecuteScalar() > 0)
                    {
                        string[] businessViolationMessageParameters = new string[] { target.Name }
                        ;
                        // The violation is tied to this target's Name property at the Fatal level,
                        // and the message receives the duplicated name as its parameter.
                        businessResult.EntitiesRef[target].PropertiesRef[nameof(target.Name)].Violations.Add(Lanlavik.Data.BusinessErrorKindsPV.EntityRef.Unicity,
                                                                                                            BusinessViolationLevel.Fatal,
                                                                                                            "Core.List.Target.Message.TargetNameUnicity",
                                                                                                            businessViolationMessageParameters);
                    }

                }
            }
            catch (SqlException sqlexception)
            {
                // Lancement de l'exception liée à l'accès aux données
                SqlDataExceptionHandlerTarget sqlDataExceptionHandlerTarget = new SqlDataExceptionHandlerTarget();

                // The SqlException is not rethrown here; it is only recorded in businessResult, so
                // callers see it as a violation.
                sqlDataExceptionHandlerTarget.Analyze(sqlexception, target, businessResult);
            }
        }
    }

    #endregion Unicity Check

    #region Desassociate National Target

    /// <summary>
    /// Returns true only when the target object has an empty NationalId while its stored row still
    /// has one, meaning the link to a national target is being removed. If NationalId is set, no
    /// query runs and the result is false.
    /// </summary>
    public bool CheckNationalTargetDesassociated(Target target, Lanlavik.Progiciel.Data.Connect connect, BusinessResult businessResult)
    {
        // Vérification des paramètres des méthodes
        ParameterHelper.CheckNullParameter(target, nameof(target));
        ParameterHelper.CheckNullParameter(connect, nameof(connect));


        if (businessResult == null)
        {
            businessResult = new BusinessResult();
        }

        Lanlavik.Progiciel.Data.Connect connectLocal = null;
        // Stays false unless the query below runs and finds the stored link.
        bool ret = false;

        // Selects 1 when the stored row for this Id in the domain still has a NationalId, and 0
        // otherwise.
        string? query = "IF EXISTS(SELECT PV.Target.Id\r\n" +
                                             "                                             FROM PV.Target\r\n" +
                                             "                                             WHERE PV.Target.Id = @TargetId\r\n" +
                                             "                                             AND PV.Target.DomainId = @DomainId \r\n" +
                                             "                                             AND PV.Target.NationalId IS NOT NULL)\r\n" +
                                             "                                    SELECT 1\r\n" +
                                             "                                ELSE\r\n" +
                                             "                                    SELECT 0;";


        // Lancement de l'action seulement dans le cas où l'objectif n'est plus rattaché à un objectif national
        if (GuidHelper.IsNullOrEmpty(target.NationalId))
        {
            // The scope option is taken from the caller's connection, and the local connection
            // comes from the same helper pair that disposes it in the finally block.
            using (System.Transactions.TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                connectLocal = DalHelper.GetConnectLocal(connect);

                try
                {
                    using (SqlCommand cmdSql = connectLocal.CreateSqlCommand(query))
                    {
                        cmdSql.Parameters.Clear();
                        cmdSql.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmdSql.Parameters.Add(SqlQueryService.CreateGuidParameter("@TargetId", target.Id));
                        if ((int)cmdSql.ExecuteScalar() > 0)
                        {
                            ret = true;
                        }
                    }


                    // Nothing before this point adds violations, so completion depends on
                    // violations already in the passed businessResult. A result that arrives with
                    // violations leaves the scope uncompleted.
                    if (!businessResult.HasViolations())
                    {
                        scope.Complete();
                    }
                }
                catch (SqlException sqlexception)
                {
                    // Lancement de l'exception liée à l'accès aux données
                    SqlDataExceptionHandlerTarget sqlDataExceptionHandlerTarget = new SqlDataExceptionHandlerTarget();

                    sqlDataExceptionHandlerTarget.Analyze(sqlexception, target, businessResult);
                    // Unlike the uniqueness check, the exception is rethrown after analysis, so
                    // the scope is left without Complete and the caller sees the error.
                    throw;
                }
                finally
                {
                    // Runs on success and on failure, and is given both connections so it can
                    // release the local one.
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }

        }
        return ret;
    }
    #endregion

}
