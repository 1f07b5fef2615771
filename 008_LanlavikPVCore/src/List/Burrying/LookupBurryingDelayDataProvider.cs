/*
 * Loads referential burying delays through ILoadListService and decides which of them to show. It
 * has one static description with global object scope, which the modules pass to InstanceFor.
 * GetDisplayableEntities filters the loaded values according to LoadingLevel. At Lookup level it
 * filters by data kind and hides invisible entries unless they are selected. At View level it
 * keeps only visible entries. Any other level returns everything, sorted.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.List.Burrying;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Core.List;
using System;
using System.Linq;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.List.Burrying
{
    /// <summary>
    /// Fournisseur de données pour le chargement du référentiel des délais entre la date d’enfouissement de l’engrais de ferme et la date d’épandage
    /// </summary>
    public class LookupBurryingDelayDataProvider : DataProviderBase<Guid, LookupBurryingDelay, LookupBurryingDelayFilter>
    {
        /// <summary>
        /// Contexte de chargement des données.
        /// </summary>
        public static readonly Data.BusinessDataProviderDescription<LookupBurryingDelayDataProvider> ContextDescription = new Data.BusinessDataProviderDescription<LookupBurryingDelayDataProvider>(ComponentModel.ObjectScope.Global);

        /// <inheritdoc/>
        protected override IEnumerable<LookupBurryingDelay> LoadEntities(LookupBurryingDelayFilter parameters, LoadingKind loadingKind, out Data.BusinessResult businessResult)
        {
            // The filter is passed to the service unchanged, and the service fills businessResult.
            return ServiceModel.ServiceProviderHelper<ILoadListService>.Instance.LoadBurryingDelays(parameters, out businessResult);
        }

        /// <inheritdoc/>
        protected override LookupBurryingDelay GetEntityByName(string name, IEnumerable<LookupBurryingDelay> values)
        {
            // The match is exact and case-sensitive, the first hit wins, and null is returned when
            // no name matches.
            return values.FirstOrDefault(item => item.Name == name);
        }

        /// <inheritdoc/>
        protected override IEnumerable<LookupBurryingDelay> GetDisplayableEntities(IEnumerable<LookupBurryingDelay> values, LookupBurryingDelayFilter parameters)
        {
            // At Lookup level, Custom keeps non-referential entries, Referential keeps referential
            // ones, and any other kind keeps all.
            if (parameters.LoadingLevel == LoadingLevel.Lookup)
            {
                var cleanList = new List<LookupBurryingDelay>();

                if (parameters.DataKinds == DataKinds.Custom)
                {
                    values = values.Where(item => BoolShort.IsFalse(item.IsReferential));
                }
                else if (parameters.DataKinds == DataKinds.Referential)
                {
                    values = values.Where(item => BoolShort.IsTrue(item.IsReferential));
                }

                //On supprime les entités dont IsVisible = false, sauf si l’entité est déjà sauvegardée en base de donnée
                foreach (var item in values)
                {
                    // A hidden entry whose Id is in SelectedKeys stays in the list, so a saved
                    // delay still shows its current national value.
                    if (BoolShort.IsTrue(item.IsVisible) || (parameters.SelectedKeys != null && parameters.SelectedKeys.Contains(item.Id)))
                    {
                        cleanList.Add(item);
                    }
                }

                // Lookup results are sorted by name only.
                return cleanList.OrderBy(item => item.Name);
            }
            else if (parameters.LoadingLevel == LoadingLevel.View)
            {
                // The View level ignores DataKinds and keeps only visible entries.
                values = values.Where(item => BoolShort.IsTrue(item.IsVisible));
            }

            // Other levels, such as Data, are not filtered; they are sorted by IsReferential and
            // then by Name.
            return values.OrderBy(item => item.IsReferential).ThenBy(item => item.Name);
        }
    }
}
