/*
 * Checks plot identifiers for uniqueness and reports clashes as business errors. For EDI code,
 * external id and traceability code, each public Check method first keeps the plots that carry a
 * value and groups them in memory to find duplicates within the batch. It then calls a private
 * query helper that sends the batch as numbered list parameters and gets back the positions of
 * entries that clash with other stored plots in the current domain. Those positions index the
 * filtered list, and each plot found either way gets an error on the BusinessResult. A separate
 * method renames a traceability code with a numbered suffix until the code is free, and another
 * returns the positions of plots whose crop change alters the botanical species.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Microsoft.Data.SqlClient;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Core;
using Lanlavik.Progiciel.Data;
using Lanlavik.Rights;
using System.Data.Common;
using System.Globalization;
using System.Linq.Expressions;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public partial class PlotRuleService
    {
        /// <summary>
        /// Backing field for the lazily created sync service; it stays null until the property
        /// below is first read.
        /// </summary>
        private SyncPlotRuleService _syncPlotRuleService;

        public SyncPlotRuleService SyncPlotRuleService
        {
            // Creates the service on first access and returns that same instance on every later
            // read of this object.
            get 
            {
                if (this._syncPlotRuleService == null)
                    this._syncPlotRuleService = new SyncPlotRuleService();
                return this._syncPlotRuleService;
            }
        }

        /// <summary>
        /// Each tuple holds plot id, farm id, harvest year id, plot kind and EDI code. The result
        /// lists the positions in this list whose code is already used by another stored plot.
        /// </summary>
        private static List<int> GetEdiCodeDuplicate(IList<Tuple<Guid, Guid, Guid, PVPlotKinds, string>> plotIdsNewCode, ConnectBase connect, BusinessResult br)
        {
            List<int> retVal = new List<int>();
            // Returns without opening a session when there is nothing to check.
            if (plotIdsNewCode.Count == 0)
                return retVal;

            // The three list parameters are joined on their position N, so they must be built from
            // the same list in the same order. A stored plot clashes when farm, harvest year and
            // code match, the 16 bit of the kind agrees, and its Id differs from the plot being
            // checked, so a plot never clashes with its own saved row. Example: kinds 16 and 17
            // both have the bit and compare equal, while 16 and 1 do not.
            string sqlSelect = @"
WITH V AS (
   SELECT PIds.N, PIds.Value1 AS PlotId, PIds.Value2 AS FarmId, PIds.Value3 AS HarvestYearId, PlotKinds.Value1 AS PVPlotKindId, Codes.Value1 AS Code
   FROM @PlotIds PIds
      INNER JOIN @PlotKinds PlotKinds ON PIds.N = PlotKinds.N
      INNER JOIN @Codes Codes ON PIds.N = Codes.N)
SELECT V.N
FROM V
   INNER JOIN PV.Plot P ON 
      P.FarmId = V.FarmId AND P.HarvestYearId = V.HarvestYearId
      AND (P.PVPlotKindId & 16) = (V.PVPlotKindId & 16) 
      AND P.Code = V.Code
WHERE P.DomainId = @DomainId AND P.Id != V.PlotId
";

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            {
                using (var cmd = session.CreateSqlCommand(sqlSelect))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                    // Plot, farm and harvest year ids travel together as one list, so they share a
                    // single N per entry.
                    cmd.Parameters.Add(SqlQueryService.CreateNListParameter("@PlotIds", plotIdsNewCode.Select(p => Tuple.Create(p.Item1, p.Item2, p.Item3)).ToList()));
                    cmd.Parameters.Add(SqlQueryService.CreateNListParameter("@PlotKinds", plotIdsNewCode.Select(p => (int)p.Item4).ToList()));
                    cmd.Parameters.Add(SqlQueryService.CreateNListParameter("@Codes", plotIdsNewCode.Select(item => item.Item5).ToList()));

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Reads V.N. One row comes back per matching stored plot, so the same
                            // position can appear more than once.
                            retVal.Add(reader.GetInt32(0));
                        }
                    }

                    // Marks the session as completed after all rows have been read.
                    session.Complete();
                }
            }
            return retVal;
        }
        /// <summary>
        /// Verifie si le code parcelle est unique pour l'exploitation
        /// </summary>
        /// <param name="plots">Parcelles</param>
        /// <param name="connect">Connexion</param>
        /// <param name="br">BusinessResult</param>
        public static void CheckEdiCodeUnicity(IEnumerable<Common.Parcels.Plot.Plot> plots, ConnectBase connect, BusinessResult br)
        {
            // Plots of kind 8 are left out of the check entirely, as are plots with a null or
            // empty code. The code is not trimmed here, unlike in the traceability check.
            List<Common.Parcels.Plot.Plot> plotsWithEdiCode = plots.Where(item => !string.IsNullOrEmpty(item.PlotDescription.EDICode)).Where(item => item.PlotCrop.PVPlotKindId != 8).ToList();
            if (plotsWithEdiCode.Count == 0)
                return;

            List<Common.Parcels.Plot.Plot> duplicatedCodePlots = new List<Common.Parcels.Plot.Plot>();

            // Groups on the same four keys the SQL uses, with the kind reduced to its 16 bit, so
            // in-batch duplicates follow the same rule as database ones. Every member of a group
            // of two or more is reported, not just the later ones.
            foreach (var groupByFarmHarvestCode in plotsWithEdiCode.GroupBy(p => Tuple.Create(p.PlotDescription.FarmId, p.PlotDescription.HarvestYearId, p.PlotCrop.PVPlotKindId & 16, p.PlotDescription.EDICode)))
            {
                if (groupByFarmHarvestCode.Count() != 1)
                    duplicatedCodePlots.AddRange(groupByFarmHarvestCode);
            }

            // Errors from the query collect in a separate result and are merged into br right
            // after the call.
            BusinessResult businessResult = new BusinessResult();
            // The returned positions index plotsWithEdiCode, the filtered list, not the original
            // plots sequence. A plot already flagged by grouping can be added again here, and each
            // entry gets its own error.
            List<int> indexes = GetEdiCodeDuplicate(plotsWithEdiCode.Select(p => Tuple.Create(p.Id, p.PlotDescription.FarmId, p.PlotDescription.HarvestYearId, (PVPlotKinds)p.PlotCrop.PVPlotKindId, p.PlotDescription.EDICode)).ToList(),
                                                            connect, businessResult);
            br.Merge(businessResult);
            foreach (int index in indexes)
            {
                Common.Parcels.Plot.Plot plot = plotsWithEdiCode[index];
                duplicatedCodePlots.Add(plot);
            }

            // When nothing clashed, there is no rights lookup and no farm loading.
            if (duplicatedCodePlots.Count == 0)
                return;

            FunctionManager fm = new PlotHelperService().GetFunctionManager(connect, br);
            // True only when the rights for both function codes are None. In that case the
            // messages omit the farm name and no farms are loaded.
            bool isFunctionActive = fm.GetFunction("19").RightType == Rights.RightType.None 
                                  && fm.GetFunction("127").RightType == Rights.RightType.None;

            Dictionary<Guid, LookupFarm> farmLookupById = null;
            if (!isFunctionActive)
            {
                // Farm ids may repeat here. The lookup dictionary is only built when the load
                // succeeded and returned a value.
                var farmLookupResult = LoadThirdService.LoadSimpleFarms(duplicatedCodePlots.Select(item => item.PlotDescription.FarmId), connect);
                br.Merge(farmLookupResult);
                if (farmLookupResult?.IsSuccess == true && farmLookupResult.Value != null)
                    farmLookupById = farmLookupResult.Value.ToDictionary(item => item.Id);
            }

            foreach (var plot in duplicatedCodePlots)
            {
                if (isFunctionActive)
                {
                    // Picks the message by exact equality with 16, whereas grouping and the query
                    // compare only the 16 bit.
                    string errorMessageKey = plot.PlotCrop.PVPlotKindId == 16 ?
                        "Core.Parcels.Plot.Message.TraceCodeUnicityError" : "Core.Parcels.Plot.Message.FieldCodeUnicityError";
                    // The displayed code is trimmed, but the comparison used the raw value.
                    br.AddError(() => plot.PlotDescription.EDICode, BusinessErrorKindsPV.EntityRef.Unicity, errorMessageKey, plot.PlotDescription.EDICode.Trim());
                }
                else
                {
                    string errorMessageKey = plot.PlotCrop.PVPlotKindId == 16 ?
                       "Core.Parcels.Plot.Message.TraceCodeFarmUnicityError" : "Core.Parcels.Plot.Message.FieldCodeFarmUnicityError";
                    // Falls back to an empty farm name when farms were not loaded or the farm id
                    // is missing from the result.
                    br.AddError(() => plot.PlotDescription.EDICode, BusinessErrorKindsPV.EntityRef.Unicity, errorMessageKey, plot.PlotDescription.EDICode.Trim(),
                                farmLookupById != null && farmLookupById.ContainsKey(plot.PlotDescription.FarmId) ? farmLookupById[plot.PlotDescription.FarmId].Name : string.Empty);
                }
            }
        }

        /// <summary>
        /// Each tuple is a plot id and an external id. Returns the positions of entries whose
        /// external id belongs to another stored plot anywhere in the current domain, with no farm
        /// or harvest year scope.
        /// </summary>
        private static List<int> GetExternalIdsDuplicate(IList<Tuple<Guid, string>> plotIdsNewExternalIds, ConnectBase connect, BusinessResult br)
        {
            List<int> retVal = new List<int>();
            if (plotIdsNewExternalIds.Count == 0)
                return retVal;

            string sqlSelect = @"
WITH V AS (
   SELECT PIds.N, PIds.Value1 AS PlotId, ExtIds.Value1 AS ExternalId
   FROM @PlotIds PIds 
      INNER JOIN @ExternalIds ExtIds ON PIds.N = ExtIds.N)
SELECT V.N
FROM V
   INNER JOIN PV.Plot P ON P.ExternalId = V.ExternalId
WHERE P.DomainId = @DomainId AND P.Id != V.PlotId
";

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            {
                using (var cmd = session.CreateSqlCommand(sqlSelect))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                    // Ids and external ids are sent as two lists and paired back on N in the
                    // query.
                    cmd.Parameters.Add(SqlQueryService.CreateNListParameter("@PlotIds", plotIdsNewExternalIds.Select(item => item.Item1).ToList()));
                    cmd.Parameters.Add(SqlQueryService.CreateNListParameter("@ExternalIds", plotIdsNewExternalIds.Select(item => item.Item2).ToList()));

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            retVal.Add(reader.GetInt32(0));
                        }
                    }

                    session.Complete();
                }
            }
            return retVal;
        }

        /// <summary>
        /// Verifie si l'identifiant externe de la parcelle est unique
        /// </summary>
        /// <param name="plots">Parcelles</param>
        /// <param name="connect">Connexion</param>
        /// <param name="br">BusinessResult</param>
        public static void CheckExternalIdUnicity(IEnumerable<Common.Parcels.Plot.Plot> plots, ConnectBase connect, BusinessResult br)
        {
            // Only null or empty values are skipped; whitespace-only ids are still checked and
            // compared as they are.
            List<Common.Parcels.Plot.Plot> plotsWithExternalId = plots.Where(item => !string.IsNullOrEmpty(item.PlotDescription.ExternalId)).ToList();
            if (plotsWithExternalId.Count == 0)
                return;

            List<Common.Parcels.Plot.Plot> plotsNotUnique = new List<Common.Parcels.Plot.Plot>();

            // Grouping uses plain string equality, so ids that differ only by case or spacing form
            // separate groups here, while the SQL comparison follows the column collation.
            foreach (var groupByCode in plotsWithExternalId.GroupBy(item => item.PlotDescription.ExternalId))
            {
                if (groupByCode.Count() != 1)
                    plotsNotUnique.AddRange(groupByCode);
            }

            BusinessResult businessResult = new BusinessResult();
            // Positions index plotsWithExternalId. A plot can be flagged both by its group and by
            // the database, and then it gets two errors.
            List<int> indexesPlotWithNotUniqueExternalId = GetExternalIdsDuplicate(plotsWithExternalId.Select(item => Tuple.Create(item.Id, item.PlotDescription.ExternalId)).ToList(),
                                                                                            connect, businessResult);
            br.Merge(businessResult);
            foreach (int index in indexesPlotWithNotUniqueExternalId)
            {
                plotsNotUnique.Add(plotsWithExternalId[index]);
            }

            foreach (var plot in plotsNotUnique)
            {
                // Unlike the code checks, this error involves no farm name and no rights lookup.
                br.AddError(() => plot.PlotDescription.ExternalId, BusinessErrorKindsPV.EntityRef.Unicity, "Core.Parcels.Plot.Message.PlotExternalIdUnicityError", plot.PlotDescription.ExternalId);
            }
        }

        /// <summary>
        /// Same shape as the EDI helper, without the kind: a clash needs the same farm, harvest
        /// year and traceability code on a different stored plot in the domain.
        /// </summary>
        private static List<int> GetTraceabilityCodeDuplicate(IList<Tuple<Guid, Guid, Guid, string>> plotIdsNewCode, ConnectBase connect, BusinessResult br)
        {
            List<int> retVal = new List<int>();
            if (plotIdsNewCode.Count == 0)
                return retVal;

            string sqlSelect = @"
WITH V AS (
   SELECT PIds.N, PIds.Value1 AS PlotId, PIds.Value2 AS FarmId, PIds.Value3 AS HarvestYearId, Codes.Value1 AS TraceabilityCode
   FROM @PlotIds PIds
      INNER JOIN @Codes Codes ON PIds.N = Codes.N)
SELECT V.N
FROM V
   INNER JOIN PV.Plot P ON P.FarmId = V.FarmId AND P.HarvestYearId = V.HarvestYearId AND P.TraceabilityCode = V.TraceabilityCode
WHERE P.DomainId = @DomainId AND P.Id != V.PlotId
";

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            {
                using (var cmd = session.CreateSqlCommand(sqlSelect))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                    cmd.Parameters.Add(SqlQueryService.CreateNListParameter("@PlotIds", plotIdsNewCode.Select(p => Tuple.Create(p.Item1, p.Item2, p.Item3)).ToList()));
                    cmd.Parameters.Add(SqlQueryService.CreateNListParameter("@Codes", plotIdsNewCode.Select(item => item.Item4).ToList()));

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            retVal.Add(reader.GetInt32(0));
                        }
                    }

                    session.Complete();
                }
            }
            return retVal;
        }
        /// <summary>
        /// Verifie si le code de traçabilité est unique pour l'exploitation
        /// </summary>
        /// <param name="plots">Parcelles</param>
        /// <param name="connect">Connexion</param>
        /// <param name="br">BusinessResult</param>
        public static void CheckTraceabilityCodeUnicity(IEnumerable<Common.Parcels.Plot.Plot> plots, ConnectBase connect, BusinessResult br)
        {
            // Trims before testing, so whitespace-only codes are skipped. The trimmed value is
            // also what gets grouped and sent to the query.
            List<Common.Parcels.Plot.Plot> plotsWithTraceabilityCode = plots.Where(item => !string.IsNullOrEmpty(item.PlotDescription.TraceabilityCode?.Trim())).ToList();
            if (plotsWithTraceabilityCode.Count == 0)
                return;

            List<Common.Parcels.Plot.Plot> duplicatedTraceabilityPlots = new List<Common.Parcels.Plot.Plot>();

            foreach (var groupByFarmHarvestCode in plotsWithTraceabilityCode.GroupBy(p => Tuple.Create(p.PlotDescription.FarmId, p.PlotDescription.HarvestYearId, p.PlotDescription.TraceabilityCode.Trim())))
            {
                if (groupByFarmHarvestCode.Count() != 1)
                    duplicatedTraceabilityPlots.AddRange(groupByFarmHarvestCode);
            }

            BusinessResult businessResult = new BusinessResult();
            // The returned positions index plotsWithTraceabilityCode.
            List<int> indexes = GetTraceabilityCodeDuplicate(plotsWithTraceabilityCode.Select(p => Tuple.Create(p.Id, p.PlotDescription.FarmId, p.PlotDescription.HarvestYearId, p.PlotDescription.TraceabilityCode.Trim())).ToList(),
                                                            connect, businessResult);
            br.Merge(businessResult);
            foreach (int index in indexes)
            {
                Common.Parcels.Plot.Plot plot = plotsWithTraceabilityCode[index];
                duplicatedTraceabilityPlots.Add(plot);
            }

            foreach (var plot in duplicatedTraceabilityPlots)
            {
                // The message shows the untrimmed code stored on the plot.
                br.AddError(() => plot.PlotDescription.TraceabilityCode, BusinessErrorKindsPV.EntityRef.Unicity, "Core.Parcels.Plot.Message.PlotTraceabilityCodeUnicityError", plot.PlotDescription.TraceabilityCode);
            }
        }


        #region Traçability

        /// <summary>
        /// Makes the plot's traceability code free across the whole domain, not per farm. It
        /// appends "_" and a growing folio until no stored plot uses the candidate, then writes the
        /// result back onto the plot. A null businessResult is replaced so that the exception
        /// analyser always has a target.
        /// </summary>
        public void SetTraceabilityCodeUnicity(Common.Parcels.Plot.Plot plot, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(plot, "plot");
            if (businessResult == null)
                businessResult = new BusinessResult();

            // Always yields one row holding 1 or 0, so the scalar cast to Int32 below has a value
            // to read.
            const string validateTraceabilityCodeQuery = @"  IF EXISTS ( SELECT PV.Plot.Id
                                    FROM PV.Plot
                                    WHERE PV.Plot.TraceabilityCode = @TraceabilityCode
                                    AND PV.Plot.DomainId = @DomainId)
                            SELECT 1
                        ELSE
                            SELECT 0;";
            // Opens its own connection instead of taking one from the caller.
            using (Connect connect = new Connect())
            using (SqlCommand sqlCommand = connect.CreateSqlCommand(validateTraceabilityCodeQuery))
            {
                connect.Open();

                try
                {
                    bool isGenericTraceabilityCode = false;
                    // Folio starts at 1, so the first suffix tried is "_1".
                    int folio = 1;
                    // The first candidate is the unchanged code; if it is free, the plot keeps it.
                    string traceabilityCode = plot.PlotDescription.TraceabilityCode;

                    // On vérifie dans un premier temps que le numéro de traçabilité n'existe pas encore
                    // sinon on ajoute un suffixe pour différencier les numéros de traçabilité

                    while (!isGenericTraceabilityCode)
                    {
                        // The same command is reused on each pass, so its parameters are cleared
                        // before they are added again.
                        sqlCommand.Parameters.Clear();
                        sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@TraceabilityCode", traceabilityCode, false));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        Int32 valueExist = (Int32)sqlCommand.ExecuteScalar();

                        // Each candidate is built from the original code, not from the previous
                        // candidate. Example: if "ABC" is taken, it tries "ABC_1" and then
                        // "ABC_2", never "ABC_1_2".
                        if (valueExist > 0)
                        {
                            // On change le suffix dans les cas où plusieurs parcelles ont le même numéro de traçabilité dans une même requête.
                            // La longeur du code fait 12 caractères max, on redimensionne le code si plus de 12 caractères avec le folio

                            if (plot.PlotDescription.TraceabilityCode.Length + folio.ToString(CultureInfo.InvariantCulture).Length + 1 > 12)
                            {
                                // Cuts the original code so that the underscore and folio still
                                // fit in 12 characters. Example: a 12-character code with folio 3
                                // keeps its first 10 characters, then "_3", giving 12. The length
                                // check above counts the underscore, so an 11-character code
                                // with folio 3 is also cut to 12 characters.
                                traceabilityCode = plot.PlotDescription.TraceabilityCode.Substring(0, (12 - folio.ToString(CultureInfo.InvariantCulture).Length) - 1) + "_" + folio.ToString();
                            }
                            else
                            {
                                // Example: code "PARC01" with folio 2 becomes "PARC01_2", which is
                                // 8 characters and under the limit.
                                traceabilityCode = plot.PlotDescription.TraceabilityCode + "_" + folio.ToString();
                            }
                            folio++;
                        }
                        else // Le numéro de traçabilité est unique, on met à jour la parcelle
                        {
                            isGenericTraceabilityCode = true;
                            // Only the in-memory plot changes here; nothing is written to the
                            // database.
                            plot.PlotDescription.TraceabilityCode = traceabilityCode;
                        }
                    }
                }
                catch (SqlException exception)
                {
                    // On analyse l'exception pour transformer l'exception interne en business result s'il y en a
                    SqlDataExceptionHandler<Common.Parcels.Plot.Plot> analyser = new SqlDataExceptionHandlerPlot();
                    // Turns the SQL error into business errors on businessResult, then rethrows so
                    // the caller still sees the exception.
                    analyser.Analyze(exception, plot, businessResult);
                    throw;
                }

            }
        }



        #endregion
        /// <summary>
        ///  Sinistres : récupère les parcelles associées aux cultures dont l'espèce botanique a changé
        /// </summary>
        /// <param name="plotIdsNewCropIds">Liste des ids des parcelles avec l'id de la nouvelle espèce associée à la culture</param>
        /// <param name="connect">La connexion à la base</param>
        /// <param name="businessResult">Le BusinessResult pour gérer les erreurs</param>
        /// <returns>Les parcelles N° dont l'espèce botanique a changé</returns>
        public static List<int> GetBotanicalSpeciesChange(IList<Tuple<Guid, Guid>> plotIdsNewCropIds, ConnectBase connect, BusinessResult businessResult)
        {
            // Returns an empty list without querying when there is nothing to compare.
            if (plotIdsNewCropIds.Count == 0)
                return new List<int>();

            // Each tuple is a plot id and the new crop id. The old species comes from the harvest
            // the stored plot points to by CropId, and the new one from the harvest with the new
            // id. isnull maps a missing harvest or a null species to -1. Example: old 5 and new 7
            // is returned, both null is not, and null to 5 is. Plots not found in the domain are
            // dropped by the inner join.
            const string Query = @"
SELECT P.N
FROM @PlotIds_NewCropIds P
   INNER JOIN PV.Plot ON P.Value1 = PV.Plot.Id AND PV.Plot.DomainId = @DomainId
      LEFT OUTER JOIN PV.Harvest OldHarvest ON PV.Plot.DomainId = OldHarvest.DomainId AND PV.Plot.CropId = OldHarvest.Id
   LEFT OUTER JOIN PV.Harvest NewHarvest ON P.Value2 = NewHarvest.Id AND NewHarvest.DomainId = @DomainId
WHERE 
   isnull(OldHarvest.BotanicalSpeciesId, -1) <> isnull(NewHarvest.BotanicalSpeciesId, -1)
";
            List<int> indexes = new List<int>();
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                using (var cmd = session.CreateSqlCommand(Query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                    // The tuple list is passed whole, so Value1 is the plot id and Value2 is the
                    // new crop id.
                    cmd.Parameters.Add(SqlQueryService.CreateNListParameter("@PlotIds_NewCropIds", plotIdsNewCropIds));

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Collects the N value of each changed entry, the same kind of
                            // position the uniqueness helpers return.
                            indexes.Add(reader.GetInt32(0));
                        }
                    }

                    session.Complete();
                }
            }
            return indexes;
        }
    }
}
