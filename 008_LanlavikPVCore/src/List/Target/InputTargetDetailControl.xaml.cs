/*
 * Code-behind for a XAML-defined UIControl whose constructor only loads its markup.
 */
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Lanlavik.PV.Core.List.Target
{
	/// <summary>
	/// Interaction logic for InputTargetDetailControl.xaml
	/// </summary>
	public partial class InputTargetDetailControl : UIControl
	{
		public InputTargetDetailControl()
		{
			// Builds the XAML-declared elements, so named elements are null until this call
			// returns.
			InitializeComponent();
		}
	}
}
