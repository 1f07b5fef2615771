namespace Lanlavik.PV.Common.Settings
{
    /// <summary>
    /// The values of the plot settings' "managed" flags (<see cref="PlotSettings.IsUndersownCropsManaged"/> and the like):
    /// 1 when the screens manage the item, 0 when they do not.
    /// </summary>
    public static class ManagementKind
    {
        /// <summary>Not managed.</summary>
        public const short NotManaged = 0;

        /// <summary>Managed.</summary>
        public const short Managed = 1;
    }
}
