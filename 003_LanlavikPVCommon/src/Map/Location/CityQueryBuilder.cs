/*
 * Builds a SQL SELECT for city rows as four text parts plus a parameter list, all written through
 * one shared QueryBuilderHelper. A caller sets the filter properties, adds expressions to Fields
 * and SortingFields, calls Build, then reads Query and Params or uses CopyParams. Build asks
 * private Need* properties which joins to emit, so a table stays out of the FROM text unless
 * Fields refers to it or a filter requires it. These properties look at the tables Fields refers
 * to and at the filters that are set. UserData changes two things: the domain the city rows are
 * filtered on, and how map objects are reached (through the NationalCity alias with left outer
 * joins instead of directly with inner joins).
 */
namespace Lanlavik.PV.Common.Map.Location
{
    using Lanlavik.IC.Common;
    using Lanlavik.IC.Common.Linq;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.Map.MapObject;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Help to build require SQL
    /// </summary>
    public class CityQueryBuilder
    {
        /// <summary>
        /// Shared builder state. Its Sb buffer receives each clause in turn, and its Params list
        /// gathers the SqlParameters the clauses create. ParamsHandling and KeywordsPrefix are
        /// forwarded straight to it.
        /// </summary>
        private readonly Lanlavik.PV.Common.QueryBuilderHelper _impl;

        /// <summary>
        /// Manage sql params in/out
        /// </summary>
        public QueryBuilderParamsHandling ParamsHandling { get { return _impl.ParamsHandling; } set { _impl.ParamsHandling = value; } }

        /// <summary>
        /// When true, WHERE filters cities on the current domain instead of the Lanlavik domain,
        /// and the map object join starts from the NationalCity alias as a left outer join. The
        /// NationalCity self-join is also forced whenever map objects are joined.
        /// </summary>
        public bool UserData { get; set; }

        /// <summary>
        /// If specified: filter cities by IDs
        /// </summary>
        public IList<Guid> Ids { get; set; }

        /// <summary>
        /// If specified: filter cities by map object IDs
        /// </summary>
        public IList<Guid> MapObjectIds { get; set; }

        /// <summary>
        /// If specified: filter cities by codes
        /// </summary>
        public IList<string> Codes { get; set; }

        /// <summary>
        /// If specified: filter cities by their national city IDs
        /// </summary>
        public IList<Guid> NationalCityIds { get; set; }

        /// <summary>
        /// If specified: filter cities by their visibility
        /// </summary>
        public bool? IsVisible { get; set; }

        /// <summary>
        /// If specified: filter cities by their geometry (that spans over the specified bounding)
        /// </summary>
        public Rectangle2d? GeometryBounding { get; set; }

        /// <summary>
        /// Expected (read) expression fields
        /// </summary>
        public QueriedExpressionCollection Fields { get; private set; }

        /// <summary>
        /// Expression actually used in the order by statement
        /// </summary>
        public QueriedExpressionCollection SortingFields { get; private set; }

        /// <summary>
        /// The prefix of the column used for the query. 
        /// Generally created to avoid ambiguity columns.
        /// </summary>
        public string KeywordsPrefix { get { return _impl.KeywordsPrefix; } set { _impl.KeywordsPrefix = value; } }

        /// <summary>
        /// Maximum record to be returned
        /// </summary>
        public int MaxRecord { get; set; }

        /// <summary>
        /// Get recorded with ID greater than (>) 
        /// </summary>
        public Guid? MinId { get; set; }

        /// <summary>
        /// Fields and SortingFields start empty and have private setters, so callers add to these
        /// instances rather than replace them; MaxRecord starts at 0 and every filter starts null.
        /// </summary>
        public CityQueryBuilder()
        {
            _impl = new QueryBuilderHelper();
            Fields = new QueriedExpressionCollection();
            SortingFields = new QueriedExpressionCollection();
        }

        /// <summary>
        /// The output 'face' fields.
        /// </summary>
        public string Select { get; private set; }

        /// <summary>
        /// The small main tables's query.
        /// </summary>
        public string From { get; private set; }

        /// <summary>
        /// The filters applied on the main table's dataset.
        /// </summary>
        public string Where { get; private set; }

        /// <summary>
        /// The dataset sorting operation.
        /// </summary>
        public string OrderBy { get; private set; }

        /// <summary>
        /// The is the entire content for query.
        /// </summary>
        public string Query
        {
            get
            {
                // Before Build all four parts are null, and C# concatenation treats null as empty,
                // so this returns an empty string. After Build it reflects the properties as they
                // were at that call, not any later changes.
                return (Select + From + Where + OrderBy);
            }
        }

        public List<Microsoft.Data.SqlClient.SqlParameter> Params { get { return _impl.Params; } }

        /// <summary>
        /// Copy all the params values to the destination collection
        /// </summary>
        /// <param name="dst"></param>
        public void CopyParams(System.Collections.IList dst)
        {
            _impl.CopyParams(dst);
        }


        #region -> Building query methods <-
        /// <summary>
        /// Each Build* step appends to the one shared buffer, so the text is read and the buffer
        /// cleared between steps; without each Clear, a part would also hold the text of the parts
        /// before it. Calling Build again recomputes every part from the current properties.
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

        private void BuildSelect()
        {
            _impl.SelectClause(Fields, MaxRecord);
        }

        private void BuildFrom()
        {
            _impl.FromClause(City.MainTableName);
            // Fetched once and passed to the reference joins below; only the ObjectBusinessKind
            // join uses the current domain instead.
            var lanlavikDomainId = SqlQueryService.GetLanlavikDomainId();

            // Self-join of the city table on NationalCityId under the alias NationalCity. It comes
            // before the map object join, which refers to that alias when UserData is true.
            if (NeedNationalCity)
                _impl.LeftOuterJoin(1, City.MainTableName, "NationalCityId", City.MainTableName, "Id", "NationalCity", lanlavikDomainId);
            if (NeedMapObjectJoin)
            {
                // Example: with UserData true this emits NationalCity LEFT OUTER JOIN MapObject,
                // keeping rows without a match; with false it emits City INNER JOIN MapObject,
                // dropping them.
                string leftTableAlias = UserData ? "NationalCity" : City.MainTableName;
                var joinType = UserData ? QueryBuilderJoinTypes.LeftOuterJoin : QueryBuilderJoinTypes.InnerJoin;
                // The first argument rises by one for each hop from the city table: MapObject is
                // one hop away, and tables joined from MapObject are two.
                _impl.Join(1, joinType, leftTableAlias, YieldExtensions.Yield("MapObjectId"), MapObject.MainTableName, YieldExtensions.Yield("Id"));
                if (NeedSpatialReferenceSystem)
                    _impl.Join(2, joinType, MapObject.MainTableName, YieldExtensions.Yield("SpatialReferenceSystemId"), PVSystem.SpatialReferenceSystem.MainTableName, YieldExtensions.Yield("Id"), domainId: lanlavikDomainId);
                // ObjectBusinessKind is matched on its ParentObjectBusinessKindId column, not its
                // Id.
                if (NeedObjectBusinessKindJoin)
                    _impl.Join(2, joinType, MapObject.MainTableName, YieldExtensions.Yield("ObjectBusinessKindId"), ObjectBusinessKind.MainTableName, YieldExtensions.Yield("ParentObjectBusinessKindId"), domainId: SqlQueryService.GetCurrentDomainId());
            }
            // Follows the chain City to RegionLevel2 to RegionLevel1 to Country. Each deeper join
            // needs the one above it, which the Need* properties ensure because each deeper need
            // implies its parent.
            if (NeedRegionLevel2Join)
            {
                _impl.InnerJoin(1, City.MainTableName, "RegionLevel2LocationId", RegionLevel2.MainTableName, "LocationId", domainId: lanlavikDomainId);
                if (NeedRegionLevel1Join)
                {
                    _impl.InnerJoin(2, RegionLevel2.MainTableName, "RegionLevel1LocationId", RegionLevel1.MainTableName, "LocationId", domainId: lanlavikDomainId);
                    if (NeedCountryJoin)
                        _impl.InnerJoin(3, RegionLevel1.MainTableName, "CountryLocationId", Country.MainTableName, "LocationId", domainId: lanlavikDomainId);
                    // Country and CountryLocation both start from RegionLevel1.CountryLocationId,
                    // so either or both can be emitted.
                    if (NeedCountryLocationJoin)
                        _impl.InnerJoin(3, RegionLevel1.MainTableName, "CountryLocationId", Location.MainTableName, "Id", "CountryLocation", domainId: lanlavikDomainId);
                }
                // RegionLevel1Location is reached through RegionLevel2.RegionLevel1LocationId, so
                // it needs RegionLevel2 but not RegionLevel1.
                if (NeedRegionLevel1LocationJoin)
                    _impl.InnerJoin(2, RegionLevel2.MainTableName, "RegionLevel1LocationId", Location.MainTableName, "Id", "RegionLevel1Location", domainId: lanlavikDomainId);
            }
            // A direct join from the city row, independent of whether the RegionLevel2 table
            // itself is joined.
            if (NeedRegionLevel2LocationJoin)
                _impl.InnerJoin(1, City.MainTableName, "RegionLevel2LocationId", Location.MainTableName, "Id", "RegionLevel2Location", domainId: lanlavikDomainId);
        }

        private void BuildWhere()
        {
            // Example: UserData true filters on GetCurrentDomainId(), false on
            // GetLanlavikDomainId().
            var domainId = UserData ? SqlQueryService.GetCurrentDomainId() : SqlQueryService.GetLanlavikDomainId();
            // Must come first, because the conditions below are appended after it, including the
            // literal AND written for the geometry filter.
            _impl.WhereClause(City.MainTableName, domainId);
            // Compares City.Id against a parameter named @MinId using Greater, selecting rows
            // whose Id comes after the given one.
            _impl.WhereCondition(City.MainTableName, "Id", MinId, Lanlavik.PV.Common.QueryBuilderCompOperators.Greater, "@MinId");
            // Each id or code list adds its own condition on one city column.
            _impl.WhereCondition(City.MainTableName, "Id", Ids);
            _impl.WhereCondition(City.MainTableName, "MapObjectId", MapObjectIds);
            _impl.WhereCondition(City.MainTableName, "Code", Codes);
            _impl.WhereCondition(City.MainTableName, "NationalCityId", NationalCityIds);
            if (IsVisible.HasValue)
                _impl.WhereCondition(City.MainTableName, "IsVisible", IsVisible.Value ? 1 : 0);
            if (GeometryBounding.HasValue)
            {
                // Written by hand after the helper's conditions. The predicate names MapObject
                // columns, which is why GeometryBounding alone forces the map object join in
                // BuildFrom.
                _impl.AppendIndent(1);
                _impl.Append("AND {0}\n", 
                    MapObjectQueryHelper.GetSqlWhereIsIntersecting(MapObject.MainTableName, 0));
                // Index 0 is given to both helpers so that the parameter names in the predicate
                // match the rectangle parameters added here.
                _impl.Params.AddRange(MapObjectQueryHelper.GetRectangleParameters(GeometryBounding.Value, 0));
            }
        }

        private void BuildOrderBy()
        {
            _impl.OrderByClause(SortingFields);
        }
        #endregion -> Building query methods <-


        #region -> need table methods <-
        /// <summary>
        /// Join decisions look only at Fields; SortingFields is not consulted.
        /// </summary>
        bool NeedTable(string tableName)
        {
            return Fields.IsTableUsed(tableName);
        }

        bool NeedMapObjectJoin
        {
            // SpatialReferenceSystem and ObjectBusinessKind are joined from MapObject, so needing
            // either one forces this join too.
            get { return NeedTable(MapObject.MainTableName) || GeometryBounding.HasValue || NeedSpatialReferenceSystem || NeedObjectBusinessKindJoin; }
        }
        bool NeedNationalCity
        {
            // With UserData, the map object join starts from the NationalCity alias, so that alias
            // must exist whenever map objects are joined.
            get { return NeedTable("NationalCity") || (UserData && NeedMapObjectJoin); }
        }
        bool NeedObjectBusinessKindJoin
        {
            get { return NeedTable(ObjectBusinessKind.MainTableName); }
        }
        bool NeedSpatialReferenceSystem
        {
            get { return NeedTable(PVSystem.SpatialReferenceSystem.MainTableName); }
        }
        bool NeedRegionLevel2Join
        {
            // Implied by RegionLevel1 and RegionLevel1Location, since both are reached through
            // RegionLevel2 columns.
            get { return NeedTable(RegionLevel2.MainTableName) || NeedRegionLevel1Join || NeedRegionLevel1LocationJoin; }
        }
        bool NeedRegionLevel1Join
        {
            // Implied by Country and CountryLocation, since both are reached through
            // RegionLevel1.CountryLocationId.
            get { return NeedTable(RegionLevel1.MainTableName) || NeedCountryJoin || NeedCountryLocationJoin; }
        }
        bool NeedCountryJoin
        {
            get { return NeedTable(Country.MainTableName); }
        }
        /// <summary>
        /// The quoted aliases here must match the alias arguments given to the joins in BuildFrom,
        /// because Fields reports tables by those names.
        /// </summary>
        bool NeedRegionLevel2LocationJoin
        {
            get { return NeedTable("RegionLevel2Location"); }
        }
        bool NeedRegionLevel1LocationJoin
        {
            get { return NeedTable("RegionLevel1Location"); }
        }
        bool NeedCountryLocationJoin
        {
            get { return NeedTable("CountryLocation"); }
        }
        #endregion -> need table methods <-
    }
}
