/*
 * Code-behind for a list control that edits movement characteristics. It exposes a bindable
 * Visibility for a warning about updating all characteristics, collapsed by default. Pressing
 * Return on the last row runs the shared OK command instead of letting the list handle the key,
 * and the event is marked handled.
 */
using System.Windows;
using System.Windows.Input;

using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Input;

namespace Lanlavik.PV.Core.Economic.Harvest.Characteristic
{
  public partial class InputMovementCharacteristicControl : UIControl
  {
    #region AllCharacteristicsUpdateWarningVisibility DependencyProperty
    public static readonly DependencyProperty AllCharacteristicsUpdateWarningVisibilityProperty = DependencyProperty.Register("AllCharacteristicsUpdateWarningVisibility", typeof(Visibility), typeof(InputMovementCharacteristicControl), new PropertyMetadata(Visibility.Collapsed));

    public Visibility AllCharacteristicsUpdateWarningVisibility
    {
      get { return (Visibility)GetValue(AllCharacteristicsUpdateWarningVisibilityProperty); }
      set { SetValue(AllCharacteristicsUpdateWarningVisibilityProperty, value); }
    }
    #endregion

    public InputMovementCharacteristicControl()
    {
      InitializeComponent();
      this.xInputMovementCharacteristic.BeginPreviewKeyDown += XInputMovementCharacteristic_BeginPreviewKeyDown;
    }

    private void XInputMovementCharacteristic_BeginPreviewKeyDown(object sender, BeginPreviewKeyDownEventArgs e)
    {
      // On any row other than the last, Return is left for the list to process.
      if (e.Key == Key.Return && this.xInputMovementCharacteristic.Items.CurrentPosition == this.xInputMovementCharacteristic.Items.Count - 1)
      {
        UICommands.Ok.Execute(null, null);
        e.Handled = true;
      }
    }
  }
}
