// Stand-in for the maker's framework class Lanlavik.ServiceModel.ServiceNamespaces: the XML namespaces the service
// contracts are published under (names only: no address is called).
namespace Lanlavik.ServiceModel
{
    public static class ServiceNamespaces
    {
        /// <summary>The namespace of the business-process services.</summary>
        public const string BusinessProcesses = "urn:lanlavik:businessprocesses";
    }
}
