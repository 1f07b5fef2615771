// Stand-in for Lanlavik.Reporting.Data.DataTimeoutAction: what the engine does when a step has run out of time.
namespace Lanlavik.Reporting.Data
{
    public enum DataTimeoutAction
    {
        Continue,
        Stop,
        ChangeReport
    }
}
