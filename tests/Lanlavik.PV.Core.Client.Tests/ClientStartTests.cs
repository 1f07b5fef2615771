using System.Collections.ObjectModel;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data.Authentication;
using Lanlavik.Progiciel.Data.Domain;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.PV.Client;
using Lanlavik.PV.Core;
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
        ServiceRegistration registration = LocalServer.Start(new ServerApplication());

        Assert.Equal(typeof(LoadPLVHService), registration.Services[typeof(ILoadPLVHService)]);
        // What the client's community lookup (LookupCommunityDataProvider) calls is the server's service, in this process.
        Assert.IsType<LoadPLVHService>(ServiceProviderHelper<ILoadPLVHService>.Instance);
        Assert.Same(ServiceProviderHelper<ILoadPLVHService>.Instance, ServiceProviderHelper<ILoadPLVHService>.Instance);
        // The server's settings reach its services in the client's process too.
        Assert.Equal("http://127.0.0.1:5196", ServiceProviderHelper<IRshApiService>.Instance.LoadAuthenticate().Value.Url);
    }

    /// <summary>
    /// The server's application as the host sees it. The client loads 007's PVServiceApplication by name, which is not in
    /// the build yet; what the start does with it (Run, then the contract search) is the framework's and the same for
    /// any application. Like PVServiceApplication, it leaves out of the contract search the libraries whose names say neither
    /// Contract nor Service (the client's own among them).
    /// </summary>
    private sealed class ServerApplication : ServiceApplication
    {
        protected override Collection<string> LibrariesWithoutContracts => new(Directory.GetFiles(AppContext.BaseDirectory, "*.dll")
            .Select(Path.GetFileName).Where(name => !(name!.Contains("Contract") || name.Contains("Service"))).ToList()!);

        public override UserDirectoryBase CustomUserDirectory => throw new NotSupportedException();
        public override DataBaseCreationMode ApplicationDataBaseCreationMode => throw new NotSupportedException();
        public override DataBaseFiles GetApplicationDataBaseReferenceFiles(DataBaseCreationContext dbCreationContext) => throw new NotSupportedException();
        public override bool IsApplicationDomainInitialized(int domainId, out BusinessResult br) => throw new NotSupportedException();
        public override bool AfterAuthentication(User authenticatedUser, out BusinessResult br) => throw new NotSupportedException();
        public override string ExceptionLogInformation => string.Empty;
        public override IUserMaintenanceConfiguration GetUserMaintenanceConfiguration() => throw new NotSupportedException();
        public override string ApplicationAzureClientId => string.Empty;
        public override string ApplicationAzureClientIdForTest => string.Empty;
        public override BusinessResult<bool> IsUserAuthorizedForMaintenance(User user, string userLogin, IReadOnlyCollection<string> membersOf) => throw new NotSupportedException();
    }
}
