/*
 * Drives a lookup of service providers. It fetches entities through
 * LookupServiceProviderDataProvider using the module's current filter, shows each as name plus
 * first name, and applies the saved sort format state when the manager loads it. The add command
 * sends an Add notification on the external third footer notifier and reads the farm group,
 * company-only flag and kind from that same object afterwards. When that context allows it, a
 * modal input form is opened, and a confirmed save invalidates the external third data provider
 * and sends an ItemAdded notification with the new id. The add right combines a CanAdd
 * notification with a creation right check.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Data.Query;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.ExternalThird;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Rights;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Third.ExternalThird;
using Lanlavik.PV.Core.Third.ExternalThird.InputExternalThird;
using Lanlavik.ComponentModel;

namespace Lanlavik.PV.Core.Third
{
    /// <summary>
    /// Lookup Simple Service provider Module class
    /// </summary>
    public class LookupServiceProviderModule : UICustomLookupModule<LookupServiceProviderModule, LookupServiceProvider, Guid, LookupServiceProviderFilter>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public LookupServiceProviderModule()
          : base()
        {
            // Subscribing here lets the stored sort columns be applied whenever the manager loads
            // a format state.
            Manager.LoadFormatState += Manager_LoadFormatState;
        }

        #region Commands

        #region AddServiceProviderCommand

        /// <summary>
        /// AddExternalThird Command
        /// </summary>
        public ViewCommand AddExternalThirdCommand
        {
            get { return GetValue(AddExternalThirdCommandProperty); }
        }

        /// <summary>
        /// AddExternalThird Command Property
        /// </summary>
        public static readonly ViewBase<Lanlavik.Windows.Lookups.Internal.UILookupModuleEntity<LookupServiceProvider, LookupServiceProviderFilter>>.ViewCommandProperty<LookupServiceProviderModule> AddExternalThirdCommandProperty =
            new ViewBase<Lanlavik.Windows.Lookups.Internal.UILookupModuleEntity<LookupServiceProvider, LookupServiceProviderFilter>>.ViewCommandProperty<LookupServiceProviderModule>("AddExternalThirdCommand", AddExternalThirdCommandProperty_Execute);

        /// <summary>
        /// Add external third command execute method
        /// </summary>
        private static void AddExternalThirdCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<LookupServiceProviderModule> e)
        {
            // The notification starts as an Add request. The fields read after Notify returns are
            // taken from this same object.
            ExternalThirdFooterNotifierEventArgs notf = new ExternalThirdFooterNotifierEventArgs { NotifierLevel = FooterNotifierLevel.Add};
            // Only the exact parameter text "ServiceProvider" marks the request as a service
            // provider addition.
            if( e.Parameter != null && String.Equals("ServiceProvider", e.Parameter.ToString()) )
            {
                notf.IsServiceProvider = true;
            }
            e.EntityView.InstanceFor<UINotifier<ExternalThirdFooterNotifierEventArgs>>(ThirdFooterNotifierDescriptions.ExternalThirdFooterNotifierDescription).Notify(notf);

            // The condition reduces to a non-empty farm group or a company-only request. With
            // neither, no form is opened.
            if ((!GuidHelper.IsNullOrEmpty(notf.FarmGroupId) && !notf.IsOnlyCompanyThird) || notf.IsOnlyCompanyThird)
            {
                InputExternalThirdModule module = new InputExternalThirdModule();

                if (notf.IsOnlyCompanyThird)
                {
                    module.Mode = ExternalThirdMode.Company;
                }
                else
                {
                    module.Mode = ExternalThirdMode.AddComp;
                }

                module.NewExternalThird(notf);
                var view = new InputExternalThirdDetailControl { DataContext = module.CurrentItems };

                string title = ApplicationResources.Instance.GetString("Core.Third.ExternalThird.InputExternalThirdForm.NewExternalThirdTitle");
                // The kind decides the title. Client alone gives the client title, service
                // provider alone gives the service provider title, and both keep the generic
                // new-external-third title.
                if (notf.ThirdKind != null)
                {
                    string titleThird = string.Empty;
                    if (notf.ThirdKind.IsClient)
                    {
                        titleThird = ApplicationResources.Instance.GetString("Core.Third.ExternalThird.InputExternalThirdForm.NewClientTitle");
                    }
                    if (notf.ThirdKind.IsServiceProvider)
                    {
                        if (String.IsNullOrEmpty(titleThird))
                        {
                            titleThird = ApplicationResources.Instance.GetString("Core.Third.ExternalThird.InputExternalThirdForm.NewServiceProviderTitle");
                        }
                        else
                        {
                            titleThird = title;
                        }
                    }
                    title = titleThird;
                }

                using (UIModalForm uiModalForm = new UIModalForm(module, view, title))
                {
                    // The result counts as added only when the dialog returns OK and the saved
                    // item has a non-empty id.
                    if (uiModalForm.ShowDialog(false) == DialogResult.OK && module.CurrentItems.CurrentItem.Id != Guid.Empty)
                    {
                        notf.NotifierLevel = FooterNotifierLevel.ItemAdded;
                        notf.AddedEntityId = module.CurrentItems.CurrentItem.Id;
                        // The external third provider is invalidated so later lookups load data
                        // that includes the new entry.
                        e.EntityView.InstanceFor<Lanlavik.PV.Core.Third.ExternalThird.LookupExternalThirdDataProvider>(Lanlavik.PV.Core.Third.ExternalThird.LookupExternalThirdDataProvider.Description)
                            .Invalidate();
                        // The same notification object is sent again, now at the ItemAdded level
                        // and carrying the new id.
                        e.EntityView.InstanceFor<UINotifier<ExternalThirdFooterNotifierEventArgs>>(ThirdFooterNotifierDescriptions.ExternalThirdFooterNotifierDescription).Notify(notf);
                    }
                }
            }
      }

        /// <summary>
        /// Gets can add right type method
        /// </summary>
        public RightType CanAddOverrideRightType
        {
            get
            {
                ExternalThirdFooterNotifierEventArgs check = new ExternalThirdFooterNotifierEventArgs { NotifierLevel = FooterNotifierLevel.CanAdd };
                InstanceFor<UINotifier<ExternalThirdFooterNotifierEventArgs>>(ThirdFooterNotifierDescriptions.ExternalThirdFooterNotifierDescription).Notify(check);

                // && binds tighter than ?:, so Allow is returned only when the notification
                // answered CanExecute and the creation right check for "23" succeeds. Otherwise
                // Deny is returned.
                return check.CanExecute && FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "23") ? RightType.Allow : RightType.Deny;
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// Loads entity from its key
        /// </summary>
        protected override LookupServiceProvider KeyToEntity(Guid key)
        {
            // Keys resolve through the shared data provider instance, so cached entries are
            // reused.
            return InstanceFor<LookupServiceProviderDataProvider>(LookupServiceProviderDataProvider.Description).GetEntity(key);
        }

        /// <summary>
        /// Loads entities
        /// </summary>
        protected override IEnumerable<LookupServiceProvider> LoadEntities()
        {
            BusinessResult businessResult;
            // The module's current filter is used as the query, so its company, farm group and
            // kind settings decide both cache reuse and display filtering.
            var values = InstanceFor<LookupServiceProviderDataProvider>(Lanlavik.PV.Core.Third.LookupServiceProviderDataProvider.Description)
                .GetEntities(Params.Entity, out businessResult);

            // Violations reported by the load are raised instead of returning a partial list.
            if (businessResult.HasViolations())
            {
                ThrowBusinessResult(businessResult);
            }

            return values;
        }

        /// <summary>
        /// Method called by lookup to fetch data wrapped by the lookup managing
        /// the filtering, pagination and binding to the lookup view
        /// </summary>
        protected override IEnumerable<EntityViewBase<LookupServiceProvider>> Filter(QueryFilterParams param, QueryFilterOptions options, out string autocompletion)
        {
            // The error message is enabled only when the criteria text reaches the minimum length,
            // e.g. with a minimum of 3, "ab" shows none and "abc" does.
            options.WithErrorMessage = param.Criteria.ToString().Length >= Params.Entity.FilterValueMinLength;

            return base.Filter(param, options, out autocompletion);
        }


        /// <summary>
        /// Translates entity to querystring
        /// </summary>
        protected override string ViewToText(EntityViewBase<LookupServiceProvider> view)
        {
            // Empty or null first names give the name alone. Otherwise the text is "Name
            // FirstName".
            if( !String.IsNullOrEmpty(view.Entity.FirstName) )
            {
                return view.Entity.Name + " " + view.Entity.FirstName;
            }
            return view.Entity.Name;
        }


        #region FormatState

        /// <summary>
        /// Holds the sort columns between format state loads, and is updated by reference when a
        /// state is applied.
        /// </summary>
        private List<SortedColumn> _sortColumns;

        /// <summary>
        /// LoadFormatState event
        /// </summary>
        private void Manager_LoadFormatState(object sender, FormatStateEventArgs e)
        {
            BusinessResult businessResult = new BusinessResult();

            // The stored sort state is applied into _sortColumns, and any problem is collected in
            // businessResult and raised below.
            FormatStateHelperPV.ApplySortFormatState(e.MainFormatState, ref _sortColumns, ref businessResult);

            if (businessResult.HasViolations())
            {
                ThrowBusinessResult(businessResult);
            }
        }
        #endregion
    }
}
