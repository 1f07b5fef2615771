// Stand-in for the maker's framework class Lanlavik.Windows.Controls.ExtendedButton (assembly IW.Windows): the framework's
// button: of a standard kind, or custom (its icon given), or one that, before running, moves the focus off the control
// being edited so that its value is committed first.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Lanlavik.Windows.Controls
{
    public class ExtendedButton : Button
    {
        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register("Icon", typeof(ImageSource), typeof(ExtendedButton),
                new FrameworkPropertyMetadata(null, (d, e) => ((ExtendedButton)d).OnIconChanged((ImageSource)e.NewValue)));

        /// <summary>The key of the button's text in the application's resources (the framework translates it).</summary>
        public string TranslatedContent { get; set; }

        /// <summary>The key of the button's tool tip in the application's resources.</summary>
        public string TranslatedToolTip { get; set; }

        /// <summary>The kind of button.</summary>
        public ExtendedButtonType Type { get; set; }

        /// <summary>The icon the button shows (a custom button's content).</summary>
        public ImageSource Icon
        {
            get { return (ImageSource)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public static readonly DependencyProperty otherClipboardActionProperty =
            DependencyProperty.Register("otherClipboardAction", typeof(object), typeof(ExtendedButton), new PropertyMetadata(null));

        /// <summary>Whether the button copies to the clipboard: once clicked it shows <see cref="otherClipboardAction"/>.</summary>
        public bool UseClipboard { get; set; }

        /// <summary>What a clipboard button shows once it has copied (the text telling it is copied).</summary>
        public object otherClipboardAction
        {
            get { return GetValue(otherClipboardActionProperty); }
            set { SetValue(otherClipboardActionProperty, value); }
        }

        /// <summary>Whether the second click of a double click clicks again (true by default).</summary>
        public bool SupportsDoubleClick { get; set; } = true;

        protected override void OnPreviewMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            // The second click of a double click is dropped when the button does not support double clicks.
            if (!SupportsDoubleClick && e.ClickCount > 1)
            {
                e.Handled = true;
                return;
            }
            base.OnPreviewMouseLeftButtonDown(e);
        }

        protected override void OnClick()
        {
            // The focus is taken off the control being edited, whose value is then committed before the click runs.
            if (Type == ExtendedButtonType.PreviewChangeForFocus)
                Focus();
            base.OnClick();
            if (UseClipboard && otherClipboardAction != null)
                Content = otherClipboardAction;
        }

        private void OnIconChanged(ImageSource icon)
        {
            if (Type == ExtendedButtonType.Custom)
                Content = icon == null ? null : new Image { Source = icon };
        }
    }

    /// <summary>The kinds of framework buttons.</summary>
    public enum ExtendedButtonType
    {
        /// <summary>A standard button.</summary>
        Standard = 0,

        /// <summary>A button showing its own icon.</summary>
        Custom = 1,

        /// <summary>A button taking the focus before it runs (the value being edited is committed first).</summary>
        PreviewChangeForFocus = 2
    }
}
