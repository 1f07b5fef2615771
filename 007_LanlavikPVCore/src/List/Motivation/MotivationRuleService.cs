/*
 * Checks that no other motivation in the current domain already uses the trimmed name of the given
 * one, and adds a Unicity violation on its Name property when one does. SQL errors are analysed
 * into violations by SqlDataExceptionHandlerMotivation.
 */
using System;
using System.Collections.Generic;

using Microsoft.Data.SqlClient;

using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Data.Internal;
using Lanlavik.Progiciel.Data;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Motivation;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Core.List.Motivation
{
    public class MotivationRuleService
    {
        public void CheckMotivationNameUnicity(Common.List.Motivation.Motivation motivation, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(motivation, "motivation");

            using (Connect connect = new Connect())
            {
                try
                {
                    connect.Open();

                    // Returns 1 or 0 instead of a row count. "Id <> @Id" leaves out the motivation
                    // itself, so saving it unchanged does not clash with its own name.
                    string query = @"IF EXISTS (SELECT Id FROM PV.Motivation WHERE Name = @Name AND Id <> @Id AND DomainId = @DomainId)
                                        SELECT 1
                                    ELSE
                                        SELECT 0";

                    SqlCommand sqlCommand = connect.CreateSqlCommand(query);

                    // The name is trimmed before comparison, so " Foo " clashes with a stored
                    // "Foo". A null Name throws here, before the try has any effect.
                    sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", motivation.Name.Trim(), false));
                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", motivation.Id));
                    sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                    int exists = (int)sqlCommand.ExecuteScalar();
                    // The message arguments carry the untrimmed name. Rows of the shared domain
                    // are not checked.
                    if (exists > 0)
                    {
                        object[] rows = { motivation.Name };
                        businessResult.EntitiesRef[motivation].PropertiesRef["Name"].Violations.Add(BusinessErrorKindsPV.FieldRef.Unicity, BusinessViolationLevel.ReturnToClient, "Core.List.Motivation.Message.MotivationNameUnicityError", rows);
                    }
                }
                catch (SqlException sqlException)
                {
                    SqlDataExceptionHandlerMotivation processingss = new SqlDataExceptionHandlerMotivation();
                    processingss.Analyze(sqlException, motivation, businessResult);
                    return;
                }
            }
        }
    }
}
