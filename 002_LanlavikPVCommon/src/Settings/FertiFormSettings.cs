using System;

namespace Lanlavik.PV.Common.Settings
{
    /// <summary>Settings of the fertilization form: how many plots and how many actions are shown by block.</summary>
    public class FertiFormSettings : SettingsBase
    {
        /// <summary>Third of an individual's row; empty for the company row.</summary>
        public Guid ThirdId { get; set; }

        public int PlotCountByBlock { get; set; }

        public int ActionCountByBlock { get; set; }
    }
}
