/*
 * Code-behind for the surface aspect panel: the minus and plus buttons change the integer line
 * width of the module's current item by one, and each opens an edit on the surface aspect before
 * the change.
 */
using Lanlavik.PV.Common.Map;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using System.Windows;
using Lanlavik.PV.Core.Map.Representation.ConfigAspect;

namespace Lanlavik.PV.Core.Map.Representation.Surface
{
	/// <summary>
	/// Logique d'interaction pour AspectSurfaceParameterControl.xaml
	/// </summary>
	public partial class AspectSurfaceParameterControl : UIControl
	{
		public AspectSurfaceParameterControl()
		{
			InitializeComponent();
		}

		public ConfigAspectModule Module
		{
			// This is a direct cast, so a DataContext of any other type throws here.
			get { return (ConfigAspectModule)DataContext; }
		}

		private void MinusButton_Click(object sender, RoutedEventArgs e)
		{
			Module.CurrentItem.AspectSurface.BeginEdit();
			Module.CurrentItem.AspectSurface.LineWidth = Module.CurrentItem.AspectSurface.LineWidth - 1;
		}

		private void PlusButton_Click(object sender, RoutedEventArgs e)
		{
			Module.CurrentItem.AspectSurface.BeginEdit();
			// For example, a width of 2 becomes 3.
			Module.CurrentItem.AspectSurface.LineWidth = Module.CurrentItem.AspectSurface.LineWidth + 1;
		}
	}
}
