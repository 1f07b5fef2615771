/*
 * Finds the harvest ids that the report iteration named "Produit_recolte" loops over, then loads
 * the harvest rows for those ids. InitCycleWithParameters looks for parent iterations in the
 * report tree and reads an id from the current record of the first one found. The order is harvest
 * year, then delivery third, then farm, then crop. It passes that id to the matching
 * InitCycleFrom* method. Each of those methods clears SelectedIds and builds a SQL query from the
 * HarvestIterationParameters, adding each WHERE clause and its parameter under the same test. It
 * stores the ids it reads in CycleIds only when at least one is found. NeedIterationData later
 * filters the harvest load by SelectedIds when that list is non-empty, and otherwise by CycleIds.
 */
namespace Lanlavik.PV.Engine.Printing.IterationRequests {
    using Lanlavik;
    using Lanlavik.Data;
    using Lanlavik.Data.FormatState;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Engine.DataAccess;
    using Lanlavik.PV.Engine.Printing.DalFilters;
    using Lanlavik.PV.Engine.Printing.IterationParameters;
    using Lanlavik.Reporting.Data.Behaviors.Request;
    using Lanlavik.Reporting.Data.ReportDescription;
    using Microsoft.Data.SqlClient;
    using System;
    using System.Collections.Generic;
    using System.Data;

	/// <summary>
	/// Holds no state of its own. SelectedIds, CycleIds, IterationParameters and Connect come from
	/// IterationRequestBase and are shared between the cycle initialisation and the data load.
	/// </summary>
	public class HarvestIterationRequest : IterationRequestBase {
		/// <summary>
		/// Returns the same value as StaticName. NeedIterationData compares the requested
		/// iteration's name with it to decide whether to load the data itself or to delegate.
		/// </summary>
		public override string Name {
			get {
				return StaticName;
			}
		}

		/// <summary>
		/// Obtient le nom de l'itération.
		/// </summary>
		/// <value>Le nom de l'itération.</value>
		public static string StaticName {
			get {
				return "Produit_recolte";
			}
		}

		/// <summary>
		/// If no known parent iteration is found, idForDataContext stays null and no InitCycleFrom*
		/// method runs, so CycleIds keeps whatever value it already had.
		/// </summary>
		public override void InitCycleWithParameters(Iteration iteration, out Guid ? idForDataContext) {
			idForDataContext = null;
			// All four parent lookups run first. Only the first non-null parent in the order of
			// the if chain below is used, so a harvest-year parent takes priority even when farm
			// or crop parents also exist.
			Iteration parentHarvestYearIter = IterationRequestBase.GetParentIterationInTree(HarvestYearIterationRequest.StaticName, iteration);
			Iteration parentDeliveryIter = IterationRequestBase.GetParentIterationInTree(DeliveryThirdIterationRequest.StaticName, iteration);
			Iteration parentFarmIter = IterationRequestBase.GetParentIterationInTree(FarmIterationRequest.StaticName, iteration);
			Iteration parentCropIter = IterationRequestBase.GetParentIterationInTree(CropIterationRequest.StaticName, iteration);
			if (parentHarvestYearIter != null) {
				// The value is cast straight to Guid, so a record field that holds no Guid throws
				// here. This method has no catch of its own.
				idForDataContext = (Guid)parentHarvestYearIter.CurrentDataRecord["IDT"];
				// The count returned by the InitCycleFrom* method is not used here.
				this.InitCycleFromHarvestYearId(idForDataContext);
			} else if (parentDeliveryIter != null) {
				idForDataContext = (Guid)parentDeliveryIter.CurrentDataRecord["IDT"];
				this.InitCycleFromDeliveryThirdId(idForDataContext);
			} else if (parentFarmIter != null) {
				// A farm parent exposes its id under EXPLOIT_IDT, whereas the other three parents
				// use IDT.
				idForDataContext = (Guid)parentFarmIter.CurrentDataRecord["EXPLOIT_IDT"];
				this.InitCycleFromFarmId(idForDataContext);
			} else if (parentCropIter != null) {
				idForDataContext = (Guid)parentCropIter.CurrentDataRecord["IDT"];
				this.InitCycleFromCropId(idForDataContext);
			}
		}

		public int InitCycleFromCropId(Guid ? cropId) {
			// Clearing SelectedIds makes NeedIterationData fall back to the CycleIds set below.
			this.SelectedIds = null;
			List<Guid> cycles = new List<Guid>();
			List<Guid> selectedPlotsIds = null;
			Guid harvestYearId = Guid.Empty;
			if (this.IterationParameters != null) {
				selectedPlotsIds = ((HarvestIterationParameters)this.IterationParameters).SelectedPlotIds;
				harvestYearId = ((HarvestIterationParameters)this.IterationParameters).HarvestYearId;
			}
			// Only actions in the Done status count as harvest actions for this query.
			const ActionStatus actionStatusId = ActionStatus.Done;
			SqlCommand command;
			Guid harvestYear = harvestYearId;
			try {
				string sqlText = @"SELECT 
	                                        PV.ActionSupport_Harvest.HarvestId
                                        FROM
	                                        PV.Plot
	                                        INNER JOIN PV.ActionSupport ON (PV.ActionSupport.SupportId = PV.Plot.SupportId AND PV.ActionSupport.DomainId = PV.Plot.DomainId)
	                                        INNER JOIN PV.Action ON (PV.Action.Id = PV.ActionSupport.ActionId AND PV.Action.DomainId = PV.ActionSupport.DomainId)
	                                        INNER JOIN PV.ActionSupport_Harvest ON (PV.ActionSupport_Harvest.ActionId = PV.ActionSupport.ActionId AND PV.ActionSupport_Harvest.SupportId = PV.ActionSupport.SupportId AND PV.ActionSupport_Harvest.DomainId = PV.ActionSupport.DomainId)
                                        WHERE
	                                        PV.Plot.DomainId = @DomainId
	                                        AND
	                                        PV.Action.ActionStatusId = @ActionStatusId
	                                        AND
	                                        PV.Plot.HarvestYearId = @HarvestYearId ";
				// The crop clause is added only for a non-null, non-empty cropId. The parameter is
				// bound further down under the same test, so the SQL never names a parameter that
				// is not declared.
				if (!GuidHelper.IsNullOrEmpty(cropId)) {
					sqlText += " AND PV.Plot.CropId = @CropId ";
				}
				// A null or empty plot list adds no plot filter at all; it does not mean that no
				// plot matches.
				if (selectedPlotsIds != null && selectedPlotsIds.Count > 0) {
					sqlText += @" AND
                                      PV.Plot.Id IN (Select Id From @SelectedPlotIds) ";
				}
				// GROUP BY on the single selected column removes duplicate harvest ids when
				// several plots or actions share a harvest.
				sqlText += " GROUP BY PV.ActionSupport_Harvest.HarvestId ; ";
				command = this.Connect.CreateSqlCommand(sqlText);
				// Clearing the parameters ensures that only the parameters bound below, which
				// match the clauses appended above, go with the command.
				command.Parameters.Clear();
				command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
				command.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", (int)actionStatusId));
				command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYear));
				if (!GuidHelper.IsNullOrEmpty(cropId)) {
					command.Parameters.Add(SqlQueryService.CreateGuidParameter("@CropId", cropId.Value));
				}
				if (selectedPlotsIds != null && selectedPlotsIds.Count > 0) {
					command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SelectedPlotIds", selectedPlotsIds));
				}
				// The reader is disposed when the loop ends. Every row adds one HarvestId to the
				// list in the order the server returns them.
				using (SqlDataReader reader = command.ExecuteReader(CommandBehavior.Default)) {
					while (reader.Read()) {
						cycles.Add(SqlQueryService.GetGuidFromDataReader(reader, "HarvestId"));
					}
				}
			} catch (Exception ex) {
				// If Analyze returns, execution continues with the ids read before the failure,
				// which may be none.
				new IterationExceptionHandler().Analyze(ex, this, null);
			}
			// A query that returns no rows leaves any earlier CycleIds in place instead of
			// replacing them with an empty list.
			if (cycles.Count > 0) {
				this.CycleIds = cycles;
			}
			// Returns the number of ids read, for example 3 when three distinct harvests matched.
			return cycles.Count;
		}

		/// <summary>
		/// Unlike the crop and delivery variants, the harvest year comes from the argument.
		/// harvestYearId.Value throws for a null argument inside the try, so that case goes through
		/// the exception handler.
		/// </summary>
		public int InitCycleFromHarvestYearId(Guid? harvestYearId) {
			this.SelectedIds = null;
			List<Guid> cycles = new List<Guid>();
			List<Guid> selectedPlotsIds = null;
			if (this.IterationParameters != null) {
				selectedPlotsIds = ((HarvestIterationParameters)this.IterationParameters).SelectedPlotIds;
			}
			const ActionStatus actionStatusId = ActionStatus.Done;
			SqlCommand command;
			try {
				// DISTINCT gives the same deduplication that the other queries get from GROUP BY.
				string sqlText = @"SELECT 
	                                        DISTINCT PV.ActionSupport_Harvest.HarvestId
                                        FROM
	                                        PV.Plot
	                                        INNER JOIN PV.ActionSupport ON (PV.ActionSupport.SupportId = PV.Plot.SupportId AND PV.ActionSupport.DomainId = PV.Plot.DomainId)
	                                        INNER JOIN PV.Action ON (PV.Action.Id = PV.ActionSupport.ActionId AND PV.Action.DomainId = PV.ActionSupport.DomainId)
	                                        INNER JOIN PV.ActionSupport_Harvest ON (PV.ActionSupport_Harvest.ActionId = PV.ActionSupport.ActionId AND PV.ActionSupport_Harvest.SupportId = PV.ActionSupport.SupportId AND PV.ActionSupport_Harvest.DomainId = PV.ActionSupport.DomainId)
                                        WHERE
	                                        PV.Plot.DomainId = @DomainId	                                        
	                                        AND
	                                        PV.Action.ActionStatusId = @ActionStatusId
	                                        AND
	                                        PV.Plot.HarvestYearId = @HarvestYearId ";
				if (selectedPlotsIds != null && selectedPlotsIds.Count > 0) {
					sqlText += @" AND
                                      PV.Plot.Id IN (Select Id From @SelectedPlotIds) ";
				}
				// No GROUP BY is appended because DISTINCT already removes duplicates.
				sqlText += " ; ";
				command = this.Connect.CreateSqlCommand(sqlText);
				command.Parameters.Clear();
				command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
				command.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", (int)actionStatusId));
				command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId.Value));
				if (selectedPlotsIds != null && selectedPlotsIds.Count > 0) {
					command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SelectedPlotIds", selectedPlotsIds));
				}
				using (SqlDataReader reader = command.ExecuteReader(CommandBehavior.Default)) {
					while (reader.Read()) {
						cycles.Add(SqlQueryService.GetGuidFromDataReader(reader, "HarvestId"));
					}
				}
			} catch (Exception ex) {
				new IterationExceptionHandler().Analyze(ex, this, null);
			}
			if (cycles.Count > 0) {
				this.CycleIds = cycles;
			}
			return cycles.Count;
		}

		/// <summary>
		/// Harvests are reached through harvest movement supports rather than harvest supports. The
		/// year filter is applied to PV.Action.HarvestYearId, not to PV.Plot, and the year comes
		/// from the parameters.
		/// </summary>
		public int InitCycleFromDeliveryThirdId(Guid ? deliveryThirdId) {
			this.SelectedIds = null;
			List<Guid> cycles = new List<Guid>();
			List<Guid> selectedPlotsIds = null;
			Guid harvestYearId = Guid.Empty;
			if (this.IterationParameters != null) {
				selectedPlotsIds = ((HarvestIterationParameters)this.IterationParameters).SelectedPlotIds;
				harvestYearId = ((HarvestIterationParameters)this.IterationParameters).HarvestYearId;
			}
			const ActionStatus actionStatusId = ActionStatus.Done;
			SqlCommand command;
			Guid harvestYear = harvestYearId;
			try {
				// The plot join is kept even without a plot selection, so only movements whose
				// support is a plot are returned.
				string sqlText = @"SELECT 
	                                        PV.ActionSupport_HarvestMovement.HarvestId
                                        FROM
                                            PV.Action
                                            INNER JOIN PV.ActionSupport ON (PV.ActionSupport.DomainId = PV.Action.DomainId AND PV.ActionSupport.ActionId = PV.Action.Id)
                                            INNER JOIN PV.ActionSupport_HarvestMovement ON (PV.ActionSupport_HarvestMovement.DomainId = PV.ActionSupport.DomainId AND PV.ActionSupport_HarvestMovement.ActionId = PV.ActionSupport.ActionId AND PV.ActionSupport_HarvestMovement.SupportId = PV.ActionSupport.SupportId)
                                            INNER JOIN PV.Plot ON (PV.Plot.DomainId = PV.ActionSupport.DomainId AND PV.Plot.SupportId = PV.ActionSupport.SupportId)
                                        WHERE
	                                        PV.Action.DomainId = @DomainId	                                        
	                                        AND
	                                        PV.Action.ActionStatusId = @ActionStatusId
	                                        AND
	                                        PV.Action.HarvestYearId = @HarvestYearId ";
				if (selectedPlotsIds != null && selectedPlotsIds.Count > 0) {
					sqlText += @" AND
                                      PV.Plot.Id IN (Select Id From @SelectedPlotIds) ";
				}
				// Both tests are needed: a null or Guid.Empty third leaves the query unfiltered by
				// third, and the same test guards the parameter binding below.
				if (deliveryThirdId.HasValue && deliveryThirdId != Guid.Empty) {
					sqlText += @" AND
                                      PV.ActionSupport_HarvestMovement.ThirdId = @DeliveryThirdId ";
				}
				sqlText += " GROUP BY PV.ActionSupport_HarvestMovement.HarvestId ; ";
				command = this.Connect.CreateSqlCommand(sqlText);
				command.Parameters.Clear();
				command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
				command.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", (int)actionStatusId));
				command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYear));
				if (selectedPlotsIds != null && selectedPlotsIds.Count > 0) {
					command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SelectedPlotIds", selectedPlotsIds));
				}
				if (deliveryThirdId.HasValue && deliveryThirdId != Guid.Empty) {
					command.Parameters.Add(SqlQueryService.CreateGuidParameter("@DeliveryThirdId", deliveryThirdId.Value));
				}
				using (SqlDataReader reader = command.ExecuteReader(CommandBehavior.Default)) {
					while (reader.Read()) {
						cycles.Add(SqlQueryService.GetGuidFromDataReader(reader, "HarvestId"));
					}
				}
			} catch (Exception ex) {
				new IterationExceptionHandler().Analyze(ex, this, null);
			}
			if (cycles.Count > 0) {
				this.CycleIds = cycles;
			}
			return cycles.Count;
		}

		/// <summary>
		/// This is the most configurable variant. With no parameters, the period kind stays Manual,
		/// dates stay null, invoices are ignored and the status list is empty, so actions of any
		/// status and any year on the farm match.
		/// </summary>
		public int InitCycleFromFarmId(Guid ? farmId) {
			this.SelectedIds = null;
			List<Guid> cycles = new List<Guid>();
			List<Guid> selectedHarvestIds = null;
			Guid harvestYearId = Guid.Empty;
			PeriodKind periodKindId = PeriodKind.Manual;
			DateTime? startingDate = null;
			DateTime? endingDate = null;
			bool isHarvestInvoiceUsed = false;
			List<Guid> selectedPlotsIds = null;
			List<int> actionStatusIds = new List<int>();
			if (this.IterationParameters != null) {
				selectedHarvestIds = ((HarvestIterationParameters)this.IterationParameters).SelectedHarvestIds;
				harvestYearId = ((HarvestIterationParameters)this.IterationParameters).HarvestYearId;
				periodKindId = (PeriodKind)((HarvestIterationParameters)this.IterationParameters).PeriodKindId;
				startingDate = ((HarvestIterationParameters)this.IterationParameters).StartingDate;
				endingDate = ((HarvestIterationParameters)this.IterationParameters).EndingDate;
				isHarvestInvoiceUsed = ((HarvestIterationParameters)this.IterationParameters).IsHarvestInvoiceUsed;
				selectedPlotsIds = ((HarvestIterationParameters)this.IterationParameters).SelectedPlotIds;
				actionStatusIds = ((HarvestIterationParameters)this.IterationParameters).ActionStatusIds;
			}
			SqlCommand command;
			Guid harvestYear = harvestYearId;
			try {
				// The first SELECT is wrapped in parentheses so that the optional invoice query
				// can be joined to it with UNION.
				string sqlText = @" (SELECT DISTINCT
	                                        PV.ActionSupport_Harvest.HarvestId
                                        FROM
                                            PV.ActionSupport_Harvest
                                            INNER JOIN PV.Plot ON (PV.Plot.SupportId = PV.ActionSupport_Harvest.SupportId AND PV.Plot.DomainId = PV.ActionSupport_Harvest.DomainId)
                                            INNER JOIN PV.Action ON (PV.Action.Id = PV.ActionSupport_Harvest.ActionId AND PV.Action.DomainId = PV.ActionSupport_Harvest.DomainId)
                                        WHERE
	                                        PV.ActionSupport_Harvest.DomainId = @DomainId ";
				if (!GuidHelper.IsNullOrEmpty(farmId)) {
					sqlText += @" AND
                                      PV.Plot.FarmId = @FarmId ";
				}
				if (selectedPlotsIds != null && selectedPlotsIds.Count > 0) {
					sqlText += @" AND 
                                        PV.Plot.Id IN (Select Id From @SelectedPlotIds) ";
				}
				if (selectedHarvestIds != null && selectedHarvestIds.Count > 0) {
					sqlText += @" AND
                                      PV.ActionSupport_Harvest.HarvestId IN (Select Id From @SelectedHarvestIds) ";
				}
				// The period kind chooses the time filter. Daily uses the start and end dates, and
				// any other kind uses the harvest year when it is not empty. For example, Daily
				// with only a starting date adds just StartingDate >= @StartingDate and no year
				// clause.
				if (!GuidHelper.IsNullOrEmpty(harvestYear) && periodKindId != PeriodKind.Daily) {
					sqlText += @" AND
                                      PV.Action.HarvestYearId = @HarvestYearId ";
				}
				if (periodKindId == PeriodKind.Daily && startingDate != null) {
					sqlText += @" AND
                                      PV.Action.StartingDate >= @StartingDate ";
				}
				// The two bounds are checked on different columns: start against StartingDate and
				// end against EndingDate, so an action must lie fully within the range.
				if (periodKindId == PeriodKind.Daily && endingDate != null) {
					sqlText += @" AND
                                      PV.Action.EndingDate <= @EndingDate ";
				}
				// The status filter applies only to this action query. The invoice query below has
				// no status condition.
				if (actionStatusIds != null && actionStatusIds.Count > 0) {
					sqlText += " AND PV.Action.ActionStatusId IN (SELECT Id FROM @ActionStatusIds)";
				}
				sqlText += " GROUP BY PV.ActionSupport_Harvest.HarvestId) ";
				// When invoice use is enabled, harvests reached from invoice lines through their
				// harvest movement are added. UNION merges them with the action-based ids and
				// removes ids found by both queries.
				if (isHarvestInvoiceUsed) {
					sqlText += @" UNION 

                                        (SELECT DISTINCT
                                                ASHM.HarvestId
                                        FROM
                                                PV.HarvestInvoiceLine HIL
                                                INNER JOIN PV.HarvestInvoice HI ON HI.Id = HIL.HarvestInvoiceId AND HI.DomainId = HIL.DomainId
                                                LEFT OUTER JOIN PV.ActionSupport_HarvestMovement ASHM ON (HIL.DomainId = ASHM.DomainId AND HIL.HarvestMovementId = ASHM.Id)
                                        WHERE
                                                HIL.DomainId = @DomainId ";
					if (!GuidHelper.IsNullOrEmpty(farmId)) {
						sqlText += " AND HI.FarmId = @FarmId ";
					}
					// This uses a different helper, but it is the same null-and-count test under
					// which @SelectedHarvestIds is bound below.
					if (EnumerableHelper.IsNotNullOrEmpty(selectedHarvestIds)) {
						sqlText += " AND ASHM.HarvestId IN (SELECT Id FROM @SelectedHarvestIds) ";
					}
					if (!GuidHelper.IsNullOrEmpty(harvestYear) && periodKindId != PeriodKind.Daily) {
						sqlText += " AND HI.HarvestYearId = @HarvestYearId ";
					}
					if (periodKindId == PeriodKind.Daily && startingDate != null) {
						// Both date bounds are compared with the single invoice date HI.Date.
						sqlText += " AND HI.Date >= @StartingDate ";
					}
					if (periodKindId == PeriodKind.Daily && endingDate != null) {
						sqlText += " AND HI.Date <= @EndingDate ";
					}
					sqlText += " ) ";
				}
				sqlText += " ; ";
				command = this.Connect.CreateSqlCommand(sqlText);
				command.Parameters.Clear();
				// Each parameter below is bound under exactly the condition that added its clause,
				// whether in the action query, the invoice query or both.
				command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
				if (!GuidHelper.IsNullOrEmpty(farmId)) {
					command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId.Value));
				}
				// @HarvestYearId is bound once and serves both queries, because both use the same
				// condition.
				if (!GuidHelper.IsNullOrEmpty(harvestYear) && periodKindId != PeriodKind.Daily) {
					command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYear));
				}
				if (periodKindId == PeriodKind.Daily && startingDate != null) {
					command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@StartingDate", startingDate));
				}
				if (periodKindId == PeriodKind.Daily && endingDate != null) {
					command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndingDate", endingDate));
				}
				if (selectedHarvestIds != null && selectedHarvestIds.Count > 0) {
					command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SelectedHarvestIds", selectedHarvestIds));
				}
				if (selectedPlotsIds != null && selectedPlotsIds.Count > 0) {
					command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SelectedPlotIds", selectedPlotsIds));
				}
				if (actionStatusIds != null && actionStatusIds.Count > 0) {
					command.Parameters.Add(SqlQueryService.CreateIntTableParameter("@ActionStatusIds", actionStatusIds));
				}
				using (SqlDataReader reader = command.ExecuteReader(CommandBehavior.Default)) {
					while (reader.Read()) {
						cycles.Add(SqlQueryService.GetGuidFromDataReader(reader, "HarvestId"));
					}
				}
			} catch (Exception ex) {
				new IterationExceptionHandler().Analyze(ex, this, null);
			}
			if (cycles.Count > 0) {
				this.CycleIds = cycles;
			}
			return cycles.Count;
		}

		/// <summary>
		/// Charge les données de l'itération si elle est gérée par ce traitement, sinon délègue aux autres itérations.
		/// </summary>
		/// <param name="sender">L'objet qui a levé l'événement.</param>
		/// <param name="e">Les paramètres de l&#39;événement.</param>
		/// <returns>Toujours <c>true</c>.</returns>
		public override bool NeedIterationData(object sender, Lanlavik.Reporting.Data.Behaviors.Request.NeedIterationDataEventArgs e) {
			// Only a request for this iteration's own name loads harvests here; any other request
			// is passed on through NeedOtherIteration.
			if (e.Iteration.Name == this.Name) {
				try {
					BusinessResult bs = new BusinessResult();
					List<Guid> harvestIds = new List<Guid>();
					List<SortedColumn> sortedColumns = null;
					List<string> fieldsLoad = new List<string>();
					// Collecting the field names lets the loader fetch only the columns the report
					// actually uses.
					foreach (Field field in e.Iteration.Fields) {
						fieldsLoad.Add(field.Name);
					}
					// A non-empty SelectedIds takes priority over CycleIds. The list is assigned
					// by reference, not copied.
					if (this.SelectedIds != null && this.SelectedIds.Count > 0) {
						harvestIds = this.SelectedIds;
					}
					// When neither list has ids, harvestIds stays an empty list and is passed to
					// the filter as is.
					if (harvestIds.Count == 0) {
						if (this.CycleIds != null && this.CycleIds.Count > 0) {
							harvestIds = this.CycleIds;
						}
					}
					HarvestDalFilter harvestFilter = new HarvestDalFilter {
						HarvestIds = harvestIds
					};
					harvestFilter.UsedFields = fieldsLoad;
					// The sort order is built from the iteration's SortDescriptions, with no extra
					// sorted columns, and the loaded harvests become the event's data source.
					e.DataSource = HarvestDataAccessDalService.LoadHarvest(harvestFilter, IterationRequestBase.GetOrderBy(e.Iteration.SortDescriptions, sortedColumns, this), null, bs);
				} catch (Exception ex) {
					// On failure e.DataSource is not set by this method, and the method still
					// returns true.
					new IterationExceptionHandler().Analyze(ex, this, null);
				}
			} else {
				// The base class looks for the handler of the other iteration name and lets it
				// fill the event data.
				base.NeedOtherIteration(this.Name, sender, e);
			}
			return true;
		}
	}
}
