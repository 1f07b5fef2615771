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
    /// Classe représentant l'entité <see cref = " LookupWaterOrigin " />.pour la recherche <see cref = " LookupWaterOriginFilter " />.
    ///</summary>
    public sealed class LookupWaterOriginModule: UICustomLookupModule<LookupWaterOriginModule,LookupWaterOrigin,short,LookupWaterOriginFilter>
    {
        #region Méthodes
                        
        /// <summary>
        /// Permet d'obtenir un LookupWaterOrigin en lisant le view model associé.
        /// On pourra y manipuler et valider le contenu du view model ici.
        /// </summary>
        /// <param name="view">Le view model contenant le LookupWaterOrigin à manipuler.</param>
        /// <returns>Une chaîne de caractère représentant la description du view model associé au composant UI.</returns>
        protected override string ViewToText(EntityViewBase<LookupWaterOrigin> view)
        {
            // The displayed text is the entity Name; it needs the view to hold an entity.
            return view.Entity.Name;
        }        
        
        /// <summary>
        /// Cette méthode permet de charger la liste des LookupWaterOrigin.
        /// </summary>
        /// <returns>Collection de LookupWaterOrigin.</returns>
        protected override IEnumerable<LookupWaterOrigin> LoadEntities()
        {
            // The list comes through the provider cache, so an equal filter reuses an earlier
            // load.
            BusinessResult result;
            IEnumerable<LookupWaterOrigin> items = this.InstanceFor<LookupWaterOriginDataProvider>().GetEntities(Params.Entity, out result);
            // Violations are raised before the list is returned, so a failed load does not look
            // like an empty list.
            this.CheckBusinessResult(result);
            return items;
        }
        
        /// <summary>
        /// Charger un LookupWaterOrigin depuis la clé.
        /// </summary>
        /// <param name = "key">Clé associée au LookupWaterOrigin.</param>
        /// <returns>LookupWaterOrigin.</returns>
        protected override LookupWaterOrigin KeyToEntity(short key)
        {
            // Resolving by key through the provider keeps typed values and picked values on the
            // same entity.
            return this.InstanceFor<LookupWaterOriginDataProvider>().GetEntity(key);
        }
        
           
        #endregion
      
    }
}
