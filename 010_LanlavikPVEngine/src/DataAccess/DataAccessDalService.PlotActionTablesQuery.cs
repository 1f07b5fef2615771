/*
 * Builds a T-SQL batch that fills seven table variables, each holding one count per action and
 * support: linked supplies of the water kind, of the phyto, fertilizer, seed and other categories,
 * seed-treatment phyto limited to listed species and substances, and linked harvests.
 * LoadPlotActionTablesQuery builds each table from a fixed SELECT prefix, then the action and plot
 * predicates from FilterActionIdsQuery and FilterPlotIdQuery, then a fixed tail with the kind or
 * category test and the GROUP BY. The batch only declares and inserts. Because T-SQL table
 * variables last for one batch, any SQL that reads these tables must be appended to the same
 * command text.
 */
using System;
using Lanlavik.PV.Engine.Printing.DalFilters;

namespace Lanlavik.PV.Engine.DataAccess
{


    public partial class DataAccessDalService
    {
        /// <summary>
        /// Returns the action predicate used by every count table. It starts with AND, so it only
        /// fits after the domain predicate that each SELECT prefix ends on.
        /// </summary>
        private static string FilterActionIdsQuery(bool hasActionIds)
        {
            if (hasActionIds)
            {
                // @ActionIds is read as a table with an Id column, so the command must pass it as
                // a table-valued parameter. It is only referenced when hasActionIds is true.
                return @" AND PV.Action.Id IN (SELECT Id FROM @ActionIds) ";
            }
            else
            {
                // Without a list, the predicate requires a null action id. Each query joins
                // PV.Action by equality on Id, so no joined row has a null id, and the count
                // tables are declared but left with no rows.
                return " AND PV.Action.Id IS NULL ";
            }
        }

        /// <summary>
        /// Returns the plot predicate, or nothing, for the Main_Plot alias that every count query
        /// declares.
        /// </summary>
        private static string FilterPlotIdQuery(bool hasPlotId)
        {
            if (hasPlotId)
            {
                return @" AND Main_Plot.Id = @PlotId ";
            }
            else
            {
                // With no plot id, nothing is added, so the counts cover every plot of the domain
                // that passes the other filters. @PlotId is then not needed by the command.
                return String.Empty;
            }
        }

        /// <summary>
        /// Returns the whole declare-and-fill batch. The two flags decide which optional parameters
        /// the text refers to, so the caller's parameter set must agree with them.
        /// </summary>
        private static string LoadPlotActionTablesQuery(PlotActionPrintingFilter filter, bool hasActionIds, bool hasPlotId)
        {
            string query = String.Empty;

            // When AllExportFields is set, the result is an empty string and no table variable
            // exists. SQL appended after it must not refer to these tables in that case.
            if (!filter.AllExportFields)
            {
                // Water is the only table selected by SupplyKind rather than by SupplyCategory.
                // The SupplyCategory join is still inner, so a water kind with no matching
                // category row drops out.
                query +=
                    @"DECLARE @TablePlotActionCountWater TABLE (ActionId uniqueidentifier, SupportId uniqueidentifier, WaterNumber int)
                                INSERT INTO @TablePlotActionCountWater (ActionId, SupportId, WaterNumber) 
								(SELECT DISTINCT
										PV.ActionSupport_Supply.ActionId,
										PV.ActionSupport_Supply.SupportId,
                                        COUNT(PV.ActionSupport_Supply.SupplyId)
									FROM
										PV.ActionSupport_Supply  
										INNER JOIN PV.Action  ON (PV.Action.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Action.Id = PV.ActionSupport_Supply.ActionId)        
										INNER JOIN PV.Supply  ON (PV.Supply.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Supply.Id = PV.ActionSupport_Supply.SupplyId )    
										INNER JOIN PV_System.SupplyKind  ON PV_System.SupplyKind.Id = PV.Supply.SupplyKindId 
										INNER JOIN PV_System.SupplyCategory  ON PV_System.SupplyKind.SupplyCategoryId = PV_System.SupplyCategory.Id 
										INNER JOIN PV.Plot AS Main_Plot ON ( Main_Plot.DomainId = PV.ActionSupport_Supply.DomainId AND Main_Plot.SupportId = PV.ActionSupport_Supply.SupportId)
								WHERE 
									PV.ActionSupport_Supply.DomainId = @DomainId ";
                // The order matters: domain predicate, then action filter, then plot filter, then
                // the tail. The tail opens with AND and closes the parenthesis opened before
                // SELECT.
                query += FilterActionIdsQuery(hasActionIds);
                query += FilterPlotIdQuery(hasPlotId);
                // GROUP BY gives one row per (ActionId, SupportId). COUNT counts joined rows with
                // a non-null SupplyId, repeats included. For example, three supply links of the
                // water kind on one action and support give WaterNumber 3.
                query +=
                    @" AND
                                PV_System.SupplyKind.Id = @WaterKindId 
                            
                            GROUP BY PV.ActionSupport_Supply.ActionId, PV.ActionSupport_Supply.SupportId )";

                // Counts every supply in the phyto category. The seed-treatment table below counts
                // a filtered subset of the same rows, under the same PhytoNumber column name, in
                // its own table.
                query +=
                    @"DECLARE @TablePlotActionCountPhyto TABLE (ActionId uniqueidentifier, SupportId uniqueidentifier, PhytoNumber int)
                                INSERT INTO @TablePlotActionCountPhyto (ActionId, SupportId, PhytoNumber) 
								(SELECT DISTINCT
										PV.ActionSupport_Supply.ActionId,
										PV.ActionSupport_Supply.SupportId,
                                        COUNT(PV.ActionSupport_Supply.SupplyId)
									FROM
										PV.ActionSupport_Supply  
										INNER JOIN PV.Action  ON (PV.Action.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Action.Id = PV.ActionSupport_Supply.ActionId)        
										INNER JOIN PV.Supply  ON (PV.Supply.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Supply.Id = PV.ActionSupport_Supply.SupplyId )    
										INNER JOIN PV_System.SupplyKind  ON PV_System.SupplyKind.Id = PV.Supply.SupplyKindId 
										INNER JOIN PV_System.SupplyCategory  ON PV_System.SupplyKind.SupplyCategoryId = PV_System.SupplyCategory.Id 
										INNER JOIN PV.Plot AS Main_Plot ON ( Main_Plot.DomainId = PV.ActionSupport_Supply.DomainId AND Main_Plot.SupportId = PV.ActionSupport_Supply.SupportId)
                                    WHERE 
    			    				    PV.ActionSupport_Supply.DomainId = @DomainId ";

                // Same filter order as the water table, so the closing tail stays valid.
                query += FilterActionIdsQuery(hasActionIds);
                query += FilterPlotIdQuery(hasPlotId);
                // No kind restriction here: every kind under @PhytoCategoryId counts.
                query +=
                    @" AND
				    					PV_System.SupplyCategory.Id = @PhytoCategoryId 
                            
                            GROUP BY PV.ActionSupport_Supply.ActionId, PV.ActionSupport_Supply.SupportId )";

                // Seed-treatment crop-protection count, limited to species listed in
                // @BotanicalSpecies_Neco and to active substances in @ActiveSubstanceIds. The
                // composition joins give one row per substance. Supplies are counted distinct, so
                // a supply with two matching substances adds 1 to PhytoNumber.
                query +=
                    @"DECLARE @TablePlotActionCountNecoPhyto TABLE (ActionId uniqueidentifier, SupportId uniqueidentifier, PhytoNumber int)
                                INSERT INTO @TablePlotActionCountNecoPhyto (ActionId, SupportId, PhytoNumber) 
								(SELECT DISTINCT
										PV.ActionSupport_Supply.ActionId,
										PV.ActionSupport_Supply.SupportId,
                                        COUNT(DISTINCT PV.ActionSupport_Supply.SupplyId)
									FROM
										PV.ActionSupport_Supply  
										INNER JOIN PV.Action  ON (PV.Action.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Action.Id = PV.ActionSupport_Supply.ActionId)        
										INNER JOIN PV.Supply  ON (PV.Supply.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Supply.Id = PV.ActionSupport_Supply.SupplyId )    
										INNER JOIN PV_System.SupplyKind  ON PV_System.SupplyKind.Id = PV.Supply.SupplyKindId 
										INNER JOIN PV_System.SupplyCategory  ON PV_System.SupplyKind.SupplyCategoryId = PV_System.SupplyCategory.Id 
										INNER JOIN PV.Plot AS Main_Plot ON ( Main_Plot.DomainId = PV.ActionSupport_Supply.DomainId AND Main_Plot.SupportId = PV.ActionSupport_Supply.SupportId)
                                        LEFT OUTER JOIN PV.Crop ON (PV.Crop.CropId = Main_Plot.CropId AND PV.Crop.DomainId = Main_Plot.DomainId)
                                        LEFT OUTER JOIN PV.Harvest H ON (PV.Crop.CropId = H.Id AND PV.Crop.DomainId = H.DomainId)
                                        LEFT OUTER JOIN PV_System.BotanicalSpecies BS ON BS.Id = H.BotanicalSpeciesId
                                        LEFT OUTER JOIN PV.Phyto ON (PV.Phyto.PhytoId = PV.Supply.Id AND PV.Phyto.DomainId = PV.Supply.DomainId)
	                                    LEFT OUTER JOIN PV.PhytoComposition ON (PV.PhytoComposition.PhytoId = PV.Supply.Id)
	                                    LEFT OUTER JOIN PV.ActiveSubstance ON (PV.ActiveSubstance.Id = PV.PhytoComposition.ActiveSubstanceId AND PV.ActiveSubstance.DomainId = PV.PhytoComposition.DomainId)

	                                    LEFT OUTER JOIN PV.Phyto Ph2 ON (Ph2.PhytoId = PV.Supply.NationalSupplyId)
	                                    LEFT OUTER JOIN PV.PhytoComposition PhC2 ON (PhC2.PhytoId = Ph2.PhytoId)
	                                    LEFT OUTER JOIN PV.ActiveSubstance AC2 ON (AC2.Id = PhC2.ActiveSubstanceId AND AC2.DomainId = PhC2.DomainId)

                                    WHERE 
    			    				    PV.ActionSupport_Supply.DomainId = @DomainId ";

                // The action and plot filters sit before the seed-treatment conditions, as in the
                // other tables.
                query += FilterActionIdsQuery(hasActionIds);
                query += FilterPlotIdQuery(hasPlotId);
                // The comparisons on Phyto, BS, ActiveSubstance and AC2 fail on NULL, so rows
                // where those outer joins found nothing are dropped. An unlocked supply is matched
                // through its own composition's national substance id. A locked supply is matched
                // through the composition of the phyto at Supply.NationalSupplyId. For example, a
                // locked supply whose own substances are all unlisted still counts if its national
                // phyto contains a listed substance.
                query +=
                    @" AND
				    					PV_System.SupplyCategory.Id = @PhytoCategoryId 
                              AND
                                PV.Phyto.IsForSeedTreatment = 1
                              AND 
                                BS.Code IN (SELECT Code FROM @BotanicalSpecies_Neco)
                              AND (
			                        (PV.Supply.IsLocked = 0 AND PV.ActiveSubstance.NationalActiveSubstanceId IN (SELECT Id FROM @ActiveSubstanceIds))
			                        OR 
			                        (PV.Supply.IsLocked=1 AND AC2.Id IN (SELECT Id FROM @ActiveSubstanceIds))
	                           )
                            
                            GROUP BY PV.ActionSupport_Supply.ActionId, PV.ActionSupport_Supply.SupportId )";

                // Counts supplies in the fertilizer category per action and support, with the same
                // joins as the other category tables.
                query +=
                    @"DECLARE @TablePlotActionCountFertilizer TABLE (ActionId uniqueidentifier, SupportId uniqueidentifier, FertilizerNumber int)
                                INSERT INTO @TablePlotActionCountFertilizer (ActionId, SupportId, FertilizerNumber) 
								(SELECT DISTINCT
										PV.ActionSupport_Supply.ActionId,
										PV.ActionSupport_Supply.SupportId,
                                        COUNT(PV.ActionSupport_Supply.SupplyId)
									FROM
										PV.ActionSupport_Supply  
										INNER JOIN PV.Action  ON (PV.Action.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Action.Id = PV.ActionSupport_Supply.ActionId)        
										INNER JOIN PV.Supply  ON (PV.Supply.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Supply.Id = PV.ActionSupport_Supply.SupplyId )    
										INNER JOIN PV_System.SupplyKind  ON PV_System.SupplyKind.Id = PV.Supply.SupplyKindId 
										INNER JOIN PV_System.SupplyCategory  ON PV_System.SupplyKind.SupplyCategoryId = PV_System.SupplyCategory.Id 
										INNER JOIN PV.Plot AS Main_Plot ON ( Main_Plot.DomainId = PV.ActionSupport_Supply.DomainId AND Main_Plot.SupportId = PV.ActionSupport_Supply.SupportId)
                                    WHERE 
									    PV.ActionSupport_Supply.DomainId = @DomainId ";
                // Same filter position as above.
                query += FilterActionIdsQuery(hasActionIds);
                query += FilterPlotIdQuery(hasPlotId);
                // The fragments are joined with no separator. Each tail's closing parenthesis ends
                // the statement text before the next DECLARE starts.
                query +=
                    @" AND
				    					PV_System.SupplyCategory.Id = @FertilizerCategoryId 

                            GROUP BY PV.ActionSupport_Supply.ActionId, PV.ActionSupport_Supply.SupportId )";

                // Counts supplies in the seed category. This is the category the seed-treatment
                // table above does not use; that table counts phyto supplies only.
                query +=
                    @"DECLARE @TablePlotActionCountSeed TABLE (ActionId uniqueidentifier, SupportId uniqueidentifier, SeedNumber int)
                        INSERT INTO @TablePlotActionCountSeed (ActionId, SupportId, SeedNumber) 
					    (SELECT DISTINCT
							    PV.ActionSupport_Supply.ActionId,
							    PV.ActionSupport_Supply.SupportId,
                                COUNT(PV.ActionSupport_Supply.SupplyId)
						    FROM
							    PV.ActionSupport_Supply  
							    INNER JOIN PV.Action  ON (PV.Action.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Action.Id = PV.ActionSupport_Supply.ActionId)        
							    INNER JOIN PV.Supply  ON (PV.Supply.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Supply.Id = PV.ActionSupport_Supply.SupplyId )
							    INNER JOIN PV_System.SupplyKind  ON PV_System.SupplyKind.Id = PV.Supply.SupplyKindId 
							    INNER JOIN PV_System.SupplyCategory  ON PV_System.SupplyKind.SupplyCategoryId = PV_System.SupplyCategory.Id 
							    INNER JOIN PV.Plot AS Main_Plot ON ( Main_Plot.DomainId = PV.ActionSupport_Supply.DomainId AND Main_Plot.SupportId = PV.ActionSupport_Supply.SupportId)
                            WHERE 
							    PV.ActionSupport_Supply.DomainId = @DomainId ";
                // The action and plot filters go here, between the domain predicate and the seed
                // tail.
                query += FilterActionIdsQuery(hasActionIds);
                query += FilterPlotIdQuery(hasPlotId);
                // This tail ends with a trailing space after the parenthesis; the next fragment
                // starts straight with DECLARE.
                query +=
                    @" AND
    							PV_System.SupplyCategory.Id = @SeedCategoryId 
                              GROUP BY PV.ActionSupport_Supply.ActionId, PV.ActionSupport_Supply.SupportId) ";

                // Counts supplies in the other category, minus the water kind.
                query +=
                    @"DECLARE @TablePlotActionCountOther TABLE (ActionId uniqueidentifier, SupportId uniqueidentifier, OtherNumber int)
                                INSERT INTO @TablePlotActionCountOther (ActionId, SupportId, OtherNumber) 
								(SELECT DISTINCT
										PV.ActionSupport_Supply.ActionId,
										PV.ActionSupport_Supply.SupportId,
                                        COUNT(PV.ActionSupport_Supply.SupplyId)
									FROM
										PV.ActionSupport_Supply  
										INNER JOIN PV.Action  ON (PV.Action.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Action.Id = PV.ActionSupport_Supply.ActionId)        
										INNER JOIN PV.Supply  ON (PV.Supply.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Supply.Id = PV.ActionSupport_Supply.SupplyId )    
										INNER JOIN PV_System.SupplyKind  ON PV_System.SupplyKind.Id = PV.Supply.SupplyKindId 
										INNER JOIN PV_System.SupplyCategory  ON PV_System.SupplyKind.SupplyCategoryId = PV_System.SupplyCategory.Id 
										INNER JOIN PV.Plot AS Main_Plot ON ( Main_Plot.DomainId = PV.ActionSupport_Supply.DomainId AND Main_Plot.SupportId = PV.ActionSupport_Supply.SupportId)
                                    WHERE 
									    PV.ActionSupport_Supply.DomainId = @DomainId ";
                // Same filter order as the other supply tables.
                query += FilterActionIdsQuery(hasActionIds);
                query += FilterPlotIdQuery(hasPlotId);
                // A supply of the water kind is left out here even if its kind sits under
                // @OtherCategoryId. It is counted only in the water table.
                query +=
                    @" AND
				    					PV_System.SupplyCategory.Id = @OtherCategoryId
                              AND 
                                    PV_System.SupplyKind.Id <> @WaterKindId 

                            GROUP BY PV.ActionSupport_Supply.ActionId, PV.ActionSupport_Supply.SupportId )";

                // Harvest counts use ActionSupport_Harvest instead of the supply link. Harvest is
                // matched on the action's DomainId, which the Action join has already equated with
                // the link's DomainId. The inner join to HarvestKind drops harvests whose kind has
                // no row there.
                query +=
                    @"DECLARE @TablePlotActionCountHarvest TABLE (ActionId uniqueidentifier, SupportId uniqueidentifier, HarvestNumber int)
                                INSERT INTO @TablePlotActionCountHarvest (ActionId, SupportId, HarvestNumber) 
								(SELECT DISTINCT
										PV.ActionSupport_Harvest.ActionId,
										PV.ActionSupport_Harvest.SupportId,
                                        COUNT(PV.ActionSupport_Harvest.HarvestId)
									FROM
										PV.ActionSupport_Harvest  
										INNER JOIN PV.Action  ON (PV.Action.DomainId = PV.ActionSupport_Harvest.DomainId AND PV.Action.Id = PV.ActionSupport_Harvest.ActionId)        
										INNER JOIN PV.Harvest ON (PV.Harvest.DomainId = PV.Action.DomainId AND PV.ActionSupport_Harvest.HarvestId = PV.Harvest.Id)
                                        INNER JOIN PV_System.HarvestKind  ON PV.Harvest.HarvestKindId = PV_System.HarvestKind.Id						
										INNER JOIN PV.Plot AS Main_Plot ON ( Main_Plot.DomainId = PV.ActionSupport_Harvest.DomainId AND Main_Plot.SupportId = PV.ActionSupport_Harvest.SupportId)
                                    WHERE 
									    PV.ActionSupport_Harvest.DomainId = @DomainId ";
                // The plot filter uses the Main_Plot alias, which this query also declares, so the
                // shared helper fits here too.
                query += FilterActionIdsQuery(hasActionIds);
                query += FilterPlotIdQuery(hasPlotId);
                // There is no kind or category test, so this tail is only the GROUP BY and the
                // closing parenthesis.
                query += " GROUP BY PV.ActionSupport_Harvest.ActionId, PV.ActionSupport_Harvest.SupportId )";
            }
            // Either the empty string or all seven DECLARE/INSERT statements in fixed order:
            // water, phyto, seed-treatment phyto, fertilizer, seed, other and harvest.
            return query;
        }
    }
}
