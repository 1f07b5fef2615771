/*
 * Runs database-backed business rules over leaf analyses and reports violations into a
 * BusinessResult. Each check sends the analyses as a table-valued list parameter with a domain id
 * parameter, queries PV.LeafAnalysis or PV.PlotPtAnalysis inside a DataAccessSession on the
 * caller's connection, and gathers the returned ids in a HashSet. Session errors go to a local
 * BusinessResult that is merged into the caller's one, and the Check methods turn each flagged
 * analysis into an error on the relevant property. CheckLeafAnalyzes runs the farm group check
 * first, then the number uniqueness check.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Lanlavik.Data;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Analysis.Leaf;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Core.Parcels.Plot;

namespace Lanlavik.PV.Core.Analysis.Leaf
{
    public static class LeafAnalysisRuleService
    {
        public static void CheckLeafAnalyzes(IList<LeafAnalysis> leafAnalyzes, ConnectBase conn, BusinessResult br)
        {
            // Passes the caller's connection, so the farm group check runs on that connection
            // and its transaction.
            CheckFarmGroupChangeHavingAssociationWithPlot(leafAnalyzes, conn, br);
            // Runs after the farm group check; both append to the same br, so one analysis can
            // carry errors from both rules.
            CheckNumberUnicityByLaboratory(leafAnalyzes, conn, br);
        }

        public static void CheckNumberUnicityByLaboratory(IEnumerable<LeafAnalysis> leafAnalyzes, ConnectBase connect, BusinessResult br)
        {

            var errLeafAnalyzes = GetNumberUnicityByLaboratory(leafAnalyzes, connect, br);
            // One error per flagged analysis, attached to its Number, with the number and the
            // description passed as message arguments.
            foreach (var leafAnalysis in errLeafAnalyzes)
                br.AddError(() => leafAnalysis.Description.Number, BusinessErrorKindsPV.EntityRef.EntityRefBase, ResourcesString.GetString("Core.Analysis.Leaf.Message.LeafAnalysisNumberUnicityError"), leafAnalysis.Description.Number, leafAnalysis.Description);

        }

        /// <summary>
        /// Returns the given analyses whose laboratory and number already belong to another stored
        /// analysis in the same domain. Only items with a LaboratoryId and a non-empty Number are
        /// sent, as (Id, LaboratoryId, Number) tuples in Value1 to Value3. Example: analysis a with
        /// laboratory L and number 42 is returned when PV.LeafAnalysis holds row b with L and 42; a
        /// stored row for a itself is excluded by the Id inequality, so re-saving an unchanged
        /// analysis is not flagged.
        /// </summary>
        public static IEnumerable<LeafAnalysis> GetNumberUnicityByLaboratory(IEnumerable<LeafAnalysis> leafAnalyzes, ConnectBase connect, BusinessResult br)
        {
            var locBr = new BusinessResult();
            HashSet<Guid> analyzesInError = new HashSet<Guid>();
            using (var db = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, locBr))
            {
                const string query = @"select laui.Value1 from PV.LeafAnalysis ladb
                    inner join @leafAnalyzes laui on laui.Value2 = ladb.LaboratoryId and laui.Value3 = ladb.Number and ladb.DomainId = @DomainId
                    where ladb.Id <> laui.Value1";
                using (var cmd = db.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                    cmd.Parameters.Add(SqlQueryService.CreateNListParameter("@leafAnalyzes",
                                                                            leafAnalyzes
                                                                                .Where(item => item.Description.LaboratoryId.HasValue && !string.IsNullOrEmpty(item.Description.Number))
                                                                                .Select(item => Tuple.Create(item.Id, item.Description.LaboratoryId.Value, item.Description.Number))));
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            analyzesInError.Add(reader.GetGuid(0));
                        }
                    }
                }
                db.Complete();
            }
            br.Merge(locBr);
            // Filtering the input instead of building objects from the reader keeps the caller's
            // instances and their order; leafAnalyzes is enumerated a second time here.
            return leafAnalyzes.Where(item => analyzesInError.Contains(item.Id)).ToList();
        }

        /// <summary>
        /// Permet de mettre Number à null dans le leaf analysis
        /// </summary>
        /// <param name="leafAnalyzes">List of leaf analysis</param>
        /// <returns>List of leaf analysis with Number null</returns>
        public static BusinessResult<List<LeafAnalysis>> SetNumberUnicityByLaboratory(IEnumerable<LeafAnalysis> leafAnalyzes)
        {
            ParameterHelper.CheckNullParameter(leafAnalyzes, "leafAnalyzes");
            var br = new BusinessResult<List<LeafAnalysis>>();
            //copie defensive
            br.Value = new List<LeafAnalysis>();
            // Each item is changed in place, so the caller's objects also lose their Number; only
            // the containing list is new.
            foreach (var leafAnalysis in leafAnalyzes)
            {
                leafAnalysis.Description.Number = null;
                br.Value.Add(leafAnalysis);
            }

            return br;
        }

        public static void CheckFarmGroupChangeHavingAssociationWithPlot(IEnumerable<LeafAnalysis> leafAnalyzes, ConnectBase connect, BusinessResult br)
        {
            var errLeafAnalyzes = GetFarmGroupChangeHavingAssociationWithPlot(leafAnalyzes, connect, br);
            foreach (var leafAnalysis in errLeafAnalyzes)
                br.AddError(() => leafAnalysis.Description.FarmGroupId, BusinessErrorKindsPV.EntityRef.EntityRefBase, ResourcesString.GetString("Core.Analysis.Leaf.Message.FarmGroupChangedError"));
        }

        /// <summary>
        /// Returns the given analyses whose submitted FarmGroupId differs from the stored one while
        /// the stored analysis is referenced by a PV.PlotPtAnalysis row in the domain. Analyses not
        /// yet stored find no row in the join and are never flagged.
        /// </summary>
        private static List<LeafAnalysis> GetFarmGroupChangeHavingAssociationWithPlot(IEnumerable<LeafAnalysis> leafAnalyzes, ConnectBase connect, BusinessResult br)
        {
            var locBr = new BusinessResult();
            using (var db = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, locBr))
            {
                HashSet<Guid> analyzesFarmGroupChangedAssociationWithPlot = new HashSet<Guid>();
                const string query = @"select laui.Value1 as Id, laui.Value2 as FarmGroupId, ladb.FarmGroupId from PV.LeafAnalysis ladb
                        inner join @leafAnalyzes laui on laui.Value1 = ladb.Id and ladb.domainId = @DomainId
                        where laui.Value2 <> ladb.FarmGroupId
                            and ladb.Id in (select p.LeafAnalysisId from PV.PlotPtAnalysis p where p.domainid = @DomainId)";
                using (var cmd = db.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateNListParameter("@leafAnalyzes",
                                                                            leafAnalyzes.Select(item => Tuple.Create(item.Id, item.Description.FarmGroupId))));
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            analyzesFarmGroupChangedAssociationWithPlot.Add(reader.GetGuid(0));
                        }
                    }
                    db.Complete();
                }
                br.Merge(locBr);
                return leafAnalyzes.Where(item => analyzesFarmGroupChangedAssociationWithPlot.Contains(item.Id)).ToList();
            }
        }

        /// <summary>
        /// Returns the subset of ids referenced by PV.PlotPtAnalysis within the domain; ids with no
        /// reference are absent, and repeated references collapse into one set entry.
        /// </summary>
        public static HashSet<Guid> CheckLeafAnalyzesUsed(IEnumerable<Guid> ids, ConnectBase connect, BusinessResult br)
        {
            var locBr = new BusinessResult();
            HashSet<Guid> analyzesFarmGroupChangedAssociationWithPlot = new HashSet<Guid>();
            using (var db = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, locBr))
            {
                const string query = @"
select ppa.LeafAnalysisId from PV.PlotPtAnalysis ppa
inner join @leafAnalyzes la
    on la.Id = ppa.LeafAnalysisId and ppa.DomainId = @DomainId";
                using (var cmd = db.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@leafAnalyzes", ids));
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            analyzesFarmGroupChangedAssociationWithPlot.Add(reader.GetGuid(0));
                        }
                    }
                }
                db.Complete();
            }
            br.Merge(locBr);
            return analyzesFarmGroupChangedAssociationWithPlot;
        }
    }
}
