using System;

namespace Lanlavik.PV.Common.Settings
{
    /// <summary>One help video of the settings: its file, its code and whether it was already played.</summary>
    public class VideoData
    {
        public Guid Id { get; set; }

        public string FileName { get; set; }

        public bool IsAlreadyPlayed { get; set; }

        public VideoCode Code { get; set; }
    }
}
