using System.Collections.ObjectModel;
using Lanlavik.Data;
using Lanlavik.IO;
using Lanlavik.Progiciel.Data.Authentication;
using Lanlavik.Progiciel.Data.Domain;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.PV.Core.RSH;
using Lanlavik.PV.Core.Server.Start;
using Lanlavik.ServiceModel;
using Microsoft.Extensions.Configuration;
using Xunit;

namespace Lanlavik.PV.Core.Server.Tests;

public class ServerStartTests
{
    /// <summary>
    /// The server's application as the start is given it. PVServiceApplication waits on InitializationService; this one has
    /// its contract search (the libraries whose names hold "Contract" or "Service") and records its Start.
    /// </summary>
    private sealed class ServerApplication : ServiceApplication
    {
        public bool Started { get; private set; }

        protected override void Start() => Started = true;

        protected override Collection<string> LibrariesWithoutContracts => new(Directory.GetFiles(PathUtils.GetCurrentAssemblyPath(), "*.dll")
            .Select(Path.GetFileName).Where(name => !(name.Contains("Contract") || name.Contains("Service"))).ToList());

        public override UserDirectoryBase CustomUserDirectory => throw new NotSupportedException();
        public override DataBaseCreationMode ApplicationDataBaseCreationMode => DataBaseCreationMode.StandardDataBase;
        public override DataBaseFiles GetApplicationDataBaseReferenceFiles(DataBaseCreationContext dbCreationContext) => throw new NotSupportedException();
        public override bool IsApplicationDomainInitialized(int domainId, out BusinessResult br) => throw new NotSupportedException();
        public override bool AfterAuthentication(User authenticatedUser, out BusinessResult br) => throw new NotSupportedException();
        public override string ExceptionLogInformation => string.Empty;
        public override IUserMaintenanceConfiguration GetUserMaintenanceConfiguration() => throw new NotSupportedException();
        public override string ApplicationAzureClientId => string.Empty;
        public override string ApplicationAzureClientIdForTest => string.Empty;
        public override BusinessResult<bool> IsUserAuthorizedForMaintenance(User user, string userLogin, IReadOnlyCollection<string> membersOf) => throw new NotSupportedException();
    }

    [Fact]
    public void Start_hands_the_settings_on_and_registers_each_service_for_its_contract_so_a_contract_call_reaches_it()
    {
        IConfiguration configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["CynebexQualityRsh:Url"] = "http://127.0.0.1:5196",
            ["CynebexQualityRsh:Login"] = "pv",
            ["CynebexQualityRsh:Password"] = "secret"
        }).Build();
        var application = new ServerApplication();
        var output = new StringWriter();

        ServerStart.Configure(configuration);
        ServiceRegistration registration = ServerStart.Start(application, output);

        Assert.True(application.Started);
        Assert.Contains("Lanlavik.PV.Core.Services", registration.SearchedLibraries);
        Assert.DoesNotContain("Lanlavik.PV.Core.Server.Start", registration.SearchedLibraries);
        Assert.Equal(typeof(RshApiService), registration.Services[typeof(IRshApiService)]);
        Assert.Contains(registration.Services.Count + " services registered", output.ToString());

        var authenticate = ServiceProviderHelper<IRshApiService>.Instance.LoadAuthenticate();
        Assert.True(authenticate.IsSuccess);
        Assert.Equal("http://127.0.0.1:5196", authenticate.Value.Url);
        Assert.Equal("pv", authenticate.Value.Login);
    }
}
