namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Configuration possible
    /// </summary>
    public static class AvailableConfig
    {
        /// <summary>
        /// Mode Test
        /// </summary>
        public static readonly string Test = "Test";
    }
}
