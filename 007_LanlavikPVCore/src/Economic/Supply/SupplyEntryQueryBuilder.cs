using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Economic.Supply;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Economic.Supply
{
    // Pas de classe XmlGeneratedQueryBuilder dans le projet PV.Core.Services, on met à la main la classe générée ainsi que le QueryBuilderHelper from scratch, en attendant de voir si ce projet bougera tout seul.
    public class SupplyEntryQueryBuilder
    {
        private QueryBuilderHelper _impl;

        public QueryBuilderParamsHandling ParamsHandling { get => _impl.ParamsHandling; set => _impl.ParamsHandling = value; }
        public string KeywordsPrefix { get => _impl.KeywordsPrefix; set => _impl.KeywordsPrefix = value; }

        public IList<Guid> SupplyEntryIds { get; set; }
        public IList<Guid> FarmGroupIds { get; set; }
        public IList<Guid> FarmIds { get; set; }
        public IList<Guid> HarvestYearIds { get; set; }
        public IList<SupplyEntryKind> SupplyEntryKinds { get; set; }

        public QueriedExpressionCollection Fields { get; private set; }

        public string Select { get; private set; }
        public string From { get; private set; }
        public string Where { get; private set; }

        /// <summary>
        /// Query is only valid after Build(); before that, its three parts are null.
        /// </summary>
        public string Query { get { return Select + From + Where; } }

        public SupplyEntryQueryBuilder()
        {
            _impl = new QueryBuilderHelper();
            Fields = new QueriedExpressionCollection();
        }

        public void Build()
        {
            // Reset clears the parameters and state from an earlier Build, so the builder can be
            // reused after its filters change.
            _impl.Reset();

            BuildSelect();
            Select = _impl.Sb.ToString();
            // One buffer is shared, so it is cleared after each clause is captured to keep the
            // clauses apart.
            _impl.Sb.Clear();

            BuildFrom();
            From = _impl.Sb.ToString();
            _impl.Sb.Clear();

            BuildWhere();
            Where = _impl.Sb.ToString();
            _impl.Sb.Clear();
        }

        public void CopyParams(IList dst)
        {
            _impl.CopyParams(dst);
        }

        private void BuildSelect()
        {
            _impl.SelectClause(Fields);
        }

        private void BuildFrom()
        {
            _impl.FromClause("PV.SupplyEntry");

            // PV.Farm is only joined when a selected field uses it or farm groups are filtered.
            if (Fields.IsTableUsed("PV.Farm") || this.FarmGroupIds != null) _impl.InnerJoin(JoinType.Join, "PV.SupplyEntry", "FarmId", "PV.Farm", "FarmId");
        }

        private void BuildWhere()
        {
            _impl.WhereClause("PV.SupplyEntry");

            // Each condition gets a list that may be null; the false argument is passed through to
            // the helper the same way for each.
            _impl.WhereCondition("PV.SupplyEntry", "FarmId", this.FarmIds, false);
            _impl.WhereCondition("PV.SupplyEntry", "HarvestYearId", this.HarvestYearIds, false);
            _impl.WhereCondition("PV.SupplyEntry", "Id", this.SupplyEntryIds, false);
            // The FarmGroupId condition refers to PV.Farm, which the join above adds whenever
            // FarmGroupIds is set.
            _impl.WhereCondition("PV.Farm", "FarmGroupId", this.FarmGroupIds, false);
            var kinds = SupplyEntryKinds;
            // Kinds are passed as their int values so that they match the SupplyEntryKindId
            // column; a null list stays null.
            IList<int> kindIds = kinds == null ? null : kinds.Select(item => (int)item).ToList();
            _impl.WhereCondition("PV.SupplyEntry", "SupplyEntryKindId", kindIds, false);
        }
    }
}
