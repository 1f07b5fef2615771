using System;
using System.Linq;
using System.Text;
using Lanlavik.Data;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.Seed;
using Lanlavik.PV.Common;
using Lanlavik.Rights;
using Lanlavik.PV.Common.Right;
using System.Data.Common;

namespace Lanlavik.PV.Core.Supply.Seed
{
    /// <summary>
    /// Service permettant de configurer les fourniture et semence dans les listes déroulantes
    /// </summary>
    public class LoadSeedService : LoadSupplyBaseService
    {
        /// <summary>
        /// Query initiale
        /// </summary>
        /// <param name="lookupSupplyFilter">Le filtre associé aux fournitures pour les listes déroulantes</param>
        /// <returns>La query initiale</returns>
        protected override string GetBeforeSelectQuery(LookupSupplyFilter lookupSupplyFilter)
        {
            // The category id is written in as a constant, since every row here is a seed. Inner
            // joins on both tables with DomainId drop any supply that has no seed or variety row
            // in the same domain.
            string beforeSelectQuery = $@"
SELECT
    PV.Supply.Id AS Id,
    PV.Supply.Name AS Name,
    PV.Supply.Code AS Code,
    PV.Supply.UnitId AS UnitId,
    PV.Supply.PurchaseUnitId AS PurchaseUnitId,
    PV.Supply.SupplyKindId AS SupplyKindId,
    PV.Supply.ImageId AS ImageId,
    PV.Supply.IsVisible AS IsVisible,
    PV.Supply.PurchaseUnitConversion AS PurchaseUnitConversion,
    PV.Supply.DomainId,
    {(int)SupplyCategories.Seed} AS SupplyCategoryId, 
    PV.Seed.DoseSeedNumber AS DoseSeedNumber,
    PV.Seed.PurchaseDoseSeedNumber AS PurchaseDoseSeedNumber,
    PV.Seed.FarmGroupId AS FarmGroupId,
    NULL AS LastDateForUse,
    PV.Variety.NationalVarietyId AS SeedNationalVarietyId,
    PV.Seed.VarietyId AS SeedVarietyId,
    PV.Supply.NationalSupplyId,
    NULL AS FertiFertilizerId,
    NULL AS NitrogenFertilizerKindId,
    NULL AS CuadernoFertilizerMaterialId,
    NULL AS FertilizingMaterialDetailsCode,
    NULL AS DelayAfterApplication
FROM PV.Supply 
    INNER JOIN PV.Seed ON PV.Seed.SeedId = PV.Supply.Id AND PV.Seed.DomainId = PV.Supply.DomainId
        INNER JOIN PV.Variety ON PV.Seed.VarietyId = PV.Variety.VarietyId AND PV.Seed.DomainId = PV.Variety.DomainId
";
            return beforeSelectQuery;
        }

        /// <summary>
        /// Le query de la ferme assignée à la fourniture/semence
        /// </summary>
        /// <param name="lookupSupplyFilter">Le filtre associé aux fournitures pour les listes déroulantes</param>
        /// <param name="functionManager">Le function manager des droits</param>
        /// <returns>Le query de la ferme assignée à la fourniture/semence</returns>
        protected override BusinessResult<string> GetFarmGroupQuery(LookupSupplyFilter lookupSupplyFilter,
            FunctionManager functionManager)
        {
            var bussinessResult = new BusinessResult<string>();
            var farmGroupQuery = string.Empty;
            var rightGenericBaseFormSupplyLight = functionManager.GetFunction("45") as FunctionPV;
            var rightGenericBaseFormSupplyExtended = functionManager.GetFunction("43") as FunctionPV;
            // No farm-group clause is added when the filter is for used actions only, has the
            // Update data kind, or has a null FarmGroupIds list.
            if (lookupSupplyFilter.FarmGroupIds != null && !lookupSupplyFilter.UsedActionOnly && !lookupSupplyFilter.DataKinds.HasFlag(DataKinds.Update))
            {
                // With farm groups selected, the extended right (43) allows the selected groups,
                // plus rows with no farm group when the light right (45) is also held. The light
                // right alone allows only rows with no farm group.
                if (lookupSupplyFilter.FarmGroupIds.Any())
                {
                    if (!FunctionManagerServerHelper.IsRightTypeNone(rightGenericBaseFormSupplyExtended))
                    {
                        // The opening parenthesis is closed by the final ")" concatenation, so
                        // adding or removing the OR part keeps the brackets balanced.
                        farmGroupQuery +=
                            "" +
                            " AND (PV.Seed.FarmGroupId IN (SELECT Id FROM @FarmGroupIds)" +
                            //vv. Prise en charge des enregistrements de fournitures de type TEMPLATE, qui sont non liés à une ferme
                            // Pb 73432, comportement différent entre le cas où on a aucune une ferme (dont c'est le cas au démarrage de l'application, aucune ferme n'étant sélectionnée dans le select a priori)
                            // et celui où l'on se base sur la dernière ferme utilisée dans ce cas aucun enregistrement n'est liste (aucun enregistrement de fourniture non rattaché à une ferme n'étant listé)
                            ((FunctionManagerServerHelper.IsRightTypeNone(rightGenericBaseFormSupplyLight) ? "" : " OR PV.Seed.FarmGroupId IS NULL")) +
                            //^^.
                            ")";
                    }
                    else if (!FunctionManagerServerHelper.IsRightTypeNone(rightGenericBaseFormSupplyLight))
                    {
                        farmGroupQuery += $"" +
                                          //vv. Prise en charge des enregistrements de fournitures de type TEMPLATE, qui sont non liés à une ferme
                                          $" AND (PV.Seed.FarmGroupId IS NULL)";
                        //^^.
                    }
                }
                else if (!FunctionManagerServerHelper.IsRightTypeNone(rightGenericBaseFormSupplyLight))
                {
					// With an empty farm-group list, only the light right gives rows with no farm
					// group; without it, no clause is added.
					farmGroupQuery +=
							  //vv. Prise en charge des enregistrements de fournitures de type TEMPLATE, qui sont non liés à une ferme
							  $" AND (PV.Seed.FarmGroupId IS NULL)";
							  //^^.
				}
            }

            bussinessResult.Value = farmGroupQuery;
            return bussinessResult;
        }

        /// <summary>
        /// Le query de référentiel de fourniture
        /// </summary>
        /// <param name="lookupSupplyFilter">Le filtre associé aux fournitures pour les listes déroulantes</param>
        /// <param name="functionManager">Le function manager des droits</param>
        /// <returns>Le query de le fourniture générique</returns>
        protected override BusinessResult<string> GetReferentialDataQuery(LookupSupplyFilter lookupSupplyFilter, FunctionManager functionManager)
        {
            var bussinessResult = new BusinessResult<string>();
            var domainIdQuery = string.Empty;
            var rightGenericBaseFormSupplyLight = functionManager.GetFunction("45") as FunctionPV;
            var rightGenericBaseFormSupplyExtended = functionManager.GetFunction("43") as FunctionPV;
			// This opens a parenthesis that is always closed at the end, so each branch below may
			// only append AND terms inside it.
			domainIdQuery +=
				" AND (" +
				//vv. exclusion des enregistrements de fournitures de type TEMPLATE
				$"PV.Supply.DomainId = @DomainId";
			//^^.
			if (lookupSupplyFilter.FarmGroupIds != null && lookupSupplyFilter.FarmGroupIds.Any() && !lookupSupplyFilter.UsedActionOnly)
            {
                if (!FunctionManagerServerHelper.IsRightTypeNone(rightGenericBaseFormSupplyExtended))
                {
                    domainIdQuery +=
                        $"" +
                        $" AND (PV.Seed.FarmGroupId IN (SELECT Id FROM @FarmGroupIds)" +
                        //vv. Prise en charge des enregistrements de fournitures de type TEMPLATE, qui sont non liés à une ferme
                        // Pb 73432, comportement différent entre le cas où on a aucune une ferme (dont c'est le cas au démarrage de l'application, aucune ferme n'étant sélectionnée dans le select a priori)
                        // et celui où l'on se base sur la dernière ferme utilisée dans ce cas aucun enregistrement n'est liste (aucun enregistrement de fourniture non rattaché à une ferme n'étant listé)
                        ((FunctionManagerServerHelper.IsRightTypeNone(rightGenericBaseFormSupplyLight) ? "" : " OR (PV.Seed.FarmGroupId IS NULL)")) +
                        //^^.
                        ")";
                }
                else if (!FunctionManagerServerHelper.IsRightTypeNone(rightGenericBaseFormSupplyLight))
                {
                    domainIdQuery += $"" +
                                     //vv. Prise en charge des enregistrements de fournitures de type TEMPLATE, qui sont non liés à une ferme
                                     $" AND (PV.Seed.FarmGroupId IS NULL)";
                    //^^.
                }
                }
            else if (!FunctionManagerServerHelper.IsRightTypeNone(rightGenericBaseFormSupplyLight))
            {
                domainIdQuery += //vv. Prise en charge des enregistrements de fournitures de type TEMPLATE, qui sont non liés à une ferme
                                 $" AND (PV.Seed.FarmGroupId IS NULL)";
                //^^.
            }
			// Closes the parenthesis opened at the start of this method.
			domainIdQuery += ")";

			bussinessResult.Value = domainIdQuery;
            return bussinessResult;
        }

        /// <summary>
        /// Le query de la variété.
        /// </summary>
        /// <param name="lookupSupplyFilter">Le filtre associé aux fournitures pour les listes déroulantes</param>
        /// <param name="functionManager">Le function manager des droits</param>
        /// <param name="query">La query qui va s'être associée à la récupération de la variété.</param>
        /// <returns>Le query de la variété.</returns>
        protected override BusinessResult<string> GetVarietyQuery(LookupSupplyFilter lookupSupplyFilter,
            FunctionManager functionManager, string query)
        {
            var bussinessResult = new BusinessResult<string>();
            var rightGenericBaseFormSupplyLight = functionManager.GetFunction("45") as FunctionPV;
            var rightGenericBaseFormSupplyExtended = functionManager.GetFunction("43") as FunctionPV;
            var rightGenericMasterSeed = functionManager.GetFunction("92") as FunctionPV;
            // Lorsqu'on est dans le cas des semences, et que le filtre sur le type de fournitures n'est pas renseigné, 
            // il faut bien penser à charger les données du référentiel des variétés également.                     

            if (lookupSupplyFilter.LoadingLevel == LoadingLevel.Level3AndReferential && lookupSupplyFilter.DataKinds.HasFlag(DataKinds.Update))
            {
                if (FunctionManagerServerHelper.IsRightTypeAddFromReferential(rightGenericBaseFormSupplyExtended)
                    || FunctionManagerServerHelper.IsRightTypeAddFromReferential(rightGenericBaseFormSupplyLight) 
                    || FunctionManagerServerHelper.IsRightTypeCreation(rightGenericBaseFormSupplyExtended)
                    || FunctionManagerServerHelper.IsRightTypeCreation(rightGenericBaseFormSupplyLight))
                {
                    // Filtre sur les droits de création de variétés
                    if (FunctionManagerServerHelper.IsRightTypeCreation(rightGenericMasterSeed) ||
                        FunctionManagerServerHelper.IsRightTypeAddFromReferential(rightGenericMasterSeed))
                    {
                        var resultat = new StringBuilder();
                        // The columns must match the base select in name, order and count for the
                        // UNION. Rows absent from the seed table get fixed values, and FarmGroupId
                        // comes from PV.NEWEMPTYID().
                        resultat.Append($@"
SELECT
    V1.VarietyId            AS Id,
    PV.Harvest.Name         AS Name,
    V1.Code                 AS Code,
    PV.Harvest.UnitId       AS UnitId,
    NULL                    AS PurchaseUnitId,
    {EnumHelperPV.StringValuesOf(SupplyKinds.HarvestSeed, true)} AS SupplyKindId,
    PV.Harvest.ImageId      AS ImageId,
    V1.IsVisible            AS IsVisible,
    0                       AS PurchaseUnitConversion,
    V1.DomainId,
    {(int)SupplyCategories.Seed} AS SupplyCategoryId, 
    0                       AS DoseSeedNumber,
    NULL                    AS PurchaseDoseSeedNumber,
    PV.NEWEMPTYID()         AS FarmGroupId,
    NULL                    AS LastDateForUse,
    V1.VarietyId            AS SeedNationalVarietyId,
    V1.VarietyId            AS SeedVarietyId,
    NULL                    AS NationalSupplyId,
    NULL                    AS FertiFertilizerId,
    NULL                    AS NitrogenFertilizerKindId,
    NULL AS CuadernoFertilizerMaterialId,
    NULL AS FertilizingMaterialDetailsCode,
    NULL AS DelayAfterApplication
FROM PV.Variety V1
    INNER JOIN PV.Harvest ON V1.VarietyId = PV.Harvest.Id AND PV.Harvest.DomainId = V1.DomainId
WHERE
    V1.DomainId = @LanlavikDomainId
    AND PV.Harvest.Name like @FilterValue");
                        
                        // Paging key: when a last loaded id is set, only varieties with a greater
                        // id are returned.
                        if (lookupSupplyFilter.LastLoadedId != Guid.Empty)
                        {
                            resultat.Append(@"
    AND V1.VarietyId > @MinId");
                        }

                        if (lookupSupplyFilter.BotanicalSpeciesIds != null && lookupSupplyFilter.BotanicalSpeciesIds.Count>0)
                        {
                            resultat.Append(
                                @"
    AND PV.Harvest.BotanicalSpeciesId IN ( SELECT Id FROM @BotanicalSpeciesIds)");
                        }

                        // The caller's query and the variety rows are joined with UNION, which
                        // drops identical rows. Without the rights above, the query is returned as
                        // it came.
                        query = $"({query}) UNION ({resultat})";
                    }
                }
            }

            bussinessResult.Value = query;
            return bussinessResult;
        }
    }
}
