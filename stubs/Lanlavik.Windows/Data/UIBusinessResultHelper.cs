// Stand-in for the maker's framework class Lanlavik.Windows.Data.UIBusinessResultHelper: shows the violations of a
// business result to the user (errors, and warnings when asked), one line each.
using System.Linq;
using System.Windows;
using Lanlavik.Data;

namespace Lanlavik.Windows.Data
{
    public static class UIBusinessResultHelper
    {
        /// <summary>Shows the errors and the warnings.</summary>
        public static MessageBoxResult ShowViolations(BusinessResult businessResult) => ShowViolations(businessResult, true);

        public static MessageBoxResult ShowViolations(BusinessResult businessResult, bool showWarnings)
        {
            var violations = businessResult.AllViolations()
                .Where(v => v.Level == BusinessViolationLevel.Error || (showWarnings && v.Level == BusinessViolationLevel.Warning))
                .Select(v => ApplicationResources.Instance.GetString(v.Message))
                .ToList();
            if (violations.Count == 0)
                return MessageBoxResult.None;

            bool hasError = businessResult.AllErrors().Count > 0;
            return MessageBox.Show(string.Join("\n", violations), string.Empty, MessageBoxButton.OK,
                                   hasError ? MessageBoxImage.Error : MessageBoxImage.Warning);
        }
    }
}
