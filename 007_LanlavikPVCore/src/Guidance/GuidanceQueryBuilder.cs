/*
 * Builds one SQL Server SELECT over guidances that are not free guidances, as six bracketed
 * branches joined by UNION. The first branch is the guidance row with its outline; the others are
 * its not-worked and worked headland lines, track polys, guidance points and reference lines.
 * Callers set filters and Fields, call Build, then read Query and Params. Build writes one shared
 * SELECT list, a FROM/JOIN fragment per branch and one shared WHERE through the helper's
 * StringBuilder. No branch joins PV.Farm: farm, harvest year and farm group filters are subqueries
 * through action supports and plots, and free guidances are removed with NOT EXISTS.
 */
namespace Lanlavik.PV.Core.Guidance
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.DalTools;
    using Microsoft.Data.SqlClient;

    public class GuidanceQueryBuilder
    {
        /// <summary>
        /// Renderer whose StringBuilder Sb receives every fragment in turn; Params returns its
        /// parameter list.
        /// </summary>
        readonly QueryBuilderHelper _impl;

        public IList<Guid> Ids
        {
            get;
            set;
        }

        public bool FarmGroupNull
        {
            get;
            set;
        }

        public IList<Guid> FarmGroupIds
        {
            get;
            set;
        }

        /// <summary>
        /// Compared with PV.Guidance.OutLineMapObjectId in all six branches, since the Where
        /// fragment is shared.
        /// </summary>
        public IList<Guid> MapObjectIds
        {
            get;
            set;
        }

        public IList<Guid> HarvestYearIds
        {
            get;
            set;
        }

        /// <summary>
        /// If this or HarvestYearIds is non-null, BuildWhere adds the action support subquery. Both
        /// are matched on PV.Plot columns, not on the guidance itself.
        /// </summary>
        public IList<Guid> FarmIds
        {
            get;
            set;
        }

        /// <summary>
        /// A non-null value forces the PV.MapObject join through NeedMapObjectJoin, because Where
        /// filters PV.MapObject.SheetId. That is the outline in the first branch and the element's
        /// own map object in the other five.
        /// </summary>
        public Guid? SheetId
        {
            get;
            set;
        }

        /// <summary>
        /// Set to -1 by default and handed to SelectClause. Select is repeated in each branch, so
        /// any limit it yields applies per branch.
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

        public string FromGuidance
        {
            get;
            private set;
        }

        public string FromNotWorkedHeadlandLine
        {
            get;
            private set;
        }

        public string FromWorkedHeadlandLine
        {
            get;
            private set;
        }

        public string FromTrackPoly
        {
            get;
            private set;
        }

        public string FromGuidancePoint
        {
            get;
            private set;
        }

        public string FromReferenceLine
        {
            get;
            private set;
        }

        public string Where
        {
            get;
            private set;
        }

        /// <summary>
        /// Valid only after Build; before it the null fragments concatenate as empty strings. UNION
        /// removes duplicate rows across the branches.
        /// </summary>
        public string Query
        {
            get
            {
                return GuidanceQuery + UnionNotWorkedHeadlandLineQuery + UnionWorkedHeadlandLineQuery + UnionTrackPolyQuery + UnionGuidancePointQuery + UnionReferenceLineQuery;
            }
        }

        public string GuidanceQuery
        {
            get
            {
                // Only this first branch lacks a leading UNION, so it must stay first in Query.
                return "(\r\n" + Select + FromGuidance + Where + "\r\n)\r\n";
            }
        }

        public string UnionNotWorkedHeadlandLineQuery
        {
            get
            {
                return " UNION \r\n(\r\n" + Select + FromNotWorkedHeadlandLine + Where + "\r\n)\r\n";
            }
        }

        public string UnionWorkedHeadlandLineQuery
        {
            get
            {
                return " UNION \r\n(\r\n" + Select + FromWorkedHeadlandLine + Where + "\r\n)\r\n";
            }
        }

        public string UnionTrackPolyQuery
        {
            get
            {
                return " UNION \r\n(\r\n" + Select + FromTrackPoly + Where + "\r\n)\r\n";
            }
        }

        public string UnionGuidancePointQuery
        {
            get
            {
                return " UNION \r\n(\r\n" + Select + FromGuidancePoint + Where + "\r\n)\r\n";
            }
        }

        public string UnionReferenceLineQuery
        {
            get
            {
                return " UNION \r\n(\r\n" + Select + FromReferenceLine + Where + "\r\n)\r\n";
            }
        }

        public List<SqlParameter> Params
        {
            get
            {
                return _impl.Params;
            }
        }

        /// <summary>
        /// Fields is created here and its setter is private, so it is never null. The list filters
        /// start as null.
        /// </summary>
        public GuidanceQueryBuilder()
        {
            _impl = new QueryBuilderHelper();
            Fields = new QueriedExpressionCollection();
            MaxRecord = -1;
            MinId = null;
            MinMapObjectId = null;
        }

        /// <summary>
        /// Each fragment is copied out of the shared Sb, and the buffer is cleared before the next
        /// one is written. Where comes last, and it is the step that adds parameters.
        /// </summary>
        public void Build()
        {
            _impl.Reset();
            BuildSelect();
            Select = _impl.Sb.ToString();
            _impl.Sb.Clear();
            BuildFromGuidance();
            FromGuidance = _impl.Sb.ToString();
            _impl.Sb.Clear();
            BuildFromNotWorkedHeadlandLine();
            FromNotWorkedHeadlandLine = _impl.Sb.ToString();
            _impl.Sb.Clear();
            BuildFromWorkedHeadlandLine();
            FromWorkedHeadlandLine = _impl.Sb.ToString();
            _impl.Sb.Clear();
            BuildFromTrackPoly();
            FromTrackPoly = _impl.Sb.ToString();
            _impl.Sb.Clear();
            BuildFromGuidancePoint();
            FromGuidancePoint = _impl.Sb.ToString();
            _impl.Sb.Clear();
            BuildFromReferenceLine();
            FromReferenceLine = _impl.Sb.ToString();
            _impl.Sb.Clear();
            BuildWhere();
            Where = _impl.Sb.ToString();
            _impl.Sb.Clear();
        }

        void BuildSelect()
        {
            _impl.SelectClause(Fields, MaxRecord);
        }

        /// <summary>
        /// Base branch: PV.Guidance alone. PV.MapObject is reached through the outline only when a
        /// field, the sheet filter or the spatial reference system join needs it.
        /// </summary>
        void BuildFromGuidance()
        {
            _impl.FromClause("PV.Guidance");
            if (NeedMapObjectJoin)
            {
                _impl.InnerJoin(QueriedExpression.EJoinTypes.INNER, "PV.Guidance", "OutLineMapObjectId", "PV.MapObject", "Id");
                if (NeedSpatialReferenceSystemJoin)
                {
                    _impl.MapObjectToSrsJoin(QueriedExpression.EJoinTypes.INNER);
                }
            }
        }

        /// <summary>
        /// The inner join to the headland table yields one row per line and drops guidances without
        /// any; the map object joined is the line's own.
        /// </summary>
        void BuildFromNotWorkedHeadlandLine()
        {
            _impl.FromClause("PV.Guidance");
            _impl.InnerJoin(QueriedExpression.EJoinTypes.INNER, "PV.Guidance", "Id", "PV.Guidance_NotWorkedHeadlandLine", "GuidanceId");
            if (NeedMapObjectJoin)
            {
                _impl.InnerJoin(QueriedExpression.EJoinTypes.INNER,
                                            "PV.Guidance_NotWorkedHeadlandLine",
                                            "MapObjectId",
                                            "PV.MapObject",
                                            "Id");
                if (NeedSpatialReferenceSystemJoin)
                {
                    _impl.MapObjectToSrsJoin(QueriedExpression.EJoinTypes.INNER);
                }
            }
        }

        /// <summary>
        /// Same pattern with PV.Guidance_WorkedHeadlandLine.
        /// </summary>
        void BuildFromWorkedHeadlandLine()
        {
            _impl.FromClause("PV.Guidance");
            _impl.InnerJoin(QueriedExpression.EJoinTypes.INNER,
                                                    "PV.Guidance",
                                                    "Id",
                                                    "PV.Guidance_WorkedHeadlandLine",
                                                    "GuidanceId");
            if (NeedMapObjectJoin)
            {
                _impl.InnerJoin(QueriedExpression.EJoinTypes.INNER,
                                                        "PV.Guidance_WorkedHeadlandLine",
                                                        "MapObjectId",
                                                        "PV.MapObject",
                                                        "Id");
                if (NeedSpatialReferenceSystemJoin)
                {
                    _impl.MapObjectToSrsJoin(QueriedExpression.EJoinTypes.INNER);
                }
            }
        }

        /// <summary>
        /// Same pattern with PV.Guidance_TrackPoly.
        /// </summary>
        void BuildFromTrackPoly()
        {
            _impl.FromClause("PV.Guidance");
            _impl.InnerJoin(QueriedExpression.EJoinTypes.INNER,
                                                        "PV.Guidance",
                                                        "Id",
                                                        "PV.Guidance_TrackPoly",
                                                        "GuidanceId");
            if (NeedMapObjectJoin)
            {
                _impl.InnerJoin(QueriedExpression.EJoinTypes.INNER, "PV.Guidance_TrackPoly", "MapObjectId", "PV.MapObject", "Id");
                if (NeedSpatialReferenceSystemJoin)
                {
                    _impl.MapObjectToSrsJoin(QueriedExpression.EJoinTypes.INNER);
                }
            }
        }

        /// <summary>
        /// Same pattern with PV.GuidancePoint.
        /// </summary>
        void BuildFromGuidancePoint()
        {
            _impl.FromClause("PV.Guidance");
            _impl.InnerJoin(QueriedExpression.EJoinTypes.INNER, "PV.Guidance", "Id", "PV.GuidancePoint", "GuidanceId");
            if (NeedMapObjectJoin)
            {
                _impl.InnerJoin(QueriedExpression.EJoinTypes.INNER, "PV.GuidancePoint", "MapObjectId", "PV.MapObject", "Id");
                if (NeedSpatialReferenceSystemJoin)
                {
                    _impl.MapObjectToSrsJoin(QueriedExpression.EJoinTypes.INNER);
                }
            }
        }

        /// <summary>
        /// Same pattern with PV.ReferenceLine, joined on its GuidanceId.
        /// </summary>
        void BuildFromReferenceLine()
        {
            _impl.FromClause("PV.Guidance");
            _impl.InnerJoin(QueriedExpression.EJoinTypes.INNER, "PV.Guidance", "Id", "PV.ReferenceLine", "GuidanceId");
            if (NeedMapObjectJoin)
            {
                _impl.InnerJoin(QueriedExpression.EJoinTypes.INNER, "PV.ReferenceLine", "MapObjectId", "PV.MapObject", "Id");
                if (NeedSpatialReferenceSystemJoin)
                {
                    _impl.MapObjectToSrsJoin(QueriedExpression.EJoinTypes.INNER);
                }
            }
        }

        /// <summary>
        /// Rendered once and shared by all six branches, so it names only PV.Guidance, PV.MapObject
        /// (joined whenever SheetId is set) and self-contained subqueries. The lines appended by
        /// hand start with AND and extend the WHERE that WhereClause opens.
        /// </summary>
        void BuildWhere()
        {
            _impl.WhereClause("PV.Guidance");
            _impl.WhereCondition("PV.Guidance", "Id", MinId, QueryBuilderCompOperators.GREATER_THAN, "@MinId");
            _impl.WhereCondition("PV.Guidance", "OutLineMapObjectId", MinMapObjectId, QueryBuilderCompOperators.GREATER_THAN, "@MinOutLineMapObjectId");
            _impl.WhereCondition("PV.MapObject", "SheetId", SheetId);
            _impl.WhereCondition("PV.Guidance", "Id", Ids, false);
            _impl.WhereCondition("PV.Guidance", "OutLineMapObjectId", MapObjectIds, false);
            // Free guidances are left out below, so farms and harvest years are matched on the
            // plots of the guidance's action supports, as the farm groups are.
            if (FarmIds != null || HarvestYearIds != null)
            {
                // The two WhereCondition calls must come between this opening line and the closing
                // bracket below, because they append PV.Plot conditions inside the subquery. Even
                // when only one of the two lists is set, the IN still requires an action support
                // whose plot shares the guidance's DomainId.
                _impl.AppendIndent(1);
                _impl.AppendLine(@"AND PV.Guidance.Id IN (SELECT PV.ActionSupport.GuidanceId
                        FROM PV.ActionSupport
                        INNER JOIN PV.Plot ON (PV.Plot.SupportId = PV.ActionSupport.SupportId AND PV.Plot.DomainId = PV.ActionSupport.DomainId)
                        WHERE PV.Plot.DomainId = PV.Guidance.DomainId");
                _impl.WhereCondition("PV.Plot", "FarmId", FarmIds, false);
                _impl.WhereCondition("PV.Plot", "HarvestYearId", HarvestYearIds, false);
                _impl.AppendIndent(1);
                _impl.AppendLine(")");
            }

            //exclude free guidances
            _impl.AppendIndent(1);
            // Applied in every branch, so no element of a free guidance is returned either.
            _impl.AppendLine("AND NOT EXISTS (SELECT PV.FreeGuidance.FreeGuideId FROM PV.FreeGuidance WHERE PV.FreeGuidance.FreeGuideId = PV.Guidance.Id)");

            // This subquery is tied to @DomainId rather than to PV.Guidance.DomainId. It keeps a
            // guidance only if a plot of one of its action supports lies on a farm of the given
            // groups. Example: with FarmGroupIds = {g1}, a guidance passes only if such a plot's
            // farm has FarmGroupId g1.
            if (NeedFarmJoin)
            {
                _impl.AppendIndent(1);
                _impl.AppendLine(@"AND (PV.Guidance.Id IN (SELECT PV.ActionSupport.GuidanceId
                        FROM PV.ActionSupport
                        INNER JOIN PV.Plot ON (PV.Plot.SupportId = PV.ActionSupport.SupportId AND PV.Plot.DomainId = PV.ActionSupport.DomainId)
                        WHERE PV.Plot.DomainId = @DomainId
                        AND PV.Plot.FarmId IN ( SELECT FarmId 
                                                FROM PV.Farm 
                                                WHERE PV.Farm.DomainId = @DomainId
                                                AND PV.Farm.FarmGroupId IN (SELECT Id FROM @FarmGroupIds)   
                                                )
                        )
)");

                // @DomainId is added only when no parameter with that name is in the list yet, so
                // it is never listed twice.
                if (Params.FirstOrDefault(item => item.ParameterName == "@DomainId") == null)
                    Params.Add(SqlQueryService.CreateDomainIdParameter());

                // The list is bound as the table parameter @FarmGroupIds, which the subquery reads
                // with SELECT Id FROM @FarmGroupIds.
                Params.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", FarmGroupIds));
            }
        }

        bool NeedTable(string tableName)
        {
            return Fields.IsTableUsed(tableName);
        }

        /// <summary>
        /// No join is added here; this only switches on the farm group subquery and its two
        /// parameters.
        /// </summary>
        bool NeedFarmJoin
        {
            get
            {
                return FarmGroupIds != null;
            }
        }

        /// <summary>
        /// SheetId counts because Where filters PV.MapObject.SheetId. The spatial reference system
        /// need counts because that join is only emitted inside the map object block.
        /// </summary>
        bool NeedMapObjectJoin
        {
            get
            {
                return SheetId != null || NeedTable("PV.MapObject") || NeedSpatialReferenceSystemJoin;
            }
        }

        /// <summary>
        /// Driven only by Fields.
        /// </summary>
        bool NeedSpatialReferenceSystemJoin
        {
            get
            {
                return NeedTable("PV_System.SpatialReferenceSystem");
            }
        }
    }
}
