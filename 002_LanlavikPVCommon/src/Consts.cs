namespace Lanlavik.PV.Common
{
    /// <summary>Constants of the stored values: the true of the small-int flags (PV.TaskPV.IsAvailable...).</summary>
    public static class Consts
    {
        public const short INT16_TRUE = 1;
    }
}
