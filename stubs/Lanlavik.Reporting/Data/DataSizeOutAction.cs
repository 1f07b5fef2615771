// Stand-in for Lanlavik.Reporting.Data.DataSizeOutAction: what the engine does when a step's data grew too large.
namespace Lanlavik.Reporting.Data
{
    public enum DataSizeOutAction
    {
        Continue,
        Stop
    }
}
