namespace Lanlavik.PV.Core.Supply.OtherSupply
{
    using System.Linq;
    using Lanlavik.PV.Common;

    using Lanlavik.PV.Common.Lookup;
    using Lanlavik.PV.Common.Right;
    using Lanlavik.PV.Common.Supply;
    using Lanlavik.PV.Common.Supply.OtherSupply;

    /// <summary>
    /// Service de chargement des autres fournitures
    /// </summary>
    public class LoadOtherSupplyService : LoadSupplyBaseService
    {
        /// <summary>
        /// Construit la requete SQL correspondant à la première partie du SELECT
        /// </summary>
        /// <param name="lookupSupplyFilter">Filtre</param>
        /// <returns>Requete SQL générée</returns>
        protected override string GetBeforeSelectQuery(LookupSupplyFilter lookupSupplyFilter)
        {
            return $@"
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
    {(int)SupplyCategories.OtherSupply} AS SupplyCategoryId, 
    0 AS DoseSeedNumber,
    NULL AS PurchaseDoseSeedNumber,
    PV.OtherSupply.FarmGroupId AS FarmGroupId,
    NULL AS LastDateForUse,
    NULL AS SeedNationalVarietyId,
    NULL AS SeedVarietyId,
    PV.Supply.NationalSupplyId,
    NULL AS FertiFertilizerId,
    NULL AS NitrogenFertilizerKindId,
    NULL AS CuadernoFertilizerMaterialId,
    NULL AS FertilizingMaterialDetailsCode,
    NULL AS DelayAfterApplication
FROM PV.Supply 
    INNER JOIN PV.OtherSupply ON PV.OtherSupply.SupplyId = PV.Supply.Id AND PV.OtherSupply.DomainId = PV.Supply.DomainId 
";
        }

        /// <summary>
        /// Construit la requete sql relative aux droits sur les groupes d'exploitations
        /// </summary>
        /// <param name="lookupSupplyFilter">Filtre</param>
        /// <param name="functionManager">Manager de fonctions des droits</param>
        /// <returns>Requete SQL générée</returns>
        protected override Lanlavik.Data.BusinessResult<string> GetFarmGroupQuery(LookupSupplyFilter lookupSupplyFilter, Lanlavik.Rights.FunctionManager functionManager)
        {
            Lanlavik.Data.BusinessResult<string> businessResult = new Data.BusinessResult<string>();
            string andwhere = string.Empty;

            // Right 112 controls farm-group (referential) supplies and right 111 controls local
            // supplies, the ones whose FarmGroupId is NULL.
            FunctionPV referentialFunction = functionManager.GetFunction("112") as FunctionPV;
            FunctionPV localFunction = functionManager.GetFunction("111") as FunctionPV;

            // The farm-group filter is added only when FarmGroupIds is set, UsedActionOnly is
            // false and the Local data kind is not requested; otherwise the string stays empty and
            // no restriction applies.
            if (lookupSupplyFilter.FarmGroupIds != null
                && !lookupSupplyFilter.UsedActionOnly
                && ((lookupSupplyFilter.DataKinds & DataKinds.Local) != DataKinds.Local))
            {
                if (lookupSupplyFilter.FarmGroupIds.Any())
                {
                    if (!FunctionManagerServerHelper.IsRightTypeNone(referentialFunction))
                    {
                        // The OR for NULL farm groups is placed inside the parentheses so that it
                        // does not get out of the AND with the rest of the WHERE clause.
                        andwhere += @" AND (PV.OtherSupply.FarmGroupId IN (SELECT Id FROM @FarmGroupIds)";
                        if (!FunctionManagerServerHelper.IsRightTypeNone(localFunction))
                        {
                            andwhere += @" OR (PV.OtherSupply.FarmGroupId IS NULL)";
                        }

                        andwhere += ")";
                    }
                    else if (!FunctionManagerServerHelper.IsRightTypeNone(localFunction))
                    {
                        andwhere += @" AND (PV.OtherSupply.FarmGroupId IS NULL)";
                    }
                }
                else
                {
                    // An empty FarmGroupIds list with the local right limits rows to local
                    // supplies only; without that right no filter is added.
                    if (!FunctionManagerServerHelper.IsRightTypeNone(localFunction))
                    {
                        andwhere += @" AND (PV.OtherSupply.FarmGroupId IS NULL)";
                    }
                }
            }

            businessResult.Value = andwhere;
            return businessResult;
        }

        /// <summary>
        /// Construct la source de données des référentiels concernant les autres supplies
        /// </summary>
        /// <param name="lookupSupplyFilter">Filtre</param>
        /// <param name="functionManager">Manager de fonctions des droits</param>
        /// <returns>Requete SQL générée</returns>
        protected override Lanlavik.Data.BusinessResult<string> GetReferentialDataQuery(LookupSupplyFilter lookupSupplyFilter, Lanlavik.Rights.FunctionManager functionManager)
        {
            Lanlavik.Data.BusinessResult<string> businessResult = new Data.BusinessResult<string>();

            FunctionPV referentialFunction = functionManager.GetFunction("112") as FunctionPV;
            FunctionPV localFunction = functionManager.GetFunction("111") as FunctionPV;

            // l'option Fournitures Lanlavik se charge dans tous les cas
            string andwhere = @" AND (PV.Supply.DomainId = @DomainId";

            // Unlike GetFarmGroupQuery, this method ignores DataKinds, and a null FarmGroupIds
            // list is treated like an empty one.
            if (lookupSupplyFilter.FarmGroupIds != null && lookupSupplyFilter.FarmGroupIds.Any() && !lookupSupplyFilter.UsedActionOnly)
            {
                if (!FunctionManagerServerHelper.IsRightTypeNone(referentialFunction))
                {
                    andwhere += @" AND (PV.OtherSupply.FarmGroupId IN (SELECT Id FROM @FarmGroupIds)";
                    if (!FunctionManagerServerHelper.IsRightTypeNone(localFunction))
                    {
                        andwhere += @" OR (PV.OtherSupply.FarmGroupId IS NULL)";
                    }

                    andwhere += ")";
                }
                else if (!FunctionManagerServerHelper.IsRightTypeNone(localFunction))
                {
                    andwhere += @" AND (PV.OtherSupply.FarmGroupId IS NULL)";
                }
            }
            else
            {
                if (!FunctionManagerServerHelper.IsRightTypeNone(localFunction))
                {
                    andwhere += @" AND (PV.OtherSupply.FarmGroupId IS NULL)";
                }
            }

            // On ajoute également les catalogues nationaux avec le produit déjà ajouté au local
            if (FunctionManagerServerHelper.IsRightTypeAddFromReferential(localFunction)
                || FunctionManagerServerHelper.IsRightTypeAddFromReferential(referentialFunction)
                || FunctionManagerServerHelper.IsRightTypeCreation(localFunction)
                || FunctionManagerServerHelper.IsRightTypeCreation(referentialFunction))
            {
                // National catalogue rows from LanlavikDomainId are OR-ed in without any farm-group
                // restriction whenever either right allows adding from the referential or
                // creating.
                andwhere += @" OR (PV.Supply.DomainId = @LanlavikDomainId )";
            }

             // Closes the parenthesis opened with the DomainId condition; it has to stay last so
             // the LanlavikDomainId alternative sits inside it.
             andwhere += ")";

            businessResult.Value = andwhere;
            return businessResult;
        }
    }
}
