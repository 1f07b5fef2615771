/*
 * Provides LookupNaming entries for naming lookups. It loads them through
 * ILoadParcelsService.LoadNamings and filters and orders them for display according to the
 * filter's loading level. ContextDescription gives the provider application scope, so the input
 * and lookup modules share one instance and one cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Core.List.Naming.InputNaming;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.List.Naming
{
    public class LookupNamingDataProvider : DataProviderBase<Guid, Common.List.Naming.LookupNaming, Common.List.Naming.LookupNamingFilter>
    {
        #region Contexts
        /// <summary>
        /// Application scope means entries loaded or swapped by one module are seen by the others
        /// through InstanceFor.
        /// </summary>
        public static readonly BusinessDataProviderDescription<LookupNamingDataProvider> ContextDescription = new BusinessDataProviderDescription<LookupNamingDataProvider>(ObjectScope.Application);
        #endregion

        #region Public Methods
        protected override Common.List.Naming.LookupNaming GetEntityByName(string name, IEnumerable<Common.List.Naming.LookupNaming> values)
        {
            // Compares with string.Equals, so matching is exact and case-sensitive, and the first
            // match wins; it returns null when none matches.
            return values.FirstOrDefault(i => i.Name.Equals(name));
        }
        #endregion

        #region Overrides Methods
        protected override IEnumerable<Common.List.Naming.LookupNaming> LoadEntities(Common.List.Naming.LookupNamingFilter parameters, Common.LoadingKind loadingKind, out BusinessResult businessResult)
        {
            var serviceResult = ServiceProviderHelper<Core.Parcels.ILoadParcelsService>.Instance.LoadNamings(parameters);

            businessResult = new BusinessResult();
            businessResult.Merge(serviceResult);

            // A null or empty service value gives an empty list rather than null, while any
            // violations still reach the caller through businessResult.
            if (!serviceResult.Value.IsNullOrEmpty())
            {
                return serviceResult.Value;
            }
            return new List<Common.List.Naming.LookupNaming>();
        }

        protected override IEnumerable<Common.List.Naming.LookupNaming> GetDisplayableEntities(IEnumerable<Common.List.Naming.LookupNaming> values, Common.List.Naming.LookupNamingFilter parameters)
        {
            //Chargement isolé depuis un ensemble d'id
            if (parameters.LoadingLevel == Common.LoadingLevel.ExactLookup)
            {
                var displayableEntities = new List<Common.List.Naming.LookupNaming>();

                // NoReferential keeps IsReferential 0 and Referential keeps 1; any other DataKinds
                // value keeps every entry.
                if (parameters.DataKinds == Common.DataKinds.NoReferential)
                {
                    values = values.Where(naming => naming.IsReferential == 0);
                }
                else if (parameters.DataKinds == Common.DataKinds.Referential)
                {
                    values = values.Where(naming => naming.IsReferential == 1);
                }
                
                foreach (var naming in values)
                {
                    // A hidden entry is still shown when its Id is in SelectedKeys, so a naming
                    // already chosen stays visible.
                    if (naming.IsVisible == 1 || (parameters.SelectedKeys != null && parameters.SelectedKeys.Contains(naming.Id)))
                    {
                        displayableEntities.Add(naming);
                    }
                }
             
                return displayableEntities.OrderBy(naming => naming.Name);
            }
            //Chargement depuis un texte de recherche
            else if (parameters.LoadingLevel == Common.LoadingLevel.QuickSearch)
            {
                // QuickSearch ignores DataKinds, shows only visible entries, and lists user
                // entries (0) before referential ones (1), each group by name.
                return values.Where(naming => naming.IsVisible == 1)
                             .OrderBy(item => item.IsReferential)
                             .ThenBy(item => item.Name);
            }

            // Any other level shows all entries, hidden ones included, in the same order.
            return values.OrderBy(item => item.IsReferential).ThenBy(item => item.Name);
        }
        #endregion
    }
}
