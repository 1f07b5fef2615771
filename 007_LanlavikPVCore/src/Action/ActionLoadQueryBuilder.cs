/*
 * Builds the text and parameters of a SQL query that loads PV.Action rows filtered by the caller's
 * criteria. A caller sets the filter properties and fills Fields and SortingFields, then calls
 * Build. Build writes the SELECT, FROM, WHERE and ORDER BY parts in turn into the helper's shared
 * StringBuilder and captures each part in its own property. Query joins those parts, and Params
 * holds the SqlParameter objects the text refers to. BuildSpecific instead takes the SELECT and
 * FROM text as given and builds a smaller WHERE part. Filter conditions are appended as text
 * starting with AND, so they must follow AppendWhereClause.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Advice;
using Lanlavik.PV.Common.DalTools;
using Microsoft.Data.SqlClient;
using Lanlavik.IC.Common.Linq;

#endregion

namespace Lanlavik.PV.Core.Action
{
	public class ActionLoadQueryBuilder
	{
		#region Fields
		
		/// <summary>
		/// Passed to the helper's SELECT builder; the constructor sets it to -1 until a caller
		/// assigns a value.
		/// </summary>
		public int MaxRecord { get; set; }

		public int LanlavikDomainId { get; set; }

		public bool LoadOnlyVisibleActions { get; set; }

		public List<Guid> IdsToLoad { get; set; }
		
		public List<Guid> HarvestYearIds { get; set; }
		
		public List<Guid> FarmGroupIds { get; set; }
		
		public List<int> ActionStatusIds { get; set; }
		
		public DateTime? StartingDate { get; set; }
		
		public DateTime? EndingDate { get; set; }
		
		public List<Guid> PlotIds { get; set; }
		
		public List<Guid> FarmIds { get; set; }
		
		public List<Guid> OperationIds { get; set; }
		
		public List<Guid> CropIds { get; set; }
		
		public List<Guid> GrowthStageIds { get; set; }
		
		public List<Guid> HarvestIds { get; set; }
		
		public List<Guid> SupplyIds { get; set; }
		
		public List<Guid> ThirdIds { get; set; }
		
		public List<Guid> EquipmentIds { get; set; }
		
		public List<int> SupplyCategoryIds { get; set; }

		public List<int> OperationKindIds { get; set; }

		public List<int> SourceIds { get; set; }

		public bool OnlyExistingUnclosedAdvisedLoaded { get; set; }

		/// <summary>
		/// Columns to select; the tables they use also decide whether BuildFrom adds the
		/// OperationKind and ActionOrigin joins.
		/// </summary>
		public QueriedExpressionCollection Fields { get; private set; }
		
		public QueriedExpressionCollection SortingFields { get; private set; }

		public string KeywordsPrefix
		{
			get { return _helper.KeywordsPrefix; }
			set { _helper.KeywordsPrefix = value; }
		}

		public string Select { get; private set; }
		
		public string From { get; private set; }
		
		public string Where { get; private set; }
		
		public string OrderBy { get; private set; }
		
		/// <summary>
		/// Before Build or BuildSpecific has run, all four parts are null and concatenate to an
		/// empty string.
		/// </summary>
		public string Query
		{
			get { return Select + From + Where + OrderBy; }
		}
		
		/// <summary>
		/// This is the helper's own list: each condition adds its parameters here, and the list is
		/// meant to be sent along with Query.
		/// </summary>
		public List<SqlParameter> Params
		{
			get { return _helper.Params; }
		}

		private readonly QueryBuilderHelper _helper;

		#endregion

		public ActionLoadQueryBuilder()
		{
			_helper = new QueryBuilderHelper();
			MaxRecord = -1;
			Fields = new QueriedExpressionCollection();
			SortingFields = new QueriedExpressionCollection();
		}

		#region Public Method Signatures

		public void CopyParams(IList dst)
		{
			_helper.CopyParams(dst);
		}

		/// <summary>
		/// Each part is copied out of the shared StringBuilder, and the builder is cleared before
		/// the next part is written, so the four properties hold separate text in the order Query
		/// joins them.
		/// </summary>
		public void Build()
		{
			_helper.Reset();

			BuildSelect();
			Select = _helper.Sb.ToString();
			_helper.Sb.Clear();

			BuildFrom();
			From = _helper.Sb.ToString();
			_helper.Sb.Clear();

			BuildWhere();
			Where = _helper.Sb.ToString();
			_helper.Sb.Clear();

			BuildOrderBy();
			OrderBy = _helper.Sb.ToString();
			_helper.Sb.Clear();
		}
		/// <summary>
		/// Only the WHERE part is rebuilt, and the given clauses must bring PV.Action into scope
		/// because the conditions name its columns. OrderBy is not touched here, so Query still
		/// carries whatever ORDER BY an earlier Build produced, or nothing.
		/// </summary>
		public void BuildSpecific(string selectClause, string fromClause)
		{
			_helper.Reset();

			this.Select = selectClause;
			this.From = fromClause;

			BuildSpecificWhere();
			Where = _helper.Sb.ToString();
			_helper.Sb.Clear();
		}

		#endregion

		#region Private Method Signatures

		private void BuildSelect()
		{
			_helper.SelectClause(Fields, MaxRecord);
		}
		
		private void BuildFrom()
		{
			_helper.FromClause("PV.Action");
			// ActionSource is always left-joined so that the SourceIds condition in BuildWhere can
			// name PV.ActionSource without dropping actions that have no source row.
			_helper.LeftOuterJoin(2, "PV.Action", "Id", "PV.ActionSource", "ActionId");
			// OperationKind is reached through Operation, so both joins are added only when Fields
			// selects from PV_System.OperationKind; as inner joins they then drop actions whose
			// operation or kind does not match.
			if (NeedOperationKind)
			{
				_helper.InnerJoin(2, "PV.Action", "OperationId", "PV.Operation", "Id");
				_helper.InnerJoin(2, "PV.Operation", "OperationKindId", "PV_System.OperationKind", "Id", domainId: this.LanlavikDomainId);
			}
			// The visibility condition reads PV.Advice.IsPublished; the outer join keeps actions
			// that have no advice, and their NULL IsPublished fails only the advised branch.
			if (LoadOnlyVisibleActions)
				_helper.LeftOuterJoin(2, "PV.Action", "AdviceId", "PV.Advice", "Id");
			
			if (NeedActionOrigin)
			{
				// ActionOrigin is a system table, so it is matched on the Lanlavik system domain
				// rather than the caller's domain.
				_helper.Join(2, QueryBuilderJoinTypes.LeftOuterJoin, "PV.Action", "ActionOriginId".Yield(), "PV_System.ActionOrigin", "Id".Yield(), null, SqlQueryService.GetLanlavikDomainId());
			}
		}
		
		private void BuildWhere()
		{
			AppendWhereClause();
			
			AppendFarmGroupIdsCond();

			_helper.WhereCondition("PV.Action", "OperationId", OperationIds);

			AppendIdsCond();
			
			AppendHarvestYearIdsCond();

			AppendActionStatusIdsCond();

			_helper.WhereCondition("PV.ActionSource", "SourceId", SourceIds);

			// Together these two conditions keep actions whose period overlaps the requested
			// window. With StartingDate on day 10 and EndingDate on day 20, an action running from
			// day 5 to day 12 passes because 12 >= 10 and 5 <= 20, while an action ending on day 8
			// is excluded.
			_helper.WhereCondition("PV.Action", "EndingDate", StartingDate, QueryBuilderCompOperators.GreaterThanOrEqual);
			_helper.WhereCondition("PV.Action", "StartingDate", EndingDate, QueryBuilderCompOperators.LessThanOrEqual);
			
			AppendPlotIdsCond();
			
			AppendFarmIdsCond();
			
			AppendCropIdsCond();
			
			AppendGrowthStageIdsCond();
			
			AppendHarvestIdsCond();
			
			AppendSupplyIdsCond();
			
			AppendThirdIdsCond();
			AppendEquipmentIdsCond();
			AppendSupplyCategoryIdsCond();
			AppendOperationKindIdsCond();
			// Order matters here: the unclosed-advice condition adds @AdvisedActionStatusId
			// unconditionally, and the visibility condition adds it only if absent, so setting
			// both flags still yields a single parameter.
			AppendOnlyUnclosedAdvisedLoadedCond();
			AppendLoadOnlyVisibleActionsCond();

		}
        public void AppendWhereClause()
        {
            _helper.WhereClause("PV.Action");
        }
        public void AppendHarvestYearIdsCond()
        {
            _helper.WhereCondition("PV.Action", "HarvestYearId", HarvestYearIds);
        }
        public void AppendFarmGroupIdsCond()
        {
            _helper.WhereCondition("PV.Action", "FarmGroupId", FarmGroupIds);
        }
        public void AppendIdsCond()
        {
            _helper.WhereCondition("PV.Action", "Id", IdsToLoad);
        }
        public void AppendActionStatusIdsCond()
        {
            _helper.WhereCondition("PV.Action", "ActionStatusId", ActionStatusIds);
        }

		private void AppendLoadOnlyVisibleActionsCond()
		{
			if (LoadOnlyVisibleActions)
			{
				// An advised action is kept only when it is visible and its advice is published,
				// while any other status needs only visibility. An advised action with no matching
				// advice row fails, because its NULL IsPublished is not 1.
				_helper.Sb.AppendLine(@" AND 
    (
        (
            PV.Action.IsVisible = 1 
            AND PV.Action.ActionStatusId = @AdvisedActionStatusId 
            AND PV.Advice.IsPublished = 1
        ) 
        OR 
        (
            PV.Action.IsVisible = 1 
            AND PV.Action.ActionStatusId <> @AdvisedActionStatusId
        )
    )");
				if (!_helper.Params.Exists(item => item.ParameterName == "@AdvisedActionStatusId"))
				{
					_helper.Params.Add(SqlQueryService.CreateIntParameter("@AdvisedActionStatusId", (int)ActionStatus.Advised));
				}
			}
		}

		public void AppendOnlyUnclosedAdvisedLoadedCond()
		{
			if (OnlyExistingUnclosedAdvisedLoaded)
			{
				// Passes when the action has at least one support on a plot, and the action is
				// either not advised or its plot's farm and harvest year have an open computation
				// advice. ISNULL(...,1) <> 1 is true only when the outer join found such an
				// advice, because the join itself already requires IsClosed <> 1.
				_helper.Sb.AppendLine(@" AND EXISTS 
    (SELECT 1 
        FROM PV.ActionSupport
            INNER JOIN PV.Plot ON (PV.ActionSupport.SupportId = PV.Plot.SupportId AND PV.Plot.DomainId = PV.ActionSupport.DomainId)
            LEFT OUTER JOIN PV.FertiPlot ON (PV.Plot.Id = PV.FertiPlot.PlotId AND PV.Plot.DomainId = PV.FertiPlot.DomainId)
            LEFT OUTER JOIN PV.Advice ON (PV.FertiPlot.DomainId = PV.Advice.DomainId AND PV.FertiPlot.HarvestYearId = PV.Advice.HarvestYearId AND PV.FertiPlot.FarmId = PV.Advice.FarmId AND PV.Advice.IsClosed <> 1 AND PV.Advice.AdviceKindId = @AdviceKindId)
        WHERE PV.ActionSupport.DomainId = @DomainId 
            AND PV.ActionSupport.ActionId = PV.Action.Id
            AND (PV.Action.ActionStatusId <> @AdvisedActionStatusId OR ISNULL(PV.Advice.IsClosed,1) <> 1)
    )");
				_helper.Params.Add(SqlQueryService.CreateIntParameter("@AdviceKindId", (int)AdviceKind.Computation));
				_helper.Params.Add(SqlQueryService.CreateIntParameter("@AdvisedActionStatusId", (int)ActionStatus.Advised));
			}
			
		}
		private void AppendOperationKindIdsCond()
		{
			if (OperationKindIds != null && OperationKindIds.Count > 0)
			{
				// Filters on the operation's kind through a subquery, so FROM needs no Operation
				// or OperationKind join. The kind table is matched on @LanlavikDomainId, while
				// operations are matched on @DomainId.
				_helper.Sb.AppendLine(@" AND PV.Action.OperationId IN (SELECT PV.Operation.Id
    FROM
    PV.Operation
    INNER JOIN PV_System.OperationKind ON (PV.Operation.OperationKindId = PV_System.OperationKind.Id AND PV_System.OperationKind.DomainId = @LanlavikDomainId)
    WHERE
    PV_System.OperationKind.Id IN (SELECT Id FROM @OperationKindIds)
    AND PV.Operation.DomainId = @DomainId) ");
				_helper.Params.Add(SqlQueryService.CreateIntTableParameter("@OperationKindIds", OperationKindIds));
				// Both this condition and the supply category condition need @LanlavikDomainId, so
				// the parameter is added only once.
				if (!_helper.Params.Exists(item => item.ParameterName == "@LanlavikDomainId"))
				{
					_helper.Params.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
				} 
			}
		}
		public void AppendSupplyCategoryIdsCond()
		{
			if (SupplyCategoryIds != null && SupplyCategoryIds.Count > 0)
			{
				// An action passes if any of its supplies has a supply kind in one of the
				// requested categories.
				_helper.Sb.AppendLine(@" AND EXISTS 
    (SELECT 1 
        FROM
        PV.ActionSupply
        INNER JOIN PV.Supply ON (PV.ActionSupply.SupplyId = PV.Supply.Id AND PV.ActionSupply.DomainId = PV.Supply.DomainId)
        INNER JOIN PV_System.SupplyKind ON (PV.Supply.SupplyKindId = PV_System.SupplyKind.Id AND PV_System.SupplyKind.DomainId = @LanlavikDomainId)
        WHERE
        PV.ActionSupply.ActionId = PV.Action.Id 
        AND PV_System.SupplyKind.SupplyCategoryId IN (SELECT Id FROM @SupplyCategoryIds)
        AND PV.ActionSupply.DomainId = @DomainId)");
				_helper.Params.Add(SqlQueryService.CreateIntTableParameter("@SupplyCategoryIds", SupplyCategoryIds));
				if (!_helper.Params.Exists(item => item.ParameterName == "@LanlavikDomainId"))
				{
					_helper.Params.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
				} 
			}
		}

		private void AppendEquipmentIdsCond()
		{
			if (EquipmentIds != null && EquipmentIds.Count > 0)
			{
				// Like the Third, Supply, Harvest and GrowthStage conditions, this keeps an action
				// if at least one linked row matches a requested id. The ids travel as one
				// table-valued parameter, so the length of the list does not change the SQL text.
				_helper.Sb.AppendLine(@" AND EXISTS 
    (SELECT 1 
        FROM PV.ActionSupport_Equipment
        WHERE PV.ActionSupport_Equipment.ActionId = PV.Action.Id 
        AND PV.ActionSupport_Equipment.EquipmentId IN (SELECT Id FROM @EquipmentIds)
        AND PV.ActionSupport_Equipment.DomainId = @DomainId)");
				_helper.Params.Add(SqlQueryService.CreateGuidTableParameter("@EquipmentIds", EquipmentIds));
			}
		}
		private void AppendThirdIdsCond()
		{
			if (ThirdIds != null && ThirdIds.Count > 0)
			{
				_helper.Sb.AppendLine(@" AND EXISTS 
    (SELECT 1 
        FROM PV.ActionSupport_Third
        WHERE PV.ActionSupport_Third.ActionId = PV.Action.Id 
        AND PV.ActionSupport_Third.ThirdId IN (SELECT Id FROM @ThirdIds)
        AND PV.ActionSupport_Third.DomainId = @DomainId)");
				_helper.Params.Add(SqlQueryService.CreateGuidTableParameter("@ThirdIds", ThirdIds));
			}
		}
		public void AppendSupplyIdsCond()
		{
			if (SupplyIds != null && SupplyIds.Count > 0)
			{
				_helper.Sb.AppendLine(@" AND EXISTS 
    (SELECT 1 
        FROM PV.ActionSupport_Supply
        WHERE PV.ActionSupport_Supply.ActionId = PV.Action.Id 
        AND PV.ActionSupport_Supply.SupplyId IN (SELECT Id FROM @SupplyIds)
        AND PV.ActionSupport_Supply.DomainId = @DomainId)");
				_helper.Params.Add(SqlQueryService.CreateGuidTableParameter("@SupplyIds", SupplyIds));
			}
		}
		private void AppendHarvestIdsCond()
		{
			if (HarvestIds != null && HarvestIds.Count > 0)
			{
				_helper.Sb.AppendLine(@" AND EXISTS 
    (SELECT 1 
        FROM PV.ActionSupport_Harvest
        WHERE PV.ActionSupport_Harvest.ActionId = PV.Action.Id 
        AND PV.ActionSupport_Harvest.HarvestId IN (SELECT Id FROM @HarvestIds)
        AND PV.ActionSupport_Harvest.DomainId = @DomainId)");
				_helper.Params.Add(SqlQueryService.CreateGuidTableParameter("@HarvestIds", HarvestIds));
			}
		}
		public void AppendGrowthStageIdsCond()
		{
			if (GrowthStageIds != null && GrowthStageIds.Count > 0)
			{
				_helper.Sb.AppendLine(@" AND EXISTS 
    (SELECT 1 
        FROM PV.ActionSupport
        WHERE PV.ActionSupport.ActionId = PV.Action.Id 
        AND PV.ActionSupport.GrowthStageId IN (SELECT Id FROM @GrowthStageIds)
        AND PV.ActionSupport.DomainId = @DomainId)");
				_helper.Params.Add(SqlQueryService.CreateGuidTableParameter("@GrowthStageIds", GrowthStageIds));
			}
		}
		private void AppendCropIdsCond()
		{
			if (CropIds != null && CropIds.Count > 0)
			{
				// Crops are read from the plot linked to each support, so an action matches if any
				// of its plots carries one of the requested crops.
				_helper.Sb.AppendLine(@" AND EXISTS 
    (SELECT 1 
        FROM PV.ActionSupport
        INNER JOIN PV.Plot ON (PV.ActionSupport.SupportId = PV.Plot.SupportId AND PV.Plot.DomainId = PV.ActionSupport.DomainId)
        WHERE PV.ActionSupport.ActionId = PV.Action.Id 
        AND PV.Plot.CropId IN 
            (SELECT Id FROM @CropIds)
        AND PV.ActionSupport.DomainId = @DomainId)");
				_helper.Params.Add(SqlQueryService.CreateGuidTableParameter("@CropIds", CropIds));
			}
		}
		public void AppendFarmIdsCond()
		{
			if (FarmIds != null && FarmIds.Count > 0)
			{
				// The farm filter sits in the inner join's ON clause rather than in WHERE, which
				// selects the same rows.
				_helper.Sb.AppendLine(@" AND EXISTS 
    (SELECT 1 
        FROM PV.ActionSupport
        INNER JOIN PV.Plot ON (PV.ActionSupport.SupportId = PV.Plot.SupportId AND PV.Plot.DomainId = PV.ActionSupport.DomainId AND PV.Plot.FarmId IN (SELECT Id FROM @FarmIds))
        WHERE PV.ActionSupport.ActionId = PV.Action.Id 
        AND PV.ActionSupport.DomainId = @DomainId)");
				_helper.Params.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", FarmIds));
			}
		}
		public void AppendPlotIdsCond()
		{
			if (PlotIds != null && PlotIds.Count > 0)
			{
				_helper.Sb.AppendLine(@" AND EXISTS 
    (SELECT 1 
        FROM PV.ActionSupport
        INNER JOIN PV.Plot ON (PV.ActionSupport.SupportId = PV.Plot.SupportId AND PV.Plot.DomainId = PV.ActionSupport.DomainId)
        WHERE PV.ActionSupport.ActionId = PV.Action.Id 
        AND PV.Plot.Id IN 
            (SELECT Id FROM @PlotIds)
        AND PV.ActionSupport.DomainId = @DomainId)");
				_helper.Params.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", PlotIds));
			}
		}

		private void BuildOrderBy()
		{
			_helper.OrderByClause(SortingFields);
		}

		/// <summary>
		/// Asks Fields whether any selected expression uses the table, so the optional joins follow
		/// the column list rather than the filters.
		/// </summary>
		private bool NeedTable(string tableName)
		{
			return Fields.IsTableUsed(tableName);
		}

		private bool NeedOperationKind
		{
			get { return NeedTable("PV_System.OperationKind"); }
		}
		
		private bool NeedActionOrigin
		{
			get { return NeedTable("PV_System.ActionOrigin"); }
		}

		/// <summary>
		/// A narrower set than BuildWhere: the operation, source, date, crop, harvest, third,
		/// equipment, operation kind and visibility filters are ignored here even when set.
		/// </summary>
		private void BuildSpecificWhere()
		{
			AppendWhereClause();

			AppendFarmGroupIdsCond();

			AppendHarvestYearIdsCond();

			AppendFarmIdsCond();

			AppendSupplyCategoryIdsCond();

			AppendPlotIdsCond();

			AppendActionStatusIdsCond();

			AppendGrowthStageIdsCond();

			AppendSupplyIdsCond();

			AppendOnlyUnclosedAdvisedLoadedCond();

			AppendIdsCond();

		}

		#endregion
	}

}
