using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Common.List.Target;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Rules.System.List;
using Lanlavik.PV.Common.List.Label;
using Lanlavik.PV.Common.Rules;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Building;
using Lanlavik.PV.Common.List.Crop.SpeciesKind;
using Lanlavik.Domain;
using Lanlavik.PV.Entities;
using Lanlavik.PV.Common.List.Building.ConfinementKinds;
using Lanlavik.PV.Common.List.Building.ConfinementKindLocalisations;
using Lanlavik.ServiceModel.MWC;
using Lanlavik.ServiceModel.MWC.Services;
using Lanlavik.PV.Common.List.Building.ConfinementKinds.Filters;
using Lanlavik.PV.Entities.Building.ConfinementKinds;
using Lanlavik.PV.Entities.BaseClasses;
using Lanlavik.PV.Rules.System.List.Building;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Rules.System.List.Unit;
using Lanlavik.PV.Entities.Unit;
using Lanlavik.PV.Common.List.Unit.Base;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.PV.Entities.Supply.Phyto;
using Lanlavik.PV.Rules.System.Supply.Phyto;
using Lanlavik.PV.Rules.System.List.Attributes;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.List.Target.BioAgressorKinds;
using Lanlavik.PV.Rules.System.List.Targets;
using Lanlavik.PV.Entities.Targets.BioAgressors;
using Lanlavik.PV.Common.List.Crop.HarvestReturnKinds;
using Lanlavik.PV.Common.List.Crop.CropReferentials;
using Lanlavik.PV.ApplicationKernel;
using Lanlavik.PV.Common.List.Crop.PhenologicalStages;
using Lanlavik.PV.Common.List.Crop.CropReferential;
using Lanlavik.PV.Common.List.Crop.SpeciesKinds;
using Lanlavik.PV.Common.List.Crop.SpeciesKind;
using Lanlavik.PV.Rules;
using Lanlavik.PV.Common.List.Crop.GarnerKind;
using Lanlavik.SelectAndFilter;
using Lanlavik.PV.Common.List.Crop.TreatmentQualityKinds;
using Lanlavik.PV.Common.List.Crop.PrecedingGarnerKind;
using Lanlavik.PV.Rules.System.List.PhytosanitaryBook;
using Lanlavik.PV.Rules.System.List.Crop;
using Lanlavik.PV.Entities.Crop.Management.BookMarking.Referentials;
using Lanlavik.PV.Rules.System.List.Crop.CropReferentialCulturalPracticeTypes;
using Lanlavik.PV.Common.List.Crop.CropReferentialCulturalPracticeTypes;
using Lanlavik.PV.Common.List.Crop.AuxiliaryKind;
using Lanlavik.PV.Common.List.Crop.BasisOfDecisionKind;
using Lanlavik.PV.Entities.Castings;
using Lanlavik.PV.Entities.Castings.Lighting;
using Lanlavik.PV.Entities.Crop.Management.BookMarking.Data;
using Lanlavik.PV.Common.List.Crop.SpeciesVariety;
using Lanlavik.PV.Common.List.Crop.HerbicideResistances;
using Lanlavik.PV.Common.List.Crop.PopulationHerbicideResistances;
using Lanlavik.PV.Common.List.Crop.SectorCrops;
using Lanlavik.PV.Common.List.PhytoLot;
using Lanlavik.PV.Common.List.DoseReferentialMtv;
using Lanlavik.PV.Engine.Entities;
using Lanlavik.PV.Entities.Crop.Management.Productions.Advisings;
using Lanlavik.PV.Entities.EPhy;
using Lanlavik.PV.Entities.Targets.Attributes;
using Lanlavik.PV.Entities.Weather;
using Lanlavik.PV.Common.List.Crop.SpeciesInspectionKinds;
using Lanlavik.Products.Common.SelectionAndFilter;
using Lanlavik.PV.Common.List.Evc;
using Lanlavik.PV.Common.List.Farm;
using Lanlavik.PV.Common.List.Targets;
using Lanlavik.PV.Common.List.Thesauri;
using Lanlavik.PV.Rules.System.List.Targets.BioAgressors;
using Lanlavik.PV.Entities.Farm;
using Lanlavik.PV.Entities.Crop.CropExploitations;
using Lanlavik.PV.Entities.Building;
using Lanlavik.PV.Common.DataSource.Supply.Phyto.SupplyPhytoProductLookup;
using Lanlavik.DataSource.Lookup;
using Lanlavik.Products.Common.Products.Contracts;
using Lanlavik.DataSource;
using Lanlavik.Products.Common.Entities;
using Lanlavik.PV.Common.DataSource;
using Lanlavik.PV.Rules.ClassesToRefactorInto.DataSources.ProductSources;
using Lanlavik.PV.Rules.System.List.Sector;
using Lanlavik.PV.Common.List.Targets.EppoCodes;
using Lanlavik.PV.Common.DataSource.Targets.TargetEppoLookup;
using Lanlavik.PV.Rules.System.List.Building.ConfinementKinds;

namespace Lanlavik.PV.Core.List
{
    /// <summary>
    /// Service de chargement des listes.
    /// </summary>
    public partial class LoadListService : ServiceBase, ILoadListService
    {
        #region Cibles, cultures & produits

        /// <summary>
        /// Gathers the four use shapes in a fixed order: crop with target, crop with all targets,
        /// all crops with target, and all crops with all targets. Entries are appended without
        /// removing duplicates.
        /// </summary>
        public LookupActionSupplyTargetCollection LoadActionSupplyTargets(LookupActionSupplyTargetFilter lookupActionSupplyTargetFilter, out BusinessResult businessResult)
        {
            // businessResult is always a new instance. The helpers that take it by value may
            // replace their own reference internally, and those violations are then not seen here.
            businessResult = new BusinessResult();

            ParameterHelper.CheckNullParameter(lookupActionSupplyTargetFilter, "lookupActionSupplyTargetFilter");
            ParameterHelper.CheckNullParameter(lookupActionSupplyTargetFilter.LoadingLevel, "LoadingLevel");
            ParameterHelper.CheckNullParameter(lookupActionSupplyTargetFilter.DataKinds, "DataKinds");

            LookupActionSupplyTargetCollection list = new LookupActionSupplyTargetCollection();
            LookupActionSupplyTargetCollection tempList = null;

            // A null result from any helper is treated as "nothing found" and skipped, so the
            // result is never null.
            tempList = LoadActionSupplyTargetsWithPhytoCrop(lookupActionSupplyTargetFilter, businessResult);
            if (tempList != null)
            {
                list.AddRange(tempList);
            }

            tempList = LoadActionSupplyTargetsWithPhytoCropAllTargets(lookupActionSupplyTargetFilter, businessResult);
            if (tempList != null)
            {
                list.AddRange(tempList);
            }

            BusinessResult tempBusinessResult;
            // This helper returns its own result object, so it is merged in explicitly; the others
            // write into businessResult directly.
            tempList = LoadActionSupplyTargetsWithPhytoAllCrops(lookupActionSupplyTargetFilter, out tempBusinessResult);
            businessResult.Merge(tempBusinessResult);

            if (tempList != null)
            {
                list.AddRange(tempList);
            }

            // This query ignores CropIds, so it runs even when the crop-specific helper returned
            // null for an empty crop list.
            tempList = LoadActionSupplyTargetsWithPhytoAllCropsAllTargets(lookupActionSupplyTargetFilter, businessResult);
            if (tempList != null)
            {
                list.AddRange(tempList);
            }

            return list;
        }

        #endregion
    }
}
