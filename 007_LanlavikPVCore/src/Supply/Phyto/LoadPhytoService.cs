/*
 * Builds the phytosanitary-specific SQL fragments for a supply lookup by overriding query hooks of
 * LoadSupplyBaseService. The select joins PV.Supply to PV.Phyto, and the other fragments each
 * append AND conditions: approval for the chosen crops and action date, domain visibility by user
 * right, and supply kinds. GetDeclareQuery fills @RefCropHarvestIds, which the approval fragment
 * reads when DataKinds includes SI, so both test the same filter conditions. The fragments expect
 * parameters such as @DomainId, @LanlavikDomainId, @ActionDate, @CropHarvestIds and
 * @PhytoUseSupport.
 */
namespace Lanlavik.PV.Core.Supply.Phyto
{
    public class LoadPhytoService : LoadSupplyBaseService
    {
        /// <summary>
        /// Columns that only matter to other supply categories are filled with constants so each
        /// row carries the full column set. The category id is inlined from the enum, and the inner
        /// join on both id and DomainId drops any supply without a Phyto row in its own domain.
        /// </summary>
        protected override string GetBeforeSelectQuery(Common.Supply.LookupSupplyFilter lookupSupplyFilter) =>
        $@"
SELECT
    PV.Supply.Id,
    PV.Supply.Name AS Name,
    PV.Supply.Code AS Code,
    PV.Supply.UnitId AS UnitId,
    PV.Supply.PurchaseUnitId AS PurchaseUnitId,
    PV.Supply.SupplyKindId AS SupplyKindId,
    PV.Supply.ImageId AS ImageId,
    PV.Supply.IsVisible AS IsVisible,
    PV.Supply.PurchaseUnitConversion AS PurchaseUnitConversion,
    PV.Supply.DomainId,
    {(int)Common.Supply.SupplyCategories.Phyto} AS SupplyCategoryId, 
    0 AS DoseSeedNumber,
    NULL AS PurchaseDoseSeedNumber,
    PV.NEWEMPTYID() AS FarmGroupId,
    PV.Phyto.LastDateForUse AS LastDateForUse,
    NULL AS SeedNationalVarietyId,
    NULL AS SeedVarietyId,
    PV.Supply.NationalSupplyId,
    NULL AS FertiFertilizerId,
    NULL AS NitrogenFertilizerKindId,
    NULL AS CuadernoFertilizerMaterialId,
    NULL AS FertilizingMaterialDetailsCode,
    PV.Phyto.DelayAfterApplication
FROM PV.Supply 
    INNER JOIN PV.Phyto ON PV.Phyto.PhytoId = PV.Supply.Id AND PV.Phyto.DomainId = PV.Supply.DomainId
";

        protected override Data.BusinessResult<string> GetApprovedSupplyQuery(Common.Supply.LookupSupplyFilter lookupSupplyFilter)
        {
            Data.BusinessResult<string> result = new Data.BusinessResult<string>();
            string approvedSupplyQuery = string.Empty;
            string approvedSupply = string.Empty;
            // Picks the domain predicate for the PhytoUse subquery. It is read only in the
            // single-kind branch below, because the IP plus SI case writes its own UNION.
            if (lookupSupplyFilter.DataKinds == Common.DataKinds.IP)
            {
                approvedSupply = " PV.PhytoUse.DomainId = @DomainId ";
            }
            else if (lookupSupplyFilter.DataKinds == Common.DataKinds.SI)
            {
                approvedSupply = " PV.PhytoUse.DomainId = @LanlavikDomainId ";
            }
            else if (lookupSupplyFilter.DataKinds == (Common.DataKinds.IP | Common.DataKinds.SI))
            {
                approvedSupply = " PV.PhytoUse.DomainId = @DomainId OR PV.PhytoUse.DomainId = @LanlavikDomainId ";
            }

            // Restricts only when unapproved phytos are hidden and at least one crop is given.
            // With a null or empty crop list the method returns an empty string and no approval
            // condition is added.
            if (!lookupSupplyFilter.DisplayUnapprovedPhytos && lookupSupplyFilter.CropHarvestIds != null && lookupSupplyFilter.CropHarvestIds.Count >= 1)
            {
                // ISNULL makes a missing LastDateForUse count as still usable. The opening
                // brackets here are closed by the block appended at the end.
                approvedSupplyQuery = $@"
    AND (
        (ISNULL(PV.Phyto.LastDateForUse, @ActionDate) >= @ActionDate)
        AND PV.Supply.Id IN (
";

                // When both kinds are requested, the PhytoUse selection is written as a UNION of
                // one query per domain. Each query keeps uses not yet withdrawn and matching the
                // requested use-support code.
                if (lookupSupplyFilter.DataKinds == (Common.DataKinds.IP | Common.DataKinds.SI))
                {
                    approvedSupplyQuery +=
$@"
            SELECT PV.PhytoUse.PhytoSupplyId
            FROM PV.PhytoUse
            WHERE (PV.PhytoUse.DomainId = @DomainId)
                AND (ISNULL(PV.PhytoUse.WithdrawalDate, @ActionDate) >= @ActionDate)
                AND PV.PhytoUse.PhytoUseSupportId IN (SELECT PV_System.PhytoUseSupport.Id FROM PV_System.PhytoUseSupport WHERE PV_System.PhytoUseSupport.Code = @PhytoUseSupport)

            UNION

            SELECT PV.PhytoUse.PhytoSupplyId
            FROM PV.PhytoUse
            WHERE (PV.PhytoUse.DomainId = @LanlavikDomainId)
                AND (ISNULL(PV.PhytoUse.WithdrawalDate, @ActionDate) >= @ActionDate)
                AND PV.PhytoUse.PhytoUseSupportId IN (SELECT PV_System.PhytoUseSupport.Id FROM PV_System.PhytoUseSupport WHERE PV_System.PhytoUseSupport.Code = @PhytoUseSupport)
";
                }
                else
                {
                    approvedSupplyQuery +=
$@"
            SELECT PV.PhytoUse.PhytoSupplyId
            FROM PV.PhytoUse
            WHERE ({approvedSupply})
                AND (ISNULL(PV.PhytoUse.WithdrawalDate, @ActionDate) >= @ActionDate)
                AND PV.PhytoUse.PhytoUseSupportId IN (SELECT PV_System.PhytoUseSupport.Id FROM PV_System.PhytoUseSupport WHERE PV_System.PhytoUseSupport.Code = @PhytoUseSupport)
";
                }

                // Adds supplies with a local use for every selected crop. Distinct (supply, crop)
                // pairs are counted per supply and compared to the crop count. For crops A and B,
                // a supply with uses on A, A and B gives 2 pairs and is kept, while one used only
                // on A gives 1 and is dropped.
                if ((lookupSupplyFilter.DataKinds & Common.DataKinds.IP) != 0)
                {
                    approvedSupplyQuery +=
$@"
            UNION

            SELECT T.PhytoSupplyId
            FROM (
               SELECT DISTINCT
                  PU.PhytoSupplyId, PU.CropCropId
               FROM PV.PhytoUse PU
                  INNER JOIN @CropHarvestIds H ON PU.CropCropId = H.id
               WHERE PU.DomainId = @DomainId 
                  AND ISNULL(PU.WithdrawalDate, @ActionDate) >= @ActionDate
            ) T
            GROUP BY T.PhytoSupplyId
            HAVING COUNT(*) = (SELECT COUNT(*) FROM @CropHarvestIds)
";
                }

                // Same all-crops test in the referential domain, against the national crop ids
                // that GetDeclareQuery wrote into @RefCropHarvestIds. Without that declaration
                // this fragment refers to an undeclared table variable.
                if ((lookupSupplyFilter.DataKinds & Common.DataKinds.SI) != 0)
                {
                    approvedSupplyQuery +=
$@"
            UNION

            SELECT T.PhytoSupplyId
            FROM (
               SELECT DISTINCT
                  PU.PhytoSupplyId, PU.CropCropId
               FROM PV.PhytoUse PU
                  INNER JOIN @RefCropHarvestIds H ON PU.CropCropId = H.id
               WHERE PU.DomainId = @LanlavikDomainId 
                  AND ISNULL(PU.WithdrawalDate, @ActionDate) >= @ActionDate
            ) T
            GROUP BY T.PhytoSupplyId
            HAVING COUNT(*) = (SELECT COUNT(*) FROM @RefCropHarvestIds)
";
                }
                // Closes the IN list and the AND group opened at the start of the approval
                // fragment.
                approvedSupplyQuery += @"
        )
    )
";
            }
            result.Value = approvedSupplyQuery;
            return result;
        }

        protected override Data.BusinessResult<string> GetReferentialDataQuery(Common.Supply.LookupSupplyFilter lookupSupplyFilter, Rights.FunctionManager functionManager)
        {
            Data.BusinessResult<string> result = new Data.BusinessResult<string>();
            Common.Right.FunctionPV functionPV = functionManager.GetFunction("44") as Common.Right.FunctionPV;
            string refentialSql = " AND (PV.Supply.DomainId = @DomainId ";

            if (Common.Right.FunctionManagerServerHelper.IsRightTypeCreation(functionPV) || Common.Right.FunctionManagerServerHelper.IsRightTypeAddFromReferential(functionPV))
            {
                refentialSql += " OR (PV.Supply.DomainId = @LanlavikDomainId )";
            }
            refentialSql += ")";

            result.Value = refentialSql;
            return result;
        }

        protected override Data.BusinessResult<string> GetSupplyKindsQuery(Common.Supply.LookupSupplyFilter lookupSupplyFilter)
        {
            Data.BusinessResult<string> result = new Data.BusinessResult<string>();
            string supplyKindsSql = string.Empty;

            // The bio-treatment condition is ANDed on its own, so it also applies together with
            // any kind condition below.
            if (lookupSupplyFilter.DisplayBioTreatmentPhytos)
            {
                supplyKindsSql += @"
    AND PV.Phyto.IsForBioTreatment = 1 ";
            }

            // Three cases. Both flag sets given: regular kinds OR seed-treatment phyto kinds. Only
            // regular kinds: a plain IN. Only seed-treatment kinds: those kinds limited to
            // IsForSeedTreatment. With neither set, no kind restriction is added.
            if (lookupSupplyFilter.SupplyKinds != Common.SupplyKinds.None && Common.EnumHelperPV.CountValuesOf(lookupSupplyFilter.SupplyKinds) > 0)
            {
                if (lookupSupplyFilter.SupplyKindsWithDisplayOnlySeedTreatment != Common.SupplyKinds.None && Common.EnumHelperPV.CountValuesOf(lookupSupplyFilter.SupplyKindsWithDisplayOnlySeedTreatment) > 0)
                {
                    supplyKindsSql += @"
    AND (
        PV.Supply.SupplyKindId IN (SELECT Id FROM @SupplyKindIds)
        OR (PV.Supply.SupplyKindId IN (SELECT Id FROM @SupplyKindPhytoIds) AND PV.Phyto.IsForSeedTreatment = 1 )
    ) ";
                }
                else
                {
                    supplyKindsSql += @" 
    AND PV.Supply.SupplyKindId IN (SELECT Id FROM @SupplyKindIds) ";
                }
            }
            else
            if (lookupSupplyFilter.SupplyKindsWithDisplayOnlySeedTreatment != Common.SupplyKinds.None && Common.EnumHelperPV.CountValuesOf(lookupSupplyFilter.SupplyKindsWithDisplayOnlySeedTreatment) > 0)
            {
                supplyKindsSql += @" 
    AND (PV.Supply.SupplyKindId IN (SELECT Id FROM @SupplyKindPhytoIds) AND PV.Phyto.IsForSeedTreatment = 1 ) ";
            }
            result.Value = supplyKindsSql;
            return result;
        }

        protected override string GetDeclareQuery(Common.Supply.LookupSupplyFilter filter)
        {
            string declareQuery = string.Empty;

            // Uses the same condition as the approval fragment, plus the SI flag. It maps the
            // selected local crops of @DomainId to their distinct NationalCropId values so they
            // can be matched against referential-domain uses.
            if (!filter.DisplayUnapprovedPhytos && filter.CropHarvestIds != null && filter.CropHarvestIds.Count >= 1 && ((filter.DataKinds & Common.DataKinds.SI) != 0))
            {
                declareQuery = @"
DECLARE @RefCropHarvestIds PV_System.guidlist;
INSERT INTO @RefCropHarvestIds
SELECT DISTINCT PV.Crop.NationalCropId
FROM PV.Crop
WHERE
    PV.Crop.DomainId = @DomainId
    AND PV.Crop.CropId IN (SELECT id FROM @CropHarvestIds);
";
            }

            return declareQuery;
        }
    }
}
