/*
 * Assembles a SQL SELECT over PV.HarvestInvoice from optional filter lists and a set of queried
 * fields, with QueryBuilderHelper producing the clause text and parameters. Callers set the
 * filters and Fields, call Build, then read Query and copy the parameters into their command with
 * CopyParams. Build resets the helper and writes each clause into the helper's shared
 * StringBuilder, capturing and clearing it between clauses.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Economic.Harvest;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Economic.Harvest
{
	public class HarvestInvoiceQueryBuilder
	{
        public HarvestInvoiceQueryBuilder()
        {
            _impl = new QueryBuilderHelper();
            Fields = new QueriedExpressionCollection();
        }

        /// <summary>
        /// Use HarvestInvoiceIds to load specific harvest invoices by Id
        /// </summary>
        public IList<Guid> HarvestInvoiceIds { get; set; }

        /// <summary>
        /// Use FarmGroupIds to load harvest invoices for a farm group
        /// </summary>
        public IList<Guid> FarmGroupIds { get; set; }

        /// <summary>
        /// Use FarmIds to load harvest invoices for a particular farm
        /// </summary>
        public IList<Guid> FarmIds { get; set; }

        /// <summary>
        /// Use HarvestYearIds to load harvest invoices for a particular harvest year
        /// </summary>
        public IList<Guid> HarvestYearIds { get; set; }

        /// <summary>
        /// Use HarvestInvoiceKinds to load harvest invoices corresponding to a harvest invoice kind
        /// </summary>
        public IList<HarvestInvoiceKind> HarvestInvoiceKinds { get; set; }

        public QueriedExpressionCollection Fields { get; private set; }

        private readonly QueryBuilderHelper _impl;
        /// <summary>
        /// ParamsHandling and KeywordsPrefix are stored in the helper, not in this builder.
        /// </summary>
        public QueryBuilderParamsHandling ParamsHandling { get { return _impl.ParamsHandling; } set { _impl.ParamsHandling = value; } }
        public string KeywordsPrefix { get { return _impl.KeywordsPrefix; } set { _impl.KeywordsPrefix = value; } }

        public string Select { get; private set; }

        public string From { get; private set; }

        public string Where { get; private set; }

        /// <summary>
        /// Before Build runs, the three parts are null, and concatenating them gives an empty
        /// string.
        /// </summary>
        public string Query { get { return Select + From + Where; } }

        public void Build()
        {
            // Reset comes first so each Build starts from the helper's initial state.
            _impl.Reset();

            BuildSelect();
            Select = _impl.Sb.ToString();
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
            _impl.FromClause("PV.HarvestInvoice");

            // The farm join is needed for farm fields and also whenever FarmGroupIds is set,
            // because the farm group condition filters on PV.Farm.FarmGroupId.
            if (Fields.IsTableUsed("PV.Farm") || FarmGroupIds != null)
            {
                _impl.InnerJoin(1, "PV.HarvestInvoice", "FarmId", "PV.Farm", "FarmId");
            }
        }

        private void BuildWhere()
        {
            _impl.WhereClause("PV.HarvestInvoice");
            _impl.WhereCondition("PV.HarvestInvoice", "FarmId", FarmIds, false);
            _impl.WhereCondition("PV.HarvestInvoice", "HarvestYearId", HarvestYearIds, false);
            _impl.WhereCondition("PV.HarvestInvoice", "Id", HarvestInvoiceIds, false);
            _impl.WhereCondition("PV.Farm", "FarmGroupId", FarmGroupIds, false);
            // Kinds are converted to their integer values to match the HarvestInvoiceKindId
            // column, and a null kind list stays null.
            IList<int> harvestInvoiceKinds = HarvestInvoiceKinds?.Select(item => (int)item).ToList();
            _impl.WhereCondition("PV.HarvestInvoice", "HarvestInvoiceKindId", harvestInvoiceKinds, false);
        }
    }
}
