using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Lanlavik.Data;
using Lanlavik.Rights;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Mileos;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.Mileos;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Engine.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.Mileos;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Engine.Entities;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Module principal de gestion des parcelles
    /// </summary>
    public partial class InputPlotModule : PVModule<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView>, IEnvironmentInfo, IActionModal<InputPlotModule, Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView>
    {
        /// <summary>
        /// Pour les listes déroulantes des associations des parcelles : comparer le code d'îlot et le nom sans tenir compte de la casse
        /// </summary>
        private class AssociablePlotComparer : IComparer<AssociablePlot>
        {
            /// <summary>
            /// Null x or y throws; null codes or names concatenate as empty strings.
            /// </summary>
            public int Compare(AssociablePlot x, AssociablePlot y)
            {
                // The islet code and name are concatenated before comparing, so ("A", "BC") and
                // ("AB", "C") are equal here and fall through to the kind tie-break.
                int compareValue = string.Compare(x.IsletCode + x.Name, y.IsletCode + y.Name, StringComparison.OrdinalIgnoreCase);
                if (compareValue == 0)
                {
                    // Cas particulier : si le nom de d'association et d'ilot sont identiques, le type de parcelle départage
                    if (x.PVPlotKinds == y.PVPlotKinds)
                    {
                        return 0;
                    }

                    // On a tie, a PlotWithCounting plot sorts first. When neither plot is
                    // PlotWithCounting but their kinds differ, both orders return 1, so their
                    // relative order is not consistent.
                    if (x.PVPlotKinds == PVPlotKinds.PlotWithCounting)
                    {
                        // On privilégie x au détriment de y
                        return -1;
                    }

                    // On privilégie y au détriment de x
                    return 1;
                }

                return compareValue;
            }
        }

        public class AssociablePlot
        {
            /// <summary>
            /// Id de la parcelle
            /// </summary>
            public Guid Id { get; set; }

            /// <summary>
            /// Nom de la parceslle
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// Surface de la parcelle
            /// </summary>
            public decimal Surface { get; set; }

            /// <summary>
            /// Surface formatée pour l'affcihage
            /// </summary>
            /// <remarks>
            /// équivalent à Surface, mais sous forme de string, pour éviter de reformater
            ///	tout le temps.
            /// </remarks>
            public string SurfaceFormat { get; set; }

            /// <summary>
            /// Image associée au type de parcelle
            /// </summary>
            public string PVPlotKindImageId { get; set; }

            /// <summary>
            /// Libellé du type de parcelle
            /// </summary>
            public string LongPVPlotKindLabel { get; set; }

            /// <summary>
            /// Droit associé au nom de la parcelle
            /// </summary>
            public RightType NameRightType { get; set; }

            /// <summary>
            /// Présentation du droit d'accès au type de parcelle
            /// </summary>
            public RightType PVPlotKindOverrideRightType { get; set; }

            /// <summary>
            /// Type de la parcelle
            /// </summary>
            public PVPlotKinds PVPlotKinds { get; set; }

            public EntityKey Key { get; set; }

            /// <summary>
            /// Libellé du type de parcelle pour l'affichage
            /// </summary>
            public string AssociateLabel { get; set; }

            /// <summary>
            /// Code de l'îlot
            /// </summary>
            public string IsletCode { get; set; }

            public FontWeight FontWeight { get; set; }
        }

        /// <summary>
        /// fusion des surfaces des deux plots associé
        /// </summary>
        /// <param name="mergedPlot"></param>
        /// <param name="plotsToMerge"></param>
        public static void SetSurfaceUnitIdDuringMerge(PlotView mergedPlot, IEnumerable<PlotView> plotsToMerge)
        {
            // BeginEdit is opened here and not closed in this method; ending or cancelling the
            // edit belongs to the caller.
            mergedPlot.PlotSurfaces.BeginEdit();
            IEnumerable<IGrouping<Guid, PlotView>> surfaceGrouping = plotsToMerge.GroupBy(item => item.PlotSurfaces.SurfaceUnitId);
            // With a single unit among the merged plots, that unit is kept directly. With several,
            // the unit whose plots add up to the largest total surface wins. For example, unit A
            // with 2 + 3 = 5 beats unit B with 4.
            if (surfaceGrouping.Count() > 1)
            {
                Guid surfaceUnitIdWithMaxSurface = Guid.Empty;
                // Groups whose sum is null or not above zero are never chosen. If every group sums
                // to zero or null, the unit stays Guid.Empty.
                decimal? maxSurfaceValue = 0m;

                foreach (var grouping in surfaceGrouping)
                {
                    decimal? surfaceSum = grouping.Sum(item => item.PlotSurfaces.Surface);
                    // Only a strictly greater sum replaces the current choice, so with equal
                    // totals the group met first in GroupBy order, which follows first appearance
                    // in plotsToMerge, is kept.
                    if (surfaceSum > maxSurfaceValue && surfaceSum.HasValue && maxSurfaceValue.HasValue)
                    {
                        surfaceUnitIdWithMaxSurface = grouping.Key;
                        maxSurfaceValue = surfaceSum;
                    }
                }
                
                mergedPlot.PlotSurfaces.SurfaceUnitId = surfaceUnitIdWithMaxSurface;
            }
            else
            {
                // First() throws when plotsToMerge is empty; the caller must pass at least one
                // plot.
                mergedPlot.PlotSurfaces.SurfaceUnitId = plotsToMerge.First().PlotSurfaces.SurfaceUnitId;
            }
        }

        /// <summary>
        /// Reinitialisation de la gestion des surfaces de parcelle
        /// </summary>
        /// Ajout pour la gestion des surfaces PV13 2022
        /// TH-30163
        internal void ReinitializeIsSameSurfaceUnitInGroup()
        {
            // Resets the per-plot same-surface-unit flag on every current item, whatever its
            // rights.
            foreach (PlotView item in CurrentItems)
            {
                item.PlotSurfaces.ReinitializeIsSameSurfaceUnitInGroup();
            }
        }

        /// <summary>
        /// Envoi des données et déclanche le diagnostic des parcelles pour Mileos
        /// </summary>
        internal void LaunchMileosDiagnosisAndSendDatas()
        {
            // Without a Mileos helper, the diagnosis is silently skipped.
            if (_mileosUIHelper != null)
            {
                CheckBusinessResult(_mileosUIHelper.LaunchDiagnosisAndSendDatas());
            }
        }

        /// <summary>
        /// Récupération des techniciens de la parcelles et recalculer les messages Mileos
        /// </summary>
        /// TH-32648
        public void ComputeMileosTechnician()
        {
            // Only plots whose Mileos tab is writable take part. The same filter is repeated
            // inside UpdateMileosTechnicians.
            var plotViews = CurrentItems.Where(item => item.MileosTabItemRightType == RightType.ReadWrite);

            // Previous dated technician errors are removed before the update is attempted, so a
            // failed refresh replaces the old dated message instead of stacking a second one.
            ResetMileosTechniciansErrorMessage(plotViews.Select(item => item.PlotMileos).Where(item => item.MileosMessage.IsNotNullOrEmpty()));

            DateTime? lastUpdatedDate;
            var mileosTechniciansUpdated = UpdateMileosTechnicians(out lastUpdatedDate);
            if (!mileosTechniciansUpdated)
            {
                // On failure, every read-write plot gets the message, including plots whose
                // message was empty before the reset.
                AddMileosTechniciansErrorMessage(plotViews.Select(item => item.PlotMileos), lastUpdatedDate);
            }
        }

        /// <summary>
        /// Remettre a vide les erreurs liées a MILEOS précédentes
        /// </summary>
        /// <param name="plotMileosViews"></param>
        private static void ResetMileosTechniciansErrorMessage(IEnumerable<PlotMileosView> plotMileosViews)
        {
            var separator = "\n";
            // The error resource is formatted with digit patterns in place of day, month, year,
            // hour and minute, so the same text becomes a regex matching any dated instance of the
            // message. This only works while the resource text has no other regex metacharacters
            // and the placeholder order matches AddMileosTechniciansErrorMessage.
            var invariantCultureErrorregex = Lanlavik.ApplicationResources.Instance.GetString("Core.Mileos.Message.GetTechniciansError", @"\d\d", @"\d\d", @"\d\d\d\d", @"\d\d", @"\d\d");

            foreach (var item in plotMileosViews)
            {
                // The 100 ms timeout bounds matching on long user-visible messages; a
                // RegexMatchTimeoutException escapes this method.
                var cultureErrorMatch = Regex.Match(item.MileosMessage, invariantCultureErrorregex, RegexOptions.None, TimeSpan.FromMilliseconds(100));
                if (cultureErrorMatch.Success)
                {
                    // Strips the message together with its preceding "\n" first; the second
                    // Replace then catches a message at the start of the text, where
                    // AddMileosTechniciansErrorMessage puts no separator. Reversing the order
                    // would leave a stray newline behind.
                    item.MileosMessage = item.MileosMessage.Replace(separator + cultureErrorMatch.Value, string.Empty);
                    item.MileosMessage = item.MileosMessage.Replace(cultureErrorMatch.Value, string.Empty);
                }
            }
        }
        
        /// <summary>
        /// Récupération des techniciens de la parcelles
        /// </summary>
        /// <param name="lastUpdatedDate"></param>
        /// <returns>true si mise à jour des techniciens réalisé</returns>
        /// TH-32648
        public bool UpdateMileosTechnicians(out DateTime? lastUpdatedDate)
        {
            lastUpdatedDate = default(DateTime?);
            // With no helper, the result is false with a null date, so the caller adds the
            // zero-dated error message.
            if (_mileosUIHelper == null)
            {
                return false;
            }
            
            var businessResult = _mileosUIHelper.UpdateMileosTechnicians();
            if (businessResult.IsSuccess)
            {
                // The technician lookup cache is cleared in every form before reloading, so the
                // freshly updated technicians are read instead of cached entries.
                InstanceFor<LookupMileosTechnicianDataProvider>().Invalidate();
                InstanceFor<LookupMileosTechnicianDataProvider>().InvalidateAllQueries();
                InstanceFor<LookupMileosTechnicianDataProvider>().ClearCache();

                var plotViews = CurrentItems.Where(item => item.MileosTabItemRightType == RightType.ReadWrite);

                // Read-write plots without a technician id are skipped when collecting the ids to
                // reload.
                var clientsId = plotViews.Where(item => item.PlotMileos.MileosTechnicianId.HasValue).Select(item => item.PlotMileos.MileosTechnicianId.Value).ToHashSet();

                // Only the technicians referenced by the current plots are reloaded, with primary
                // data only.
                var businessResult2 = InstanceFor<LookupMileosTechnicianDataProvider>().GetEntities(new LookupMileosTechnicianFilter { IdsToLoad = clientsId, LoadingLevel = LoadingLevel.PrimaryData });
                if (CheckBusinessResult(businessResult2))
                {
                    //on raise le champs pour qu'il soit recalculer et rafraichit l'affichage dans l'écran
                    foreach (var item in plotViews)
                    {
                        // Raising the property makes the bound technician display recompute from
                        // the reloaded lookup data.
                        PlotMileosView.MileosTechnicianIdProperty.RaiseProperty(item.PlotMileos);
                    }
                }

                // Returns true once the service update succeeded, even if reloading the lookup
                // entities failed; CheckBusinessResult handles that failure separately.
                return true;
            }
            else
            {
                // The last successful update date is only read on failure. It can be null, and
                // then the error message shows zeroed fields.
                lastUpdatedDate = _mileosUIHelper.GetTechniciansLastUpdatedDate();
                return false;
            }
        }

        /// <summary>
        /// Ajout des copiler d'erruer mileos pour l'utilisateur. Le but est que le message soit afficher meme si l'ecran est fermer directement
        /// </summary>
        /// <param name="plotMileosViews"></param>
        /// TH-32648 
        public static void AddMileosTechniciansErrorMessage(IEnumerable<PlotMileosView> plotMileosViews, DateTime? date)
        {
            string separator = "\n";
            var errorMessage = date == null
                ? Lanlavik.ApplicationResources.Instance.GetString("Core.Mileos.Message.GetTechniciansError", "00", "00", "0000", "00", "00")
                : Lanlavik.ApplicationResources.Instance.GetString("Core.Mileos.Message.GetTechniciansError", date.Value.Day.ToString("00", CultureInfo.InvariantCulture), date.Value.Month.ToString("00", CultureInfo.InvariantCulture), date.Value.Year.ToString("0000", CultureInfo.InvariantCulture), date.Value.Hour.ToString("00", CultureInfo.InvariantCulture), date.Value.Minute.ToString("00", CultureInfo.InvariantCulture));

            foreach (var item in plotMileosViews)
            {
                StringBuilder newMessageToDisplay = new StringBuilder();
                
                // The separator goes only between an existing message and the error, never before
                // the first line. This is why the reset also replaces the bare match.
                if (item.MileosMessage.IsNotNullOrEmpty())
                {
                    newMessageToDisplay.Append(item.MileosMessage);
                    newMessageToDisplay.Append(separator);
                }

                newMessageToDisplay.Append(errorMessage);

                item.MileosMessage = newMessageToDisplay.ToString();
            }
        }

        private bool FilterActionView(ActionView item)
        {
            // Keeps only the action whose id equals _currentActionId.
            return GuidHelper.IsEqual(item.Id, _currentActionId);
        }
    }
}
