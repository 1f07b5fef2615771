using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lanlavik.PV.Common.Control
{
    /// <summary>
    /// An editable combo box that offers, as the user types, the items starting with the typed text.
    /// </summary>
    public class AutoCompleteComboBox : ComboBox
    {
        private List<string> _allItems = new List<string>();

        public AutoCompleteComboBox()
        {
            IsEditable = true;
            IsTextSearchEnabled = false;
        }

        /// <summary>The texts offered.</summary>
        public void SetItems(IEnumerable<string> items)
        {
            _allItems = items?.ToList() ?? new List<string>();
            ItemsSource = _allItems;
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            string typed = Text ?? string.Empty;
            ItemsSource = typed.Length == 0 ? _allItems : _allItems.Where(i => i.StartsWith(typed, StringComparison.CurrentCultureIgnoreCase)).ToList();
            IsDropDownOpen = typed.Length > 0;
        }
    }
}
