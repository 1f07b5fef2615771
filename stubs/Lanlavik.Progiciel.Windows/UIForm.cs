// Stand-in for the maker's framework class Lanlavik.Progiciel.Windows.UIForm (assembly IP.Windows): a screen (form) of a
// module, shown by the host: in a content presenter of another screen (UIContentPresenter), or as a dialog in its own
// window (DialogHost) with the host's buttons. Closing may be cancelled; the contextual tabs it brings to the ribbon are
// its ContextualTabs. A form shown with a parameter sets itself up from it (PrepareParamChanged, before it shows) and
// acts on it once its dialog is open (ParamChanged).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Lanlavik.Windows;
using Lanlavik.Progiciel.Windows.Host;
using Lanlavik.Windows.Host;
using Lanlavik.Windows.Input;

namespace Lanlavik.Progiciel.Windows
{
    public class UIForm : Lanlavik.Windows.UIFormBase, IDisposable
    {
        private DialogHost _dialogHost;

        public UIForm()
        {
            // The host's current form is the one the keyboard focus entered last.
            IsKeyboardFocusWithinChanged += (sender, e) =>
            {
                if ((bool)e.NewValue)
                    UIManager.Instance.CurrentForm = this;
            };
        }

        /// <summary>The layout of the form's elements, read, applied and saved.</summary>
        public FormatStateManager FormatStateManager => _formatStateManager ?? (_formatStateManager = new FormatStateManager(this));

        private FormatStateManager _formatStateManager;

        /// <summary>The form's own toolbar actions (buttons, drop-down buttons, groups of actions), shown while it is active.</summary>
        public Collection<FrameworkElement> Actions { get; } = new Collection<FrameworkElement>();

        /// <summary>The ribbon tabs the form shows while it is active.</summary>
        public Collection<ToolBarTabAction> ContextualTabs { get; } = new Collection<ToolBarTabAction>();

        /// <summary>The contextual tab group the form builds (its tabs, groups and actions).</summary>
        public ToolBarContextualTabGroupAction ContextualTabGroupSource { get; set; }

        /// <summary>The contextual tab group the ribbon shows while the form is active.</summary>
        public ToolBarContextualTabGroupAction EffectiveContextualTabGroup { get; set; }

        /// <summary>The group the ribbon is to show: the form's source group (a new one when it has none) with the form's
        /// own contextual tabs after its tabs.</summary>
        protected ToolBarContextualTabGroupAction CreateContextualTabGroupSource()
        {
            ToolBarContextualTabGroupAction group = ContextualTabGroupSource ?? new ToolBarContextualTabGroupAction();
            foreach (ToolBarTabAction tab in ContextualTabs)
            {
                if (!group.Tabs.Contains(tab))
                    group.Tabs.Add(tab);
            }
            return group;
        }

        /// <summary>Gives the form the context menu of its ribbon actions: an entry for each button of the effective group's
        /// tabs, running the button's command.</summary>
        protected void UpdateContextMenuBinding()
        {
            var menu = new ContextMenu();
            if (EffectiveContextualTabGroup != null)
            {
                foreach (ToolBarTabAction tab in EffectiveContextualTabGroup.Tabs)
                    foreach (ToolBarGroupAction group in tab.Groups)
                        foreach (ToolBarButtonAction button in group.Controls.OfType<ToolBarButtonAction>())
                            menu.Items.Add(new MenuItem { Header = button.Header, Command = button.Command, CommandParameter = button.CommandParameter });
            }
            ContextMenu = menu.Items.Count == 0 ? null : menu;
        }

        /// <summary>The way the form shows its data (as text by default); a change asked for is announced first by
        /// <see cref="DisplayDataModeChanging"/>, whose handlers may cancel it (the mode before is then kept).</summary>
        public static readonly DependencyProperty CurrentDisplayDataModeProperty = DependencyProperty.Register(
            nameof(CurrentDisplayDataMode), typeof(DisplayDataMode), typeof(UIForm),
            new FrameworkPropertyMetadata(Lanlavik.Progiciel.Windows.Input.DisplayDataModesAvailables.Text, OnCurrentDisplayDataModeChanged, CoerceCurrentDisplayDataMode));

        public DisplayDataMode CurrentDisplayDataMode
        {
            get => (DisplayDataMode)GetValue(CurrentDisplayDataModeProperty);
            set => SetValue(CurrentDisplayDataModeProperty, value);
        }

        /// <summary>The ways the form may show its data (a form may drop the list: null).</summary>
        public ObservableCollection<DisplayDataMode> AllowedDisplayDataModes { get; set; } = new ObservableCollection<DisplayDataMode> { Lanlavik.Progiciel.Windows.Input.DisplayDataModesAvailables.Text };

        /// <summary>Raised before the display mode changes; setting Cancel keeps the mode before.</summary>
        public event EventHandler<Lanlavik.ValueChangingCancelEventArgs> DisplayDataModeChanging;

        /// <summary>Raised once the display mode has changed, with the mode before and the new one.</summary>
        public event EventHandler<Lanlavik.ValueChangedEventArgs> DisplayDataModeChanged;

        private static void OnCurrentDisplayDataModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var form = (UIForm)d;
            form.DisplayDataModeChanged?.Invoke(form, new Lanlavik.ValueChangedEventArgs(e.OldValue, e.NewValue));
        }

        private static object CoerceCurrentDisplayDataMode(DependencyObject d, object value)
        {
            var form = (UIForm)d;
            object old = form.GetValue(CurrentDisplayDataModeProperty);
            if (Equals(old, value) || form.DisplayDataModeChanging == null)
                return value;
            var changing = new Lanlavik.ValueChangingCancelEventArgs(old, value);
            form.DisplayDataModeChanging(form, changing);
            return changing.Cancel ? old : value;
        }

        /// <summary>The module behind the form.</summary>
        public Lanlavik.Windows.Data.Internal.IUIModule InternalModule { get; set; }

        /// <summary>Whether the host shows the form in a scroll viewer (a form laying out its own scrolling says no).</summary>
        public virtual bool IsScrollableDefault => true;

        public static readonly DependencyProperty UserTitleProperty =
            DependencyProperty.Register("UserTitle", typeof(string), typeof(UIForm), new PropertyMetadata(null));

        public static readonly DependencyProperty UserDescriptionProperty =
            DependencyProperty.Register("UserDescription", typeof(string), typeof(UIForm), new PropertyMetadata(null));

        /// <summary>The key of the form's title in the application's resources, as the page gives it.</summary>
        public string UserTitle
        {
            get { return (string)GetValue(UserTitleProperty); }
            set { SetValue(UserTitleProperty, value); }
        }

        /// <summary>The key of the form's description in the application's resources, as the page gives it.</summary>
        public string UserDescription
        {
            get { return (string)GetValue(UserDescriptionProperty); }
            set { SetValue(UserDescriptionProperty, value); }
        }

        public string Title { get; set; }

        public ImageSource Icon { get; set; }

        /// <summary>The host's buttons the form shows as a dialog when none are asked for.</summary>
        public DialogHostButton DefaultDialogHostButton { get; set; } = DialogHostButton.OKCancel;

        /// <summary>The buttons of its own the form adds to the dialog.</summary>
        public List<DialogButtonDescription> SpecificButtonDescriptions { get; } = new List<DialogButtonDescription>();

        /// <summary>Raised before the form closes; setting Cancel keeps it open.</summary>
        public event CancelEventHandler Closing;

        public event EventHandler Closed;

        /// <summary>Raised when the form becomes the active one (its dialog's window activated, or the form shown in its
        /// presenter).</summary>
        public event EventHandler Activated;

        /// <summary>The parameter the form was last shown with.</summary>
        public object Param { get; private set; }

        /// <summary>Raised when the form is given its parameter, before it shows.</summary>
        public event EventHandler<ParamChangeEventArgs> PrepareParamChanged;

        /// <summary>Raised once the form's dialog is open, with its parameter.</summary>
        public event EventHandler<ParamChangeEventArgs> ParamChanged;

        /// <summary>Raised when a button of the dialog is clicked.</summary>
        public event DialogHostButtonClickEventHandler DialogButtonClick;

        /// <summary>The presenter the form is shown in, if any.</summary>
        internal UIContentPresenter Presenter { get; set; }

        /// <summary>The result the form's dialog is closed (or being closed, in a Closing handler) with; None before the
        /// form was shown as a dialog. Setting it closes the dialog with that result.</summary>
        public DialogResult DialogResult
        {
            get { return _dialogHost?.Result ?? _lastDialogResult; }
            set
            {
                _lastDialogResult = value;
                _dialogHost?.CloseWith(value);
            }
        }

        private DialogResult _lastDialogResult;

        public DialogResult ShowDialog() => ShowDialog(DefaultDialogHostButton);

        /// <summary>Shows the form as a dialog with the default buttons; showInTaskbar gives the dialog a button of its
        /// own in the task bar.</summary>
        public DialogResult ShowDialog(bool showInTaskbar)
        {
            _dialogHost = new DialogHost(this, DefaultDialogHostButton) { ShowInTaskbar = showInTaskbar };
            return ShowHost();
        }

        /// <summary>Shows the form as a dialog with those buttons and gives the result it was closed with.</summary>
        public DialogResult ShowDialog(DialogHostButton buttons)
        {
            _dialogHost = new DialogHost(this, buttons);
            return ShowHost();
        }

        /// <summary>Gives the form its parameter (raises PrepareParamChanged), before it shows.</summary>
        public override void SetParam(object param)
        {
            Param = param;
            PrepareParamChanged?.Invoke(this, new ParamChangeEventArgs(param));
        }

        /// <summary>Shows the form as a dialog with the default buttons, with that parameter.</summary>
        public DialogResult ShowDialog(object param)
        {
            Param = param;
            PrepareParamChanged?.Invoke(this, new ParamChangeEventArgs(param));
            return ShowDialog(DefaultDialogHostButton);
        }

        /// <summary>Shows the form as a dialog with those buttons; showInTaskbar gives the dialog a button of its own in the
        /// task bar.</summary>
        public DialogResult ShowDialog(bool showInTaskbar, DialogHostButton buttons)
        {
            _dialogHost = new DialogHost(this, buttons) { ShowInTaskbar = showInTaskbar };
            return ShowHost();
        }

        /// <summary>Shows the form as a dialog with those buttons, with that parameter; showInTaskbar gives the dialog a
        /// button of its own in the task bar.</summary>
        public DialogResult ShowDialog(bool showInTaskbar, object param, DialogHostButton buttons)
        {
            Param = param;
            PrepareParamChanged?.Invoke(this, new ParamChangeEventArgs(param));
            return ShowDialog(showInTaskbar, buttons);
        }

        /// <summary>Shows the form as a dialog with the default buttons, with that parameter; showInTaskbar gives the
        /// dialog a button of its own in the task bar.</summary>
        public DialogResult ShowDialog(bool showInTaskbar, object param) => ShowDialog(showInTaskbar, param, DefaultDialogHostButton);

        /// <summary>Shows the form in a window of its own, without waiting for it.</summary>
        public void Show()
        {
            _dialogHost = new DialogHost(this, DefaultDialogHostButton);
            _dialogHost.Show();
        }

        /// <summary>Shows the form in a window of its own with that parameter, without waiting for it.</summary>
        public void Show(object param)
        {
            Param = param;
            PrepareParamChanged?.Invoke(this, new ParamChangeEventArgs(param));
            Show();
        }

        /// <summary>Closes the form (when no Closing handler cancels it).</summary>
        public void Close()
        {
            if (_dialogHost != null)
                _dialogHost.Close();
            else if (Presenter != null)
                Presenter.Close(this);
            else if (RaiseClosing())
                RaiseClosed();
        }

        /// <summary>Whether the dialog's button may be clicked (the form's own buttons: true unless overridden).</summary>
        protected virtual bool OnCustomButtonCanExecuteOverride(DialogHostFlags button) => true;

        internal bool CanExecuteButton(DialogHostFlags button) => OnCustomButtonCanExecuteOverride(button);

        internal void RaiseDialogButtonClick(DialogHostButtonClickEventArgs e) => DialogButtonClick?.Invoke(this, e);

        internal bool RaiseClosing()
        {
            var e = new CancelEventArgs();
            OnClosing(e);
            Closing?.Invoke(this, e);
            return !e.Cancel;
        }

        /// <summary>The form is about to close: a form of the product may keep it open (Cancel), before the Closing
        /// handlers are asked.</summary>
        public virtual void OnClosing(CancelEventArgs e)
        {
        }

        internal void RaiseClosed() => Closed?.Invoke(this, EventArgs.Empty);

        internal void RaiseActivated() => Activated?.Invoke(this, EventArgs.Empty);

        /// <summary>Closes the form if it is still shown; the form is not shown again.</summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>Releases what the form holds (a form of the product's releases its own there).</summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && _dialogHost != null)
            {
                _dialogHost.Close();
                _dialogHost = null;
            }
        }

        private DialogResult ShowHost()
        {
            _dialogHost.Loaded += (sender, e) => ParamChanged?.Invoke(this, new ParamChangeEventArgs(Param));
            _dialogHost.ShowDialog();
            DialogResult result = _dialogHost.Result;
            _lastDialogResult = result;
            _dialogHost = null;
            return result;
        }
    }
}
