/*
 * Stages computed fertilizing results for a plot in a temporary table and then merges them into
 * PV.FertiPlotResult with one statement. The table built by CreateFertiPlotResultTempTable must
 * exist on the same Connect before InsertInFertiPlotResultTempTable fills it and
 * MergeFertiPlotResult reads it. The table definition, the positional INSERT and the MERGE column
 * lists must keep the same columns in the same order. Rows are keyed by DomainId, FertiPlotId and
 * FertiElementId. A staged row with a non-null DoseBeforeIntake inserts or updates the stored row,
 * and a null one deletes the matching stored row. For example, a null-dose row with no stored
 * match hits no branch and changes nothing.
 */
using System.Linq;
using System.Data.Common;

using Lanlavik.PV.Common.Contracts;
using Lanlavik.PV.Common.Entities;

using Microsoft.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.Fertilizing;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Fertilizing methods Dal Services.
    /// </summary>
    public partial class FertiDalService
    {
        /// <summary>
        /// Merge from temp table.
        /// </summary>
        private static void MergeFertiPlotResult(Connect connectLocal, string tempTableName)
        {
            // The MERGE uses WITH (HOLDLOCK) so the match test and the insert run under one range
            // lock. Without it, two sessions merging the same plot could both miss the key and
            // both insert it.
            string mergeQuery =
            @"MERGE INTO PV.FertiPlotResult WITH (HOLDLOCK) FPR
USING " + tempTableName + @" AS SOURCE
ON (SOURCE.DomainId = FPR.DomainId AND SOURCE.FertiPlotId = FPR.FertiPlotId AND SOURCE.FertiElementId = FPR.FertiElementId)
WHEN NOT MATCHED BY TARGET AND DoseBeforeIntake IS NOT NULL THEN
	INSERT (FertiPlotId
           ,FertiElementId
           ,DomainId
           ,DoseAfterIntake
           ,OrganicIntakeDose
           ,MineralIntakeDose
           ,DoseBeforeIntake
           ,MeadowDestrEffect
           ,PreviousMineralisation
           ,UndersownCropEffect
           ,RemainsAfterWinter
           ,HumusMineralisation
           ,IrrigationIntakes
           ,CropNeeds
           ,CropFixedNeeds
           ,NBalanceStartNAbsorbed
           ,RemainsAfterHarvest
           ,ReportPrec
           ,UseApparentCoeff
           ,PulseCropEffect
           ,PastureIntake
           ,CropMajorFertiContent
           ,MainOffset
           ,EMC
           ,PreviousResiduesOffset
           ,TotalDose
           ,MinTotalDose
           ,MaxTotalDose
           ,PreviousPostponement
           ,CropRequirement
           ,YearsWithoutP2O5Intake
           ,LessThanReinfTreshContentEMC
           ,BetwReinfAndImpassMinus10EMC
           ,BetwImpassMinus10AndImpassEMC
           ,BetwImpassAndImpassAnd10EMC
           ,BetwImpassAnd10And2xImpassEMC
           ,Betw2xImpassAnd3xImpassEMC
           ,GreaterMaxSoilContentEMC
           ,Greater3xImpassEMC
           ,YearsWithoutK2OIntake
           ,NeedsCoeff
           ,InclusiveDoseBeforeIntakeCrop
           ,NeedsKindCode
           ,MeadowIncDoseBeforeIntake
           ,MeadowInclusiveDoseCoeff
           ,SoilSupplies
           ,NullEMC
           ,PrevOrgMatterIntakeEffect
           ,MeadowNExported
           ,TheoricDoseBeforeIntake
           ,FrostRivenPulseCropAssociated
           ,AutumnNIntakeAfterNBalStart
           ,ReinforcementTreshContentReq1
           ,ReinforcementTreshContentReq2
           ,SkipThresholdRequirement1
           ,SkipThresholdRequirement2
           ,IsCropNeedsKindFixed
           ,ReinforcementTreshContent
           ,CropSkipThresoldContent
           ,RecommendedDose
           ,LimingKind
           ,IsInclusiveDoseModified
          )
	VALUES
		  (SOURCE.FertiPlotId
		  ,SOURCE.FertiElementId
		  ,SOURCE.DomainId
		  ,SOURCE.DoseAfterIntake
		  ,SOURCE.OrganicIntakeDose
		  ,SOURCE.MineralIntakeDose
		  ,SOURCE.DoseBeforeIntake
		  ,SOURCE.MeadowDestrEffect
		  ,SOURCE.PreviousMineralisation
		  ,SOURCE.UndersownCropEffect
		  ,SOURCE.RemainsAfterWinter
		  ,SOURCE.HumusMineralisation
		  ,SOURCE.IrrigationIntakes
		  ,SOURCE.CropNeeds
		  ,SOURCE.CropFixedNeeds
		  ,SOURCE.NBalanceStartNAbsorbed
		  ,SOURCE.RemainsAfterHarvest
		  ,SOURCE.ReportPrec
		  ,SOURCE.UseApparentCoeff
		  ,SOURCE.PulseCropEffect
		  ,SOURCE.PastureIntake
		  ,SOURCE.CropMajorFertiContent
		  ,SOURCE.MainOffset
		  ,SOURCE.EMC
		  ,SOURCE.PreviousResiduesOffset
		  ,SOURCE.TotalDose
		  ,SOURCE.MinTotalDose
		  ,SOURCE.MaxTotalDose
		  ,SOURCE.PreviousPostponement
		  ,SOURCE.CropRequirement
		  ,SOURCE.YearsWithoutP2O5Intake
		  ,SOURCE.LessThanReinfTreshContentEMC
		  ,SOURCE.BetwReinfAndImpassMinus10EMC
		  ,SOURCE.BetwImpassMinus10AndImpassEMC
		  ,SOURCE.BetwImpassAndImpassAnd10EMC
		  ,SOURCE.BetwImpassAnd10And2xImpassEMC 
		  ,SOURCE.Betw2xImpassAnd3xImpassEMC
		  ,SOURCE.GreaterMaxSoilContentEMC
		  ,SOURCE.Greater3xImpassEMC
		  ,SOURCE.YearsWithoutK2OIntake
		  ,SOURCE.NeedsCoeff
		  ,SOURCE.InclusiveDoseBeforeIntakeCrop
		  ,SOURCE.NeedsKindCode 
		  ,SOURCE.MeadowIncDoseBeforeIntake
		  ,SOURCE.MeadowInclusiveDoseCoeff
		  ,SOURCE.SoilSupplies
		  ,SOURCE.NullEMC
		  ,SOURCE.PrevOrgMatterIntakeEffect 
		  ,SOURCE.MeadowNExported
		  ,SOURCE.TheoricDoseBeforeIntake
		  ,SOURCE.FrostRivenPulseCropAssociated 
		  ,SOURCE.AutumnNIntakeAfterNBalStart 
		  ,SOURCE.ReinforcementTreshContentReq1
		  ,SOURCE.ReinforcementTreshContentReq2
		  ,SOURCE.SkipThresholdRequirement1
		  ,SOURCE.SkipThresholdRequirement2
		  ,SOURCE.IsCropNeedsKindFixed
		  ,SOURCE.ReinforcementTreshContent
		  ,SOURCE.CropSkipThresoldContent
		  ,SOURCE.RecommendedDose
		  ,SOURCE.LimingKind
		  ,SOURCE.IsInclusiveDoseModified
		  )
WHEN MATCHED AND SOURCE.DoseBeforeIntake IS NOT NULL THEN
	UPDATE SET DoseAfterIntake = SOURCE.DoseAfterIntake
              ,OrganicIntakeDose = SOURCE.OrganicIntakeDose
              ,MineralIntakeDose = SOURCE.MineralIntakeDose
              ,DoseBeforeIntake = SOURCE.DoseBeforeIntake
              ,MeadowDestrEffect = SOURCE.MeadowDestrEffect
              ,PreviousMineralisation = SOURCE.PreviousMineralisation
              ,UndersownCropEffect = SOURCE.UndersownCropEffect
              ,RemainsAfterWinter = SOURCE.RemainsAfterWinter
              ,HumusMineralisation = SOURCE.HumusMineralisation
              ,IrrigationIntakes = SOURCE.IrrigationIntakes
              ,CropNeeds = SOURCE.CropNeeds
              ,CropFixedNeeds = SOURCE.CropFixedNeeds
              ,NBalanceStartNAbsorbed = SOURCE.NBalanceStartNAbsorbed
              ,RemainsAfterHarvest = SOURCE.RemainsAfterHarvest
              ,ReportPrec = SOURCE.ReportPrec
              ,UseApparentCoeff = SOURCE.UseApparentCoeff
              ,PulseCropEffect = SOURCE.PulseCropEffect
              ,PastureIntake = SOURCE.PastureIntake
              ,CropMajorFertiContent = SOURCE.CropMajorFertiContent
              ,MainOffset = SOURCE.MainOffset
              ,EMC = SOURCE.EMC
              ,PreviousResiduesOffset = SOURCE.PreviousResiduesOffset
              ,TotalDose = SOURCE.TotalDose
              ,MinTotalDose = SOURCE.MinTotalDose
              ,MaxTotalDose = SOURCE.MaxTotalDose
              ,PreviousPostponement = SOURCE.PreviousPostponement
              ,CropRequirement = SOURCE.CropRequirement
              ,YearsWithoutP2O5Intake = SOURCE.YearsWithoutP2O5Intake
              ,LessThanReinfTreshContentEMC = SOURCE.LessThanReinfTreshContentEMC
              ,BetwReinfAndImpassMinus10EMC = SOURCE.BetwReinfAndImpassMinus10EMC
              ,BetwImpassMinus10AndImpassEMC = SOURCE.BetwImpassMinus10AndImpassEMC
              ,BetwImpassAndImpassAnd10EMC = SOURCE.BetwImpassAndImpassAnd10EMC
              ,BetwImpassAnd10And2xImpassEMC = SOURCE.BetwImpassAnd10And2xImpassEMC
              ,Betw2xImpassAnd3xImpassEMC = SOURCE.Betw2xImpassAnd3xImpassEMC
              ,GreaterMaxSoilContentEMC = SOURCE.GreaterMaxSoilContentEMC
              ,Greater3xImpassEMC = SOURCE.Greater3xImpassEMC
              ,YearsWithoutK2OIntake = SOURCE.YearsWithoutK2OIntake
              ,NeedsCoeff = SOURCE.NeedsCoeff
              ,InclusiveDoseBeforeIntakeCrop = SOURCE.InclusiveDoseBeforeIntakeCrop
              ,NeedsKindCode = SOURCE.NeedsKindCode 
              ,MeadowIncDoseBeforeIntake = SOURCE.MeadowIncDoseBeforeIntake
              ,MeadowInclusiveDoseCoeff = SOURCE.MeadowInclusiveDoseCoeff
              ,SoilSupplies = SOURCE.SoilSupplies
              ,NullEMC = SOURCE.NullEMC
              ,PrevOrgMatterIntakeEffect = SOURCE.PrevOrgMatterIntakeEffect 
              ,MeadowNExported = SOURCE.MeadowNExported
              ,TheoricDoseBeforeIntake = SOURCE.TheoricDoseBeforeIntake
              ,FrostRivenPulseCropAssociated = SOURCE.FrostRivenPulseCropAssociated 
              ,AutumnNIntakeAfterNBalStart = SOURCE.AutumnNIntakeAfterNBalStart 
              ,ReinforcementTreshContentReq1 = SOURCE.ReinforcementTreshContentReq1
              ,ReinforcementTreshContentReq2 = SOURCE.ReinforcementTreshContentReq2
              ,SkipThresholdRequirement1 = SOURCE.SkipThresholdRequirement1
              ,SkipThresholdRequirement2 = SOURCE.SkipThresholdRequirement2
              ,IsCropNeedsKindFixed = SOURCE.IsCropNeedsKindFixed
              ,ReinforcementTreshContent = SOURCE.ReinforcementTreshContent
              ,CropSkipThresoldContent = SOURCE.CropSkipThresoldContent
              ,RecommendedDose = SOURCE.RecommendedDose
              ,LimingKind = SOURCE.LimingKind
              ,IsInclusiveDoseModified = SOURCE.IsInclusiveDoseModified
WHEN MATCHED AND SOURCE.DoseBeforeIntake IS NULL THEN
    DELETE
;";
            // The single statement returns once the insert, update and delete branches have all
            // been applied.
            using(SqlCommand cmd = connectLocal.CreateSqlCommand(mergeQuery)){ cmd.ExecuteNonQuery(); }
        }

        /// <summary>
        /// Create a temp table for FertiResult calculation.
        /// </summary>
        private static TempTable CreateFertiPlotResultTempTable(Connect connectLocal, string tempTableName)
        {
            // The column order here is the contract for InsertInFertiPlotResultTempTable, whose
            // INSERT has no column list and fills columns by position.
            return new TempTable(connectLocal, tempTableName, @"
    FertiPlotId          uniqueidentifier     
    ,FertiElementId       int                  
    ,DomainId             int                  
    ,DoseAfterIntake      decimal(18,7)        
    ,OrganicIntakeDose    decimal(18,7)        
    ,MineralIntakeDose    decimal(18,7)        
    ,DoseBeforeIntake     decimal(18,7)        
    ,MeadowDestrEffect    decimal(18,7)        
    ,PreviousMineralisation decimal(18,7)       
    ,UndersownCropEffect  decimal(18,7)        
    ,RemainsAfterWinter   decimal(18,7)        
    ,HumusMineralisation  decimal(18,7)        
    ,IrrigationIntakes    decimal(18,7)        
    ,CropNeeds            decimal(18,7)        
    ,CropFixedNeeds       decimal(18,7)        
    ,NBalanceStartNAbsorbed decimal(18,7)      
    ,RemainsAfterHarvest  decimal(18,7)        
    ,ReportPrec           decimal(18,7)        
    ,UseApparentCoeff     decimal(18,7)        
    ,PulseCropEffect      decimal(18,7)        
    ,PastureIntake        decimal(18,7)        
    ,CropMajorFertiContent decimal(18,7)       
    ,MainOffset           decimal(18,7)        
    ,EMC                  decimal(18,7)        
    ,PreviousResiduesOffset decimal(18,7)      
    ,TotalDose            decimal(18,7)        
    ,MinTotalDose         decimal(18,7)        
    ,MaxTotalDose         decimal(18,7)        
    ,PreviousPostponement decimal(18,7)        
    ,CropRequirement      decimal(18,7)        
    ,YearsWithoutP2O5Intake decimal(18,7)      
    ,LessThanReinfTreshContentEMC decimal(18,7) 
    ,BetwReinfAndImpassMinus10EMC decimal(18,7) 
    ,BetwImpassMinus10AndImpassEMC decimal(18,7)
    ,BetwImpassAndImpassAnd10EMC decimal(18,7)  
    ,BetwImpassAnd10And2xImpassEMC decimal(18,7)
    ,Betw2xImpassAnd3xImpassEMC decimal(18,7)   
    ,GreaterMaxSoilContentEMC decimal(18,7)     
    ,Greater3xImpassEMC   decimal(18,7)        
    ,YearsWithoutK2OIntake decimal(18,7)        
    ,NeedsCoeff           decimal(18,7)        
    ,InclusiveDoseBeforeIntakeCrop decimal(18,7)
    ,NeedsKindCode        nvarchar(200)        
    ,MeadowIncDoseBeforeIntake decimal(18,7)    
    ,MeadowInclusiveDoseCoeff int               
    ,SoilSupplies         decimal(18,7)        
    ,NullEMC              decimal(18,7)        
    ,PrevOrgMatterIntakeEffect decimal(18,7)    
    ,MeadowNExported      decimal(18,7)        
    ,TheoricDoseBeforeIntake decimal(18,7)      
    ,FrostRivenPulseCropAssociated decimal(18,7)
    ,AutumnNIntakeAfterNBalStart decimal(18,7)  
    ,ReinforcementTreshContentReq1 decimal(18,7)
    ,ReinforcementTreshContentReq2 decimal(18,7)
    ,SkipThresholdRequirement1 decimal(18,7)    
    ,SkipThresholdRequirement2 decimal(18,7)    
    ,IsCropNeedsKindFixed smallint             
    ,ReinforcementTreshContent decimal(18,7)    
    ,CropSkipThresoldContent decimal(18,7)      
    ,RecommendedDose      decimal(18,7)        
    ,LimingKind           smallint             
    ,IsInclusiveDoseModified    bit             
    ");
        }

        /// <summary>
        /// Inserts the given fertiPlot in the FertiPlotResult Temp table.
        /// </summary>
        private static void InsertInFertiPlotResultTempTable(Connect connectLocal, string tempTableName, FertiPlot fertiPlot)
        {
            // VALUES is positional, with one parameter per temp table column in the exact order of
            // the CREATE definition. A missing or swapped parameter either fails or silently
            // stores a value in the wrong column when the types convert.
            string sqlPlotResult = @"
INSERT INTO " + tempTableName + @"
    VALUES (@FertiPlotId             
    ,@FertiElementId          
    ,@DomainId                
    ,@DoseAfterIntake         
    ,@OrganicIntakeDose       
    ,@MineralIntakeDose       
    ,@DoseBeforeIntake        
    ,@MeadowDestrEffect       
    ,@PreviousMineralisation  
    ,@UndersownCropEffect          
    ,@RemainsAfterWinter           
    ,@HumusMineralisation          
    ,@IrrigationIntakes            
    ,@CropNeeds                    
    ,@CropFixedNeeds               
    ,@NBalanceStartNAbsorbed      
    ,@RemainsAfterHarvest         
    ,@ReportPrec                  
    ,@UseApparentCoeff            
    ,@PulseCropEffect             
    ,@PastureIntake               
    ,@CropMajorFertiContent       
    ,@MainOffset                  
    ,@EMC                         
    ,@PreviousResiduesOffset     
    ,@TotalDose                
    ,@MinTotalDose             
    ,@MaxTotalDose             
    ,@PreviousPostponement     
    ,@CropRequirement          
    ,@YearsWithoutP2O5Intake       
    ,@LessThanReinfTreshContentEMC  
    ,@BetwReinfAndImpassMinus10EMC  
    ,@BetwImpassMinus10AndImpassEMC 
    ,@BetwImpassAndImpassAnd10EMC   
    ,@BetwImpassAnd10And2xImpassEMC 
    ,@Betw2xImpassAnd3xImpassEMC    
    ,@GreaterMaxSoilContentEMC      
    ,@Greater3xImpassEMC           
    ,@YearsWithoutK2OIntake         
    ,@NeedsCoeff                   
    ,@InclusiveDoseBeforeIntakeCrop 
    ,@NeedsKindCode       
    ,@MeadowIncDoseBeforeIntake     
    ,@MeadowInclusiveDoseCoeff               
    ,@SoilSupplies                 
    ,@NullEMC                      
    ,@PrevOrgMatterIntakeEffect     
    ,@MeadowNExported              
    ,@TheoricDoseBeforeIntake             
    ,@FrostRivenPulseCropAssociated 
    ,@AutumnNIntakeAfterNBalStart   
    ,@ReinforcementTreshContentReq1 
    ,@ReinforcementTreshContentReq2 
    ,@SkipThresholdRequirement1     
    ,@SkipThresholdRequirement2     
    ,@IsCropNeedsKindFixed 
    ,@ReinforcementTreshContent  
    ,@CropSkipThresoldContent 
    ,@RecommendedDose
    ,@LimingKind
    ,@IsInclusiveDoseModified
);";
            // One command is prepared once and reused for every element, so only the parameter
            // values change between executions.
            using (SqlCommand cmdPlotResult = connectLocal.CreateSqlCommand(sqlPlotResult))
            {
                // This writes one row per element returned by GetAllFertiElements, all for the
                // same plot. If the list held the same element twice, the temp table would get a
                // duplicate key and the later MERGE would fail.
                foreach (FertiElements element in FertilizingHelper.GetAllFertiElements())
                {
                    // The parameters are cleared before each element because
                    // SetFertiPlotResultParameters adds them to the collection. Adding them again
                    // without clearing would produce duplicate parameter names and the command
                    // would fail.
                    cmdPlotResult.Parameters.Clear();
                    // This call supplies every value for the current plot and element. Each
                    // parameter name it sets must match an @ name in sqlPlotResult, or the execute
                    // fails. If it leaves DoseBeforeIntake null for an element, the later MERGE
                    // deletes that element's stored row for the plot instead of updating it.
                    SetFertiPlotResultParameters(fertiPlot, element, cmdPlotResult);
                    // Each element is one round trip to the server. An exception here stops the
                    // loop partway, so the temp table may hold rows for only some of the elements.
                    cmdPlotResult.ExecuteNonQuery();
                }
            }
        }
    }
}
