/*
 * Reads and writes per-domain visibility flags for OAD phyto kinds in the PV.OADPhytoSettings
 * table. ActivateOADPhytoKinds loads the current rows and compares them with the requested active
 * list. It inserts missing kinds as visible, switches existing rows on or off, and then, unless a
 * sync load is running, updates scheduled tasks for the kinds it turned on and off. Each read or
 * write opens its own DataAccessSession on the given connection. A session is completed only while
 * the shared BusinessResult is still a success, so after one failure the later steps skip
 * Complete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.Settings;

public static class OADPhytoSettingsDalService
{
    /// <summary>
    /// These are the 1 and 0 written to IsVisible; ACTIVATED also serves as the short isVisible
    /// argument for Add.
    /// </summary>
    private const int ACTIVATED = 1;
    private const int DESACTIVATED = 0;

    /// <summary>
    /// Builds a map from kind to visibility for one domain; an empty result means the domain has no
    /// rows. If a kind appears in more than one row, the last row read wins.
    /// </summary>
    public static Dictionary<OADPhytoKind, bool> LoadOADPhytos(int domainId, BusinessResult businessResult, ConnectBase connect)
    {
        var query = "SELECT \r\n    PV.OADPhytoSettings.OADPhytoKindId, \r\n    PV.OADPhytoSettings.IsVisible \r\nFROM PV.OADPhytoSettings\r\nWHERE \r\n    PV.OADPhytoSettings.DomainId = @DomainId";
        Dictionary<OADPhytoKind, bool> oadPhytos = new Dictionary<OADPhytoKind, bool>();

        using (DataAccessSession<SqlDataExceptionHandler<PlotSettings>> session = new DataAccessSession<SqlDataExceptionHandler<PlotSettings>>(connect, businessResult))
        {
            using (DataAccessCommand command = session.CreateSqlCommand(query))
            {
                command.SetParam("@DomainId", domainId);
                using (DataAccessReaderResult reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Any nonzero IsVisible counts as visible; the column is read as a short,
                        // so it must map to a 16-bit integer.
                        bool visible = reader.GetValue<short>("IsVisible") != 0;
                        OADPhytoKind idAssociationAlert = (OADPhytoKind)reader.GetValue<int>("OADPhytoKindId");
                        oadPhytos[idAssociationAlert] = visible;
                    }
                }
            }

            if (businessResult.IsSuccess)
            {
                // Validation de la transaction
                session.Complete();
            }
        }

        return oadPhytos;
    }

    public static void ActivateOADPhytoKinds(List<OADPhytoKind> activatedOADs, int domainId, BusinessResult businessResult, ConnectBase connect)
    {
        // Set des anciennes valeurs
        Dictionary<OADPhytoKind, bool> oldOADs = LoadOADPhytos(domainId, businessResult, connect);

        // The three sequences are lazy, so they are evaluated again each time they are used. This
        // is safe because neither oldOADs nor activatedOADs changes afterwards. Example: stored
        // {A: true, B: false} and requested [B, C] give insert C, activate B and disable A.
        IEnumerable<OADPhytoKind> kindsToInsert = activatedOADs.Where(item => !oldOADs.ContainsKey(item));
        // Kinds that are already visible and still requested fall into none of the three sets and
        // are left untouched.
        IEnumerable<OADPhytoKind> kindsToUpdateActivate = oldOADs.Where(item => item.Value == false && activatedOADs.Contains(item.Key)).Select(item => item.Key);
        IEnumerable<OADPhytoKind> kindsToUpdateDisable = oldOADs.Where(item => item.Value == true && !activatedOADs.Contains(item.Key)).Select(item => item.Key);

        Add(kindsToInsert.ToList(), ACTIVATED, domainId, businessResult, connect);
        Update(kindsToUpdateDisable.ToList(), domainId, false, businessResult, connect);
        Update(kindsToUpdateActivate.ToList(), domainId, true, businessResult, connect);

        // When the sync context is in Load mode, scheduled tasks are skipped. With no sync
        // context, or any other mode, newly inserted and reactivated kinds get UpdateScheduledTask
        // with true, and disabled kinds get it with false.
        if (SyncSqlQueryService.CurrentSyncContext == null || SyncSqlQueryService.CurrentSyncContext.LoadingMode != LoadingMode.Load)
        {
            var oadPhytoKinds = new List<OADPhytoKind>(kindsToInsert);
            oadPhytoKinds.AddRange(kindsToUpdateActivate);

            if (!oadPhytoKinds.IsNullOrEmpty())
            {
                Lanlavik.PV.Core.Parcels.Plot.OAD.OADPhytoValidatingDalService.UpdateScheduledTask(oadPhytoKinds, true, connect, businessResult);
            }

            if (!kindsToUpdateDisable.IsNullOrEmpty())
            {
                Lanlavik.PV.Core.Parcels.Plot.OAD.OADPhytoValidatingDalService.UpdateScheduledTask(kindsToUpdateDisable.ToList(), false, connect, businessResult);
            }
        }
    }

    /// <summary>
    /// Does nothing for an empty list. Otherwise it reuses one command to set IsVisible to 1 or 0
    /// on the row matching each kind and the domain.
    /// </summary>
    private static void Update(List<OADPhytoKind> oads, int domainId, bool isActivate, BusinessResult businessResult, ConnectBase connect)
    {
        if (!oads.Any())
        {
            return;
        }

        using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
        {

            string query = "UPDATE PV.OADPhytoSettings" +
                       "\r\n   SET PV.OADPhytoSettings.IsVisible = @IsVisible" +
                       "\r\n WHERE PV.OADPhytoSettings.OADPhytoKindId = @OADPhytoKindId " +
                       "\r\nAND PV.OADPhytoSettings.DomainId = @DomainId;";

            using (var cmd = session.CreateSqlCommand(query))
            {
                foreach (var item in oads)
                {
                    // Parameters are cleared on every pass so each execution binds only the
                    // current kind's values on the shared command.
                    cmd.ClearParams();
                    cmd.SetParam("@IsVisible", isActivate ? ACTIVATED : DESACTIVATED);
                    cmd.SetParam("@OADPhytoKindId", (int)item);
                    cmd.SetParam("@DomainId", domainId);
                    cmd.ExecuteNonQuery();
                }
            }

            if (businessResult.IsSuccess)
            {
                // Validation de la transaction
                session.Complete();
            }
        }
    }

    /// <summary>
    /// Inserts one row per kind with a fresh Guid as Id and a null ThirdId. All rows in one call
    /// share the same isVisible value.
    /// </summary>
    private static void Add(List<OADPhytoKind> oads, short isVisible, int domainId, BusinessResult businessResult, ConnectBase connect)
    {
        if (!oads.Any())
        {
            return;
        }

        using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
        {
            string query = "INSERT INTO PV.OADPhytoSettings" +
                           "\r\n    (Id" +
                           "\r\n    ,IsVisible" +
                           "\r\n    ,OADPhytoKindId" +
                           "\r\n    ,DomainId" +
                           "\r\n    ,ThirdId)" +
                           "\r\nVALUES" +
                           "\r\n    (@Id" +
                           "\r\n    ,@IsVisible" +
                           "\r\n    ,@OADPhytoKindId" +
                           "\r\n    ,@DomainId" +
                           "\r\n    ,null) ";
            
            using (var cmd = session.CreateSqlCommand(query))
            {
                foreach (var kind in oads)
                {
                    cmd.ClearParams();
                    cmd.SetParam("@Id", Guid.NewGuid());
                    cmd.SetParam("@DomainId", domainId);
                    cmd.SetParam("@OADPhytoKindId", (int)kind);
                    // The short is widened to int so IsVisible is bound as the same type that
                    // Update uses.
                    cmd.SetParam("@IsVisible", (int)isVisible);
                    cmd.ExecuteNonQuery();
                }
            }

            // This checks the shared result, so a failure reported by an earlier call that used
            // the same BusinessResult also prevents completion here.
            if (businessResult.IsSuccess)
            {
                // Validation de la transaction
                session.Complete();
            }
        }
    }

    /// <summary>
    /// Inserts a single Milleos row, marked not visible, for the current domain, passing null as
    /// the connection. Any failure is reported in the new BusinessResult returned to the caller.
    /// </summary>
    public static BusinessResult AddOADMileos()
    {
        var businessResult = new BusinessResult();
        Add(new List<OADPhytoKind> { OADPhytoKind.Milleos }, DESACTIVATED, SqlQueryService.GetCurrentDomainId(), businessResult, null);

        return businessResult;
    }
}
