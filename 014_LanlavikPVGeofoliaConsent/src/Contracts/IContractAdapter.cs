/*
 * Declares one cancellable call returning a partner's contracts as a plain list, without a Result.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Lanlavik.PV.GeofoliaConsent.Contracts;

public interface IContractAdapter
{
    Task<List<Contract>> GetContractsAsync(Guid partnerId, CancellationToken cancellationToken);
}
