/*
 * Reacts to a plot crop's harvest date change and checks a proposed destruction date against the
 * allowed range. When the harvest date changes, the handler clears date violations on all three
 * date properties and resets destruction dates for crops not flagged perennial. If the parent plot
 * asks for date tests, it then checks the date order and, only when that passes, realigns the
 * estimated harvest and sowing dates. The destruction-date changing handler records an
 * information-level violation for dates outside MinDate to MaxDate.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Contracts;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using static Lanlavik.PV.Core.Parcels.Plot.PlotRule;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// The input private plot module.
    ///</summary>
    public partial class InputPlotModule : PVModule<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView>, IEnvironmentInfo, IActionModal<InputPlotModule, Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView>
    {
        /// <summary>
        /// PlotCrop HarvestingDateProperty_Changed
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event args</param>
        private void HarvestingDateProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<PlotCrop, PlotCropView, DateTime?> e)
        {
            // Collects the violations from both consistency checks so they are reported together
            // by CheckBusinessResult.
            BusinessResult br = new BusinessResult();
            // All three date properties are cleared because each date-order violation involves two
            // of them, and a new harvest date can resolve either one.
            PlotCropView.SowingDateProperty.ClearViolations(e.EntityView);
            PlotCropView.HarvestingDateProperty.ClearViolations(e.EntityView);
            PlotCropView.DestructionDateProperty.ClearViolations(e.EntityView);

            // A null flag counts as zero here, so crops with an unknown perennial flag also lose
            // their destruction dates.
            if (e.EntityView.IsCropPerennial.GetValueOrDefault() != 1)//Ne concerne pas piérennes
            {
                e.EntityView.DestructionDate = null;   //raz pour multidates
                e.EntityView.EstimatedDestructionDate = null;//raz pour multidates
            }


            var plotView = (PlotView)e.EntityView.ParentView; //pas de problème, on est forcément dans un plot view 

            //#30432 ne concerne pas les multi-dates
            if (plotView.IsDatesToTest == 1) 
            {
                //la date de semis doit être inférieur a la date de récolte ou destruction
                ConsistencyRule.CheckNullableDateConsistency(e.EntityView.SowingDate, e.CurrentValue, e.EntityView.Entity, "SowingDate", "HarvestingDate", "Core.Parcels.Plot.%Activity%.Message.SowingAndHarvestingDateConsistencyError", br, DateComparisonType.Exact);
                // For non-perennial crops the destruction date was just set to null above, so this
                // check compares against a null destruction date.
                ConsistencyRule.CheckNullableDateConsistency(e.CurrentValue, e.EntityView.DestructionDate, e.EntityView.Entity, "HarvestingDate", "DestructionDate", "Core.Parcels.Plot.%Activity%.Message.HarvestingAndDestructionDateConsistencyError", br, DateComparisonType.Exact);
                CheckBusinessResult(br);

                //Modif #31637, 01/07/2016, prise en compte des évolutions d'état
                if (!br.HasViolations() && e.EntityView.ParentView != null)
                {
                    // Estimates are only updated from dates that passed the order checks.
                    UpdatePlotEstimatedDates(e);
                }
            }

            // Runs on every change, whether or not date tests were done or violations were found.
            UpdateIsActionsNeedRefresh(plotView);
        }

        private static void UpdatePlotEstimatedDates(UpdatablePropertyChangedEventArgs<PlotCrop, PlotCropView, DateTime?> e)
        {
            // pour récolte
            if (e.CurrentValue != null)
            {
                // The comparison is at day granularity and strict. With sowing and harvest both on
                // 1 March, the estimate keeps its old value.
                if (e.EntityView.SowingDate == null || DateHelper.IsLessThan(e.EntityView.SowingDate, e.CurrentValue, DateComparisonType.Days))
                {
                    e.EntityView.EstimatedHarvestingDate = e.CurrentValue;
                }
            }

            // pour semis
            if (e.EntityView.SowingDate == null)
            {
                if (e.EntityView.IsCropPerennial == 0
                    && (((PlotView)e.EntityView.ParentView).PlotCrop.PVPlotKind == PVPlotKinds.Forage
                    || ((PlotView)e.EntityView.ParentView).PlotCrop.PVPlotKind == PVPlotKinds.Prairie))
                {
                    // The estimated sowing date is only pulled earlier when no actual sowing date
                    // exists and the plot crop is a forage or prairie crop that is not perennial.
                    if (e.CurrentValue != null && e.EntityView.EstimatedSowingDate != null)
                    {
                        TimeSpan difference = e.CurrentValue.Value - e.EntityView.EstimatedSowingDate.Value;
                        // TimeSpan.Days is truncated and can be negative. For example, harvest 15
                        // June and estimated sowing 10 June gives 5, so the estimate moves to 5
                        // June. An estimate later than the harvest also gives a value below 10.
                        if (difference.Days < 10)
                        {
                            e.EntityView.EstimatedSowingDate = e.CurrentValue.Value.AddDays(-10);
                        }
                    }
                }
            }
            else if (!DateHelper.IsEqualTo(e.EntityView.SowingDate, e.EntityView.EstimatedSowingDate, DateComparisonType.Days)) //donn a date passe a l'estimé aussi...
            {
                // The actual sowing date is copied into the estimate only when it falls before the
                // new harvest date.
                if (DateHelper.IsLessThan(e.EntityView.SowingDate, e.CurrentValue, DateComparisonType.Days))
                {
                    e.EntityView.EstimatedSowingDate = e.EntityView.SowingDate;
                }
            }
        }

        private void DestructionDateProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<PlotCrop, PlotCropView, DateTime?> e)
        {
            // Earlier results on the view are dropped so that an outdated range error does not
            // remain after a new proposal.
            e.EntityView.ClearBusinessResult();
            if (DateHelper.IsLessThan(e.ProposedValue, MinDate, DateComparisonType.Days) ||
               DateHelper.IsGreaterThan(e.ProposedValue, MaxDate, DateComparisonType.Days))
            {
                string[] messageParams = { MinDate.ToShortDateString(), MaxDate.ToShortDateString() };
                // The violation is attached to this entity's DestructionDate property, with the
                // minimum and maximum dates as message parameters.
                e.BusinessResult.EntitiesRef[e.EntityView.Entity].PropertiesRef["DestructionDate"].Violations.Add(BusinessErrorKindsPV.EntityRef.EntityRefBase, BusinessViolationLevel.Information, "Core.Parcels.Plot.Message.DateRangeError", messageParams);
            }
        }
    }
}
