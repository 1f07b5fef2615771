using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.City;
using Lanlavik.PV.Core.List.City.InputCityPV;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.List.City
{
    /// <summary>
    /// Gestionnaire de suppression pour les villes
    /// </summary>
    public class CityPVDeleteManager : EntityDeleteManager<CityPV, CityPVView, Guid>
    {
        /// <summary>
        /// Constructeur
        /// </summary>
        /// <param name="module">Module associé à la ville</param>
        public CityPVDeleteManager(UIListModule<CityPV, CityPVView> module)
            : base(module)
        {
            // Prefix for the resource keys used for city confirmation and error messages.
            DeleteMessagesPath = "Core.List.City";
        }

        /// <summary>
        /// Effectue la suppression des entités dans le service
        /// </summary>
        /// <param name="ids">identifiants des entités à supprimer</param>
        /// <param name="businessResult">résultat métier</param>
        protected override void DeleteEntities(List<Guid> ids, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            ServiceProviderHelper<IInputCityPVService>.Instance.DeleteCities(ids, out businessResult);
        }
        /// <summary>
        /// Récupère le nom à afficher dans la fenêtre de confirmation si nécessaire
        /// </summary>
        /// <param name="view">Vue d'une ville</param>
        /// <returns>Nom à afficher dans la fenêtre de confirmation</returns>
        protected override string GetName(CityPVView view)
        {
            return view.Name;
        }

        /// <summary>
        /// Mets à jour les informations visibilité une fois la suppression effectuée avec succès.
        /// </summary>
        /// <param name="view">Vue sur laquelle on veut changer l'état visibilité</param>
        protected override void UpdateEntityView(CityPVView view)
        {
            // deleted line is not anymore deleted but becomes visibility: no
            if (view is object)
            {
                // After a successful delete the row is kept but hidden: IsVisible becomes 0
                // instead of the row being removed. The write happens only when the value is not
                // already 0.
                if (view.Entity.IsVisible != 0)
                {
                    view.Entity.IsVisible = 0;
                }
                // The change is always raised, so the visibility checkbox column refreshes even
                // when the value was already 0.
                CityPVView.IsVisibleProperty.RaiseProperty(view);
            }
        }
    }
}
