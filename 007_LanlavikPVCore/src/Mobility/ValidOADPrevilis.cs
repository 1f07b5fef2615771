/*
 * Mobile service that, after token authentication, checks the farm and harvest-year parameters,
 * records the MeteusId on the farm's prevision OAD validation row, computes whether the OAD is
 * valid and stores that outcome on the same row. The BusinessResult of each step goes through
 * MobileServiceExt.CheckBr before the next step runs, and a valid outcome also updates the
 * scheduled prevision task.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Mobility.SmartSync;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.Plot.OAD;
using Lanlavik.PV.Core.Parcels.Plot.OAD;

namespace Lanlavik.PV.Core.Mobility;

public sealed class ValidOADPrevilis : MobileServiceBase<ValidOADPrevilisParams, ValidOADPrevilisResult>
{
    /// <inheritdoc />
    public override ValidOADPrevilisResult Run(ValidOADPrevilisParams param)
    {
        AfterTokenAuthentication();

        // Contrôles
        var br = new BusinessResult();

        // CheckBr runs before the ok test, so errors recorded in br are handled first; a false
        // result with no recorded error gives BadRequest P012.
        var ok = ValidOADChecker.CheckPrevilisParams(param, out var farmId, out var harvestYearId, br);
        MobileServiceExt.CheckBr(br);
        if (!ok)
        {
            throw new BadRequestException(SmartphoneErrorCode.P012);
        }

        // MaJ de la table pour tracer le MeteusId
        List<OADPhytoValidating> existingValidatings = OADPhytoValidatingDalService.Load(new OADPhytoValidatingFilter
        {
            OADPhytoKind = OADPhytoKind.Prevision,
            HarvestYearId = harvestYearId,
            FarmIds = new List<Guid> { farmId }
        }, null, br);
        MobileServiceExt.CheckBr(br);

        OADPhytoValidating oadPhytoValidating = null;
        // Only the first existing row for this farm, year and prevision kind is updated; when
        // there is none, a new row is inserted, dated today and marked not validated.
        if (existingValidatings is { Count: > 0 })
        {
            // Record exists
            oadPhytoValidating = existingValidatings[0];
            oadPhytoValidating.MeteusEmail = param.MeteusId;
            OADPhytoValidatingDalService.Update(new List<OADPhytoValidating> { oadPhytoValidating }, null, br);
        }
        else
        {
            // Insert
            oadPhytoValidating = new OADPhytoValidating
            {
                Id = Guid.NewGuid(),
                ValidationDate = DateTime.Today,
                FarmId = farmId,
                HarvestYearId = harvestYearId,
                MeteusEmail = param.MeteusId,
                IsOADValidated = false,
                OADPhytoKindId = (int)OADPhytoKind.Prevision
            };
            OADPhytoValidatingDalService.Add(new List<OADPhytoValidating> { oadPhytoValidating }, null, br);
        }

        MobileServiceExt.CheckBr(br);

        // Calcul de la validité
        ValidOADPrevilisResult result = ValidOADChecker.CheckPrevilis(new Guid(param.HarvestYearId), new Guid(param.FarmId), br);
        MobileServiceExt.CheckBr(br);

        // br is replaced after the check, so the following update and task change start from an
        // empty result.
        br = new BusinessResult();

        // The same row, updated or inserted above, receives the validity flag.
        oadPhytoValidating.IsOADValidated = result.IsValid;
        // Mise à jour de la table de sauvegarde du résultat
        OADPhytoValidatingDalService.Update(new List<OADPhytoValidating> { oadPhytoValidating }, null, br);
        MobileServiceExt.CheckBr(br);

        // Si résultat valide, changer l'état de la tâche
        if (result.IsValid)
        {
            OADPhytoValidatingDalService.UpdateScheduledTask(new List<OADPhytoKind> { OADPhytoKind.Prevision }, true, null, br);
        }

        MobileServiceExt.CheckBr(br);

        return result;
    }
}
