// Stand-in for the maker's framework class Lanlavik.Windows.Host.UIManager: the host's view of its screens: the form the user
// works in (a form becomes the current one when the keyboard focus enters it).
namespace Lanlavik.Windows.Host
{
    public sealed class UIManager
    {
        public static UIManager Instance { get; } = new UIManager();

        private UIManager()
        {
        }

        /// <summary>The form the user works in; null before any form took the focus.</summary>
        public object CurrentForm { get; set; }
    }
}
