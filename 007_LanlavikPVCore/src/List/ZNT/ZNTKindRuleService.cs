/*
 * Checks that a ZNT kind's Name, Code and Abbreviation are each unused by any other kind of the
 * current domain in PV.ZNTKind. The three checks run in turn, each on a new connection of its own,
 * and an SqlException in one goes to SqlDataExceptionHandler without stopping the next. A clash
 * adds a Warning-level Unicity violation on the matching property, with a message key and the
 * clashing value as its argument.
 */
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.ZNT;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.List.ZNT
{
    /// <summary>
    /// ZNTKind rule service
    /// </summary>
    public class ZNTKindRuleService
    {
        #region Public methods

        /// <summary>
        /// Check the ZNTKind unicity (Name, Code and Abbreviation are unique)
        /// </summary>
        /// <param name="zntKind">
        /// ZNTKind to check
        /// </param>
        /// <param name="businessResult">
        /// Business result for check rule (required, nullable)
        /// </param>
        public void CheckZNTKindUnicity(ZNTKind zntKind, BusinessResult businessResult)
        {
            // Only the kind is required; a null result is replaced by a local one whose violations
            // the caller cannot see.
            ParameterHelper.CheckNullParameter(zntKind, "zntKind");
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // Check Name unicity
            using (var connect = new Connect())
            {
                try
                {
                    connect.Open();
                    // Returns 1 when another row of the same domain has this Name, else 0; Id <>
                    // @Id leaves out the kind itself. E.g. with a stored row {Id A, Name "X"},
                    // checking Id B with "X" gives 1, and checking Id A with "X" gives 0, so an
                    // edit that keeps its name passes.
                    using (SqlCommand sqlCommand = connect.CreateSqlCommand(@"IF EXISTS (SELECT PV.ZNTKind.Name
                                                                                        FROM PV.ZNTKind
                                                                                        WHERE PV.ZNTKind.Name = @Name
                                                                                        AND PV.ZNTKind.DomainId = @DomainId
                                                                                        AND PV.ZNTKind.Id <> @Id)
                                                                                    SELECT 1
                                                                                ELSE
                                                                                    SELECT 0;"))
                    {
                        sqlCommand.Parameters.Clear();
                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", zntKind.Id));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", zntKind.Name));
                        if ((int)sqlCommand.ExecuteScalar() > 0)
                        {
                            // Filed under the "Name" property of this entity, so the clash is
                            // reported against that field.
                            businessResult.EntitiesRef[zntKind].PropertiesRef["Name"].Violations.Add(
                                BusinessErrorKindsPV.EntityRef.Unicity,
                                BusinessViolationLevel.Warning,
                                "Core.List.ZNT.Message.ZNTKindNameUnicityFailed",
                                new[] { zntKind.Name });
                        }
                    }
                }
                catch (SqlException sqlException)
                {
                    // The error is recorded and the method still goes on to the Code check.
                    new SqlDataExceptionHandler<ZNTKind>().Analyze(sqlException, businessResult);
                }
            }

            // Check Code unicity
            using (var connect = new Connect())
            {
                try
                {
                    connect.Open();
                    // Same test as for Name, applied to Code, with its own connection.
                    using (SqlCommand sqlCommand = connect.CreateSqlCommand(@"IF EXISTS (SELECT PV.ZNTKind.Code
                                                                                            FROM PV.ZNTKind
                                                                                            WHERE PV.ZNTKind.Code = @Code
                                                                                            AND PV.ZNTKind.DomainId = @DomainId
                                                                                            AND PV.ZNTKind.Id <> @Id)
                                                                                        SELECT 1
                                                                                    ELSE
                                                                                        SELECT 0;"))
                    {
                        sqlCommand.Parameters.Clear();
                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", zntKind.Id));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", zntKind.Code));
                        if ((int)sqlCommand.ExecuteScalar() > 0)
                        {
                            businessResult.EntitiesRef[zntKind].PropertiesRef["Code"].Violations.Add(
                                BusinessErrorKindsPV.EntityRef.Unicity,
                                BusinessViolationLevel.Warning,
                                "Core.List.ZNT.Message.ZNTKindCodeUnicityFailed",
                                new[] { zntKind.Code });
                        }
                    }
                }
                catch (SqlException sqlException)
                {
                    // The error is recorded and the Abbreviation check still runs.
                    new SqlDataExceptionHandler<ZNTKind>().Analyze(sqlException, businessResult);
                }
            }

            // Check Abbreviation unicity
            using (var connect = new Connect())
            {
                try
                {
                    connect.Open();
                    // Same test for Abbreviation; since each check runs regardless of the others,
                    // one kind can collect up to three warnings.
                    using (SqlCommand sqlCommand = connect.CreateSqlCommand(@"IF EXISTS (SELECT PV.ZNTKind.Abbreviation
                                                                                            FROM PV.ZNTKind
                                                                                            WHERE PV.ZNTKind.Abbreviation = @Abbreviation
                                                                                            AND PV.ZNTKind.DomainId = @DomainId
                                                                                            AND PV.ZNTKind.Id <> @Id)
                                                                                        SELECT 1
                                                                                    ELSE
                                                                                        SELECT 0;"))
                    {
                        sqlCommand.Parameters.Clear();
                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", zntKind.Id));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@Abbreviation", zntKind.Abbreviation));
                        if ((int)sqlCommand.ExecuteScalar() > 0)
                        {
                            businessResult.EntitiesRef[zntKind].PropertiesRef["Abbreviation"].Violations.Add(
                                BusinessErrorKindsPV.EntityRef.Unicity,
                                BusinessViolationLevel.Warning,
                                "Core.List.ZNT.Message.ZNTKindAbbreviationUnicityFailed",
                                new[] { zntKind.Abbreviation });
                        }
                    }
                }
                catch (SqlException sqlException)
                {
                    // The error is recorded and the method returns normally, leaving the outcome
                    // in the result.
                    new SqlDataExceptionHandler<ZNTKind>().Analyze(sqlException, businessResult);
                }
            }
        }

        #endregion
    }
}
