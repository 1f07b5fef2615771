// Stand-in for the client of the collaborative platform's subscription API (an outside web API that cannot be reached
// here): it knows no subscription, so no code links, nothing is deleted and no farm's consent is recorded.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Lanlavik.Data;
using Lanlavik.PV.Common.Parcels.Plot.Specification;

namespace Lanlavik.PV.Core.Platform
{
  /// <summary>
  /// The subscription API of the collaborative platform, as the specification service calls it.
  /// </summary>
  public class SubscriptionApiService : ISubscriptionApiService
  {
    /// <summary>
    /// A success with no value: the platform knows no subscription under this code, which the
    /// callers report as an incorrect code.
    /// </summary>
    public Task<BusinessResult<CollabPlatform>> GetSubscriptionData(string subscriptionCode)
    {
      return Task.FromResult(new BusinessResult<CollabPlatform>());
    }

    /// <summary>
    /// A success: with no subscription on the platform there are no subscribers to delete.
    /// </summary>
    public Task<BusinessResult> DeleteSubscribers(Guid subscriptionId, int domainId)
    {
      return Task.FromResult(new BusinessResult());
    }

    /// <summary>
    /// A success with an empty dictionary: no farm (SIRET) is recorded as a subscriber.
    /// </summary>
    public Task<BusinessResult<Dictionary<string, string>>> ManageSubscribersConsent(CollabPlatform collabPlatform, Dictionary<string, string> identificationCodes)
    {
      return Task.FromResult(new BusinessResult<Dictionary<string, string>> { Value = new Dictionary<string, string>() });
    }
  }
}
