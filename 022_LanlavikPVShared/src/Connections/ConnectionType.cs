namespace Lanlavik.PV.Shared.Connections;

/// <summary>
/// The databases a service can reach; each is the connection string of the same name in the
/// "ConnectionStrings" settings.
/// </summary>
public enum ConnectionType
{
    /// <summary>The farm-company (agricultural) database of the caller's domain.</summary>
    AgriCompany
}
