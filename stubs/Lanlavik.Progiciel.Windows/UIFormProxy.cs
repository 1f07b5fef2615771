// Stand-in for the maker's framework classes Lanlavik.Windows.UIFormProxy and UIFormProxy<TProxy>: the single entry point of
// a screen (form). Each screen has a proxy of its own (XFormProxy : UIFormProxy<XFormProxy>) that makes the form; the proxy
// keeps the form while it is open (HasInstance, GetInstance) and shows it, in a window of its own or as a dialog with a
// parameter. A form that closes is let go: the next Show makes a new one.
using System;
using Lanlavik.Progiciel.Windows;
using Lanlavik.Windows.Host;

namespace Lanlavik.Windows
{
    public abstract class UIFormProxy
    {
        private UIForm _instance;

        /// <summary>Makes the screen's form.</summary>
        protected abstract UIForm CreateInstance();

        /// <summary>Whether the screen's form is open.</summary>
        public bool HasInstance()
        {
            return _instance != null;
        }

        /// <summary>The screen's form, made when it is not open yet.</summary>
        public object GetInstance()
        {
            return Form;
        }

        /// <summary>Shows the screen's form in a window of its own, without waiting for it.</summary>
        public void Show()
        {
            Form.Show();
        }

        /// <summary>Shows the screen's form in a window of its own with that parameter, without waiting for it.</summary>
        public void Show(object param)
        {
            Form.Show(param);
        }

        /// <summary>Shows the screen's form as a dialog and gives the result it was closed with.</summary>
        public DialogResult ShowDialog()
        {
            return Form.ShowDialog();
        }

        /// <summary>Shows the screen's form as a dialog with that parameter and gives the result it was closed with.</summary>
        public DialogResult ShowDialog(object param)
        {
            return Form.ShowDialog(param);
        }

        /// <summary>Shows the screen's form as a dialog with those buttons and gives the result it was closed with.</summary>
        public DialogResult ShowDialog(DialogHostButton buttons)
        {
            return Form.ShowDialog(buttons);
        }

        /// <summary>Shows the screen's form as a dialog with that parameter (showInTaskbar: with a button of its own in the
        /// task bar) and gives the result it was closed with.</summary>
        public DialogResult ShowDialog(bool showInTaskbar, object param)
        {
            return Form.ShowDialog(showInTaskbar, param);
        }

        /// <summary>The same, with those buttons.</summary>
        public DialogResult ShowDialog(bool showInTaskbar, object param, DialogHostButton buttons)
        {
            return Form.ShowDialog(showInTaskbar, param, buttons);
        }

        private UIForm Form
        {
            get
            {
                if (_instance == null)
                {
                    UIForm form = CreateInstance() ?? throw new InvalidOperationException(GetType().Name + " made no form.");
                    form.Closed += (sender, e) =>
                    {
                        if (ReferenceEquals(_instance, sender))
                            _instance = null;
                    };
                    _instance = form;
                }
                return _instance;
            }
        }
    }

    public abstract class UIFormProxy<TProxy> : UIFormProxy where TProxy : UIFormProxy<TProxy>, new()
    {
        private static TProxy _instance;

        /// <summary>The proxy of the screen (one for the application).</summary>
        public static TProxy Instance
        {
            get { return _instance ?? (_instance = new TProxy()); }
        }
    }
}
