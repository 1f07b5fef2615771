using Lanlavik.Client.Controls;
using Lanlavik.PV.Common.Administration;
using Lanlavik.PV.Common.CommonResources;
using Lanlavik.PV.Common.Contracts.Referential;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Common.Entities.Referential;
using Lanlavik.PV.Common.UI;
using Lanlavik.PV.Common.UI.Controls;
using Lanlavik.PV.Common.UI.Generic;
using Lanlavik.PV.Common.UI.Tools;
using Lanlavik.PV.Core.Common.Tools;
using Lanlavik.PV.Core.Contracts.Economic;
using Lanlavik.PV.Core.Contracts.Intermediate;
using Lanlavik.PV.Core.Contracts.Referential;
using Lanlavik.PV.Core.Entities.Economic.OtherCreditCost;
using Lanlavik.PV.Core.Entities.Intermediate;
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
            // InitializeComponent loads the XAML layout and assigns the named fields such as
            // xSupportDataGrid and xSupportsNavigator. Those fields stay null until this call
            // returns, so any setup that touches the tabs, grid columns or navigator must come
            // after it.
            InitializeComponent();
        }
        #endregion
    }
}
