// Stand-in for the maker's framework class Lanlavik.Progiciel.Windows.Controls.HelpVideos.HelpVideosControl: the button of a
// screen that lists the help videos of that screen (those the application has loaded) and plays the one chosen.
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace Lanlavik.Progiciel.Windows.Controls.HelpVideos
{
    public class HelpVideosControl : Button
    {
        /// <summary>The addresses of the videos offered.</summary>
        public ObservableCollection<string> Videos { get; } = new ObservableCollection<string>();
    }
}
