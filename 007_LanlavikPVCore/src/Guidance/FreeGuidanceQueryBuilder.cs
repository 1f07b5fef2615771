/*
 * Builds one SQL Server SELECT over free guidances as six bracketed branches joined by UNION. The
 * first branch is the free guidance itself, reached through its guidance outline; the others are
 * its not-worked headland lines, worked headland lines, track polys, guidance points and reference
 * lines. Callers set the filter properties and Fields, call Build, then read Query and Params.
 * Build writes the shared SELECT list, one FROM/JOIN fragment per branch and a single WHERE
 * fragment through one helper's StringBuilder, and the query getters only join those cached
 * strings. Every branch reuses the same Select and Where, so the column lists line up for the
 * UNION, and every table named in Where has to be joined in every branch.
 */
namespace Lanlavik.PV.Core.Guidance
{
    using System;
    using System.Collections.Generic;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.DalTools;
    using Microsoft.Data.SqlClient;
    
    public class FreeGuidanceQueryBuilder
    {
        /// <summary>
        /// Renderer shared by all Build* steps: each one appends to its StringBuilder Sb, and
        /// Params hands out its parameter list.
        /// </summary>
        readonly QueryBuilderHelper _impl;

        public IList<Guid> Ids
        {
            get;
            set;
        }

        /// <summary>
        /// Passed as the last argument of the PV.Farm.FarmGroupId condition in BuildWhere,
        /// alongside FarmGroupIds; every other list filter passes false in that position.
        /// </summary>
        public bool FarmGroupNull
        {
            get;
            set;
        }

        /// <summary>
        /// Any non-null value, even an empty list, makes NeedFarmJoin true. PV.Farm is then
        /// inner-joined in all six branches for the FarmGroupId condition in Where, so a free
        /// guidance whose FarmId has no PV.Farm row drops out.
        /// </summary>
        public IList<Guid> FarmGroupIds
        {
            get;
            set;
        }

        /// <summary>
        /// Matched against PV.Guidance.OutLineMapObjectId in every branch, not against the branch
        /// element's own MapObjectId, because the one Where fragment is shared.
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
        /// Like HarvestYearIds, this filters a PV.FreeGuidance column that every branch already
        /// has, so it needs no extra join.
        /// </summary>
        public IList<Guid> FarmIds
        {
            get;
            set;
        }
        
        /// <summary>
        /// A non-null value forces the PV.MapObject join through NeedMapObjectJoin, because Where
        /// filters PV.MapObject.SheetId. The map object tested is the outline in the first branch
        /// and the element's own map object in the other five.
        /// </summary>
        public Guid? SheetId
        {
            get;
            set;
        }
        
        /// <summary>
        /// Set to -1 by the constructor unless changed, and handed to SelectClause. Select is
        /// repeated inside each branch, so whatever limit it yields applies to each branch
        /// separately, not to the united result.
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

        /// <summary>
        /// Selected expressions. Besides filling the SELECT list, they decide through NeedTable
        /// whether the Farm, MapObject and spatial reference system joins are emitted.
        /// </summary>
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

        public string FromFreeGuidance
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
        /// Only meaningful after Build. Before it the fragments are null, and C# concatenation
        /// treats them as empty, leaving bare brackets joined by UNION. UNION, unlike UNION ALL,
        /// also removes duplicate rows within and across branches.
        /// </summary>
        public string Query
        {
            get
            {
                return FreeGuidanceQuery + UnionNotWorkedHeadlandLineQuery + UnionWorkedHeadlandLineQuery + UnionTrackPolyQuery + UnionGuidancePointQuery + UnionReferenceLineQuery;
            }
        }

        public string FreeGuidanceQuery
        {
            get
            {
                // This is the only branch without a leading UNION; each Union*Query prepends one,
                // so this branch has to stay first in Query.
                return "(\r\n" + Select + FromFreeGuidance + Where + "\r\n)\r\n";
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

        /// <summary>
        /// Returns the helper's own list object, so anything added through it is seen by the helper
        /// too.
        /// </summary>
        public List<SqlParameter> Params
        {
            get
            {
                return _impl.Params;
            }
        }

        /// <summary>
        /// Fields is created here and its setter is private, so it is never null. The list filters
        /// and SheetId start as null.
        /// </summary>
        public FreeGuidanceQueryBuilder()
        {
            _impl = new QueryBuilderHelper();
            Fields = new QueriedExpressionCollection();
            MaxRecord = -1;
            MinId = null;
            MinMapObjectId = null;
        }
        
        /// <summary>
        /// Sb is shared, so each fragment is copied out with ToString and the buffer is cleared
        /// before the next Build* call writes. Dropping a Clear would prepend the previous fragment
        /// to the next one. Reset runs before any text is written, and calling Build again after
        /// changing filters renders every fragment anew.
        /// </summary>
        public void Build()
        {
            _impl.Reset();
            BuildSelect();
            Select = _impl.Sb.ToString();
            _impl.Sb.Clear();
            BuildFromFreeGuidance();
            FromFreeGuidance = _impl.Sb.ToString();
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
        /// Base branch: PV.FreeGuidance is inner-joined to PV.Guidance on FreeGuideId = Id, so a
        /// free guidance without its guidance row is absent. Only this branch reaches PV.MapObject
        /// through the guidance outline.
        /// </summary>
        void BuildFromFreeGuidance()
        {
            _impl.FromClause("PV.FreeGuidance");
            _impl.InnerJoin(QueriedExpression.EJoinTypes.INNER, "PV.FreeGuidance", "FreeGuideId", "PV.Guidance", "Id");
            if (NeedFarmJoin)
            {
                _impl.InnerJoin(QueriedExpression.EJoinTypes.INNER, "PV.FreeGuidance", "FarmId", "PV.Farm", "FarmId");
            }
            if (NeedMapObjectJoin)
            {
                _impl.InnerJoin(QueriedExpression.EJoinTypes.INNER, "PV.Guidance", "OutLineMapObjectId", "PV.MapObject", "Id");
                // The spatial reference system join hangs off PV.MapObject, which is why
                // NeedMapObjectJoin is true whenever this condition is.
                if (NeedSpatialReferenceSystemJoin)
                {
                    _impl.MapObjectToSrsJoin(QueriedExpression.EJoinTypes.INNER);
                }
            }
        }

        /// <summary>
        /// Same base joins plus an inner join to PV.Guidance_NotWorkedHeadlandLine. A free guidance
        /// therefore yields one row per such line, or none if it has none, and the map object
        /// joined is the line's own MapObjectId.
        /// </summary>
        void BuildFromNotWorkedHeadlandLine()
        {
            _impl.FromClause("PV.FreeGuidance");
            _impl.InnerJoin(QueriedExpression.EJoinTypes.INNER, "PV.FreeGuidance", "FreeGuideId", "PV.Guidance", "Id");
            _impl.InnerJoin(QueriedExpression.EJoinTypes.INNER,	"PV.Guidance",	"Id", "PV.Guidance_NotWorkedHeadlandLine", "GuidanceId");
            if (NeedFarmJoin)
            {
                _impl.InnerJoin(QueriedExpression.EJoinTypes.INNER, 	"PV.FreeGuidance",	"FarmId",			"PV.Farm",			"FarmId");
            }
            if (NeedMapObjectJoin)
            {
                _impl.InnerJoin(QueriedExpression.EJoinTypes.INNER, 	"PV.Guidance_NotWorkedHeadlandLine",	"MapObjectId",		"PV.MapObject",		"Id");
                if (NeedSpatialReferenceSystemJoin)
                {
                    _impl.MapObjectToSrsJoin(QueriedExpression.EJoinTypes.INNER);
                }
            }
        }

        /// <summary>
        /// Same pattern with PV.Guidance_WorkedHeadlandLine as the element table and its
        /// MapObjectId for the map object.
        /// </summary>
        void BuildFromWorkedHeadlandLine()
        {
            _impl.FromClause("PV.FreeGuidance");
            _impl.InnerJoin(QueriedExpression.EJoinTypes.INNER, "PV.FreeGuidance", "FreeGuideId", "PV.Guidance", "Id");
            _impl.InnerJoin(QueriedExpression.EJoinTypes.INNER,	
                                             					"PV.Guidance",	
                                            					"Id", 
                                              					"PV.Guidance_WorkedHeadlandLine", 
                                             					"GuidanceId");
            if (NeedFarmJoin)
            {
                _impl.InnerJoin(QueriedExpression.EJoinTypes.INNER, 	
	                                            					"PV.FreeGuidance",	
                                            						"FarmId", 			
                                             						"PV.Farm", 			
                                            						"FarmId");
            }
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
        /// Same pattern with PV.Guidance_TrackPoly as the element table.
        /// </summary>
        void BuildFromTrackPoly()
        {
            _impl.FromClause("PV.FreeGuidance");
            _impl.InnerJoin(QueriedExpression.EJoinTypes.INNER, "PV.FreeGuidance", "FreeGuideId", "PV.Guidance", "Id");
            _impl.InnerJoin(QueriedExpression.EJoinTypes.INNER,	
                                        						"PV.Guidance",	
                                        						"Id", 
                                                				"PV.Guidance_TrackPoly", 
                                        						"GuidanceId");
            if (NeedFarmJoin)
            {
                _impl.InnerJoin(QueriedExpression.EJoinTypes.INNER, "PV.FreeGuidance",	"FarmId",			"PV.Farm",			"FarmId");
            }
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
        /// Same pattern with PV.GuidancePoint; a guidance without points adds nothing to this
        /// branch.
        /// </summary>
        void BuildFromGuidancePoint()
        {
            _impl.FromClause("PV.FreeGuidance");
            _impl.InnerJoin(QueriedExpression.EJoinTypes.INNER, "PV.FreeGuidance", "FreeGuideId", "PV.Guidance", "Id");
            _impl.InnerJoin(QueriedExpression.EJoinTypes.INNER,	"PV.Guidance",	"Id", "PV.GuidancePoint", "GuidanceId");
            if (NeedFarmJoin)
            {
                _impl.InnerJoin(QueriedExpression.EJoinTypes.INNER, 	"PV.FreeGuidance",	"FarmId",			"PV.Farm",			"FarmId");
            }
            if (NeedMapObjectJoin)
            {
                _impl.InnerJoin(QueriedExpression.EJoinTypes.INNER,  	"PV.GuidancePoint",		"MapObjectId",		"PV.MapObject",		"Id");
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
            _impl.FromClause("PV.FreeGuidance");
            _impl.InnerJoin(QueriedExpression.EJoinTypes.INNER, "PV.FreeGuidance", "FreeGuideId", "PV.Guidance", "Id");
            _impl.InnerJoin(QueriedExpression.EJoinTypes.INNER,	"PV.Guidance",	"Id", "PV.ReferenceLine", "GuidanceId");
            if (NeedFarmJoin)
            {
                _impl.InnerJoin(QueriedExpression.EJoinTypes.INNER, 	"PV.FreeGuidance",	"FarmId",			"PV.Farm",			"FarmId");
            }
            if (NeedMapObjectJoin)
            {
                _impl.InnerJoin(QueriedExpression.EJoinTypes.INNER,  	"PV.ReferenceLine",		"MapObjectId",		"PV.MapObject",		"Id");
                if (NeedSpatialReferenceSystemJoin)
                {
                    _impl.MapObjectToSrsJoin(QueriedExpression.EJoinTypes.INNER);
                }
            }
        }

        /// <summary>
        /// Rendered once and reused by all six branches, so PV.FreeGuidance, PV.Guidance,
        /// PV.MapObject and PV.Farm must be joined in each branch whenever their condition has a
        /// value. NeedFarmJoin and NeedMapObjectJoin track FarmGroupIds and SheetId for that
        /// reason.
        /// </summary>
        void BuildWhere()
        {
            _impl.WhereClause("PV.FreeGuidance");
            _impl.WhereCondition("PV.FreeGuidance", "FreeGuideId", MinId, QueryBuilderCompOperators.GREATER_THAN, "@MinFreeGuideId");
            _impl.WhereCondition("PV.Guidance", "OutLineMapObjectId", MinMapObjectId, QueryBuilderCompOperators.GREATER_THAN, "@MinOutLineMapObjectId");
            _impl.WhereCondition("PV.MapObject", "SheetId", SheetId);
            _impl.WhereCondition("PV.FreeGuidance", "FreeGuideId", Ids, false);
            _impl.WhereCondition("PV.Farm", "FarmGroupId", FarmGroupIds, FarmGroupNull);
            _impl.WhereCondition("PV.Guidance", "OutLineMapObjectId", MapObjectIds, false);
            _impl.WhereCondition("PV.FreeGuidance", "FarmId", FarmIds, false);
            _impl.WhereCondition("PV.FreeGuidance", "HarvestYearId", HarvestYearIds, false);
        }

        /// <summary>
        /// True when any expression in Fields uses the named table.
        /// </summary>
        bool NeedTable(string tableName)
        {
            return Fields.IsTableUsed(tableName);
        }
        
        /// <summary>
        /// Also true for a non-null FarmGroupIds, because Where filters on PV.Farm.FarmGroupId.
        /// </summary>
        bool NeedFarmJoin
        {
            get
            {
                return NeedTable("PV.Farm") || FarmGroupIds != null;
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
        /// Driven only by Fields: the spatial reference system table is joined only when a selected
        /// expression uses it.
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
