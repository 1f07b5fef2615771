/*
 * Builds a parameterised SQL SELECT over PV.ExcludedArea from the filters, fields and hints a
 * caller sets, then exposes the text and parameters. Build renders the SELECT, FROM, WHERE and
 * ORDER BY parts in turn into the shared buffer of a QueryBuilderHelper and stores each as a
 * separate string. Joins are derived rather than requested: the private Need* properties look at
 * the selected and sorted fields, the table hints and the filter values, and BuildFrom emits only
 * the joins they ask for. Set the properties, call Build, then read Query and Params.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Common.Map.Spreading
{
    public class ExcludedAreaQueryBuilder
    {
        #region Members

        /// <summary>
        /// Holds the text buffer and the SQL parameter list for the whole query; every Build* step
        /// writes into its Sb, and Params and CopyParams read from it.
        /// </summary>
        private readonly QueryBuilderHelper _impl;

        #endregion

        #region Foreign Keys

        public IList<Guid> Ids { get; set; }

        #endregion

        #region Clause Fields

        /// <summary>
        /// Expressions listed here form the SELECT list and also decide, through NeedTable, which
        /// tables get joined.
        /// </summary>
        public QueriedExpressionCollection Fields { get; private set; }
        public QueriedExpressionCollection SortingFields { get; private set; }

        #endregion

        #region Join Facilities

        /// <summary>
        /// Registering a hint for a table also forces that table's join, because NeedTable counts
        /// hints.
        /// </summary>
        public TableHintCollection TableHints { get; private set; }

        public string KeywordsPrefix
        {
            get { return _impl.KeywordsPrefix; }
            set { _impl.KeywordsPrefix = value; }
        }

        #endregion

        #region Comparison Facilities

        /// <summary>
        /// A non-null HarvestYearIds or FarmIds forces the PV.Plot join, FarmGroupIds forces
        /// PV.Farm and so PV.Plot, and SheetId forces PV.MapObject, because their WHERE conditions
        /// name those tables.
        /// </summary>
        public IList<Guid> HarvestYearIds { get; set; }
        public IList<Guid> FarmIds { get; set; }
        public IList<Guid> FarmGroupIds { get; set; }
        public IList<Guid> PlotIds { get; set; }
        public IList<Guid> MapObjectIds { get; set; }
        public IList<Guid> SpeKindIds { get; set; }
        public Guid? SheetId { get; set; }
        public int MaxRecord { get; set; }
        public bool Distinct { get; set; }

        #endregion

        #region Keyset Pagination Facilities

        public Guid? MinMapObjectId { get; set; }
        public Guid? MinPlotId { get; set; }

        #endregion

        #region Constructors

        public ExcludedAreaQueryBuilder()
        {
            Fields = new QueriedExpressionCollection();
            SortingFields = new QueriedExpressionCollection();
            _impl = new QueryBuilderHelper();
            TableHints = new TableHintCollection();
            KeywordsPrefix = string.Empty;
            // Starts at -1 and is passed unchanged to SelectClause.
            MaxRecord = -1;
            MinMapObjectId = null;
        }

        #endregion

        #region Output API

        public string Select { get; private set; }
        public string From { get; private set; }
        public string Where { get; private set; }
        public string OrderBy { get; private set; }
        /// <summary>
        /// Before Build runs, all four parts are null and the concatenation yields an empty string.
        /// </summary>
        public string Query { get { return (Select + From + Where + OrderBy); } }
        public List<Microsoft.Data.SqlClient.SqlParameter> Params { get { return _impl.Params; } }

        public void CopyParams(IList dst)
        {
            _impl.CopyParams(dst);
        }

        #endregion

        #region Process

        /// <summary>
        /// Reset runs first, then each clause is rendered, captured and the buffer cleared, so the
        /// next clause starts from an empty buffer; without a Clear the following part would repeat
        /// the earlier text.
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

        #endregion

        #region Private API

        private void BuildSelect()
        {
            _impl.SelectClause(Fields, MaxRecord, Distinct);
        }

        /// <summary>
        /// Nested joins at In2 sit inside their parent's if, so PV.Farm is never joined without the
        /// PV.Plot it hangs from, nor the SRS or ObjectBusinessKind join without PV.MapObject.
        /// </summary>
        private void BuildFrom()
        {
            _impl.FromClause("PV.ExcludedArea", TableHints);

            if (NeedExcludedAreaParameterJoin)
            {
                _impl.InnerJoin(TableLevels.In1, "PV.ExcludedArea", "Id", "PV.ExcludedAreaParameter", "ExcludedAreaId", TableHints);
            }

            if (NeedMapObjectJoin)
            {
                _impl.InnerJoin(TableLevels.In1, "PV.ExcludedArea", "MapObjectId", "PV.MapObject", "Id", TableHints);

                if (NeedSpatialReferenceSystem)
                {
                    _impl.MapObjectToSrsJoin(TableLevels.In2);
                }

                if (NeedObjectBusinessKindJoin)
                {
                    _impl.InnerJoin(TableLevels.In2, "PV.MapObject", "ObjectBusinessKindId", "PV.ObjectBusinessKind", "Id");
                }
            }

            if (NeedPlotJoin)
            {
                _impl.InnerJoin(TableLevels.In1, "PV.ExcludedArea", "PlotId", "PV.Plot", "Id", TableHints);

                if (NeedFarmJoin)
                {
                    _impl.InnerJoin(TableLevels.In2, "PV.Plot", "FarmId", "PV.Farm", "FarmId", TableHints);
                }
            }

            if (NeedSpeKindJoin)
            {
                // Written by hand instead of through InnerJoin: the ON clause pins
                // PV_System.SPEKind.DomainId to the value from
                // SqlQueryService.GetLanlavikDomainId, put straight into the SQL text, and matches
                // SPEKindId to Id; a hint, if one exists, goes between the table name and ON.
                _impl.AppendIndent(1);
                _impl.Append("INNER JOIN PV_System.SPEKind ");
                TableHint t = TableHints.Get("PV_System.SPEKind");
                if (t != null)
                {
                    _impl.Append("{0} ", t.GetSql());
                }
                _impl.Append("ON (");
                _impl.Append("PV_System.SPEKind.DomainId = {0} ", SqlQueryService.GetLanlavikDomainId());
                _impl.AppendLine("AND PV.ExcludedArea.SPEKindId = PV_System.SPEKind.Id)");
            }
        }

        /// <summary>
        /// Conditions name their tables directly, so the ones on PV.MapObject, PV.Plot and PV.Farm
        /// depend on the Need* properties adding those joins for the same inputs; a condition on a
        /// new table needs a matching Need* trigger.
        /// </summary>
        private void BuildWhere()
        {
            _impl.WhereClause("PV.ExcludedArea");

            _impl.WhereCondition("PV.ExcludedArea", "Id", Ids, false);
            _impl.WhereCondition("PV.MapObject", "SheetId", SheetId);
            _impl.WhereCondition("PV.Plot", "HarvestYearId", HarvestYearIds, false);
            _impl.WhereCondition("PV.Plot", "FarmId", FarmIds, false);
            _impl.WhereCondition("PV.ExcludedArea", "PlotId", PlotIds, false);
            _impl.WhereCondition("PV.ExcludedArea", "PlotId", MinPlotId, QueryBuilderCompOperators.Greater, "@MinPlotId");
            _impl.WhereCondition("PV.ExcludedArea", "MapObjectId", MinMapObjectId, QueryBuilderCompOperators.Greater, "@MinMapObjectId");
            _impl.WhereCondition("PV.ExcludedArea", "MapObjectId", MapObjectIds, false);
            _impl.WhereCondition("PV.ExcludedArea", "SPEKindId", SpeKindIds, false);
            // The last flag is true only for a non-null list with zero entries; a null list passes
            // false. An empty list still triggers the Farm and Plot joins, since NeedFarmJoin only
            // tests for null.
            _impl.WhereCondition("PV.Farm", "FarmGroupId", FarmGroupIds, (FarmGroupIds != null && FarmGroupIds.Count == 0)); //special case of plot linked to null farm group
        }

        private void BuildOrderBy()
        {
            _impl.OrderByClause(SortingFields);
        }

        /// <summary>
        /// A table counts as needed when a selected or sorted expression uses it or a hint is
        /// registered for it.
        /// </summary>
        private bool NeedTable(string tableName)
        {
            return Fields.IsTableUsed(tableName)
                || SortingFields.IsTableUsed(tableName)
                || TableHints.Get(tableName) != null;
        }

        private bool NeedExcludedAreaParameterJoin { get { return NeedTable("PV.ExcludedAreaParameter"); } }
        /// <summary>
        /// Example: FarmGroupIds = [g] makes NeedFarmJoin true and therefore NeedPlotJoin true, so
        /// BuildFrom emits PV.Plot at In1 and PV.Farm at In2 before BuildWhere filters on
        /// PV.Farm.FarmGroupId.
        /// </summary>
        private bool NeedPlotJoin { get { return NeedFarmJoin || NeedTable("PV.Plot") || HarvestYearIds != null || FarmIds != null; } }
        private bool NeedFarmJoin { get { return NeedTable("PV.Farm") || (FarmGroupIds != null); } }
        /// <summary>
        /// Needing the SRS or ObjectBusinessKind join pulls in PV.MapObject, since both joins are
        /// built from it.
        /// </summary>
        private bool NeedMapObjectJoin { get { return NeedTable("PV.MapObject") || SheetId != null || NeedSpatialReferenceSystem || NeedObjectBusinessKindJoin; } }
        private bool NeedObjectBusinessKindJoin { get { return NeedTable("PV.ObjectBusinessKind"); } }
        private bool NeedSpatialReferenceSystem { get { return NeedTable("PV_System.SpatialReferenceSystem"); } }
        private bool NeedSpeKindJoin { get { return NeedTable("PV_System.SPEKind"); } }
        #endregion
    }
}
