using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Settings
{
    /// <summary>Help video settings of a company or of a third: the videos and whether each was already played.</summary>
    public class VideoSettings : SettingsBase
    {
        /// <summary>Id of the settings row, to which the videos are linked.</summary>
        public Guid Id { get; set; }

        public List<VideoData> VideoDatas { get; set; }
    }
}
