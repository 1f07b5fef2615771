/*
 * Builds a Transact-SQL select over PV.ExclusionZntZone with optional paging, id-list and
 * rectangle-intersection conditions and an order by. Build resets the shared QueryBuilderHelper
 * and writes select, from, where and order by in turn into one string builder, saving each in
 * Select, From, Where and OrderBy; Query concatenates them. BuildFrom adds a join only when
 * Fields, SortingFields, the farm group filter or a rectangle list needs it. The Need properties
 * chain so that every nested join brings its parent along. Parameters gathered during Build,
 * including those for rectangles, are read through Params or CopyParams.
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
    ///     ExclusionZntZone Query Builder
    /// </summary>
    public class ExclusionZntZoneQueryBuilder
    {
        /// <summary>Ids to filter</summary>
        public IList<Guid> Ids { get; set; }

        /// <summary>MapObjectIds to filter</summary>
        public IList<Guid> MapObjectIds { get; set; }

        /// <summary>FarmIds to filter</summary>
        public IList<Guid> FarmIds { get; set; }

        /// <summary>FarmGroups to filter</summary>
        public IList<Guid> FarmGroupIds { get; set; }

        ///<summary>ExclusionCauseIds to filter</summary>
        public IList<Guid> ExclusionCauseIds { get; set; }

        /// <summary>Result must contain only MapObjects intersecting the specified rectangle</summary>
        public IList<Rectangle2d> Intersecting { get; set; }

        /// <summary>MaxRecord</summary>
        public int MaxRecord { get; set; } = -1;

        /// <summary>Minimum Id (paging)</summary>
        public Guid? MinId { get; set; } = null;

        /// <summary>Minimum MapObjectId (paging)</summary>
        public Guid? MinMapObjectId { get; set; } = null;

        /// <summary>Use select distinct query</summary>
        public bool Distinct { get; set; } = false;

        public QueriedExpressionCollection Fields { get; private set; } = new();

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

        public ExclusionZntZoneQueryBuilder()
        {
        }

        /// <summary>
        /// Call this after every filter and field is set. Each clause is captured and the builder
        /// cleared before the next, so the four properties hold separate text.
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
            _impl.FromClause("PV.ExclusionZntZone");

            if (NeedMapObjectJoin)
            {
                // PV.MapObjectExclusionZntZone is joined under the alias MapObject, which the
                // nested joins and the intersection conditions use.
                _impl.InnerJoin(1, "PV.ExclusionZntZone", "MapObjectId", "PV.MapObjectExclusionZntZone", "Id", "MapObject");
                if (NeedSpatialReferenceSystemJoin)
                {
                    _impl.InnerJoin(2, "MapObject", "SpatialReferenceSystemId", "PV_System.SpatialReferenceSystem", "Id", null, SqlQueryService.GetLanlavikDomainId());
                }
                if (NeedObjectBusinessKindJoin)
                {
                    _impl.InnerJoin(2, "MapObject", "ObjectBusinessKindId", "PV.ObjectBusinessKind", "Id");
                }
            }
            if (NeedFarmJoin)
            {
                // Farm and Third are both matched on the zone's FarmId column.
                _impl.InnerJoin(1, "PV.ExclusionZntZone", "FarmId", "PV.Farm", "FarmId");
            }
            if (NeedThirdJoin)
            {
                _impl.InnerJoin(1, "PV.ExclusionZntZone", "FarmId", "PV.Third", "Id");
            }
            if (NeedZntKindJoin)
            {
                // The kind table is joined with the domain id from SqlQueryService as an extra
                // argument, as the spatial reference table is.
                _impl.InnerJoin(1, "PV.ExclusionZntZone", "ZNTKindId", "PV.ZNTKind", "Id", null, SqlQueryService.GetLanlavikDomainId());
            }
            if (NeedExclusionCauseJoin)
            {
                // The cause chain runs three levels deep: the cause, then its map object, then
                // that object's business kind.
                _impl.InnerJoin(1, "PV.ExclusionZntZone", "ExclusionCauseId", "PV.ExclusionCause", "Id");
                if (NeedMapObjectCauseJoin)
                {
                    // PV.MapObject is aliased MapObjectCause so it stays apart from the zone's own
                    // MapObject alias.
                    _impl.InnerJoin(2, "PV.ExclusionCause", "MapObjectId", "PV.MapObject", "Id", "MapObjectCause");
                    if (NeedObjBusKindCauseJoin)
                    {
                        // The alias ObjBusKindCause keeps this business kind apart from the
                        // PV.ObjectBusinessKind joined under the zone's MapObject.
                        _impl.InnerJoin(3, "MapObjectCause", "ObjectBusinessKindId", "PV.ObjectBusinessKind", "Id", "ObjBusKindCause");
                    }
                }
            }
        }

        private void BuildWhere()
        {
            _impl.WhereClause("PV.ExclusionZntZone");
            // Paging keys use strict greater-than, so the next page starts after the last Id or
            // MapObjectId returned.
            _impl.WhereCondition("PV.ExclusionZntZone", "Id", MinId, QueryBuilderCompOperators.Greater, "@MinId");
            _impl.WhereCondition("PV.ExclusionZntZone", "MapObjectId", MinMapObjectId, QueryBuilderCompOperators.Greater, "@MinMapObjectId");
            _impl.WhereCondition("PV.ExclusionZntZone", "Id", Ids, nullReturn: false);
            _impl.WhereCondition("PV.ExclusionZntZone", "MapObjectId", MapObjectIds, nullReturn: false);
            _impl.WhereCondition("PV.ExclusionZntZone", "FarmId", FarmIds, nullReturn: false);
            // The farm group condition reads PV.Farm, which is joined directly from the zone when
            // FarmGroupIds is non-null.
            _impl.WhereCondition("PV.Farm", "FarmGroupId", FarmGroupIds, nullReturn: false);
            _impl.WhereCondition("PV.ExclusionZntZone", "ExclusionCauseId", ExclusionCauseIds, nullReturn: false);
            // A non-null but empty rectangle list matches no rows, since no rectangle can be
            // intersected; pass null when no rectangles are wanted.
            if (Intersecting != null)
            {
                // Rectangles form one AND group joined by OR; for three rectangles the text is AND
                // ( (cond 0) OR (cond 1) OR (cond 2) ).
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
                    // Passing i to both the SQL text and the parameters keeps each condition
                    // paired with its own rectangle's parameters.
                    _impl.AppendLine("({0})", MapObjectQueryHelper.GetSqlWhereIsIntersecting("MapObject", i));
                    _impl.Params.AddRange(MapObjectQueryHelper.GetRectangleParameters(Intersecting[i], i));
                }
                _impl.AppendIndent(1).AppendLine(")");
            }
        }

        private void BuildOrderBy() => _impl.OrderByClause(SortingFields);
        
        /// <summary>
        /// Only selected and sorting fields decide table needs; this builder has no table hints.
        /// </summary>
        private bool NeedTable(string tableName) => Fields.IsTableUsed(tableName) || SortingFields.IsTableUsed(tableName);

        /// <summary>
        /// Any non-null rectangle list forces the MapObject alias join. An empty list yields 1 = 0
        /// but still joins.
        /// </summary>
        private bool NeedMapObjectJoin => Intersecting != null || NeedTable("MapObject") || NeedSpatialReferenceSystemJoin || NeedObjectBusinessKindJoin;

        private bool NeedObjectBusinessKindJoin => NeedTable("PV.ObjectBusinessKind");

        private bool NeedSpatialReferenceSystemJoin => NeedTable("PV_System.SpatialReferenceSystem");

        /// <summary>
        /// A farm group list forces the farm join because its condition reads PV.Farm.
        /// </summary>
        private bool NeedFarmJoin => FarmGroupIds != null || NeedTable("PV.Farm");

        private bool NeedThirdJoin => NeedTable("PV.Third");
        private bool NeedZntKindJoin => NeedTable("PV.ZNTKind");
        /// <summary>
        /// Requesting ObjBusKindCause makes NeedMapObjectCauseJoin true, which in turn makes this
        /// true, so an inner join is never added without the join it starts from.
        /// </summary>
        private bool NeedExclusionCauseJoin => NeedTable("PV.ExclusionCause") || NeedMapObjectCauseJoin;

        private bool NeedMapObjectCauseJoin => NeedTable("MapObjectCause") || NeedObjBusKindCauseJoin;

        private bool NeedObjBusKindCauseJoin => NeedTable("ObjBusKindCause");

    }
}
