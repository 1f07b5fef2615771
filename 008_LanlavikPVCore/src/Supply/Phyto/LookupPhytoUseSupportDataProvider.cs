/*
 * Supplies phyto-use supports to lookups. LoadEntities fetches them from the supply load service.
 * GetDisplayableEntities narrows them by data kind and visibility and then orders them. CodeToKey
 * runs a code-filtered load through GetEntities and maps the code to one entity id. The static
 * description registers the provider with global object scope.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Supply.Phyto
{
    public class LookupPhytoUseSupportDataProvider : PV.Common.DataProvider.DataProviderBase<Guid, LookupPhytoUseSupport, LookupPhytoUseSupportFilter>
    {
        protected override IEnumerable<LookupPhytoUseSupport> LoadEntities(LookupPhytoUseSupportFilter parameters, LoadingKind loadingKind, out BusinessResult businessResult)
        {
            var supports = ServiceProviderHelper<ILoadSupplyService>.Instance.LoadPhytoUseSupports(parameters, out businessResult);

            return supports;
        }

        protected override IEnumerable<LookupPhytoUseSupport> GetDisplayableEntities(IEnumerable<LookupPhytoUseSupport> values, LookupPhytoUseSupportFilter parameters)
        {
            var displayableEntities = new List<LookupPhytoUseSupport>();

            // Any DataKinds value other than personal or referential keeps both kinds, and only
            // the visibility test below removes items.
            if (parameters.DataKinds == DataKinds.PersonalData)
            {
                values = values.Where(item => item.IsReferential == (short)DataCommonHelper.ReferentialFlag.Personal);
            }
            else if (parameters.DataKinds == DataKinds.ReferentialData)
            {
                values = values.Where(item => item.IsReferential == (short)DataCommonHelper.ReferentialFlag.Referential);
            }

            foreach (var entity in values)
            {
                if (entity.IsVisible == (short)DataCommonHelper.VisibilityFlag.Visible)
                {
                    displayableEntities.Add(entity);
                }
            }

            // Ordering by the short IsReferential value groups the two kinds, then sorts kind
            // descending and name ascending within each group; the ordering is deferred until the
            // result is enumerated.
            return displayableEntities.OrderBy(item => item.IsReferential)
                                      .ThenByDescending(item => item.PhytoUseSupportKind)
                                      .ThenBy(item => item.Name);
        }

        public static readonly BusinessDataProviderDescription<LookupPhytoUseSupportDataProvider> ContextDescription =
            new BusinessDataProviderDescription<LookupPhytoUseSupportDataProvider>(ObjectScope.Global);

        public Guid CodeToKey(string code, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            var filter = new LookupPhytoUseSupportFilter
            {
                LoadingLevel = LoadingLevel.Parcelary,
                IdsToLoad = null,
                CodeToLoad = code
            };

            // Only entities whose kind equals the code parsed as a PhytoUseSupportKinds value are
            // kept, and First throws when none match. The out result assigned above is replaced by
            // the one GetEntities produces.
            return GetEntities(filter, out businessResult).Where(phytoUseSupport => phytoUseSupport.PhytoUseSupportKind == EnumHelperPV.EnumValueOf<PhytoUseSupportKinds>(code))
                                                           .Select(phytoUseSupport => phytoUseSupport.Id)
                                                           .First();
        }
    }

}
