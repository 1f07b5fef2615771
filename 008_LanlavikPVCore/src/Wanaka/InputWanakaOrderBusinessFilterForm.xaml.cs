/*
 * Code-behind for the WPF order filter form: the constructor builds the XAML components, then
 * keeps the supplied filter module both as the base InternalModule and as a typed reference,
 * through which clearing the filter is forwarded.
 */
using System.Windows;

using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.PV;
using Lanlavik.PV.Common.Wanaka;
using Lanlavik.Windows.Input;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.Windows.Lookups.Internal;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Wanaka.WanakaOrderBusinessFilter;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Wanaka
{
  /// <summary>
  /// Interaction logic for InputWanakaOrderBusinessFilterForm.xaml
  /// </summary>
  public partial class InputWanakaOrderBusinessFilterForm : PV.Core.BusinessFilter.BusinessFilterForm
  {
    /// <summary>
    /// Same object as InternalModule; null until InitializeModule runs.
    /// </summary>
    InputWanakaOrderBusinessFilterModule _filterModule;

    private void InitializeModule(BusinessFilter.IBusinessFilterModule businessFilterModule)
    {
      InternalModule = (IUIModule)businessFilterModule;
      // The cast throws InvalidCastException unless the module passed in is an
      // InputWanakaOrderBusinessFilterModule.
      _filterModule = (InputWanakaOrderBusinessFilterModule)InternalModule;
    }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="filterModule"></param>
    public InputWanakaOrderBusinessFilterForm(BusinessFilter.IBusinessFilterModule filterModule) : base(filterModule)
    {
      InitializeComponent();
      InitializeModule(filterModule);
    }

    #region IPVForm Members

    /// <summary>
    /// Defines the action to execute when the filter is invalidated.
    /// </summary>
    public override void ClearFilter()
    {
      // Empties the current filter's plot and offer id lists.
      _filterModule.ClearFilter();
    }

    #endregion
  }
}
