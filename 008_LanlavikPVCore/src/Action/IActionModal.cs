using Lanlavik.PV.Core.Action.InputAction;

namespace Lanlavik.PV.Core.Action
{
	/// <summary>
	/// Implemented by modules that open the action dialog. PrepareActionModal builds its parameters
	/// before it opens. PostTreatementActionModal runs after it closes, with the dialog result.
	/// </summary>
	public interface IActionModal<TModule, TEntity, TEntityView> where TModule : Lanlavik.PV.Core.UIEntityForm.PVModule<TEntity, TEntityView> where TEntity : class where TEntityView : Lanlavik.Windows.Data.EntityViewBase<TEntity>, IActionSupportInfo
	{
		/// <summary>
		/// Prépare les paramètres de la modale de l'action
		/// </summary>
		Lanlavik.PV.Common.Action.ActionModalParameter PrepareActionModal(Lanlavik.PV.Common.ActionModes actionMode, Lanlavik.PV.Common.List.Operation.OperationKinds operationKinds, Lanlavik.PV.Common.Action.Action duplicatedAction);

		/// <summary>
		/// Traitement après fermeture de la modale de l'action
		/// </summary>
		void PostTreatementActionModal(Lanlavik.PV.Common.ActionModes actionMode, InputActionModule inputActionModule, Lanlavik.PV.Core.Action.ActionModalHelper.ActionModalHelper<TModule, TEntity, TEntityView> actionModalHelper, Lanlavik.Windows.DialogResult dialogResult);
	}
}
