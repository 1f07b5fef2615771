// Stand-in for the maker's framework class Lanlavik.Windows.Controls.ValidationScopeManager (assembly IW.Windows): whether a
// form may force the validation of the active form's open edits (when the user leaves it); a form turns it off while a
// dialog of its own is open.
using System.Windows;

namespace Lanlavik.Windows.Controls
{
    public static class ValidationScopeManager
    {
        public static readonly DependencyProperty CanForceValidationActiveFormProperty =
            DependencyProperty.RegisterAttached("CanForceValidationActiveForm", typeof(bool), typeof(ValidationScopeManager),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.Inherits));

        public static bool GetCanForceValidationActiveForm(DependencyObject element) => (bool)element.GetValue(CanForceValidationActiveFormProperty);

        public static void SetCanForceValidationActiveForm(DependencyObject element, bool value) => element.SetValue(CanForceValidationActiveFormProperty, value);
    }
}
