using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.IterationRequests {
	/// <summary>
	/// BÃ©nÃ©diction des indicateurs environnementaux
	/// </summary>
	public class EnvironmentalIndicatorsIterationRequest : IterationRequestBase {

		#region Properties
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
				return "Indicateurs_environnementaux";
			}
		}

		/// <summary>
		/// la liste des champs utilisÃ©s dans la requÃªte
		/// </summary>
		public List<string> UsedFields {
			get;
			set;
		}
		#endregion

		#region Methods

		/// <summary>
		/// evenement d'information valeur du bloc de donnÃ©es d'itÃ©ration
		/// </summary>
		public override bool NeedIterationData(object sender, Lanlavik.Reporting.Data.Behaviors.Request.NeedIterationDataEventArgs e) {
			if (e.Iteration.Name == this.Name) {
				try {
					global::PV.Engine.Entities.Printing.DalFilters.EnvironmentalIndicatorsPrintingFilter environmentalIndicatorsPrintingFilter;
					Lanlavik.Data.BusinessResult businessResult;
					List<Guid> farmIds = new List<Guid>();

					businessResult = new Lanlavik.Data.BusinessResult();
					// Rebuilt on every request, so it lists only the fields of the iteration being
					// printed.
					UsedFields = new List<string>();

					//fill the list of used fields
					foreach (Lanlavik.Reporting.Data.ReportDescription.Field usedField in e.Iteration.Fields) {
						UsedFields.Add(usedField.Name);
					}		
					
					//we use SelectedIds or CycleIds with try catch			
					if (this.SelectedIds != null && this.SelectedIds.Count > 0) {
						//selected lines in printing
						farmIds = this.SelectedIds;
					} else if (this.CycleIds != null && this.CycleIds.Count > 0) {
						//all resources are printed
						farmIds = this.CycleIds;
					}

					environmentalIndicatorsPrintingFilter = new global::PV.Engine.Entities.Printing.DalFilters.EnvironmentalIndicatorsPrintingFilter {
						// Only the first farm is used; an empty id list throws here and the error
						// goes to the handler.
						FarmId = farmIds[0],
						HarvestYearId = (this.IterationParameters as global::PV.Engine.Entities.Printing.IterationParameters.EnvironmentalIndicatorsIterationParameters).HarvestYearId,
						UsedFields = UsedFields
					};
					//Fill the Datasource with the result of the DstPrinting
					e.DataSource = new Lanlavik.PV.Engine.DataAccess.DataAccessDalService().LoadEnvironmentalIndicators(environmentalIndicatorsPrintingFilter, this.Connect, businessResult);
				} catch (Exception ex) {
					new IterationExceptionHandler().Analyze(ex, this, null);
				}
			} else {
				this.NeedOtherIteration(Name, sender, e);
			}
			return true;

		}

		/// <summary>
		/// DÃ©termine l'id de l'exploitation
		/// </summary>
		public override void InitCycleWithParameters(Lanlavik.Reporting.Data.ReportDescription.Iteration iteration, out Guid? idForDataContext) {
			idForDataContext = null;
			Lanlavik.Reporting.Data.ReportDescription.Iteration parentReportIteration = IterationRequestBase.GetParentIterationInTree(FarmIterationRequest.StaticName, iteration);
			if (parentReportIteration != null) {
				// The parent farm record's EXPLOIT_IDT is cast directly, so DBNull throws.
				idForDataContext = (Guid)parentReportIteration.CurrentDataRecord["EXPLOIT_IDT"];
				InitCycleFromFarmId(idForDataContext, (this.IterationParameters as global::PV.Engine.Entities.Printing.IterationParameters.EnvironmentalIndicatorsIterationParameters).HarvestYearId);
			}
		}

		/// <summary>
		/// Permet d'initialiser le curseur avec l'exploitation
		/// </summary>		
		public int InitCycleFromFarmId(Guid? farmId, Guid? harvestYearId) {
			this.SelectedIds = null;
			List<Guid> farmIds = new List<Guid>();
			farmIds.Add(farmId.Value);
			if (farmIds.Count > 0) {
				this.CycleIds = farmIds;
			}
			return farmIds.Count;
		}



		#endregion

	}
}
