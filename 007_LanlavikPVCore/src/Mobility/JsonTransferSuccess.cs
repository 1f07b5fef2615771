using Lanlavik.PV.Common.Mobility.SmartSync;

namespace Lanlavik.PV.Core.Mobility
{
	/// <summary>
	/// Service permettant de confirmer si le smartphone a transmis les données en JSON avec succès.
	/// </summary>
	public sealed class JsonTransferSuccess : MobileServiceBase<TaskIdParams, bool>
	{
		/// <summary>
		/// Exécution du service
		/// </summary>
		/// <param name="param">Id d'une tâche</param>
		public override bool Run(TaskIdParams param)
		{
			// Base
			AfterTokenAuthentication();

			// Vérifie si le smartphone a transmis les données en JSON avec succès.
			var taskPVInstanceId = param.TaskPVInstanceId;

			SyncDeviceHistoryService svc = new SyncDeviceHistoryService();
			// The status is set to success before the sync data is deleted. If the deletion fails,
			// an error is thrown, but the status stays at success.
			this.CheckBr(svc.UpdateCurrentStatusId(null, taskPVInstanceId, (int)SyncStateHistoryResources.JsonTransferSuccess));
			this.CheckBr(MobileSyncServiceHelper.DeleteData(taskPVInstanceId));

			return true;
		}
	}
}
