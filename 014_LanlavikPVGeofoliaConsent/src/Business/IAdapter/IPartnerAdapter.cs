/*
 * Declares asynchronous, cancellable partner operations: listing partners, reading one partner,
 * reading or creating its secret, creating a partner user and sending information. The two partner
 * reads return plain values, while the other calls return a Result.
 */
using Lanlavik.PV.GeofoliaConsent.Business.Partners;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Lanlavik.PV.GeofoliaConsent.Business.IAdapter;

public interface IPartnerAdapter
{
    Task<List<Partner>> GetPartnersAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Returns the partner data paired with a list of warnings instead of a Result.
    /// </summary>
    Task<(PartnerAllDatasWebDto, List<Warning>)> GetPartnerAsync(Guid id, CancellationToken cancellationToken);

    Task<Result<PartnerSecretDto>> GetPartnerSecretAsync(Guid partnerId, CancellationToken cancellationToken);

    Task<Result> PostPartnerSecretAsync(Guid partnerId, CancellationToken cancellationToken);

    Task<Result<PartnerUser>> PostPartnerUserAsync(Guid partnerId, Guid? userId, DataConsumptionModes dataConsumptionMode, CancellationToken cancellationToken);

    Task<Result> PostSendInformation(Guid partnerId, DataConsumptionModes dataConsumptionModeCode, CancellationToken cancellationToken);
}
