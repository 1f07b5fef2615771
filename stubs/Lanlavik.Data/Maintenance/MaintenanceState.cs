// Stand-in for the maker's framework enum Lanlavik.Data.Maintenance.MaintenanceState: where a planned maintenance of the database stands.
namespace Lanlavik.Data.Maintenance
{
    public enum MaintenanceState
    {
        Planned = 0,
        Running = 1,
        Ended = 2
    }
}
