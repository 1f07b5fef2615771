/*
 * Connects the crop detail control to its module once the control loads. When the right check for
 * code "13" is not none, the refresh-last-save button is removed from both navigators. After that,
 * every Add on the module's current items switches the tab control to the description tab.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Core.List.Crop.InputCrop;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.UIEntityForm;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.List.Crop
{
	public partial class InputCropDetailControl : UIControl
	{
		public InputCropDetailControl()
		{
			this.InitializeComponent();
			base.Loaded += this.InputCropDetailControl_Loaded;
		}

		private void InputCropDetailControl_Loaded(object sender, RoutedEventArgs e)
		{
			if (!FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "13"))
			{
				this.xVarietyNavigator.Buttons &= ~NavigatorButtons.RefreshLastSave;
				this.xGrowthStageNavigator.Buttons &= ~NavigatorButtons.RefreshLastSave;
			}
			// Loaded is unsubscribed only after the collection hook succeeds, so the handler runs
			// again on later loads until Module and CurrentItems are set.
			if (this.Module != null && this.Module.CurrentItems != null)
			{
				this.Module.CurrentItems.CollectionChanged += this.CurrentItems_CollectionChanged;
				base.Loaded -= this.InputCropDetailControl_Loaded;
			}
		}

		private void CurrentItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Only additions switch the tab; removals, replacements and resets leave the selected
			// tab as it is.
			if (e.Action == NotifyCollectionChangedAction.Add)
			{
				this.xCropDetailExtendedTabControl.SelectedItem = this.xCropDescriptionTabItem;
			}
		}

		public InputCropModule Module { get; set; }
	}
}
