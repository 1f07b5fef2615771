using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Characteristic;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Location;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Parcel;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.CadastralPlot;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.Plot.Specification;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.UIEntityForm;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.Economic.Action;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.PV.Core.Mobility;
using Lanlavik.PV.Core.Parcels.Plot.Shared;
using Lanlavik.PV.Core.Parcels.Islet;
using Lanlavik.PV.Core.Characteristic.InputCharacteristic;
using Lanlavik.PV.Core.Location;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Characteristic;
using Lanlavik.PV.Core.Parcels.CadastralPlot;
using Lanlavik.PV.Core.Parcels.CadastralPlot.InputCadastralPlot;
using Lanlavik.PV.Core.Parcels.Plot.InputPlantedGrape;
using Lanlavik.PV.Core.Parcels.Plot.InputSpecification;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Common.Parcels.Plot.IntraPlot;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.Progiciel.Data.PostalAddress;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Rights;
using Lanlavik.ComponentModel;
using Lanlavik.Windows;
using Lanlavik.IC.Core;
using Lanlavik.IC.Core.Representation;
using System.Windows.Resources;

namespace Lanlavik.PV.Core.Parcels.Plot.InputPlot
{
	public class PlotView : EntityViewBase<Lanlavik.PV.Common.Parcels.Plot.Plot>, IMapObjectView, ITraceView, IActionSupportInfo, IEnvironmentPlotInfo
	{
		private DateTime _startDate;
		private DateTime _endDate;
		private short? _isStartDateLocked;
		private short? _isEndDateLocked;
		private bool _isItemSelected;
		private short? _isDatesToTest;
		private bool _isIconToolTipMouseOver;
		private string _surfaceFormat;

		public static readonly ViewValueProperty<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView, short> IsCurrentItemProperty;
		public static readonly ViewValueProperty<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView, short> IsCommonFieldsVisibleProperty;
		public static readonly ViewValueProperty<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView, bool> IsVisibleInMasterProperty;
		public static readonly ViewValueProperty<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView, bool?> HasFertiCeilingWarningProperty;
		public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.PV.Common.Parcels.Plot.Plot>.ViewValueProperty<PlotView, bool> NeedRefreshPlantedGrapesProperty;
		public static readonly ViewValueProperty<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView, bool> IsCancelableSelectedProperty;
		public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.PV.Common.Parcels.Plot.Plot>.ViewValueProperty<PlotView, Dictionary<Guid, RightType>> CharacteristicsRightTypeProperty;

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView> PlotViewInstance;
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView, Guid> IdProperty;
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView, Guid> MapObjectIdProperty;
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView, Guid> ObjectBusinessKindIdProperty;
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView, bool?> MapEditerProperty;
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityReferenceProperty<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView, Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView> PlotDescriptionProperty;
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityReferenceProperty<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView, Lanlavik.PV.Common.Parcels.Plot.PlotSurfaces, PlotSurfacesView> PlotSurfacesProperty;
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityReferenceProperty<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView, Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView> PlotCropProperty;
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityReferenceProperty<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView, Lanlavik.PV.Common.Parcels.Plot.PlotHistory, PlotHistoryView> PlotHistoryProperty;
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityListProperty<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView, Lanlavik.PV.Common.Action.Action, ActionView> ActionsProperty;
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityListProperty<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView, Lanlavik.PV.Common.Parcels.Plot.PlotCadastralPlot, PlotCadastralPlotView> PlotCadastralPlotsProperty;
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityReferenceProperty<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView, Lanlavik.PV.Common.Parcels.Plot.PlotPAC, PlotPACView> PlotPACProperty;
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityReferenceProperty<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView, Lanlavik.PV.Common.Parcels.Plot.PlotPER, PlotPERView> PlotPERProperty;
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityReferenceProperty<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView, Lanlavik.PV.Common.Parcels.Plot.PlotGeolocationPoint, PlotGeolocationPointView> GeolocationPointProperty;
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityListProperty<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView, Lanlavik.PV.Common.Parcels.Plot.PlantedGrape, PlantedGrapeView> PlantedGrapesProperty;
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityListProperty<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView, Lanlavik.PV.Common.Parcels.Plot.PlotSpecification, PlotSpecificationView> PlotSpecificationsProperty;
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityListProperty<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView, IntraPlotCategory, IntraPlotCategoryView> IntraPlotDataCategoriesProperty;
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityReferenceProperty<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView, Lanlavik.PV.Common.Parcels.Plot.PlotFertiData, PlotFertiDataView> PlotFertiDataProperty;
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityReferenceProperty<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView, Lanlavik.PV.Common.Parcels.Plot.ManureDeposit, ManureDepositView> ManureDepositProperty;
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityListProperty<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView, DataCharacteristic, DataCharacteristicView> DataCharacteristicsProperty;
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityReferenceProperty<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView, Lanlavik.PV.Common.Parcels.Plot.PlotMileos, PlotMileosView> PlotMileosProperty;
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityReferenceProperty<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView, Lanlavik.PV.Common.Parcels.Plot.CuadernoPlot, CuadernoPlotView> CuadernoPlotProperty;
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityReferenceProperty<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView, Lanlavik.PV.Common.Parcels.Plot.LastActionModification, LastActionModificationView> LastActionModificationProperty;
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityReferenceProperty<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView, Lanlavik.PV.Common.Parcels.Plot.TracabilityClose, TracabilityCloseView> TracabilityCloseProperty;
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityReferenceProperty<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView, Lanlavik.PV.Common.Parcels.Plot.CropCycle, CropCycleView> CropCycleProperty;
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityReferenceProperty<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView, Lanlavik.PV.Common.Parcels.Plot.TracabilityValidation, TracabilityValidationView> TracabilityValidationProperty;
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityReferenceProperty<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView, Lanlavik.PV.Common.Parcels.Plot.PlotPtAnalysis, PlotPtAnalysisView> PlotPtAnalysisProperty;
				
		[DependOn("PlotSpecifications[AnyItems].SpecificationId")]
		public string SpecificationNames
		{
			get
			{
				string specificationNames = string.Empty;
				
				if (PlotSpecifications != null && PlotSpecifications.Count > 0)
				{
					HashSet<Guid> specificationIds = new HashSet<Guid>(PlotSpecifications.Select(plotSpecification => plotSpecification.SpecificationId));
                    LookupSpecificationFilter lookupFilter = new LookupSpecificationFilter();
					lookupFilter.IdsToLoad = specificationIds;
					
					BusinessResult<IEnumerable<LookupSpecification>> result = Module.InstanceFor<LookupSpecificationDataProvider>().GetEntities(lookupFilter);
					
					if (result.IsSuccess)
						specificationNames = string.Join(";", result.Value.OrderBy(item => item.Name).Select(item => item.Name));
					else
						CheckBusinessResult(result);
				}

				return specificationNames;
			}
		}
		
		public LookupUnit PlotUnit
		{
			get;
			set;
		}

		[DependOn("PlotDescription.FarmId")]
		public Guid FarmGroupId
		{
			get
			{
				Guid farmGroupId = Guid.Empty;

				if (PlotDescription != null && PlotDescription.FarmId != Guid.Empty)
				{
					LookupFarm farm = null;
					if (Module != null)
					{
                        farm = Module.InstanceFor<LookupFarmDataProvider>().GetEntity(PlotDescription.FarmId);
					}
					
					if (farm != null)
						farmGroupId = farm.FarmGroupId;
					
				}

				return farmGroupId;
			}
		}
		
		[DependOn("PlotCrop.YieldUnitId")]
		[DependOn("PlotCrop.RealizedYieldUnitId")]
		public string HeaderActionsCosts
		{
			get
			{
				if (Module == null || PlotCrop == null || PlotUnit == null)
					return string.Empty;

				Guid unitId = Guid.Empty;
				if (PlotCrop.RealizedYieldUnitId.HasValue)
				{
					unitId = PlotCrop.RealizedYieldUnitId.Value;
				}
				else if (PlotCrop.YieldUnitId.HasValue)
				{
					unitId = PlotCrop.YieldUnitId.Value;
				}

				string yieldUnit;
				if ((GuidHelper.IsNullOrEmpty(unitId)))
				{
					yieldUnit = ApplicationResources.Instance.GetString("Core.Economic.Action.CostGraph.YieldAbbreviation");
				}
				else
				{
					LookupUnit surfaceUnit = Module.InstanceFor<LookupUnitDataProvider>().GetEntity(unitId);
					yieldUnit = surfaceUnit.Symbol;
				}
				InputPlotModule inputModule = Module as InputPlotModule;
				if (inputModule == null)
					return string.Empty;

				string costHeaderUnit = ActionCostHelper.ComputeUnit(inputModule.AmountKind, PlotUnit.Symbol, yieldUnit);
				return costHeaderUnit;
			}
		}
		
		[DependOn("Id")]
		[DependOn("PlotDescription.CorrectedRemains")]
		[DependOn("PlotFertiData.PlannedRemains")]
		[DependOn("PlotFertiData.NDoseBeforeIntake")]
		[DependOn("PlotFertiData.AppCoeffUse")]
		public decimal? CorrectedDoseBeforeIntake
		{
			get
			{
				if (PlotDescription == null || PlotFertiData == null)
					return null;
				decimal? correctedDoseBeforeIntake = PlotFertiData.NTheoricDoseBeforeIntake;
				decimal? theoricDoseBeforeIntake = correctedDoseBeforeIntake.HasValue ? PlotFertiData.NTheoricDoseBeforeIntake : PlotFertiData.NDoseBeforeIntake;
				return (decimal?)PlotRule.CalcCorrectedDoseBeforeIntake(theoricDoseBeforeIntake, PlotFertiData.PlannedRemains, PlotDescription.CorrectedRemains, PlotFertiData.AppCoeffUse);
			}
		}
		
		public static string DefaultResiduesLabel
		{
			get
			{
				return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.Residues");
			}
		}
		
		[DependOn("PlotCrop.CropId")]
		[DependOn("PlotCrop.AttachmentKind")]
		[DependOn("PlotCrop.BotanicalSpeciesId")]
		public string ResiduesLabel
		{
			get
			{
				if (PlotCrop != null)
				{
					if (PlotCrop.GetBotanicalSpeciesCode() is string aboCode && !string.IsNullOrEmpty(aboCode))
					{
						if (aboCode.Equals("ZMO"))
						{
							return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.VineCuttings");
						}
					}
				}
				return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.Residues");
			}
		}
		
		[DependOn("PlotDescription.CorrectedRemains")]
		[DependOn("PlotFertiData.PlannedRemains")]
		[DependOn("PlotFertiData.NDoseBeforeIntake")]
		[DependOn("PlotFertiData.NRealizedOrganicIntakeDose")]
		[DependOn("PlotFertiData.NRealizedMineralIntakeDose")]
		public decimal? PlotDoseAfterIntakeN
		{
			get
			{
				if (PlotDescription == null || PlotFertiData == null)
					return null;
				Common.Parcels.Plot.PlotFertiData fertiPlotFertiData = PlotFertiData.Entity;
				decimal? correctedRemains = PlotDescription.CorrectedRemains;
				return PlotRule.CalcPlotDoseAfterIntake(fertiPlotFertiData, correctedRemains);
			}
		}
		
		public bool IsLoadHistoryInvalidated
		{
			get
			{
				return _isLoadHistoryInvalidated;
			}
			set
			{
				_isLoadHistoryInvalidated = value;
			}
		}
		
		[DependOn("PlotDescription.PreviousPlotId")]
		public string PreviousCropLabel
		{
			get
			{
				LookupPlot plot = null;
				
				if (PlotDescription.PreviousPlotId.HasValue)
				{
					plot = Module.InstanceFor<LookupPlotDataProvider>().GetEntity(PlotDescription.PreviousPlotId.Value);
				}

				if (plot != null)
				{
					return plot.CropName;
				}

				return "";
			}
		}
		
		[DependOn("PlotCrop.PVPlotKind")]
		[DependOn("PlotCrop.CropId")]
		public string PathImage
		{
			get
			{
				if (!PlotCrop.CropId.HasValue)
				{
					switch (PlotCrop.PVPlotKind)
					{
						case PVPlotKinds.SecondaryPlot:
							return "IconeParcelleSecondaire";

						case PVPlotKinds.UndersownCropPlot:
							return "IconeParcellePrecedente";

						case PVPlotKinds.NextCrop:
							return "IconeParcelleSuivante";

						default:
							return "IconeParcellePrincipale";
					}
				}
				else
				{
					return Module.InstanceFor<ImageDataProvider>().KeyToImage(PlotDescription.ImageId).IdResource;
				}
			}
		}
		
		public Guid ImageId
		{
			get
			{
				return PlotDescription.ImageId;
			}
		}
		
		[DependOn("PlotDescription.Name")]
		[DependOn("PlotCrop.CropName")]
		[DependOn("PlotSurfaces.Surface")]
		[DependOn("PlotCrop.CropId")]
		public string TitleImage
		{
			get
			{
				string titleImage = PlotDescription.Name;
				if (PlotCrop.CropId.HasValue)
				{
					titleImage += " - " + PlotCrop.CropName;
				}
				titleImage += " - " + SurfaceAndUnit;
				return titleImage;
			}
		}
		
		[DependOn("PlotCrop.PVPlotKind")]
		public ImageSource PVPlotKindImage
		{
			get
			{
				if (Owner != null || (!IsAdding && !IsAdded))
				{
					if (PlotCrop != null)
					{
						switch (PlotCrop.PVPlotKind)
						{
							case PVPlotKinds.MainPlot:
								return (ImageSource)Lanlavik.Progiciel.Windows.Application.Current.FindResource("IconeParcellePrincipale");

							case PVPlotKinds.SecondaryPlot:
								return (ImageSource)Lanlavik.Progiciel.Windows.Application.Current.FindResource("IconeParcelleSecondaire");

							case PVPlotKinds.UndersownCropPlot:
								return (ImageSource)Lanlavik.Progiciel.Windows.Application.Current.FindResource("IconeParcellePrecedente");

							case PVPlotKinds.NextCrop:
								return (ImageSource)Lanlavik.Progiciel.Windows.Application.Current.FindResource("IconeParcelleSuivante");

							default:
								return (ImageSource)Lanlavik.Progiciel.Windows.Application.Current.FindResource("IconeAjoutParcelleSecondaire");
						}
					}
				}
				return (ImageSource)Lanlavik.Progiciel.Windows.Application.Current.FindResource("IconeAjoutParcelleSecondaire");
			}
		}
		
		[DependOn("PlotCrop.EstimatedSowingDate")]
		[DependOn("PlotCrop.SowingDate")]
		public DateTime StartDate
		{
			get
			{
				if (PlotCrop != null)
				{
					if (IsSowingDateValid)
					{
						_startDate = PlotCrop.SowingDate.Value;
					}
					else if (IsEstimatedSowingDateValid)
					{
						_startDate = PlotCrop.EstimatedSowingDate.Value;
					}
				}
				return _startDate;
			}
			set
			{
				if (!_startDate.IsEqualTo(value))
				{
					_startDate = value;

                    IsDatesToTest = 0;

                    if (PlotCrop != null)
					{
                        PlotCrop.BeginEdit();
						PlotCrop.SowingDate = value;
						PlotCrop.EstimatedSowingDate = value;
						IsDatesToTest = 1;
					}
				}
			}
		}

        private bool IsSowingDateValid
        {
            get
            {
                if (!PlotCrop.SowingDate.HasValue)
                    return false;

                if (PlotCrop.HarvestingDate.HasValue &&
                    !PlotCrop.SowingDate.IsLessThan(PlotCrop.HarvestingDate) &&
                    IsStartDateLocked != 1 && IsDatesToTest != 0 && PlotCrop.IsCropPerennial != 1)
                    return false;

                if (PlotCrop.DestructionDate.HasValue &&
                    !PlotCrop.SowingDate.IsLessThan(PlotCrop.DestructionDate, DateComparisonType.DateTime))
                    return IsStartDateLocked == 1;

                return true;
            }
        }

        private bool IsEstimatedSowingDateValid
        {
            get
            {
                if (PlotCrop.EstimatedSowingDate.HasValue)
                {
                    if (!PlotCrop.SowingDate.HasValue ||
                        (!PlotCrop.HarvestingDate.HasValue || PlotCrop.SowingDate.IsLessThan(PlotCrop.HarvestingDate)))
                    {
                        if (PlotCrop.SowingDate.HasValue && PlotCrop.DestructionDate.HasValue)
                        {
                            return PlotCrop.SowingDate.IsLessThan(PlotCrop.DestructionDate);
                        }
                        return true;
                    }
                }
                return false;
            }
        }

        [DependOn("PlotCrop.IsSowingDateLocked")]
		[DependOn("PlotCrop.CropId")]
		public short? IsStartDateLocked
		{
			get
			{
                if (PlotCrop != null)
                {
                    _isStartDateLocked = PlotCrop.IsSowingDateLocked;
                    
					if (PlotCrop != null)
					{
						if (PlotCrop.PVPlotKind == PVPlotKinds.UndersownCropPlot || PlotCrop.PVPlotKind == PVPlotKinds.NextCrop)
						{
							if (PlotCrop.CropId.IsNullOrEmpty())
							{
								_isStartDateLocked = 1;
							}
						}
					}

					if (PlotCrop != null && PlotCrop.AttachmentKind == AttachmentKind.PlantedGrape && FunctionManager.Instance.GetFunction("196").RightType == RightType.None)
					{
						_isStartDateLocked = 0;
					}
				}
				return _isStartDateLocked;
			}
			set
			{
				_isStartDateLocked = value;
			}
		}

		[DependOn("PlotCrop.HarvestingDate")]
		[DependOn("PlotCrop.EstimatedHarvestingDate")]
		[DependOn("PlotCrop.DestructionDate")]
		[DependOn("PlotCrop.EstimatedDestructionDate")]
		public DateTime EndDate
		{
			get
			{
                if (PlotCrop != null)
				{
					if (PlotCrop.PVPlotKind == PVPlotKinds.MainPlot || PlotCrop.PVPlotKind == PVPlotKinds.SecondaryPlot)
					{
						if (PlotCrop.IsCropPerennial == 0)
						{
							if (PlotCrop.HarvestingDate.HasValue && (!(PlotCrop.SowingDate.HasValue && !PlotCrop.SowingDate.IsLessThan(PlotCrop.HarvestingDate)) || IsEndDateLocked == 1))
							{
								_endDate = PlotCrop.HarvestingDate.Value;
							}
                            
							else if (PlotCrop.EstimatedHarvestingDate.HasValue && !(PlotCrop.SowingDate.HasValue && PlotCrop.HarvestingDate.HasValue && !PlotCrop.SowingDate.IsLessThan(PlotCrop.HarvestingDate)))
							{
								_endDate = PlotCrop.EstimatedHarvestingDate.Value;
							}

							return _endDate;
						}
					}
                    
					if (PlotCrop.DestructionDate.HasValue && (!(PlotCrop.SowingDate.HasValue && !PlotCrop.SowingDate.IsLessThan(PlotCrop.DestructionDate)) || IsEndDateLocked == 1))
					{
						_endDate = PlotCrop.DestructionDate.Value;
					}
                    
					else if (PlotCrop.EstimatedDestructionDate.HasValue && !(PlotCrop.SowingDate.HasValue && PlotCrop.DestructionDate.HasValue && !PlotCrop.SowingDate.IsLessThan(PlotCrop.DestructionDate)))
					{
						_endDate = PlotCrop.EstimatedDestructionDate.Value;
					}
				}
				return _endDate;
			}
			set
			{
				if (_endDate != new DateTime(value.Year, value.Month, value.Day))
				{
					_endDate = value;

					IsDatesToTest = 0;

					if (PlotCrop != null)
					{
						PlotCrop.BeginEdit();
                        if (PlotCrop != null)
						{
							if (PlotCrop.PVPlotKind == PVPlotKinds.MainPlot || PlotCrop.PVPlotKind == PVPlotKinds.SecondaryPlot)
							{
								if (PlotCrop.IsCropPerennial == 0)
								{
									PlotCrop.HarvestingDate = value;
									PlotCrop.EstimatedHarvestingDate = value;
								}
							}
						}
						if (PlotCrop.PVPlotKind == PVPlotKinds.UndersownCropPlot || PlotCrop.PVPlotKind == PVPlotKinds.NextCrop)
						{
							PlotCrop.DestructionDate = value;
							PlotCrop.EstimatedDestructionDate = value;
						}
						IsDatesToTest = 1;
					}
				}
			}
		}
		
		[DependOn("PlotCrop.IsHarvestingDateLocked")]
		[DependOn("PlotCrop.CropId")]
		public short? IsEndDateLocked
		{
			get
			{
                if (PlotCrop != null)
				{
					_isEndDateLocked = PlotCrop.IsHarvestingDateLocked;

                    if (PlotCrop != null)
					{
						if (PlotCrop.PVPlotKind == PVPlotKinds.UndersownCropPlot || PlotCrop.PVPlotKind == PVPlotKinds.NextCrop)
						{
							if (PlotCrop.CropId.IsNullOrEmpty())
							{
								_isEndDateLocked = 1;
							}
						}
					}
				}
				return _isEndDateLocked;
			}
			set
			{
				_isEndDateLocked = value;
			}
		}
		
		[DependOn("PlotCrop.CropName")]
		public string ItemLabel
		{
			get
			{
				string res = string.Empty;
				
				if (IsAlive == true && PlotCrop != null)
				{
					if (PlotCrop.CropId.HasValue && PlotCrop.CropId != Guid.Empty)
					{
						res = PlotCrop.CropName;
                    }
					else
					{
						res = PlotRule.GetLongPVPlotKindLabel(PlotCrop.PVPlotKind);
					}
				}

				return res;
			}
		}
		
		public short IsCurrentItem
		{
			get
			{
				return GetValue(IsCurrentItemProperty);
			}
			set
			{
				SetValue(IsCurrentItemProperty, value);
			}
		}
		
		[DependOn("IsCurrentItem")]
		public bool IsItemSelected
		{
			get
			{
				_isItemSelected = this.IsCurrentItem == 1;
				return _isItemSelected;
			}
			set
			{
				_isItemSelected = value;
			}
		}
		
		[DependOn("PlotCrop.CropId")]
		public Aspect Aspect
		{
			get
			{
				return LoadAspectFromCropId(PlotCrop.CropId);
			}
		}
		
		[DependOn("PlotHistory.PreviousCropId")]
		public Aspect PreviousCropAspect
		{
			get
			{
				return LoadAspectFromCropId(PlotHistory.PreviousCropId);
			}
		}
		
		[DependOn("PlotHistory.PenultimateCropId")]
		public Aspect PenultimateCropAspect
		{
			get
			{
				return LoadAspectFromCropId(PlotHistory.PenultimateCropId);
			}
		}
		
		[DependOn("PlotHistory.PrePenultimateCropId")]
		public Aspect PrePenultimateCropAspect
		{
			get
			{
				return LoadAspectFromCropId(PlotHistory.PrePenultimateCropId);
			}
		}
		
		[DependOn("PlotHistory.N4CropId")]
		public Aspect N4CropAspect
		{
			get
			{
				return LoadAspectFromCropId(PlotHistory.N4CropId);
			}
		}
		
		[DependOn("PlotHistory.N5CropId")]
		public Aspect N5CropAspect
		{
			get
			{
				return LoadAspectFromCropId(PlotHistory.N5CropId);
			}
		}
		
		[DependOn("PlotHistory.N6CropId")]
		public Aspect N6CropAspect
		{
			get
			{
				return LoadAspectFromCropId(PlotHistory.N6CropId);
			}
		}
		
		[DependOn("PlotHistory.N7CropId")]
		public Aspect N7CropAspect
		{
			get
			{
				return LoadAspectFromCropId(PlotHistory.N7CropId);
			}
		}
		
		[DependOn("PlotHistory.N8CropId")]
		public Aspect N8CropAspect
		{
			get
			{
				return LoadAspectFromCropId(PlotHistory.N8CropId);
			}
		}

		[DependOn("PlotCrop.PVPlotKind")]
		public FontStyle LabelStyle
		{
			get
			{
				if (PlotCrop.PVPlotKind == PVPlotKinds.MainPlot)
					return FontStyles.Normal;

				return FontStyles.Italic;
			}
		}
		
		public short? IsDatesToTest
		{
			get
			{
				if (!_isDatesToTest.HasValue)
                    _isDatesToTest = 1;

				return _isDatesToTest;
			}
			set
			{
				_isDatesToTest = value;
			}
		}
		
		[DependOn("PlotCrop.CropId")]
		public short IsEmpty
		{
			get
			{
                if (!PlotCrop.CropId.IsNullOrEmpty())
				{
					return 0;
				}
				return 1;
			}
		}
		
		public static LineStyle? CustomizedLineStyle
		{
			get
			{
				return null;
			}
		}
		
		public static bool IsToolTipCustomized
		{
			get
			{
				return false;
			}
		}
		
		public static ToolTip CustomizedToolTip
		{
			get
			{
				return null;
			}
		}
		
		public static RightType ToolTipIconRightType
		{
			get
			{
				return RightType.None;
			}
		}
		
		public static bool IsPlanned
		{
			get
			{
				return false;
			}
		}
		
		public bool IsIconToolTipMouseOver
		{
			get
			{
				return _isIconToolTipMouseOver;
			}
			set
			{
				_isIconToolTipMouseOver = value;
			}
		}
		
		[DependOn("PlotSurfaces.Surface")]
		public string SurfaceAndUnit
		{
			get
			{
				if (PlotUnit != null)
				{
					return string.Format(CultureInfo.CurrentCulture, "{0:" + SurfaceFormat + "}", PlotSurfaces.Surface) + " " + PlotUnit.Symbol;
				}
				return string.Format(CultureInfo.CurrentCulture, "{0:" + SurfaceFormat + "}", PlotSurfaces.Surface);
			}
		}
		
		public string SurfaceFormat
		{
			get
			{
				if (_surfaceFormat == null)
				{
					if (UnitSettings != null)
					{
						_surfaceFormat = ParcelRule.SurfaceFormat(UnitSettings, PlotKindSurfaceUnitType.Plot);
					}
					else
					{
						_surfaceFormat = string.Empty;
					}
				}
				
				return _surfaceFormat;
			}
		}

		private static UnitSettings UnitSettings
		{
            get
            {
                return SettingsManager.GetSettings<UnitSettings>();
            }
		}
		
		[DependOn("PlotCrop.PVPlotKind")]
		public RightType SurfaceOverrideRightType
		{
			get
			{
				if (PlotCrop != null)
				{
                    if (PlotCrop.PVPlotKind == PVPlotKinds.MainPlot || PlotCrop.PVPlotKind == PVPlotKinds.SecondaryPlot || PlotCrop.PVPlotKind == PVPlotKinds.Trace)
                    {
                        return RightType.Modification;
                    }
				}
				
				return RightType.Consultation;
			}
		}
		
		[DependOn("PlotCrop.PVPlotKind")]
		public RightType PACNumberRightType
		{
			get
			{
				if (PlotCrop?.PVPlotKind == PVPlotKinds.MainPlot)
				{
					return RightType.Modification;
				}
				return RightType.Consultation;
			}
		}
		
		public static PlotSettings PlotSettings
		{
			get
			{
                return SettingsManager.GetSettings<PlotSettings>();
            }
		}
		
		[DependOn("PlotCrop.PVPlotKind")]
		public RightType AvailableForMainCropRightType
		{
			get
			{
				if (PlotCrop == null || PlotCrop.PVPlotKind != PVPlotKinds.MainPlot)
				{
					return RightType.None;
				}
				else
				{
					return RightType.Modification;
				}
			}
		}
		
		[DependOn("Id")]
		[DependOn("PlotCrop.PVPlotKind")]
		[DependOn("PlotFertiData.FertiPlotCropId")]
		[DependOn("PlotDescription.PlotNResult.MainFormulaCode")]
		public RightType RemainsDatasRightType
		{
			get
			{
                return PlotRule.GetRemainsDataRightType(PlotCrop == null ? PVPlotKinds.None : PlotCrop.PVPlotKind, PlotFertiData?.FertiPlotCropId, PlotDescription.PlotNResult?.MainFormulaCode);
			}
		}

		[DependOn("Id")]
		[DependOn("PlotCrop.PVPlotKind")]
		[DependOn("RemainsDatasRightType")]
		[DependOn("PlotDescription.PlotNResult.MainFormulaCode")]
		public RightType RemainsAnalysisDateRightType
		{
			get
			{
                PVPlotKinds pvPlotKind = PlotCrop == null ? PVPlotKinds.None : PlotCrop.PVPlotKind;
				if (PlotRule.IsRemainsAnalysisDateAvailable(RemainsDatasRightType, pvPlotKind,PlotDescription.PlotNResult?.MainFormulaCode))
				{
					return RightType.Modification;
				}
				return RightType.None;
			}
		}
		
		[DependOn("RemainsDatasRightType")]
		[DependOn("Id")]
		[DependOn("PlotCrop.CropId")]
		[DependOn("PlotFertiData.FertiPlotCropId")]
		[DependOn("PlotDescription.PlotNResult.MainFormulaCode")]
		public RightType CorrectedDoseBeforeIntakeRightType
		{
			get
			{
				if (this.RemainsDatasRightType == RightType.None || PlotCrop == null || PlotFertiData == null)
					return RightType.None;
				return PlotRule.GetDoseBeforeIntakeRightType(this.UpdatingEntity);
			}
		}
		
		[DependOn("Id")]
		[DependOn("PlotCrop.CropId")]
		[DependOn("PlotFertiData.FertiPlotCropId")]
		[DependOn("PlotDescription.PlotNResult.MainFormulaCode")]
		public RightType FertiNDoseBeforeIntakeRightType
		{
			get
			{
				if (PlotCrop == null || PlotFertiData == null)
					return RightType.None;
				return PlotRule.GetDoseBeforeIntakeRightType(this.UpdatingEntity);
			}
		}
				
		[DependOn("PlotCrop.PVPlotKind")]
		public RightType IsSensitiveAreaRightType
		{
			get
			{
				if (this.PlotCrop != null)
				{
                    
					if (this.PlotCrop.PVPlotKind == PVPlotKinds.MainPlot)
						return RightType.Modification;
                    
					else if (this.PlotCrop.PVPlotKind == PVPlotKinds.UndersownCropPlot || this.PlotCrop.PVPlotKind == PVPlotKinds.SecondaryPlot)
						return RightType.Consultation;

					return RightType.None;
				}
				
				return RightType.None;
			}
		}
		
		[DependOn("PlotCrop.PVPlotKind")]
		public RightType AvailableForMainAndSecondaryCropRightType
		{
			get
			{
				if (PlotCrop == null || (PlotCrop.PVPlotKind != PVPlotKinds.MainPlot && PlotCrop.PVPlotKind != PVPlotKinds.SecondaryPlot))
				{
					return RightType.None;
				}
				else
				{
					return RightType.Modification;
				}
			}
		}

        [DependOn("PlotCrop.PVPlotKind")]
        public RightType AvailableForMainCSAndCIPCropRightType
        {
            get
            {
                if (PlotCrop == null || (PlotCrop.PVPlotKind != PVPlotKinds.MainPlot && PlotCrop.PVPlotKind != PVPlotKinds.SecondaryPlot && PlotCrop.PVPlotKind != PVPlotKinds.UndersownCropPlot))
                {
                    return RightType.None;
                }
                else
                {
                    return RightType.Modification;
                }
            }
        }

        public short IsCommonFieldsVisible
		{
			get
			{
				return GetValue(IsCommonFieldsVisibleProperty);
			}
			set
			{
				SetValue(IsCommonFieldsVisibleProperty, value);
			}
		}
		
		public bool IsVisibleInMaster
		{
			get
			{
				return GetValue(IsVisibleInMasterProperty);
			}
			set
			{
				SetValue(IsVisibleInMasterProperty, value);
			}
		}
		
		public ToolTip AddSecondaryCropToolTip
		{
			get
			{
				ToolTip toolTip = new ToolTip();
				
				if (this.PlotCrop == null)
				{
					toolTip.Content = ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.AddSecondaryCrop");
					return toolTip;
				}

				return null;
			}
		}
		
		[DependOn("PlotCrop.CropId")]
		[DependOn("PlotCrop.PVPlotKind")]
		public RightType ObjectiveYieldOverrideRightType
		{
			get
			{
				if (this.PlotCrop != null && (this.PlotCrop.PVPlotKind == PVPlotKinds.MainPlot || this.PlotCrop.PVPlotKind == PVPlotKinds.SecondaryPlot))
				{
					if (this.PlotCrop != null && !this.PlotCrop.CropId.IsNullOrEmpty())
					{
						return RightType.Modification;
					}
					else
						return RightType.Consultation;
				}

				return RightType.None;
			}
		}
		
		[DependOn("PlotCrop.CropId")]
		[DependOn("PlotCrop.PVPlotKind")]
		[DependOn("PlotCrop.IsRealizedYieldLocked")]
		public RightType RealizedYieldOverrideRightType
		{
			get
			{
				if (this.PlotCrop != null && (this.PlotCrop.PVPlotKind == PVPlotKinds.MainPlot || this.PlotCrop.PVPlotKind == PVPlotKinds.SecondaryPlot))
				{
					if (this.PlotCrop != null && !this.PlotCrop.CropId.IsNullOrEmpty() && PlotCrop.IsRealizedYieldLocked == 0)
					{
						return RightType.Modification;
					}
					else
						return RightType.Consultation;
				}

				return RightType.None;
			}
		}
		
		[DependOn("PlotCrop.PVPlotKind")]
		public RightType ManureDepositRightType
		{
			get
			{
				RightType manureDepositRightType = RightType.None;
				
				if (PlotCrop?.PVPlotKind == PVPlotKinds.MainPlot)
				{
					if (FunctionManagerClientHelper.GetSolutionCountryCode() == "FR")
					{
						manureDepositRightType = RightType.Modification;
					}
				}
				return manureDepositRightType;
			}
		}
		
		[DependOn("PlotCrop.PVPlotKind")]
		public RightType TracabilityValidationRightType
		{
			get
			{
				RightType rightType = RightType.None;
				if(!FunctionManager.Instance.GetFunction("10585").RightType.Equals(RightType.None))
				{
					if (FunctionManagerClientHelper.IsInternalOrganisme(FunctionManager.Instance)&& ((PlotCrop?.PVPlotKind == PVPlotKinds.MainPlot) || (PlotCrop?.PVPlotKind == PVPlotKinds.SecondaryPlot)))
					{					
						if(OrganismMobilityModeManager.CurrentMode.Equals(OrganismMobilityMode.TransitionOn) || OrganismMobilityModeManager.CurrentMode.Equals(OrganismMobilityMode.TransitionOff))
						{
							if (FunctionManagerClientHelper.IsRightTypeConsultation(FunctionManager.Instance, "10585"))
							{
								rightType = RightType.Consultation;
							}
							else
							{
								rightType =  RightType.Modification;
							}					
						}	
					}
				}
				
				return rightType;
			}
		}

        [DependOn("PlotCrop.CropId")]
        public RightType VarietyOverrideRightType
        {
            get
            {
                if (this.PlotCrop != null && !this.PlotCrop.CropId.IsNullOrEmpty())
                {
                    return RightType.Modification;
                }
                else
                    return RightType.Consultation;
            }
        }
		
		[DependOn("PlotCrop.CropId")]
		[DependOn("PlotCrop.PVPlotKind")]
		[DependOn("PlotCrop.AttachmentKind")]
		public RightType DestinationRightType
		{
			get
			{
                if (PlotCrop != null && PlotCrop.AttachmentKind == AttachmentKind.PlantedGrape)
                {
                    return RightType.None;
                }

				if (this.PlotCrop != null && !this.PlotCrop.CropId.IsNullOrEmpty())
				{
					if (this.PlotCrop.PVPlotKind == PVPlotKinds.MainPlot || this.PlotCrop.PVPlotKind == PVPlotKinds.SecondaryPlot)
					{
						return RightType.Modification;
					}
				}

				return RightType.Consultation;
			}
		}
		
		[DependOn("PlotCrop.AttachmentKind")]
		public RightType AddSecondaryPlotRightType
		{
			get
			{
                if (Module == null)
                    return RightType.None;

                var settings = ((Module as InputPlotModule).PlotSettings);

                if (!FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "4")
                    || settings.IsSecondaryCropsManaged == 0
                    || PlotCrop != null && PlotCrop.AttachmentKind == AttachmentKind.PlantedGrape)
                {
                    return RightType.None;
                }
                    
				return RightType.Modification;
			}
		}
		
		[DependOn("PlotCrop.CropId")]
		[DependOn("PlotCrop.IsSowingDateLocked")]
		public RightType SowingDateOverrideRightType
		{
			get
			{
				if (PlotCrop != null && PlotCrop.AttachmentKind == AttachmentKind.PlantedGrape && FunctionManager.Instance.GetFunction("196").RightType == RightType.None)
				{
					return RightType.Modification;
				}
				
				if (PlotCrop != null)
				{
					short? isSowingDateLocked = PlotCrop.IsSowingDateLocked;
					
					if(isSowingDateLocked == 1 || PlotCrop.AttachmentKind == AttachmentKind.PlantedGrape)
                        return RightType.Consultation;
				}
				return RightType.Modification;
			}
		}
		
		[DependOn("PlotCrop.PVPlotKind")]
		[DependOn("PlotCrop.IsHarvestingDateLocked")]
		public RightType HarvestingDateOverrideRightType
		{
			get
			{
				if (PlotCrop != null)
				{
					if (PlotCrop.IsHarvestingDateLocked == 0)
					{
						if (PlotCrop.PVPlotKind == PVPlotKinds.MainPlot || PlotCrop.PVPlotKind == PVPlotKinds.SecondaryPlot)
						{
							return RightType.Modification;
						}
					}
				}
				return RightType.Consultation;
			}
		}
		
		[DependOn("PlotCrop.CropId")]
		[DependOn("PlotCrop.AttachmentKind")]
		public RightType MasterDestructionDateOverrideRightType
		{
			get
			{
				if (PlotCrop != null)
				{
					if (PlotCrop.PVPlotKind == PVPlotKinds.UndersownCropPlot || PlotCrop.PVPlotKind == PVPlotKinds.NextCrop || PlotCrop.IsCropPerennial == 1)
					{
						if (PlotCrop.AttachmentKind != AttachmentKind.PlantedGrape)
						{
							return RightType.Modification;
						}
					}
				}
				
				return RightType.Consultation;
			}
		}
		
		[DependOn("PlotCrop.CropId")]
		[DependOn("PlotCrop.AttachmentKind")]
		public RightType DetailDestructionDateOverrideRightType
		{
			get
			{
				if (PlotCrop != null)
				{
					if (PlotCrop.PVPlotKind == PVPlotKinds.UndersownCropPlot || PlotCrop.PVPlotKind == PVPlotKinds.NextCrop || PlotCrop.IsCropPerennial == 1)
					{
						if (PlotCrop.AttachmentKind != AttachmentKind.PlantedGrape)
						{
							return RightType.Modification;
						}
					}
				}
				return RightType.None;
			}
		}
		
		[DependOn("PlotCrop.CropId")]
		[DependOn("PlotCrop.AttachmentKind")]
		public RightType DetailRegrowthOverrideRightType
		{
			get
			{
				if (PlotCrop != null)
				{
					if (PlotCrop.AttachmentKind == AttachmentKind.Orchard)
					{
						return RightType.Consultation;
					}
					
					if (DetailDestructionDateOverrideRightType == RightType.None)
					{
						return RightType.Modification;
					}
				}
				return RightType.None;
			}
		}
		
		[DependOn("PlotCrop.CropId")]
		[DependOn("PlotCrop.AttachmentKind")]
		public RightType RegrowthRightType
		{
			get
			{
				if (PlotCrop != null)
				{
					if (PlotCrop.AttachmentKind == AttachmentKind.Orchard)
					{
						return RightType.Consultation;
					}
					
					if (DetailDestructionDateOverrideRightType == RightType.None && PlotCrop.AttachmentKind != AttachmentKind.PlantedGrape)
					{
						return RightType.Modification;
					}
				}
				return RightType.None;
			}
		}
		
		[DependOn("PlotCrop.PVPlotKind")]
		[DependOn("PlotCrop.AttachmentKind")]
		public RightType MainAndSecondaryCropPlotsOverrideRightType
		{
			get
			{
				if (PlotCrop != null)
				{
					if (PlotCrop.PVPlotKind == PVPlotKinds.MainPlot || PlotCrop.PVPlotKind == PVPlotKinds.SecondaryPlot)
					{
						if (PlotCrop.AttachmentKind != AttachmentKind.PlantedGrape)
						{
							return RightType.Modification;
						}
					}
				}

				return RightType.Consultation;
			}
		}

        [DependOn("PlotCrop.PVPlotKind")]
        public RightType MainAndSecondaryPlotsPEROverrideRightType
        {
            get
            {
                if (PlotCrop != null)
                {
                    if (PlotCrop.PVPlotKind == PVPlotKinds.MainPlot || PlotCrop.PVPlotKind == PVPlotKinds.SecondaryPlot || PlotCrop.PVPlotKind == PVPlotKinds.UndersownCropPlot)
                    {
                        return RightType.Modification;
                    }
                }

                return RightType.Consultation;
            }
        }

        [DependOn("PlotDescription.FarmId")]
		[DependOn("PlotCrop.PVPlotKind")]
		public RightType IsletAndAnalysisOverrideRightType
		{
			get
			{
				if ((PlotDescription != null && !PlotDescription.FarmId.IsNullOrEmpty()))
				{
					if (PlotCrop.PVPlotKind == PVPlotKinds.MainPlot || PlotCrop.PVPlotKind == PVPlotKinds.Trace)
					{
						return RightType.Modification;
					}
				}

				return RightType.Consultation;
			}
		}

		[DependOn("PlotDescription.FarmId")]
		[DependOn("PlotCrop.PVPlotKind")]
		public RightType MasterIsletAndAnalysisOverrideRightType
		{
			get
			{
				if ((PlotDescription != null && PlotCrop != null)
                && !PlotDescription.FarmId.IsNullOrEmpty() && PlotCrop.PVPlotKind == PVPlotKinds.MainPlot)
				{
					return RightType.Modification;
				}
				else if (IsCommonFieldsVisible == 1)
                {
					return RightType.Consultation;
				}
                return RightType.None;
			}
		}
		
		[DependOn("PlotCrop.PVPlotKind")]
		public RightType UndersownCropPlotsOverrideRightType
		{
			get
			{
				if (PlotCrop != null)
				{
					if (PlotCrop.PVPlotKind == PVPlotKinds.UndersownCropPlot || PlotCrop.PVPlotKind == PVPlotKinds.NextCrop)
					{
						return RightType.Modification;
					}
				}
				return RightType.Consultation;
			}
		}
		
		[DependOn("PlotCrop.PVPlotKind")]
		public RightType MainCropPlotsOverrideRightType
		{
			get
			{
				if (PlotCrop != null)
				{
					if (PlotCrop.PVPlotKind == PVPlotKinds.MainPlot || PlotCrop.PVPlotKind == PVPlotKinds.Trace)
					{
						return RightType.Modification;
					}
				}
				return RightType.Consultation;
			}
		}
		
		[DependOn("PlotCrop.PVPlotKind")]
		[DependOn("IsCommonFieldsVisible")]
		public RightType MasterMainCropPlotsOverrideRightType
		{
			get
			{
                if (PlotCrop != null && PlotCrop.PVPlotKind == PVPlotKinds.MainPlot)
				{
					return RightType.Modification;
				}
                else if (IsCommonFieldsVisible == 1)
                {
                    return RightType.Consultation;
                }
                return RightType.None;
            }
		}
		
		[DependOn("PlotCrop.PVPlotKind")]
		[DependOn("PlotCrop.CropId")]
		public RightType LookupPVPlotKindOverrideRightType
		{
			get
			{
				if (PlotCrop != null && PlotCrop.PVPlotKind == PVPlotKinds.SecondaryPlot && !PlotCrop.CropId.IsNullOrEmpty())
				{
					return RightType.Modification;
				}

				return RightType.Consultation;
			}
		}
		
		[DependOn("PlotCrop.PVPlotKind")]
		public RightType CodeRightType
		{
			get
			{
				if (PlotCrop != null)
				{
					if (PlotCrop.PVPlotKind == PVPlotKinds.MainPlot || PlotCrop.PVPlotKind == PVPlotKinds.SecondaryPlot || PlotCrop.PVPlotKind == PVPlotKinds.Trace)
					{
						return RightType.Modification;
					}
				}
				return RightType.Consultation;
			}
		}
		
		[DependOn("PlotCrop.PVPlotKind")]
		public RightType PACRightType
		{
			get
			{
                if (PlotCrop.PVPlotKind == PVPlotKinds.MainPlot && FunctionManager.Instance.GetFunction("138").RightType == RightType.Modification)
                {
					return RightType.Modification;
				}

				return RightType.None;
			}
		}
		
		[DependOn("IsTrace")]
		public RightType SoilTabItemRightType
		{
			get
			{
				if (IsTrace)
				{
					return RightType.None;
				}

				return RightType.Modification;
			}
		}
		
		[DependOn("PlotCrop.PVPlotKind")]
		public RightType CropTabItemRightType
		{
			get
			{
				if (IsTrace)
				{
					return RightType.None;
				}

				return RightType.Modification;
			}
		}
		
		[DependOn("PlotCrop.AttachmentKind")]
		public RightType PlantedGrapeTabItemRightType
		{
			get
			{
				if (FunctionManager.Instance.GetFunction("196").RightType == RightType.None
                    || PlotCrop.AttachmentKind != AttachmentKind.PlantedGrape)
				{
					return RightType.None;
				}

				return RightType.Modification;
			}
		}
		
		[DependOn("PlotCrop.PVPlotKind")]
		public RightType HistoryTabItemRightType
		{
			get
			{
				if (IsTrace)
				{
					return RightType.None;
				}

				return RightType.Modification;
			}
		}
		
		[DependOn("PlotCrop.PVPlotKind")]
		public RightType EnvironmentTabItemRightType
		{
			get
			{
				if (IsTrace || (PlotSettings.IsSPEManaged == 0  && ((PlotSettings.IsZNTManaged == 0) || FunctionManager.Instance.GetFunction("95").RightType == RightType.None)&&
						FunctionManager.Instance.GetFunction("223").RightType == RightType.None))
				{
					return RightType.None;
				}

				return RightType.Modification;
			}
		}
		
		[DependOn("PlotCrop.PVPlotKind")]
		public Visibility CadastralPlotTabItemVisibility
		{
			get
			{
				if ((IsTrace))
				{
					return Visibility.Collapsed;
				}
				return Visibility.Visible;
			}
		}
		
		[DependOn("PlotCrop.PVPlotKind")]
		public RightType ActionTabItemRightType
		{
			get
			{
				if (IsTrace)
				{
					return RightType.None;
				}

                if (FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "99"))
				{
					return RightType.None;
				}

				return RightType.Modification;
			}
		}
		
		[DependOn("PlotCrop.PVPlotKind")]
		public RightType PERTabItemRightType
		{
			get
			{
				if (IsTrace)
				{
					return RightType.None;
				}

				Lanlavik.Rights.Function function = FunctionManager.Instance.GetFunction("275");
				if (function == null || function.RightType == RightType.None)
				{
					return RightType.None;
				}

				if (PlotCrop != null)
				{
					if (PlotCrop.PVPlotKind == PVPlotKinds.MainPlot || PlotCrop.PVPlotKind == PVPlotKinds.SecondaryPlot || PlotCrop.PVPlotKind == PVPlotKinds.UndersownCropPlot)
					{
						return RightType.Modification;
					}
				}

				return RightType.Consultation;
			}
		}
		
		[DependOn("PlotPAC.PACCropId")]
		[DependOn("PlotDescription.IsletId")]
		public RightType PPConversionRightType
		{
			get
			{
                return PPConversionRightTypeCalculator.CalculateRightTypeForPlotView(new PlotViewDataProvider(Module.InstanceFor<LookupIsletDataProvider>(), Module.InstanceFor<LocationDataProvider>(), this));
			}
		}
		
		[DependOn("PlotPAC.PACCropId")]
		[DependOn("PlotDescription.IsletId")]
		public RightType PPPlowingRightType
		{
			get
			{
                return PPPlowingRightTypeCalculator.CalculateRightTypeForPlotView(new PlotViewDataProvider(Module.InstanceFor<LookupIsletDataProvider>(), Module.InstanceFor<LocationDataProvider>(), this));
			}
		}
		
		[DependOn("PlotPAC.PACCropId")]
		[DependOn("PlotDescription.IsletId")]
		public RightType MeadowConversionRightType
		{
			get
			{
				if ((PlotPAC != null && (PlotPAC.PloughingPeriodRightType != RightType.None))
                || (PPConversionRightType != RightType.None || PPPlowingRightType != RightType.None))
				{
					return RightType.Modification;
				}
				return RightType.None;
			}
		}
		
		[DependOn("PlotPAC.PACCropId")]
		[DependOn("PlotDescription.IsletId")]
		[DependOn("PlotPAC.PPConversion")]
		public RightType MandatoryReimplantationRightType
		{
			get
			{
                return MandatoryReimplantationRightTypeCalculator.CalculateRightTypeForPlotView(new PlotViewDataProvider(Module.InstanceFor<LookupIsletDataProvider>(), Module.InstanceFor<LocationDataProvider>(), this));
			}
		}
		
		[DependOn("PlotCrop.CropId")]
		[DependOn("PlotCrop.PVPlotKind")]
		public RightType ResiduesRightType
		{
			get
			{
                if (this.PlotCrop != null)
				{
					if (this.PlotCrop.PVPlotKind == PVPlotKinds.MainPlot || this.PlotCrop.PVPlotKind == PVPlotKinds.SecondaryPlot)
					{
						if (this.PlotCrop != null && !this.PlotCrop.CropId.IsNullOrEmpty())
						{
							return RightType.Modification;
						}
						else
							return RightType.Consultation;
					}
				}

				return RightType.None;
			}
		}
		
		public void ResetPPConversion()
		{
            if (!PlotPAC.IsEditing)
            {
                PlotPAC.BeginEdit();
            }
            PlotPAC.PPConversion = false;
		}
		
		public void ResetPPPlowing()
		{
            if (!PlotPAC.IsEditing)
            {
                PlotPAC.BeginEdit();
            }
            PlotPAC.PPPlowing = false;
		}
		
		public void ResetMandatoryReimplantation()
		{
            if (!PlotPAC.IsEditing)
            {
                PlotPAC.BeginEdit();
            }
            PlotPAC.MandatoryReimplantation = false;
		}
		
		public void GeneratePlotPACNumber(Guid isletId, List<int?> otherPacNumbers)
		{
			if (PlotPAC == null)
            {
				return;
            }

			BusinessResult<int> result = ServiceModel.ServiceProviderHelper<IInputPlotService>.Instance.GetNextPACNumber(isletId, PlotDescription.FarmId, Id, otherPacNumbers);
			CheckBusinessResult(result);

			if (result.IsSuccess)
			{
				if (!PlotPAC.IsEditing)
				{
					PlotPAC.BeginEdit();
				}
                PlotPAC.PACNumber = result.Value;
			}
		}
		
		[DependOn("PlotCrop.PVPlotKind")]
		[DependOn("PlotDescription.OADPhytoKindIds")]
		[DependOn("PlotCrop.CropId")]
		public RightType MileosTabItemRightType
		{
			get
			{
				if (FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "304"))
				{
					return RightType.None;
				}

				if (!PlotSettings.OADPhytoKinds.Contains(OADPhytoKind.PhytoTreatmentNumber) && !OADPhytoRule.IsAMPWithOADMileosRight(FunctionManagerClientHelper.IsExternalOrganisme(FunctionManager.Instance), InputPlotSettingsModule.HasOADMileosRightType))
				{
					return RightType.None;
				}

				if (IsOADMileosEnabled())
				{
					return RightType.Modification;
				}

				return RightType.None;
			}
		}
		
		public static RightType CoordinatesRightType
		{
			get
			{
				return RightType.Modification;
			}
		}
		
		[DependOn("IsTrace")]
		public RightType OADFertilizingMasterRightType
		{
			get
			{
				if (!IsTrace && PlotCrop != null)
				{
					if (PlotCrop.PVPlotKind == PVPlotKinds.MainPlot || PlotCrop.PVPlotKind == PVPlotKinds.SecondaryPlot)
					{
						return RightType.Modification;
					}
				}
				return RightType.Consultation;
			}
		}
		
		public static RightType NRealizedIntakeDoseRightType
		{
			get
			{
                return RightType.Consultation;
			}
		}
		
		[DependOn("PlotDescription.OrganicAgricultureConductId")]
		public RightType IsOrganicMarketManagedRightType
		{
			get
			{
				if (PlotDescription.OrganicAgricultureConductId.HasValue)
				{
					return RightType.Modification;
				}
				return RightType.Consultation;
			}
		}
		
		[DependOn("PlotCrop.PVPlotKind")]
		public RightType OrganicAgricultureConductRightType
		{
			get
			{
				if (!PlotRule.IsOrganicAgricultureConductManagedCountry(FunctionManagerClientHelper.GetSolutionCountryCode()))
				{
					return RightType.None;
				}
				if (PlotCrop == null)
				{
					return RightType.None;
				}
				if (PlotCrop.PVPlotKind == PVPlotKinds.MainPlot)
				{
					return RightType.Modification;
				}
				if (PlotCrop.PVPlotKind == PVPlotKinds.SecondaryPlot)
				{
					return RightType.Consultation;
				}
                return RightType.None;
            }
		}
		
		public RightType CutPlotOverrideRightType
		{
			get;
			set;
		}
				
		[DependOn("Actions.Count")]
		[DependOn("Actions[AnyItems].ActionDescription.Duration")]
		public int TotalActionsDuration
		{
			get
			{
				int totalDuration = 0;
				if (Actions != null && Actions.Count > 0)
				{
					totalDuration = Actions.Select(action => action.PlotInActionDuration).Sum();
				}
				return totalDuration;
			}
		}
		
		public bool IsActionsNeedRefresh
		{
			get;
			set;
		}
				
		public string ActionSurfaceHeader
		{
			get
			{
				return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.SurfaceWithUnitAbbreviation", PlotSurfaces.SurfaceUnitSymbol);
			}
		}
		
		public string ActionDosesHeader
		{
			get
			{
				return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.DoseWithUnit", PlotSurfaces.SurfaceUnitSymbol);
			}
		}
		
		public bool? HasFertiCeilingWarning
		{
			get
			{
				return GetValue(HasFertiCeilingWarningProperty);
			}
			set
			{
				SetValue(HasFertiCeilingWarningProperty, value);
			}
		}
		
		[DependOn("HasFertiCeilingWarning")]
		public ImageSource FertiCeilingButtonIcon
		{
			get
			{
                if (HasFertiCeilingWarning.HasValue)
				{
					if (HasFertiCeilingWarning.Value)
					{
						return (ImageSource)Lanlavik.Progiciel.Windows.Application.Current.FindResource("IconeAlerte2");
					}
				}
				return (ImageSource)Lanlavik.Progiciel.Windows.Application.Current.FindResource("IconeFertilisantAlerte");
			}
		}
		
		[DependOn("HasFertiCeilingWarning")]
		public string FertiCeilingTooltip
		{
			get
			{
                if (HasFertiCeilingWarning.HasValue)
                {
					if (HasFertiCeilingWarning.Value)
					{
						return ApplicationResources.Instance.GetString("Engine.Diagnosis.Fertilizing.Message.FieldExcedeedFertiCeiling");
					}
                }
                return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.FertiCeiling");
			}
		}
		
		public bool NeedRefreshPlantedGrapes
		{
			get
			{
				return GetValue(NeedRefreshPlantedGrapesProperty);
			}
			set
			{
				SetValue(NeedRefreshPlantedGrapesProperty, value);
			}
		}
		

		private bool _isLoadHistoryInvalidated = true;

		public PlotView()
		{
			((UpdatablePropertyDescriptor<Lanlavik.PV.Common.Parcels.Plot.PlotSurfaces, PlotSurfacesView, decimal?>)PlotSurfacesView.SurfaceProperty).Changing += SurfaceProperty_Changing;
			((UpdatablePropertyDescriptor<Lanlavik.PV.Common.Parcels.Plot.PlotCadastralPlot, PlotCadastralPlotView, decimal?>)PlotCadastralPlotView.WorkedAreaProperty).Changing += WorkedAreaProperty_Changing;
			((UpdatablePropertyDescriptor<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, Guid>)CadastralPlotView.IdProperty).Changed += IdProperty_Changed;
			((UpdatablePropertyDescriptor<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, Guid?>)PlotCropView.CropIdProperty).Changed += CropIdProperty_Changed;
			PlotDescriptionView.OADPhytoKindIdsProperty.ItemsChanged += OADPhytoKindIdsProperty_ItemsChanged;
			((UpdatablePropertyDescriptor<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, OrganicAgricultureConduct?>)PlotDescriptionView.OrganicAgricultureConductIdProperty).Changed += OrganicAgricultureConductIdProperty_Changed;
		}

		static PlotView()
		{
			IsCurrentItemProperty = new ViewValueProperty<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView, short>("IsCurrentItem");
			IsCommonFieldsVisibleProperty = new ViewValueProperty<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView, short>("IsCommonFieldsVisible");
			IsVisibleInMasterProperty = new ViewValueProperty<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView, bool>("IsVisibleInMaster");
			HasFertiCeilingWarningProperty = new ViewValueProperty<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView, bool?>("HasFertiCeilingWarning");
			NeedRefreshPlantedGrapesProperty = new Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.PV.Common.Parcels.Plot.Plot>.ViewValueProperty<PlotView, bool>("NeedRefreshPlantedGrapes");
			IsCancelableSelectedProperty = new ViewValueProperty<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView, bool>("IsCancelableSelected");
			CharacteristicsRightTypeProperty = new Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.PV.Common.Parcels.Plot.Plot>.ViewValueProperty<PlotView, Dictionary<Guid, RightType>>("CharacteristicsRightType");
			PlotViewInstance = new EntityInstanceProperty<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView>();
			IdProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView, Guid>("Id");
			MapObjectIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView, Guid>("MapObjectId");
			ObjectBusinessKindIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView, Guid>("ObjectBusinessKindId");
			MapEditerProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView, bool?>("MapEditer");
			PlotDescriptionProperty = new EntityReferenceProperty<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView, Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView>("PlotDescription");
			PlotSurfacesProperty = new EntityReferenceProperty<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView, Lanlavik.PV.Common.Parcels.Plot.PlotSurfaces, PlotSurfacesView>("PlotSurfaces");
			PlotCropProperty = new EntityReferenceProperty<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView, Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView>("PlotCrop");
			PlotHistoryProperty = new EntityReferenceProperty<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView, Lanlavik.PV.Common.Parcels.Plot.PlotHistory, PlotHistoryView>("PlotHistory");
			ActionsProperty = new EntityListProperty<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView, Lanlavik.PV.Common.Action.Action, ActionView>("Actions");
			PlotCadastralPlotsProperty = new EntityListProperty<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView, Lanlavik.PV.Common.Parcels.Plot.PlotCadastralPlot, PlotCadastralPlotView>("PlotCadastralPlots");
			PlotPACProperty = new EntityReferenceProperty<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView, Lanlavik.PV.Common.Parcels.Plot.PlotPAC, PlotPACView>("PlotPAC");
			PlotPERProperty = new EntityReferenceProperty<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView, Lanlavik.PV.Common.Parcels.Plot.PlotPER, PlotPERView>("PlotPER");
			GeolocationPointProperty = new EntityReferenceProperty<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView, Lanlavik.PV.Common.Parcels.Plot.PlotGeolocationPoint, PlotGeolocationPointView>("GeolocationPoint");
			PlantedGrapesProperty = new EntityListProperty<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView, Lanlavik.PV.Common.Parcels.Plot.PlantedGrape, PlantedGrapeView>("PlantedGrapes");
			PlotSpecificationsProperty = new EntityListProperty<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView, Lanlavik.PV.Common.Parcels.Plot.PlotSpecification, PlotSpecificationView>("PlotSpecifications");
			IntraPlotDataCategoriesProperty = new EntityListProperty<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView, IntraPlotCategory, IntraPlotCategoryView>("IntraPlotDataCategories");
			PlotFertiDataProperty = new EntityReferenceProperty<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView, Lanlavik.PV.Common.Parcels.Plot.PlotFertiData, PlotFertiDataView>("PlotFertiData");
			ManureDepositProperty = new EntityReferenceProperty<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView, Lanlavik.PV.Common.Parcels.Plot.ManureDeposit, ManureDepositView>("ManureDeposit");
			DataCharacteristicsProperty = new EntityListProperty<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView, DataCharacteristic, DataCharacteristicView>("DataCharacteristics");
			PlotMileosProperty = new EntityReferenceProperty<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView, Lanlavik.PV.Common.Parcels.Plot.PlotMileos, PlotMileosView>("PlotMileos");
			CuadernoPlotProperty = new EntityReferenceProperty<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView, Lanlavik.PV.Common.Parcels.Plot.CuadernoPlot, CuadernoPlotView>("CuadernoPlot");
			LastActionModificationProperty = new EntityReferenceProperty<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView, Lanlavik.PV.Common.Parcels.Plot.LastActionModification, LastActionModificationView>("LastActionModification");
			TracabilityCloseProperty = new EntityReferenceProperty<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView, Lanlavik.PV.Common.Parcels.Plot.TracabilityClose, TracabilityCloseView>("TracabilityClose");
			CropCycleProperty = new EntityReferenceProperty<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView, Lanlavik.PV.Common.Parcels.Plot.CropCycle, CropCycleView>("CropCycle");
			TracabilityValidationProperty = new EntityReferenceProperty<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView, Lanlavik.PV.Common.Parcels.Plot.TracabilityValidation, TracabilityValidationView>("TracabilityValidation");
			PlotPtAnalysisProperty = new EntityReferenceProperty<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView, Lanlavik.PV.Common.Parcels.Plot.PlotPtAnalysis, PlotPtAnalysisView>("PlotPtAnalysis");

			if (FunctionManagerClientHelper.GetSolutionCountryCode() == "GB")
			{
				((ValuePropertyDescriptor<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, Guid?>)PlotDescriptionView.IsletIdProperty).MaxLength = 10;
			}
			else
			{
				((ValuePropertyDescriptor<Lanlavik.PV.Common.Parcels.Plot.PlotDescription, PlotDescriptionView, Guid?>)PlotDescriptionView.IsletIdProperty).MaxLength = 4;
			}
		}
		
		private void IdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, Guid> e)
		{
            var lookup = Module.InstanceFor<LookupCadastralPlotDataProvider>().GetEntity(e.CurrentValue);
			if (lookup == null)
				return;

			e.EntityView.Enclosure = lookup.Enclosure;
			e.EntityView.Locality = lookup.Locality;
			e.EntityView.PlanNumber = lookup.PlanNumber;
			e.EntityView.Order = lookup.Order;
			e.EntityView.Section = lookup.Section;
			e.EntityView.Surface = lookup.Surface;
			e.EntityView.FarmId = lookup.FarmId;
			e.EntityView.CityId = lookup.CityId.ToString();
			e.EntityView.StartingHarvestYearId = lookup.StartingHarvestYearId;
			e.EntityView.EndingHarvestYearId = lookup.EndingHarvestYearId;

			decimal cadastralConversion = ((Module as InputPlotModule).CadastralPlotSurfaceLookupUnit.Conversion);
			decimal conversion = ((Module as InputPlotModule).SurfaceLookupUnit.Conversion);
			decimal remainingPlotSurface = (PlotSurfaces.Surface.Value * conversion) - PlotCadastralPlots.Sum(cad => cad.WorkedArea.Value) * cadastralConversion;
			if (remainingPlotSurface < 0)
			{
				remainingPlotSurface = 0;
			}

			if (lookup.Surface * cadastralConversion < remainingPlotSurface)
			{
				(e.EntityView.ParentView as PlotCadastralPlotView).WorkedArea = lookup.Surface;
			}
			else
			{
				(e.EntityView.ParentView as PlotCadastralPlotView).WorkedArea = remainingPlotSurface / cadastralConversion;
			}
		}

		private void WorkedAreaProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<Lanlavik.PV.Common.Parcels.Plot.PlotCadastralPlot, PlotCadastralPlotView, decimal?> e)
		{
			int decimalNumber = SettingsManager.GetSettings<UnitSettings>().PlotKindSurfaceUnitCollection.First(unit => unit.PlotKindId == 3).DecimalNumber;
			if (Lanlavik.Math.Round(Lanlavik.Math.RoundKind.Nearest, e.ProposedValue.Value, decimalNumber) > Lanlavik.Math.Round(Lanlavik.Math.RoundKind.Nearest, e.EntityView.CadastralPlot.Surface.Value, decimalNumber))
			{
                Common.Parcels.Plot.PlotCadastralPlot entity = e.EntityView.Entity;
				e.BusinessResult.AddError(() => entity.WorkedArea, BusinessErrorKindsPV.FieldRef.Consistency, "Core.Parcels.Plot.Message.CadastralPlotWorkedSurfaceTooHigh");
			}
		}
		
		private void SurfaceProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<Lanlavik.PV.Common.Parcels.Plot.PlotSurfaces, PlotSurfacesView, decimal?> e)
		{
            if (e.ProposedValue <= 0 && e.EntityView.ParentView is EntityViewBase<Lanlavik.PV.Common.Parcels.Plot.Plot>)
			{
				e.BusinessResult.EntitiesRef[e.EntityView.Entity].PropertiesRef["Surface"].Violations.Add(BusinessErrorKindsPV.EntityRef.EntityRefBase, BusinessViolationLevel.Error, "Core.Parcels.Plot.Message.PlotSurfaceRequired");
			}
		}
		
		public Aspect LoadAspectFromCropId(Guid? cropId)
		{
			Aspect aspect = null;
			if (!GuidHelper.IsNullOrEmpty(cropId))
			{
                LookupCrop crop = ((IObjectProvider)this.Module).InstanceFor<LookupCropDataProvider>().GetEntity(cropId.Value);
				if(crop != null)
				    aspect = Module.InstanceFor<AspectDataProvider>().AspectFromId(crop.AspectId.Value, true);
			}
			return aspect;
		}
		
		public void ReloadCropsAspect()
		{
			RaisePropertyChanged("Aspect");
			RaisePropertyChanged("PreviousCropAspect");
			RaisePropertyChanged("PenultimateCropAspect");
			RaisePropertyChanged("PrePenultimateCropAspect");
			RaisePropertyChanged("N4CropAspect");
			RaisePropertyChanged("N5CropAspect");
			RaisePropertyChanged("N6CropAspect");
			RaisePropertyChanged("N7CropAspect");
			RaisePropertyChanged("N8CropAspect");
		}
		
		public RightType DomTomRightType()
		{
            BusinessResult result;
			RightType rightType = RightType.Consultation;
			if (Module != null && PlotDescription != null)
			{
				var locationDataProvider = Module.InstanceFor<LocationDataProvider>();
                var locationFilter = new LocationFilter { CityId = PlotDescription.CityId };
				locationFilter.CustomFilter = new LocationPVFilter { DataKinds = DataKinds.DomTom };
                var answerCity = locationDataProvider.GetCity(locationFilter, out result);
                if (CheckBusinessResult(result) && PlotRule.IsDomTom(answerCity))
                {
                    rightType = RightType.None;
                }
			}

            return rightType;
		}
		
		[DependOn("PlotDescription.IsletId")]
		public RightType IsletDomTomRightType
		{
			get
			{
                BusinessResult result;
				RightType rightType = RightType.None;
				if (Module != null && PlotDescription != null)
				{
					if (PlotDescription.IsletId.HasValue)
					{
                        var answerIslet = Module.InstanceFor<LookupIsletDataProvider>().GetEntity(PlotDescription.IsletId.Value);
						if(CheckBusinessResult(answerIslet))
						{
							var locationDataProvider = Module.InstanceFor<LocationDataProvider>();
                            var locationFilter = new LocationFilter { CityId = answerIslet.Value.CityId };
							locationFilter.CustomFilter = new LocationPVFilter { DataKinds = DataKinds.DomTom };
                            var answerCity = locationDataProvider.GetCity(locationFilter, out result);
                            if (CheckBusinessResult(result) && PlotRule.IsDomTom(answerCity))
                            {
                                rightType = RightType.Modification;
                            }
						}
					}
				}
				return rightType;
			}
		}
		
		[DependOn("PlotCrop.PVPlotKind")]
		public bool IsTrace
		{
			get
			{
				if (PlotCrop == null)
				{
					return false;
				}
				return PlotCrop.PVPlotKindId.GetValueOrDefault() == ((int)PVPlotKinds.Trace);
			}
			set
			{
                PlotCrop.BeginEdit();
				if (value)
				{
					PlotCrop.PVPlotKindId = ((int)PVPlotKinds.Trace);
				}
				else
				{
					PlotCrop.PVPlotKindId = ((int)PVPlotKinds.MainPlot);
				}
			}
		}
		
		public void SetSurface(double? surface, UpdateInputMode updateMode)
		{
            if (!PlotSurfaces.IsEditing)
            {
                PlotSurfaces.BeginEdit();
            }
            if (updateMode == UpdateInputMode.UpdateAlways || (updateMode == UpdateInputMode.UpdateIfEqual && PlotSurfaces.PlanSurface.HasValue && PlotSurfaces.IsPlanSurfaceEqualSurface()))
			{
                PlotSurfaces.Surface = (decimal?)surface;
            }
            PlotSurfaces.PlanSurface = (decimal?)surface;
		}
		
		public void SetLength(double? length, UpdateInputMode updateMode)
        {
        }
		
		public Guid MapObjectIdOnEntity
		{
			get
			{
				return Entity.MapObjectId;
			}
			set
			{
				Entity.MapObjectId = value;
			}
		}
		
		[DependOn("PlotDescription.Name")]
		public string StatusBarLabel
		{
			get
			{
				if (PlotDescription != null)
				{
					return PlotDescription.Name;
				}

				return "";
			}
		}
		
		public bool IsDisassociable
		{
			get
			{
				if (PlotCrop.PVPlotKind == PVPlotKinds.NextCrop || PlotCrop.PVPlotKind == PVPlotKinds.UndersownCropPlot)
				{
					return false;
                }

				if (IsTrace)
				{
					return false;
				}

				if (MapObjectId == Guid.Empty)
				{
                    return false;
				}

				return true;
			}
		}
		
		public bool IsAssociable
		{
			get
			{
				if (PlotCrop.PVPlotKindId.Value == (int)PVPlotKinds.NextCrop || PlotCrop.PVPlotKindId.Value == (int)PVPlotKinds.UndersownCropPlot)
				{
					return false;
                }

				if (IsTrace)
				{
					return false;
				}

				if (MapObjectId != Guid.Empty)
				{
					return false;
				}

				return true;
			}
		}
		
		public FontWeight AssociableFontWeight
		{
			get;
			set;
		}
		
		public void InitTrace(IMapObjectView objet)
		{
			PlotView plotView = objet as PlotView;
            ObjectBusinessKindId = Module.InstanceFor<ObjectBusinessKindDataProvider>().Content.Values.First(item => item.ObjectKind == Common.Map.ObjectKind.ParcelTrace).Id;

            PlotDescription.BeginEdit();
			PlotDescription.Name = plotView.PlotDescription.Name;
			PlotDescription.FarmId = plotView.PlotDescription.FarmId;
			PlotDescription.EDICode = plotView.PlotDescription.EDICode;
			PlotDescription.Comment = plotView.PlotDescription.Comment;
            PlotDescription.IsletId = plotView.PlotDescription.IsletId;

			PlotSurfaces.BeginEdit();
			PlotSurfaces.Surface = plotView.PlotSurfaces.Surface;
			PlotSurfaces.PlanSurface = plotView.PlotSurfaces.PlanSurface;
		}

		public string MapImageId
		{
			get
			{
				if (IsTrace)
				{
					return "IconeTrace";
				}
                else if (PlotCrop != null)
                {
                    return PlotCrop.PVPlotKindImageId;
                }

				return "IconeParcellePrincipale";
			}
		}
		
		[DependOn("IsTrace")]
		public string NameLabel
		{
			get
			{
				if (IsTrace)
				{
					return ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.TraceNameLabel");
				}

				return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.PlotNameLabel");
			}
		}
		
		public bool HasGeometry
		{
			get
			{
				if (MapObjectId == Guid.Empty)
				{
					return false;
				}
				return true;
			}
		}
		
		public bool IsInMap(MapEngine mapEngine, Guid sheetId)
		{
			if (HasGeometry && mapEngine.Content.Map.Sheets.Get(sheetId).Get(MapObjectId) != null)
            {
                return true;
            }

            return false;
        }
		
		public Common.Map.ObjectKind ObjectKind
		{
			get
			{
				if (IsTrace)
				{
					return Common.Map.ObjectKind.ParcelTrace;
				}
				if (!HasGeometry)
				{
					return Common.Map.ObjectKind.Plot;
				}
				if (PlotCrop.PVPlotKind == PVPlotKinds.SecondaryPlot)
				{
					return Common.Map.ObjectKind.SecondaryPlot;
                }

				if (PlotCrop.PVPlotKind == PVPlotKinds.MainPlot)
				{
					return Common.Map.ObjectKind.MainPlot;
				}

				if (PlotCrop.PVPlotKind == PVPlotKinds.UndersownCropPlot)
				{
					return Common.Map.ObjectKind.UndersownCropPlot;
				}

				if (PlotCrop.PVPlotKind == PVPlotKinds.Trace)
				{
					return Common.Map.ObjectKind.ParcelTrace;
				}

				if (PlotCrop.PVPlotKind == PVPlotKinds.NextCrop)
				{
					return Common.Map.ObjectKind.NextCrop;
                }

                return Common.Map.ObjectKind.None;
            }
		}
		
		public ObjectBusinessKind ObjectBusinessKind
		{
			get
			{
                if (!ObjectBusinessKindId.IsNullOrEmpty())
				{
					return Module.InstanceFor<ObjectBusinessKindDataProvider>().Content[ObjectBusinessKindId];
				}

				if (!MapObjectId.IsNullOrEmpty())
				{
					LookupObjectBusinessKindFilter lookupFilter = new LookupObjectBusinessKindFilter();
					lookupFilter.LoadingLevel = Common.LoadingLevel.LookupDetails2;
					lookupFilter.MapObjectId = MapObjectId;

					LookupObjectBusinessKind lookupObjBusKind = Module.InstanceFor<LookupObjectBusinessKindDataProvider>().GetEntity(lookupFilter);
					if (lookupObjBusKind != null)
					{
						return Module.InstanceFor<ObjectBusinessKindDataProvider>().Content[lookupObjBusKind.Id];
					}
				}

				return null;
			}
		}
		
		public string LabelObjectKind
		{
			get
			{
                switch (this.ObjectKind)
				{
					case Common.Map.ObjectKind.ParcelTrace:
						return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.FieldTrace");
					case Common.Map.ObjectKind.MainPlot:
						return ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.MainField");
					case Common.Map.ObjectKind.SecondaryPlot:
						return ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.SecondaryField");
					case Common.Map.ObjectKind.UndersownCropPlot:
						return ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.PrecedentUndersown");
					default:
						return "";
				}
			}
		}
		
        public decimal SurfaceForLegend
        {
            get
            {
                return PlotSurfaces.Surface.Value;
            }
        }

		public decimal Length
		{
			get
			{
				return 0;
			}
		}
		
		public bool IsCancelableSelected
		{
			get
			{
				return GetValue(IsCancelableSelectedProperty);
			}
			set
			{
				SetValue(IsCancelableSelectedProperty, value);
			}
		}
		
		public string DiagnosisIcon
		{
			get
			{
                if (this.Diagnosis == null)
                    return null;
				if (Diagnosis.Items.Count == 0)
				{
					return "IconeAlerte1";
				}
				return Diagnosis.Items.First().IconId;
			}
		}
		
		public Core.Parcels.Diagnosis Diagnosis
		{
			get
			{
				return _diagnosis;
			}
			set
			{
                if (_diagnosis == value)
                    return;

                _diagnosis = value;
                RaisePropertyChanged("Diagnosis");
                RaisePropertyChanged("DiagnosisIcon");
			}
		}

    	private Core.Parcels.Diagnosis _diagnosis;
		public Dictionary<Guid, RightType> CharacteristicsRightType
		{
			get
			{
				return GetValue(CharacteristicsRightTypeProperty);
			}
			set
			{
				SetValue(CharacteristicsRightTypeProperty, value);
			}
		}

		private void OADPhytoKindIdsProperty_ItemsChanged(object sender, PrimitiveItemsChangedEventArgs<int> e)
		{
			InputPlotModule plotModule = Module as InputPlotModule;
			if (plotModule != null)
			{
				plotModule.CurrentItems.CurrentItem.UpdateOADMileos();
			}
		}
		
		private void CropIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, Guid?> e)
		{
			PlotView plotView = (e.EntityView.ParentView as PlotView);
			if (plotView != null)
			{
				plotView.UpdateOADMileos();
			}
			SetCharacteristicsProperties(true);
		}
		
		private void UpdateOADMileos()
		{
			if (IsOADMileosEnabled())
			{
                SetValueWithoutEdit(PlotMileosProperty, new PlotMileos());
				if (!PlotDescription.Longitude.HasValue)
				{
					if (!PlotDescription.Latitude.HasValue && HasGeometry)
					{
						InputPlotModule inputPlotModule = Module as InputPlotModule;
                        Guid mapObjectId = MapObjectId;
						if (IsAdding || IsAdded)
						{
							if (PlotCrop.PVPlotKind == PVPlotKinds.SecondaryPlot)
							{
								mapObjectId = (Module as InputPlotModule).CurrentMainPlot.MapObjectId;
							}
						}
						GeoObject geoObject = UIMapHelper.GetGeometry(mapObjectId, inputPlotModule.PVMapEngine == null ? Guid.Empty : inputPlotModule.MapCategorySheetView.SheetId, inputPlotModule.PVMapEngine);
						if (geoObject == null)
						{
							return;
						}

						IC.Core.Geometries.Operations.InteriorPointFinder ipf = new IC.Core.Geometries.Operations.InteriorPointFinder();

						using (IC.Projections.TransformationCache tc = new IC.Projections.TransformationCache())
						{ 
							geoObject.Geometry.Accept(ipf);

							IC.Common.Point2d point = tc.Get(geoObject.Geometry.SrsId, "EPSG:4326").Forward(ipf.Result);
							PlotDescription.SetValueWithoutEdit(PlotDescriptionView.LongitudeProperty, (decimal?)(decimal)point.X);
							PlotDescription.SetValueWithoutEdit(PlotDescriptionView.LatitudeProperty, (decimal?)(decimal)point.Y);
						}
					}
				}
			}
			else
			{
				SetValueWithoutEdit(PlotMileosProperty, null);
			}
		}

		public bool IsOADMileosEnabled()
		{
			if (PlotCrop == null)
				return false;
			return PlotRule.IsOADMileosEnabled(PlotDescription.OADPhytoKindIds, PlotCrop.PVPlotKind, PlotCrop.GetBotanicalSpeciesCode());
		}
		
		private void OrganicAgricultureConductIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<PlotDescription, PlotDescriptionView, OrganicAgricultureConduct?> e)
		{
			if (e.CurrentValue != null)
			{
				return;
			}
			if (PlotPAC == null)
			{
				return;
			}
			PlotPAC.BeginEdit();
			PlotPAC.IsOrganicMarketManaged = false;
		}
		
		public Guid ActionPlotId
		{
			get
			{
				return Id;
			}
		}
		
		public Guid SupportId
		{
			get
			{
				return PlotDescription.SupportId;
			}
		}
		
		public ActionCollection EntityActions
		{
			get
			{
				return Entity.Actions;
			}
			set
			{
				Entity.Actions = value;
			}
		}
		
		public bool IsSelectable
		{
			get
			{
				return !IsTrace;
			}
		}
		
		public decimal? SupportSurface
		{
			get
			{
				return PlotSurfaces.Surface;
			}
		}
		
		public Guid PlotId
		{
			get
			{
				return Id;
			}
			set
			{
				Id = value;
			}
		}
		
		public Dictionary<Guid, DataCharacteristicView> CharacteristicValuesToDisplay
		{
			get;
			set;
		}
		
		public void SetCharacteristicsProperties(bool needUpdateCharacteristics)
		{
			LookupCrop crop = null;
            if (PlotCrop.CropId.HasValue)
            {
                crop = ((IObjectProvider)this.Module).InstanceFor<LookupCropDataProvider>().GetEntity(PlotCrop.CropId.Value);
            }

            BusinessResult<List<Lanlavik.PV.Common.Characteristic.Characteristic>> characteristics = ((IObjectProvider)this.Module).InstanceFor<CharacteristicDataProvider>().Load(Concept.SoilCharacteristic);
			CheckBusinessResult(characteristics);

            CharacteristicsRightType = GetCharacteristicsRightType(characteristics.Value, crop?.BotanicalSpeciesId, needUpdateCharacteristics);
            
            CharacteristicValuesToDisplay = DataCharacteristicViewHelper.GetCharacteristicValuesToDisplay(DataCharacteristics);
            RaisePropertyChanged("CharacteristicValuesToDisplay");
		}
		
		private Dictionary<Guid, RightType> GetCharacteristicsRightType(List<Lanlavik.PV.Common.Characteristic.Characteristic> characteristics, int? botanicalSpeciesId, bool needUpdateCharacteristics)
		{
			var characteristicsRightType = new Dictionary<Guid, RightType>();
			bool isMainOrSecondaryPKG = (this.PlotCrop.PVPlotKind == PVPlotKinds.MainPlot) || (this.PlotCrop.PVPlotKind == PVPlotKinds.SecondaryPlot);

			foreach (Lanlavik.PV.Common.Characteristic.Characteristic characteristic in characteristics)
			{
				if (!characteristicsRightType.ContainsKey(characteristic.Id))
				{
                    if (isMainOrSecondaryPKG && botanicalSpeciesId != null)
					{
						if (characteristic.BotanicalSpecies.Select(item => item.Id).Contains(botanicalSpeciesId.Value))
						{
							characteristicsRightType.Add(characteristic.Id, RightType.Modification);
							if (needUpdateCharacteristics)
							{
								if (DataCharacteristics == null)
								{
									SetValueWithoutEdit(DataCharacteristicsProperty, new List<DataCharacteristic>());
								}
								if (!DataCharacteristics.Select(item => item.CharacteristicId).Contains(characteristic.Id))
								{
									DataCharacteristicViewHelper.AddCharacteristic(Id, characteristic, DataCharacteristics);
								}
							}
						}
						else
						{
							characteristicsRightType.Add(characteristic.Id, RightType.None);
							if (needUpdateCharacteristics && DataCharacteristics != null)
							{
								if (DataCharacteristics.Select(item => item.CharacteristicId).Contains(characteristic.Id))
								{
									var dataCharacteristic = DataCharacteristics.First(item => item.CharacteristicId.IsEqual(characteristic.Id));
									DataCharacteristics.Remove(dataCharacteristic);
								}
							}
						}
					}
					else
					{
						characteristicsRightType.Add(characteristic.Id, RightType.None);
						if (needUpdateCharacteristics && DataCharacteristics != null)
						{
							if (DataCharacteristics.Select(item => item.CharacteristicId).Contains(characteristic.Id))
							{
								var dataCharacteristic = DataCharacteristics.First(item => item.CharacteristicId.IsEqual(characteristic.Id));
								DataCharacteristics.Remove(dataCharacteristic);
							}
						}
					}
				}
			}

			return characteristicsRightType;
		}
		
		public void SetPropertiesWithoutEdit(TracabilityClose tc)
		{
			if ((tc == null) != (this.TracabilityClose == null))
				SetValueWithoutEdit(TracabilityCloseProperty, tc != null ? new Common.Parcels.Plot.TracabilityClose() : null);
			if (tc != null)
				TracabilityClose.SetPropertiesWithoutEdit(tc);
		}
		
		public void SetPropertiesWithoutEdit(CropCycle cc)
		{
			if ((cc == null) != (this.CropCycle == null))
				SetValueWithoutEdit(CropCycleProperty, cc != null ? new CropCycle() : null);
			if (cc != null)
				CropCycle.SetPropertiesWithoutEdit(cc);
		}
		
		public void SetPropertiesWithoutEdit(List<PlotSpecification> specifications)
		{
			SetValueWithoutEdit(PlotSpecificationsProperty, specifications);
			
			RaisePropertyChanged("SpecificationNames");
		}
		
		public void SetPropertiesWithoutEdit(PlotPtAnalysis analysis)
		{
			if ((analysis == null) != (this.PlotPtAnalysis == null))
				SetValueWithoutEdit(PlotPtAnalysisProperty, analysis != null ? new PlotPtAnalysis() : null);
			if (analysis != null)
				PlotPtAnalysis.SetPropertiesWithoutEdit(analysis);
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid Id
		{
			get
			{
				return GetValue(IdProperty);
			}
			set
			{
				SetValue(IdProperty, value);
			}
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid MapObjectId
		{
			get
			{
				return GetValue(MapObjectIdProperty);
			}
			set
			{
				SetValue(MapObjectIdProperty, value);
			}
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid ObjectBusinessKindId
		{
			get
			{
				return GetValue(ObjectBusinessKindIdProperty);
			}
			set
			{
				SetValue(ObjectBusinessKindIdProperty, value);
			}
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public bool? MapEditer
		{
			get
			{
				return GetValue(MapEditerProperty);
			}
			set
			{
				SetValue(MapEditerProperty, value);
			}
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public PlotDescriptionView PlotDescription
		{
			get
			{
				return GetValue(PlotDescriptionProperty);
			}
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public PlotSurfacesView PlotSurfaces
		{
			get
			{
				return GetValue(PlotSurfacesProperty);
			}
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public PlotCropView PlotCrop
		{
			get
			{
				return GetValue(PlotCropProperty);
			}
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public PlotHistoryView PlotHistory
		{
			get
			{
				return GetValue(PlotHistoryProperty);
			}
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public ListView<ActionView> Actions
		{
			get
			{
				return GetValue(ActionsProperty);
			}
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public ListView<PlotCadastralPlotView> PlotCadastralPlots
		{
			get
			{
				return GetValue(PlotCadastralPlotsProperty);
			}
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public PlotPACView PlotPAC
		{
			get
			{
				return GetValue(PlotPACProperty);
			}
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public PlotPERView PlotPER
		{
			get
			{
				return GetValue(PlotPERProperty);
			}
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public PlotGeolocationPointView GeolocationPoint
		{
			get
			{
				return GetValue(GeolocationPointProperty);
			}
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public ListView<PlantedGrapeView> PlantedGrapes
		{
			get
			{
				return GetValue(PlantedGrapesProperty);
			}
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public ListView<PlotSpecificationView> PlotSpecifications
		{
			get
			{
				return GetValue(PlotSpecificationsProperty);
			}
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public ListView<IntraPlotCategoryView> IntraPlotDataCategories
		{
			get
			{
				return GetValue(IntraPlotDataCategoriesProperty);
			}
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public PlotFertiDataView PlotFertiData
		{
			get
			{
				return GetValue(PlotFertiDataProperty);
			}
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public ManureDepositView ManureDeposit
		{
			get
			{
				return GetValue(ManureDepositProperty);
			}
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public ListView<DataCharacteristicView> DataCharacteristics
		{
			get
			{
				return GetValue(DataCharacteristicsProperty);
			}
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public PlotMileosView PlotMileos
		{
			get
			{
				return GetValue(PlotMileosProperty);
			}
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public CuadernoPlotView CuadernoPlot
		{
			get
			{
				return GetValue(CuadernoPlotProperty);
			}
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public LastActionModificationView LastActionModification
		{
			get
			{
				return GetValue(LastActionModificationProperty);
			}
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public TracabilityCloseView TracabilityClose
		{
			get
			{
				return GetValue(TracabilityCloseProperty);
			}
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public CropCycleView CropCycle
		{
			get
			{
				return GetValue(CropCycleProperty);
			}
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public TracabilityValidationView TracabilityValidation
		{
			get
			{
				return GetValue(TracabilityValidationProperty);
			}
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public PlotPtAnalysisView PlotPtAnalysis
		{
			get
			{
				return GetValue(PlotPtAnalysisProperty);
			}
		}

		void IActionSupportInfo.Refresh()
		{
			Refresh();
		}
	}
}
