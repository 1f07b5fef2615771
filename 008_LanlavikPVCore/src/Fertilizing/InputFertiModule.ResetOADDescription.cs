/*
 * Keeps the current fertilizing plot's OAD settings in step with its crop and plot, and fills
 * grouped-input soil fields from a chosen soil analysis. ResetOADDescription picks one of three
 * paths from the OAD tab right and the grouped input state: clear the id, rebuild through the
 * grouped-edit initializer, or ask IFertiService for the plot's OAD id. Each path opens an edit on
 * the current item's OADDescription before writing and may save at the end.
 * SoilAnalysisIdProperty_Changed loads the analysis and units in grouped input and hands them to
 * InitGroupedAnalysisData, which converts contents to percent. It then requests a compute and
 * forwards the change to the general plot handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Analysis;
using Lanlavik.PV.Core.Fertilizing.InputFerti;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Core.UIManager;
using Lanlavik.PV.Common.Analysis.SoilAnalysis;
using Lanlavik.PV.Core.Analysis.SoilAnalysis;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.Windows.Data.PropertyDescription;


namespace Lanlavik.PV.Core.Fertilizing
{
    public partial class InputFertiModule : PVModule<FertiPlot, FertiPlotView>, IEnvironmentInfo, IActionModal<InputFertiModule, FertiPlot, FertiPlotView>
    {
        /// <summary>
        /// When save is false, the fields are changed in an open edit but SaveWithDispatcher is not
        /// called, so the caller decides when to persist.
        /// </summary>
        internal void ResetOADDescription( bool save = true )
        {
            // A hidden OAD tab returns early, before any crop or variety lookup is made.
            if ( OADTabRightType == RightType.Hidden )
            {
                // In grouped input with a hidden tab nothing is edited and nothing is saved.
                if ( States.IsActive( CommonStates.GroupedInputState ) == false )
                {
                    CurrentItems.CurrentItem.OADDescription.BeginEdit();
                    CurrentItems.CurrentItem.OADDescription.OADFertilizingId = null;
                    if ( save )
                    {
                        SaveWithDispatcher();
                    }
                }
                // This return skips the save at the end of the method, which is why the hidden-tab
                // branch saves on its own.
                return;
            }

            // The crop stays null when the crop id is null or empty, or when the lookup finds
            // nothing; formCode then stays null below.
            LookupCrop crop = null;
            if ( GuidHelper.IsNullOrEmpty( CurrentItems.CurrentItem.UpdatingEntity.FertiPlotDescription.CropId ) == false )
            {
                crop = LookupCropDataProvider.GetEntity( CurrentItems.CurrentItem.UpdatingEntity.FertiPlotDescription.CropId.Value );
                if ( crop != null )
                {
                    // Varieties are requested only when a crop was found, filtered by that crop's
                    // botanical species.
                    this.LookupFarmstarVarietyDataProvider.GetEntities( new LookupFarmstarVarietyFilter { LoadingLevel = LoadingLevel.LoadingLevel4, BotanicalSpeciesId = crop.BotanicalSpeciesId } );
                }
            }

            if ( States.IsActive( CommonStates.GroupedInputState ) )
            {
                // With no OAD id the method returns before BeginEdit, so nothing is edited and no
                // save happens.
                if ( CurrentItems.CurrentItem.UpdatingEntity.OADDescription.OADFertilizingId.HasValue == false )
                {
                    //Ancien enregistrement, le bouton OAD a été utilisée sur une saisie sans ce bouton où l'utilisation de cet bouton n'était pas encore d'actualité
                    return;
                }
                CurrentItems.CurrentItem.OADDescription.BeginEdit();
                // formCode stays null if there is no crop, the lookup fails or is empty, or the
                // first entity is not a LookupFertiCrop.
                string formCode = null;
                if ( crop != null )
                {
                    var fertiCrop = this.LookupFertiCropDataProvider.GetEntities( new LookupFertiCropFilter { LoadingLevel = LoadingLevel.LoadingLevel2, DataKinds = DataKinds.OADData, IdsToLoad = new HashSet<Guid> { crop.FertiCropId } } );//On vérifie l'utilisation du bouton "OAD" sur les formulaires
                    // Only the first returned entity is used, and only after CheckBusinessResult
                    // accepts the result.
                    if ( CheckBusinessResult( fertiCrop ) && fertiCrop.Value.Any() )
                    {
                        var value = fertiCrop.Value.First() as LookupFertiCrop;
                        if ( value != null )
                        {
                            formCode = value.Code;
                        }
                    }
                }
                // The variety id is passed as null whenever the variety right is hidden, so the
                // initializer never receives a hidden variety.
                var description = this.InitOADDescriptionGroupedEdit( 
                    CurrentItems.CurrentItem.UpdatingEntity.OADDescription.OADFertilizingId, 
                    CurrentItems.CurrentItem.UpdatingEntity.FertiPlotDescription.CropId, 
                    CurrentItems.CurrentItem.FertiPlotDescription.VarietyRightType == RightType.Hidden 
                        ? null 
                        : CurrentItems.CurrentItem.UpdatingEntity.FertiPlotDescription.VarietyId, 
                    formCode );
                UpdateOADDescription( description );
            }
            else
            {
                // Outside grouped input, the OAD id comes from the service for the plot rather
                // than from the stored entity.
                var oadFertilizingId = this.InstanceOf<IFertiService>().GetPlotOAD( CurrentItems.CurrentItem.UpdatingEntity.FertiPlotDescription.PlotId );
                CurrentItems.CurrentItem.OADDescription.BeginEdit();
                // A different id is assigned on its own and the other OAD fields keep their
                // values; only an unchanged id leads to a full refresh of every field.
                if ( oadFertilizingId != CurrentItems.CurrentItem.OADDescription.OADFertilizingId )
                {
                    CurrentItems.CurrentItem.OADDescription.OADFertilizingId = oadFertilizingId;
                }
                else 
                {
                    // The default plot with an empty OADDescription guarantees
                    // UpdateOADDescription always gets an object; without a crop, or when the
                    // service call fails, the fields are reset to that empty description's values.
                    var fertiPlot = new FertiPlot { OADDescription = new OADDescription() };
                    if ( CurrentItems.CurrentItem.UpdatingEntity.FertiPlotDescription.CropId.HasValue )
                    {
                        var result = this.InstanceOf<IFertiService>().InitializeOADFertilizingData( CurrentItems.CurrentItem.UpdatingEntity );
                        if ( CheckBusinessResult( result ) )
                        {
                            fertiPlot = result.Value;
                        }
                    }
                    UpdateOADDescription( fertiPlot.OADDescription );
                }
            }
            // Reached by the grouped and non-grouped paths alike; only the early returns avoid
            // this save.
            if (save)
            {
                SaveWithDispatcher();
            }
        }

        /// <summary>
        /// Met à jour les propriétes du bouton OAD
        /// </summary>
        /// <param name="oadDescription">Instance contenant les propriétés de l'objet OAD</param>
        private void UpdateOADDescription( OADDescription oadDescription )
        {
            // Every field is overwritten, including the id, so an empty description clears the id
            // too; callers open the edit with BeginEdit first.
            this.CurrentItems.CurrentItem.OADDescription.OADFertilizingId = oadDescription.OADFertilizingId;
            this.CurrentItems.CurrentItem.OADDescription.OADFarmstarVariety = oadDescription.OADFarmstarVariety;
            this.CurrentItems.CurrentItem.OADDescription.OADVarietyOutletId = oadDescription.OADVarietyOutletId;
            this.CurrentItems.CurrentItem.OADDescription.OADCode = oadDescription.OADCode;
            this.CurrentItems.CurrentItem.OADDescription.OADSpaceBetweenRanks = oadDescription.OADSpaceBetweenRanks;
            this.CurrentItems.CurrentItem.OADDescription.OADFarmstarCropAssociatedId = oadDescription.OADFarmstarCropAssociatedId;
            this.CurrentItems.CurrentItem.OADDescription.OADFarmstarRecoveryEstimateId = oadDescription.OADFarmstarRecoveryEstimateId;
            this.CurrentItems.CurrentItem.OADDescription.OADFertilizingWidth = oadDescription.OADFertilizingWidth;
            this.CurrentItems.CurrentItem.OADDescription.OADPlowing = oadDescription.OADPlowing;
            this.CurrentItems.CurrentItem.OADDescription.IsFarmstarEco = oadDescription.IsFarmstarEco;
            this.CurrentItems.CurrentItem.OADDescription.OADSowingDensity = oadDescription.OADSowingDensity;
            this.CurrentItems.CurrentItem.OADDescription.OADModulationFile = oadDescription.OADModulationFile;
            this.CurrentItems.CurrentItem.OADDescription.OADAbelioOption = oadDescription.OADAbelioOption;
            this.CurrentItems.CurrentItem.OADDescription.OADOrganicInputFrequencyNResult = oadDescription.OADOrganicInputFrequencyNResult;

        }

        /// <summary>
        /// Both branches end by requesting a compute and forwarding the event, so the plot handler
        /// sees every soil analysis change.
        /// </summary>
        private void SoilAnalysisIdProperty_Changed( object sender, UpdatablePropertyChangedEventArgs<FertiPlotDescription, FertiPlotDescriptionView, Guid?> e )
        {
            if ( States.IsActive( CommonStates.GroupedInputState ) )
            {
                // An empty analysis is used when the source is not Custom or the id is empty; the
                // converted fields then keep their values because nothing HasValue, while the
                // directly copied fields take the empty instance's values.
                var lookupSoilAnalysis = new LookupSoilAnalysis();
                if ( e.EntityView.SoilAnalysisDataSourceKind == FertiDataSourceKind.Custom && GuidHelper.IsNullOrEmpty( e.EntityView.SoilAnalysisId ) == false )
                {
                    lookupSoilAnalysis = this.LookupSoilAnalysisDataProvider.GetEntity( e.EntityView.SoilAnalysisId.Value );
                    // When the single-entity lookup returns null, a filtered load by id is tried
                    // instead.
                    if ( lookupSoilAnalysis == null )
                    {
                        // Expects the default filter to hold at least one farm id; a farm that is
                        // not found gives Guid.Empty as the farm group.
                        var lookupFarm = this.LookupFarmDataProvider.GetEntity( this.FertiPlotFilter.DefaultFilterSettings.FarmIds[0] );
                        var result = this.LookupSoilAnalysisDataProvider.GetEntities( new LookupSoilAnalysisFilter
                            {
                                IdsToLoad = new HashSet<Guid> { e.EntityView.SoilAnalysisId.Value },
                                LoadingLevel = LoadingLevel.LoadingLevel2,
                                FarmGroupId = ( lookupFarm?.FarmGroupId ?? Guid.Empty ),
                            } );
                        var loaded = e.EntityView.CheckBusinessResult( result ) && result.Value.Any();

                        // A failed or empty load falls back to an empty analysis, so
                        // InitGroupedAnalysisData always gets an instance.
                        lookupSoilAnalysis = loaded ? result.Value.First() : new LookupSoilAnalysis();
                    }
                }
                // The dictionary is keyed by unit id so each soil value can find its own unit;
                // percent and WT group units are both needed for the conversions.
                var unitsResult = this.LookupUnitDataProvider.GetEntities( new LookupUnitFilter { LoadingLevel = LoadingLevel.LoadingLevel4, UnitUsageKinds = UnitUsageKinds.unitPercent | UnitUsageKinds.UnitWTGroup } );
                // If the units fail to load the view is not filled, but the compute request and
                // forwarding below still run.
                if ( CheckBusinessResult( unitsResult ) )
                {
                    InitGroupedAnalysisData( e, lookupSoilAnalysis, unitsResult.Value.ToDictionary( item => item.Id ) );
                }
            }
            else
            {
                // Outside grouped input, the variables depending on SoilAnalysisId are reset to
                // defaults instead of copying analysis values.
                this.SetDependencyVariableDefaultValues( "SoilAnalysisId" );
            }
            this.ActionComputeRequest();
            this.FertiPlotProperty_Changed( sender, e );
        }

        private static void InitGroupedAnalysisData( UpdatablePropertyChangedEventArgs<FertiPlotDescription, FertiPlotDescriptionView, Guid?> e, LookupSoilAnalysis lookupSoilAnalysis, Dictionary<Guid,LookupUnit> units )
        {
            // Throws if no loaded unit has the symbol "%", so the unit filter must include the
            // percent unit.
            var percentageUnit = units.First( unit => unit.Value.Symbol == "%" ).Value;
            if ( lookupSoilAnalysis.Clay.HasValue && units.TryGetValue( lookupSoilAnalysis.ClayUnitId, out var clayUnit ) )
            {
                // Converted as value × unit conversion ÷ percent conversion; for example clay 250
                // in a unit with conversion 0.1 and a percent conversion of 1 gives 25. A value
                // whose unit is not in the dictionary leaves the field unchanged.
                e.EntityView.ClayContent = ( ( lookupSoilAnalysis.Clay * clayUnit.Conversion ) / percentageUnit.Conversion );
            }

            if ( lookupSoilAnalysis.FineSilt.HasValue && units.TryGetValue( lookupSoilAnalysis.FineSiltUnitId, out var fineSiltUnit ) )
            {
                e.EntityView.FineSilt = ( lookupSoilAnalysis.FineSilt * fineSiltUnit.Conversion ) / percentageUnit.Conversion;
            }

            if ( lookupSoilAnalysis.CoarseSilt.HasValue && units.TryGetValue( lookupSoilAnalysis.CoarseSiltUnitId, out var coarseSiltUnit ) )
            {
                e.EntityView.CoarseSilt = ( lookupSoilAnalysis.CoarseSilt * coarseSiltUnit.Conversion ) / percentageUnit.Conversion;
            }

            if ( lookupSoilAnalysis.TotalCaCO3.HasValue && units.TryGetValue( lookupSoilAnalysis.TotalCaCO3UnitId, out var totalCaCO3Unit ) )
            {
                e.EntityView.TotalCaCO3Content = ( lookupSoilAnalysis.TotalCaCO3 * totalCaCO3Unit.Conversion ) / percentageUnit.Conversion;
            }

            if ( lookupSoilAnalysis.OrganicMatter.HasValue && units.TryGetValue( lookupSoilAnalysis.OrganicMatterUnitId, out var organicMatterUnit ) )
            {
                e.EntityView.OrganicMatter = ( lookupSoilAnalysis.OrganicMatter * organicMatterUnit.Conversion ) / percentageUnit.Conversion;
            }

            if ( lookupSoilAnalysis.TotalCarbon.HasValue && units.TryGetValue( lookupSoilAnalysis.TotalCarbonUnitId, out var totalCarbonUnit ) )
            {
                e.EntityView.TotalCarbon = ( lookupSoilAnalysis.TotalCarbon * totalCarbonUnit.Conversion ) / percentageUnit.Conversion;
            }

            if ( lookupSoilAnalysis.FineSand.HasValue && units.TryGetValue( lookupSoilAnalysis.FineSandUnitId, out var fineSandUnit ) )
            {
                e.EntityView.FineSand = ( lookupSoilAnalysis.FineSand * fineSandUnit.Conversion ) / percentageUnit.Conversion;
            }

            if ( lookupSoilAnalysis.CoarseSand.HasValue && units.TryGetValue( lookupSoilAnalysis.CoarseSandUnitId, out var coarseSandUnit ) )
            {
                e.EntityView.CoarseSand = ( lookupSoilAnalysis.CoarseSand * coarseSandUnit.Conversion ) / percentageUnit.Conversion;
            }

            // From here fields are copied without conversion, and a null in the analysis
            // overwrites the view value; nutrient contents keep their own unit ids alongside.
            e.EntityView.CNRatio = lookupSoilAnalysis.CNRatio;

            e.EntityView.H2OpH = lookupSoilAnalysis.H2OpH;

            e.EntityView.CEC = lookupSoilAnalysis.CEC;

            e.EntityView.P2O5SoilContent = lookupSoilAnalysis.P2O5SoilContent;

            e.EntityView.P2O5SoilContentUnitId = lookupSoilAnalysis.P2O5SoilContentUnitId;

            e.EntityView.P2O5AnalysisKindId = lookupSoilAnalysis.P2O5AnalysisKindId;

            e.EntityView.K2OSoilContent = lookupSoilAnalysis.K2OSoilContent;

            e.EntityView.K2OSoilContentUnitId = lookupSoilAnalysis.K2OSoilContentUnitId;

            e.EntityView.MgOSoilContent = lookupSoilAnalysis.MGOSoilContent;

            e.EntityView.MgOSoilContentUnitId = lookupSoilAnalysis.MGOSoilContentUnitId;

            // Sampling depth is scaled by 100, so 0.3 becomes 30; a missing depth stays null.
            e.EntityView.SamplingDepth = lookupSoilAnalysis.SamplingDepth.HasValue ? lookupSoilAnalysis.SamplingDepth * 100 : null;

            // The analysis date is copied as is, with no check against the plot's dates.
            e.EntityView.SoilAnalysisDate = lookupSoilAnalysis.Date;
        }
    }
}
