/*
 * Displays diagnosis result links in a grid under a heading and opens the selected link when a
 * button is clicked.
 */
using Lanlavik.PV.Common.Diagnosis;
using System.Windows;
using System.Windows.Controls;

namespace Lanlavik.PV.Core.SpecificationDiagnosis {
  /// <summary>
  /// Interaction logic for SpecificationDiagnosisResultUrlForm.xaml
  /// </summary>
  public partial class SpecificationDiagnosisResultUrlForm : Lanlavik.Progiciel.Windows.UIForm {

    #region Constructor

    public SpecificationDiagnosisResultUrlForm() {
      InitializeComponent();
      Loaded += SpecificationDiagnosisResultUrlForm_Loaded;
    }

    /// <summary>
    /// Header is copied only at Loaded, so it must be set before the form is shown; later changes
    /// are not reflected in xHead1.
    /// </summary>
    private void SpecificationDiagnosisResultUrlForm_Loaded(object sender, RoutedEventArgs e)
    {
      xHead1.Text = Header;
    }
    #endregion

    public string Header { get; set; }
    #region Private methods

    private void xSpecificationDiagnosisAlert_x_iExtendedButton_3_Click(object sender, RoutedEventArgs e)
    {
      var parameter = xGridResult.SelectedItem as SpecificationDiagnosisManagerResultUrl;
      // Opens the URL only when the selected row is a SpecificationDiagnosisManagerResultUrl with
      // a non-empty Url and a known specification code; otherwise the click does nothing.
      if (parameter != null && !string.IsNullOrEmpty(parameter.Url) && parameter.IsSpecificationCodeKnown) {
        System.Diagnostics.Process.Start(parameter.Url);
      }

    }
    #endregion 
  }
}
