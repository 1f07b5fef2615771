/*
 * Code-behind for a popup control that exposes a bindable Source sequence and an IsOpen flag;
 * turning the mouse wheel or clicking cancel closes it by setting IsOpen to false.
 */
using System.Collections;
using System.Windows;
using System.Windows.Input;

using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Map.UIMapForm
{
   /// <summary>
   /// Logique d'interaction pour DoubleClickOverlapPopup.xaml
   /// </summary>
   public partial class DoubleClickOverlapPopup : UIControl
   {
      public DoubleClickOverlapPopup()
      {
         // Loads the companion XAML markup of this partial class; it must run before any element
         // declared there is used.
         this.InitializeComponent();
      }

      /// <summary>
      /// Source property
      /// </summary>
      public static readonly System.Windows.DependencyProperty SourceProperty =
          System.Windows.DependencyProperty.Register(
          "Source", typeof(IEnumerable), typeof(DoubleClickOverlapPopup),
          new System.Windows.UIPropertyMetadata(null));

      /// <summary>
      /// Source property
      /// </summary>
      public IEnumerable Source
      {
         // The cast holds because Source is registered as IEnumerable with a null default, so an
         // unset Source simply returns null.
         get { return (IEnumerable)this.GetValue(DoubleClickOverlapPopup.SourceProperty); }
         set { this.SetValue(DoubleClickOverlapPopup.SourceProperty, value); }
      }

      /// <summary>
      /// IsOpen property
      /// </summary>
      public static readonly System.Windows.DependencyProperty IsOpenProperty =
          System.Windows.DependencyProperty.Register(
          "IsOpen", typeof(bool), typeof(DoubleClickOverlapPopup),
          new System.Windows.UIPropertyMetadata(false));

      /// <summary>
      /// IsOpen property
      /// </summary>
      public bool IsOpen
      {
         // The registered default is false, so the popup starts closed until IsOpen is set.
         get { return (bool)this.GetValue(DoubleClickOverlapPopup.IsOpenProperty); }
         set { this.SetValue(DoubleClickOverlapPopup.IsOpenProperty, value); }
      }

      private void OverlapSelectionPopup_MouseWheel(object sender, MouseWheelEventArgs e)
      {
         // Any wheel movement closes the popup, whatever its direction or amount.
         this.IsOpen = false;
      }

      private void CancelButton_Click(object sender, RoutedEventArgs e)
      {
         // Cancel only closes the popup and leaves Source unchanged.
         this.IsOpen = false;
      }
   }
}
