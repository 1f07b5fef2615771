/*
 * Service entry point that passes a crop code unchanged to LoadOFAGCropDalService and returns its
 * BusinessResult.
 */
using Lanlavik.Data;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.List.PER
{
    public class LoadOFAGCropService : ServiceBase, ILoadOFAGCropService
    {
        #region ILoadOFAGCropService Membres

        public BusinessResult<OFAGCrop> GetOFAGCropByCode(string code)
        {
            return LoadOFAGCropDalService.GetOFAGCropByCode(code);
        }

        #endregion
    }
}
