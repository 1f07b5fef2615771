using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Data.Task;
using Lanlavik.PV.Common.Mobility.SmartSync;
using Lanlavik.Progiciel.Task;

namespace Lanlavik.PV.Core.Mobility
{
	/// <summary>
	/// Service permettant de récupérer le nombre de paquets à synchroniser.
	/// </summary>
	public sealed class GetConceptPackageCount : MobileServiceBase<TaskIdParams, List<ConceptPackageCount>>
	{
		/// <summary>
		/// Exécution du service
		/// </summary>
		/// <param name="param">Id d'une tâche</param>
		public override List<ConceptPackageCount> Run(TaskIdParams param)
		{
			// Base
			AfterTokenAuthentication();

			// Récupération du nombre de paquets
			var br = new BusinessResult();
			// The DAL writes its errors into br, and the list is only returned if CheckBr passes.
			List<ConceptPackageCount> conceptCounter = new SyncDeviceDAL(null, br).GetConceptPackageCount(param.TaskPVInstanceId);
			this.CheckBr(br);

			return conceptCounter;
		}
	}
}
