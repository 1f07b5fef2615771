// Stand-in for the maker's framework class Lanlavik.ServiceModel.Configuration.ConfigurationDeployment: what the deployment says of the application.
namespace Lanlavik.ServiceModel.Configuration
{
    public static class ConfigurationDeployment
    {
        public static ApplicationInformations ApplicationInformations { get; } = new ApplicationInformations();
    }
}
