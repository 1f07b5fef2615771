/*
 * Code-behind for a brush pattern lookup that runs in multiple-selection mode. Clicking the
 * no-fill entry writes the no-brush id straight to the module and closes the lookup. Clicking an
 * item's panel marks that item selected, commits the selection and closes the lookup. List
 * selection changes only sync the items' IsSelected flags and commit, so the lookup stays open.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;
using Lanlavik.PV.Common.Map.Representation;

namespace Lanlavik.PV.Core.Map.Representation.Surface
{
	/// <summary>
	/// Logique d'interaction pour BrushPatternPickerUserControl.xaml
	/// </summary>
	internal partial class BrushPatternPickerUserControl : UILookupContainer
	{
		public BrushPatternPickerUserControl()
		{
			InitializeComponent();
		}

		protected override LookupUIMode Mode
		{
			get { return LookupUIMode.Multiple; }
		}

		public BrushPatternModule Module
		{
			// Because this uses "as", a DataContext of another type gives null, and the handlers
			// then throw when they use Module.
			get { return DataContext as BrushPatternModule; }
		}

		private void NoFillType_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			// This path sets the module value directly and does not go through the lookup's
			// commit.
			Module.SelectedPattern = PV.Common.Map.Representation.BrushPattern.IdNoBrush;
			Lookup.CloseLookupCommand.Execute(this);
		}

		private void StackPanel_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			((sender as StackPanel).DataContext as EntityViewBase<ValueEntity<Guid>>).IsSelected = true;
			// The item is flagged before the commit, and the lookup is closed only after the
			// commit.
			Lookup.CommitSelectionCommand.Execute(this);
			Lookup.CloseLookupCommand.Execute(this);
			// Marking the preview event handled stops the click from reaching the list box's own
			// mouse handling.
			e.Handled = true;
			// This asks commands to re-evaluate CanExecute now that the selection and lookup state
			// have changed.
			CommandManager.InvalidateRequerySuggested();
		}

		private void ListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			// Workaround : Ignore empty selection when Ctrl key is pressed : allows to deselect from list
			if (e.AddedItems.Count == 0 && e.RemovedItems.Count > 0)
				return;

			// These casts throw if any added or removed item is not an
			// EntityViewBase<ValueEntity<Guid>>.
			foreach (EntityViewBase<ValueEntity<Guid>> viewItem in e.AddedItems)
				viewItem.IsSelected = true;
			foreach (EntityViewBase<ValueEntity<Guid>> viewItem in e.RemovedItems)
				viewItem.IsSelected = false;

			// This commits without closing, so several patterns can be toggled in one session.
			Lookup.CommitSelectionCommand.Execute(this);
		}

	}
}
