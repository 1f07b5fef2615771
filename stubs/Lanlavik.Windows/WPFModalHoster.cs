// Stand-in for the maker's framework class Lanlavik.Windows.WPFModalHoster: the host of a window shown modally over the
// client (a wait window's host), with the status it stands in.
using System.Windows.Controls;

namespace Lanlavik.Windows
{
    public class WPFModalHoster : ContentControl
    {
        /// <summary>Where the hosted window stands (shown, closing...), as the host last told it.</summary>
        public string Status { get; set; }
    }
}
