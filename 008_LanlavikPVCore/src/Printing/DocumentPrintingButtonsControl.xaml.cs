using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.Win32;
using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Printing
{
    /// <summary>
    /// Interaction logic for DocumentPrintingButtonsControl.xaml
    /// </summary>
    public partial class DocumentPrintingButtonsControl : UIControl
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public DocumentPrintingButtonsControl()
        {
            // Loads the XAML and creates xButtonsStackPanel; code filling the panel must run after
            // this, or the field is null.
            InitializeComponent();
        }
    }
}
