using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.List.Crop
{
    /// <summary>
    /// Module pour la recherche LookupNormCrop.
    /// </summary>
    public class LookupNormCropModule : UICustomLookupModule<LookupNormCropModule, LookupNormCrop, System.Guid, LookupNormCropFilter>
    {
        #region Méthodes

        /// <summary>
        /// Permet d'obtenir un LookupNormCrop en lisant le view model associé.
        /// On pourra y manipuler et valider le contenu du view model ici.
        /// </summary>
        /// <param name="view">Le view model contenant le LookupNormCrop à manipuler.</param>
        /// <returns>Une chaîne de caractère représentant la description du view model associé au composant UI.</returns>
        protected override string ViewToText(EntityViewBase<LookupNormCrop> view)
        {
            // The displayed text is the entity Name.
            return view.Entity.Name;
        }

        /// <summary>
        /// Cette méthode permet de charger la liste des LookupItems.
        /// </summary>
        /// <returns>Collection de LookupNormCrop.</returns>
        protected override IEnumerable<LookupNormCrop> LoadEntities()
        {
            BusinessResult result;
            IEnumerable<LookupNormCrop> items = InstanceFor<LookupNormCropDataProvider>().GetEntities(Params.Entity, out result);
            // Only a result with violations is thrown; a clean load goes on to sorting.
            if (result.HasViolations())
            {
                ThrowBusinessResult(result);
            }
                        
            // Sorted by Name for display; the sort is deferred and runs each time the sequence is
            // enumerated.
            return items.OrderBy(e => e.Name);
        }

        /// <summary>
        /// Charger un LookupNormCrop depuis la clé.
        /// </summary>
        /// <param name="key">Clé associée au LookupNormCrop.</param>
        /// <returns>LookupNormCrop.</returns>
        protected override LookupNormCrop KeyToEntity(System.Guid key)
        {
            // Loads by key through the provider so the value resolves to the same cached entity.
            return InstanceFor<LookupNormCropDataProvider>().GetEntity(key);
        }
        #endregion
    }
}
