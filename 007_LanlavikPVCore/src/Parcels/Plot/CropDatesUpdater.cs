/*
 * Recomputes the sowing and harvest dates, their estimates and their lock flags on annual,
 * perennial and vine plots. Dates come from recorded actions on each plot's support and, when
 * function "196" grants a right, from vine planting records. The public Execute filters the plots,
 * loads planting rows and action rows once for the whole batch, sorts them by date and indexes
 * them by plot or support id. The private Execute then settles each plot's dates from those
 * indexes, and the setters write back only real differences. Conn, Br and Functions must be set
 * first, and the indexes are rebuilt on every batch call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.Rights;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common;
using Lanlavik.PV.Engine.DataAccess;

namespace Lanlavik.PV.Core.Parcels.Plot;

public class CropDatesUpdater
{
    public ConnectBase        Conn      { get; set; }
    public BusinessResult     Br        { get; set; }
    public FunctionManager?   Functions { get; set; }

    /// <summary>
    /// Sowing actions keyed by support id, each list in ascending start date. It stays unset until
    /// the batch Execute fills it, before any per-plot lookup reads it.
    /// </summary>
    private Dictionary<Guid, List<ActionSupport>>        _sowingActions = null!;
    private Dictionary<Guid, List<ActionSupport>>        _harvestActions = null!;

    /// <summary>
    /// Planting rows keyed by plot id, holding only rows with a sowing date, in ascending order. It
    /// is null when the planting right is missing, and GetSowingDate reads it only when that right
    /// is held.
    /// </summary>
    private Dictionary<Guid, List<PlantedGrape>>?        _pgIndex; // par parcelle
    /// <summary>
    /// True when function "196" has any right other than NoRight. It selects the planting-record
    /// path for planting-attached plots and locks their sowing date.
    /// </summary>
    private bool                                         _havePlantingRight;

    public CropDatesUpdater() { }

    public CropDatesUpdater(ConnectBase conn, BusinessResult br)
    {
        Conn = conn;
        Br = br;
    }

    public static List<Common.Parcels.Plot.Plot> Execute(IReadOnlyCollection<Common.Parcels.Plot.Plot> plots, FunctionManager functions, ConnectBase conn, BusinessResult br)
    {
        return new CropDatesUpdater(conn, br) { Functions = functions }
            .Execute(plots);
    }

    public List<Common.Parcels.Plot.Plot> Execute(IReadOnlyCollection<Common.Parcels.Plot.Plot> plots)
    {
        var      result         = new List<Common.Parcels.Plot.Plot>();

        // tri par type de parcelle : on ne garde que les cas où on a les dates de semis/récolte
        plots = plots.Where(item => IsPlotWithDates((PVPlotKinds)item.PlotCrop.PVPlotKindId)).ToList();

        // si plus de parcelle, on s'arrête là !
        if (plots.Count == 0) return result;

        // Functions is dereferenced without a check, so calling this instance Execute without
        // setting Functions throws.
        _havePlantingRight = Functions!.GetFunction("196").RightType != Lanlavik.Rights.WorkingRight.NoRight;
        _pgIndex = null;
        if (_havePlantingRight)
        {
            // charge les plantations de vigne
            var pgService = new PlantedGrapeDalService {
                Connect = Conn as Progiciel.Data.Connect,
                Br      = Br,
            };
            // Only planting-attached plots are looked up, and the count check skips the database
            // load when there are none.
            var pgFilter = new PlantedGrapeFilter {
                PlotIds = new(plots.Where(item => item.PlotCrop.AttachmentKind == AttachmentKind.Planting).Select(item => item.Id))
            };
            var pgs = new List<PlantedGrape>();
            if (pgFilter.PlotIds.Count > 0)
                pgService.LoadNoSync(pgFilter, pgs);

            // Rows without a sowing date are dropped before sorting, so the earliest-first order
            // puts the earliest planting date at pgs[0].
            pgs.RemoveAll(item => item.SowingDate == null);
            pgs.Sort(new LambdaComparer<PlantedGrape>((a, b) => DateTime.Compare(a.SowingDate ?? default, b.SowingDate ?? default)));
            _pgIndex = pgs
                .GroupBy(item => item.PlotId)
                .ToDictionary(group => group.Key, group => group.ToList());
        }

        // charge les actions concernées
        var actions = LoadActions(plots);
        // Sorting before grouping keeps each group in ascending date order, because GroupBy
        // preserves source order. This lets GetSowingDate take the latest sowing and
        // GetHarvestDate the earliest harvest.
        actions.Sort(new LambdaComparer<ActionSupport>((a, b) => DateTime.Compare(a.Date, b.Date)));
        _sowingActions = actions
            .Where(item => item.IsSowing)
            .GroupBy(item => item.SupportId)
            .ToDictionary(group => group.Key, group => group.ToList());
        // An action that is both a sowing and harvest-visible lands in both dictionaries.
        _harvestActions = actions
            .Where(item => item.IsHarvest)
            .GroupBy(item => item.SupportId)
            .ToDictionary(group => group.Key, group => group.ToList());

        // met à jour les parcelles
        foreach (var plot in plots)
            if (Execute(plot))
                result.Add(plot);

        return result;
    }

    /// <summary>
    /// Derived dates replace the stored ones and lock them; two consistency checks may then undo
    /// that. Returns true when either date group changed.
    /// </summary>
    private bool Execute(Common.Parcels.Plot.Plot plot)
    {
        // récupère dates de semis/récolte
        var harvestingDate  = plot.PlotCrop.HarvestingDate;
        var sowingDate      = plot.PlotCrop.SowingDate;

        bool isSowingDateLocked = false;
        bool isHarvestingDateLocked = false;

        // récupère date logiciel de semis/récolte
        var derivatedHarvestingDate = GetHarvestDate(plot);
        if (derivatedHarvestingDate.HasValue)
        {
            harvestingDate  = derivatedHarvestingDate;
            isHarvestingDateLocked = true;
        }
        var derivatedSowingDate     = GetSowingDate(plot);
        if (derivatedSowingDate.HasValue)
        {
            sowingDate      = derivatedSowingDate;
            isSowingDateLocked = true;
        }
        else if (plot.PlotCrop.AttachmentKind == AttachmentKind.Planting && _havePlantingRight)
        {
            isSowingDateLocked = true;
        }

        // perennial on fixe la date de récolte seulement si <= date de destruction
        if (harvestingDate.HasValue && plot.PlotCrop.IsCropPerennial == (short)YesNoType.Yes
            && harvestingDate.Value.IsGreaterThan(plot.PlotCrop.DestructionDate))
        {
            harvestingDate = plot.PlotCrop.HarvestingDate;
            isHarvestingDateLocked = false;
        }

        // si la date de semis est postérieure à la date de récolte, on ne verrouille pas la date de récolte et on récupère la date de semis/récolte non verrouillées
        if ((sowingDate ?? plot.PlotCrop.EstimatedSowingDate).GetValueOrDefault().IsGreaterThan(harvestingDate ?? plot.PlotCrop.EstimatedHarvestingDate ?? new DateTime(9999, 12, 31)))
        {
            isHarvestingDateLocked = false;
            harvestingDate = plot.PlotCrop.HarvestingDate;
            if (plot.PlotCrop.AttachmentKind != AttachmentKind.Planting)
            {
                isSowingDateLocked = false;
                sowingDate = plot.PlotCrop.SowingDate;
            }

            // on annule complètement la date de récolte logicielle qui est incompatible avec la date de semis utilisateur
            if (sowingDate.IsGreaterThan(harvestingDate))
                harvestingDate = null;
        }

        // garde les dates estimées actuelles en cas d'absence de date
        var estimatedHarvestDate = plot.PlotCrop.EstimatedHarvestingDate;
        var estimatedSowingDate = plot.PlotCrop.EstimatedSowingDate;
        if (sowingDate != null)
            estimatedSowingDate = sowingDate;

        if (harvestingDate != null)
            estimatedHarvestDate = harvestingDate;


        // met à jour dans entité
        bool harvestChanged = SetHarvestDate(plot, harvestingDate, estimatedHarvestDate, isHarvestingDateLocked);
        bool sowingChanged  = SetSowingDate(plot, sowingDate, estimatedSowingDate, isSowingDateLocked);

        return harvestChanged || sowingChanged;
    }

    private static bool IsPlotWithDates(PVPlotKinds kind)
    {
        return kind switch {
                   PVPlotKinds.Annual     => true,
                   PVPlotKinds.Perennial  => true,
                   PVPlotKinds.Vine       => true,
                   PVPlotKinds.Ligneous   => false,
                   PVPlotKinds.TreeFarm   => false,
                   _                      => false
               };
    }

    /// <summary>
    /// With the right, a planting-attached plot always takes its earliest planting date and never
    /// falls back to the action history, even when it has no planting record.
    /// </summary>
    private DateTime? GetSowingDate(Common.Parcels.Plot.Plot plot)
    {
        // plantation de vigne
        if (plot.PlotCrop.AttachmentKind == AttachmentKind.Planting && _havePlantingRight)
            return _pgIndex!.TryGetValue(plot.Id, out var pgs)
                ? pgs[0].SowingDate
                : null;

        // recupere la date du semis via l'historique
        return  _sowingActions.TryGetValue(plot.PlotDescription.SupportId, out var actions) 
                    ? actions[^1].Date
                    : null;
    }

    private DateTime? GetHarvestDate(Common.Parcels.Plot.Plot plot)
    {
        // Vine plots never derive a harvest date, so their stored harvest value is kept unless the
        // later checks clear it.
        if (plot.PlotCrop.PVPlotKindId == (int)PVPlotKinds.Vine)
            return null;

        // recupere la date de récolte via l'historique
        return  _harvestActions.TryGetValue(plot.PlotDescription.SupportId, out var actions) 
                    ? actions[0].Date
                    : null;
    }

    private static bool SetSowingDate(Common.Parcels.Plot.Plot plot, DateTime? sowingDate, DateTime? estimatedSowingDate, bool isSowingDateLocked)
    {
        // Any nonzero stored flag counts as locked. Writes normalise the flag to 0 or 1 and happen
        // only when a date, an estimate or the lock state differs.
        if (   !plot.PlotCrop.SowingDate.IsEqualTo(sowingDate)
            || !plot.PlotCrop.EstimatedSowingDate.IsEqualTo(estimatedSowingDate)
            || isSowingDateLocked != (plot.PlotCrop.IsSowingDateLocked != 0))
        {
            plot.PlotCrop.SowingDate  = sowingDate;
            plot.PlotCrop.EstimatedSowingDate = estimatedSowingDate;
            plot.PlotCrop.IsSowingDateLocked  = isSowingDateLocked ? (short)1 : (short)0;
            return true;
        }

        return false;
    }

    private static bool SetHarvestDate(Common.Parcels.Plot.Plot plot, DateTime? harvestingDate, DateTime? estimatedHarvestingDate, bool isHarvestingDateLocked)
    {
        // Same change test and write as SetSowingDate, applied to the harvest fields.
        if (   !plot.PlotCrop.HarvestingDate.IsEqualTo(harvestingDate)
            || !plot.PlotCrop.EstimatedHarvestingDate.IsEqualTo(estimatedHarvestingDate)
            || isHarvestingDateLocked != (plot.PlotCrop.IsHarvestingDateLocked != 0))
        {
            plot.PlotCrop.HarvestingDate  = harvestingDate;
            plot.PlotCrop.EstimatedHarvestingDate = estimatedHarvestingDate;
            plot.PlotCrop.IsHarvestingDateLocked  = isHarvestingDateLocked ? (short)1 : (short)0;
            return true;
        }

        return false;
    }

    private List<ActionSupport> LoadActions(IReadOnlyCollection<Common.Parcels.Plot.Plot> plots)
    {
        // Selects in-progress or completed actions on the given supports whose operation is a
        // sowing or is harvest-visible. Enum values are inlined as integers, and the support ids
        // are passed as a GUID table parameter.
        var query = $@"
SELECT
    ASup.ActionId, 
    ASup.SupportId, 
    A.StartingDate, 
    O.OperationKindId, 
    O.IsHarvestVisible
FROM PV.ActionSupport ASup
    INNER JOIN PV.Action A ON ASup.DomainId = A.DomainId AND ASup.ActionId = A.Id
        INNER JOIN PV.Operation O ON A.DomainId = O.DomainId AND A.OperationId = O.Id
WHERE
    ASup.DomainId = @DomainId
    AND ASup.SupportId IN (SELECT Id FROM @SupportIds)
    AND A.ActionStatusId IN ({(int) ActionStatus.InProgress}, {(int) ActionStatus.Completed})
    AND (
        O.OperationKindId = {(int) OperationKind.Sowing}
        OR O.IsHarvestVisible = 1
    )
";

        var result = new List<ActionSupport>();
        using (var dataSession = new DataAccessSession<SqlDataExceptionHandler<object>>(Conn, Br))
        {
            using (var cmd = dataSession.CreateSqlCommand(query))
            {
                cmd.Parameters!.Add(SqlQueryService.CreateDomainIdParameter());
                // One support id is sent per plot, so plots sharing a support share the same
                // action lists.
                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupportIds", plots.Select(item => item.PlotDescription.SupportId))); 
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var action = new ActionSupport();
                        action.ActionId  = reader.GetValue<Guid>("ActionId");
                        action.SupportId = reader.GetValue<Guid>("SupportId");
                        action.Date      = reader.GetValue<DateTime>("StartingDate");
                        action.IsSowing  = reader.GetValue<int>("OperationKindId") == (int) OperationKind.Sowing;
                        action.IsHarvest = reader.GetValue<short>("IsHarvestVisible") == 1;
                        result.Add(action);
                    }
                }
                // The session is completed only when Br still reports success; otherwise it is
                // disposed without Complete.
                if (Br.IsSuccess) 
                    dataSession.Complete();
            }
        }

        return result;
    }

    /// <summary>
    /// One action row tied to one support, with flags telling which dictionary or dictionaries it
    /// feeds.
    /// </summary>
    private sealed class ActionSupport
    {
        public Guid     ActionId  { get; set; }
        public Guid     SupportId { get; set; }
        public bool     IsSowing  { get; set; }
        public bool     IsHarvest { get; set; }
        public DateTime Date      { get; set; }
    }
}
