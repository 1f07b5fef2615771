using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data.Domain;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.Progiciel.Startup;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Authentication;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Server.Start;
using Lanlavik.PV.Core.Settings;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Host;
using Lanlavik.Progiciel.Windows.Host;
using Microsoft.Extensions.Configuration;
using UIForm = Lanlavik.Progiciel.Windows.UIForm;

namespace Lanlavik.PV.Client
{
    /// <summary>
    /// The start of the client: in the Local configuration (the server's services in this process), it signs the user in
    /// by code (/PV.ClientId=, /PV.DomainId=, /PV.DataSet= on the command line), opens the domain and checks the licence
    /// (the licence check stays in force), sets up the context (PVContextManager: the user, the client, the data set and
    /// the default filter settings) and opens the module host on its first module.
    /// </summary>
    public class PVClientApplication : Lanlavik.Progiciel.Windows.Application
    {
        private readonly string[] _arguments;

        public PVClientApplication(string[] arguments)
        {
            _arguments = arguments;
            // The screens' resources (icons, styles), which their code and pages look up in the application's.
            Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("/Lanlavik.PV.Core;component/src/Themes/PVResources.xaml", UriKind.Relative) });
        }

        [STAThread]
        public static int Main(string[] args)
        {
            return new PVClientApplication(args).Run();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            ShutdownMode = ShutdownMode.OnMainWindowClose;

            DynamicDeploymentManager.LoadLocalConfig();
            LocalServer.Start(LocalServer.CreateServerApplication());
            ApplicationInfo = ServerStart.LoadSettings().GetSection("ApplicationInformations").Get<ApplicationDescription>();

            var signIn = new ByCodeAuthenticationInfo
            {
                AuthenticationInfo = new ClientAuthenticationInfo
                {
                    ClientId = Argument("ClientId"),
                    DomainId = int.TryParse(Argument("DomainId"), out int domainId) ? domainId : 0
                },
                DomainDataSetLabel = Argument("DataSet")
            };
            BusinessResult<bool> started = SilentAuthenticationManager.Authenticate(null, signIn, false, null);
            if (!started.IsSuccess || !started.Value)
            {
                BusinessResultManager.DisplayBusinessResultMessages(started);
                Shutdown(1);
                return;
            }

            var presenter = new ContentPresenter();
            var host = new UIContentPresenter(presenter);
            MainWindow = new Window { Title = ApplicationInfo.Name, Content = ScreenMenu.Around(presenter, host), WindowState = WindowState.Maximized };
            MainWindow.Show();
            host.Show(CreateFirstModuleForm());
        }

        /// <summary>The context of the signed-in user: who and where, and the default filter settings of the screens.</summary>
        protected override void OnStartingProcessCompleted(BusinessResult<AfterDomainIsSelectedResult> result)
        {
            ClientContext context = ClientContext.Current;
            PVContextManager.AuthenticatedUser = context.AuthenticatedUser;
            PVContextManager.CurrentClientId = context.ClientId;
            PVContextManager.CurrentDataSetLabel = Argument("DataSet");
            PVContextManager.DefaultFilterSettings = ServiceProviderHelper<ISettingsService>.Instance
                .LoadDefaultFilter(PVContextManager.CurrentSettingMode, out BusinessResult settingsResult);
            result.Merge(settingsResult);
            PVContextManager.CanCompleteStartingProcess = result.IsSuccess;
        }

        /// <summary>The form the host opens first: the farms screen (the starting screen of a new domain), made by its proxy.</summary>
        private static UIForm CreateFirstModuleForm()
        {
            return (UIForm)Lanlavik.Windows.UIFormProxy<Lanlavik.PV.Core.Third.Farm.InputFarmFormProxy>.Instance.GetInstance();
        }

        /// <summary>The value of a /PV.Name=value argument of the command line (null when absent).</summary>
        private string Argument(string name)
        {
            string prefix = "/PV." + name + "=";
            return _arguments.Where(a => a.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)).Select(a => a.Substring(prefix.Length)).FirstOrDefault();
        }
    }
}
