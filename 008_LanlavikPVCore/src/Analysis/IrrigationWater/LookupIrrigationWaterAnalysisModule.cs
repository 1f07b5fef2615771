/*
 * Lists irrigation water analyses: entities are loaded through a data provider that is looked up
 * by description, each view is shown as its name and short date, and an add command opens a new
 * analysis. A footer notifier is involved three times. At the Visibility level it decides whether
 * the add button shows. At the Functionality level its listeners can cancel the add or say that it
 * comes from a plot. At the FunctionalityWithEntity level it is told the id of the saved analysis.
 * One event args object carries data between the last two notifications.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using Lanlavik.ComponentModel;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Analysis.IrrigationWater;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Action;

namespace Lanlavik.PV.Core.Analysis.IrrigationWater
{
	/// <summary>
	/// Liste des analyses d'eau d'irrigation.
	/// </summary>
  public class LookupIrrigationWaterAnalysisModule : LookupModuleBase<LookupIrrigationWaterAnalysisModule, LookupIrrigationWaterAnalysis, LookupIrrigationWaterAnalysisView, Guid, LookupIrrigationWaterAnalysisFilter, EntityViewBase<LookupIrrigationWaterAnalysisFilter>>
  {
		#region Properties
		public static readonly ViewCommandProperty<LookupIrrigationWaterAnalysisModule> AddIrrigationWaterAnalysisCommandProperty = new ViewCommandProperty<LookupIrrigationWaterAnalysisModule>("AddIrrigationWaterAnalysisCommand", AddIrrigationWaterAnalysisCommandProperty_Execute);
		public ViewCommand AddIrrigationWaterAnalysisCommand
    {
			get
      {
				return GetValue(AddIrrigationWaterAnalysisCommandProperty);
			}
		}

		public Visibility CanAddOverrideVisibility
    {
      get
      {
        // A new args object is built and sent to the notifier each time this property is read.
        var eventArgs = new IrrigationWaterAnalysisFooterNotifierEventArgs();
        eventArgs.NotifierLevel = FooterNotifierLevel.Visibility;

        InstanceFor<UINotifier<IrrigationWaterAnalysisFooterNotifierEventArgs>>(AnalysisFooterNotifierDescriptions.IrrigationWaterAnalysisFooterNotifierDescription).Notify(eventArgs);

        // Visible only when a listener sets CanExecute to true and the current user also has
        // creation rights for function "6"; if either fails, the button is Collapsed.
        if ((eventArgs.CanExecute == true) && (FunctionManagerClientHelper.IsRightTypeCreation(Windows.Rights.FunctionManager.Instance, "6") == true))
          return Visibility.Visible;

        return Visibility.Collapsed;
      }
    }
    #endregion

    #region Command handlers
    private static void AddIrrigationWaterAnalysisCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<LookupIrrigationWaterAnalysisModule> e)
    {
      // On notifie l'UI du filtre pour tenir compte d'éventuels filtres existants.
      var irrigationWaterAnalysisFooterNotifierEventArgs = new IrrigationWaterAnalysisFooterNotifierEventArgs();
      irrigationWaterAnalysisFooterNotifierEventArgs.NotifierLevel = FooterNotifierLevel.Functionality;
      e.EntityView.InstanceFor<UINotifier<IrrigationWaterAnalysisFooterNotifierEventArgs>>(AnalysisFooterNotifierDescriptions.IrrigationWaterAnalysisFooterNotifierDescription).Notify(irrigationWaterAnalysisFooterNotifierEventArgs);

      // Listeners can stop the add here, before any input module or dialog is created.
      if (irrigationWaterAnalysisFooterNotifierEventArgs.CancelAdd == true)
        return;

      var module = new InputIrrigationWaterAnalysisModule();
      try
      {
        // Set before NewIrrigationWaterAnalysis so that creating the new item can see it; the
        // finally block puts it back to false even if the dialog throws.
        module.IsAddedFromPlot = irrigationWaterAnalysisFooterNotifierEventArgs.IsAddedFromPlot;
        module.NewIrrigationWaterAnalysis(irrigationWaterAnalysisFooterNotifierEventArgs);

        var form = new InputIrrigationWaterAnalysisDetailControl();
        // The detail control binds to the same CurrentItems collection that is checked after the
        // dialog closes.
        form.DataContext = module.CurrentItems;

        using (var dialog = new UIModalForm(module, form, ApplicationResources.Instance.GetString("Core.Analysis.IrrigationWater.InputIrrigationWaterAnalysisForm.NewIrrigationWaterAnalysisTitle")))
        {
          if (dialog.ShowDialog(false) == Windows.DialogResult.Ok)
          {
            // Listeners hear about the added entity only when the dialog returns Ok and the
            // current item has a non-empty Id; Cancel or an unsaved item sends nothing.
            if ((module.CurrentItems.CurrentItem != null) && (module.CurrentItems.CurrentItem.Id != Guid.Empty))
            {
              // Reuses the first args object, so values that listeners set earlier are still
              // present in this second notification.
              irrigationWaterAnalysisFooterNotifierEventArgs.NotifierLevel = FooterNotifierLevel.FunctionalityWithEntity;
              irrigationWaterAnalysisFooterNotifierEventArgs.AddedEntityId = module.CurrentItems.CurrentItem.Id;

              e.EntityView.InstanceFor<UINotifier<IrrigationWaterAnalysisFooterNotifierEventArgs>>(AnalysisFooterNotifierDescriptions.IrrigationWaterAnalysisFooterNotifierDescription).Notify(irrigationWaterAnalysisFooterNotifierEventArgs);
            }
          }
        }
      }
      finally
      {
        module.IsAddedFromPlot = false;
      }
    }
    #endregion

    #region Overrides
    protected override LookupIrrigationWaterAnalysis KeyToEntity(Guid key)
    {
			// Resolves a single entity by its Guid through the same provider that LoadEntities
			// uses.
			return InstanceFor<LookupIrrigationWaterAnalysisDataProvider>(LookupIrrigationWaterAnalysisDataProvider.Description).GetEntity(key);
		}

    protected override IEnumerable<LookupIrrigationWaterAnalysis> LoadEntities()
    {
			Data.BusinessResult result;

			var entities = InstanceFor<LookupIrrigationWaterAnalysisDataProvider>(LookupIrrigationWaterAnalysisDataProvider.Description).GetEntities(Params.Entity, out result);
			// The business result is checked before the entities are returned, so a failed load is
			// handled there instead of in the caller.
			CheckBusinessResult(result);

			return entities;
		}

    protected override string ViewToText(LookupIrrigationWaterAnalysisView view)
    {
			// The name and the analysis date, formatted with "d" as a short date in the current
			// culture, are passed as arguments to a localized resource pattern.
			return ApplicationResources.Instance.GetString("Core.Analysis.IrrigationWater.InputIrrigationWaterAnalysisForm.IrrigationWaterAnalysisNameAndDate", view.Name, string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0:d}", view.AnalysisDate));
		}
    #endregion
  }
}
