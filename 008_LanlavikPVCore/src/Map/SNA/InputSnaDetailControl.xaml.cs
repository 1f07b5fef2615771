/*
 * Code-behind for a UI control whose constructor only loads its XAML-defined layout.
 */
using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Map.SNA
{
    public partial class InputSnaDetailControl : UIControl
    {
        public InputSnaDetailControl()
        {
            InitializeComponent();
        }
    }
}
