using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.PV.Client;
using Lanlavik.PV.Core.RSH;
using Lanlavik.PV.Core.Third.Farm.PLVH;
using Lanlavik.ServiceModel;
using Xunit;

// The client start registers the server's services with the process-wide ServiceProvider.Instance, where the other tests
// register their fakes: the tests run one after the other.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lanlavik.PV.Core.Client.Tests;

public class ClientStartTests
{
    [Fact]
    public void LocalStart_JoinsTheClientsLookupToTheServersServiceInProcess()
    {
        ServiceRegistration registration = LocalServer.Start(LocalServer.CreateServerApplication());

        Assert.Equal(typeof(LoadPLVHService), registration.Services[typeof(ILoadPLVHService)]);
        // What the client's community lookup (LookupCommunityDataProvider) calls is the server's service, in this process.
        Assert.IsType<LoadPLVHService>(ServiceProviderHelper<ILoadPLVHService>.Instance);
        Assert.Same(ServiceProviderHelper<ILoadPLVHService>.Instance, ServiceProviderHelper<ILoadPLVHService>.Instance);
        // The server's settings reach its services in the client's process too.
        Assert.Equal("http://127.0.0.1:5196", ServiceProviderHelper<IRshApiService>.Instance.LoadAuthenticate().Value.Url);
        Assert.Equal("http://127.0.0.1:5192/api/acl/v2/authenticated-user/", new Lanlavik.PV.APISoapAdapter.InternalServiceSideHttpRequestHelper().GetApiUrl("ACL:AuthenticatedUser").ToString());
    }
}
