/*
 * Declares an empty partner data-access type whose only member is a public parameterless
 * constructor.
 */
using System.Web;
using Lanlavik.PV.GeofoliaConsent.Fields;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.GeofoliaConsent.Api.DataAccess;

public class PartnerService
{
    public PartnerService()
    {
        
    }
}
