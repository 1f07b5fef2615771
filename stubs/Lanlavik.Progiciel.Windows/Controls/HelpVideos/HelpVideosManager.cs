// Stand-in for the maker's framework class Lanlavik.Progiciel.Windows.Controls.HelpVideos.HelpVideosManager: the help videos
// of the application's screens and features, which the screens may filter (FilterHelpVideos), and their playing (the
// address opened by the system). The catalogue of videos is the application's, loaded at its start from its publisher:
// it is not in the first commit, so the stand-in knows no video.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using Lanlavik.Progiciel.Data.HelpVideos;

namespace Lanlavik.Progiciel.Windows.Controls.HelpVideos
{
    public sealed class HelpVideosManager
    {
        public static HelpVideosManager Instance { get; } = new HelpVideosManager();

        /// <summary>Raised when the videos of a feature are asked for: its handlers may take videos out.</summary>
        public static event EventHandler<FilterHelpVideosEventArgs> FilterHelpVideos;

        private HelpVideosManager()
        {
        }

        /// <summary>The videos of the feature (a screen, a resource), as the FilterHelpVideos handlers leave them.</summary>
        public ReadOnlyCollection<VideoLink> GetAllVideos(string featureId)
        {
            var e = new FilterHelpVideosEventArgs(featureId, new List<VideoLink>());
            FilterHelpVideos?.Invoke(this, e);
            return e.Videos.AsReadOnly();
        }

        /// <summary>Plays the video: its address opened by the system.</summary>
        public void LaunchVideo(VideoLink video)
        {
            if (video == null || string.IsNullOrEmpty(video.Url))
                return;
            Process.Start(new ProcessStartInfo(video.Url) { UseShellExecute = true });
        }
    }

    /// <summary>The videos of a feature being given out, which a handler may filter.</summary>
    public class FilterHelpVideosEventArgs : EventArgs
    {
        public FilterHelpVideosEventArgs(string featureId, List<VideoLink> videos)
        {
            FeatureId = featureId;
            Videos = videos;
        }

        public string FeatureId { get; }

        public List<VideoLink> Videos { get; }
    }
}
