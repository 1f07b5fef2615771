using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Claim;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.List.Claim
{
	/// <summary>
	/// Définit un manager de suppression pour l'écran de saisie des claims
	/// </summary>
	public class ClaimDeleteManager : EntityDeleteManager<Common.List.Claim.Claim, InputClaim.ClaimView, Guid>
	{
		/// <summary>
		/// Constructeur paramétré
		/// </summary>
		/// <param name="module">Module associé</param>
		public ClaimDeleteManager(UIListModule<Common.List.Claim.Claim, InputClaim.ClaimView> module)
			: base(module)
		{
			// Prefix for the delete confirmation and result messages; Entity names the kind of
			// record that appears in them.
			DeleteMessagesPath = "Core.List.Claim";
			Entity = "Claim";
		}

		/// <summary>
		/// Renvoyer le nom de la vue utilisée par ce manager
		/// </summary>
		/// <param name="view">Vue participante à la suppression</param>
		/// <returns>Nom</returns>
		protected override string GetName(InputClaim.ClaimView view)
		{
			return view.Name;
		}

		/// <summary>
		/// Supprimer la collection des entités en paramètre
		/// </summary>
		/// <param name="ids">Collection des id's des entités à supprimer</param>
        /// <param name="businessResult">Résultat métier</param>
        protected override void DeleteEntities(List<Guid> ids, out BusinessResult businessResult)
		{
            // The result is created before the service call, so the out parameter is always
            // assigned and the service result is merged into an empty one.
            businessResult = new BusinessResult();
            businessResult.Merge(ServiceProviderHelper<IInputClaimService>.Instance.DeleteClaims(ids));
		}

		/// <summary>
		/// Mettre à jour l'hypothèse au cas ou cette dernière n'est pas supprimée.
		/// </summary>
		/// <param name="view">Vue à mettre à jour.</param>
		protected override void UpdateEntityView(InputClaim.ClaimView view)
		{
			// Mise à jour de la colonne d'état
			if (view != null)
			{
				// A claim that could not be deleted is hidden instead by forcing IsVisible to 0.
				if (view.Entity.IsVisible != (short)0)
				{
					view.Entity.IsVisible = (short)0;
				}
				// Raised by hand because the entity was changed directly and not through the view.
				InputClaim.ClaimView.IsVisibleProperty.RaiseProperty(view);
			}
		}
	}
}
