using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Markup;
using Lanlavik.ApplicationResources;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.PV.Core.UIManager;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Map.Spreading
{
	public partial class InputExcludedAreaDetailControl : UIControl
	{
		public InputExcludedAreaDetailControl()
		{
			InitializeComponent();
			base.DataContextChanged += InputExcludedAreaDetailControl_DataContextChanged;
		}

		private void InputExcludedAreaDetailControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Any other data context leaves the header as it was.
			if (base.DataContext == null || !(base.DataContext is ExcludedAreaUiView))
			{
				return;
			}
			IMapModule module = (IMapModule)((ExcludedAreaUiView)base.DataContext).Module;
			// The header is set here rather than in XAML because its text carries the module's
			// distance unit symbol, which is only known once an ExcludedAreaUiView is the data
			// context.
			xDistanceColumn.Header = ApplicationResources.Instance.GetString("Core.Map.Spreading.ExcludedArea.Distance", ((IDistanceProvider)module).DistanceLookupUnit.Symbol);
		}
	}
}
