namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Notifies advice views on business filter changes.
    /// </summary>
    public class AdviceBusinessFilterNotifierEventArgs : PV.Common.BusinessFilterNotifierEventArgs
    {
        /// <summary>
        /// Is the region level 2 changed.
        /// </summary>
        public bool IsRegionLevel2Changed { get; set; }

        /// <summary>
        /// Are the company labors changed.
        /// </summary>
        public bool IsCompanyLaborsChanged { get; set; }
    }
}
