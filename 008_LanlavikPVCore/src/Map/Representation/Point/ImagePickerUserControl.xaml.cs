/*
 * Turns a click or a list selection into a committed lookup selection, and offers an image library
 * dialog for choosing an image that is not in the list. Selection state is kept on each
 * EntityViewBase item's IsSelected flag. The handlers set that flag and then run the Lookup's
 * CommitSelectionCommand.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.UIEntityForm;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Map.Representation.Point {
    /// <summary>
    /// Interaction logic for ImagePickerUserControl.xaml
    /// </summary>
    public partial class ImagePickerUserControl : UILookupContainer {
        public ImagePickerUserControl() {
            InitializeComponent();
        }

        protected override LookupUIMode Mode {
            get { return LookupUIMode.CodeViewAndValueViewValidation; }
        }

        /// <summary>
        /// Pressing the mouse on an item's panel selects that item, commits it and closes the
        /// lookup. The event is marked handled so the ListBox does not process the same press
        /// again.
        /// </summary>
        private void StackPanel_PreviewMouseDown(object sender, MouseButtonEventArgs e) {
            EntityViewBase<ValueEntity<Guid>> IE = ((sender as StackPanel).DataContext as EntityViewBase<ValueEntity<Guid>>);
            IE.IsSelected = true;
            Lookup.CommitSelectionCommand.Execute(this);
            Lookup.CloseLookupCommand.Execute(this);
            e.Handled = true;
            // Tells WPF to query CanExecute again for its commands, because the selection changed
            // outside normal command routing.
            CommandManager.InvalidateRequerySuggested();
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // A change that only removes items, such as clearing the list, returns without
            // changing any flags or committing.
            if ((e.AddedItems.Count == 0) && (e.RemovedItems.Count > 0)) {
                return;
            }
            foreach (EntityViewBase<ValueEntity<Guid>> item in e.AddedItems) {
                item.IsSelected = true;
            }
            foreach (EntityViewBase<ValueEntity<Guid>> item in e.RemovedItems) {
                item.IsSelected = false;
            }
            Lookup.CommitSelectionCommand.Execute(this);
        }

        public ImageValueLookupModule Module {
            get { return DataContext as ImageValueLookupModule; }
        }

        private void OtherImage_PreviewMouseDown(object sender, MouseButtonEventArgs e) {
            ChooseOtherImage();
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Opens the library limited to the Aspect and Map concepts, with the module's current
        /// image preselected. On OK, the chosen Id becomes CustomImage. If KeyToView finds a listed
        /// item with that key, that item is selected and committed.
        /// </summary>
        private void ChooseOtherImage() {
            ImageValueLookupModule module = Module;
            ImageLibraryForm imgLibForm = new ImageLibraryForm(new List<Concept>() { Concept.Aspect, Concept.Map });
            imgLibForm.SelectedImage(Guid.Empty, module.SelectedImage);
            if (imgLibForm.ShowDialog() == DialogResult.OK) {
                module.CustomImage = imgLibForm.CurrentImage.Id;
                EntityViewBase<ValueEntity<Guid>> match = module.KeyToView(imgLibForm.CurrentImage.Id);
                if (match != null) {
                    SetSelectedFromView(match);
                }
            }
        }
        private void SetSelectedFromView(EntityViewBase<ValueEntity<Guid>> view) {
            view.IsSelected = true;
            // The command parameter is this control when it has command bindings, and the Lookup
            // object otherwise.
            Lookup.CommitSelectionCommand.Execute(CommandBindings.Count > 0 ? (object)this : Lookup);

        }
    }
}
