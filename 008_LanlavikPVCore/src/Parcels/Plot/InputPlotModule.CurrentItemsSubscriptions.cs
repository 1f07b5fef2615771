/*
 * Connects the plot input module's handlers to events raised by its current-items property and by
 * lazily loaded view properties. SubscribeCurrentItemsEvents covers deleting, adding, inserting,
 * current-item changes, filtering and changes to the sort descriptions of CurrentItems.
 * SubscribeLazyLoadingEvents hooks the load-on-visible events of five plot properties and one
 * action property. Both methods only attach delegates; the handlers are defined elsewhere in this
 * partial class.
 */
using System;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows.Data;
using Lanlavik.Windows;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Core.Action;
using System.Windows;

namespace Lanlavik.PV.Core.Parcels.Plot
{
	public partial class InputPlotModule : PVModule<Common.Parcels.Plot.Plot, PlotView>, IEnvironmentInfo, IActionModal<InputPlotModule, Common.Parcels.Plot.Plot, PlotView>
	{
        /// <summary>
        /// Each += adds another delegate, so calling this twice makes every handler run twice per
        /// event; call it once per module. The sort-descriptions subscription goes through an
        /// INotifyCollectionChanged cast, which throws InvalidCastException if that collection does
        /// not implement the interface.
        /// </summary>
        private void SubscribeCurrentItemsEvents()
        {
            CurrentItemsProperty.DeleteRequestMessage += new EventHandler<DeleteRequestMessageEventArgs<PlotView>>(CurrentItemsProperty_DeleteRequestMessage);
            CurrentItemsProperty.DeleteItems += new EventHandler<DeleteItemsEventArgs<PlotView>>(CurrentItemsProperty_DeleteItems);
            CurrentItemsProperty.PreviewDeleteItems += new EventHandler<PreviewDeleteItemsEventArgs<PlotView>>(CurrentItemsProperty_PreviewDeleteItems);
            CurrentItemsProperty.PreviewAddItem += new EventHandler<PreviewAddItemEventArgs<PlotView>>(CurrentItemsProperty_PreviewAddItem);
            CurrentItemsProperty.AddItem += new EventHandler<AddItemEventArgs<PlotView>>(CurrentItemsProperty_AddItem);
            CurrentItemsProperty.PreviewInsertItem += new EventHandler<PreviewInsertItemEventArgs<PlotView>>(CurrentItemsProperty_PreviewInsertItem);
            CurrentItemsProperty.InsertItem += new EventHandler<InsertItemEventArgs<PlotView>>(CurrentItemsProperty_InsertItem);
            CurrentItemsProperty.PreviewCurrentItemChange += new EventHandler<PreviewCurrentItemChangeEventArgs<PlotView>>(CurrentItemsProperty_PreviewCurrentItemChange);
            CurrentItemsProperty.CurrentItemChange += new EventHandler<CurrentItemChangeEventArgs<PlotView>>(CurrentItemsProperty_CurrentItemChange);
            ((System.Collections.Specialized.INotifyCollectionChanged)this.CurrentItems.SortDescriptions).CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(InputPlotModule_CollectionChanged);
            // Filtering is the only case here with just a preview event subscribed and no matching
            // after-the-fact event.
            CurrentItemsProperty.PreviewFilter += new EventHandler<PreviewFilterEventArgs<PlotView>>(CurrentItemsProperty_PreviewFilter);
        }

        /// <summary>
        /// These properties are reached through the type names PlotView and ActionView, so each
        /// delegate is held by a type-level object and keeps this module referenced while it stays
        /// attached. The once-only rule above applies here too.
        /// </summary>
        private void SubscribeLazyLoadingEvents()
        {
            PlotView.PlotHistoryProperty.LoadingValueOnVisible += new EventHandler<LoadingOnVisibleEventArgs<PlotView>>(PlotHistoryProperty_LoadingValueOnVisible);
            PlotView.ActionsProperty.LoadingValueOnVisible += new EventHandler<LoadingOnVisibleEventArgs<PlotView>>(ActionsProperty_LoadingValueOnVisible);
            // This event belongs to ActionView rather than PlotView, so its handler receives event
            // args typed for actions.
            Action.InputAction.ActionView.ActionSummaryProperty.LoadingValueOnVisible += new EventHandler<LoadingOnVisibleEventArgs<Action.InputAction.ActionView>>(ActionSummaryProperty_LoadingValueOnVisible);
            PlotView.PlotCadastralPlotsProperty.LoadingValueOnVisible += new EventHandler<LoadingOnVisibleEventArgs<PlotView>>(PlotCadastralPlotsProperty_LoadingValueOnVisible);
            PlotView.PlantedGrapesProperty.LoadingValueOnVisible += new EventHandler<LoadingOnVisibleEventArgs<PlotView>>(PlantedGrapesProperty_LoadingValueOnVisible);
            PlotView.IntraPlotDataCategoriesProperty.LoadingValueOnVisible += new EventHandler<LoadingOnVisibleEventArgs<PlotView>>(IntraPlotDataCategoriesProperty_LoadingValueOnVisible);
        }
    }
}
