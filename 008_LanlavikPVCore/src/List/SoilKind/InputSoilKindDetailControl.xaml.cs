/*
 * Code-behind for a WPF control deriving from UIControl, adding no logic beyond loading its
 * markup-defined layout when constructed.
 */
using System.Collections.Generic;
using System.Windows;
using Lanlavik.PV.Common.Contracts;
using Lanlavik.PV.Common.Rules;
using Lanlavik.PV.Core.Contracts;
using Lanlavik.PV.Core.Rules;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;

namespace Lanlavik.PV.Core.List.SoilKind
{
    /// <summary>
    /// Interaction logic for InputSoilKindDetailControl.xaml
    /// </summary>
    public partial class InputSoilKindDetailControl : UIControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public InputSoilKindDetailControl()
        {
            // Builds the elements declared in the XAML markup; code that uses named elements must
            // run after this call, or their fields are still null.
            this.InitializeComponent();
        }
    }
}
