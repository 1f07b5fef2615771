/*
 * Displays the general N coefficient information form, with its bindings resolved against the form
 * itself.
 */
using Lanlavik.PV.Common.Action;
using System;

namespace Lanlavik.PV.Core.Action
{
  /// <summary>
  /// Interaction logic for FertilizerNCoeffInfoForm.xaml
  /// </summary>
  public partial class FertilizerNCoeffInfoForm : Lanlavik.Progiciel.Windows.UIForm
  {
    public FertilizerNCoeffInfoForm()
    {
      InitializeComponent();

      DataContext = this;
    }
  }
}
