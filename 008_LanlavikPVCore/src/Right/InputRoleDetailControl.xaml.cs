/*
 * Code-behind whose constructor only loads the control's XAML markup.
 */
using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Right
{
  public partial class InputRoleDetailControl : UIControl
  {

    public InputRoleDetailControl()
    {
      // Named XAML elements exist only after this call.
      InitializeComponent();
    }

  }
}
