namespace Lanlavik.PV.Common.Helpers
{
    /// <summary>Gives the current date and time, so that a caller can be handed another clock.</summary>
    public interface IDateTimeHelper
    {
        System.DateTime GetDateTimeNow();

        System.DateTime GetDateTimeUTCNow();
    }
}
