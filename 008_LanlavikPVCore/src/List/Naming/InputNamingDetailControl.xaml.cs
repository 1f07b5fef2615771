/*
 * WPF code-behind for a UIControl whose constructor only loads its XAML-defined layout.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Lanlavik.Windows;

namespace Lanlavik.PV.Core.List.Naming
{
    public partial class InputNamingDetailControl : UIControl
    {
        public InputNamingDetailControl()
        {
            // Loads the compiled XAML markup; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
