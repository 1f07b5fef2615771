/*
 * Runs the server start sequence in the test process. CreateApplication builds the application,
 * Configure hands over an IConfiguration, and Start registers the services and writes a summary
 * line to a TextWriter. The tests then reach services only through the static ServiceProvider and
 * ServiceProviderHelper lookups, so the Start call is what makes them resolvable. Each test that
 * needs settings calls Configure before Start. ServiceContext.Current, CheckUsedVolumeClass and
 * the default connection string are statics, so every test in the process shares what Start and
 * these tests leave in them.
 */
using Lanlavik.Data;
using Lanlavik.Progiciel.Data.Licence.CheckVolumes;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.Progiciel.Task;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Spotifarm.Biomass;
using Lanlavik.PV.Core.Platform;
using Lanlavik.PV.Core.RSH;
using Lanlavik.PV.Core.Server.Start;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Engine.eLMID.Contracts;
using Lanlavik.PV.Engine.Mileos;
using Lanlavik.ServiceModel;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Xunit;

namespace Lanlavik.PV.Core.Server.Tests;

public class ServerStartTests
{
    [Fact]
    public void Start_hands_the_settings_on_and_registers_each_service_for_its_contract_so_a_contract_call_reaches_it()
    {
        // The CynebexQualityRsh keys go in through Configure and must come back out of
        // LoadAuthenticate further down. That proves the settings reached the service the provider
        // builds.
        IConfiguration configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["CynebexQualityRsh:Url"] = "http://127.0.0.1:5196",
            ["CynebexQualityRsh:Login"] = "pv",
            ["CynebexQualityRsh:Password"] = "secret"
        }).Build();
        ServiceApplication application = ServerStart.CreateApplication();
        var output = new StringWriter();

        ServerStart.Configure(configuration);
        ServiceRegistration registration = ServerStart.Start(application, output);

        Assert.IsType<PVServiceApplication>(application);
        // Its Start puts the licence's volume count in place (the licence check itself stays the framework's).
        Assert.Equal(typeof(CheckUsedVolumePV), CheckUsedVolumesBase.CheckUsedVolumeClass);
        Assert.Contains("Lanlavik.PV.Core.Services", registration.SearchedLibraries);
        // The services library is searched for implementations and the start library is not.
        Assert.DoesNotContain("Lanlavik.PV.Core.Server.Start", registration.SearchedLibraries);
        Assert.Equal(typeof(RshApiService), registration.Services[typeof(IRshApiService)]);
        // The summary text is compared with the real registration count, so adding a service does
        // not break this line.
        Assert.Contains(registration.Services.Count + " services registered", output.ToString());

        // The service is resolved through its contract rather than constructed directly, so this
        // one call checks both the registration and the settings that reached it.
        var authenticate = ServiceProviderHelper<IRshApiService>.Instance.LoadAuthenticate();
        Assert.True(authenticate.IsSuccess);
        Assert.Equal("http://127.0.0.1:5196", authenticate.Value.Url);
        Assert.Equal("pv", authenticate.Value.Login);
    }

    [Fact]
    public void Start_registers_a_service_that_can_be_created_for_each_contract_the_client_asks_for()
    {
        // TextWriter.Null discards the summary, because this test only needs the registration map.
        ServiceRegistration registration = ServerStart.Start(ServerStart.CreateApplication(), TextWriter.Null);

        // The contracts the client's screens call that had no service (a Spotifarm service not public, two host
        // services, eLMID, and the FieldView and Mileos stand-ins).
        Assert.Contains(typeof(IBiomassManagerService), registration.Services.Keys);
        Assert.Contains(typeof(ITreatmentReportService), registration.Services.Keys);
        Assert.Contains(typeof(ITaskManagerService), registration.Services.Keys);
        Assert.Contains(typeof(IElmidService), registration.Services.Keys);
        Assert.Contains(typeof(IFieldViewConsentAPIService), registration.Services.Keys);
        Assert.Contains(typeof(IMileosAPIClient), registration.Services.Keys);
        // Every contract that cannot be created is collected rather than stopping at the first
        // one, so a single run lists them all. When the exception carries an inner one, the inner
        // type is reported.
        var failures = new List<string>();
        foreach (Type contract in registration.Services.Keys)
        {
            try
            {
                ServiceProvider.Instance.GetService(contract);
            }
            catch (Exception e)
            {
                failures.Add(contract.FullName + ": " + (e.InnerException ?? e).GetType().Name);
            }
        }
        Assert.Empty(failures);
    }

    [Fact]
    public void After_the_start_a_data_access_job_connects_to_the_SQL_Server_of_the_settings()
    {
        // LoadSettings supplies the server's own settings, whose connection string is read back
        // from ConnectBase.DefaultConnectionString at the end.
        ServerStart.Configure(ServerStart.LoadSettings());
        ServerStart.Start(ServerStart.CreateApplication(), TextWriter.Null);
        // Sets the ambient domain and user context that the settings job runs under.
        ServiceContext.Current = new ServiceContext { DomainId = 41, UserId = "pv" };

        // No SQL Server runs here: the connection to 127.0.0.1 is attempted and fails (with no connection string set, the
        // job would stop before any attempt, on "The ConnectionString property has not been initialized").
        Assert.Throws<SqlException>(() => ServiceProviderHelper<ISettingsService>.Instance.LoadDefaultFilter(PVContextLevel.User, out _));
        // Reading DataSource back from the default connection string ties the failed attempt above
        // to the server named in the settings.
        Assert.Equal("127.0.0.1,1433", new SqlConnectionStringBuilder(ConnectBase.DefaultConnectionString).DataSource);
    }
}
