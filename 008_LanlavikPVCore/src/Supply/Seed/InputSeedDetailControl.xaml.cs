using System.Windows;
using System.Windows.Controls;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Input;

namespace Lanlavik.PV.Core.Supply.Seed
{
	/// <summary>
	/// Logique d'interaction pour InputSeedDetailControl.xaml
	/// </summary>
	public partial class InputSeedDetailControl : Lanlavik.Windows.UIControl
	{
		public InputSeedDetailControl()
		{
			this.InitializeComponent();
			xTabControl.SelectionChanged += new SelectionChangedEventHandler(this.XTabControl_SelectionChanged);
		}

		private void XTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (e.AddedItems.Count == 0)
				return;
			ExtendedTabItem addedItem = e.AddedItems[0] as ExtendedTabItem;
			if (addedItem != null && addedItem.Content == null && addedItem.Name == "xSynthesisTabItem")
				addedItem.Content = new SynthesisControl.SynthesisControl();
		}
	}
}
