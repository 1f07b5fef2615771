/*
 * Builds a form that stacks the business filter parts vertically: a red too-many-data warning, a
 * default filter settings group bound to the module's settings module, a no-filter notice, a
 * saveable filter group with a save button, and an additional filter group. The constructor taking
 * a module sets Module and then runs InitContent, which needs Module because the settings group
 * reads Module.DefaultFilterSettingsModule. The Loaded handler then applies the properties callers
 * have set by that time. It shows or hides the warning, passes the four override right types to
 * the settings control, inserts the AdditionalBusinessFilter and SaveableBusinessFilter elements,
 * and shows the no-filter notice when no group is visible. Saving, clearing and filter-change
 * handling are virtual hooks left empty for derived forms.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Progiciel.Windows;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.BusinessFilter
{
    public class BusinessFilterForm : UIForm
    {
        /// <summary>
        /// Read only by the Loaded handler, which copies it to the default filter settings control,
        /// so a change after load has no effect until Loaded fires again. When this and the three
        /// properties below are all RightType.NoAccess, the settings group is collapsed.
        /// </summary>
        public RightType CompaniesOverrideRightType { get; set; }
        public RightType FarmsOverrideRightType { get; set; }
        public RightType FarmsGroupOverrideRightType { get; set; }
        public RightType HarvestYearOverrideRightType { get; set; }
        public List<BusinessFilterTabItem> BusinessFilterTabs { get; set; }
        /// <summary>
        /// Uses an as-cast, so if the internal module does not implement IBusinessFilterModule this
        /// throws a NullReferenceException rather than an invalid cast; call it only after Module
        /// is set.
        /// </summary>
        public void SetIsAliveModule(IPVModule module) => (InternalModule as IBusinessFilterModule).HostModule = module;

        /// <summary>
        /// Read in the Loaded handler; a non-null element is placed once into the additional filter
        /// group, which is then made visible.
        /// </summary>
        public FrameworkElement AdditionalBusinessFilter
        {
            get => (FrameworkElement) GetValue(AdditionalBusinessFilterProperty);
            set => SetValue(AdditionalBusinessFilterProperty, value);
        }

        /// <summary>
        /// The setter also casts to IUIModule, so the value must implement both interfaces or an
        /// InvalidCastException is thrown.
        /// </summary>
        public IBusinessFilterModule Module
        {
            get => (IBusinessFilterModule) InternalModule;
            set => InternalModule = (Lanlavik.Windows.Data.Internal.IUIModule)value;
        }

        /// <summary>
        /// Goes through Module without a null check, so reading or setting it before Module is
        /// assigned throws. It may itself be null, which GetCurrentFilter and the settings group
        /// build test for.
        /// </summary>
        public InputDefaultFilterSettingsModule BusinessDefaultFilterSettingsModule
        {
            get => Module.DefaultFilterSettingsModule;
            set => Module.DefaultFilterSettingsModule = value;
        }

        private bool _displayTooManyDataMessage ;

        /// <summary>
        /// Only consulted on Loaded to show or collapse the red warning, so set it before the form
        /// is loaded.
        /// </summary>
        public bool DisplayTooManyDataMessage
        {
            get => _displayTooManyDataMessage;
            set => _displayTooManyDataMessage = value;
        }

        /// <summary>
        /// Like AdditionalBusinessFilter, but on Loaded it is added to the inner panel of the
        /// saveable group, above the save button.
        /// </summary>
        public FrameworkElement SaveableBusinessFilter
        {
            get => (FrameworkElement) GetValue(SaveableBusinessFilterProperty);
            set => SetValue(SaveableBusinessFilterProperty, value);
        }

        /// <summary>
        /// Gives derived forms the warning TextBlock, which stays null until InitContent has run.
        /// </summary>
        protected TextBlock Message => _message;

        public static readonly DependencyProperty AdditionalBusinessFilterProperty =
            DependencyProperty.Register("AdditionalBusinessFilter",
                                        typeof(FrameworkElement),
                                        typeof(BusinessFilterForm),
                                        new UIPropertyMetadata(null));

        public static readonly DependencyProperty SaveableBusinessFilterProperty =
            DependencyProperty.Register("SaveableBusinessFilter",
                                        typeof(FrameworkElement),
                                        typeof(BusinessFilterForm),
                                        new UIPropertyMetadata(null));

        /// <summary>
        /// These two group boxes are created with the form, so InitContent can fill them in place
        /// and the Loaded handler can reach their content panels.
        /// </summary>
        private readonly ExtendedGroupBox _additionalFilterGroupBox = new ExtendedGroupBox();
        private readonly ExtendedGroupBox _saveableFilterGroupBox = new ExtendedGroupBox();

        private ExtendedButton _saveFilterButton;

        private TablePanel _noFilterPanel;
        private TextBlock _message;
        /// <summary>
        /// Protected so derived forms can reach the settings group; assigned by
        /// InitDefaultFilterSettingsGroupBox.
        /// </summary>
        protected ExtendedGroupBox _defaultFilterSettingsGroupBox;

        /// <summary>
        /// Builds no content; a derived form using this constructor must assign Module and then
        /// call InitContent itself.
        /// </summary>
        public BusinessFilterForm()
        {
        }

        public BusinessFilterForm(IBusinessFilterModule module)
        {
            // Must come before InitContent, because building the settings group reads
            // BusinessDefaultFilterSettingsModule through Module.
            Module = module;
            InitContent();
        }

        protected void InitContent()
        {
            Title = ApplicationResources.Instance.GetString("Core.BusinessFilter.BusinessFilterForm.FormTitle");
            StackPanel globalStackPanel = new StackPanel();
            TextBlock warningMessage = InitWarningMessage();
            TablePanel filterPanel = InitFilterPanel();
            ExtendedGroupBox filterSettingsGroupBox = InitDefaultFilterSettingsGroupBox();
            // Returns the outer panel that becomes the saveable group's content; its first child
            // is the inner panel that the Loaded handler fills.
            StackPanel saveableFilter = InitSaveableFilterGroupBox();
            // Appends the button panel as the second child of that outer panel and assigns the
            // panel to the group, so it must follow the call above.
            InitSaveFilterButton(saveableFilter);
            InitAdditionalFilterGroupBox();
            // Stacking order from top: warning, settings group, no-filter notice, saveable group,
            // additional group.
            globalStackPanel.Children.Add(warningMessage);
            globalStackPanel.Children.Add(filterSettingsGroupBox);
            globalStackPanel.Children.Add(filterPanel);
            globalStackPanel.Children.Add(_saveableFilterGroupBox);
            globalStackPanel.Children.Add(_additionalFilterGroupBox);
            // Everything except the settings group starts collapsed; the Loaded handler reveals
            // parts according to the properties set by then.
            FunctionManager.SetOverrideVisibility(warningMessage, Visibility.Collapsed);
            FunctionManager.SetOverrideVisibility(_additionalFilterGroupBox, Visibility.Collapsed);
            FunctionManager.SetOverrideVisibility(_saveableFilterGroupBox, Visibility.Collapsed);
            FunctionManager.SetOverrideVisibility(filterPanel, Visibility.Collapsed);
            // Visibility and content decisions wait for Loaded, so properties set after
            // construction are still taken into account.
            Loaded += BusinessFilterForm_Loaded;
            Content = globalStackPanel;
        }

        private TextBlock InitWarningMessage()
        {
            TextBlock message = new TextBlock
                                {
                                    Text = ApplicationResources.Instance.GetString("Core.BusinessFilter.BusinessFilterForm.TooManyData"),
                                    Foreground = Brushes.Red,
                                    FontWeight = FontWeights.Bold,
                                    Margin = new Thickness(0, 0, 0, 15),
                                    HorizontalAlignment = HorizontalAlignment.Center
                                };
            // Kept so the Loaded handler can toggle it according to DisplayTooManyDataMessage.
            _message = message;
            return message;
        }

        private TablePanel InitFilterPanel()
        {
            // The 200-unit top margin places the notice well below the top of the form.
            TablePanel filterPanel = new TablePanel
                                     {
                                         Margin = new Thickness(0, 200, 0, 15),
                                         HorizontalAlignment = HorizontalAlignment.Center,
                                         VerticalAlignment = VerticalAlignment.Center
                                     };
            filterPanel.TableColumnDefinitions.Add(new TableColumnDefinition
                                                   {
                                                       Width = 35,
                                                       HorizontalAlignment = HorizontalAlignment.Right,
                                                       VerticalAlignment = VerticalAlignment.Center
                                                   });
            filterPanel.TableColumnDefinitions.Add(new TableColumnDefinition
                                                   {
                                                       Width = 200,
                                                       HorizontalAlignment = HorizontalAlignment.Left,
                                                       VerticalAlignment = VerticalAlignment.Center
                                                   });
            // Stored for the Loaded handler, which makes the notice visible only when no filter
            // group is shown.
            _noFilterPanel = filterPanel;
            TableRow noFilterRow = new TableRow();
            // FindResource throws if the application has no resource with this key.
            Image iconImage = new Image
                              {
                                  Width = 30,
                                  Height = 30,
                                  Source = (ImageSource) System.Windows.Application.Current.FindResource("IconeAvertissement")
                              };
            noFilterRow.Add(iconImage);
            ExtendedTextBlock textMessage = new ExtendedTextBlock
                                            {
                                                Text = ApplicationResources.Instance.GetString("Core.BusinessFilter.BusinessFilterForm.NoFilter"),
                                                HorizontalAlignment = HorizontalAlignment.Left,
                                                FontWeight = FontWeights.Bold
                                            };
            noFilterRow.Add(textMessage);
            filterPanel.TableRows.Add(noFilterRow);
            return filterPanel;
        }

        private ExtendedGroupBox InitDefaultFilterSettingsGroupBox()
        {
            ExtendedGroupBox filterSettingsGroupBox = new ExtendedGroupBox();
            filterSettingsGroupBox.Header = ApplicationResources.Instance.GetString("Core.BusinessFilter.BusinessFilterForm.DefaultFilterSettings");
            filterSettingsGroupBox.Margin = new Thickness(0, 0, 0, 10);
            DefaultFilterSettingsControl defaultFilterSettingsControl = new DefaultFilterSettingsControl
                                                                        {
                                                                            HorizontalAlignment =
                                                                                HorizontalAlignment.Center
                                                                        };
            filterSettingsGroupBox.Content = defaultFilterSettingsControl;
            // Without a settings module the control is still added, but it stays unregistered and
            // has no DataContext.
            if (BusinessDefaultFilterSettingsModule != null)
            {
                // Registers the control with the module's manager and binds it to the module;
                // FarmSelectionMode is copied once here rather than bound.
                BusinessDefaultFilterSettingsModule.Manager.RegisterUserInterface(
                    (System.Windows.Controls.UserControl) filterSettingsGroupBox.Content);
                ((DefaultFilterSettingsControl) filterSettingsGroupBox.Content).DataContext = BusinessDefaultFilterSettingsModule;
                defaultFilterSettingsControl.FarmsSelectionMode = BusinessDefaultFilterSettingsModule.FarmSelectionMode;
            }

            _defaultFilterSettingsGroupBox = filterSettingsGroupBox;
            return filterSettingsGroupBox;
        }

        private StackPanel InitSaveableFilterGroupBox()
        {
            _saveableFilterGroupBox.Header =
                ApplicationResources.Instance.GetString("Core.BusinessFilter.BusinessFilterForm.SaveableFilter");
            _saveableFilterGroupBox.Margin = new Thickness(0, 0, 0, 10);
            _saveableFilterGroupBox.Padding = new Thickness(5);
            // Two nested panels: the outer one later also receives the save button panel, and the
            // inner one receives the SaveableBusinessFilter element.
            StackPanel globalStackPanel = new StackPanel();
            StackPanel saveableFilter = new StackPanel
                                        {
                                            VerticalAlignment = VerticalAlignment.Center,
                                            HorizontalAlignment = HorizontalAlignment.Left
                                        };
            globalStackPanel.Children.Add(saveableFilter);
            return globalStackPanel;
        }

        private void InitSaveFilterButton(StackPanel saveableFilter)
        {
            // Kept in a field so HideSaveFilterButton can hide it later.
            _saveFilterButton = new ExtendedButton
                                {
                                    Content =
                                        ApplicationResources.Instance.GetString("Core.BusinessFilter.BusinessFilterForm.SaveFilter"),
                                    ToolTip =
                                        ApplicationResources.Instance.GetString("Core.BusinessFilter.BusinessFilterForm.SaveFilterToolTip"),
                                    Width = 100,
                                    Margin = new Thickness(0, 7, 0, 0)
                                };
            // Clicks go to the virtual SaveFilter hook.
            _saveFilterButton.Click += SaveFilterButton_Click;
            StackPanel saveFilterButtonStackPanel = new StackPanel
                                                    {
                                                        HorizontalAlignment = HorizontalAlignment.Right,
                                                        VerticalAlignment = VerticalAlignment.Bottom
                                                    };
            saveFilterButtonStackPanel.Children.Add(_saveFilterButton);
            saveableFilter.Children.Add(saveFilterButtonStackPanel);
            // Sets the outer panel built by InitSaveableFilterGroupBox as the saveable group's
            // content.
            _saveableFilterGroupBox.Content = saveableFilter;
        }

        private void InitAdditionalFilterGroupBox()
        {
            _additionalFilterGroupBox.Header =
                ApplicationResources.Instance.GetString("Core.BusinessFilter.BusinessFilterForm.AdditionalFilter");
            _additionalFilterGroupBox.Padding = new Thickness(5);
            StackPanel additionalFilter = new StackPanel();
            // The Loaded handler casts this content back to StackPanel, so it must stay one.
            _additionalFilterGroupBox.Content = additionalFilter;
        }

        private void BusinessFilterForm_Loaded(object sender, RoutedEventArgs e)
        {
            // Both branches set the override, so a change of DisplayTooManyDataMessage between two
            // loads is reflected.
            if (DisplayTooManyDataMessage)
            {
                FunctionManager.SetOverrideVisibility(_message, Visibility.Visible);
            }
            else
            {
                FunctionManager.SetOverrideVisibility(_message, Visibility.Collapsed);
            }

            ((DefaultFilterSettingsControl) _defaultFilterSettingsGroupBox.Content).CompaniesOverrideRightType =
                CompaniesOverrideRightType;
            ((DefaultFilterSettingsControl) _defaultFilterSettingsGroupBox.Content).FarmsOverrideRightType =
                FarmsOverrideRightType;
            ((DefaultFilterSettingsControl) _defaultFilterSettingsGroupBox.Content).FarmsGroupOverrideRightType =
                FarmsGroupOverrideRightType;
            ((DefaultFilterSettingsControl) _defaultFilterSettingsGroupBox.Content).HarvestYearOverrideRightType =
                HarvestYearOverrideRightType;
            // The settings group is collapsed only when all four rights are NoAccess; if even one,
            // such as HarvestYearOverrideRightType, has any other value, the group stays.
            if (CompaniesOverrideRightType == RightType.NoAccess && FarmsOverrideRightType == RightType.NoAccess &&
                FarmsGroupOverrideRightType == RightType.NoAccess && HarvestYearOverrideRightType == RightType.NoAccess)
            {
                FunctionManager.SetOverrideVisibility(_defaultFilterSettingsGroupBox, Visibility.Collapsed);
            }
            //Add additional filter control
            if (AdditionalBusinessFilter != null && !((StackPanel) _additionalFilterGroupBox.Content).Children.Contains(AdditionalBusinessFilter))
            {
                ((StackPanel) _additionalFilterGroupBox.Content).Children.Add(AdditionalBusinessFilter);
                // Reached only the first time this element is seen; the Contains test above stops
                // repeated Loaded events from adding it twice to the same panel.
                FunctionManager.SetOverrideVisibility(_additionalFilterGroupBox, Visibility.Visible);
            }

            //add saveable filter control
            if (SaveableBusinessFilter != null && !((StackPanel) ((StackPanel) _saveableFilterGroupBox.Content).Children[0]).Children.Contains(SaveableBusinessFilter))
            {
                ((StackPanel) ((StackPanel) _saveableFilterGroupBox.Content).Children[0]).Children.Add(
                    SaveableBusinessFilter);
                // Children[0] is the inner panel made by InitSaveableFilterGroupBox, so the
                // element sits above the save button panel at index 1.
                FunctionManager.SetOverrideVisibility(_saveableFilterGroupBox, Visibility.Visible);
            }

            // Example: all four rights NoAccess and both filter elements null leave none of the
            // three groups visible, so the no-filter notice appears.
            if (FunctionManager.GetOverrideVisibility(_defaultFilterSettingsGroupBox) != Visibility.Visible &&
                FunctionManager.GetOverrideVisibility(_additionalFilterGroupBox) != Visibility.Visible &&
                FunctionManager.GetOverrideVisibility(_saveableFilterGroupBox) != Visibility.Visible)
            {
                // Both the plain Visibility and the override visibility are set to show the
                // notice.
                _noFilterPanel.Visibility = Visibility.Visible;
                FunctionManager.SetOverrideVisibility(_noFilterPanel, Visibility.Visible);
            }
        }

        public DefaultFilterSettings GetCurrentFilter()
        {
            // Returns the current item's UpdatingEntity from the settings module, or null when the
            // form has no settings module.
            if (BusinessDefaultFilterSettingsModule != null)
            {
                return BusinessDefaultFilterSettingsModule.CurrentItem.UpdatingEntity;
            }

            return null;
        }

        private void SaveFilterButton_Click(object sender, RoutedEventArgs e)
        {
            SaveFilter();
        }

        /// <summary>
        /// Empty hook reached from the save button; derived forms override it to act on a save
        /// request.
        /// </summary>
        protected virtual void SaveFilter()
        {
        }

        /// <summary>
        /// Empty here and not called within this class; derived forms supply the clearing
        /// behaviour.
        /// </summary>
        public virtual void ClearFilter()
        {
        }

        public void HideSaveFilterButton()
        {
            // Hidden rather than Collapsed, so the button keeps its space in the layout; the
            // button exists only after InitContent has run.
            FunctionManager.SetOverrideVisibility(_saveFilterButton, Visibility.Hidden);
        }

        /// <summary>
        /// Empty hook that receives the new default filter settings; nothing in this class calls
        /// it.
        /// </summary>
        public virtual void OnFilterChanged(DefaultFilterSettings defaultFilterSettings)
        {

        }
    }
}
