/*
 * Supplies the data for the "Bilan_materiel_operation" report iteration by loading an equipment
 * report limited to one equipment. InitCycleWithParameters runs first: it reads the equipment id
 * from the enclosing farm-group equipment iteration's current record and, through
 * InitCycleFromEquipmentId, clears SelectedIds and puts that id in CycleIds. NeedIterationData
 * then builds an EquipmentReportFilter from those ids, the operation report parameters and the
 * document's default farm ids, and passes it to the data access service. Requests for other
 * iteration names go to NeedOtherIteration.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.IterationRequests {

	/// <summary>
	/// BÃ©nÃ©diction des infos sur l'Ã©quipement sÃ©lectionnÃ©
	/// </summary>
	public class EquipmentReportOperationIterationRequest : IterationRequestBase {

		#region Properties
		/// <summary>
		/// Written only by InitCycleFromEquipmentId, and only for a non-null, non-empty id;
		/// otherwise it keeps its previous value.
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
				return "Bilan_materiel_operation";
			}
		}
		#endregion




		#region Methods

		/// <summary>
		/// DÃ©termine l'id de l'Ã©quipement
		/// </summary>		
		public override void InitCycleWithParameters(Lanlavik.Reporting.Data.ReportDescription.Iteration iteration, out Guid? idForDataContext) {
			// Stays null when no ancestor iteration has FarmGroupEquipmentIterationRequest's name,
			// and then the cycle ids are left as they were.
			idForDataContext = null;
			Lanlavik.Reporting.Data.ReportDescription.Iteration parentFarmGroupEquip = IterationRequestBase.GetParentIterationInTree(FarmGroupEquipmentIterationRequest.StaticName, iteration);
			if (parentFarmGroupEquip != null) {
				// The "ID" column of the parent's current record must hold a Guid, because the
				// unboxing cast fails on anything else, DBNull included.
				idForDataContext = (Guid)parentFarmGroupEquip.CurrentDataRecord["ID"];
				this.InitCycleFromEquipmentId(idForDataContext);
			}
		}
		/// <summary>
		/// Clears SelectedIds so NeedIterationData falls back to CycleIds. It returns 1 for a real
		/// id; for null or Guid.Empty it returns 0 and leaves CycleIds as it was.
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
			// Only the iteration named StaticName is served here. The method returns true on every
			// path, and an exception raised inside the try block goes to IterationExceptionHandler
			// instead of leaving the event.
			if (e.Iteration.Name == this.Name) {
				try {
					Lanlavik.PV.Engine.Printing.DalFilters.EquipmentReportFilter equipmentReportFilterCurrentInstance;
					Lanlavik.Data.BusinessResult businessResult = new Lanlavik.Data.BusinessResult();
					//we use SelectedIds or CycleIds with try catch
					List<Guid> equipmentIds = new List<Guid>();
					// Starts as Guid.Empty and keeps that value unless the PageBreak check below
					// replaces it.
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
					// When PageBreak equals 2, the farm id comes from the farm iteration above the
					// farm-group equipment iteration, so the filter carries the id of the farm
					// whose record is current in that iteration.
					if (((Lanlavik.PV.Engine.Printing.IterationParameters.EquipmentReportIterationParameters)this.IterationParameters as
						Lanlavik.PV.Engine.Printing.IterationParameters.EquipmentOperationReportIterationParameters).PageBreak == 2) {
						Lanlavik.Reporting.Data.ReportDescription.Iteration farmGroupEquipmentIteration
							= GetParentIterationInTree(FarmGroupEquipmentIterationRequest.StaticName, e.Iteration);
						Lanlavik.Reporting.Data.ReportDescription.Iteration parentFarmIteration
							= GetParentIterationInTree(FarmIterationRequest.StaticName, farmGroupEquipmentIteration);
						parentFarmId = (Guid)parentFarmIteration.CurrentDataRecord["EXPLOIT_IDT"];
					}
					//the case where it is necessary to filter the report on the selected farmIds
					if ((ReportingRequest.DocumentParameters.DefaultFilterSettings.FarmIds.Count > 0)) {
						// Copied into a new list, so the filter does not hold the settings' own
						// collection. With no default farm ids, it gets an empty list.
						foreach (Guid eltId in ReportingRequest.DocumentParameters.DefaultFilterSettings.FarmIds) {
							selectedFarmIds.Add(eltId);
						}
					}
					// EquipmentConcept is INTERVENTION here, and each remaining value is read from
					// the operation report parameters.
					equipmentReportFilterCurrentInstance = new Lanlavik.PV.Engine.Printing.DalFilters.EquipmentReportFilter {
						EquipmentConcept = Lanlavik.PV.Common.Concept.INTERVENTION,
						EquipmentIds = equipmentIds,
						PerioKindId = (this.IterationParameters as Lanlavik.PV.Engine.Printing.IterationParameters.EquipmentOperationReportIterationParameters).PeriodKindId,
						StartingDate = ((this.IterationParameters as Lanlavik.PV.Engine.Printing.IterationParameters.EquipmentOperationReportIterationParameters)).StartingDate,
						EndingDate = ((this.IterationParameters as Lanlavik.PV.Engine.Printing.IterationParameters.EquipmentOperationReportIterationParameters)).EndingDate,
						HarvestYearId = ((this.IterationParameters as Lanlavik.PV.Engine.Printing.IterationParameters.EquipmentOperationReportIterationParameters)).HarvestYearId,
						PageBreak = ((this.IterationParameters as Lanlavik.PV.Engine.Printing.IterationParameters.EquipmentOperationReportIterationParameters)).PageBreak,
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
