/*
 * Declares an internal field service type whose only member is a parameterless constructor.
 */
using System.Net.Http.Headers;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;
using Microsoft.Extensions.Caching.Memory;

namespace Lanlavik.PV.GeofoliaConsent.Fields
{
    internal class FieldService
    {
        public FieldService()
        {
        }
    }
}
