/*
 * Supplies the fertilizer-specific SQL fragments that LoadSupplyBaseService asks for through its
 * overrides: a SELECT over supplies that have a fertilizer row, a farm-group predicate and a
 * domain or referential predicate. Both predicate builders read the same two functions from the
 * FunctionManager, manageExploitGroup and manageExploitGroupFormulation, and branch on their right
 * types. Each fragment starts with " AND", so it can be appended to an existing WHERE clause.
 */
namespace Lanlavik.PV.Core.Supply.Fertilizer
{
    using System;
    using System.Linq;
    using Lanlavik.Data;
    using Lanlavik.PV.Common.Right;
    using Lanlavik.PV.Common.Supply;
    using Lanlavik.PV.Core.Supply;
    using Lanlavik.Rights;

    /// <summary>
    /// LoadFertilizer Service
    /// </summary>
    public class LoadFertilizerService : LoadSupplyBaseService
    {
        /// <summary>
        /// Get the Query for the fertilizer for the kind fertilizer and stock product
        /// </summary>
        /// <param name="lookupSupplyFilter">Entity term of the sql query</param>
        /// <returns>query sql for the kind fertilizer</returns>
        protected override string GetBeforeSelectQuery(LookupSupplyFilter lookupSupplyFilter)
        {
            // The inner join keeps only supplies that have a PV.Fertilizer row with the same Id
            // and DomainId. Columns that PV.Fertilizer does not hold are filled with the constants
            // 0 or NULL, and SupplyCategoryId is always the integer value of
            // CategorySupply.Product.
            string query = FormattableString.Invariant($@"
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
    {(int)CategorySupply.Product} AS SupplyCategoryId, 
    0 AS DoseSeedNumber,
    NULL AS PurchaseDoseSeedNumber,
    PV.Fertilizer.FarmGroupId AS FarmGroupId,
    NULL AS LastDateForUse,
    NULL AS SeedNationalVarietyId,
    NULL AS SeedVarietyId,
    PV.Supply.NationalSupplyId,
    PV.Fertilizer.FertiFertilizerId AS FertiFertilizerId,
    PV.Fertilizer.NitrogenFertilizerKindId AS NitrogenFertilizerKindId,
    PV.Fertilizer.CuadernoFertilizerMaterialId AS CuadernoFertilizerMaterialId,
    PV.Fertilizer.FertilizingMaterialDetailsCode AS FertilizingMaterialDetailsCode,
    NULL AS DelayAfterApplication
FROM PV.Supply
    INNER JOIN PV.Fertilizer ON PV.Fertilizer.FertilizerId = PV.Supply.Id AND PV.Fertilizer.DomainId = PV.Supply.DomainId
");
            return query;
        }

        /// <summary>
        /// The get farm group query.
        /// </summary>
        /// <param name="lookupSupplyFilter">The lookup supply filter.</param>
        /// <param name="functionManager">The function manager.</param>
        /// <returns>The <see cref="BusinessResult{T}"/>.</returns>
        protected override BusinessResult<string> GetFarmGroupQuery(LookupSupplyFilter lookupSupplyFilter, FunctionManager functionManager)
        {
            BusinessResult<string> businessResult = new BusinessResult<string>();
            // Starting from an empty string means no farm-group restriction is added whenever none
            // of the branches below applies.
            string farmGroupSqlPredicate = string.Empty;

            FunctionPV manageExploitGroupFormulation = functionManager.GetFunction("42") as FunctionPV;
            FunctionPV manageExploitGroup = functionManager.GetFunction("41") as FunctionPV;

            // The restriction applies only when FarmGroupIds is non-null, UsedActionOnly is false
            // and DataKinds lacks UsedInOperation. Otherwise the predicate stays empty.
            if (lookupSupplyFilter.FarmGroupIds != null && lookupSupplyFilter.UsedActionOnly == false && (lookupSupplyFilter.DataKinds & PV.Common.Lookup.InformationKind.UsedInOperation) != PV.Common.Lookup.InformationKind.UsedInOperation)
            {
                if (lookupSupplyFilter.FarmGroupIds.Any())
                {
                    // With ids and neither right None, this yields " AND
                    // (PV.Fertilizer.FarmGroupId IN (SELECT Id FROM @FarmGroupIds) OR
                    // PV.Fertilizer.FarmGroupId IS NULL)". If only manageExploitGroup is not None,
                    // the IS NULL part is dropped; if only the formulation right is not None, the
                    // result is IS NULL alone; if both are None, it stays empty.
                    if (!manageExploitGroup.IsRightTypeNone())
                    {
                        // The parenthesis is left open so the optional OR stays inside it, and it
                        // is closed just below. The caller must supply a table-valued
                        // @FarmGroupIds with an Id column.
                        farmGroupSqlPredicate += " AND (PV.Fertilizer.FarmGroupId IN (SELECT Id FROM @FarmGroupIds)";

                        if (!manageExploitGroupFormulation.IsRightTypeNone())
                        {
                            farmGroupSqlPredicate += " OR PV.Fertilizer.FarmGroupId IS NULL";
                        }

                        farmGroupSqlPredicate += ")";
                    }
                    else if (!manageExploitGroupFormulation.IsRightTypeNone())
                    {
                        farmGroupSqlPredicate += " AND (PV.Fertilizer.FarmGroupId IS NULL)";
                    }
                }
                else if (!manageExploitGroupFormulation.IsRightTypeNone())
                {
                    farmGroupSqlPredicate += " AND (PV.Fertilizer.FarmGroupId IS NULL)";
                }
            }

            businessResult.Value = farmGroupSqlPredicate;

            return businessResult;
        }

        /// <summary>
        /// Gets the internal where query.
        /// </summary>
        /// <param name="lookupSupplyFilter">Le filter lookupSupplyFilter pour allez chercher les bon éléments.</param>
        /// <param name="functionManager">Le functionManager.</param>
        /// <returns>Une partie d'une requête de follow up.</returns>
        protected override BusinessResult<string> GetReferentialDataQuery(LookupSupplyFilter lookupSupplyFilter, FunctionManager functionManager)
        {
            BusinessResult<string> businessResult = new BusinessResult<string>();

            FunctionPV manageExploitGroupFormulation = functionManager.GetFunction("42") as FunctionPV;
            FunctionPV manageExploitGroup = functionManager.GetFunction("41") as FunctionPV;

            // The outer parenthesis is closed only at the end, so the referential-domain OR is
            // grouped with the whole domain condition. With no farm-group branch and no widening
            // rights, the result is " AND (PV.Supply.DomainId = @DomainId)".
            string whereQuery = " AND (PV.Supply.DomainId = @DomainId";

            // Unlike GetFarmGroupQuery, DataKinds is not checked here. The IS NULL fallback also
            // applies when FarmGroupIds is null or UsedActionOnly is true.
            if (lookupSupplyFilter.FarmGroupIds != null && lookupSupplyFilter.FarmGroupIds.Any() && !lookupSupplyFilter.UsedActionOnly)
            {
                if (!manageExploitGroup.IsRightTypeNone())
                {
                    // on ajoute l'option "OU" pour affiché les elements avec un groupe d'exploitation non renseigné
                    whereQuery += " AND (PV.Fertilizer.FarmGroupId IN (SELECT Id FROM @FarmGroupIds)";

                    if (!manageExploitGroupFormulation.IsRightTypeNone())
                    {
                        whereQuery += " OR (PV.Fertilizer.FarmGroupId IS NULL)";
                    }

                    whereQuery += ")";
                }
                else if (!manageExploitGroupFormulation.IsRightTypeNone())
                {
                    whereQuery += " AND (PV.Fertilizer.FarmGroupId IS NULL)";
                }
            }
            else if (!manageExploitGroupFormulation.IsRightTypeNone())
            {
                whereQuery += " AND (PV.Fertilizer.FarmGroupId IS NULL)";
            }

            // Because AND binds tighter than OR in SQL, rows of @LanlavikDomainId bypass the
            // farm-group condition. Any one of the four AddFromReferential or Creation rights is
            // enough to add them.
            if (manageExploitGroup.IsRightTypeAddFromReferential() || manageExploitGroupFormulation.IsRightTypeAddFromReferential() || manageExploitGroup.IsRightTypeCreation() || manageExploitGroupFormulation.IsRightTypeCreation())
            {
                whereQuery += " OR (PV.Supply.DomainId = @LanlavikDomainId )";
            }

            whereQuery += ")";

            businessResult.Value = whereQuery;

            return businessResult;
        }
    }
}
