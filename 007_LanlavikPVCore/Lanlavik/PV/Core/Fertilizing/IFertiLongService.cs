/*
 * Declares one operation that takes UpdateFertiDataParams and returns an UpdateFertiDataResult
 * inside a BusinessResult.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>Contract of FertiLongService: its public methods.</summary>
    public interface IFertiLongService
    {
        BusinessResult<UpdateFertiDataResult> GetFertiDataToUpdate(UpdateFertiDataParams parameters);
    }
}
