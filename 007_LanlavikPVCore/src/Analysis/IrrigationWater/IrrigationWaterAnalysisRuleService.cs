using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Analysis.IrrigationWater;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Data.SqlClient;


namespace Lanlavik.PV.Core.Analysis.IrrigationWater
{
    /// <summary>
    /// 	<para>
    /// 	    Service regroupant les règles sur les analyses d'eau d'irrigation.
    /// 	</para>
    /// </summary>
    public static class IrrigationWaterAnalysisRuleService
	{
		/// <summary>
		/// 	<para>
		/// 	    Rassembles les contrôles avant ajouts, modifications des analyses d'eau d'irrigation.
		/// 	</para>
		/// </summary>
		/// <param name="br">Résultat de la validation métier.</param>
		/// <param name="conn">La connexion.</param>
		/// <param name="irrigationWaterAnalyzes">Liste d'analyses d'eau d'irrigation.</param>
		public static void CheckIrrigationWaterAnalyzes(IList<IrrigationWaterAnalysis> irrigationWaterAnalyzes, ConnectBase conn, BusinessResult br)
		{
            // Passes the caller's connection, so the farm-group check runs on that connection
            // and its transaction, like the number check.
            CheckFarmGroupChangeHavingAssociationWithPlot(irrigationWaterAnalyzes, conn, br);
            CheckNumberUnicityByLaboratory(irrigationWaterAnalyzes, conn, br);
		}

        /// <summary>
        /// 	<para>
        /// 	    Vérifie l'unicité du numéro de l'analyse pour le laboratoire sélectionné.
        /// 	</para>
        /// </summary>
        private static void CheckNumberUnicityByLaboratory(IEnumerable<IrrigationWaterAnalysis> analyzes, ConnectBase connect, BusinessResult br)
        {
            // Only analyses with both a laboratory and a non-empty number take part; with none
            // left no query is run.
            var analyzesToCheck = analyzes.Where(item => !item.Description.LaboratoryId.IsNullOrEmpty() && !string.IsNullOrEmpty(item.Description.Number)).ToList();
            if (analyzesToCheck.Count == 0)
            {
                return;
            }

            // Data-access errors go to a separate result first and are merged in, so they come
            // before the per-analysis unicity errors.
            var brTemp = new BusinessResult();
            var analyzesInError = GetNumberUnicityByLaboratory(analyzesToCheck, connect, brTemp);
            br.Merge(brTemp);

            foreach (var analysis in analyzesInError)
            {
                // One error is added per clashing analysis in the submitted list, keyed on its
                // Number property.
                br.AddError(() => analysis.Description.Number, BusinessErrorKindsPV.EntityRef.Unicity, "Core.Analysis.IrrigationWater.Message.NumberUnicityByLaboratoryError", analysis.Description.Number);
            }
        }

        /// <summary>
        /// 	<para>
        /// 	    Retourne les analyses dont le numéro est déjà pris par une autre analyse du même lab.
        /// 	</para>
        /// </summary>
        private static List<IrrigationWaterAnalysis> GetNumberUnicityByLaboratory(IEnumerable<IrrigationWaterAnalysis> analyzes, ConnectBase connect, BusinessResult br)
        {
            // Each tuple is (analysis id, laboratory id, number), read by the query as Value1,
            // Value2 and Value3; Value is safe because the filter above left only analyses with a
            // laboratory.
            var tableAnalyzes = analyzes.Select(item => Tuple.Create(item.Id, item.Description.LaboratoryId.Value, item.Description.Number)).ToList();
            // A row means another stored analysis in the same domain and laboratory has this
            // number; excluding the same Id lets an analysis keep its own number when saved again.
            const string SQL_QUERY = @"
SELECT UI.Value1
FROM PV.IrrigationWaterAnalysis as DB
INNER JOIN @analyzesUI as UI ON UI.Value2 = DB.LaboratoryId AND UI.Value3 = DB.Number AND DB.DomainId = @DomainId
WHERE UI.Value1 <> DB.Id";
            // A set, because one submitted analysis can match several stored rows yet must be
            // reported once.
            var analyzesIdsInError = new HashSet<Guid>();
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            {
                using (var cmd = session.CreateSqlCommand(SQL_QUERY))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                    cmd.Parameters.Add(SqlQueryService.CreateNListParameter("@analyzesUI", tableAnalyzes));
                    using (var dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            analyzesIdsInError.Add(dr.GetGuid(0));
                        }
                    }
                    session.Complete();
                }
            }
            // Maps ids back to the caller's own objects, keeping input order.
            return analyzes.Where(item => analyzesIdsInError.Contains(item.Id)).ToList();
        }

        /// <summary>
        /// 	<para>
        /// 		Force l'initialisation des numéros des analyses du tableau passé en paramètre.<br/>
        /// 		Les objets analyse retournés sont les mêmes que ceux passés en paramètre.
        /// 	</para>
        /// 	<para>Ne doit être appelé que pour l'initialisation depuis l'IHM.</para>
        /// </summary>
        /// <param name="irrigationWaterAnalyzes"> La liste des analyses modifiées.</param>
        /// <returns>Retourne la liste des objets modifiés. Les objets ont bien été initialisés dans la colonne.</returns>
        public static BusinessResult<List<IrrigationWaterAnalysis>> SetNumberUnicityByLaboratory(IEnumerable<IrrigationWaterAnalysis> irrigationWaterAnalyzes)
        {
            // Clears each number in place, so the returned list holds the very instances that were
            // passed, not copies.
            ParameterHelper.CheckNullParameter(irrigationWaterAnalyzes, nameof(irrigationWaterAnalyzes));
            var br = new BusinessResult<List<IrrigationWaterAnalysis>>();
            br.Value = new List<IrrigationWaterAnalysis>();
            foreach (var item in irrigationWaterAnalyzes)
            {
                item.Description.Number = null;
                br.Value.Add(item);
            }
            return br;
        }

        /// <summary>
		///     <para>
		///         Recherche les analyses d'eau d'irrigation dont la liaison avec les pâtures n'autorise pas la modification de
		///         groupe exploitation.
		///     </para>
		/// </summary>
		/// <param name="br">L'état métier des envois.</param>
		/// <param name="connect">La connexion de base de données sur laquelle se fait la recherche.</param>
		/// <param name="irrigationWaterAnalyzes">Liste d'analyses d'eau d'irrigation.</param>
        private static void CheckFarmGroupChangeHavingAssociationWithPlot(IEnumerable<IrrigationWaterAnalysis> irrigationWaterAnalyzes, ConnectBase connect, BusinessResult br)
        {
            // Adds one error per analysis whose farm group changed while plots still reference it.
            foreach (var irrigationWaterAnalysis in GetFarmGroupChangeHavingAssociationWithPlot(irrigationWaterAnalyzes, connect, br))
            {
                br.AddError(() => irrigationWaterAnalysis.Description.FarmGroupId, BusinessErrorKindsPV.EntityRef.EntityRefBase, ResourcesString.GetString("Core.Analysis.IrrigationWater.Message.FarmGroupChangedError"));
            }
		}

        /// <summary>
        ///     <para>
        ///         Retourne la liste d'analyses d'eau d'irrigation dont la liaison avec les pâtures n'autorise pas la modification
        ///         de
        ///         groupe exploitation.
        ///     </para>
        /// </summary>
        /// <param name="br">L'état métier des envois.</param>
        /// <param name="connect">La connexion de base de données sur laquelle se fait la recherche.</param>
        /// <param name="irrigationWaterAnalyzes">Liste d'analyses d'eau d'irrigation.</param>
        private static List<IrrigationWaterAnalysis> GetFarmGroupChangeHavingAssociationWithPlot(IEnumerable<IrrigationWaterAnalysis> irrigationWaterAnalyzes, ConnectBase connect, BusinessResult br)
        {
            var tempBr = new BusinessResult();
            // Errors are collected into tempBr and merged only after the query finishes.
            using (var session = new DataAccessSession<Core.Parcels.Plot.SqlDataExceptionHandlerPlot>(connect, tempBr))
            {
                var analyzesFarmGroupChangedAssociationWithPlot = new HashSet<Guid>();
                // Matches a submitted analysis only when its farm group differs from the stored
                // one and at least one plot in the domain references it; new analyses are not in
                // the table and never match.
                const string SQL_QUERY = @"
SELECT iwaui.Value1 AS Id, 
       iwaui.Value2 AS FarmGroupId, 
       iwadb.FarmGroupId 
FROM PV.IrrigationWaterAnalysis iwadb
INNER JOIN @irrigationWaterAnalyzes iwaui 
    ON iwaui.Value1 = iwadb.Id 
    AND iwadb.domainId = @DomainId
WHERE iwaui.Value2 <> iwadb.FarmGroupId
    AND iwadb.Id IN (
        SELECT p.IrrigationWaterAnalysisId 
        FROM PV.PlotPtAnalysis p 
        WHERE p.domainid = @DomainId
    )";
                using (var cmd = session.CreateSqlCommand(SQL_QUERY))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                    // Each tuple is (analysis id, farm group id), read by the query as Value1 and
                    // Value2.
                    cmd.Parameters.Add(SqlQueryService.CreateNListParameter("@irrigationWaterAnalyzes", irrigationWaterAnalyzes.Select(item => Tuple.Create(item.Id, item.Description.FarmGroupId))));
                    using (var dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            analyzesFarmGroupChangedAssociationWithPlot.Add(dr.GetGuid(0));
                        }
                    }
                    session.Complete();
                }
                br.Merge(tempBr);

                return irrigationWaterAnalyzes.Where(item => analyzesFarmGroupChangedAssociationWithPlot.Contains(item.Id)).ToList();
            }
        }

        /// <summary>
        /// 	<para>Vérifie si les analyses d'eau d'irrigation sont utilisées par des parcelles.</para>
        /// </summary>
        /// <param name="ids">La liste des identifiants des analyses à vérifier.</param>
        /// <param name="connect">La connection à utiliser.</param>
        /// <param name="br">Le l'état métier des contrôles.</param>
        /// <returns>Retourne la liste des identifiants des analyses qui sont utilisées.</returns>
        public static HashSet<Guid> CheckIrrigationWaterAnalyzesUsed(IEnumerable<Guid> ids, ConnectBase connect, BusinessResult br)
        {
            var tempBr = new BusinessResult();

            var inUseIds = new HashSet<Guid>();
            // An empty id list returns an empty set without touching the database.
            if (!ids.Any())
            {
                return inUseIds;
            }

            // DISTINCT returns each id once even when several plots reference the same analysis.
            const string SQL_QUERY = @"
SELECT DISTINCT ppa.IrrigationWaterAnalysisId 
FROM PV.PlotPtAnalysis ppa
WHERE ppa.IrrigationWaterAnalysisId IN (SELECT Id FROM @irrigationWaterAnalyzes)
    AND ppa.DomainId = @DomainId";
            // Unlike the other queries here, this command runs straight on the connection with no
            // data-access session, so tempBr receives nothing and the merge below adds nothing.
            using (var cmd = connect.CreateSqlCommand(SQL_QUERY))
            {
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@irrigationWaterAnalyzes", ids));
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        inUseIds.Add(reader.GetGuid(0));
                    }
                }
            }

            br.Merge(tempBr);
            return inUseIds;
        }
    }
}
