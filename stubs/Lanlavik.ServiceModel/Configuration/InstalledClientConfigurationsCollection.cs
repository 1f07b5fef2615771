// Stand-in for the maker's framework class Lanlavik.ServiceModel.Configuration.InstalledClientConfigurationsCollection.
using System.Collections.Generic;

namespace Lanlavik.ServiceModel.Configuration
{
    public class InstalledClientConfigurationsCollection : List<InstalledClientConfiguration>
    {
    }
}
