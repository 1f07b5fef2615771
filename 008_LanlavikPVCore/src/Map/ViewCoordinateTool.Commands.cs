/*
 * Two ICommand wrappers tie copy and paste actions to a ViewCoordinateTool. The copy command
 * listens to the tool's PropertyChanged to follow its current ToolPoint. It raises
 * CanExecuteChanged again when that point is replaced or its IsValid flag changes, so copying is
 * enabled only while a valid point exists. The paste command is always enabled and leaves the
 * clipboard checks to Paste.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using Lanlavik.IC.Core.Tools.Creation;

namespace Lanlavik.PV.Core.Map
{
    #region Commandes

    public class ViewCoordinateCopyCommand : ICommand
    {
        private readonly ViewCoordinateTool _owner;
        /// <summary>
        /// The ToolPoint this command is currently subscribed to, kept so its handler can be
        /// detached when the owner swaps tools.
        /// </summary>
        private ToolPoint _tool;

        public ViewCoordinateCopyCommand(ViewCoordinateTool owner)
        {
            _owner = owner;
            _owner.PropertyChanged += Owner_PropertyChanged;
            OnCanExecuteChanged();
        }

        private void Owner_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ViewCoordinateTool.Tool))
            {
                // Detaching from the previous point first stops a discarded ToolPoint from still
                // raising CanExecuteChanged.
                if (_tool != null)
                {
                    _tool.PropertyChanged -= Tool_PropertyChanged;
                }

                // Tool is null after the owner stops, so nothing is subscribed then and CanExecute
                // becomes false.
                _tool = _owner.Tool;

                if (_tool != null)
                {
                    _tool.PropertyChanged += Tool_PropertyChanged;
                }

                OnCanExecuteChanged();
            }
        }

        private void Tool_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ToolPoint.IsValid))
            {
                OnCanExecuteChanged();
            }
        }


        #region ICommand

        public event EventHandler CanExecuteChanged;

        private void OnCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
            {
                CanExecuteChanged(this, EventArgs.Empty);
            }
        }

        public bool CanExecute(object parameter)
        {
            // Reads the owner's Tool directly rather than _tool, so the result is right even
            // before any Tool change has been seen.
            return _owner.Tool != null && _owner.Tool.IsValid;
        }

        public void Execute(object parameter)
        {
            _owner.Copy();
        }

        #endregion ICommand
    }

    public class ViewCoordinatePasteCommand : ICommand
    {
        private readonly ViewCoordinateTool _owner;

        public ViewCoordinatePasteCommand(ViewCoordinateTool owner)
        {
            _owner = owner;
            OnCanExecuteChanged();
        }


        #region ICommand

        public event EventHandler CanExecuteChanged;

        private void OnCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
            {
                CanExecuteChanged(this, EventArgs.Empty);
            }
        }

        public bool CanExecute(object parameter)
        {
            // Dans tous les cas, on a le bouton «coller» qui est activé, mais il faut faire des vérifications
            // complémentaires pour valider que le contenu du clipboard est dans un format qui convient.
            return true;
        }

        /// <summary>
        /// Paste returns without effect when the clipboard holds no text or no coordinates it can
        /// parse.
        /// </summary>
        public void Execute(object parameter)
        {
            _owner.Paste();
        }

        #endregion ICommand
    }

    #endregion Commandes
}
