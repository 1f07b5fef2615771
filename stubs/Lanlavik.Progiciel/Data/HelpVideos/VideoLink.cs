// Stand-in for the maker's framework class Lanlavik.Progiciel.Data.HelpVideos.VideoLink: a help video of the application,
// its title and the address it is played from.
namespace Lanlavik.Progiciel.Data.HelpVideos
{
    public class VideoLink
    {
        public string Title { get; set; }

        /// <summary>The address the video is played from.</summary>
        public string Url { get; set; }
    }
}
