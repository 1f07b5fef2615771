using System;
using System.Windows;
using Lanlavik.Progiciel.Windows;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Host;

namespace Lanlavik.PV.Common
{
    /// <summary>
    /// A module's detail control shown in a dialog (a new item of a lookup, an action to complete...), the module being
    /// its data context for the dialog's life. OK saves the module (its save command), or, when the form only accepts
    /// the item (the caller saving it), ends the module's open edits, validating them: the dialog stays open while that
    /// fails. Cancel drops the open edits unless asked to keep them. Disposing the form lets go of the module and control.
    /// </summary>
    public class UIModalForm : UIForm, IDisposable
    {
        private readonly bool _acceptItem;
        private bool _cancelItem = true;

        public UIModalForm(IUIModule module, FrameworkElement control, string title, bool acceptItem = false, DialogButtonDescription specificButtonDescription = null)
        {
            _acceptItem = acceptItem;
            Module = module;
            InternalModule = module;
            Title = title;
            Content = control;
            DataContext = module;
            if (specificButtonDescription != null)
                SpecificButtonDescriptions.Add(specificButtonDescription);
            DialogButtonClick += UIModalForm_DialogButtonClick;
        }

        /// <summary>The module whose control the form shows.</summary>
        public IUIModule Module { get; private set; }

        /// <summary>
        /// Shows the dialog (OK and Cancel) and gives the button it was closed with; <paramref name="cancelItem"/> says
        /// whether a cancel drops the module's open edits.
        /// </summary>
        public new DialogResult ShowDialog(bool cancelItem)
        {
            _cancelItem = cancelItem;
            return ShowDialog(DialogHostButton.OKCancel);
        }

        private void UIModalForm_DialogButtonClick(object sender, DialogHostButtonClickEventArgs e)
        {
            UIModuleManager manager = Module?.Manager;
            if (manager == null)
                return;
            if (e.DialogResult == DialogResult.OK)
            {
                bool done = _acceptItem ? manager.SaveExecutedDefault(this) : manager.Execute(UIModuleManager.SaveCommand, null);
                if (!done)
                    e.DialogResult = DialogResult.None;
            }
            else if (e.DialogResult == DialogResult.Cancel && _cancelItem)
            {
                manager.LoadExecutedDefault(this);
            }
        }

        public void Dispose()
        {
            DialogButtonClick -= UIModalForm_DialogButtonClick;
            DataContext = null;
            Content = null;
            InternalModule = null;
            Module = null;
        }
    }
}
