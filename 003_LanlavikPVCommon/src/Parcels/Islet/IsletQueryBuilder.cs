/*
 * Builds a parameterised SQL SELECT over PV.Islet. Callers set filter properties, Fields and
 * SortingFields, call Build, then read Query and Params. Build writes each clause into the shared
 * QueryBuilderHelper buffer and stores it, and joins are chosen from the tables the fields use and
 * from the filters that are set. Rows can be limited to harvest-year and farm pairs through a
 * parameter joined as a table, and by map surface and a bounding rectangle, both of which need the
 * map-object join.
 */
using Lanlavik.IC.Common;
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map;
using Microsoft.Data.SqlClient;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data.SqlClient;

namespace Lanlavik.PV.Common.Parcels.Islet
{
    public class IsletQueryBuilder
    {
        readonly QueryBuilderHelper _impl;
        public QueryBuilderParamsHandling ParamsHandling
        {
            get => _impl.ParamsHandling;
            set => _impl.ParamsHandling = value;
        }

        public IList<Guid> Ids { get; set; }
        public IList<Guid> FarmGroupIds { get; set; }
        public IList<Guid> FarmIds { get; set; }
        public IList<Guid> HarvestYearIds { get; set; }
        /// <summary>
        /// Each pair holds a harvest year id and a farm id. BuildFrom joins them as a table whose
        /// Value1 and Value2 columns must equal HarvestYearId and FarmId.
        /// </summary>
        public IList<Tuple<Guid, Guid>> HarvestYearFarmIds { get; set; }
        public IList<int> Codes { get; set; }
        public IList<Guid> MapObjectIds { get; set; }

        public PVIsletKinds Kinds { get; set; }
        public int MaxRecord { get; set; }
        public bool Distinct { get; set; }
        public Guid? MinId { get; set; }
        public Guid? MinMapObjectId { get; set; }
        public IList<string> CityIds { get; set; }
        public bool CityNull { get; set; }
        public AreaFilter Area { get; set; }
        /// <summary>
        /// When set, BuildWhere adds an intersection condition between PV.MapObject and this
        /// rectangle.
        /// </summary>
        public Rectangle2d? GeometryBounding { get; set; }
        public GeometryFilter GeometryFilter { get; set; }
        public QueriedExpressionCollection Fields { get; private set; }
        public QueriedExpressionCollection SortingFields { get; private set; }

        public string KeywordsPrefix
        {
            get => _impl.KeywordsPrefix;
            set => _impl.KeywordsPrefix = value;
        }

        public string Select { get; private set; }
        public string From { get; private set; }
        public string Where { get; private set; }
        public string OrderBy { get; private set; }
        /// <summary>
        /// There are no declarations here, so the query is just the four clauses.
        /// </summary>
        public string Query => Select + From + Where + OrderBy;
        public List<SqlParameter> Params => _impl.Params;

        public void CopyParams(IList dst)
        {
            _impl.CopyParams(dst);
        }

        public IsletQueryBuilder()
        {
            _impl = new QueryBuilderHelper();
            Fields = new QueriedExpressionCollection();
            SortingFields = new QueriedExpressionCollection();
            MaxRecord = -1;
        }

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

        private void BuildSelect()
        {
            _impl.SelectClause(Fields, MaxRecord, Distinct);
        }

        private void BuildFrom()
        {
            _impl.FromClause("PV.Islet");

            // Only null skips this step. An empty list is still joined, and an inner join against
            // an empty set returns no rows.
            if (HarvestYearFarmIds != null)
            {
                _impl.AppendIndent(1);
                _impl.AppendLine("INNER JOIN @HarvestYearFarmIds HarvestYearFarmIds ON PV.Islet.HarvestYearId = HarvestYearFarmIds.Value1 AND PV.Islet.FarmId = HarvestYearFarmIds.Value2");
                Params.Add(SqlQueryService.CreateNListParameter("@HarvestYearFarmIds", HarvestYearFarmIds));
            }

            if (NeedMapObjectJoin)
            {
                int lanlavikDomainId = SqlQueryService.GetLanlavikDomainId();

                // Unlike the cadastral plot builder, the child joins below reuse this join type,
                // so With makes all three joins inner.
                QueryBuilderJoinTypes joinType = GeometryFilter == GeometryFilter.With ? QueryBuilderJoinTypes.Inner : QueryBuilderJoinTypes.LeftOuter;

                _impl.Join(1, joinType, "PV.Islet", "MapObjectId", "PV.MapObject", "Id");

                if (NeedSpatialReferenceSystemJoin)
                {
                    _impl.Join(2, joinType, "PV.MapObject", "SpatialReferenceSystemId", "PV_System.SpatialReferenceSystem", "Id", null, lanlavikDomainId);
                }

                if (NeedObjectBusinessKindJoin)
                {
                    _impl.Join(2, joinType, "PV.MapObject", "ObjectBusinessKindId", "PV.ObjectBusinessKind", "Id");
                }

            }

            if (NeedFarmJoin)
            {
                _impl.InnerJoin(1, "PV.Islet", "FarmId", "PV.Farm", "FarmId");
            }

            if (NeedThirdJoin)
            {
                // PV.Third is matched on the islet's FarmId without an alias, and as an inner join
                // it drops islets that have no matching row.
                _impl.InnerJoin(1, "PV.Islet", "FarmId", "PV.Third", "Id");
            }

            if (NeedCityJoin)
            {
                // This is a left outer join, so islets without a matching city stay in the result.
                _impl.LeftOuterJoin(1, "PV.Islet", "CityId", "PV.City", "Id");
            }

            if (NeedALRARIXComparisonKindAspectJoin)
            {
                _impl.LeftOuterJoin(1, "PV.Islet", "ALRARIXComparisonKindId", "PV.ALRARIXComparisonKind_Aspect", "ALRARIXComparisonKindId");
            }
        }

        private void BuildWhere()
        {
            _impl.WhereClause("PV.Islet");

            _impl.WhereCondition("PV.Islet", "Id", MinId, QueryBuilderCompOperators.Greater, "@MinId");
            _impl.WhereCondition("PV.Islet", "MapObjectId", MinMapObjectId, QueryBuilderCompOperators.Greater, "@MinMapObjectId");
            _impl.WhereCondition("PV.Islet", "Id", Ids);
            _impl.WhereCondition("PV.Farm", "FarmGroupId", FarmGroupIds);
            _impl.WhereCondition("PV.Islet", "FarmId", FarmIds);
            _impl.WhereCondition("PV.Islet", "HarvestYearId", HarvestYearIds);
            _impl.WhereCondition("PV.Islet", "MapObjectId", MapObjectIds);

            _impl.WhereCondition("PV.Islet", "CityId", CityIds, CityNull);

            _impl.WhereCondition("PV.Islet", "Code", Codes);

            if (NeedKindsWhere)
            {
                _impl.AppendIndent(1);
                // This is a bitwise test: an islet matches when its kind id shares any bit with
                // Kinds, and NeedKindsWhere skips it for 0 and All.
                _impl.AppendLine("AND (PV.Islet.PVIsletKindId & {0}) <> 0", (int)Kinds);
            }

            // With and Without add their NULL test and then jump into Dont_Care, which None
            // shares. The area and bounding filters therefore apply to every geometry mode.
            switch (GeometryFilter)
            {
                case GeometryFilter.With:
                    _impl.AppendIndent(1);
                    _impl.AppendLine($"AND PV.Islet.MapObjectId IS NOT NULL");
                    goto case GeometryFilter.Dont_Care;

                case GeometryFilter.Without:
                    _impl.AppendIndent(1);
                    _impl.AppendLine($"AND PV.Islet.MapObjectId IS NULL");
                    goto case GeometryFilter.Dont_Care;

                case GeometryFilter.None:
                case GeometryFilter.Dont_Care:
                    if (Area != null)
                    {
                        // The area test reads PV.MapObject.MapSurface rather than an islet column,
                        // which is why setting Area turns on the map-object join.
                        foreach (string condition in AreaFilterQueryHelper.Conditions(Area, "PV.MapObject.MapSurface").Select(str => $" AND {str}"))
                        {
                            _impl.AppendLine(condition);
                        }
                    }
                    if (GeometryBounding != null)
                    {
                        _impl.AppendIndent(1);
                        // The same index 0 is passed to both calls, which pairs this condition
                        // with its rectangle parameters.
                        _impl.Append("AND {0}\n", MapObjectQueryHelper.GetSqlWhereIsIntersecting("PV.MapObject", 0));
                        _impl.Params.AddRange(MapObjectQueryHelper.GetRectangleParameters(GeometryBounding.Value, 0));
                    }
                    break;

                default:
                    throw new NotImplementedException();
            }
        }

        private void BuildOrderBy()
        {
            _impl.OrderByClause(SortingFields);
        }

        private bool NeedTable(string tableName)
        {
            return Fields.IsTableUsed(tableName) || SortingFields.IsTableUsed(tableName);
        }

        /// <summary>
        /// Area and GeometryBounding both read PV.MapObject columns, so either one forces this
        /// join, along with the joins that hang off it.
        /// </summary>
        private bool NeedMapObjectJoin => NeedTable("PV.MapObject") || NeedSpatialReferenceSystemJoin || NeedObjectBusinessKindJoin || Area != null || GeometryBounding != null;
        private bool NeedObjectBusinessKindJoin => NeedTable("PV.ObjectBusinessKind");
        /// <summary>
        /// This only tests for null, so an empty FarmGroupIds list still adds the farm join.
        /// </summary>
        private bool NeedFarmJoin => NeedTable("PV.Farm") || FarmGroupIds != null; //Jointure pour filtre sur le groupe d'exploitations
        private bool NeedThirdJoin => NeedTable("PV.Third");
        private bool NeedCityJoin => NeedTable("PV.City");
        private bool NeedSpatialReferenceSystemJoin => NeedTable("PV_System.SpatialReferenceSystem");
        private bool NeedALRARIXComparisonKindAspectJoin => NeedTable("PV.ALRARIXComparisonKind_Aspect");

        private bool NeedKindsWhere => (Kinds != 0 && Kinds != PVIsletKinds.All);
    }
}
