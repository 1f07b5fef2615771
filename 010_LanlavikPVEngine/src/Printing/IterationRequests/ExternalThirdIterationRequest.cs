using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.IterationRequests {

	/// <summary>
	/// Fills the external contractor section from the contractor id of the parent action record or
	/// from the printed selection.
	/// </summary>
	public class ExternalThirdIterationRequest : IterationRequestBase {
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
		/// Nom de l'itÃ©ration en cours (ndlr : attention Ã  la case sinon le report ne fonctionne pas)
		/// </summary>
		public static string StaticName {
			// The report matches this name exactly, including its case.
			get {
				return "Tiers_externe";
			}
		}
		#endregion

		#region Methods

		/// <summary>
		/// evenement d'information valeur du bloc de donnÃ©es d'itÃ©ration
		/// </summary>
		public override bool NeedIterationData(object sender, Lanlavik.Reporting.Data.Behaviors.Request.NeedIterationDataEventArgs e) {
			if (e.Iteration.Name == this.Name) {
				try {
					Lanlavik.PV.Engine.Printing.DalFilters.ExternalThirdPrintingFilter externalThirdPrintingFilter;
					Lanlavik.Data.BusinessResult businessResult;
					List<Guid> thirdIds = new List<Guid>();

					businessResult = new Lanlavik.Data.BusinessResult();

					//we use SelectedIds or CycleIds with try catch			
					if (this.SelectedIds != null && this.SelectedIds.Count > 0) {
						//selected lines in printing
						thirdIds = this.SelectedIds;
					} else if (this.CycleIds != null && this.CycleIds.Count > 0) {
						//all resources are printed
						thirdIds = this.CycleIds;
					}

					// With no selected or cycle ids the filter receives an empty list.
					externalThirdPrintingFilter = new Lanlavik.PV.Engine.Printing.DalFilters.ExternalThirdPrintingFilter {
						ExternalThirdIds = thirdIds
					};
					//Fill the Datasource with the result of the DstPrinting
					e.DataSource = new Lanlavik.PV.Engine.DataAccess.DataAccessDalService().LoadExternalThird(externalThirdPrintingFilter,
						string.Empty, null, businessResult);
				} catch (Exception ex) {
					// Errors are analysed and swallowed, leaving e.DataSource unset.
					new IterationExceptionHandler().Analyze(ex, this, null);
				}
			}else {
				this.NeedOtherIteration(Name, sender, e);
			}
			return true;

		}

		/// <summary>
		/// DÃ©termine l'id du tiers
		/// </summary>
		public override void InitCycleWithParameters(Lanlavik.Reporting.Data.ReportDescription.Iteration iteration, out Guid? idForDataContext) {
			idForDataContext = null;
			Guid? thirdId = null;
			Lanlavik.Reporting.Data.ReportDescription.Iteration parent = IterationRequestBase.GetParentIterationInTree(ActionIterationRequest.StaticName, iteration);
			if (parent != null) {
				// A DBNull contractor id leaves thirdId null, and the cycle is then left unchanged
				// apart from clearing SelectedIds.
				object id = parent.CurrentDataRecord["INTERV_IDENTIFIANT_ETA"];
				if (id != DBNull.Value) {
					thirdId = (Guid)id;
				}
				InitCycleFromThirdId(thirdId);
			}
		}

		/// <summary>
		/// Permet d'initialiser le curseur avec le tiers externe
		/// </summary>		
		public int InitCycleFromThirdId(Guid? idForDataContext) {
			this.SelectedIds = null;
			List<Guid> thirdIds = new List<Guid>();
			if (idForDataContext != null) {
				if (idForDataContext != Guid.Empty) {
					thirdIds.Add((Guid)idForDataContext);
				}
			}

			if (thirdIds.Count > 0) {
				this.CycleIds = thirdIds;
			}
			return thirdIds.Count;
		}



		#endregion

	}


}
