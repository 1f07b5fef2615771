/*
 * Runs database checks for namings, using the connection and result a caller assigns through
 * Connect and Br. InputNamingService.Add calls CheckNamings before inserting and stops if Br then
 * holds violations. InputNamingService.Delete calls GetNamingUsedIds to split the given ids into
 * namings to hide and namings to delete. Both database methods open their session on Connect and
 * complete it only while Br reports success.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Core.List.Naming
{
    public class NamingRuleService
    {
        public Connect Connect { get; set; }
        public BusinessResult Br { get; set; }

        /// <summary>
        ///     Check if naming has violations.
        /// </summary>
        /// <param name="namings">An <see cref="IEnumerable{T}" /> of <see cref="Common.List.Naming.Naming" /> that contains namings to check.</param>
        public void CheckNamings(IEnumerable<Common.List.Naming.Naming> namings)
        {
            CheckNamingUnicity(namings);
        }

        /// <summary>
        /// For each naming, asks whether a row with the same name already exists in the current
        /// domain. The query returns 1 or 0, and a 1 adds a Unicity error on that naming's Name to
        /// Br.
        /// </summary>
        private void CheckNamingUnicity(IEnumerable<Common.List.Naming.Naming> namings)
        {
            // Check whether this naming name already exists in the domain
            var query = " IF EXISTS ( SELECT  PV.Naming.Name\r\n" +
                                        "			                                        FROM    PV.Naming\r\n" +
                                        "                                                    WHERE   PV.Naming.Name = @Name \r\n" +
                                        "                                                            AND PV.Naming.DomainId = @DomainId)\r\n" +
                                        "                                                        SELECT 1\r\n" +
                                        "                                                    ELSE\r\n" +
                                        "                                                        SELECT 0;";

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            {
                // One command serves every naming; @DomainId and @Name are set again on each pass
                // before ExecuteScalar.
                using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                {
                    foreach (Common.List.Naming.Naming naming in namings)
                    {
                        cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        cmd.SetParam("@Name", naming.Name);

                        using (DataAccessScalarResult reader = cmd.ExecuteScalar())
                        {
                            if (reader.CommandResultAsInt == 1)
                            {
                                // The error is recorded and the loop carries on, so each clashing
                                // name in the input gets its own error.
                                Br.AddError(() => naming.Name,
                                           BusinessErrorKindsPV.FieldRef.Unicity,
                                             "Core.List.Naming.Message.NamingNameUnicity",
                                            naming.Name);
                            }
                        }
                    }

                    if (Br.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }
        }

        /// <summary>
        /// If naming in naming list is used in a plant (naming represent a variety).
        ///     return a list with naming used .
        /// </summary>
        /// <param name="namingIds">List of Ids of naming ( guid ).</param>
        /// <returns> Naming ids (guid)  in plants</returns>
        public List<Guid> GetNamingUsedIds(List<Guid> namingIds)
        {
            //It allows to find all names used in a plantation.
            const string query = "SELECT  DISTINCT PV.PlantedGrape.NamingId AS Id\r\n" +
                                "                                                FROM    PV.PlantedGrape\r\n" +
                                "                                                WHERE   PV.PlantedGrape.NamingId IN (SELECT Id FROM @NamingIds) \r\n" +
                                "                                                        AND PV.PlantedGrape.DomainId = @DomainId";

            // DISTINCT returns each id once. Only those of the given ids that are referenced by a
            // PlantedGrape row in the current domain come back; if none are referenced, the list
            // is empty.
            List<Guid> idsToHide = new List<Guid>();
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                {
                    // Add Id parameter
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

                    // Create and add table type parameter
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@NamingIds", namingIds));

                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            idsToHide.Add(reader.GetGuidValue("Id"));
                        }

                        if (Br.IsSuccess)
                        {
                            session.Complete();
                        }
                    }
                }
            }

            return idsToHide;
        }
    }
}
