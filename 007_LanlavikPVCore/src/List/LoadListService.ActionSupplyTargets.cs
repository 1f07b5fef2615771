/*
 * Builds one lookup list of product targets for a phyto product by calling four loaders in a fixed
 * order and appending each non-null result. All four share one BusinessResult. The third loader
 * returns its result through its own out parameter and is merged before the fourth runs, so any
 * violation recorded earlier can make later loaders stop early.
 */
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Common.List.Target;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common.Rules;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.List
{
    /// <summary>
    /// Service de chargement des listes.
    /// </summary>
    public partial class LoadListService : ServiceBase, ILoadListService
    {
        #region Cibles, cultures & produits

        public LookupActionSupplyTargetCollection LoadActionSupplyTargets(LookupActionSupplyTargetFilter lookupActionSupplyTargetFilter, out BusinessResult businessResult)
        {
            // businessResult is always a new instance. The helpers that take it by value write
            // their violations into it.
            businessResult = new BusinessResult();

            ParameterHelper.CheckNullParameter(lookupActionSupplyTargetFilter, "lookupActionSupplyTargetFilter");
            ParameterHelper.CheckNullParameter(lookupActionSupplyTargetFilter.LoadingLevel, "LoadingLevel");
            ParameterHelper.CheckNullParameter(lookupActionSupplyTargetFilter.DataKinds, "DataKinds");

            // Entries are appended in loader order, so callers see the four groups one after the
            // other and never interleaved. Duplicates between groups are kept as they are.
            LookupActionSupplyTargetCollection list = new LookupActionSupplyTargetCollection();
            LookupActionSupplyTargetCollection tempList = null;

            // A null result is skipped. The all-targets loaders in this class return null on empty
            // crop ids, on a prior violation or on a SQL error.
            tempList = LoadActionSupplyTargetsWithPhytoCrop(lookupActionSupplyTargetFilter, businessResult);
            if (tempList != null)
            {
                list.AddRange(tempList);
            }

            tempList = LoadActionSupplyTargetsWithPhytoCropAllTargets(lookupActionSupplyTargetFilter, businessResult);
            if (tempList != null)
            {
                list.AddRange(tempList);
            }

            BusinessResult tempBusinessResult;
            tempList = LoadActionSupplyTargetsWithPhytoAllCrops(lookupActionSupplyTargetFilter, out tempBusinessResult);
            // The merge runs before the fourth loader, whose HasViolations check then also sees
            // these violations.
            businessResult.Merge(tempBusinessResult);

            if (tempList != null)
            {
                list.AddRange(tempList);
            }

            // Passing the shared businessResult means a violation from any earlier loader makes
            // this call return null right after loading unit conversions.
            tempList = LoadActionSupplyTargetsWithPhytoAllCropsAllTargets(lookupActionSupplyTargetFilter, businessResult);
            if (tempList != null)
            {
                list.AddRange(tempList);
            }

            // Never null; empty when every loader returned null or an empty collection.
            return list;
        }

        #endregion
    }
}
