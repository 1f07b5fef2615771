/*
 * Whenever the data context changes, sets the distance column header to a localized text that
 * includes the distance unit symbol of the bound view's module.
 */
using System.Windows;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Map.Spreading
{
	public partial class InputExcludedSPAreaDetailControl : UIControl
	{
		public InputExcludedSPAreaDetailControl()
		{
			InitializeComponent();
			this.DataContextChanged += InputExcludedSPAreaDetailControl_DataContextChanged;
		}

		private void InputExcludedSPAreaDetailControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// A null data context, or one of any other type, leaves the header as it was.
			if (this.DataContext == null || !(this.DataContext is ExcludedSPAreaUiView))
				return;

			var module = (IMapModule)((ExcludedSPAreaUiView)this.DataContext).Module;

			// The module must implement IDistanceProvider, or this cast throws.
			this.xDistanceColumn.Header = ApplicationResources.Instance.GetString("Core.Map.Spreading.ExcludedSPArea.Distance", ((IDistanceProvider)module).DistanceLookupUnit.Symbol);
		}

	}
}
