/*
 * Deletes farms through the input farm service and gathers each view's third-party name for the
 * delete messages. The constructor chooses the message path and entity label from the customer
 * kind, the user kind and the rights on two functions.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Third.Farm.InputFarm;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Rights;
using Lanlavik.Data;

namespace Lanlavik.PV.Core.Third.Farm
{
    public class FarmDeleteManager : EntityDeleteManager<Common.Third.Farm.Farm, FarmView, Guid>
    {
        public FarmDeleteManager(UIListModule<Common.Third.Farm.Farm, FarmView> module)
            : base(module)
        {
            DeleteMessagesPath = "Core.Third.Farm";

            // Group customers whose manager user has read-only right on function "19" get the
            // "FarmGroup" entity label.
            if (FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.Group
                && PVContextManager.GetUserKind() == UserKind.Manager
                && FunctionManager.Instance.GetFunction("19") != null
                && FunctionManager.Instance.GetFunction("19").RightType == Lanlavik.Rights.RightType.ReadOnly
            )
            {
                Entity = "FarmGroup";
            }

            // Any right other than None on function "283" switches to the purchase-farm message
            // path, replacing the default path.
            if (FunctionManager.Instance.GetFunction("283").RightType != Lanlavik.Rights.RightType.None)
            {
                DeleteMessagesPath = "Core.Third.Farm.WithPurchaseFarmRight";
            }


        }

        /// <summary>
        /// An empty id list returns a new, empty result without calling the service. Otherwise the
        /// service result, for a WithoutReference delete, replaces it.
        /// </summary>
        protected override void DeleteEntities(List<Guid> ids, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            if (ids.Count > 0)
            {
                businessResult = ServiceModel.ServiceProviderHelper<IInputFarmService>.Instance.DeleteFarms(ids, FarmDeleteKind.WithoutReference);
            }
        }
        protected override string GetName(FarmView view)
        {
            return view.ThirdDescription.Name;
        }

        /// <summary>
        /// Each updated view adds its name to NameList, so a name shared by several views appears
        /// more than once.
        /// </summary>
        protected override void UpdateEntityView(FarmView view)
        {
            NameList.Add(GetName(view));
        }
    }
}
