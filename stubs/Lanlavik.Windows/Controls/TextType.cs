// Stand-in for the maker's framework enum Lanlavik.Windows.Controls.TextType (assembly IW.Windows): what a text input
// holds, plain text or a number written with a fixed format.
namespace Lanlavik.Windows.Controls
{
    public enum TextType
    {
        String,
        StringFixedNumber
    }
}
