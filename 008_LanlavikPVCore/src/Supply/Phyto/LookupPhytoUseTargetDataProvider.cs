/*
 * Supplies phyto-use targets to lookups in the same way the support provider handles supports.
 * Entities come from the supply load service. GetDisplayableEntities filters them by the requested
 * data kind and by visibility and then sorts them. CodeToKey resolves a code to a target id by
 * running a code-filtered load through GetEntities. The provider is registered with global object
 * scope.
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
    public class LookupPhytoUseTargetDataProvider : PV.Common.DataProvider.DataProviderBase<Guid, LookupPhytoUseTarget, LookupPhytoUseTargetFilter>
    {
        protected override IEnumerable<LookupPhytoUseTarget> LoadEntities(LookupPhytoUseTargetFilter parameters, LoadingKind loadingKind, out BusinessResult businessResult)
        {
            var targets = ServiceProviderHelper<ILoadSupplyService>.Instance.LoadPhytoUseTargets(parameters, out businessResult);

            return targets;
        }

        protected override IEnumerable<LookupPhytoUseTarget> GetDisplayableEntities(IEnumerable<LookupPhytoUseTarget> values, LookupPhytoUseTargetFilter parameters)
        {
            var displayableEntities = new List<LookupPhytoUseTarget>();

            // When DataKinds is neither personal nor referential, personal and referential targets
            // both pass, and only hidden ones are dropped.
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

            // Targets are grouped by the numeric referential flag, then by target kind in
            // descending order, then by name; nothing is sorted until the caller enumerates.
            return displayableEntities.OrderBy(item => item.IsReferential)
                                      .ThenByDescending(item => item.PhytoUseTargetKind)
                                      .ThenBy(item => item.Name);
        }

        public static readonly BusinessDataProviderDescription<LookupPhytoUseTargetDataProvider> ContextDescription =
            new BusinessDataProviderDescription<LookupPhytoUseTargetDataProvider>(ObjectScope.Global);

        public Guid CodeToKey(string code, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            var filter = new LookupPhytoUseTargetFilter
            {
                LoadingLevel = LoadingLevel.Parcelary,
                IdsToLoad = null,
                CodeToLoad = code
            };

            // The code has to parse as a PhytoUseTargetKinds value that matches an entity's kind;
            // with no match First throws. GetEntities overwrites the result created at the start
            // of the method.
            return GetEntities(filter, out businessResult).Where(phytoUseTarget => phytoUseTarget.PhytoUseTargetKind == EnumHelperPV.EnumValueOf<PhytoUseTargetKinds>(code))
                                                          .Select(phytoUseTarget => phytoUseTarget.Id)
                                                          .First();
        }
    }
}
