/*
 * Answers role questions about the user the current context identifies, and checks that role names
 * stay unique within a domain. The in-memory check compares a role's loaded ThirdUsers with the
 * current third id. The database check and the name check each open their own Connect, run one IF
 * EXISTS query scoped by domain and read a single scalar. A SqlException is passed to
 * SqlDataExceptionHandlerRole to fill the BusinessResult rather than propagating, and a name clash
 * becomes a Unicity violation on the role's Name property.
 */
using System;
using Microsoft.Data.SqlClient;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Right
{
	/// <summary>
	/// The main service provides authorization fonctions for the module core rights management.
	/// </summary>
	public class RoleRuleService : Lanlavik.ServiceModel.ServiceBase
	{
        #region Methods

        /// <summary>
        /// Checks the authenticated user role.
        /// </summary>
        /// <param name="role">The role.</param>
        /// <param name="businessResult">The business result.</param>
	    public bool CheckAuthenticatedUserRole(Role role, out BusinessResult businessResult)
	    {
	        ParameterHelper.CheckNullParameter(role, "role");
           	
            businessResult = new Lanlavik.Data.BusinessResult();
	        // The current third id is resolved without a connection (null is passed) and reports
	        // into the fresh businessResult returned to the caller.
	        Guid authenticatedUserThirdId = PVContextService.GetCurrentThird(null, businessResult);
            
            // True when any entry of role.ThirdUsers carries the current third id; only the list
            // the role already holds is consulted, not the database.
            return (role.ThirdUsers.Find(thirdUser => thirdUser.ThirdId == authenticatedUserThirdId) != null);
        }

        /// <summary>
        /// Checks the authenticated user role in database.
        /// </summary>
        /// <param name="roleId">The role id.</param>
        /// <param name="lastRoleName">last role Name </param>
        /// <param name="businessResult">The business result.</param>
        public bool CheckDbAuthenticatedUserRole(Guid roleId, out string lastRoleName, out BusinessResult businessResult)
        {
            // lastRoleName starts empty, so on a SqlException the caller gets false with an empty
            // name.
            lastRoleName = string.Empty;
            businessResult = new Lanlavik.Data.BusinessResult();

            using (var connect = new Connect())
            {
                connect.Open();
                Guid authenticatedUserThirdId = PVContextService.GetCurrentThird(connect, businessResult);
                SqlCommand _sqlCommand;
                // Yields '' when the current third holds some other role in the same domain;
                // otherwise yields the name of @RoleId, with the spliced resource text used when
                // Name is NULL. Example: third T holds R1 and R2 and R1 is checked, so the R2 row
                // matches, '' comes back and the method returns true; if T holds only R1, R1's
                // name comes back and it returns false.
                string query = @"IF EXISTS (
		                                            SELECT PV.UserRole_Third.ThirdId 
                                                        FROM PV.UserRole_Third 
                                                        WHERE PV.UserRole_Third.ThirdId = @AuthenticatedUserThirdId 
                                                            AND PV.UserRole_Third.DomainId = @DomainId 
                                                            AND PV.UserRole_Third.UserRoleId <> @RoleId                                                               
		                                                    )
                                                        SELECT ''
                                                    ELSE
                                                        SELECT 
                                                             ISNULL(PV.UserRole.Name," + SqlQueryService.GetResourceString("PV.UserRole.NameResourceId") + @") as Name
                                                             FROM PV.UserRole WHERE PV.UserRole.Id = @RoleId;";
                #region command preparation
                try
                {
                    using (_sqlCommand = connect.CreateSqlCommand(query))
                    {
                        _sqlCommand.Parameters.Clear();
                        // Supplies the @DomainId the query filters on; no other parameter added
                        // here provides it.
                        _sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        _sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@AuthenticatedUserThirdId ", authenticatedUserThirdId));
                        _sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@RoleId ", roleId));
                        // ExecuteScalar yields null when @RoleId matches no row, and
                        // Convert.ToString turns null or DBNull into an empty string, so a missing
                        // role also makes the method return true.
                        lastRoleName = Convert.ToString(_sqlCommand.ExecuteScalar(), System.Globalization.CultureInfo.CurrentCulture);
                     
                    }
                }
                catch (SqlException ex)
                {
                    // The handler records the SQL failure in businessResult; false is returned
                    // with lastRoleName still empty.
                    new SqlDataExceptionHandlerRole().Analyze(ex, businessResult);
                    return false;
                }
                #endregion command preparation
            }
            
            // True when the scalar was empty (another role held in the domain, or no row for
            // @RoleId); false comes with lastRoleName holding the role's name.
            return (string.IsNullOrEmpty(lastRoleName));

        }


        /// <summary>
	    /// Checks role unicity.
	    /// </summary>
	    /// <param name="role">The role.</param>
	    /// <param name="businessResult">The business result.</param>
	    public void CheckUnicity(Role role, BusinessResult businessResult)
	    {
	        ParameterHelper.CheckNullParameter(role, "role");

	        CheckNameUnicity(role, businessResult);
	    }

	    /// <summary>
	    /// Checks role name unicity.
	    /// </summary>
	    /// <param name="role">The role.</param>
	    /// <param name="businessResult">The business result.</param>
	    private void CheckNameUnicity(Role role, BusinessResult businessResult)
	    {
	        ParameterHelper.CheckNullParameter(role, "role");

	        if (businessResult == null)
	        {
	            businessResult = new Lanlavik.Data.BusinessResult();
	        }

	        // Selects 1 when another role in the same domain has the same effective name (Name, or
	        // the resource text when Name is NULL); excluding @UserRoleId lets a stored role be
	        // saved again under its own name.
	        string Query = @"IF EXISTS (
                                                SELECT UR.Id
                                                FROM PV.UserRole UR                                                    
                                                WHERE 
                                                     ISNULL(UR.Name," + SqlQueryService.GetResourceString("UR.NameResourceId") + @") = @Name
                                                     AND UR.DomainId = @DomainId
                                                     AND UR.Id <> @UserRoleId                                         
                                            )
                                                SELECT 1
                                            ELSE
                                                SELECT 0;";

	        using (var connect = new Connect())
	        {
	            using (SqlCommand sqlCommand = connect.CreateSqlCommand(Query))
	            {
	                connect.Open();
	                try
	                {
	                    sqlCommand.Parameters.Clear();
	                    sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", role.Name, false));
	                    sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
	                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@UserRoleId", role.Id));

	                    // Example: roles X and Y share domain D and Y is named "Sales"; saving X
	                    // as "Sales" yields 1 and adds the violation, while saving X as "Stock"
	                    // yields 0.
	                    var rowsCount = Convert.ToInt32(sqlCommand.ExecuteScalar(), System.Globalization.CultureInfo.InvariantCulture);

	                    if (rowsCount > 0)
	                    {
	                        // The violation is tied to this role entity's Name property at Error
	                        // level, with the message key and role.Name as its argument.
	                        businessResult.EntitiesRef[role].PropertiesRef["Name"].Violations.Add(BusinessErrorKindsPV.FieldRef.Unicity, BusinessViolationLevel.Error, "Core.Right.Message.DuplicateRoleNameError", role.Name);
	                    }
	                }
	                catch (SqlException ex)
	                {
	                    // SQL errors are analysed against this role into businessResult; no
	                    // uniqueness violation is added in that case.
	                    new SqlDataExceptionHandlerRole().Analyze(ex, role, businessResult);
	                }
	            }
	        }
	    }
        #endregion Methods
	}
}
