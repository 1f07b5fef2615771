// Stand-in for the maker's framework class Lanlavik.Windows.Controls.Button (assembly IP.Windows): the application's button
// (WPF's, in the application's look).
namespace Lanlavik.Windows.Controls
{
    public class Button : System.Windows.Controls.Button
    {
    }
}
