/*
 * Declares two contracts: an asynchronous subscription service that gets CollabPlatform data from
 * a subscription code, deletes subscribers for a domain and manages subscriber consent from a
 * dictionary of codes, and a synchronous loader of consent API parameters.
 */
using System.Threading.Tasks;
using Lanlavik.Data;
using Lanlavik.PV.Common.Parcels.Plot.Specification;
using Lanlavik.PV.Common.Platform;

namespace Lanlavik.PV.Core.Platform
{
  public interface ISubscriptionApiService
  {
    Task<BusinessResult<CollabPlatform>> GetSubscriptionData(string subscriptionCode);
    Task<BusinessResult> DeleteSubscribers(System.Guid subscriptionId, int domainId);
    Task<BusinessResult<System.Collections.Generic.Dictionary<string, string>>> ManageSubscribersConsent(CollabPlatform collabPlatform, System.Collections.Generic.Dictionary<string, string> identificationCodes);
  }

  public interface IFieldViewConsentDalService
  {
    BusinessResult<FieldViewConsentAPIParameters> LoadFieldViewConsentAPIParameters();
  }
}
