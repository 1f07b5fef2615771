// Stand-in for the maker's framework class Lanlavik.Windows.Controls.Web.MinimalWebControl (assembly IW.Windows): a
// plain web view: it navigates to an address and tells when the address it shows changes (after a redirection too).
using System;
using System.Windows;
using System.Windows.Controls;

namespace Lanlavik.Windows.Controls.Web
{
    public class MinimalWebControl : ContentControl
    {
        public static readonly RoutedEvent AddressChangedEvent =
            EventManager.RegisterRoutedEvent("AddressChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MinimalWebControl));

        private readonly WebBrowser _browser = new WebBrowser();

        public MinimalWebControl()
        {
            Content = _browser;
            _browser.Navigated += (s, e) =>
            {
                Address = e.Uri?.ToString();
                RaiseEvent(new RoutedEventArgs(AddressChangedEvent, this));
            };
        }

        /// <summary>Raised when the address shown has changed.</summary>
        public event RoutedEventHandler AddressChanged
        {
            add { AddHandler(AddressChangedEvent, value); }
            remove { RemoveHandler(AddressChangedEvent, value); }
        }

        /// <summary>The address shown; null before the first page.</summary>
        public string Address { get; private set; }

        /// <summary>Shows the page at the address.</summary>
        public void Navigate(string address)
        {
            _browser.Navigate(new Uri(address));
        }
    }
}
