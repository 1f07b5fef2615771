// Stand-in for the maker's framework class Lanlavik.Progiciel.Domain.UIDeploymentProvider: what a client application
// tells the deployment of itself before it starts (the application and its setup); an application derives from it to
// add what its own start needs.
using Lanlavik.Data;

namespace Lanlavik.Progiciel.Domain
{
    public class UIDeploymentProvider
    {
        /// <summary>The deployment infos of the application described: its name and version, local and not hosted.</summary>
        public virtual DeploymentProviderInfos GetDeploymentProviderInfos(ApplicationDescription applicationInfos)
        {
            return new DeploymentProviderInfos
            {
                ApplicationInfos = new DeploymentApplicationInfos
                {
                    Name = applicationInfos?.Name,
                    Version = applicationInfos?.Version
                },
                SetupInfos = new DeploymentSetupInfos()
            };
        }
    }
}
