/*
 * Code-behind for a XAML-defined control; construction only loads its markup-declared layout.
 */
using System.Windows;
using System.Windows.Controls;
using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Third
{
	public partial class HomonymUsersControl : UIControl
	{
		public HomonymUsersControl()
		{
			this.InitializeComponent();
		}
	}
}
