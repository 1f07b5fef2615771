/*
 * Reacts to edits on plot fields in the plot input module. Handlers are attached to the Changing
 * and Changed events of plot view properties: Changing handlers see the proposed value before it
 * is applied, and Changed handlers see the new and old values afterwards. Several description
 * changes are passed on to CopyPlotData. A traceability validation toggle stamps or clears the
 * validation date and user and sets or clears SftpPlot. A PAC number is checked with the plot
 * service when the user types it, and after a change the ids of plots to reload are collected in
 * _idsToReload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Contracts;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public partial class InputPlotModule : PVModule<Common.Parcels.Plot.Plot, InputPlot.PlotView>, IEnvironmentInfo, IActionModal<InputPlotModule, Common.Parcels.Plot.Plot, InputPlot.PlotView>
    {
        /// <summary>
        /// The plot whose traceability was just validated, to send by SFTP once the plots are saved (when the plot
        /// settings ask for it); null when there is none to send.
        /// </summary>
        internal InputPlot.PlotView SftpPlot { get; set; }

        /// <summary>
        /// Standard C# event semantics apply, so calling this more than once attaches each handler
        /// again and every change would then be handled several times. The irrigation water
        /// analysis event comes from the analysis view, and all the others come from the
        /// description view.
        /// </summary>
        private void SubscribePlotDescriptionEvents()
        {
            InputPlot.PlotDescriptionView.FarmIdProperty.Changing += FarmIdProperty_Changing;
            InputPlot.PlotDescriptionView.FarmIdProperty.Changed += FarmIdProperty_Changed;
            InputPlot.PlotDescriptionView.IsletIdProperty.Changed += IsletIdProperty_Changed;
            InputPlot.PlotDescriptionView.BlockNumberProperty.Changed += BlockNumberProperty_Changed;
            InputPlot.PlotDescriptionView.CityIdProperty.Changing += CityIdProperty_Changing;
            InputPlot.PlotDescriptionView.CityIdProperty.Changed += CityIdProperty_Changed;
            InputPlot.PlotDescriptionView.NameProperty.Changed += NameProperty_Changed;
            InputPlot.PlotDescriptionView.EDICodeProperty.Changed += EDICodeProperty_Changed;
            InputPlot.PlotDescriptionView.SoilAnalysisIdProperty.Changed += SoilAnalysisIdProperty_Changed;
            InputPlot.PlotPtAnalysisView.IrrigationWaterAnalysisIdProperty.Changed += IrrigationWaterAnalysisIdProperty_Changed;
            InputPlot.PlotDescriptionView.SoilKindIdProperty.Changed += SoilKindIdProperty_Changed;
            InputPlot.PlotDescriptionView.PreviousPlotIdProperty.Changed += PreviousPlotIdProperty_Changed;
            InputPlot.PlotDescriptionView.IsSensitiveAreaProperty.Changed += IsSensitiveAreaProperty_Changed;
            InputPlot.PlotDescriptionView.IsDrainedProperty.Changed += IsDrainedProperty_Changed;
            InputPlot.PlotDescriptionView.OrganicAgricultureConductIdProperty.Changed += OrganicAgricultureConductIdProperty_Changed;
        }

        /// <summary>
        /// Static, so it reaches the module only through the event's entity view.
        /// </summary>
        private static void IsValidProperty_Changed(object sender,
        UpdatablePropertyChangedEventArgs<Common.Parcels.Plot.TracabilityValidation, InputPlot.TracabilityValidationView
        , bool?> e)
        {
            var plot = e.EntityView.ParentView as InputPlot.PlotView;

            // A null value means the flag was unset, so the date, the user and SftpPlot are all
            // left unchanged.
            if (e.CurrentValue.HasValue)
            {
                // Groups the date and user changes below into a single edit that is closed by
                // EndEdit at the end of the block.
                plot.TracabilityValidation.BeginEdit();
                var value = e.CurrentValue.Value;
                if (value)
                {
                    // The time is stored in UTC, not local time.
                    plot.TracabilityValidation.ValidationDate = DateTime.UtcNow;
                    e.EntityView.UserId = PVContextManager.AuthenticatedUser.Id;
                    // Queues the plot for SFTP only when the plot settings request it, and
                    // otherwise leaves SftpPlot as it was.
                    if (e.EntityView.Module is InputPlotModule && (e.EntityView.Module as InputPlotModule).PlotSettings.IsSendOnSFTPTracabilityEdition)
                    {
                        (e.EntityView.Module as InputPlotModule).SftpPlot = plot;
                    }
                }
                else
                {
                    // Unvalidating clears both the date and the user, and it clears SftpPlot
                    // whatever the setting is.
                    plot.TracabilityValidation.ValidationDate = null;
                    plot.TracabilityValidation.UserId = null;
                    if (e.EntityView.Module is InputPlotModule)
                    {
                        (e.EntityView.Module as InputPlotModule).SftpPlot = null;
                    }
                }
                plot.TracabilityValidation.EndEdit();
            }
        }

        /// <summary>
        /// Passes the new value to CopyPlotData even when it is null. IsDrainedProperty_Changed
        /// below works the same way.
        /// </summary>
        private void OrganicAgricultureConductIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Common.Parcels.Plot.PlotDescription, InputPlot.PlotDescriptionView, OrganicAgricultureConduct?> e)
        {
            var plot = e.EntityView.ParentView as InputPlot.PlotView;
            CopyPlotData(plot, e.Property.Name, e.CurrentValue);
        }


        private void IsDrainedProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Common.Parcels.Plot.PlotDescription, InputPlot.PlotDescriptionView, bool?> e)
        {
            var plot = e.EntityView.ParentView as InputPlot.PlotView;
            CopyPlotData(plot, e.Property.Name, e.CurrentValue);
        }

        private void PACNumberProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<Common.Parcels.Plot.PlotPAC, InputPlot.PlotPACView, int?> e)
        {
            // Values set by code skip the service check, so only user input triggers the server
            // round trip.
            if (e.PropertyChangeTrigger == PropertyChangeTrigger.User)
            {
                // Both a proposed number and an islet on the current item are needed. If
                // PlotDescription is missing, the ?. yields null and no check runs.
                if (e.ProposedValue != null && CurrentItems.CurrentItem.PlotDescription?.IsletId != null)
                {
                    BusinessResult resSearch = new BusinessResult();

                    // Builds a minimal plot that carries only the current id, its islet and the
                    // proposed number, which is just enough for the service to compare against
                    // other plots.
                    Common.Parcels.Plot.Plot findplot = new Common.Parcels.Plot.Plot
                    {
                        Id = CurrentItems.CurrentItem.Id,
                        PlotDescription = new Common.Parcels.Plot.PlotDescription
                        {
                            IsletId = CurrentItems.CurrentItem.PlotDescription.IsletId,
                        },
                        PlotPAC = new Common.Parcels.Plot.PlotPAC
                        {
                            PACNumber = e.ProposedValue
                        }
                    };

                    resSearch.Merge(ServiceProviderHelper<IInputPlotService>.Instance.CheckPacNumberPlot(findplot));
                    // The result goes to CheckBusinessResult only when it holds violations, so an
                    // accepted number produces no further call.
                    if (resSearch.HasViolations())
                        CheckBusinessResult(resSearch);
                }
            }
        }

        /// <summary>
        /// Decides at most one plot id to reload and adds it to _idsToReload, which is the only
        /// state this handler changes.
        /// </summary>
        private void PACNumberProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Common.Parcels.Plot.PlotPAC, InputPlot.PlotPACView, int?> e)
        {
            // It stays null when neither branch below finds a plot, and in that case nothing is
            // queued.
            Guid? idToReload = null;
            if (e.EntityView.ParentView is InputPlot.PlotView)
            {
                //si PAC n'as pas de valeur, on utilise l'ancienne
                if (e.CurrentValue == null)
                    idToReload = ((InputPlot.PlotView)e.EntityView.ParentView).Id;
            }
            if (e.EntityView.ParentView is InputPlot.PlotView)
            {
                // Si une valeur est renseigné
                if (e.CurrentValue != null)
                {
                    // Si l'ancienne n'est pas null
                    if (e.OldValue != null)
                    {
                        // Si la nouvelle est différente de l'ancienne
                        if (e.CurrentValue.GetValueOrDefault() != e.OldValue.GetValueOrDefault() || e.CurrentValue == null != (e.OldValue == null))
                        {
                            // On cherche les plot dont l'ancienne valeur était liée
                            var plotView = e.EntityView.ParentView as InputPlot.PlotView;
                            // Looks for specification plots on the same islet that are associated
                            // with this plot through PACAssociatedPlotSpecificationId.
                            var selectedPlot = CurrentItems
                                .Where(p => p.PlotCrop.PVPlotKind == Common.Parcels.Plot.PVPlotKinds.Specification
                                         && p.PlotDescription.IsletId.Equals(plotView.PlotDescription.IsletId)
                                         && p.PlotPAC.IsAssociatedPlotSpecification
                                         && p.PlotPAC.PACAssociatedPlotSpecificationId.Equals(plotView.Id));
                            // Only the first match is queued, even if several plots meet the
                            // conditions.
                            if (selectedPlot.Any())
                                // Reload si on le trouve
                                idToReload = selectedPlot.First().Id;
                        }
                    }
                }
            }
            if (idToReload != null)
            {
                // The set is created on first use, and because it is a HashSet, an id queued twice
                // is kept only once.
                if (_idsToReload == null)
                    _idsToReload = new HashSet<Guid>();
                _idsToReload.Add(idToReload.Value);
            }
        }
    }
}
