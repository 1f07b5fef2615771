/*
 * Reads, replaces and deletes the mappings between internal variable codes and external variable
 * names kept in PV.CopyToExternalVariableMapping for a destination sheet and a third. Each method
 * opens its own DataAccessSession on the caller-supplied Connect and Br, adds the current domain
 * id and builds one SQL statement. The session is completed only when Br still reports success
 * after the command has run. Variable codes are resolved through PV.Variable rows of either the
 * current domain or the Lanlavik domain.
 */
using System;
using System.Data;
using System.Collections.Generic;
using Microsoft.Data.SqlClient;
using System.Linq;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Core.Map.Copy
{
    public class ExternalVarMappingSettingsDalService
    {
        /// <summary>
        /// Connection handed to every DataAccessSession; it must be set before any method is
        /// called.
        /// </summary>
        public Lanlavik.Progiciel.Data.Connect Connect { get; set; }
        /// <summary>
        /// Shared business result: the sessions report into it, and its IsSuccess decides whether
        /// each method completes its session.
        /// </summary>
        public Lanlavik.Data.BusinessResult Br { get; set; }

        /// <summary>
        /// Returns one mapping per stored row for this sheet and third, with the internal code
        /// taken from the joined PV.Variable row; an empty list means nothing is stored.
        /// </summary>
        public List<Lanlavik.PV.Common.Map.Copy.ExternalVariableMapping> Load(Guid dstSheetId, Guid thirdId)
        {
            var list = new List<Lanlavik.PV.Common.Map.Copy.ExternalVariableMapping>();

            // Construction de la requête
            const string query = @"
SELECT V.Code, EVM.ExternalVarName
FROM PV.CopyToExternalVariableMapping EVM
    INNER JOIN PV.Variable V ON EVM.VariableId = V.Id AND V.DomainId IN (@DomainId, @LanlavikDomainId)
WHERE 
    EVM.DomainId = @DomainId 
    AND EVM.ThirdId = @ThirdId
    AND EVM.DstSheetId = @DstSheetId
;";
            // Mappings whose variable no longer exists in the current or Lanlavik domain are
            // dropped by the inner join and never appear in the result.
            using (var session = new Lanlavik.PV.Common.DalTools.DataAccessSession<Lanlavik.PV.Common.DalTools.SqlDataExceptionHandler<object>>(Connect, Br))
            {
                using (var cmd = session.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateDomainIdParameter("@DomainId"));
                    cmd.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    cmd.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateGuidParameter("@ThirdId", thirdId));
                    cmd.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateGuidParameter("@DstSheetId", dstSheetId));

                    // Exécution de la requête et chargement des informations
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var item = new Lanlavik.PV.Common.Map.Copy.ExternalVariableMapping();
                            item.InternalVarCode = reader.GetValue<string>("Code", null);
                            item.ExternalVarName = reader.GetValue<string>("ExternalVarName", null);
                            list.Add(item);
                        }
                    }

                    // Complete is skipped when an error was recorded in Br, so a failed read does
                    // not complete the session; the list built so far is still returned.
                    if (Br.IsSuccess)
                        session.Complete();
                }
            }

            return list;
        }

        /// <summary>
        /// Makes the stored set for this domain, third and sheet match the given list exactly: new
        /// codes are inserted, changed names updated, and codes absent from the list deleted.
        /// </summary>
        public void Save(Guid dstSheetId, Guid thirdId, IEnumerable<Lanlavik.PV.Common.Map.Copy.ExternalVariableMapping> variables)
        {
            // Example: stored A→x and B→y, saved A→z and C→w gives A updated to z, C inserted and
            // B deleted. Codes with no PV.Variable row in either domain fall out of the join, so
            // they are neither inserted nor kept.
            const string query = @"
MERGE INTO PV.CopyToExternalVariableMapping Dst
USING (
   SELECT 
      @DomainId AS DomainId, @ThirdId AS ThirdId, @DstSheetId AS DstSheetId, V.Id AS VariableId, B.Value1 AS ExternalVarName
   FROM @VarCodes A
      INNER JOIN @ExtVarNames B ON A.N = B.N
      INNER JOIN PV.Variable V ON A.Value1 = V.Code AND V.DomainId IN (@DomainId, @LanlavikDomainId)) Src 
ON Dst.DomainId = Src.DomainId AND Dst.ThirdId = Src.ThirdId AND Dst.DstSheetId = Src.DstSheetId AND Dst.VariableId = Src.VariableId
WHEN NOT MATCHED THEN INSERT (DomainId, ThirdId, DstSheetId, VariableId, ExternalVarName) VALUES (Src.DomainId, Src.ThirdId, Src.DstSheetId, Src.VariableId, Src.ExternalVarName)
WHEN MATCHED AND Src.ExternalVarName <> Dst.ExternalVarName THEN UPDATE SET ExternalVarName = Src.ExternalVarName
WHEN NOT MATCHED BY SOURCE AND Dst.DomainId = @DomainId AND Dst.ThirdId = @ThirdId AND Dst.DstSheetId = @DstSheetId THEN DELETE
;";

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            {
                using (var cmd = session.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateDomainIdParameter("@DomainId"));
                    cmd.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    cmd.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateGuidParameter("@ThirdId", thirdId));
                    cmd.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateGuidParameter("@DstSheetId", dstSheetId));
                    // The two lists are built from the same enumeration in the same order and are
                    // paired in SQL by their N column, so the code and name of one item stay
                    // matched; variables is enumerated once per list.
                    cmd.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateNListParameter("@VarCodes", variables.Select(item => item.InternalVarCode).ToList()));
                    cmd.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateNListParameter("@ExtVarNames", variables.Select(item => item.ExternalVarName).ToList()));

                    cmd.ExecuteNonQuery();

                    if (Br.IsSuccess)
                        session.Complete();
                }
            }
        }

        /// <summary>
        /// Removes every mapping of the listed thirds in the current domain, whatever their
        /// destination sheet.
        /// </summary>
        public void Delete(IList<Guid> thirdsIds)
        {
            // An empty thirdsIds gives an empty @ThirdIds table, so the statement deletes nothing.
            const string query = @"
DELETE FROM PV.CopyToExternalVariableMapping
WHERE DomainId = @DomainId AND ThirdId IN (SELECT Id FROM @ThirdIds)
;";

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            {
                using (var cmd = session.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateDomainIdParameter("@DomainId"));
                    cmd.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateGuidTableParameter("@ThirdIds", thirdsIds));
                    cmd.ExecuteNonQuery();

                    if (Br.IsSuccess)
                        session.Complete();
                }
            }
        }

    }
}
