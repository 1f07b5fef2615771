/*
 * Builds a single SQL Server SELECT over PV.ReferenceLine with optional WHERE filters and an ORDER
 * BY. Callers fill Fields, SortingFields and the filters, call Build, then read Query and Params
 * or copy the parameters out with CopyParams. Build writes SELECT, FROM, WHERE and ORDER BY in
 * that order through the helper's shared StringBuilder, clearing it after each one. Query just
 * concatenates the four cached strings.
 */
namespace Lanlavik.PV.Core.Guidance
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.DalTools;
    using Microsoft.Data.SqlClient;

    public class ReferenceLineQueryBuilder
    {
        /// <summary>
        /// Renderer shared by all Build* steps; ParamsHandling, KeywordsPrefix, Params and
        /// CopyParams all pass through to it.
        /// </summary>
        readonly QueryBuilderHelper _impl;

        public QueryBuilderParamsHandling ParamsHandling
        {
            get
            {
                return _impl.ParamsHandling;
            }
            set
            {
                _impl.ParamsHandling = value;
            }
        }

        public IList<Guid> Ids
        {
            get;
            set;
        }

        /// <summary>
        /// Unlike in the guidance builders, null and empty both leave this filter out: BuildWhere
        /// adds it only when the list holds at least one id.
        /// </summary>
        public IList<Guid> FarmGroupIds
        {
            get;
            set;
        }

        public IList<Guid> MapObjectIds
        {
            get;
            set;
        }

        /// <summary>
        /// Set to -1 by default and handed unchanged to SelectClause.
        /// </summary>
        public int MaxRecord
        {
            get;
            set;
        }

        public Guid? MinId
        {
            get;
            set;
        }

        public Guid? MinMapObjectId
        {
            get;
            set;
        }

        public QueriedExpressionCollection Fields
        {
            get;
            private set;
        }

        /// <summary>
        /// Written into ORDER BY and also checked by NeedTable, so sorting on a map object column
        /// alone is enough to add the PV.MapObject join.
        /// </summary>
        public QueriedExpressionCollection SortingFields
        {
            get;
            private set;
        }

        public string KeywordsPrefix
        {
            get
            {
                return _impl.KeywordsPrefix;
            }
            set
            {
                _impl.KeywordsPrefix = value;
            }
        }

        public string Select
        {
            get;
            private set;
        }

        public string From
        {
            get;
            private set;
        }

        public string Where
        {
            get;
            private set;
        }

        public string OrderBy
        {
            get;
            private set;
        }

        /// <summary>
        /// A single statement with no UNION. The fragments are null until Build, and C#
        /// concatenation treats them as empty.
        /// </summary>
        public string Query
        {
            get
            {
                return Select + From + Where + OrderBy;
            }
        }

        public List<SqlParameter> Params
        {
            get
            {
                return _impl.Params;
            }
        }

        public void CopyParams(IList dst)
        {
            _impl.CopyParams(dst);
        }

        /// <summary>
        /// Fields and SortingFields are created here with private setters, so neither is ever null.
        /// </summary>
        public ReferenceLineQueryBuilder()
        {
            _impl = new QueryBuilderHelper();
            Fields = new QueriedExpressionCollection();
            SortingFields = new QueriedExpressionCollection();
            MaxRecord = -1;
            MinId = null;
            MinMapObjectId = null;
        }

        /// <summary>
        /// Each fragment is copied from the shared Sb and the buffer cleared before the next is
        /// written; Where is the step that may add parameters.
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

        void BuildSelect()
        {
            _impl.SelectClause(Fields, MaxRecord);
        }

        /// <summary>
        /// PV.MapObject is inner-joined, so when that join is present, lines whose MapObjectId has
        /// no row drop out. The spatial reference system join is LEFT, unlike in the guidance
        /// builders, so a line whose map object has no match there stays, with null columns.
        /// </summary>
        void BuildFrom()
        {
            _impl.FromClause("PV.ReferenceLine");
            if (NeedMapObjectJoin)
            {
                _impl.InnerJoin(QueriedExpression.EJoinTypes.INNER, "PV.ReferenceLine", "MapObjectId", "PV.MapObject", "Id");
                if (NeedSpatialReferenceSystemJoin)
                {
                    _impl.MapObjectToSrsJoin(QueriedExpression.EJoinTypes.LEFT);
                }
            }
        }

        void BuildWhere()
        {
            _impl.WhereClause("PV.ReferenceLine");
            _impl.WhereCondition("PV.ReferenceLine", "Id", MinId, QueryBuilderCompOperators.GREATER_THAN, "@MinId");
            _impl.WhereCondition("PV.ReferenceLine", "MapObjectId", MinMapObjectId, QueryBuilderCompOperators.GREATER_THAN, "@MinMapObjectId");
            _impl.WhereCondition("PV.ReferenceLine", "Id", Ids, false);
            
            // A line passes if its own PlotId is a plot on a farm of the groups, or if its
            // guidance has an action support whose plot is; both subqueries are confined to
            // @DomainId. Example: with FarmGroupIds = {g1}, a line whose PlotId is null still
            // matches through its GuidanceId, because NULL IN (...) is unknown and the OR can
            // still be true.
            if (FarmGroupIds != null && FarmGroupIds.Any())
            {
                var queryFilter = @"   
        AND (
            PV.ReferenceLine.PlotId IN (
                                        SELECT PV.Plot.Id
                                        FROM PV.Plot
                                        WHERE PV.Plot.DomainId = @DomainId
                                        AND PV.Plot.FarmId IN ( SELECT FarmId 
                                                                FROM PV.Farm 
                                                                WHERE PV.Farm.FarmGroupId IN (SELECT Id FROM @FarmGroupIds) 
                                                                AND PV.Farm.DomainId = @DomainId
                                                                )
                                        )
            OR
            PV.ReferenceLine.GuidanceId IN (
                                            SELECT PV.ActionSupport.GuidanceId 
                                            FROM PV.ActionSupport
                                            INNER JOIN PV.Plot ON (PV.Plot.SupportId = PV.ActionSupport.SupportId AND PV.Plot.DomainId = PV.ActionSupport.DomainId)
                                            WHERE PV.ActionSupport.DomainId = @DomainId
                                            AND PV.Plot.FarmId IN ( SELECT FarmId 
                                                                    FROM PV.Farm 
                                                                    WHERE PV.Farm.FarmGroupId IN (SELECT Id FROM @FarmGroupIds) 
                                                                    AND PV.Farm.DomainId = @DomainId
                                                                    )
                                            )
      )";
                _impl.AppendLine(queryFilter);
                
                // The ids are bound as the table parameter that both subqueries read with SELECT
                // Id FROM @FarmGroupIds.
                Params.Add(SqlQueryService.CreateTableParameter("@FarmGroupIds", FarmGroupIds));
            }

            _impl.WhereCondition("PV.ReferenceLine", "MapObjectId", MapObjectIds, false);
        }

        void BuildOrderBy()
        {
            _impl.OrderByClause(SortingFields);
        }

        /// <summary>
        /// Counts both selected and sorting expressions, so either one can pull in a join.
        /// </summary>
        bool NeedTable(string tableName)
        {
            return Fields.IsTableUsed(tableName) || SortingFields.IsTableUsed(tableName);
        }

        /// <summary>
        /// There is no sheet filter here, so only fields, sorting fields or the spatial reference
        /// system need trigger this join.
        /// </summary>
        bool NeedMapObjectJoin
        {
            get
            {
                return NeedTable("PV.MapObject") || NeedSpatialReferenceSystemJoin;
            }
        }

        bool NeedSpatialReferenceSystemJoin
        {
            get
            {
                return NeedTable("PV_System.SpatialReferenceSystem");
            }
        }
    }
}
