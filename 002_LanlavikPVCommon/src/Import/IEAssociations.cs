/*
 * Gathers an import's label-to-item matches, one list per kind of item; every list starts empty,
 * so callers can add to or loop over any of them without a null check.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>The associations of an import: for each kind, the file's labels and the items they stand for.</summary>
    public class IEAssociations
    {
        public List<AnimalCategoryRecognition> RecoAnimalCategories { get; set; } = new List<AnimalCategoryRecognition>();

        /// <summary>
        /// RecoExternalThirds and RecoSuppliers share one element type but are separate lists, so a
        /// supplier match belongs only in the supplier list.
        /// </summary>
        public List<ExternalThirdRecognition> RecoExternalThirds { get; set; } = new List<ExternalThirdRecognition>();

        public List<LaboratoryRecognition> RecoLaboratories { get; set; } = new List<LaboratoryRecognition>();

        public List<PlotRecognition> RecoPlots { get; set; } = new List<PlotRecognition>();

        public List<ExternalThirdRecognition> RecoSuppliers { get; set; } = new List<ExternalThirdRecognition>();

        public List<SupplyRecognition> RecoSupplies { get; set; } = new List<SupplyRecognition>();

        public List<CropRecognition> RecoCrops { get; set; } = new List<CropRecognition>();

        public List<DestructionModeRecognition> RecoDestructionModes { get; set; } = new List<DestructionModeRecognition>();

        public List<FarmingKindRecognition> RecoFarmingKinds { get; set; } = new List<FarmingKindRecognition>();

        /// <summary>
        /// RecoFarmLaborKind and RecoJuridicalStatus have singular names but are lists like the
        /// rest.
        /// </summary>
        public List<FarmLaborKindRecognition> RecoFarmLaborKind { get; set; } = new List<FarmLaborKindRecognition>();

        public List<JuridicalStatusRecognition> RecoJuridicalStatus { get; set; } = new List<JuridicalStatusRecognition>();

        public List<OperationRecognition> RecoOperations { get; set; } = new List<OperationRecognition>();

        public List<ResidueRecognition> RecoResidues { get; set; } = new List<ResidueRecognition>();

        public List<TargetRecognition> RecoTargets { get; set; } = new List<TargetRecognition>();

        public List<UnitRecognition> RecoUnits { get; set; } = new List<UnitRecognition>();

        public List<EquipmentRecognition> RecoEquipments { get; set; } = new List<EquipmentRecognition>();

        /// <summary>
        /// Any setter can still replace a list with null, which undoes the empty start.
        /// </summary>
        public List<FarmLaborRecognition> RecoFarmLabors { get; set; } = new List<FarmLaborRecognition>();
    }
}
