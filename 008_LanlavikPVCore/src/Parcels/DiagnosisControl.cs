/*
 * Lays out an icon, a bold category, a message and a close button in one horizontal row, built in
 * code rather than from a template. Each dependency property's change callback writes its new
 * value straight into the matching child, so no bindings are involved. The children therefore show
 * whatever was last set on the control, and the close button runs whatever command was last
 * assigned.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Lanlavik.PV.Core.Parcels
{
    /// <summary>
    /// The diagnosis band of a screen's navigator: the icon of the diagnosis' state, its category and message, and a
    /// button closing it.
    /// </summary>
    public class DiagnosisControl : ContentControl
    {
        /// <summary>
        /// The callback is the only thing that hands the command to the button. WPF raises no
        /// change for a value equal to the current one, so the button has no command until a
        /// non-null one is set.
        /// </summary>
        public static readonly DependencyProperty CloseCommandProperty =
            DependencyProperty.Register(nameof(CloseCommand), typeof(ICommand), typeof(DiagnosisControl), new PropertyMetadata(null, (d, e) => ((DiagnosisControl)d)._closeButton.Command = (ICommand)e.NewValue));

        /// <summary>
        /// Any change of key re-resolves the image through UpdateIcon rather than storing the key
        /// anywhere else.
        /// </summary>
        public static readonly DependencyProperty IconResourceIdProperty =
            DependencyProperty.Register(nameof(IconResourceId), typeof(string), typeof(DiagnosisControl), new PropertyMetadata(null, (d, e) => ((DiagnosisControl)d).UpdateIcon()));

        /// <summary>
        /// Category and Message are copied as text on change; a null value leaves the TextBlock
        /// showing nothing.
        /// </summary>
        public static readonly DependencyProperty CategoryProperty =
            DependencyProperty.Register(nameof(Category), typeof(string), typeof(DiagnosisControl), new PropertyMetadata(null, (d, e) => ((DiagnosisControl)d)._category.Text = (string)e.NewValue));

        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register(nameof(Message), typeof(string), typeof(DiagnosisControl), new PropertyMetadata(null, (d, e) => ((DiagnosisControl)d)._message.Text = (string)e.NewValue));

        /// <summary>
        /// Each child is created once with the control and never replaced, so the callbacks above
        /// always write into these same instances.
        /// </summary>
        private readonly Image _icon = new Image { Width = 16, Height = 16, Margin = new Thickness(0, 0, 4, 0), VerticalAlignment = VerticalAlignment.Center };
        private readonly TextBlock _category = new TextBlock { FontWeight = FontWeights.Bold, Margin = new Thickness(0, 0, 4, 0), VerticalAlignment = VerticalAlignment.Center };
        private readonly TextBlock _message = new TextBlock { Margin = new Thickness(0, 0, 4, 0), VerticalAlignment = VerticalAlignment.Center };
        private readonly Button _closeButton = new Button { Content = "x", Padding = new Thickness(4, 0, 4, 0), VerticalAlignment = VerticalAlignment.Center };

        /// <summary>
        /// The order of the Add calls sets the left-to-right order of the row: icon, category,
        /// message, close button.
        /// </summary>
        public DiagnosisControl()
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(_icon);
            panel.Children.Add(_category);
            panel.Children.Add(_message);
            panel.Children.Add(_closeButton);
            Content = panel;
        }

        /// <summary>The command the close button runs.</summary>
        public ICommand CloseCommand
        {
            get { return (ICommand)GetValue(CloseCommandProperty); }
            set { SetValue(CloseCommandProperty, value); }
        }

        /// <summary>Key of the icon resource shown.</summary>
        public string IconResourceId
        {
            get { return (string)GetValue(IconResourceIdProperty); }
            set { SetValue(IconResourceIdProperty, value); }
        }

        /// <summary>What was diagnosed.</summary>
        public string Category
        {
            get { return (string)GetValue(CategoryProperty); }
            set { SetValue(CategoryProperty, value); }
        }

        /// <summary>What the diagnosis found.</summary>
        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        private void UpdateIcon()
        {
            // A null or empty key clears the image without a lookup. A found resource that is not
            // an ImageSource also gives null through the as cast, and likewise shows no icon.
            _icon.Source = string.IsNullOrEmpty(IconResourceId) ? null : Lanlavik.Windows.Themes.ThemeHelper.FindResource(IconResourceId) as ImageSource;
        }
    }
}
