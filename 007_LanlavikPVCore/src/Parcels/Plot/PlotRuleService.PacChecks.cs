using Lanlavik.IC.Common;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Common.Parcel;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using System.Linq.Expressions;
using static Lanlavik.PV.Common.BusinessFilter.FilterBase;
using static Lanlavik.PV.Common.Parcels.Plot.Plot;
using static Lanlavik.PV.Common.ResourcesString;
using Lanlavik.PV.Common.List.Crop;

namespace Lanlavik.PV.Core.Parcels.Plot;

public partial class PlotRuleService
{
    /// <summary>
    /// Calcul le PACNumber pour les parcelles.
    /// </summary>
    /// <param name="isletId">Id de l'ilot</param>
    /// <param name="farmId">Id de l'exploitation</param>
    /// <param name="modifyingPlotId">Id de la parcelle en cours de modification</param>
    /// <param name="otherPlotsToUpdatePACNumbers">Autres parcelles (non sauvegardée) sur lequel on doit calculer, temporaire</param>
    /// <param name="conn"></param>
    /// <param name="br"></param>
    /// <returns>Prochain numéro disponible pour la parcelle</returns>
    public static int GetNextPACNumber(Guid isletId, Guid farmId, Guid? modifyingPlotId, List<int?> otherPlotsToUpdatePACNumbers, ConnectBase conn, BusinessResult br)
    {
        //Récupération des parcelles sur l'ilot
        var filter = new PlotFilter
        {
            IsletIds = new List<Guid>() { isletId },
            DefaultFilterSettings = new DefaultFilterSettings
            {
                FarmIds = new List<Guid>() { farmId }
            }
        };

        //Chargement des parcelles
        var srv = new PlotDalService();
        var plots = new List<Common.Parcels.Plot.Plot>();

        srv.Load(filter, PlotInfoLevels.Pac, plots, conn as Progiciel.Data.Connect, br);

        // On load failure, 0 is returned and the error stays in br, so callers must check br
        // rather than treat 0 as a valid number.
        if (!br.IsSuccess)
            return 0;

        //Calcul numPAC
        var pacNumbers = plots.Where(item => item.Id != modifyingPlotId.GetValueOrDefault()).Select(item => item.PlotPAC?.PACNumber).ToList();
        //Union avec les autres parcelles temporaires
        if (otherPlotsToUpdatePACNumbers != null && otherPlotsToUpdatePACNumbers.Any())
            pacNumbers = pacNumbers.Union(otherPlotsToUpdatePACNumbers).ToList();
        var num = Common.Parcel.PACNumberCalculator.PACNumberCalculate(pacNumbers);
        return num;
    }

    /// <summary>
    /// Retourne true si le numpac de la parcelle est en double ou non
    /// </summary>
    /// <param name="plot">Plot en cours</param>
    /// <param name="otherPlotsToSave">Autres parcelles à sauvegarder</param>
    /// <param name="conn">Connect</param>
    /// <returns>True si est en double.</returns>
    private static bool IsPlotPACNumberDuplicated(Common.Parcels.Plot.Plot plot, IEnumerable<Common.Parcels.Plot.Plot> otherPlotsToSave, ConnectBase conn)
    {
        // 1. Vérifier si il y a des parcelles qui ont le même numéro PAC que la parcelle courante
        if (otherPlotsToSave.Any(p => GuidHelper.IsEqual(p.PlotDescription?.IsletId, plot.PlotDescription?.IsletId) && p.PlotPAC?.PACNumber == plot.PlotPAC?.PACNumber && !GuidHelper.IsEqual(p.Id, plot.Id)))
            return true;

        // A separate result is used so that the warning raised by CheckPacNumberPlot serves only
        // as a yes/no signal and does not reach the caller's result.
        var br = new BusinessResult();
        // 2. Vérifier si il y'a d'autres parcelle qui ont le même numéro PAC que la parcelle dans la base de données
        CheckPacNumberPlot(plot, conn, br);
        // CheckPacNumberPlot reports duplicates as warnings, and this test relies on HasViolations
        // counting those warnings.
        if (br.HasViolations())
            return true;

        return false;
    }

    /// <summary>
    /// Vérifie que les parcelles correctement rataché aux spécifications de type parcelles ont les mêmes millésimes && bien sur la même exploitation
    /// </summary>
    /// <param name="plots">Groupe de parcelles à vérifier </param>
    /// <param name="conn">Connection</param>
    /// <param name="br">Business result qui contiendra les infos d'erreurs</param>
    /// <remarks>La spécification de type parcelle doit avoir la même exploitation même millésime>>On vérifie aussi que le type ratatchée existe toujours.</remarks>
    private static void CheckPacAssociatedPlot(IEnumerable<Common.Parcels.Plot.Plot> plots, ConnectBase conn, BusinessResult br)
    {
        // Errors from loading the specification categories are collected separately and merged
        // after the per-plot errors are added.
        var specPlotbr = new BusinessResult();

        //Cherche les parcelles menant à des spécifications inexsitantes
        foreach (var error in FindInvalidPacAssociatedPlot(plots, conn, specPlotbr))
            br.AddError(() => error.PlotPAC.PACAssociatedPlotSpecificationId, BusinessErrorKindsPV.FieldRef.Consistency, "Core.Parcels.Plot.Message.AssociatedPlotPACInvalid");

        br.Merge(specPlotbr);

        //On catch aussi les autres problèmes venant du SP
        br.Merge(CheckPacAssociatedPlotHarvestYear(plots, conn));
        // Both checks run even when the earlier checks failed, so every inconsistency is reported
        // in one pass.
        br.Merge(CheckPacAssociatedPlotFarm(plots, conn));
    }

    /// <summary>
    /// Vérifie que le millésime des parcelles correspond a celui des parcelles auxquels elles sont rattachées
    /// </summary>
    /// <param name="plots">Liste de Parcelle</param>
    /// <param name="connect">Connexion</param>
    private static BusinessResult CheckPacAssociatedPlotHarvestYear(IEnumerable<Common.Parcels.Plot.Plot> plots, ConnectBase connect)
    {
        var br = new BusinessResult();

        //On crée la liste à envoyer dans le SP
        var plotIds = plots.Where(item => !GuidHelper.IsNullOrEmpty(item.PlotPAC?.PACAssociatedPlotSpecificationId)).Select(item => item.PlotPAC.PACAssociatedPlotSpecificationId.Value).ToList();

        if (plotIds.Count > 0)
        {
            var commonService = new CommonRuleService();
            var tempBr = new BusinessResult();

            var plotHarvestYears = commonService.GetValues<Guid>(plotIds, "PV.Plot", "Id", "HarvestYearId", connect, tempBr);
            br.Merge(tempBr);

            if (plotHarvestYears?.Count > 0)
            {
                // Plots without a harvest year, or whose associated plot was not found in the
                // database, are skipped rather than reported. A missing associated plot is
                // detected separately by FindInvalidPacAssociatedPlot.
                foreach (var error in plots.Where(item => !GuidHelper.IsNullOrEmpty(item.PlotPAC?.PACAssociatedPlotSpecificationId)
                    && !GuidHelper.IsNullOrEmpty(item.PlotDescription?.HarvestYearId)
                    && plotHarvestYears.ContainsKey(item.PlotPAC.PACAssociatedPlotSpecificationId.Value)
                    && !Equals(plotHarvestYears[item.PlotPAC.PACAssociatedPlotSpecificationId.Value], item.PlotDescription.HarvestYearId)
                    ))
                {
                    br.AddError(() => error.PlotPAC.PACAssociatedPlotSpecificationId, BusinessErrorKindsPV.FieldRef.Consistency, "Core.Parcels.Plot.Message.AssociatedPlotPACGenericError");
                }
            }
        }

        return br;
    }

    /// <summary>
    /// Vérifie que l'exploitation des parcelles correspond a celui des parcelles auxquels elles sont rattachées
    /// </summary>
    /// <param name="plots">Liste de Parcelle</param>
    /// <param name="connect">Connexion</param>
    private static BusinessResult CheckPacAssociatedPlotFarm(IEnumerable<Common.Parcels.Plot.Plot> plots, ConnectBase connect)
    {
        var br = new BusinessResult();

        //On crée la liste à envoyer dans le SP
        var plotIds = plots.Where(item => !GuidHelper.IsNullOrEmpty(item.PlotPAC?.PACAssociatedPlotSpecificationId)).Select(item => item.PlotPAC.PACAssociatedPlotSpecificationId.Value).ToList();

        if (plotIds.Count > 0)
        {
            var commonService = new CommonRuleService();
            var tempBr = new BusinessResult();

            var plotFarms = commonService.GetValues<Guid>(plotIds, "PV.Plot", "Id", "FarmId", connect, tempBr);
            br.Merge(tempBr);

            if (plotFarms?.Count > 0)
            {
                // Plots without a farm, or whose associated plot was not found, are skipped, in
                // the same way as the harvest-year check.
                foreach (var error in plots.Where(item => !GuidHelper.IsNullOrEmpty(item.PlotPAC?.PACAssociatedPlotSpecificationId)
                    && !GuidHelper.IsNullOrEmpty(item.PlotDescription?.FarmId)
                    && plotFarms.ContainsKey(item.PlotPAC.PACAssociatedPlotSpecificationId.Value)
                    && !Equals(plotFarms[item.PlotPAC.PACAssociatedPlotSpecificationId.Value], item.PlotDescription.FarmId)))
                {
                    br.AddError(() => error.PlotPAC.PACAssociatedPlotSpecificationId, BusinessErrorKindsPV.FieldRef.Consistency, "Core.Parcels.Plot.Message.AssociatedPlotPACGenericError");
                }
            }
        }

        return br;
    }

    /// <summary>
    /// Renvoie les parcelles contenant une culture dont le type de culture principale n'a pas d'unité de rendement
    /// </summary>
    /// <param name="plots">Liste de Parcelle</param>
    public static IEnumerable<Common.Parcels.Plot.Plot> GetCropWithoutYieldUnits(IEnumerable<Common.Parcels.Plot.Plot> plots)
    {
        foreach (var item in plots)
        {
            // Kinds 4 and 8 are left out here and handled by GetUndersownWithoutCrop. A plot with
            // no crop is not reported for a missing yield unit.
            if (item.PlotCrop != null && item.PlotCrop.PVPlotKindId != 4 && item.PlotCrop.PVPlotKindId != 8 &&
                !item.PlotCrop.CropId.IsNullOrEmpty() && item.PlotCrop.YieldUnitId.IsNullOrEmpty())
                yield return item;
        }
    }

    /// <summary>
    /// Renvoi les parcelles où une culture dont le type de culture principale n'a pas d'unité de rendement
    /// </summary>
    /// <param name="plots">Liste de Parcelle</param>
    /// <param name="br">Business result</param>
    private static void CheckCropWithoutYieldUnits(IEnumerable<Common.Parcels.Plot.Plot> plots, BusinessResult br)
    {
        foreach (var plot in GetCropWithoutYieldUnits(plots))
        {
            br.AddError(() => plot.PlotCrop.YieldUnitId, BusinessErrorKindsPV.FieldRef.Consistency, "Core.Parcels.Plot.Message.MissingYieldUnit");
        }
    }

    /// <summary>
    /// Renvoie les parcelles en sous-semis dont la culture n'est pas renseignée
    /// </summary>
    /// <param name="plots">Liste de Parcelle</param>
    public static IEnumerable<Common.Parcels.Plot.Plot> GetUndersownWithoutCrop(IEnumerable<Common.Parcels.Plot.Plot> plots)
    {
        foreach (var item in plots)
        {
            // This is the counterpart of GetCropWithoutYieldUnits, for kinds 4 and 8, where the
            // missing value is the crop itself.
            if (item.PlotCrop != null && (item.PlotCrop.PVPlotKindId == 4 || item.PlotCrop.PVPlotKindId == 8)
                && item.PlotCrop.CropId.IsNullOrEmpty())
                yield return item;
        }
    }
    /// <summary>
    /// Renvoi les parcelles en sous-semis dont la culture n'est pas renseignée
    /// </summary>
    /// <param name="plots">Liste de Parcelle</param>
    /// <param name="br">Business result</param>
    private static void CheckUndersownWithoutCrops(IEnumerable<Common.Parcels.Plot.Plot> plots, BusinessResult br)
    {
        foreach (var plot in GetUndersownWithoutCrop(plots))
        {
            br.AddError(() => plot.PlotCrop.CropId, BusinessErrorKindsPV.FieldRef.Consistency, "Core.Parcels.Plot.Message.MissingCropOnUndersown");
        }
    }

    /// <summary>
    /// Renvoi les parcelles dont le millésime différent de l'ilot
    /// </summary>
    /// <param name="plots">Liste de Parcelle</param>
    public static List<Common.Parcels.Plot.Plot> GetDifferentIsletHarvestYear(IEnumerable<Common.Parcels.Plot.Plot> plots, ConnectBase connect, BusinessResult br)
    {
        var differentYearPlots = new List<Common.Parcels.Plot.Plot>();
        var innerBr = new BusinessResult();

        var plotIsletIdComparer = new PlotIsletIdComparer();
        //On filtre les parcelles à vérifier
        var removeColumnsPlot = plots.Where(item => !GuidHelper.IsNullOrEmpty(item.PlotDescription.IsletId));
        var verifiablePlot = removeColumnsPlot.ToList();

        //s'il n'y a pas de plot à vérifier, on retourne une liste vide
        if (verifiablePlot.Count == 0)
            return differentYearPlots;

        // Sorting by islet id must happen before reading, because the reader loop uses
        // binary-search bounds on this list. Changing the comparer here without changing it in the
        // bound calls would silently miss plots.
        verifiablePlot.Sort(plotIsletIdComparer);

        //On cherche les ilots relatif aux parcelles de la liste sortis du 1er filtre
        var builder = new IsletQueryBuilder();
        builder.Fields.Add("PV.Islet.Id", "PV.Islet.HarvestYearId");
        // Islet ids are made distinct so each islet yields one row, which keeps each plot from
        // being added to differentYearPlots more than once.
        builder.Ids = verifiablePlot.Select(item => item.PlotDescription.IsletId.Value).Distinct().ToList();
        builder.Build();

        //On récupère les IlotId avec leur millésime
        using (var accessSession = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, innerBr))
        {
            using (var cmd = accessSession.CreateSqlCommand(builder.Query))
            {
                builder.CopyParams(cmd.Parameters);

                using (var reader = cmd.ExecuteReader())
                {
                    //position final de la parcelle
                    var upperBound = 0;
                    //position initial de la parcelle pour la récupérer dans la liste
                    var lowerBound = 0;
                    // A single probe plot is reused for every row, and only its IsletId is
                    // overwritten per row. It exists only to be passed to the comparer for the
                    // bound searches.
                    var comparedPlot = new Common.Parcels.Plot.Plot();
                    comparedPlot.PlotDescription = new PlotDescription();

                    //On fait une boucle dans le résultat et on y compare les millesimes des parcelles avec celui des ilots
                    while (reader.Read())
                    {
                        var islet = reader.GetGuid(0);
                        var harvestYear = reader.GetGuid(1);

                        comparedPlot.PlotDescription.IsletId = islet;

                        // The upper and lower bound searches are only valid because verifiablePlot
                        // was sorted with the same comparer beforehand. They return the half-open
                        // range [lowerBound, upperBound) of plots on this islet. For example,
                        // sorted islets A, A, B with islet A give the range 0 to 2.
                        lowerBound = Std.LowerBound(verifiablePlot, comparedPlot, 0, verifiablePlot.Count, plotIsletIdComparer);
                        upperBound = Std.UpperBound(verifiablePlot, comparedPlot, 0, verifiablePlot.Count, plotIsletIdComparer);

                        for (int i = lowerBound; i < upperBound; i++)
                        {
                            var plot = verifiablePlot[i];
                            // Plots whose HarvestYearId is null also count as different here,
                            // since a null Guid? never equals the non-null harvestYear read from
                            // the row.
                            if (plot.PlotDescription.HarvestYearId != harvestYear)
                                differentYearPlots.Add(plot);
                        }
                    }
                }
            }

            accessSession.Complete();
        }

        br.Merge(innerBr);

        return differentYearPlots;
    }
    /// <summary>
    /// Renvoi les parcelles dont le millésime différent de l'ilot
    /// </summary>
    /// <param name="plots">Liste de Parcelle</param>
    /// <param name="br">Business result</param>
    private static void CheckIsletHarvestYear(IEnumerable<Common.Parcels.Plot.Plot> plots, ConnectBase connect, BusinessResult br)
    {
        var innerBr = new BusinessResult();
        foreach (var plot in GetDifferentIsletHarvestYear(plots, connect, innerBr))
        {
            br.AddError(() => plot.PlotDescription.HarvestYearId, BusinessErrorKindsPV.FieldRef.Consistency, "Core.Parcels.Plot.Message.NotSameHarvestYearThanIslet");
        }
        br.Merge(innerBr);
    }

    /// <summary>
    /// Renvoi les parcelles pour lesquels il y a un changement d'espèce botanique alors qu'il y a une récolte rattaché à l'itinéraire des parcelles.
    /// </summary>
    /// <param name="plots">Liste de Parcelle</param>
    public static List<Common.Parcels.Plot.Plot> GetBotanicalSpeciesChangeHavingHarvest(IEnumerable<Common.Parcels.Plot.Plot> plots, ConnectBase connect, BusinessResult br)
    {
        var output = new List<Common.Parcels.Plot.Plot>();
        // PlotCrop is dereferenced without a null check, so every plot here must have a PlotCrop.
        // Plots of kind 16 are excluded from the check.
        var removeColumnsPlot = plots.Where(item => item.PlotCrop.PVPlotKindId != 16);
        // Each pair is (plot id, new crop id). A plot without a crop is sent with Guid.Empty as
        // its crop id, so the query matches it against no harvest row.
        var kvps = removeColumnsPlot.Select(item => new Tuple<Guid, Guid>(item.Id, item.PlotCrop.CropId.GetValueOrDefault())).ToList();

        //s'il n'y a pas de plot à vérifier, on retourne une liste vide
        if (kvps.Count == 0)
            return output;

        var innerBr = new BusinessResult();
        var plotIdsInError = new HashSet<Guid>();

        using (var accessSession = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, innerBr))
        {
            const string query = @"
                            Select P.Value1
                            FROM @PlotIds_NewCropIds P
                            WHERE EXISTS (  SELECT 1
                                            FROM pv.Action A
                                            INNER JOIN PV.ActionSupport ON A.Id = PV.ActionSupport.ActionId AND A.DomainId = PV.ActionSupport.DomainId
                                            INNER JOIN PV.Plot Plot ON PV.ActionSupport.SupportId = Plot.SupportId AND PV.ActionSupport.DomainId = Plot.DomainId AND Plot.Id = P.Value1
                                            LEFT OUTER JOIN PV.ActionSupport_Harvest ASH on ASH.ActionId = A.Id and ASH.DomainId = A.DomainId
                                            LEFT OUTER JOIN PV.Harvest NewPlotHarvest on NewPlotHarvest.Id = P.Value2 AND NewPlotHarvest.DomainId = ASH.DomainId
                                            LEFT OUTER JOIN PV.Harvest ActionHarvest on ActionHarvest.Id = ASH.HarvestId AND ActionHarvest.DomainId = ASH.DomainId
                                            WHERE A.DomainId = @DomainId
	                                                    AND   isnull(ActionHarvest.BotanicalSpeciesId, -1) <> isnull(NewPlotHarvest.BotanicalSpeciesId, -1)
                                        )";

            using (var cmd = accessSession.CreateSqlCommand(query))
            {
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                cmd.Parameters.Add(SqlQueryService.CreateNListParameter("@PlotIds_NewCropIds", kvps));

                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var plotId = reader.GetGuid(0);
                        plotIdsInError.Add(plotId);
                    }
                }
            }

            accessSession.Complete();
        }

        br.Merge(innerBr);

        // The result is rebuilt from the input plots rather than from the returned ids, so plots
        // that share an id all come back. A plot appears only once per input occurrence, because
        // the ids are collected in a set.
        return plots.Where(item => plotIdsInError.Contains(item.Id)).ToList();
    }
    public static void CheckBotanicalSpeciesChangeHavingHarvest(IEnumerable<Common.Parcels.Plot.Plot> plots, ConnectBase connect, BusinessResult br)
    {
        var innerBr = new BusinessResult();
        foreach (var plot in GetBotanicalSpeciesChangeHavingHarvest(plots, connect, innerBr))
        {
            br.AddError(() => plot.PlotCrop.CropId, BusinessErrorKindsPV.EntityRef.EntityRefBase, ResourcesString.GetString("Core.Parcels.Plot.%Activity%.Message.CropChangedError"));
        }
        br.Merge(innerBr);
    }

    public static void CheckPacNumberPlot(Common.Parcels.Plot.Plot plot, ConnectBase connect, BusinessResult br)
    {
        // Nothing is checked when the plot has no islet or no PAC number, because no duplicate can
        // be matched then.
        if (plot.PlotDescription?.IsletId != null && plot.PlotPAC?.PACNumber != null)
        {
            const string query = @"
SELECT T.Name AS FarmName, I.Code 
FROM PV.Islet I 
INNER JOIN PV.Third T ON T.Id = I.FarmId AND T.DomainId = I.DomainId
INNER JOIN PV.Plot P ON P.IsletId = I.Id
INNER JOIN PV.PlotPAC PP ON PP.PlotPACId = P.Id AND PP.DomainId = P.DomainId

WHERE I.DomainId = @DomainId 
AND I.Id = @IsletId
AND P.Id <> @PlotId 
AND PP.PACNumber = @PACNumber";

            using (var accessSession = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, br))
            {
                using (var cmd = accessSession.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", plot.Id));
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@IsletId", plot.PlotDescription.IsletId.Value));
                    // The plot's own row is excluded through @PlotId, so saving an unchanged plot
                    // does not flag itself.
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@PACNumber", plot.PlotPAC.PACNumber));

                    using (var reader = cmd.ExecuteReader())
                    {
                        // Only the first match is reported. One warning per plot is enough, even
                        // if several plots share the number.
                        if (reader.Read())
                        {
                            var farmName = reader.GetStringValue("FarmName");
                            var code = reader.GetValue<int>("Code");

                            // This is a warning rather than an error, so saving can still go
                            // ahead, but the message states that TelePAC export will be blocked
                            // until the number changes.
                            br.AddWarning(() => plot.PlotPAC.PACNumber, BusinessErrorKindsPV.EntityRef.UsingError, "Une parcelle avec le numéro {0} existe déjà pour l’îlot n°{1} de l’exploitation {2}. Sans modification, l’export vers TelePAC sera bloqué.",
                                plot.PlotPAC.PACNumber, code, farmName);
                        }
                    }

                    // The session is completed only when br carries no failure. A warning added
                    // above is expected not to affect IsSuccess.
                    if (br.IsSuccess)
                        accessSession.Complete();
                }
            }
        }
    }

    /// <summary>
    /// Retourne les parcelles dont le type de spécification de type parcelle est faux.
    /// </summary>
    /// <param name="plots">Liste de Parcelle</param>
    /// <param name="br">Business result</param>
    public static List<Common.Parcels.Plot.Plot> FindInvalidPacAssociatedPlot(IEnumerable<Common.Parcels.Plot.Plot> plots, ConnectBase conn, BusinessResult br)
    {
        //On va chercher les type des spécifications
        var SpecificationPlotIds = plots.Where(item => item.PlotPAC.PACAssociatedPlotSpecificationId.HasValue).Select(item => item.PlotPAC.PACAssociatedPlotSpecificationId.Value).Distinct().ToList();
        var output = new List<Common.Parcels.Plot.Plot>();

        if (SpecificationPlotIds.Count == 0)
            return output;

        var typeBySpecificationPlotIds = GetPACSpecificationCategoryId(SpecificationPlotIds, conn, br);
        foreach (var plot in plots)
        {
            // A plot is returned when its linked specification is not of the PacPlot category, or
            // when its id is missing from the loaded categories.
            if (plot.PlotPAC.PACAssociatedPlotSpecificationId.HasValue
                && (!typeBySpecificationPlotIds.TryGetValue(plot.PlotPAC.PACAssociatedPlotSpecificationId.Value, out var plotKind)
                || plotKind != PACSpecificationCategory.PacPlot))
            {
                output.Add(plot);
            }
        }

        return output;
    }

}
