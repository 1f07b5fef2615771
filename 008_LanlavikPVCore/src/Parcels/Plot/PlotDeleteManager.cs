/*
 * Deletes plots and traces through the input plot service and turns the violations returned for
 * each entity into warnings. Init picks the resource path for delete messages from whether the
 * selection holds plots, traces or both. Three methods test the same condition:
 * IsExternalOrganisme is true and function "129" is not Visible. When it holds, DeletePlots gets a
 * flag, UsingWarning violations are reported and counted as undeletable, and the confirmation
 * prompt is the base one. Otherwise the prompt first asks CheckPlotsUsed and puts the usage
 * warnings before the base text. GetPlotViewsFromBR maps violations back to the selected views by
 * entity key.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public class PlotDeleteManager : EntityDeleteManager<Lanlavik.PV.Common.Parcels.Plot.Plot, InputPlot.PlotView, Guid>
    {
        public PlotDeleteManager(UIListModule<Lanlavik.PV.Common.Parcels.Plot.Plot, InputPlot.PlotView> module) : base(module)
        {
            Init();
        }

        public PlotDeleteManager(ReadOnlyCollection<InputPlot.PlotView> selectedItems) : base(selectedItems)
        {
            Init();
        }

        private void Init()
        {
            // An empty selection makes both flags true, and hasNoPlot wins, so the
            // "Core.Map.UIMapForm" path is used.
            var hasNoPlot = !DeletedViews.Any(plot => !plot.IsTrace);
            var hasNoTrace = !DeletedViews.Any(plot => plot.IsTrace);

            // Selection of traces only; only plots gets the plot path and a mix gets the trace
            // path.
            if (hasNoPlot)
            {
                DeleteMessagesPath = "Core.Map.UIMapForm";
            }
            else if (hasNoTrace)
            {
                DeleteMessagesPath = "Core.Parcels.Plot";
            }
            else
            {
                DeleteMessagesPath = "Core.Parcels.Plot.Trace";
            }
        }

        public BusinessResult DeleteEntities(HashSet<Guid> ids)
        {
            BusinessResult br;
            // The override fills br through its out parameter.
            this.DeleteEntities(ids.ToList(), out br);
            return br;
        }

        protected override void DeleteEntities(List<Guid> ids, out BusinessResult businessResult)
        {
            // A missing function makes ?. give null, which is not Visible, so it counts the same
            // as a hidden function.
            var masquerReservationNPKHandicaped = FunctionManagerClientHelper.IsExternalOrganisme(FunctionManager.Instance) && FunctionManager.Instance.GetFunction("129")?.RightType != RightType.Visible;
            businessResult = ServiceProviderHelper<IInputPlotService>.Instance.DeletePlots(new HashSet<Guid>(ids), masquerReservationNPKHandicaped);
            // Warnings are added only when the service returned entity references.
            if (businessResult.EntitiesRef.Any())
            {
                var plotViews = GetPlotViewsFromBR(businessResult, BusinessErrorKindsPV.EntityRef.UsingError);
                // Zero matched views adds nothing. One view is named, two to five are listed one
                // per line, and more than five are given only as a count. For example, three
                // blocked plots produce three lines of the form "    - name".
                switch (plotViews.Count)
                {
                    case 1:
                        businessResult.AddWarning(BusinessErrorKindsPV.EntityRef.UsingError, "Core.Parcels.Plot.Message.MessageUndeletedOneEntity", GetName(plotViews.First()));
                        break;
                    case var count when count > 1 && count <= 5:
                        var sb = new StringBuilder();
                        foreach (var plotView in plotViews)
                        {
                            sb.AppendLine().Append("    - ").Append(GetName(plotView));
                        }
                        sb.AppendLine();
                        businessResult.AddWarning(BusinessErrorKindsPV.EntityRef.UsingError, "Core.Parcels.Plot.Message.MessageUndeletedSmallList", sb.ToString());
                        break;
                    case var count when count > 5:
                        businessResult.AddWarning(BusinessErrorKindsPV.EntityRef.UsingError, "Core.Parcels.Plot.Message.MessageUndeletedLargeList", plotViews.Count);
                        break;
                }

                // UsingWarning violations are reported only in this mode, and the wording is the
                // same for each count.
                if (masquerReservationNPKHandicaped)
                {
                    plotViews = GetPlotViewsFromBR(businessResult, BusinessErrorKindsPV.EntityRef.UsingWarning);
                    switch (plotViews.Count)
                    {
                        case 1:
                            businessResult.AddWarning(BusinessErrorKindsPV.EntityRef.UsingWarning, "Core.Parcels.Plot.Message.MessageUndeletedBecauseNPKOneEntity", GetName(plotViews.First()));
                            break;
                        case var count when count > 1 && count <= 5:
                            var sb = new StringBuilder();
                            foreach (var plotView in plotViews)
                            {
                                sb.AppendLine().Append("    - ").Append(GetName(plotView));
                            }
                            businessResult.AddWarning(BusinessErrorKindsPV.EntityRef.UsingWarning, "Core.Parcels.Plot.Message.MessageUndeletedBecauseNPKSmallList", sb.ToString());
                            break;
                        case var count when count > 5:
                            businessResult.AddWarning(BusinessErrorKindsPV.EntityRef.UsingWarning, "Core.Parcels.Plot.Message.MessageUndeletedBecauseNPKLargeList", plotViews.Count);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Unnamed traces get a resource text. Otherwise the result is the name, with " - " and the
        /// crop name added when there is a crop, for example "North field - Wheat". A named trace
        /// follows the same rule.
        /// </summary>
        protected override string GetName(PlotView view)
        {
            if (view.IsTrace && string.IsNullOrEmpty(view.PlotDescription.Name))
            {
                return ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.TraceWithoutName");
            }
            if (string.IsNullOrEmpty(view.PlotCrop.CropName))
            {
                return view.PlotDescription.Name;
            }
            return view.PlotDescription.Name + " - " + view.PlotCrop.CropName;
        }

        /// <summary>
        /// Adds UsingWarning violations whose EntityRefKey is not yet present, so each entity is
        /// listed once beside the base violations.
        /// </summary>
        protected override BusinessViolationCollection GetUndeletableEntityViolations(BusinessResult businessResult)
        {
            BusinessViolationCollection undeletableEntityViolations = base.GetUndeletableEntityViolations(businessResult);
            if (FunctionManagerClientHelper.IsExternalOrganisme(FunctionManager.Instance) && FunctionManager.Instance.GetFunction("129")?.RightType != RightType.Visible)
            {
                foreach (var usingWarningViolation in businessResult.EntitiesRef.SelectMany(entityRef => entityRef.AllViolations(BusinessErrorKindsPV.EntityRef.UsingWarning)))
                {
                    if (undeletableEntityViolations.All(v => !Equals(v.EntityRefKey, usingWarningViolation.EntityRefKey)))
                    {
                        undeletableEntityViolations.Add(usingWarningViolation);
                    }
                }
            }
            
            return undeletableEntityViolations;
        }

        /// <summary>
        /// For each violation of the given kind, takes the first selected view with an equal
        /// EntityKey. Violations for entities outside the selection are dropped, and an entity with
        /// several such violations appears once per violation.
        /// </summary>
        private List<InputPlot.PlotView> GetPlotViewsFromBR(BusinessResult businessResult, int errorKind)
        {
            var plotviews = new List<InputPlot.PlotView>();
            if (businessResult.EntitiesRef.Any())
            {
                foreach (EntityRef entityRef in businessResult.EntitiesRef)
                    {
                        foreach (BusinessViolation violation in entityRef.AllViolations(errorKind))
                        {
                            var plotView = DeletedViews.FirstOrDefault((InputPlot.PlotView item) => EntityKey.Create(item.Entity).Equals(violation.EntityRefKey));
                            if (plotView != null)
                                plotviews.Add(plotView);
                        }
                    }
            }
            return plotviews;
        }

        /// <summary>
        /// Outside the restricted mode this asks the service, before any delete, whether the
        /// selected plots are in use.
        /// </summary>
        public override string GetDeleteRequestMessage(bool withReadOnlyItems)
        {
            var message = string.Empty;
            if (FunctionManagerClientHelper.IsExternalOrganisme(FunctionManager.Instance) && FunctionManager.Instance.GetFunction("129")?.RightType != RightType.Visible)
            {
                return base.GetDeleteRequestMessage(withReadOnlyItems);
            }
            BusinessResult businessResult = ServiceProviderHelper<IInputPlotService>.Instance.CheckPlotsUsed(new HashSet<Guid>(GetEntityIds()));
            List<InputPlot.PlotView> plotviews=GetPlotViewsFromBR(businessResult,BusinessErrorKindsPV.EntityRef.UsingWarning);
            // With no usage warnings, the prompt is just the base message.
            if (plotviews.IsEmpty())
                return base.GetDeleteRequestMessage(withReadOnlyItems);

            var sb = new StringBuilder(message);
            switch (plotviews.Count)
            {
                case 1:
                    sb.Append(
                        ApplicationResources.Instance.GetString(
                            "Core.Parcels.Plot.Message.MessageUndeleteWarnigBecauseNPKOneEntity",
                            GetName(plotviews.First())));
                    break;
                case var count when count > 1 && count <= 5:
                    var sb2 = new StringBuilder();
                    // Walks DeletedViews so the list follows selection order, matching warning
                    // views by PlotId.
                    foreach (var deletedView in this.DeletedViews)
                    {
                        var warningView = plotviews.Find(v => object.Equals(v.PlotId, deletedView.PlotId));
                        if (warningView != null)
                        {
                            sb2.AppendLine().Append(" - ").Append(GetName(warningView));
                        }
                    }

                    sb.Append(
                        ApplicationResources.Instance.GetString(
                            "Core.Parcels.Plot.Message.MessageUndeleteWarningBecauseNPKSmallList", sb2.ToString()));

                    break;
                case var count when count > 5:
                    sb.Append(
                        ApplicationResources.Instance.GetString(
                            "Core.Parcels.Plot.Message.MessageUndeleteWarningBecauseNPKLargeList", plotviews.Count));
                    break;
            }

            // Entity holds "WithAdviceActions" only while the base message is built and is reset
            // to null afterwards.
            this.Entity = "WithAdviceActions";
            sb.AppendLine();
            // The base confirmation text follows the warning, after a line break.
            StringHelper.AppendMessage(sb, base.GetDeleteRequestMessage(withReadOnlyItems));
            this.Entity = null;

            message = sb.ToString();

            return message;
        }
    }
}
