using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Lanlavik.PV.Common.Log;
using Lanlavik.PV.Common.Rules;
using Lanlavik.PV.Common.Tools;
using Lanlavik.PV.Common.Declaration;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.PV.Common.UI;

namespace Lanlavik.PV.Core.Third.Company
{
    /// <summary>
    /// Interaction logic for InputCompanyDetailControl.xaml
    /// </summary>
    public partial class InputCompanyDetailControl : UIControl
    {
        public InputCompanyDetailControl()
        {
            // InitializeComponent builds the tabs from the XAML and assigns the named fields such
            // as xCompanyName; those fields stay null until it runs.
            InitializeComponent();
        }
    }
}
