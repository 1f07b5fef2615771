/*
 * Mirrors two properties onto the base headered control through property-changed callbacks: Title
 * is copied into Header, and IsAccentuate switches FontWeight between bold and normal.
 */
using System.Windows;
using System.Windows.Controls;

namespace Lanlavik.PV.Common.Control
{
    /// <summary>
    /// An information banner of a form: a title above its content, shown stronger when accentuated.
    /// </summary>
    public class InformationControl : HeaderedContentControl
    {
        /// <summary>
        /// The callback runs only when Title changes, so a Header set directly is overwritten by
        /// the next Title change.
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(nameof(Title), typeof(string), typeof(InformationControl), new PropertyMetadata(null, (d, e) => ((InformationControl)d).Header = e.NewValue));

        /// <summary>
        /// The callback does not run for the default of false, so FontWeight is inherited until
        /// IsAccentuate is first set.
        /// </summary>
        public static readonly DependencyProperty IsAccentuateProperty =
            DependencyProperty.Register(nameof(IsAccentuate), typeof(bool), typeof(InformationControl), new PropertyMetadata(false, (d, e) => ((InformationControl)d).FontWeight = (bool)e.NewValue ? FontWeights.Bold : FontWeights.Normal));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public bool IsAccentuate
        {
            get { return (bool)GetValue(IsAccentuateProperty); }
            set { SetValue(IsAccentuateProperty, value); }
        }
    }
}
