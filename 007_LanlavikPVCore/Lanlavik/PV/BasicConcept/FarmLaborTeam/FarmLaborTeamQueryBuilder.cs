using System;
using System.Globalization;
using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.BasicConcept.FarmLaborTeam
{
    /// <summary>
    /// Writes the T-SQL of the farm labor teams (PV.FarmLaborTeam, alias FLT) and of their compositions
    /// (PV.FarmLaborTeamComposition). Values are parameters (prefix, by default "@"); a builder given a sync
    /// context writes its insert, update and delete under the change-tracking context (@ContextId), so the
    /// synchronisation can tell its own writes from the applications'.
    /// </summary>
    public class FarmLaborTeamQueryBuilder
    {
        private string _prefix = "@";

        /// <summary>Sync context of the writes; null when the writes come from an application.</summary>
        public Guid? ContextId { get; private set; }

        public int SyncDomainId { get; private set; }

        public static FarmLaborTeamQueryBuilder Create() => new FarmLaborTeamQueryBuilder();

        /// <summary>Prefix of the parameter names.</summary>
        public FarmLaborTeamQueryBuilder SetPrefix(string prefix)
        {
            _prefix = prefix;
            return this;
        }

        public FarmLaborTeamQueryBuilder WithContext(Guid contextId, int syncDomainId)
        {
            ContextId = contextId;
            SyncDomainId = syncDomainId;
            return this;
        }

        /// <summary>The value to bind to @ContextId ("guid_domainId"), or null without a sync context.</summary>
        public string ContextIdValue => ContextId.HasValue ? SyncSqlQueryService.GetContextId(ContextId.Value, SyncDomainId) : null;

        private string P(string name) => _prefix + name;

        /// <summary>Puts each statement under the sync context (declared once) when the builder has one.</summary>
        private string WithContextPrefix(params string[] statements)
        {
            if (!ContextId.HasValue) return string.Concat(statements);
            string text = SyncSqlQueryService.ContextDeclare;
            foreach (string statement in statements) text += SyncSqlQueryService.GetContextSetAndWith(string.Empty) + statement;
            return text;
        }

        private string DeleteCompositionsStatement() => string.Format(CultureInfo.InvariantCulture, @"DELETE PV.FarmLaborTeamComposition
WHERE FarmLaborTeamId IN (SELECT Id FROM {0}) AND DomainId = {1};", P("FarmLaborTeamIds"), P("DomainId"));

        /// <summary>The teams of the domain (one row a team, without compositions).</summary>
        public string LoadQuery() => string.Format(CultureInfo.InvariantCulture, @"SELECT FLT.Id, FLT.Name, FLT.Comment, FLT.IsVisible, FLT.FarmGroupId
FROM PV.FarmLaborTeam FLT
WHERE FLT.DomainId = {0}", P("DomainId"));

        /// <summary>The compositions of the teams whose ids are in the table parameter FarmLaborTeamIds.</summary>
        public string LoadCompositionsQuery() => string.Format(CultureInfo.InvariantCulture, @"SELECT FLTC.FarmLaborTeamId, FLTC.HarvestYearId, FLTC.ThirdId
FROM PV.FarmLaborTeamComposition FLTC
WHERE FLTC.DomainId = {0} AND FLTC.FarmLaborTeamId IN (SELECT Id FROM {1})
ORDER BY FLTC.FarmLaborTeamId, FLTC.HarvestYearId", P("DomainId"), P("FarmLaborTeamIds"));

        /// <summary>Inserts one team (its compositions through <see cref="InsertCompositionQuery"/>).</summary>
        public string InsertQuery() => WithContextPrefix(string.Format(CultureInfo.InvariantCulture, @"INSERT INTO PV.FarmLaborTeam (Id, Name, Comment, IsVisible, FarmGroupId, DomainId)
VALUES ({0}, {1}, {2}, {3}, {4}, {5});", P("Id"), P("Name"), P("Comment"), P("IsVisible"), P("FarmGroupId"), P("DomainId")));

        /// <summary>Inserts one composition row (a third of a team for a harvest year).</summary>
        public string InsertCompositionQuery() => WithContextPrefix(string.Format(CultureInfo.InvariantCulture, @"INSERT INTO PV.FarmLaborTeamComposition (FarmLaborTeamId, HarvestYearId, ThirdId, DomainId)
VALUES ({0}, {1}, {2}, {3});", P("FarmLaborTeamId"), P("HarvestYearId"), P("ThirdId"), P("DomainId")));

        /// <summary>Updates one team; its compositions are then written again (<see cref="DeleteCompositionsQuery"/>, <see cref="InsertCompositionQuery"/>).</summary>
        public string UpdateQuery() => WithContextPrefix(string.Format(CultureInfo.InvariantCulture, @"UPDATE PV.FarmLaborTeam
SET Name = {1}, Comment = {2}, IsVisible = {3}, FarmGroupId = {4}
WHERE Id = {0} AND DomainId = {5};", P("Id"), P("Name"), P("Comment"), P("IsVisible"), P("FarmGroupId"), P("DomainId")));

        /// <summary>Deletes the compositions of the teams whose ids are in the table parameter FarmLaborTeamIds.</summary>
        public string DeleteCompositionsQuery() => WithContextPrefix(DeleteCompositionsStatement());

        /// <summary>Deletes the teams whose ids are in the table parameter FarmLaborTeamIds (their compositions first).</summary>
        public string DeleteQuery() => WithContextPrefix(DeleteCompositionsStatement(), string.Format(CultureInfo.InvariantCulture, @"DELETE PV.FarmLaborTeam
WHERE Id IN (SELECT Id FROM {0}) AND DomainId = {1};", P("FarmLaborTeamIds"), P("DomainId")));

        /// <summary>Deletes the teams of the farm groups in the table parameter FarmGroupIds.</summary>
        public string DeleteByFarmGroupIdsQuery() => WithContextPrefix(string.Format(CultureInfo.InvariantCulture, @"DELETE PV.FarmLaborTeam
WHERE FarmGroupId IN (SELECT Id FROM {0}) AND DomainId = {1};", P("FarmGroupIds"), P("DomainId")));

        /// <summary>Deletes the compositions of the teams of the farm groups in @FarmGroupIds.</summary>
        public static string DeleteCompositionsByFarmGroupIdsQuery() => @"DELETE FLTC
FROM PV.FarmLaborTeamComposition FLTC
INNER JOIN PV.FarmLaborTeam FLT ON FLT.Id = FLTC.FarmLaborTeamId AND FLT.DomainId = FLTC.DomainId
WHERE FLT.FarmGroupId IN (SELECT Id FROM @FarmGroupIds) AND FLT.DomainId = @DomainId;";
    }
}
