/*
 * Supplies the data for the "Bilan_materiel_synthetique" iteration by loading an equipment report
 * for a single equipment. InitCycleWithParameters must be called first. It looks up the enclosing
 * farm-group equipment iteration, reads the equipment id from its current record, and lets
 * InitCycleFromEquipmentId clear SelectedIds and store the id in CycleIds. When the report asks
 * for this iteration's data, NeedIterationData builds an EquipmentReportFilter from those ids, the
 * synthetic report parameters and the document's default farm ids, then loads it through the data
 * access service. Other iteration names are passed to NeedOtherIteration.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.IterationRequests {

	/// <summary>
	/// BÃ©nÃ©diction des infos sur l'Ã©quipement sÃ©lectionnÃ©
	/// </summary>
	public class EquipmentReportSyntheticIterationRequest : IterationRequestBase {

		#region Properties
		/// <summary>
		/// Backing field for EquipmentId, which only InitCycleFromEquipmentId sets, and only from a
		/// non-empty id.
		/// </summary>
		private Guid _equipmentId;
		public Guid EquipmentId {
			get { return _equipmentId; }
			set { _equipmentId = value; }
		}

		/// <summary>
		/// Nom de l'itÃ©ration
		/// </summary>
		public override string Name {
			get {
				return StaticName;
			}
		}


		/// <summary>
		/// Nom de l'itÃ©ration en cours
		/// </summary>
		public static string StaticName {
			get {
				return "Bilan_materiel_synthetique";
			}
		}
		#endregion




		#region Methods

		/// <summary>
		/// DÃ©termine l'id de l'Ã©quipement
		/// </summary>		
		public override void InitCycleWithParameters(Lanlavik.Reporting.Data.ReportDescription.Iteration iteration, out Guid? idForDataContext) {
			// Left null when there is no ancestor named after FarmGroupEquipmentIterationRequest,
			// and the cycle is then not reinitialised.
			idForDataContext = null;
			Lanlavik.Reporting.Data.ReportDescription.Iteration parentFarmGroupEquip = IterationRequestBase.GetParentIterationInTree(FarmGroupEquipmentIterationRequest.StaticName, iteration);
			if (parentFarmGroupEquip != null) {
				// The parent record's "ID" value has to be a Guid for this cast to succeed; DBNull
				// fails.
				idForDataContext = (Guid)parentFarmGroupEquip.CurrentDataRecord["ID"];
				this.InitCycleFromEquipmentId(idForDataContext);
			}
		}
		/// <summary>
		/// The result counts the ids stored: 1 when a real id is given, 0 for null or Guid.Empty,
		/// in which case the previous CycleIds survive. Clearing SelectedIds makes
		/// NeedIterationData use CycleIds.
		/// </summary>
		public int InitCycleFromEquipmentId(Guid? equipmentId) {
			this.SelectedIds = null;
			List<Guid> equipIds = new List<Guid>();
			if ((equipmentId != Guid.Empty) && (equipmentId != null)) {
				this.EquipmentId = (Guid)equipmentId;
				equipIds.Add((Guid)equipmentId);
			}

			if (equipIds.Count > 0) {
				this.CycleIds = equipIds;
			}
			return equipIds.Count;
		}

		/// <summary>
		/// evenement d'information valeur du bloc de donnÃ©es d'itÃ©ration
		/// </summary>
		public override bool NeedIterationData(object sender, Lanlavik.Reporting.Data.Behaviors.Request.NeedIterationDataEventArgs e) {
			// The true result is returned on both branches. Errors thrown inside the try block go
			// to IterationExceptionHandler rather than to the event's caller.
			if (e.Iteration.Name == this.Name) {
				try {
					Lanlavik.PV.Engine.Printing.DalFilters.EquipmentReportFilter equipmentReportFilterCurrentInstance;
					Lanlavik.Data.BusinessResult businessResult = new Lanlavik.Data.BusinessResult();
					//we use SelectedIds or CycleIds with try catch
					List<Guid> equipmentIds = new List<Guid>();
					// Holds Guid.Empty unless the PageBreak check below supplies a farm id.
					Guid? parentFarmId = new Guid(Guid.Empty.ToString("D"));
					List<Guid> selectedFarmIds = new List<Guid>();
					List<Lanlavik.Data.FormatState.SortedColumn> columnToSortByReportSortingPage = null;

					if (this.SelectedIds != null && this.SelectedIds.Count > 0) {
						//selected lines in printing
						equipmentIds = this.SelectedIds;
					} else if (this.CycleIds != null && this.CycleIds.Count > 0) {
						//all resources are printed
						equipmentIds = this.CycleIds;
					}
					// Only a PageBreak of 2 fills ParentFarmId, taking the farm id from the farm
					// iteration that encloses the farm-group equipment iteration.
					if (((Lanlavik.PV.Engine.Printing.IterationParameters.EquipmentReportIterationParameters)this.IterationParameters as
						Lanlavik.PV.Engine.Printing.IterationParameters.EquipmentSyntheticReportIterationParameters).PageBreak == 2) {
						Lanlavik.Reporting.Data.ReportDescription.Iteration farmGroupEquipmentIteration
							= GetParentIterationInTree(FarmGroupEquipmentIterationRequest.StaticName, e.Iteration);
						Lanlavik.Reporting.Data.ReportDescription.Iteration parentFarmIteration
							= GetParentIterationInTree(FarmIterationRequest.StaticName, farmGroupEquipmentIteration);
						parentFarmId = (Guid)parentFarmIteration.CurrentDataRecord["EXPLOIT_IDT"];
					}
					//the case where it is necessary to filter the report on the selected farmIds
					if ((ReportingRequest.DocumentParameters.DefaultFilterSettings.FarmIds.Count > 0)) {
						// Built as a new list from the default farm ids, and left empty when there
						// are none.
						foreach (Guid eltId in ReportingRequest.DocumentParameters.DefaultFilterSettings.FarmIds) {
							selectedFarmIds.Add(eltId);
						}
					}
					// EquipmentConcept is NONE, and each other value comes from the synthetic
					// report parameters.
					equipmentReportFilterCurrentInstance = new Lanlavik.PV.Engine.Printing.DalFilters.EquipmentReportFilter {
						EquipmentConcept = Lanlavik.PV.Common.Concept.NONE,
						EquipmentIds = equipmentIds,
						PerioKindId = (this.IterationParameters as Lanlavik.PV.Engine.Printing.IterationParameters.EquipmentSyntheticReportIterationParameters).PeriodKindId,
						StartingDate = ((this.IterationParameters as Lanlavik.PV.Engine.Printing.IterationParameters.EquipmentSyntheticReportIterationParameters)).StartingDate,
						EndingDate = ((this.IterationParameters as Lanlavik.PV.Engine.Printing.IterationParameters.EquipmentSyntheticReportIterationParameters)).EndingDate,
						HarvestYearId = ((this.IterationParameters as Lanlavik.PV.Engine.Printing.IterationParameters.EquipmentSyntheticReportIterationParameters)).HarvestYearId,
						PageBreak = ((this.IterationParameters as Lanlavik.PV.Engine.Printing.IterationParameters.EquipmentSyntheticReportIterationParameters)).PageBreak,
						ParentFarmId = parentFarmId,
						SelectedFarmIds = selectedFarmIds,
					};
					//Fill the Datasource with the result of the DstPrinting
					e.DataSource = Lanlavik.PV.Engine.DataAccess.DataAccessDalService.LoadEquipmentReport(equipmentReportFilterCurrentInstance, GetOrderBy
							(e.Iteration.SortDescriptions, columnToSortByReportSortingPage, this), null, businessResult);
				} catch (Exception ex) {
					new IterationExceptionHandler().Analyze(ex, this, null);
				}
			}else {
				this.NeedOtherIteration(Name, sender, e);
			}
			return true;

		}
		#endregion

	}

}
