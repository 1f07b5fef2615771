/*
 * Shows the fertilizer lookup list. Entries come from LookupFertiFertilizerDataProvider using the
 * module's filter parameters, and each entry is displayed by its name. The module also exposes an
 * add command that notifies the supply footer to create a new item.
 */
using System.Collections.Generic;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common.Supply.Fertilizer;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Core.Supply;

namespace Lanlavik.PV.Core.Supply.Fertilizer {
    public class LookupFertiFertilizerModule : UICustomLookupModule<LookupFertiFertilizerModule, LookupFertiFertilizer, System.Guid, LookupFertiFertilizerFilter> {
        public LookupFertiFertilizerModule() {

        }

        /// <summary>
        /// Binds the AddFertiCommand view command to the static handler below.
        /// </summary>
        public static readonly ViewCommandProperty<LookupFertiFertilizerModule> AddFertiCommandProperty =
            new ViewCommandProperty<LookupFertiFertilizerModule>("AddFertiCommand", AddFertiCommandProperty_Execute);

        private static void AddFertiCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<LookupFertiFertilizerModule> e) {
            SupplyFooterNotifierEventArgs eventArgs = new SupplyFooterNotifierEventArgs();
            // Only NotifierLevel is set, to New; every other argument keeps its default value.
            eventArgs.NotifierLevel = Common.FooterNotifierLevel.New;
            e.EntityView.InstanceFor<UINotifier<SupplyFooterNotifierEventArgs>>(SupplyFooterNotifierDescriptions.SupplyFooterNotifierDescription).Notify(eventArgs);
        }

        /// <summary>
        /// Gets the AddFerti command.
        /// 
        /// </summary>
        public ViewCommand AddFertiCommand {
            get {
                // Returns the command instance stored under AddFertiCommandProperty.
                return this.GetValue<Lanlavik.Windows.Input.ViewCommand>((IInputPropertyDescriptor<Lanlavik.Windows.Input.ViewCommand>)LookupFertiFertilizerModule.AddFertiCommandProperty);
            }
        }


        protected override IEnumerable<LookupFertiFertilizer> LoadEntities() {
            BusinessResult result;

            // Params.Entity acts as the filter. A result with violations is thrown before any
            // entities are returned.
            var entities = this.InstanceFor<LookupFertiFertilizerDataProvider>().GetEntities(this.Params.Entity, out result);
            if (result.HasViolations()) {
                base.ThrowBusinessResult(result);
            }

            return entities;
        }

        protected override LookupFertiFertilizer KeyToEntity(System.Guid key) {
            // Resolves a single key through the same provider that fills the list.
            return this.InstanceFor<LookupFertiFertilizerDataProvider>().GetEntity(key);
        }

        protected override string ViewToText(EntityViewBase<LookupFertiFertilizer> view) {
            // The lookup's text is the entry's Name, the same field used to sort and to match by
            // filter value.
            return view.Entity.Name;
        }
    }
}
