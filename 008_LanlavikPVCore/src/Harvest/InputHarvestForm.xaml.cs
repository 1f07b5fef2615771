/*
 * Hosts an InputHarvestModule in an entity form: the constructor builds the UI and attaches the
 * module, and loading and filtering go through that module.
 */
using System; using System.Collections.ObjectModel; using System.Linq;
using System.Windows; using System.Windows.Controls; using System.Windows.Data;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.PV.Core.Settings; using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows.Controls; using Lanlavik.Windows.Rights;
namespace Lanlavik.PV.Core.Harvest {
 public partial class InputHarvestForm : UIEntityForm.UIEntityForm {
    private void InitializeModule() { Module = new InputHarvestModule(); }
    /// <summary>
    /// The setter stores the module in both InternalPVModule and InternalModule, but the getter
    /// reads only InternalModule.
    /// </summary>
    public InputHarvestModule Module { get => (InputHarvestModule)InternalModule;  set { InternalPVModule=value; InternalModule = value; } }
    public InputHarvestForm() { InitializeComponent(); InitializeModule();
      // A missing C_ClientSettings function or rights other than READ_WRITE leave ShowSettingOn
      // unset.
      if ( FunctionManager.Instance.GetFunction("C_ClientSettings")?.RightType == Lanlavik.Rights.RightType.READ_WRITE )  ShowSettingOn = typeof ( InputBotanicalSpeciesSettingsFormProxy ) ; }
    /// <summary>
    /// The &amp;&amp; short-circuits, so base.LoadData runs only after the module loads
    /// successfully.
    /// </summary>
    protected override bool LoadData() => Module.LoadData () && base.LoadData () ;
    protected override BusinessFilterForm GetBusinessFilterForm() => new HarvestBusinessFilterForm( Module.BusinessFilterModule ) ;
 }
}
