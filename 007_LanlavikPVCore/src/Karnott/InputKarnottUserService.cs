/*
 * Passes Karnott user operations straight through to KarnottUserDalService: saving and checking
 * one user, and loading users or connected farm-group identifiers for a list of farm groups. Each
 * method returns the data layer's BusinessResult unchanged.
 */
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Karnott;
using Lanlavik.ServiceModel;
using System;
 namespace Lanlavik.PV.Core.Karnott;

public class InputKarnottUserService : ServiceBase, IInputKarnottUserService
{

    public BusinessResult SaveKarnottUser(KarnottUser karnottUser)
    {
        return KarnottUserDalService.SaveKarnottUser(karnottUser);
    }

    public BusinessResult<List<KarnottUser>> LoadKarnottUsers(List<Guid> farmGroupIds)
    {
        return KarnottUserDalService.LoadKarnottUsers(farmGroupIds);
    }

    public BusinessResult<HashSet<Guid>> GetConnectedFarmGroupIds(List<Guid> farmGroupIds)
    {
        return KarnottUserDalService.GetConnectedFarmGroupIds(farmGroupIds);
    }

    public BusinessResult CheckKarnottUser(KarnottUser karnottUser)
    {
       return KarnottUserDalService.CheckKarnottUser(karnottUser);
   }
}
