// Stand-in for the maker's framework class Lanlavik.Windows.Lookups.DropDowns.DropDownButton (assembly BellatroWindows):
// a labelled drop-down choosing an entity among a list (its data source); the chosen entity's id is SelectedItemId (the
// entities' Id), and an edit link beside it may be shown.
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace Lanlavik.Windows.Lookups.DropDowns
{
    public class DropDownButton : ComboBox
    {
        public static readonly DependencyProperty DataSourceProperty =
            DependencyProperty.Register("DataSource", typeof(IEnumerable), typeof(DropDownButton),
                new FrameworkPropertyMetadata(null, (d, e) => ((DropDownButton)d).ItemsSource = (IEnumerable)e.NewValue));

        public static readonly DependencyProperty SelectedItemIdProperty =
            DependencyProperty.Register("SelectedItemId", typeof(object), typeof(DropDownButton),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    (d, e) => ((DropDownButton)d).SelectedValue = e.NewValue));

        public DropDownButton()
        {
            SelectedValuePath = "Id";
            SelectionChanged += (s, e) => SelectedItemId = SelectedValue;
        }

        /// <summary>The entities to choose among.</summary>
        public IEnumerable DataSource
        {
            get { return (IEnumerable)GetValue(DataSourceProperty); }
            set { SetValue(DataSourceProperty, value); }
        }

        /// <summary>The id of the entity chosen.</summary>
        public object SelectedItemId
        {
            get { return GetValue(SelectedItemIdProperty); }
            set { SetValue(SelectedItemIdProperty, value); }
        }

        /// <summary>The key of the label shown before the field.</summary>
        public string Label { get; set; }

        /// <summary>Whether the link opening the chosen entity's screen is shown.</summary>
        public bool IsEditLinkVisible { get; set; }

        /// <summary>The width the field was designed with (its width).</summary>
        public double DesignWidth
        {
            get { return Width; }
            set { Width = value; }
        }
    }
}
