using Lanlavik.PV.Core.Migration.WizardCustomerMigration;
using Lanlavik.Runtime.InteropServices;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Microsoft.Windows.Controls;
using System.Windows.Input;

namespace Lanlavik.PV.Core.Migration.Control
{
    /// <summary>
    /// Logique d'interaction pour FoldersChoiceControl.xaml
    /// </summary>
    public partial class FoldersChoiceControl
    {
        #region Fields

        /// <summary>Indique s'il faut ajouter la ligne dans la liste des éléments sélectionnés du DataGrid.</summary>
        private bool _canSelected;

        #endregion

        #region Constructors

        public FoldersChoiceControl()
        {
            InitializeComponent();
            Loaded += FrameworkElement_Loaded;
            xFoldersArray.SelectionChanged += XFoldersArray_SelectionChanged;
            xFoldersArray.KeyDown += XFoldersArray_KeyDown;
            xFoldersArray.KeyUp += XFoldersArray_KeyUp;
        }

        #endregion

        #region Events

        /// <summary>Vérifie quelle touche du clavier a été relachée.</summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void XFoldersArray_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LeftCtrl || e.Key == Key.LeftShift || e.Key == Key.RightCtrl || e.Key == Key.RightShift)
            {
                // Releasing either key turns ticking off again.
                _canSelected = false;
            }
        }

        /// <summary>Vérifie quelle touche du clavier a été appuyée.</summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void XFoldersArray_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LeftCtrl || e.Key == Key.LeftShift || e.Key == Key.RightCtrl || e.Key == Key.RightShift)
            {
                // Either Ctrl or Shift turns on ticking by selection, for range and multi-row
                // picks alike.
                _canSelected = true;
            }
        }

        /// <summary>Coche chaque dossier sélectionné.</summary>
        /// <param name="sender">L'objet</param>
        /// <param name="e">L'élément</param>
        private void XFoldersArray_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Rows selected or deselected while Ctrl or Shift is held are ticked or unticked; a
            // plain click only moves the selection and leaves the checkboxes as they are.
            if (_canSelected)
            {
                foreach (FolderView itemAdded in e.AddedItems)
                {
                    // The tick is set inside an edit so the change goes through the view's edit
                    // cycle rather than as a bare property write.
                    itemAdded.BeginEdit();
                    itemAdded.IsSelectedToMigrate = true;
                    itemAdded.EndEdit();
                }
                // Rows leaving the selection are unticked, so Ctrl-clicking a selected row also
                // clears its tick.
                foreach (FolderView itemDeleted in e.RemovedItems)
                {
                    itemDeleted.BeginEdit();
                    itemDeleted.IsSelectedToMigrate = false;
                    itemDeleted.EndEdit();
                }
            }
        }

        /// <summary>Donne le focus sur le DataGrid lors du chargement du control.</summary>
        /// <param name="sender">L'objet</param>
        /// <param name="e">Les paramètres de l'évènement</param>
        private void FrameworkElement_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Focus is set both now and after a delay, so the grid still gets it if the immediate
            // call is too early.
            FocusHelper.DelayedFocus(xFoldersArray);
            xFoldersArray.Focus();
            // The handler is removed so focus is only forced on the first load.
            Loaded -= FrameworkElement_Loaded;
        }

        /// <summary>
        /// Affiche le popup si le dossier est marqué comme indisponible pour la migration.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Row_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // The popup is closed first so it reopens at the new mouse position, since it is
            // placed at the mouse point.
            xPopup.IsOpen = false;
            // Each row's item is taken to be a FolderView, as the grid is bound to Folders.
            FolderView folderView = (e.OriginalSource as DataGridRow).Item as FolderView;
            if (!folderView.IsAvailableToMigrate)
            {
                txtBox.Text = folderView.ErrorMessage;
                xPopup.IsOpen = true;
            }
        }

        /// <summary>
        /// Cache le popup lorsque l'on passe la souris sur une autre ligne.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Row_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            xPopup.IsOpen = false;
        }
        #endregion
    }
}
