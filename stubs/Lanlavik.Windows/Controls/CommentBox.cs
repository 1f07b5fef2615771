// Stand-in for the maker's framework class Lanlavik.Windows.Controls.CommentBox (assembly IW.Windows): the box where a comment is typed.
using System.Windows.Controls;

namespace Lanlavik.Windows.Controls
{
    public class CommentBox : TextBox
    {
    }
}
