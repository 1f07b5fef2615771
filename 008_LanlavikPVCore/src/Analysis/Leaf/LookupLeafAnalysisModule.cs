/*
 * Provides a lookup over leaf analyses whose entities come from LookupLeafAnalysisDataProvider,
 * either one by Guid key or as a list built from the module's parameter entity, each shown as its
 * name plus short date. An add command first asks through a footer notifier whether to proceed,
 * then opens a modal input form on a new InputLeafAnalysisModule. After that it sends a second
 * notification carrying the new Id when a saved item comes back.
 */
namespace Lanlavik.PV.Core.Analysis.Leaf
{
    using System.Collections.Generic;
    using System.Globalization;
    using Lanlavik.ComponentModel;
    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Analysis.Leaf;
    using Lanlavik.Windows;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;
    using Lanlavik.Windows.Input;
    using Lanlavik.Windows.Lookups;

    public class LookupLeafAnalysisModule : UICustomLookupModule<LookupLeafAnalysisModule, LookupLeafAnalysis, LookupLeafAnalysisView, System.Guid, LookupLeafAnalysisFilter>
    {
        protected override LookupLeafAnalysis KeyToEntity(System.Guid key)
        {
            // The provider is obtained via InstanceFor with its description, the same way
            // LoadEntities gets it.
            return this.InstanceFor<LookupLeafAnalysisDataProvider>(LookupLeafAnalysisDataProvider.Description).GetEntity(key);
        }

        protected override IEnumerable<LookupLeafAnalysis> LoadEntities()
        {
            // The provider reports problems through an out BusinessResult, which is passed to
            // CheckBusinessResult before the list is returned to the caller.
            IEnumerable<LookupLeafAnalysis> entities = this.InstanceFor<LookupLeafAnalysisDataProvider>(LookupLeafAnalysisDataProvider.Description).GetEntities(this.Params.Entity, out BusinessResult res);
            this.CheckBusinessResult(res);
            return entities;
        }
        protected override string ViewToText(LookupLeafAnalysisView view)
        {
            // The resource string receives the name and the analysis date formatted with the
            // current culture's short date pattern; a null AnalysisDate formats as an empty
            // string, leaving only the name part with text.
            return ApplicationResources.Instance.GetString("Core.Analysis.Leaf.InputLeafAnalysisForm.LeafAnalysisNameAndDate", view.Name, string.Format(CultureInfo.CurrentCulture, "{0:d}", view.AnalysisDate));
        }

        /// <summary>Commande pour créer une analyse foliaire.</summary>
        public ViewCommand AddLeafAnalysisCommand
        {
            get { return this.GetValue(AddLeafAnalysisCommandProperty); }
        }

        /// <summary>Description de <see cref="AddLeafAnalysisCommand"/>.</summary>
        public static readonly ViewCommandProperty<LookupLeafAnalysisModule> AddLeafAnalysisCommandProperty = new ViewCommandProperty<LookupLeafAnalysisModule>("AddLeafAnalysisCommand", (s, e) =>
        {
            // The same args object is read back after Notify, so whatever the notifier leaves in
            // CancelAdd and IsAddedFromPlot steers the rest of the command.
            var leafNotifArgs = new Analysis.LeafAnalysisFooterNotifierEventArgs();
            leafNotifArgs.NotifierLevel = FooterNotifierLevel.ImportantInformation;
            e.EntityView.InstanceFor<UINotifier<Analysis.LeafAnalysisFooterNotifierEventArgs>>(Analysis.AnalysisFooterNotifierDescriptions.LeafAnalysisFooterNotifierDescription).Notify(leafNotifArgs);
            // Returning here happens before any input module is created, so no form is shown.
            if (leafNotifArgs.CancelAdd)
            {
                return;
            }
            var module = new InputLeafAnalysisModule();
            try
            {
                // The flag is copied before NewLeafAnalysis runs so it is already in place during
                // initialisation; the finally block resets it to false whether the dialog
                // succeeds, is cancelled or throws.
                module.IsAddedFromPlot = leafNotifArgs.IsAddedFromPlot;
                module.NewLeafAnalysis(leafNotifArgs);
                // The detail control is bound to module.CurrentItems, the same collection
                // inspected after the dialog closes; the using block disposes the form.
                using (var form = new Common.UIModalForm(module, new Leaf.InputLeafAnalysisDetailControl() { DataContext = module.CurrentItems }, ApplicationResources.Instance.GetString("Core.Analysis.Leaf.InputLeafAnalysisForm.NewLeafAnalysisTitle")))
                {
                    if (form.ShowDialog(false) == DialogResult.OK)
                    {
                        // A success notification is sent only for OK with a current item whose Id
                        // is not Guid.Empty; OK with no item or an empty Id sends nothing further.
                        if (module.CurrentItems.CurrentItem != null && module.CurrentItems.CurrentItem.Id != System.Guid.Empty)
                        {
                            // The args from the first notification are reused, now at Success
                            // level and carrying the new analysis Id.
                            leafNotifArgs.NotifierLevel = FooterNotifierLevel.Success;
                            leafNotifArgs.AddedEntityId = module.CurrentItems.CurrentItem.Id;
                            e.EntityView.InstanceFor<UINotifier<Analysis.LeafAnalysisFooterNotifierEventArgs>>(Analysis.AnalysisFooterNotifierDescriptions.LeafAnalysisFooterNotifierDescription).Notify(leafNotifArgs);
                        }
                    }
                }
            }
            finally
            {
                module.IsAddedFromPlot = false;
            }
            
        });
    }

    /// <summary>
    /// Row view for the lookup, reading and writing LookupLeafAnalysis fields through the static
    /// property descriptors declared at the end of the class.
    /// </summary>
    public class LookupLeafAnalysisView : EntityViewBase<LookupLeafAnalysis>
    {
        public System.Guid Id
        {
            get { return this.GetValue(IdProperty); }
            set { this.SetValue(IdProperty, value); }
        }

        public System.Nullable<System.DateTime> AnalysisDate
        {
            get { return this.GetValue(AnalysisDateProperty); }
            set { this.SetValue(AnalysisDateProperty, value); }
        }

        public System.Nullable<System.DateTime> CollectDate
        {
            get { return this.GetValue(CollectDateProperty); }
            set { this.SetValue(CollectDateProperty, value); }
        }

        /// <summary>
        /// The display value depends on both Id and AnalysisDate, so both are listed.
        /// </summary>
        [DependOn(nameof(Id))]
        [DependOn(nameof(AnalysisDate))]
        public System.Nullable<System.DateTime> AnalysisDateDisplay
        {
            get
            {
                // A row with Id equal to Guid.Empty shows no date even if AnalysisDate holds one;
                // any other row shows AnalysisDate unchanged.
                if (this.Id == System.Guid.Empty)
                    return null;
                return this.AnalysisDate;
            }
        }

        public string Name
        {
            get { return this.GetValue(NameProperty); }
            set { this.SetValue(NameProperty, value); }
        }

        public string Number
        {
            get { return this.GetValue(NumberProperty); }
            set { this.SetValue(NumberProperty, value); }
        }

        /// <summary>Description de <see cref="Id"/>.</summary>
        public static readonly EntityValueProperty<LookupLeafAnalysis, LookupLeafAnalysisView, System.Guid> IdProperty = new EntityValueProperty<LookupLeafAnalysis, LookupLeafAnalysisView, System.Guid>("Id");

        /// <summary>Description de <see cref="AnalysisDate"/>.</summary>
        public static readonly EntityValueProperty<LookupLeafAnalysis, LookupLeafAnalysisView, System.Nullable<System.DateTime>> AnalysisDateProperty = new EntityValueProperty<LookupLeafAnalysis, LookupLeafAnalysisView, System.Nullable<System.DateTime>>("AnalysisDate");

        /// <summary>Description de <see cref="CollectDate"/>.</summary>
        public static readonly EntityValueProperty<LookupLeafAnalysis, LookupLeafAnalysisView, System.Nullable<System.DateTime>> CollectDateProperty = new EntityValueProperty<LookupLeafAnalysis, LookupLeafAnalysisView, System.Nullable<System.DateTime>>("CollectDate");

        /// <summary>Description de <see cref="Name"/>.</summary>
        public static readonly EntityValueProperty<LookupLeafAnalysis, LookupLeafAnalysisView, string> NameProperty = new EntityValueProperty<LookupLeafAnalysis, LookupLeafAnalysisView, string>("Name");

        /// <summary>Description de <see cref="Number"/>.</summary>
        public static readonly EntityValueProperty<LookupLeafAnalysis, LookupLeafAnalysisView, string> NumberProperty = new EntityValueProperty<LookupLeafAnalysis, LookupLeafAnalysisView, string>("Number");
    }
}
