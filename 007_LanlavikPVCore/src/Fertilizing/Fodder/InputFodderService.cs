/*
 * Implements IInputFodderService by forwarding each call unchanged to the matching
 * FodderDalService method and returning its BusinessResult.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Fertilizing.Fodder;
using Lanlavik.ServiceModel;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Fertilizing.Fodder
{
    public class InputFodderService : ServiceBase, IInputFodderService
    {
        public BusinessResult AddFodder(FodderFilter filter, Common.Fertilizing.Fodder.Fodder fodder)
        {
            return FodderDalService.AddFodder(filter, fodder);
        }

        public BusinessResult DeleteFodders(List<System.Guid> fodderIds)
        {
            // null is passed as the connection argument, which is the same value the DAL method's
            // optional parameter defaults to.
            return FodderDalService.DeleteFodders(fodderIds, null);
        }

        public BusinessResult<FodderCollection> LoadFodders(FodderFilter filter)
        {
            return FodderDalService.LoadFodders(filter);
        }

        public BusinessResult UpdateFodder(FodderFilter filter, Common.Fertilizing.Fodder.Fodder fodder)
        {
            return FodderDalService.UpdateFodder(filter, fodder);
        }
    }
}
