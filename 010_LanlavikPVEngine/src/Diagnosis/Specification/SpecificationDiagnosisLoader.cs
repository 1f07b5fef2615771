/*
 * Loads specification diagnosis data for a set of plot ids through static
 * SpecificationDiagnosisDalService calls over the Conn connection, then joins child rows onto
 * their parents in memory. Actions are built in stages: action ids from plots, then actions,
 * action plots, products and product plots, matched by ActionId (and product plots also by
 * SupplyId). Plots get their specifications matched on plot Id. Each stage's BusinessResult is
 * merged into the returned one, and a failed or empty parent stage skips the stages after it. The
 * remaining methods hand their arguments straight to the data layer.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Engine.SpecificationDiagnosis;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Engine.Diagnosis.Specification;

/// <inheritdoc/>
public class SpecificationDiagnosisLoader : ISpecificationDiagnosisLoader
{
    /// <inheritdoc/>
    public ConnectBase Conn { get; set; }

    /// <inheritdoc/>
    public BusinessResult<List<SpecificationDiagnosisAction>> LoadSpecificationDiagnosisActions(HashSet<Guid> plotIds)
    {
        var brActions = new BusinessResult<List<SpecificationDiagnosisAction>>();
        HashSet<Guid> actionIds = [];

        // Chargement des identifiants des actions spécifiques aux parcelles soumises
        var brActionIdsFromPlotIds = SpecificationDiagnosisDalService.LoadActionIdsFromPlotIds(plotIds, Conn);
        // The merge carries the id lookup's outcome into brActions, so the early return below
        // hands back that lookup's error.
        brActions.Merge(brActionIdsFromPlotIds);
        if (!brActionIdsFromPlotIds.IsSuccess) return brActions;
        // With an empty plot set the id set stays empty, which the next load reads as "all
        // actions"; a failed id lookup returns its error instead.
        if (plotIds.Count != 0)
            actionIds = brActionIdsFromPlotIds.Value;

        // Chargement des actions spécifiques aux parcelles fournies ou à tous les parcelles (plotIds vide)
        brActions = SpecificationDiagnosisDalService.LoadSpecificationDiagnosisAction(actionIds, Conn);
        // With no actions there is nothing to attach to, so plots and products are never queried;
        // a failed load is returned as is.
        if (!(brActions.IsSuccess && brActions.Value.Count > 0)) return brActions;

        // Chargement des traitements spécifiques aux parcelles
        var brActionPlots = SpecificationDiagnosisDalService.LoadSpecificationDiagnosisActionPlots(actionIds, Conn);
        // A plot row is added to every action sharing its ActionId. For example, two plot rows for
        // action A both land in A's Plots list, and a row whose ActionId matches no loaded action
        // is dropped.
        brActions.Merge(brActionPlots);
        if (brActionPlots.IsSuccess && brActionPlots.Value.Count > 0)
        {
            brActionPlots.Value.ForEach(a1 =>
            {
                brActions.Value.Where(a2 => a2.ActionId == a1.ActionId).ToList().ForEach(
                    a3 =>
                    {
                        a3.Plots.Add(a1);
                    });
            });
        }

        // Chargement des produits de l'action
        var brActionProducts = SpecificationDiagnosisDalService.LoadSpecificationDiagnosisActionProducts(actionIds, Conn);
        brActions.Merge(brActionProducts);
        // Returning here leaves every action with its Plots filled but its Products list
        // untouched.
        if (!(brActionProducts.IsSuccess && brActionProducts.Value.Count > 0))
            return brActions;

        // Chargement des produits de l'action spécifiques aux parcelles
        var brActionProductPlots = SpecificationDiagnosisDalService.LoadSpecificationDiagnosisActionProductPlots(actionIds, Conn);
        brActions.Merge(brActionProductPlots);
        if (brActionProductPlots.IsSuccess && brActionProductPlots.Value.Count > 0)
        {
            brActionProductPlots.Value.ForEach(app =>
            {
                // A product plot row belongs to one product of one action: both ActionId and
                // SupplyId (against the product's Id) must match.
                brActionProducts.Value.Where(ap => ap.ActionId == app.ActionId && ap.Id == app.SupplyId).ToList()
                    .ForEach(apModif =>
                    {
                        apModif.Plots.Add(app);
                    }
                    );
            });
        }

        // Intégration des produits des actions aux actions
        brActionProducts.Value.ForEach(a1 =>
        {
            // Products receive their plot rows first, so each product is already complete when it
            // is added to its action's Products list.
            brActions.Value.Where(a2 => a2.ActionId == a1.ActionId).ToList().ForEach(
                a3 =>
                {
                    a3.Products.Add(a1);
                });
        });

        return brActions;
    }

    /// <inheritdoc/>
    public BusinessResult<List<SpecificationDiagnosisFarm>> LoadSpecificationDiagnosisFarms(HashSet<Guid> plotIds)
    {
        return SpecificationDiagnosisDalService.LoadSpecificationDiagnosisFarms(plotIds, Conn);
    }

    /// <inheritdoc/>
    public BusinessResult<List<SpecificationDiagnosisPlot>> LoadSpecificationDiagnosisPlots(HashSet<Guid> plotIds)
    {
        var brPlots = SpecificationDiagnosisDalService.LoadSpecificationDiagnosisPlots(plotIds, Conn);
        // If no plots came back, specifications are not loaded and the plot result is returned as
        // is.
        if (!(brPlots.IsSuccess && brPlots.Value.Count > 0)) return brPlots;

        var brPlotSpecifications = SpecificationDiagnosisDalService.LoadSpecificationDiagnosisPlotSpecifications(plotIds, Conn);
        brPlots.Merge(brPlotSpecifications);
        if (brPlots.IsSuccess)
        {
            brPlotSpecifications.Value.ForEach(a1 =>
            {
                // Each specification is added to the Specifications list of every plot whose Id
                // equals its PlotId; unmatched specifications are dropped.
                brPlots.Value.Where(a2 => a2.Id == a1.PlotId).ToList().ForEach(
                    a3 =>
                    {
                        a3.Specifications.Add(a1);
                    });
            });
        }

        return brPlots;
    }

    /// <inheritdoc/>
    public BusinessResult<List<SpecificationDiagnosisPlot>> LoadSpecificationDiagnosisPlotsHistory(HashSet<Guid> plotIds, int step)
    {
        // The step value is passed unchanged to the history query along with the plot ids.
        return SpecificationDiagnosisDalService.GetSpecificationDiagnosisPlotsFromPlotHistory(plotIds, step, Conn);
    }

    /// <inheritdoc/>
    public BusinessResult<SpecificationDiagnosisSettings> LoadSpecificationDiagnosisSettings(bool isDomainSpecificationDiagActiv)
    {
        return SpecificationDiagnosisDalService.LoadAPISettings(isDomainSpecificationDiagActiv, Conn);
    }

    /// <inheritdoc/>
    public BusinessResult<List<Guid>> LoadSpecificationSecondaryAndPreviousUndersownPlotIds(HashSet<Guid> plotIds)
    {
        return SpecificationDiagnosisDalService.LoadSpecificationSecondaryAndPreviousUndersownPlotIds(plotIds, Conn);
    }
}
