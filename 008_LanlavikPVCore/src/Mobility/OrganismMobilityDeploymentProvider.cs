/*
 * Builds deployment information for the organism mobility client: it takes the base infos, marks
 * the application hosted and using remote services, and fills the server service revisions read
 * from the authentication service under the "ConfigClienteStandard" WCF configuration. Any
 * exception is traced and null is returned instead of partial infos.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Diagnostics;
using Lanlavik.Progiciel.Data.Domain;
using Lanlavik.Progiciel.Domain;
using Lanlavik.ServiceModel;
using Lanlavik.ServiceModel.Configuration;

namespace Lanlavik.PV.Core.Mobility
{
    public class OrganismMobilityDeploymentProvider: UIDeploymentProvider
    {
        /// <summary>
        /// Registered with isolated object scope.
        /// </summary>
        public static ObjectDescription<OrganismMobilityDeploymentProvider> Description =
            new ObjectDescription<OrganismMobilityDeploymentProvider>(ObjectScope.Isolated);

        public override DeploymentProviderInfos GetDeploymentProviderInfos(ApplicationDescription applicationInfos)
        {
            var infos = base.GetDeploymentProviderInfos(applicationInfos);

            try
            {
                infos.ApplicationInfos.IsHosted = true;
                infos.SetupInfos.IsUsingRemoteServices = true;
                // The temporary provider reuses the current client context and is disposed once
                // the revisions are read.
                using (var serverServiceProvider = new ServiceProvider("ConfigClienteStandard", ConfigurationType.WcfFile, ServiceProvider.Instance.ClientContext))
                {
                    var serverConfiguration = serverServiceProvider.GetService<IAuthenticationService>().GetServerConfiguration();
                    infos.SetupInfos.ServerServicesRevision = serverConfiguration.ServiceLayerRevision;
                    infos.SetupInfos.ServerLastCompatibilityBreakingServicesRevision = serverConfiguration.BreakingServiceLayerRevision;
                }
            }
            catch (System.Exception ex)
            {
                Trace.Write(ex);
                return null;
            }

            return infos;
        }
    }
}
