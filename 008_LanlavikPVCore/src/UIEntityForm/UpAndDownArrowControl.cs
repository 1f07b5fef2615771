using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using Lanlavik.Progiciel.Windows;
using Lanlavik.PV.Common.UIEntityForm;

using Lanlavik.Windows.Controls;

using Lanlavik.Windows.Input;
using Lanlavik.Windows.Data;
using Lanlavik.Data;

using Application = Lanlavik.Progiciel.Windows.Application;

namespace Lanlavik.PV.Core.UIEntityForm
{
    /// <summary>
    /// Contrôle permert d'associer à une datagrid des boutons pour monter et descendre le particpant sélectionné.
    /// </summary>
    public class UpAndDownArrowControl: ContentControl
    {
        #region Attributs privés
        /// <summary>
        /// Commande pour Arrow Down.
        /// </summary>
        private DelegateCommand _buttonDownCommand;
        /// <summary>
        /// Commande pour Arrow Up
        /// </summary>
        private DelegateCommand _buttonUpCommand;
        /// <summary>
        /// Module pour lancer les actions en modification
        /// </summary>
        private IUpAndDownArrowModule _module;
        /// <summary>
        /// Button Up.
        /// </summary>
        private readonly ExtendedButton _upButton;
        /// <summary>
        /// Button Down.
        /// </summary>
        private readonly ExtendedButton _downButton;
        #endregion
        
        #region Propriétés

        /// <summary>
        /// Commande pour Arrow Down
        /// </summary>
        public DelegateCommand ButtonDownCommand
        {
            get
            {
                if (_buttonDownCommand == null)
                {
                    _buttonDownCommand = new DelegateCommand("ButtonDownCommand", typeof(UpAndDownArrowControl), ButtonDownCommand_Execute, ButtonDownCommand_CanExecute);
                }
                return _buttonDownCommand;
            }
        }

        /// <summary>
        /// Méthode permettant de savoir si la commande ButtonDownCommand est exécutable.
        /// </summary>
        /// <param name="parameter">Liste des groupes de participants</param>
        /// <returns>'true' si la commande est exécutable, 'false' sinon</returns>
        private bool ButtonDownCommand_CanExecute(object parameter)
        {
            // The parameter is the grid bound as CommandParameter in Initialize; the cast throws
            // if another type is passed, so the null check below only covers a missing parameter.
            ExtendedDataGrid dataGrid = (ExtendedDataGrid)parameter;
            // SourceCollection is read before the null check on the grid, so a null parameter
            // fails here rather than returning false.
            IList list = (IList)dataGrid.Items.SourceCollection;
            if ((dataGrid != null) && (list != null) && (dataGrid.SelectedItem != null)
                && (dataGrid.SelectedItem is IEditableAdapter))
            {
                // The entity must implement IUpAndDownArrowItem; otherwise the cast yields null
                // and IsMovable throws.
                IUpAndDownArrowItem upAndDownArrowItemAdapter = ((IEditableAdapter)dataGrid.SelectedItem).Entity as IUpAndDownArrowItem;
                // The last visible row, or a row followed only by the new-item row, cannot move down:
                // with 4 items, index 3 is refused and index 2 may swap with 3.
                return (dataGrid.SelectedIndex < (dataGrid.Items.Count - 1))
                    && (dataGrid.Items[dataGrid.SelectedIndex + 1] is IEditableAdapter)
                    && upAndDownArrowItemAdapter.IsMovable;
            }
            return false;
        }

        /// <summary>
        /// Méthode permettant de dérouler la commande ButtonDownCommmand.
        /// </summary>
        /// <param name="parameter">Liste des groupes de participants</param>
        private void ButtonDownCommand_Execute(object parameter)
        {
            // CanExecute has already checked that a row is selected and not last, so oldIndex + 1
            // stays inside the grid.
            ExtendedDataGrid dataGrid = parameter as ExtendedDataGrid;
            int oldIndex = dataGrid.SelectedIndex;
            MoveTo(dataGrid, oldIndex, oldIndex + 1);
        }

        /// <summary>
        /// Commande pour Arrow Up.
        /// </summary>
        public DelegateCommand ButtonUpCommand
        {
            get
            {
                if (_buttonUpCommand == null)
                {
                    _buttonUpCommand = new DelegateCommand("ButtonUpCommand", typeof(UpAndDownArrowControl), ButtonUpCommand_Execute, ButtonUpCommand_CanExecute);
                }
                return _buttonUpCommand;
            }
        }

        /// <summary>
        /// Méthode permettant de savoir si la commande ButtonUpCommand est exécutable.
        /// </summary>
        /// <param name="parameter">Liste des groupes de participants</param>
        /// <returns>'true' si la commande est exécutable, 'false' sinon</returns>
        private bool ButtonUpCommand_CanExecute(object parameter)
        {
            ExtendedDataGrid dataGrid = (ExtendedDataGrid)parameter;
            if ((dataGrid != null) && (dataGrid.Items != null) && (dataGrid.SelectedItem != null)
                && (dataGrid.SelectedItem is IEditableAdapter))
            {
                IUpAndDownArrowItem upAndDownArrowItemAdapter = ((IEditableAdapter)dataGrid.SelectedItem).Entity as IUpAndDownArrowItem;
                // The first row cannot move up; IsMovable lets an entity refuse any move even when
                // its position allows it.
                return (dataGrid.SelectedIndex > 0) && upAndDownArrowItemAdapter.IsMovable;
            }
            return false;
        }

        /// <summary>
        /// Méthode permettant de dérouler la commande ButtonUpCommmand.
        /// </summary>
        /// <param name="parameter">Liste des groupes de participants</param>
        private void ButtonUpCommand_Execute(object parameter)
        {
            // CanExecute guarantees SelectedIndex > 0, so oldIndex - 1 is at least zero.
            ExtendedDataGrid dataGrid = parameter as ExtendedDataGrid;
            int oldIndex = dataGrid.SelectedIndex;
            MoveTo(dataGrid, oldIndex, oldIndex - 1);
        }

        #endregion
        
        #region Constructeur

        /// <summary>
        /// Constructeur par défaut
        /// </summary>
        public UpAndDownArrowControl()
        {
            StackPanel stackPanel = new StackPanel();
            stackPanel.VerticalAlignment = VerticalAlignment.Center;
            _upButton = new ExtendedButton();
            _upButton.Icon = (System.Windows.Media.ImageSource)Application.Current.FindResource("IconeFlecheHaut");
            _downButton = new ExtendedButton();
            _downButton.Margin = new Thickness(0, 5, 0, 0);
            _downButton.Icon = (System.Windows.Media.ImageSource)Application.Current.FindResource("IconeFlecheBas");
            stackPanel.Children.Add(_upButton);
            stackPanel.Children.Add(_downButton);
            Content = stackPanel;
        }

        #endregion
        
        #region Méthodes publiques

        /// <summary>
        /// Méthode permettant d'initialiser les boutons
        /// </summary>
        /// <param name="dataGrid">DataGrid à vérifier</param>
        /// <param name="module">module pour lancer les actions en modification</param>
        public void Initialize(Selector dataGrid, IUpAndDownArrowModule module)
        {
            // Only the first module is kept; later calls rebind the buttons to a new grid but keep
            // the original module.
            if (_module == null)
            {
                _module = module;
            }

            if (_upButton != null)
            {
                _upButton.CommandParameter = dataGrid;
                _upButton.Command = ButtonUpCommand;
            }

            if (_downButton != null)
            {
                _downButton.CommandParameter = dataGrid;
                _downButton.Command = ButtonDownCommand;
            }
            // Each call adds another handler, so calling Initialize twice on the same grid
            // refreshes the commands twice per selection change.
            dataGrid.SelectionChanged += DataGrid_SelectionChanged;
        }

        #endregion

        #region Méthode privée

        /// <summary>
        /// Méthode permettant de rafraichir les commandes de dégroupagye lorsque la datagrid change de selection
        /// </summary>
        /// <param name="sender"> Objet envoyeur </param>
        /// <param name="e"> Arguments provenant de l'evennement </param>
        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Command availability depends on the selected index, so both buttons must be
            // re-evaluated on every selection change.
            ButtonUpCommand.Refresh();
            ButtonDownCommand.Refresh();
        }

        /// <summary>
        /// Méthode permettant de modifier l'ordre des group ou participant dans une datagrid
        /// </summary>
        /// <param name="dataGrid">Datagrid des groupes ou participants </param>
        /// <param name="oldIndex">Index de l'item selectionner dans la datagrid</param>
        /// <param name="newIndex">Nouvel index choisi de l'item selectionner dans la datagrid</param>
        private void MoveTo(ExtendedDataGrid dataGrid, int oldIndex, int newIndex)
        {
            // Nothing is reordered while the module reports invalid data, so a pending invalid
            // edit is never saved along with the new order.
            if (!_module.Validate())
            {
                return;
            }
            IOwnedEditableObjectBase ownedEditableObject = _module as IOwnedEditableObjectBase;
            if ((ownedEditableObject != null) && (ownedEditableObject.EditState != EditState.Default))
            {
                // A row still being edited is committed before the orders are swapped, so the
                // saved entities carry the finished edit.
                ownedEditableObject.EndEdit();
            }
            int nbItems = dataGrid.Items.Count;
            // A trailing item that is not an IEditableAdapter (such as the grid's new-item row) is
            // left out of the count so it is never swapped.
            if (nbItems > 0 && !(dataGrid.Items[nbItems - 1] is IEditableAdapter))
            {
                nbItems--;
            }
            // A selection on that trailing row, or beyond, leaves the order unchanged.
            if (oldIndex >= nbItems)
            {
                return;
            }
            IListView listView = dataGrid.ItemsSource as IListView;
            IUpAndDownArrowItem movableParticipantEntity = ((IEditableAdapter)dataGrid.Items[oldIndex]).Entity as IUpAndDownArrowItem;
            IUpAndDownArrowItem replacedParticipantEntity = ((IEditableAdapter)dataGrid.Items[newIndex]).Entity as IUpAndDownArrowItem;
            //Echange de l'ordre des groups ou participant
            int temp = movableParticipantEntity.Order;
            movableParticipantEntity.Order = replacedParticipantEntity.Order;
            replacedParticipantEntity.Order = temp;
            // Both entities are saved together so the stored order never holds the same value
            // twice.
            _module.Save(movableParticipantEntity, replacedParticipantEntity);
            // Re-trie de la liste avec l'ordre associé
            SortDescription sortDescription = new SortDescription("Order", System.ComponentModel.ListSortDirection.Ascending);
            // The sort on Order is added only once; repeated moves would otherwise stack duplicate
            // sort descriptions.
            if (!listView.SortDescriptions.Contains(sortDescription))
            {
                listView.SortDescriptions.Add(sortDescription);
            }
            // The refresh after sorting moves the rows to match the swapped Order values.
            _module.Refresh();
        }

        #endregion

    }     
}
