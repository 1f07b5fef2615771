using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.List.Burrying;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.List.Burrying
{
    /// <summary>
    /// Loads burying modes through the list service and filters and orders them for display
    /// according to the loading level.
    /// </summary>
    public class LookupBurryingModeDataProvider : DataProviderBase<Guid, LookupBurryingMode, LookupBurryingModeFilter>
    {
        /// <summary>
        /// Context-controlled scope: the provider instance, and the entities it caches, are shared
        /// within one context.
        /// </summary>
        public static readonly BusinessDataProviderDescription<LookupBurryingModeDataProvider> ContextDescription = new BusinessDataProviderDescription<LookupBurryingModeDataProvider>(ObjectScope.ContextControlled);

        #region Protected Methods


        /// <summary>
        /// Charge les données
        /// </summary>
        /// <param name="parameters"></param>
        /// <param name="loadingKind"></param>
        /// <param name="businessResult"></param>
        /// <returns></returns>
        protected override IEnumerable<LookupBurryingMode> LoadEntities(LookupBurryingModeFilter parameters, LoadingKind loadingKind, out Data.BusinessResult businessResult)
        {
            return ServiceProviderHelper<ILoadListService>.Instance.LoadBurryingModes(parameters, out businessResult);
        }


        /// <summary>
        /// Gets the name of the entity from the specified key.
        /// </summary>
        /// <param name="name">Name of the key.</param>
        /// <param name="values">The values.</param>
        /// <returns></returns>
        protected override LookupBurryingMode GetEntityByName(string name, IEnumerable<LookupBurryingMode> values)
        {
            // Exact, case-sensitive match; when names are duplicated, the first one in load order
            // wins.
            var entity = (from item in values
                          where item.Name == name
                          select item).FirstOrDefault();
            return entity;
        }

        /// <summary>
        /// Obtention des entites a afficher en fonction des parametres, et de la valeur selected
        /// </summary>
        /// <param name="values"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        protected override IEnumerable<LookupBurryingMode> GetDisplayableEntities(IEnumerable<LookupBurryingMode> values, LookupBurryingModeFilter parameters)
        {
            // Optimal level serves user searches: filter by kind, keep visible or selected
            // entries, and sort by name only.
            if (parameters.LoadingLevel == LoadingLevel.Optimal)
            {
                // Correspond à des recherches utilisateur, les résultats sont affichés par nom
                List<LookupBurryingMode> _burryingModes = new List<LookupBurryingMode>();

                if (parameters.DataKinds == DataKinds.Referential)
                {
                    // Donnees referentielles => on ne prend que les données referentielles
                    values = values.Where(item => item.IsReferential == (short)LookupReferentialKind.Referential);
                }
                else if (parameters.DataKinds == DataKinds.User)
                {
                    // Donnees personnalisees => on ne prend que les données personnalisees
                    values = values.Where(item => item.IsReferential == (short)LookupReferentialKind.User);
                }

                foreach (LookupBurryingMode burryingMode in values)
                {
                    // Hidden entries are kept when already selected, so an existing value still
                    // resolves and displays even after being made invisible.
                    if (burryingMode.IsVisible == (short)IsVisibleKind.Visible || (parameters.SelectedKeys != null && parameters.SelectedKeys.Contains(burryingMode.Id)))
                    {
                        _burryingModes.Add(burryingMode);
                    }
                }

                // In this branch reference and user entries are mixed and sorted only by name,
                // unlike the default ordering at the end.
                return _burryingModes.OrderBy(item => item.Name);
            }
            else if (parameters.LoadingLevel == LoadingLevel.Numerous)
            {
                // On selectionne juste les visibles
                values = values.Where(item => item.IsVisible == (short)IsVisibleKind.Visible);
            }

            // Numerous and any other level: sort by IsReferential, then by name, so the two kinds
            // stay grouped.
            return values.
                OrderBy(item => item.IsReferential).
                ThenBy(item => item.Name);
        }
        #endregion
    }
}
