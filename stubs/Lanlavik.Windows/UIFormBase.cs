// Stand-in for the maker's framework class Lanlavik.Windows.UIFormBase: the base of the framework's forms, which can be
// given their parameter before they are shown (a screen opened through its proxy by another one).
using System.Windows.Controls;

namespace Lanlavik.Windows
{
    public abstract class UIFormBase : UserControl
    {
        /// <summary>Gives the form its parameter, before it shows.</summary>
        public abstract void SetParam(object param);
    }
}
