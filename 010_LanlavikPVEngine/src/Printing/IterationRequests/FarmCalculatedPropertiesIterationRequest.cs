using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.IterationRequests {
	/// <summary>
	/// Bénédiction des infos sur l'exploitation
	/// </summary>
	public class FarmCalculatedPropertiesIterationRequest : IterationRequestBase {
		#region Properties
		/// <summary>
		/// Nom de l'itération
		/// </summary>
		public override string Name {
			get {
				return StaticName;
			}
		}

		/// <summary>
		/// Nom de l'itération en cours
		/// </summary>
		public static string StaticName {
			get {
				return "Exploitation_champs_calcules";
			}
		}

		/// <summary>
		/// la liste des champs utilisés dans la requête
		/// </summary>
		public List<string> UsedFields {
			get;
			set;
		}
		#endregion

		#region Methods

		/// <summary>
		/// evenement d'information valeur du bloc de données d'itération
		/// </summary>
		public override bool NeedIterationData(object sender, Lanlavik.Reporting.Data.Behaviors.Request.NeedIterationDataEventArgs e) {
			if (e.Iteration.Name == this.Name) {
				try {
					global::PV.Engine.Entities.Printing.DalFilters.FarmCalculatedPropertiesPrintingFilter farmCalculatedPropertiesPrintingFilter;
					Lanlavik.Data.BusinessResult businessResult;
					Guid harvestYearId = Guid.Empty;
					List<Guid> plotIds = new List<Guid>();

					// Recreated on each request from the fields of the current iteration.
					UsedFields = new List<string>();

					//fill the list of used fields
					foreach (Lanlavik.Reporting.Data.ReportDescription.Field usedField in e.Iteration.Fields) {
						UsedFields.Add(usedField.Name);
					}       

					// Without iteration parameters the harvest year stays Guid.Empty and the plot
					// list stays empty.
					if (this.IterationParameters != null) {
						harvestYearId = (this.IterationParameters as global::PV.Engine.Entities.Printing.IterationParameters.FarmCalculatedPropertiesIterationParameters).HarvestYearId;
						plotIds = (this.IterationParameters as global::PV.Engine.Entities.Printing.IterationParameters.FarmCalculatedPropertiesIterationParameters).SelectedPlotIds;
					}

					farmCalculatedPropertiesPrintingFilter = new global::PV.Engine.Entities.Printing.DalFilters.FarmCalculatedPropertiesPrintingFilter {
						// Only the first cycle id is used; a null or empty CycleIds throws and is
						// handled by the catch.
						FarmId = this.CycleIds[0],
						HarvestYearId = harvestYearId,
						UsedFields = UsedFields,
						SelectedPlotIds= plotIds,
					};
					businessResult = new Lanlavik.Data.BusinessResult();

					//Fill the Datasource with the result of the DstPrinting
					e.DataSource = new Lanlavik.PV.Engine.DataAccess.DataAccessDalService().LoadFarmCalculatedProperties(farmCalculatedPropertiesPrintingFilter, 
						this.Connect, businessResult);
				} catch (Exception ex) {
					new IterationExceptionHandler().Analyze(ex, this, null);
				}
			}else {
				this.NeedOtherIteration(Name, sender, e);
			}
			return true;
		}

		/// <summary>
		/// Détermine l'id de l'exploitation
		/// </summary>
		public override void InitCycleWithParameters(Lanlavik.Reporting.Data.ReportDescription.Iteration iteration, out Guid? idForDataContext) {
			idForDataContext = null;
			Lanlavik.Reporting.Data.ReportDescription.Iteration parentReportIteration = IterationRequestBase.GetParentIterationInTree(FarmIterationRequest.StaticName, iteration);
			if (parentReportIteration != null) {
				// EXPLOIT_IDT is cast to Guid, so a DBNull value throws before the cycle is set.
				idForDataContext = (Guid)parentReportIteration.CurrentDataRecord["EXPLOIT_IDT"];
				InitCycleFromFarmId(idForDataContext.Value);
			}
		}

		/// <summary>
		/// Permet d'initialiser le curseur avec l'exploitation
		/// </summary>		
		public int InitCycleFromFarmId(Guid farmId) {
			this.SelectedIds = null;
			List<Guid> farmIds = new List<Guid>();

			farmIds.Add(farmId);
			//assign id to cycle
			this.CycleIds = farmIds;
			return farmIds.Count;
		}
		#endregion

	}


}
