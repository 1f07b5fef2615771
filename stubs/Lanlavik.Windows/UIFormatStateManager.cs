// Stand-in for the maker's framework class Lanlavik.Windows.UIFormatStateManager: the attached properties naming an
// element whose layout is saved (its Id, the key of its saved state) and how it is saved (FormatStateMode), and the
// comparison of two saved layouts of a screen.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Windows;
using Lanlavik.Data.FormatState;

namespace Lanlavik.Windows
{
    public static class UIFormatStateManager
    {
        public static readonly DependencyProperty IdProperty = DependencyProperty.RegisterAttached(
            "Id", typeof(string), typeof(UIFormatStateManager), new FrameworkPropertyMetadata(string.Empty));

        public static readonly DependencyProperty FormatStateModeProperty = DependencyProperty.RegisterAttached(
            "FormatStateMode", typeof(FormatStateMode), typeof(UIFormatStateManager), new FrameworkPropertyMetadata(FormatStateMode.None));

        public static string GetId(DependencyObject element) => (string)element.GetValue(IdProperty);

        public static void SetId(DependencyObject element, string value) => element.SetValue(IdProperty, value);

        public static FormatStateMode GetFormatStateMode(DependencyObject element) => (FormatStateMode)element.GetValue(FormatStateModeProperty);

        public static void SetFormatStateMode(DependencyObject element, FormatStateMode value) => element.SetValue(FormatStateModeProperty, value);

        /// <summary>Whether two layouts of a screen hold the same states (element by element, by name, whatever their order).</summary>
        public static bool CompareFormatStates(MainFormatState first, MainFormatState second)
        {
            if (first == null || second == null)
                return first == second;
            return first.IdForm == second.IdForm && Describe(first).SequenceEqual(Describe(second));
        }

        private static IEnumerable<string> Describe(MainFormatState formatState) =>
            (formatState.FormatStates ?? new List<FormatStateElementBase>())
                .Select(item => item == null ? "null" : item.GetType().FullName + JsonSerializer.Serialize(item, item.GetType()))
                .OrderBy(item => item, System.StringComparer.Ordinal);
    }
}
