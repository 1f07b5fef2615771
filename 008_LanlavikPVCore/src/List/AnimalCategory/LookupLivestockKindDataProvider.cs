using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.List.AnimalCategory;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Core.List;

namespace Lanlavik.PV.Core.List.AnimalCategory
{
    /// <summary>
    /// Fournit les espèces animales pour les lookups
    /// </summary>
    public class LookupLivestockKindDataProvider : DataProviderBase<Int32, LookupLivestockKind, LookupLivestockKindFilter>
    {
        /// <summary>
        /// Description (Instanciation) du fournisseur dans le contexte
        /// </summary>
        public static readonly BusinessDataProviderDescription<LookupLivestockKindDataProvider> ContextDescription = new BusinessDataProviderDescription<LookupLivestockKindDataProvider>(Lanlavik.ComponentModel.ObjectScope.Context);

        #region Surcharge DataProviderBase

        /// <summary>
        /// Species come from the list service. The business result is handed back unchanged, so the
        /// caller decides what a violation means.
        /// </summary>
        protected override IEnumerable<LookupLivestockKind> LoadEntities(LookupLivestockKindFilter parameters, LoadingKind loadingKind, out BusinessResult businessResult)
        {
            return ServiceProviderHelper<ILoadListService>.Instance.LoadLivestockKinds((LookupLivestockKindFilter)parameters, out businessResult);
        }

        /// <summary>
        /// Every loaded species is shown. The filter parameters do not narrow the list here.
        /// </summary>
        protected override IEnumerable<LookupLivestockKind> GetDisplayableEntities(IEnumerable<LookupLivestockKind> values, LookupLivestockKindFilter parameters)
        {
            return values;
        }

        /// <summary>
        /// Recherche un élément à partir de sa clé de recherche.
        /// </summary>
        /// <param name="name">Nom</param>
        /// <param name="values">Valeurs chargées</param>
        /// <returns>L'élément correspondant à la clé de recherche s'il existe dans values, sinon null.</returns>
        protected override LookupLivestockKind GetEntityByName(string name, IEnumerable<LookupLivestockKind> values)
        {
            // This is an exact, case-sensitive match on Name. If names repeat, the first one wins.
            // If nothing matches, null is returned.
            return values.FirstOrDefault(item => item.Name == name);
        }


        #endregion

    }
}
