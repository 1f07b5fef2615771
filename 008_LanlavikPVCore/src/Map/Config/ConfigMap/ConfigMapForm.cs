using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Lanlavik.Progiciel.Windows;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Host;

namespace Lanlavik.PV.Core.Map.Config.ConfigMap
{
    /// <summary>
    /// Dialog setting up a map (<see cref="ConfigMapModule"/>): its categories of sheets, in order, and the sheets of the
    /// category chosen, in order. The categories and sheets are loaded when the dialog opens; OK saves them (the dialog
    /// stays open while the save fails); Cancel leaves them unsaved, with the module of the dialog.
    /// </summary>
    public class ConfigMapForm : UIForm
    {
        /// <summary>
        /// Module associé au formulaire
        /// </summary>
        public ConfigMapModule Module
        {
            get => (ConfigMapModule)InternalModule;
            private set => InternalModule = value;
        }

        /// <summary>
        /// The dialog of the map of that id.
        /// </summary>
        public ConfigMapForm(int mapId)
        {
            Module = new ConfigMapModule { MapId = mapId };
            Module.OnInitialized();
            DataContext = Module;
            Title = ApplicationResources.Instance.GetString("Core.Map.Config.ConfigMap.ConfigMapForm.Title");
            Content = MakeContent();
            DefaultDialogHostButton = DialogHostButton.OKCancel;
            DialogButtonClick += ConfigMapForm_DialogButtonClick;
            Loaded += ConfigMapForm_Loaded;
        }

        private bool _loaded;

        private void ConfigMapForm_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded once: the dialog's host raises it again when it is shown anew.
            if (_loaded)
            {
                return;
            }
            _loaded = true;
            Module.LoadData();
        }

        private void ConfigMapForm_DialogButtonClick(object sender, DialogHostButtonClickEventArgs e)
        {
            if (e.DialogResult == DialogResult.OK)
            {
                if (!Module.Manager.Execute(UIModuleManager.SaveCommand, null))
                {
                    e.DialogResult = DialogResult.None;
                }
            }
        }

        /// <summary>
        /// The categories' grid, then the title of the category chosen and the grid of its sheets.
        /// </summary>
        private static FrameworkElement MakeContent()
        {
            var panel = new Grid();
            panel.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            panel.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            panel.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            var categories = new DataGrid { Name = "xMapCategoryDataGrid", IsSynchronizedWithCurrentItem = true };
            categories.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("CurrentItems"));
            Grid.SetRow(categories, 0);
            panel.Children.Add(categories);

            var detailTitle = new TextBlock { Margin = new Thickness(0, 6, 0, 3) };
            detailTitle.SetBinding(TextBlock.TextProperty, new Binding("DetailTitle"));
            Grid.SetRow(detailTitle, 1);
            panel.Children.Add(detailTitle);

            var sheets = new DataGrid { Name = "xMapCategorySheetDataGrid", IsSynchronizedWithCurrentItem = true };
            sheets.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("CurrentItems.CurrentItem.MapCategorySheets"));
            Grid.SetRow(sheets, 2);
            panel.Children.Add(sheets);
            return panel;
        }
    }
}
