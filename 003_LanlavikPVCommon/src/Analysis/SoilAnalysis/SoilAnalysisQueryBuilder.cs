/*
 * Assembles a SQL query over PV.SoilAnalysis as four clause strings. Each clause is written
 * through QueryBuilderHelper into its shared StringBuilder and then taken out as text. Callers set
 * Fields, SortingFields and the filter properties, call Build, then send Query with Params.
 * PV.MapObject and the tables behind it are joined only when a requested field, a sort field or
 * SheetId needs them.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Analysis.SoilAnalysis
{
    /// <summary>
    /// Builds the query reading soil analyses (PV.SoilAnalysis) and, where the fields or the sheet ask for them, their map
    /// objects. FarmGroupNull also keeps the analyses that belong to no farm group.
    /// </summary>
    public class SoilAnalysisQueryBuilder
    {
        /// <summary>
        /// Every clause is written through this helper, which holds the StringBuilder, the
        /// parameters and the keyword prefix.
        /// </summary>
        private readonly QueryBuilderHelper _impl;

        public QueriedExpressionCollection Fields { get; private set; }

        public QueriedExpressionCollection SortingFields { get; private set; }

        public string KeywordsPrefix
        {
            get { return _impl.KeywordsPrefix; }
            set { _impl.KeywordsPrefix = value; }
        }

        /// <summary>
        /// The helper's own list, so parameters added during Build show up here to go with Query.
        /// </summary>
        public List<Microsoft.Data.SqlClient.SqlParameter> Params
        {
            get { return _impl.Params; }
        }

        public string Select { get; private set; }

        public string From { get; private set; }

        public string Where { get; private set; }

        public string OrderBy { get; private set; }

        /// <summary>
        /// The parts stay null until Build runs, and concatenating nulls gives an empty string, so
        /// Query reads empty before the first Build.
        /// </summary>
        public string Query
        {
            get { return Select + From + Where + OrderBy; }
        }

        public int MaxRecord { get; set; }

        public bool Distinct { get; set; }

        public IList<Guid> Ids { get; set; }

        public IList<Guid> FarmGroupIds { get; set; }

        public bool FarmGroupNull { get; set; }

        public Guid? SheetId { get; set; }

        public IList<Guid> MapObjectIds { get; set; }

        public SoilAnalysisQueryBuilder()
        {
            _impl = new QueryBuilderHelper();
            Fields = new QueriedExpressionCollection();
            SortingFields = new QueriedExpressionCollection();
            MaxRecord = -1;
        }

        /// <summary>
        /// Rebuilds every clause from the current properties, so a filter changed after Build needs
        /// another Build before Query reflects it.
        /// </summary>
        public void Build()
        {
            _impl.Reset();

            _impl.SelectClause(Fields, MaxRecord, Distinct);
            Select = _impl.Sb.ToString();
            // Each clause is copied out and the builder cleared; otherwise From would also contain
            // the SELECT text.
            _impl.Sb.Clear();

            BuildFrom();
            From = _impl.Sb.ToString();
            _impl.Sb.Clear();

            BuildWhere();
            Where = _impl.Sb.ToString();
            _impl.Sb.Clear();

            _impl.OrderByClause(SortingFields);
            OrderBy = _impl.Sb.ToString();
            _impl.Sb.Clear();
        }

        private void BuildFrom()
        {
            _impl.FromClause("PV.SoilAnalysis");

            if (NeedMapObjectJoin)
            {
                _impl.InnerJoin(1, "PV.SoilAnalysis", "MapObjectId", "PV.MapObject", "Id");
                if (NeedSpatialReferenceSystemJoin)
                    _impl.MapObjectToSrsJoin(2);
                if (NeedObjectBusinessKindJoin)
                    _impl.InnerJoin(2, "PV.MapObject", "ObjectBusinessKindId", "PV.ObjectBusinessKind", "Id");
            }
        }

        private void BuildWhere()
        {
            _impl.WhereClause("PV.SoilAnalysis");

            _impl.WhereCondition("PV.SoilAnalysis", "Id", Ids);
            _impl.WhereCondition("PV.SoilAnalysis", "FarmGroupId", FarmGroupIds, FarmGroupNull);
            // When SheetId has a value, NeedMapObjectJoin has already put PV.MapObject into the
            // FROM clause this condition names.
            _impl.WhereCondition("PV.MapObject", "SheetId", SheetId);
            _impl.WhereCondition("PV.SoilAnalysis", "MapObjectId", MapObjectIds);
        }

        private bool NeedTable(string tableName)
        {
            // Only the selected and sorting fields are checked here; the filter properties count
            // in the join properties below.
            return Fields.IsTableUsed(tableName) || SortingFields.IsTableUsed(tableName);
        }

        private bool NeedMapObjectJoin
        {
            // PV.MapObject is also joined when either deeper join is needed, because both join
            // from it. Example: a sort field on PV.ObjectBusinessKind alone makes
            // NeedObjectBusinessKindJoin true, so PV.MapObject and then PV.ObjectBusinessKind are
            // joined.
            get { return NeedTable("PV.MapObject") || SheetId != null || NeedSpatialReferenceSystemJoin || NeedObjectBusinessKindJoin; }
        }

        private bool NeedSpatialReferenceSystemJoin
        {
            get { return NeedTable("PV_System.SpatialReferenceSystem"); }
        }

        private bool NeedObjectBusinessKindJoin
        {
            get { return NeedTable("PV.ObjectBusinessKind"); }
        }
    }
}
