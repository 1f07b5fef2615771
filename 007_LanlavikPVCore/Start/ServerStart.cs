using System;
using System.IO;
using Lanlavik.Data;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.PV.APISoapAdapter;
using Lanlavik.PV.Common.KeyVault;
using Lanlavik.PV.Common.Mail;
using Lanlavik.PV.Common.Platform;
using Lanlavik.PV.Core.RSH;
using Lanlavik.ServiceModel.Configuration;
using Microsoft.Extensions.Configuration;

namespace Lanlavik.PV.Core.Server.Start
{
    /// <summary>
    /// The service host's part, and no more: hands the settings on to the services that read them, runs the application's
    /// Start, then its contract search, which registers each service for its contract with ServiceProvider.Instance (where
    /// ServiceProviderHelper&lt;I...&gt;.Instance finds it).
    /// </summary>
    public static class ServerStart
    {
        /// <summary>The application the host loads, by name (it is in the services' library).</summary>
        public const string ApplicationTypeName = "Lanlavik.PV.Core.PVServiceApplication";

        /// <summary>The settings of appsettings.json beside the program.</summary>
        public static IConfiguration LoadSettings()
        {
            return new ConfigurationBuilder()
                .SetBasePath(AppContext.BaseDirectory)
                .AddJsonFile("appsettings.json", optional: false)
                .Build();
        }

        /// <summary>The settings handed on to the services that read them (the SQL Server of the data access, "ConnectionStrings:PV";
        /// the deployment's description of the application, "ApplicationInformations"; key vault, platform, Cynebex quality RSH
        /// API, the SMTP server of the mails, the internal APIs' addresses under "Urls", for example "ACL:AuthenticatedUser").</summary>
        public static void Configure(IConfiguration configuration)
        {
            ConnectBase.DefaultConnectionString = configuration.GetConnectionString("PV");
            configuration.GetSection("ApplicationInformations").Bind(ConfigurationDeployment.ApplicationInformations);
            KeyVaultProvider.Initialize(configuration);
            PlatformParameters.Initialize(configuration);
            RshApiService.Initialize(configuration);
            MailService.Initialize(configuration);
            foreach (var url in configuration.GetSection("Urls").AsEnumerable(makePathsRelative: true))
            {
                if (url.Value != null)
                    InternalServiceSideHttpRequestHelper.ApiUrls[url.Key] = url.Value;
            }
        }

        /// <summary>The server's application, loaded by name; null when the services' library does not hold it.</summary>
        public static ServiceApplication CreateApplication()
        {
            Type applicationType = typeof(RshApiService).Assembly.GetType(ApplicationTypeName, false);
            return applicationType == null ? null : (ServiceApplication)Activator.CreateInstance(applicationType);
        }

        /// <summary>Runs the application's Start, then registers its services; says what was registered.</summary>
        public static ServiceRegistration Start(ServiceApplication application, TextWriter output)
        {
            application.Run();
            ServiceRegistration registration = application.RegisterServices();
            output.WriteLine("Libraries searched: " + string.Join(", ", registration.SearchedLibraries));
            output.WriteLine(registration.Services.Count + " services registered for their contracts");
            foreach (var ambiguous in registration.AmbiguousContracts)
                output.WriteLine("Left out, several services implement " + ambiguous.Key.FullName);
            return registration;
        }
    }
}
