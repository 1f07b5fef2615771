/*
 * Supplies the data for the "Bilan_materiel_parcelle" iteration by loading an equipment report for
 * the equipment taken from the surrounding report. InitCycleWithParameters reads that id from the
 * current record of the enclosing farm-group equipment iteration. InitCycleFromEquipmentId then
 * makes it the only entry of CycleIds and clears SelectedIds. NeedIterationData combines those ids
 * with the plot report parameters and the document's default farm ids into an
 * EquipmentReportFilter and asks the data access service to load it. Any other iteration name is
 * handed to NeedOtherIteration.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.IterationRequests {

	/// <summary>
	/// BÃ©nÃ©diction des infos sur l'Ã©quipement sÃ©lectionnÃ© par plot
	/// </summary>
	public class EquipmentReportPlotIterationRequest : IterationRequestBase {

		#region Properties

		/// <summary>
		/// Updated only when InitCycleFromEquipmentId gets a non-null id other than Guid.Empty.
		/// </summary>
		public Guid EquipmentId {
			get;
			set;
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
				return "Bilan_materiel_parcelle";
			}
		}
		#endregion




		#region Methods

		/// <summary>
		/// DÃ©termine l'id de l'Ã©quipement
		/// </summary>		
		public override void InitCycleWithParameters(Lanlavik.Reporting.Data.ReportDescription.Iteration iteration, out Guid? idForDataContext) {
			// Remains null when no FarmGroupEquipmentIterationRequest iteration is found above
			// this one. In that case neither EquipmentId nor CycleIds changes.
			idForDataContext = null;
			Lanlavik.Reporting.Data.ReportDescription.Iteration parentFarmGroupEquip = IterationRequestBase.GetParentIterationInTree(FarmGroupEquipmentIterationRequest.StaticName, iteration);
			if (parentFarmGroupEquip != null) {
				// The unboxing cast requires the parent record's "ID" value to be a Guid; a DBNull
				// or any other type throws here.
				idForDataContext = (Guid)parentFarmGroupEquip.CurrentDataRecord["ID"];
				this.InitCycleFromEquipmentId(idForDataContext);
			}
		}
		/// <summary>
		/// Example: passing a valid id sets EquipmentId, sets CycleIds to that single id and
		/// returns 1. Passing null or Guid.Empty returns 0 and keeps the old CycleIds. SelectedIds
		/// is cleared in both cases.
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
			// Returns true whatever happens. Failures thrown while building the filter or loading
			// data are passed to IterationExceptionHandler.
			if (e.Iteration.Name == this.Name) {
				try {
					Lanlavik.PV.Engine.Printing.DalFilters.EquipmentReportFilter equipmentReportFilterCurrentInstance;
					Lanlavik.Data.BusinessResult businessResult = new Lanlavik.Data.BusinessResult();
					//we use SelectedIds or CycleIds with try catch
					List<Guid> equipmentIds = new List<Guid>();
					// Guid.Empty unless the PageBreak value below is 2.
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
					// PageBreak equal to 2 makes the filter carry the id of the farm iteration
					// found above the farm-group equipment iteration. Any other value leaves
					// ParentFarmId empty.
					if (((Lanlavik.PV.Engine.Printing.IterationParameters.EquipmentReportIterationParameters)this.IterationParameters as
						Lanlavik.PV.Engine.Printing.IterationParameters.EquipmentPlotReportIterationParameters).PageBreak == 2) {
						Lanlavik.Reporting.Data.ReportDescription.Iteration farmGroupEquipmentIteration
							= GetParentIterationInTree(FarmGroupEquipmentIterationRequest.StaticName, e.Iteration);
						Lanlavik.Reporting.Data.ReportDescription.Iteration parentFarmIteration
							= GetParentIterationInTree(FarmIterationRequest.StaticName, farmGroupEquipmentIteration);
						parentFarmId = (Guid)parentFarmIteration.CurrentDataRecord["EXPLOIT_IDT"];
					}
					//the case where it is necessary to filter the report on the selected farmIds
					if ((ReportingRequest.DocumentParameters.DefaultFilterSettings.FarmIds.Count > 0)) {
						// The default farm ids are copied one by one into a separate list, which
						// stays empty when the settings hold none.
						foreach (Guid eltId in ReportingRequest.DocumentParameters.DefaultFilterSettings.FarmIds) {
							selectedFarmIds.Add(eltId);
						}
					}
					// Uses the MATERIEL concept, with every other setting taken from the plot
					// report parameters.
					equipmentReportFilterCurrentInstance = new Lanlavik.PV.Engine.Printing.DalFilters.EquipmentReportFilter {
						EquipmentConcept = Lanlavik.PV.Common.Concept.MATERIEL,
						EquipmentIds = equipmentIds,
						PerioKindId = (this.IterationParameters as Lanlavik.PV.Engine.Printing.IterationParameters.EquipmentPlotReportIterationParameters).PeriodKindId,
						StartingDate = ((this.IterationParameters as Lanlavik.PV.Engine.Printing.IterationParameters.EquipmentPlotReportIterationParameters)).StartingDate,
						EndingDate = ((this.IterationParameters as Lanlavik.PV.Engine.Printing.IterationParameters.EquipmentPlotReportIterationParameters)).EndingDate,
						HarvestYearId = ((this.IterationParameters as Lanlavik.PV.Engine.Printing.IterationParameters.EquipmentPlotReportIterationParameters)).HarvestYearId,
						PageBreak = ((this.IterationParameters as Lanlavik.PV.Engine.Printing.IterationParameters.EquipmentPlotReportIterationParameters)).PageBreak,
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
