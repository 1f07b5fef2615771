/*
 * Hosts the SIEX diagnosis start screen: the constructor builds the XAML controls, creates a
 * SiexDiagnosisInitModule through the factory and asks it to load the initial parameters.
 */
using Lanlavik.PV.Common.SIEX;

namespace Lanlavik.PV.Core.SIEX {
  /// <summary>
  /// Logique d'interaction pour SiexDiagnosisInitForm.xaml
  /// </summary>
  public partial class SiexDiagnosisInitForm : Lanlavik.Progiciel.Windows.UIForm {

    #region Public vars / properties / events


    #endregion

    #region Private functions / methods

    private void InitializeModule() {
      this.InternalModule = Lanlavik.Windows.Data.UIModuleFactory.CreateModule<SiexDiagnosisInitModule>();
    }

    #endregion

    #region Public functions / methods

    public SiexDiagnosisInitModule Module {
      get {
        return (SiexDiagnosisInitModule)this.InternalModule;
      }
    }

    #endregion


    #region Constructors

    public SiexDiagnosisInitForm() {
      InitializeComponent();
      // Must run before the next line, because Module only casts InternalModule and is null until
      // this assignment.
      InitializeModule();
      this.Module.InitializeData();
    }


    #endregion
  }
}
