/*
 * Declares asynchronous partner operations keyed by partner id, each reporting only a bool
 * outcome.
 */
using Lanlavik.PV.Shared;

using System;
using System.Threading;
using System.Threading.Tasks;

namespace Lanlavik.PV.GeofoliaConsent.Business.IAdapter;
public interface IACLAdapter
{
    Task<bool> RegenerateUser(Guid partnerId, CancellationToken cancellationToken);

    /// <summary>
    /// Takes the consumption modes alongside the id, unlike the other two calls.
    /// </summary>
    Task<bool> SendPartnerInformation(Guid partnerId, DataConsumptionModes dataConsumptionModes, CancellationToken cancellationToken);

    Task<bool> GeneratePartnerSecret(Guid partnerId, CancellationToken cancellationToken);
}
