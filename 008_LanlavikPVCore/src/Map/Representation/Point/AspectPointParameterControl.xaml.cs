/*
 * Code-behind for the point aspect panel: the minus and plus buttons change the point size of the
 * module's current item by one, and each opens an edit on the point aspect before the change.
 */
using Lanlavik.PV.Common.Map;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using System.Windows;
using Lanlavik.PV.Core.Map.Representation.ConfigAspect;

namespace Lanlavik.PV.Core.Map.Representation.Point
{
	/// <summary>
	/// Logique d'interaction pour AspectPointParameterControl.xaml
	/// </summary>
	public partial class AspectPointParameterControl : UIControl
	{
		public AspectPointParameterControl()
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
			Module.CurrentItem.AspectPoint.BeginEdit();
			// For example, a size of 4.0 becomes 3.0.
			Module.CurrentItem.AspectPoint.Size = Module.CurrentItem.AspectPoint.Size - 1.0;
		}

		private void PlusButton_Click(object sender, RoutedEventArgs e)
		{
			Module.CurrentItem.AspectPoint.BeginEdit();
			Module.CurrentItem.AspectPoint.Size = Module.CurrentItem.AspectPoint.Size + 1.0;
		}
	}
}
