namespace Lanlavik.PV.Core.Economic.Supply.QueryBuilder
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    using Lanlavik.PV.Common;

    /// <summary>
    /// Classe permettant de créer une requête (qui requête des stocks) en fonction du langage SQL.
    /// </summary>
    public class StockQueryBuilder
    {
        /// <summary>
        /// Holds the string buffer, the parameters and the keyword prefix shared by every clause.
        /// </summary>
        private readonly QueryBuilderHelper _impl;

        public QueryBuilderParamsHandling ParamsHandling
        {
            get { return _impl.ParamsHandling; }
            set { _impl.ParamsHandling = value; }
        }

        public IList<Guid> SupplyIds { get; set; }

        public IList<Guid> FarmIds { get; set; }

        public IList<Guid> HarvestYearIds { get; set; }

        public QueriedExpressionCollection Fields { get; private set; }

        public string Select { get; private set; }

        public string From { get; private set; }

        public string Where { get; private set; }

        /// <summary>
        /// Empty until Build has been called, and it does not change when the id lists or Fields
        /// change until Build runs again.
        /// </summary>
        public string Query
        {
            get { return Select + From + Where; }
        }

        public void CopyParams(IList dst)
        {
            _impl.CopyParams(dst);
        }

        /// <summary>
        /// Prefixe mis devant les mots clés SQL.
        /// </summary>
        public string KeywordsPrefix
        {
            get { return _impl.KeywordsPrefix; }
            set { _impl.KeywordsPrefix = value; }
        }

        /// <summary>
        /// Initialise une nouvelle instance de la classe <see cref="StockQueryBuilder"/>.
        /// </summary>
        public StockQueryBuilder()
        {
            _impl = new QueryBuilderHelper();
            Fields = new QueriedExpressionCollection();
        }

        /// <summary>
        /// Crée la string contenant la requête en fonction du langage SQL.
        /// </summary>
        /// <remarks>Permet de créer le string devant être retourné par <see cref="Query"/>.</remarks>
        public void Build()
        {
            // Reset runs first so that a previous build leaves nothing behind. The buffer is
            // cleared after each part so that Select, From and Where each hold only their own
            // clause. Fields and the id lists must be set before calling.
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

        /// <summary>
        /// Construit la partie SELECT de la requête.
        /// </summary>
        private void BuildSelect()
        {
            _impl.SelectClause(Fields);
        }

        /// <summary>
        /// Construit la partie FROM de la requête.
        /// </summary>
        private void BuildFrom()
        {
            _impl.FromClause("PV.StockSupply");
            // PV.SupplyPrice is joined only when a queried field uses it. The left outer join
            // keeps stock rows that have no matching price, matched on harvest year, farm and
            // supply.
            if (NeedSupplyPriceJoin)
            {
                _impl.Join(
                    joinType: QueryBuilderJoinTypes.LeftOuterJoin,
                    leftTableName: "PV.StockSupply",
                    leftColNames: new[] { "HarvestYearId", "FarmId", "SupplyId" },
                    rightTableName: "PV.SupplyPrice",
                    rightColNames: new[] { "HarvestYearId", "FarmId", "SupplyId" });
            }
        }

        /// <summary>
        /// Construit la partie WHERE de la requête.
        /// </summary>
        private void BuildWhere()
        {
            // Each id list adds its own condition on PV.StockSupply, so the filters are combined
            // for farm, harvest year and supply.
            _impl.WhereClause("PV.StockSupply");
            _impl.WhereCondition("PV.StockSupply", "FarmId", FarmIds);
            _impl.WhereCondition("PV.StockSupply", "HarvestYearId", HarvestYearIds);
            _impl.WhereCondition("PV.StockSupply", "SupplyId", SupplyIds);
        }

        private bool NeedSupplyPriceJoin => NeedTable("PV.SupplyPrice");

        private bool NeedTable(string tableName)
        {
            return Fields.IsTableUsed(tableName);
        }
    }
}
