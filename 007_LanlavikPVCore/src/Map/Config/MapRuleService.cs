/*
 * Checks that every sheet marked required for a map in PV.Map_Sheet is placed in at least one of
 * the given map categories. It gathers the sheet ids from all categories, queries the required
 * sheets whose ids are not among them, and adds one error violation naming those sheets. A
 * SqlException is passed with the business result to SqlDataExceptionHandlerConfigMap, then
 * rethrown.
 */
using System.Collections.Generic;
using System.Data;
using System.Text;
using Microsoft.Data.SqlClient;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map.Config;


namespace Lanlavik.PV.Core.Map.Config
{

    /// <summary>
    /// Service rule of map
    /// </summary>
    /// <remarks>
    /// Since
    /// version V3.130.00
    /// </remarks>
    public class MapRuleService
    {

        #region Public Service Methods

        #region SBT Rule

        /// <summary>
        /// Verify if the map is valid 
        /// </summary>
        /// <param name="mapId">Map identifier</param>
        /// <param name="mapCategories">The list of map categories</param>
        /// <param name="businessResult">The business result.</param>
        /// <remarks>
        /// Since
        /// V3.174.00
        /// </remarks>
        public void CheckConfigMap(int mapId, MapCategoryCollection mapCategories, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(mapId, "mapId");
            ParameterHelper.CheckNullParameter(mapCategories, "mapCategories");
            // A local result is created when none is passed, so the later Violations.Add calls
            // always have a target.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            // Ids from every category are flattened into one list; a sheet in several categories
            // simply appears more than once, which does not change the IN test.
            List<System.Guid> lSheetIds = new List<System.Guid> ();
            foreach (MapCategory lMapCategory in mapCategories)
			{
                foreach (MapCategorySheet lMapCategorySheet in lMapCategory.MapCategorySheets)
			    {
                      lSheetIds.Add(lMapCategorySheet.SheetId);
			    }
			}
            
            string mandatorySheets = string.Empty;
            int numberForgottenMap = 0;
            using (Lanlavik.Progiciel.Data.Connect connect = new Lanlavik.Progiciel.Data.Connect ())
            {
                connect.Open();
                // Selects required sheets of the map with the name held for the current domain,
                // plus a resource-based name column. Map_Sheet rows are filtered by the Lanlavik
                // domain and Sheet_Domain rows by @DomainId.
                string sql = @"SELECT PV.Map_Sheet.SheetId as Id,
                            PV.Sheet_Domain.Name as Name,
                            " + SqlQueryService.GetResourceString("PV.Sheet_Domain.NameResourceId", "SheetResourceName", true) + @"
                            FROM PV.Map_Sheet
                            INNER JOIN PV.Sheet_Domain on PV.Sheet_Domain.SheetId = PV.Map_Sheet.SheetId
                            WHERE PV.Map_Sheet.IsRequired = '1'
                            AND PV.Map_Sheet.DomainId = @LanlavikDomainId 
                            AND PV.Sheet_Domain.DomainId = @DomainId
                            AND PV.Map_Sheet.MapId = @MapId";
                // The exclusion filter and its table parameter are added only when categories hold
                // sheets; with no sheets, every required sheet of the map is returned as missing.
                if (lSheetIds.Count > 0)
                {
                    sql += " and PV.Map_Sheet.SheetId  " + (lSheetIds.Count > 0 ? "NOT" : "") + " IN (SELECT Id FROM @MapCategorySheetIds)";
                }
                sql += ";";
                try
                {
                    using (SqlCommand command = connect.CreateSqlCommand(sql))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@MapId", mapId));
                        if (lSheetIds.Count > 0)
                        {
                            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@MapCategorySheetIds", lSheetIds));
                        }
                        BusinessResult result;
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@LanlavikDomainId", PVContextService.GetLanlavikDomain(out result)));
                        // The query runs only when the Lanlavik domain lookup reported no
                        // violations; otherwise the method ends without querying or adding
                        // violations.
                        if (!result.HasViolations())
                        {
                            using (SqlDataReader reader = command.ExecuteReader())
                            {
                                StringBuilder sheetName = new StringBuilder();
                                while (reader.Read())
                                {
                                    string name = SqlQueryService.GetStringFromDataReader(reader,"Name");
                                    // When the domain-specific name is empty, the resource name
                                    // from the same row is shown instead.
                                    if (name.IsNullOrEmpty())
                                    {
                                        name = SqlQueryService.GetStringFromDataReader(reader, "SheetResourceName");
                                    }
                                    sheetName.Append(name).Append(", ");
                                    numberForgottenMap++;
                                }
                                // Each name is followed by ", ", so the trailing separator is
                                // trimmed; for sheets A and B, "A, B, " becomes "A, B".
                                mandatorySheets = sheetName.ToString().TrimEnd(' ', ',');
                            }
                            if (numberForgottenMap > 0)
                            {
                                // One missing sheet uses the singular message key, two or more the
                                // plural one; both receive the joined names.
                                if (numberForgottenMap == 1)
                                {
                                    businessResult.Violations.Add(BusinessErrorKinds.ApplicationBase, BusinessViolationLevel.Error, "Core.Map.Config.ConfigMap.Message.SheetRequiredError", mandatorySheets);
                                }
                                else
                                {
                                    businessResult.Violations.Add(BusinessErrorKinds.ApplicationBase, BusinessViolationLevel.Error, "Core.Map.Config.ConfigMap.Message.SheetsRequiredError", mandatorySheets);
                                }
                            }
                        }
                    }
                }
                catch (SqlException lSqlExc)
                {
                    // The handler records foreign-key violations on businessResult before the
                    // exception is rethrown to the caller.
                    new SqlDataExceptionHandlerConfigMap().Analyze(lSqlExc, businessResult);
                    throw;
                }
            }
        }
    
        #endregion

        #endregion Public Service Methods


    }
}
