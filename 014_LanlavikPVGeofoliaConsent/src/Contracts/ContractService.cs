/*
 * Declares an internal contract service type holding only a parameterless constructor.
 */
using System.Net.Http.Json;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.GeofoliaConsent.Contracts;

internal class ContractService
{
    public ContractService()
    {
        
    }
}
