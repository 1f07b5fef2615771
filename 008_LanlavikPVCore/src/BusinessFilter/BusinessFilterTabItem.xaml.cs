/*
 * Code-behind for a tab item that edits a business filter through the module in its DataContext.
 * It registers its own AdditionalBusinessFilter, SaveableBusinessFilter and SaveFilterVisibility
 * dependency properties and passes save clicks to the module's SaveFilter. When it is loaded with
 * a plot filter module, it puts that module's current item into edit mode.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.BusinessFilter
{
    public partial class BusinessFilterTabItem
    {

        public static readonly DependencyProperty AdditionalBusinessFilterProperty =
            DependencyProperty.Register("AdditionalBusinessFilter",
                                        typeof(FrameworkElement),
                                        typeof(BusinessFilterTabItem),
                                        new UIPropertyMetadata(null));

        public static readonly DependencyProperty SaveableBusinessFilterProperty =
            DependencyProperty.Register("SaveableBusinessFilter",
                                        typeof(FrameworkElement),
                                        typeof(BusinessFilterTabItem),
                                        new UIPropertyMetadata(null));

        public BusinessFilterTabItem()
        {
            InitializeComponent();
            Loaded += BusinessFilterTabItem_Loaded;
        }

        private void BusinessFilterTabItem_Loaded(object sender, RoutedEventArgs e)
        {
            // Only plot filter modules are put into edit mode; the IsEditing test stops repeated
            // Loaded events from calling BeginEdit twice on the same item.
            if (Module is PlotBusinessFilterModule)
            {
                PlotBusinessFilterModule hostModule = Module as PlotBusinessFilterModule;
                if (!hostModule.CurrentItem.IsEditing)
                {
                    hostModule.CurrentItem.BeginEdit();
                }
            }
        }

        public SheetBusinessKindKind AssociatedForm { get; set; }

        public FrameworkElement AdditionalBusinessFilter
        {
            get => (FrameworkElement) GetValue(AdditionalBusinessFilterProperty);
            set => SetValue(AdditionalBusinessFilterProperty, value);
        }

        public FrameworkElement SaveableBusinessFilter
        {
            get => (FrameworkElement) GetValue(SaveableBusinessFilterProperty);
            set => SetValue(SaveableBusinessFilterProperty, value);
        }

        private void SaveFilterButton_Click(object sender, RoutedEventArgs e)
        {
            // Module is null when DataContext is null, so this needs a bound module.
            Module.SaveFilter();
        }

        /// <summary>
        /// A DataContext of any other type makes this cast throw InvalidCastException; a null
        /// DataContext yields null.
        /// </summary>
        public IBusinessFilterModule Module => (IBusinessFilterModule) DataContext;

        public Visibility SaveFilterVisibility
        {
            get => (Visibility) GetValue(SaveFilterVisibilityProperty);
            set => SetValue(SaveFilterVisibilityProperty, value);
        }

        /// <summary>
        /// Defaults to Visible, so whatever binds to it stays shown unless a caller sets it
        /// otherwise.
        /// </summary>
        public static readonly DependencyProperty SaveFilterVisibilityProperty =
            DependencyProperty.Register("SaveFilterVisibility",
                                        typeof(Visibility),
                                        typeof(BusinessFilterTabItem),
                                        new UIPropertyMetadata(Visibility.Visible));

    }
}
