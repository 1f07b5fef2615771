using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.List;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;
using Lanlavik.PV.Common.Lookup;

namespace Lanlavik.PV.Core.List.Operation.Cuaderno
{
    ///<summary>
    /// Classe représentant l'entité <see cref = " LookupRenewableEnergy " />.pour la recherche <see cref = " LookupRenewableEnergyFilter " />.
    ///</summary>
    public sealed class LookupRenewableEnergyModule: UICustomLookupModule<LookupRenewableEnergyModule,LookupRenewableEnergy,short,LookupRenewableEnergyFilter>
    {
        #region Méthodes
                        
        /// <summary>
        /// Permet d'obtenir un LookupRenewableEnergy en lisant le view model associé.
        /// On pourra y manipuler et valider le contenu du view model ici.
        /// </summary>
        /// <param name="view">Le view model contenant le LookupRenewableEnergy à manipuler.</param>
        /// <returns>Une chaîne de caractère représentant la description du view model associé au composant UI.</returns>
        protected override string ViewToText(EntityViewBase<LookupRenewableEnergy> view)
        {
            // The lookup text is the entity Name; a view without an entity would fail here.
            return view.Entity.Name;
        }        
        
        /// <summary>
        /// Cette méthode permet de charger la liste des LookupRenewableEnergy.
        /// </summary>
        /// <returns>Collection de LookupRenewableEnergy.</returns>
        protected override IEnumerable<LookupRenewableEnergy> LoadEntities()
        {
            // The data provider returns through the cache, so repeated opens with an equal filter
            // do not call the service again.
            BusinessResult result;
            IEnumerable<LookupRenewableEnergy> items = this.InstanceFor<LookupRenewableEnergyDataProvider>().GetEntities(Params.Entity, out result);
            // Violations are raised here, before the list is shown, so a failed load never appears
            // as an empty list.
            this.CheckBusinessResult(result);
            return items;
        }
        
        /// <summary>
        /// Charger un LookupRenewableEnergy depuis la clé.
        /// </summary>
        /// <param name = "key">Clé associée au LookupRenewableEnergy.</param>
        /// <returns>LookupRenewableEnergy.</returns>
        protected override LookupRenewableEnergy KeyToEntity(short key)
        {
            // Loads by key through the same provider, so a value set in code resolves to the same
            // entity as one picked from the list.
            return this.InstanceFor<LookupRenewableEnergyDataProvider>().GetEntity(key);
        }
        
           
        #endregion
      
    }
}
