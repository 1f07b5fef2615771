// Stand-in for the maker's framework enum Lanlavik.Data.ConnectionType: the rights a connection is opened with.
namespace Lanlavik.Data
{
    public enum ConnectionType
    {
        User,
        Administration
    }
}
