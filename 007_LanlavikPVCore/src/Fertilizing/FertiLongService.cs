/*
 * Serves requests for ferti data to update by handing each call to a newly created
 * GetFertiToUpdateManager.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Fertilizing
{
    public class FertiLongService : ServiceBase, IFertiLongService
    {
        public BusinessResult<UpdateFertiDataResult> GetFertiDataToUpdate(UpdateFertiDataParams parameters)
        {
            // The null check on parameters runs before any manager is created.
            ParameterHelper.CheckNullParameter(parameters, nameof(parameters));

            var manager = new GetFertiToUpdateManager();
            return manager.Execute(parameters);
        }
    }
}
