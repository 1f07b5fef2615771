/*
 * Builds a parameterised SQL SELECT over PV.ExcludedSPArea, splitting the result into SELECT,
 * FROM, WHERE and ORDER BY strings plus a shared parameter list. Callers set filters, fields, sort
 * fields and hints, call Build, and then read Query and Params. Joins come from private Need*
 * properties that inspect the fields, hints and filter values. Farm data is reached through
 * PV.SpreadingUnit, and MinId or MinSpreadingUnitId give keyset paging.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Common.Map.Spreading
{
    public class ExcludedSPAreaQueryBuilder
    {
        #region Members

        /// <summary>
        /// Owns the buffer each Build* step writes into and the parameters that Params exposes.
        /// </summary>
        private readonly QueryBuilderHelper _impl;

        #endregion

        #region Clause Fields

        public QueriedExpressionCollection Fields { get; private set; }
        public QueriedExpressionCollection SortingFields { get; private set; }

        #endregion

        #region Join Facilities

        public TableHintCollection TableHints { get; private set; }

        public string KeywordsPrefix
        {
            get { return _impl.KeywordsPrefix; }
            set { _impl.KeywordsPrefix = value; }
        }

        #endregion

        #region Comparison Facilities

        /// <summary>
        /// Starts at -1 in the constructor and goes to SelectClause as is.
        /// </summary>
        public int MaxRecord { get; set; }
        public bool Distinct { get; set; }
        public Guid? MinId { get; set; }
        public IList<Guid> FarmGroupIds { get; set; }
        public IList<Guid> SPEKindIds { get; set; }
        /// <summary>
        /// A non-null list forces the PV.SpreadingUnit join, because its condition tests
        /// PV.SpreadingUnit.FarmId.
        /// </summary>
        public IList<Guid> FarmIds { get; set; }
        public IList<Guid> Ids { get; set; }
        public Guid? SheetId { get; set; }
        public IList<Guid> MapObjectIds { get; set; }
        public IList<Guid> SpreadingUnitIds { get; set; }
        public Guid? MinSpreadingUnitId { get; set; }

        #endregion

        #region Constructors

        public ExcludedSPAreaQueryBuilder()
        {
            Fields = new QueriedExpressionCollection();
            SortingFields = new QueriedExpressionCollection();
            _impl = new QueryBuilderHelper();
            TableHints = new TableHintCollection();
            MaxRecord = -1;
            MinId = null;
        }

        #endregion

        #region Output API

        public string Select { get; private set; }
        public string From { get; private set; }
        public string Where { get; private set; }
        public string OrderBy { get; private set; }
        public string Query { get { return (Select + From + Where + OrderBy); } }
        public List<Microsoft.Data.SqlClient.SqlParameter> Params { get { return _impl.Params; } }

        public void CopyParams(IList dst)
        {
            _impl.CopyParams(dst);
        }

        #endregion

        #region Process

        /// <summary>
        /// Each clause is rendered into the shared buffer, captured, and the buffer cleared before
        /// the next one, so the four strings never overlap.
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

        private void BuildFrom()
        {
            // Hints registered for PV.ExcludedSPArea are applied here, and a hint on any other
            // table also forces that table's join through NeedTable.
            _impl.FromClause("PV.ExcludedSPArea", TableHints);

            if (NeedExcludedSPAreaParameterJoin)
            {
                _impl.InnerJoin(TableLevels.In1, "PV.ExcludedSPArea", "Id", "PV.ExcludedSPAreaParameter", "ExcludedSPAreaId", TableHints);
            }

            if (NeedMapObjectJoin)
            {
                _impl.InnerJoin(TableLevels.In1, "PV.ExcludedSPArea", "MapObjectId", "PV.MapObject", "Id", TableHints);

                if (NeedSpatialReferenceSystem)
                {
                    _impl.MapObjectToSrsJoin(TableLevels.In2);
                }

                if (NeedObjectBusinessKindJoin)
                {
                    _impl.InnerJoin(TableLevels.In2, "PV.MapObject", "ObjectBusinessKindId", "PV.ObjectBusinessKind", "Id");
                }
            }

            // PV.Farm is joined only from PV.SpreadingUnit, so a farm group filter brings in both
            // joins: FarmGroupIds makes NeedFarmJoin true, which makes NeedSpreadingUnitJoin true.
            if (NeedSpreadingUnitJoin)
            {
                _impl.InnerJoin(TableLevels.In1, "PV.ExcludedSPArea", "SpreadingUnitId", "PV.SpreadingUnit", "Id", TableHints);
                if (NeedFarmJoin)
                {
                    _impl.InnerJoin(TableLevels.In2, "PV.SpreadingUnit", "FarmId", "PV.Farm", "FarmId", TableHints);
                }
            }

            if (NeedSpeKindJoin)
            {
                // This InnerJoin overload gets the domain id from SqlQueryService and the SPEKind
                // hint, if any, so the kind join is also tied to that domain.
                _impl.InnerJoin(
                    TableLevels.In1,
                    "PV.ExcludedSPArea",
                    "SPEKindId",
                    "PV_System.SPEKind",
                    "Id",
                    null,
                    SqlQueryService.GetLanlavikDomainId(),
                    TableHints.Get("PV_System.SPEKind")
                );
            }
        }

        /// <summary>
        /// The conditions on PV.Farm, PV.SpreadingUnit and PV.MapObject rely on the matching Need*
        /// properties having joined those tables for the same filter values.
        /// </summary>
        private void BuildWhere()
        {
            _impl.WhereClause("PV.ExcludedSPArea");
            _impl.WhereCondition("PV.ExcludedSPArea", "Id", MinId, QueryBuilderCompOperators.Greater, "@MinId");
            _impl.WhereCondition("PV.ExcludedSPArea", "Id", Ids, false);
            _impl.WhereCondition("PV.Farm", "FarmGroupId", FarmGroupIds, false);
            _impl.WhereCondition("PV.SpreadingUnit", "FarmId", FarmIds, false);
            _impl.WhereCondition("PV.MapObject", "SheetId", SheetId);
            _impl.WhereCondition("PV.ExcludedSPArea", "MapObjectId", MapObjectIds, false);
            _impl.WhereCondition("PV.ExcludedSPArea", "SPEKindId", SPEKindIds, false);
            _impl.WhereCondition("PV.ExcludedSPArea", "SpreadingUnitId", SpreadingUnitIds, false);
            _impl.WhereCondition("PV.ExcludedSPArea", "SpreadingUnitId", MinSpreadingUnitId, QueryBuilderCompOperators.Greater, "@MinSpreadingUnitId");
        }

        private void BuildOrderBy()
        {
            _impl.OrderByClause(SortingFields);
        }

        /// <summary>
        /// A table is needed when a selected or sorted expression uses it or a hint is registered
        /// for it.
        /// </summary>
        private bool NeedTable(string tableName)
        {
            return Fields.IsTableUsed(tableName)
                || SortingFields.IsTableUsed(tableName)
                || TableHints.Get(tableName) != null;
        }

        private bool NeedExcludedSPAreaParameterJoin { get { return NeedTable("PV.ExcludedSPAreaParameter"); } }
        /// <summary>
        /// Example: FarmIds = [f] alone makes this true while NeedFarmJoin stays false, so only
        /// PV.SpreadingUnit is joined and the filter reads its FarmId column.
        /// </summary>
        private bool NeedSpreadingUnitJoin { get { return (FarmIds != null) || NeedFarmJoin || NeedTable("PV.SpreadingUnit"); } }
        private bool NeedFarmJoin { get { return NeedTable("PV.Farm") || (FarmGroupIds != null); } }
        /// <summary>
        /// SheetId, or a need for SRS or ObjectBusinessKind data, brings in PV.MapObject, since
        /// those joins and the sheet condition use it.
        /// </summary>
        private bool NeedMapObjectJoin { get { return NeedTable("PV.MapObject") || SheetId != null || NeedSpatialReferenceSystem || NeedObjectBusinessKindJoin; } }
        private bool NeedObjectBusinessKindJoin { get { return NeedTable("PV.ObjectBusinessKind"); } }
        private bool NeedSpatialReferenceSystem { get { return NeedTable("PV_System.SpatialReferenceSystem"); } }
        private bool NeedSpeKindJoin { get { return NeedTable("PV_System.SPEKind"); } }

        #endregion
    }
}
