// Stand-in for the maker's framework class Lanlavik.ServiceModel.Configuration.ApplicationInformations: name and versions of the deployed application.
namespace Lanlavik.ServiceModel.Configuration
{
    public class ApplicationInformations
    {
        public string ApplicationName { get; set; } = "Lanlavik.PV";
    }
}
