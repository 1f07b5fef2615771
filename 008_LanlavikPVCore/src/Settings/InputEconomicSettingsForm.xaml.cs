/*
 * Hosts the input economic settings screen: the constructor builds the XAML controls, creates an
 * InputEconomicSettingsModule through the factory and then has it load its data.
 */
using Lanlavik.PV.Common.Settings;
using Lanlavik.Windows.Data.PropertyDescription;
using System.Windows;

namespace Lanlavik.PV.Core.Settings {
  /// <summary>
  /// Logique d'interaction pour InputEconomicSettingsForm.xaml
  /// </summary>
  public partial class InputEconomicSettingsForm : Lanlavik.Progiciel.Windows.UIForm {

    #region Public vars / properties / events



    #endregion

    #region Private functions / methods

    private void InitializeModule() {
      this.InternalModule = Lanlavik.Windows.Data.UIModuleFactory.CreateModule<InputEconomicSettingsModule>();
    }

    #endregion

    #region Public functions / methods

    public InputEconomicSettingsModule Module {
      get {
        return (InputEconomicSettingsModule)this.InternalModule;
      }
    }

    #endregion

    #region Constructors

    public InputEconomicSettingsForm() {
      InitializeComponent();
      // Must come before LoadData, because Module only casts InternalModule and is null until this
      // assignment.
      InitializeModule();
      this.Module.LoadData();
    }

    #endregion
  }
}
