/*
 * Declares one cancellable call that yields the harvest years as a list wrapped in a Result.
 */
using Lanlavik.PV.Shared.ErrorHandler;

using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Lanlavik.PV.GeofoliaConsent.Business.IAdapter
{
    public interface IHarvestYearAdapter
    {
        Task<Result<List<HarvestYear>>> GetHarvestYearsAsync(CancellationToken cancellationToken);
    }
}
