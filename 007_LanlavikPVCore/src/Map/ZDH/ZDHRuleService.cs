/*
 * Looks in the current domain for another ZDH that already uses the same number for the same farm
 * and harvest year. The ZDH's own Id is excluded, so a ZDH being updated does not match itself.
 * The Id of a match is returned in Value; when no row matches, Value is never assigned.
 */
namespace Lanlavik.PV.Core.Map.ZDH
{
    using Lanlavik.Data;
    using Lanlavik.Data.SqlClient;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.Map.ZDH;
    using Lanlavik.Progiciel.Data;
    using System;

    //// <summary>
    //// Methods for manage rule service of ZDH with database.
    //// </summary>
    public static class ZDHRuleService
    {
        /// <summary>
        /// Check unicity.
        /// </summary>
        /// <param name="zdh">The zdh.</param>
        /// <returns>Id if exist.</returns>
        public static BusinessResult<Guid> CheckUnicity(ZDH zdh)
        {
            ParameterHelper.CheckNullParameter(zdh, "zdh");

            BusinessResult<Guid> result = new BusinessResult<Guid>();

            // The session is created without a connection argument, unlike the calls in
            // ZDHDalService.
            using (var session = new DataAccessSession<SqlDataExceptionHandlerZDH>(result))
            {
                const string QueryText = @"   SELECT Id
                                    FROM PV.ZDH 
                                    WHERE PV.ZDH.ZDHNumber = @ZDHNumber
                                    AND PV.ZDH.FarmId = @FarmId
                                    AND PV.ZDH.HarvestYearId = @HarvestYearId
                                    AND PV.ZDH.Id <> @Id 
                                    AND PV.ZDH.DomainId = @DomainId;";

                using (DataAccessCommand cmd = session.CreateSqlCommand(QueryText))
                {
                    cmd.Parameters.Clear();
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.SetParam("@Id", zdh.Id);
                    cmd.SetParam("@ZDHNumber", zdh.ZDHNumber);
                    cmd.SetParam("@FarmId", zdh.FarmId);
                    cmd.SetParam("@HarvestYearId", zdh.HarvestYearId);

                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        // Rows are read only while the result is successful; if several ZDHs
                        // match, Value ends up holding the Id of the last row read.
                        if (result.IsSuccess)
                        {
                            while (reader.Read())
                            {
                                result.Value = reader.GetGuidValue("Id");
                            }
                        }
                    }
                }

                // Complete is called here without checking whether the result is successful.
                session.Complete();
            }

            return result;
        }
    }
}
