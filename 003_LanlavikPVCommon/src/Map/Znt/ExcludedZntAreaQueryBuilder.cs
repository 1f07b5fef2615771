/*
 * Builds a Transact-SQL select over PV.ExcludedZntArea with optional paging, id-list and
 * rectangle-intersection conditions and an order by. Build resets the shared QueryBuilderHelper
 * and writes the select, from, where and order by clauses in turn into its string builder, storing
 * each in Select, From, Where and OrderBy; Query joins the four. Plot and farm joins are added
 * when selected or sorting fields use those tables, or when the harvest year, farm or farm group
 * filters are set. The map object join, aliased MapObject, is added when fields need it or a
 * rectangle list is given. Parameters added while building, including the rectangle parameters,
 * are read through Params or CopyParams.
 */
using Lanlavik.IC.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Map.Znt
{
    /// <summary>
    ///     ExcludedZntArea Query Builder
    /// </summary>
    public class ExcludedZntAreaQueryBuilder
    {
        /// <summary>Ids to filter</summary>
        public IList<Guid> Ids { get; set; }

        /// <summary>MapObjectIds to filter</summary>
        public IList<Guid> MapObjectIds { get; set; }

        /// <summary>HarvestYearIds to filter</summary>
        public IList<Guid> HarvestYearIds { get; set; }

        /// <summary>FarmIds to filter</summary>
        public IList<Guid> FarmIds { get; set; }

        /// <summary>FarmGroups to filter</summary>
        public IList<Guid> FarmGroupIds { get; set; }

        /// <summary>PlotIds to filter</summary>
        public IList<Guid> PlotIds { get; set; }

        /// <summary>ZntKind to filter</summary>
		public List<Guid> ZntKindIds { get; set; }

        /// <summary>Result must contain only MapObjects intersecting the specified rectangle</summary>
        public IList<Rectangle2d> Intersecting { get; set; }

        /// <summary>MaxRecord</summary>
        public int MaxRecord { get; set; } = -1;

        /// <summary>Minimum Id (paging)</summary>
        public Guid? MinId { get; set; } = null;

        /// <summary>Minimum MapObjectId (paging)</summary>
        public Guid? MinMapObjectId { get; set; } = null;

        /// <summary>Minimum PlotId (paging)</summary>
        public Guid? MinPlotId { get; set; } = null;

        /// <summary>Use select distinct query</summary>
        public bool Distinct { get; set; } = false;

        /// <summary>
        /// These are the selected columns, and the tables they use also decide which joins
        /// BuildFrom adds.
        /// </summary>
        public QueriedExpressionCollection Fields { get; private set; } = new();

        /// <summary>
        /// Columns for the order by clause; their tables count towards the join decisions too.
        /// </summary>
        public QueriedExpressionCollection SortingFields { get; private set; } = new();

        private readonly QueryBuilderHelper _impl = new();
        public string KeywordsPrefix { get => _impl.KeywordsPrefix; set => _impl.KeywordsPrefix = value; }

        public string Select { get; private set; }
        public string From { get; private set; } /* aka 'from clause' */
        public string Where { get; private set; } /* aka 'where clause' */
        public string OrderBy { get; private set; }

        /// <returns>The generated Transact SQL query (select)</returns>
        public string Query => Select + From + Where + OrderBy;

        public List<Microsoft.Data.SqlClient.SqlParameter> Params => _impl.Params;
        public void CopyParams(IList dst) => _impl.CopyParams(dst);

        public ExcludedZntAreaQueryBuilder()
        {
        }

        /// <summary>
        /// Each clause is captured and the builder cleared before the next, so Select, From, Where
        /// and OrderBy hold only their own text. Call this after every filter and field is set.
        /// </summary>
        public void Build()
        {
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
            BuildOrderBy();
            OrderBy = _impl.Sb.ToString();

            _impl.Sb.Clear();
        }

        private void BuildSelect() => _impl.SelectClause(Fields, MaxRecord, Distinct);

        private void BuildFrom()
        {
            // No table hints are used here; join needs come from Fields and SortingFields alone.
            _impl.FromClause("PV.ExcludedZntArea");

            if (NeedMapObjectJoin)
            {
                // The joined table is PV.MapObjectExcludedZntArea under the alias MapObject; the
                // nested joins and the intersection conditions refer to that alias.
                _impl.InnerJoin(1, "PV.ExcludedZntArea", "MapObjectId", "PV.MapObjectExcludedZntArea", "Id", "MapObject");
                if (NeedSpatialReferenceSystemJoin)
                {
                    _impl.InnerJoin(2, "MapObject", "SpatialReferenceSystemId", "PV_System.SpatialReferenceSystem", "Id", null, SqlQueryService.GetLanlavikDomainId());
                }
                if (NeedObjectBusinessKindJoin)
                {
                    _impl.InnerJoin(2, "MapObject", "ObjectBusinessKindId", "PV.ObjectBusinessKind", "Id");
                }
            }
            if (NeedPlotJoin)
            {
                _impl.InnerJoin(1, "PV.ExcludedZntArea", "PlotId", "PV.Plot", "Id");
                // NeedPlotJoin includes NeedFarmJoin, so the farm join, which starts from PV.Plot,
                // always has its parent.
                if (NeedFarmJoin)
                {
                    _impl.InnerJoin(2, "PV.Plot", "FarmId", "PV.Farm", "FarmId");
                }
            }
            if (NeedZntKindJoin)
            {
                _impl.InnerJoin(1, "PV.ExcludedZntArea", "ZntKindId", "PV.ZNTKind", "Id", null, SqlQueryService.GetLanlavikDomainId());
            }
        }

        private void BuildWhere()
        {
            _impl.WhereClause("PV.ExcludedZntArea");
            // The Id, MapObjectId and PlotId paging keys are compared with strict greater-than.
            _impl.WhereCondition("PV.ExcludedZntArea", "Id", MinId, QueryBuilderCompOperators.Greater, "@MinId");
            _impl.WhereCondition("PV.ExcludedZntArea", "MapObjectId", MinMapObjectId, QueryBuilderCompOperators.Greater, "@MinMapObjectId");
            _impl.WhereCondition("PV.ExcludedZntArea", "PlotId", MinPlotId, QueryBuilderCompOperators.Greater, "@MinPlotId");
            _impl.WhereCondition("PV.ExcludedZntArea", "Id", Ids, nullReturn: false);
            _impl.WhereCondition("PV.ExcludedZntArea", "MapObjectId", MapObjectIds, nullReturn: false);
            _impl.WhereCondition("PV.ExcludedZntArea", "PlotId", PlotIds, nullReturn: false);
            _impl.WhereCondition("PV.ExcludedZntArea", "ZNTKindId", ZntKindIds, nullReturn: false);
            // Harvest year and farm are read from PV.Plot, and farm group from PV.Farm. These
            // filters therefore depend on the plot and farm joins that NeedPlotJoin and
            // NeedFarmJoin switch on.
            _impl.WhereCondition("PV.Plot", "HarvestYearId", HarvestYearIds, nullReturn: false);
            _impl.WhereCondition("PV.Plot", "FarmId", FarmIds, nullReturn: false);
            _impl.WhereCondition("PV.Farm", "FarmGroupId", FarmGroupIds, nullReturn: false);
            // A non-null but empty rectangle list matches no rows, since no rectangle can be
            // intersected; callers should pass null when they want no rectangle filter.
            if (Intersecting != null)
            {
                // All rectangles sit in one parenthesised AND group joined by OR; with two
                // rectangles the text is AND ( (cond 0) OR (cond 1) ).
                _impl.AppendIndent(1).AppendLine("AND (");
                if (Intersecting.Count == 0)
                {
                    _impl.AppendIndent(2).AppendLine("1 = 0");
                }
                for (var i = 0; i < Intersecting.Count; ++i)
                {
                    _impl.AppendIndent(2);
                    if (i != 0)
                    {
                        _impl.Append("OR ");
                    }
                    // The same index i goes to the SQL text and to the rectangle parameters, so
                    // each condition refers to its own parameter names.
                    _impl.AppendLine("({0})", MapObjectQueryHelper.GetSqlWhereIsIntersecting("MapObject", i));
                    _impl.Params.AddRange(MapObjectQueryHelper.GetRectangleParameters(Intersecting[i], i));
                }
                _impl.AppendIndent(1).AppendLine(")");
            }
        }

        private void BuildOrderBy() => _impl.OrderByClause(SortingFields);

        private bool NeedTable(string tableName) => Fields.IsTableUsed(tableName) || SortingFields.IsTableUsed(tableName);

        /// <summary>
        /// MapObject here is the alias from BuildFrom, not a table name. Any non-null rectangle
        /// list, even an empty one, forces the join.
        /// </summary>
        private bool NeedMapObjectJoin => Intersecting != null || NeedTable("MapObject") || NeedSpatialReferenceSystemJoin || NeedObjectBusinessKindJoin;

        private bool NeedObjectBusinessKindJoin => NeedTable("PV.ObjectBusinessKind");

        private bool NeedSpatialReferenceSystemJoin => NeedTable("PV_System.SpatialReferenceSystem");

        /// <summary>
        /// Plot is joined when the farm join needs it as a parent, when fields use it, or when a
        /// harvest year or farm filter is set.
        /// </summary>
        private bool NeedPlotJoin => NeedFarmJoin || NeedTable("PV.Plot") || HarvestYearIds != null || FarmIds != null;

        private bool NeedZntKindJoin  => NeedTable("PV.ZNTKind");

        private bool NeedFarmJoin => NeedTable("PV.Farm") || FarmGroupIds != null;
    }
}
