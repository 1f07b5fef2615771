using Lanlavik.Data;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.List.PER
{
    /// <summary>
    /// Contrat du service LoadOFAGCropService
    /// </summary>
    public interface ILoadOFAGCropService
    {
        BusinessResult<OFAGCrop> GetOFAGCropByCode(string code);
    }
}
