// Stand-in for the maker's framework class Lanlavik.Progiciel.Windows.Host.UIContentPresenter: shows forms inside a content presenter
// of a screen (one at a time, the last shown on top) and closes them.
using System.Collections.Generic;
using System.Windows.Controls;
using Lanlavik.Progiciel.Windows;

namespace Lanlavik.Progiciel.Windows.Host
{
    public class UIContentPresenter
    {
        private readonly ContentPresenter _presenter;
        private readonly List<UIForm> _forms = new List<UIForm>();

        public UIContentPresenter(ContentPresenter presenter)
        {
            _presenter = presenter;
        }

        /// <summary>Shows the form in the presenter.</summary>
        public void Show(UIForm form)
        {
            _forms.Remove(form);
            _forms.Add(form);
            form.Presenter = this;
            _presenter.Content = form;
            form.RaiseActivated();
        }

        /// <summary>Closes the form (when it agrees to close) and shows the one shown before it.</summary>
        public bool Close(UIForm form)
        {
            if (!form.RaiseClosing())
                return false;
            _forms.Remove(form);
            form.Presenter = null;
            _presenter.Content = _forms.Count > 0 ? _forms[_forms.Count - 1] : null;
            form.RaiseClosed();
            return true;
        }

        /// <summary>Closes every form shown, the last first; false when one of them refuses to close (it stays shown,
        /// with the forms shown before it).</summary>
        public bool CloseAll()
        {
            for (int i = _forms.Count - 1; i >= 0; i--)
            {
                if (!Close(_forms[i]))
                    return false;
            }
            return true;
        }
    }
}
