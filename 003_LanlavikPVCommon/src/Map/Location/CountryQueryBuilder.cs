/*
 * Builds a SELECT over the country table, filtered on the Lanlavik domain and on optional id
 * lists. It can add a join to the country's location row, that row's map object, and tables
 * reached from the map object. Build writes SELECT, FROM and WHERE in turn through one
 * QueryBuilderHelper buffer and keeps each part as a string; this builder has no ORDER BY or row
 * limit. A join appears only when Fields names its table or a filter reads it, and each deeper
 * join is nested inside the join it starts from.
 */
namespace Lanlavik.PV.Common.Map.Location
{
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.Map.MapObject;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Help to build require SQL
    /// </summary>
    public class CountryQueryBuilder
    {
        /// <summary>
        /// Holds the shared text buffer and the parameter list that every clause writes through.
        /// </summary>
        private readonly Lanlavik.PV.Common.QueryBuilderHelper _impl;

        /// <summary>
        /// Manage sql params in/out
        /// </summary>
        public QueryBuilderParamsHandling ParamsHandling { get { return _impl.ParamsHandling; } set { _impl.ParamsHandling = value; } }

        /// <summary>
        /// If specified: filter countries by location IDs
        /// </summary>
        public IList<Guid> Ids { get; set; }

        /// <summary>
        /// If specified: filter countries by map object IDs
        /// </summary>
        public IList<Guid> MapObjectIds { get; set; }

        /// <summary>
        /// Expected (read) expression fields
        /// </summary>
        public QueriedExpressionCollection Fields { get; private set; }

        public CountryQueryBuilder()
        {
            _impl = new QueryBuilderHelper();
            Fields = new QueriedExpressionCollection();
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
        /// The is the entire content for query.
        /// </summary>
        public string Query
        {
            get
            {
                // Empty before Build, since null parts concatenate as empty strings.
                return (Select + From + Where);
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
        /// Each part's text is read from the shared buffer and the buffer cleared before the next
        /// step; otherwise later parts would repeat the earlier ones.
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
        }

        private void BuildSelect()
        {
            _impl.SelectClause(Fields);
        }

        private void BuildFrom()
        {
            _impl.FromClause(Country.MainTableName);
            if (NeedCountryLocationJoin)
            {
                // The location row gets the alias CountryLocation. MapObject is reached through
                // that alias, so the map object joins sit inside this block.
                _impl.InnerJoin(1, Country.MainTableName, "LocationId", Location.MainTableName, "Id", "CountryLocation");

                if (NeedMapObjectJoin)
                {
                    _impl.InnerJoin(2, "CountryLocation", "MapObjectId", MapObject.MainTableName, "Id");
                    if (NeedSpatialReferenceSystem)
                        _impl.MapObjectToSrsJoin(3);
                    // Matched on ParentObjectBusinessKindId rather than Id.
                    if (NeedObjectBusinessKindJoin)
                        _impl.InnerJoin(3, MapObject.MainTableName, "ObjectBusinessKindId",
                            ObjectBusinessKind.MainTableName, "ParentObjectBusinessKindId", domainId: SqlQueryService.GetCurrentDomainId());
                }
            }
        }

        private void BuildWhere()
        {
            _impl.AppendLine("WHERE ");
            _impl.AppendIndent(1);
            // The Lanlavik domain id is formatted into the SQL text rather than added to Params;
            // the id-list conditions are appended after this line.
            _impl.AppendLine("{0}.DomainId = {1}", Country.MainTableName, SqlQueryService.GetLanlavikDomainId());
            _impl.WhereCondition(Country.MainTableName, "LocationId", Ids);
            // Reads the CountryLocation alias, which NeedCountryLocationJoin forces whenever
            // MapObjectIds is non-null, even for an empty list.
            _impl.WhereCondition("CountryLocation", "MapObjectId", MapObjectIds);
        }
        #endregion -> Building query methods <-


        #region -> need table methods <-
        bool NeedTable(string tableName)
        {
            return Fields.IsTableUsed(tableName);
        }

        bool NeedMapObjectJoin
        {
            // SpatialReferenceSystem and ObjectBusinessKind are joined from MapObject, so needing
            // either one implies this join.
            get { return NeedTable(MapObject.MainTableName) || NeedSpatialReferenceSystem || NeedObjectBusinessKindJoin; }
        }
        bool NeedObjectBusinessKindJoin
        {
            get { return NeedTable(ObjectBusinessKind.MainTableName); }
        }
        bool NeedSpatialReferenceSystem
        {
            get { return NeedTable(PVSystem.SpatialReferenceSystem.MainTableName); }
        }
        bool NeedCountryLocationJoin
        {
            // Also true for a map object join or a non-null MapObjectIds, because both go through
            // the CountryLocation alias.
            get { return NeedTable("CountryLocation") || NeedMapObjectJoin || MapObjectIds != null; }
        }
        #endregion -> need table methods <-
    }
}
