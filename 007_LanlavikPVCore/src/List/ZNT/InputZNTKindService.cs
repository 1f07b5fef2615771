/*
 * Manages ZNT kinds through ZNTKindRuleService for validation and ZNTKindDalService for storage;
 * each method creates a new BusinessResult and returns it through an out parameter. Add and update
 * run the unicity check first and call the DAL only when no violation was recorded. The single
 * kind is wrapped in a collection because the DAL works on batches.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.List.ZNT;
using Lanlavik.PV.Core.Equipment;
using Lanlavik.PV.Core.List.ZNT;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.List.ZNT
{
	public class InputZNTKindService : ServiceBase, IInputZNTKindService
    {
		public void AddZNTKind(ZNTKind zntKind, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            new ZNTKindRuleService().CheckZNTKindUnicity(zntKind, businessResult);
            if (!businessResult.HasViolations())
            {
                ZNTKindDalService dal = new ZNTKindDalService();
                ZNTKindCollection zntKindlist = new ZNTKindCollection();
                zntKindlist.Add(zntKind);
                dal.AddZNTKinds(zntKindlist, businessResult);
            }
		}

		public void DeleteZNTKinds(List<Guid> zntKindIds, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            // Deletion runs no rule check before reaching the DAL.
            new ZNTKindDalService().DeleteZNTKinds(zntKindIds, businessResult);
		}

		public ZNTKindCollection LoadZNTKinds(bool displayOnlyVisibleInList, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            return new ZNTKindDalService().LoadZNTKinds(displayOnlyVisibleInList, null, businessResult);
		}

        public void UpdateZNTKind(ZNTKind zntKind, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            new ZNTKindRuleService().CheckZNTKindUnicity(zntKind, businessResult);
            if (!businessResult.HasViolations())
            {
                ZNTKindDalService dal = new ZNTKindDalService();
                ZNTKindCollection zntKindlist = new ZNTKindCollection();
                zntKindlist.Add(zntKind);
                dal.UpdateZNTKinds(zntKindlist, businessResult);
            }
        }

        public void UpdateZNTKinds(ZNTKindCollection zntKinds, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            foreach (ZNTKind zntKind in zntKinds)
            {
                // Each kind is checked and written on its own, so a failing kind does not stop the
                // loop; every item's violations are merged into the combined result.
                UpdateZNTKind(zntKind, out BusinessResult itemResult);
                businessResult.Merge(itemResult);
            }
        }

        public void DuplicateZNTKindVisibility(out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            ZNTKindDalService dalService = new ZNTKindDalService();
            dalService.DuplicateZNTKindVisibility(null, businessResult);
        }
    }
}
