/*
 * WPF user control, derived from UIControl, whose constructor only loads the visual layout
 * declared in its XAML markup.
 */
using Lanlavik.PV.Common.Entities;
using Lanlavik.Windows.Controls;
using System.Windows;
using System.Windows.Controls;

namespace Lanlavik.PV.Core.Economic.OtherCreditCost
{
    /// <summary>
    /// Interaction logic for InputOtherCreditCostDetailControl.xaml
    /// </summary>
    public partial class InputOtherCreditCostDetailControl : Windows.UIControl
    {
        #region Constructor
        /// <summary>
        /// Constructor.
        /// </summary>
        public InputOtherCreditCostDetailControl()
        {
            // Builds the XAML-defined elements; named elements are null until this runs.
            InitializeComponent();
        }
        #endregion
    }
}
