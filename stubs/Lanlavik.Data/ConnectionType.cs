// Stand-in for the maker's framework enum Lanlavik.Data.ConnectionType: the rights a connection is opened with.
namespace Lanlavik.Data
{
    public enum ConnectionType
    {
        User,
        Administration,
        /// <summary>The PV user connection (the user's rights).</summary>
        StandardPv,
        /// <summary>The PV maintenance connection (administration rights).</summary>
        MaintenancePv,
        /// <summary>A database shared by the domains (the referential), with the user's rights.</summary>
        Common
    }
}
