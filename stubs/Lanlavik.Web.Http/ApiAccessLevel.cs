// Stand-in for the maker's framework enum Lanlavik.Web.Http.ApiAccessLevel: who an API action is meant for.
namespace Lanlavik.Web.Http
{
    public enum ApiAccessLevel
    {
        None,
        Default,
        Application,
        Internal,
        External,
        BusinessRule,
        AccessDomain
    }
}
