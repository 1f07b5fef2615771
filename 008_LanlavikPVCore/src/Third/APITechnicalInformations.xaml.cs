/*
 * Code-behind for a XAML UI control; its constructor only loads the markup.
 */
using Lanlavik.Windows;
using System.Windows;
using System.Windows.Controls;

namespace Lanlavik.PV.Core.Third
{
    public partial class APITechnicalInformations : UIControl
    {
        public APITechnicalInformations()
        {
            InitializeComponent();
        }
    }
}
