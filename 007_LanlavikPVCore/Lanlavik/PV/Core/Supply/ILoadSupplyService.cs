/*
 * Declares lookup loads over supplies and their reference lists. Some members return a collection
 * and report through an out BusinessResult, while others wrap the collection in BusinessResult<T>.
 * The two single-item getters instead take a dictionary and a result object that the caller holds.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.PV.Common.Supply.ActiveSubstance;
using Lanlavik.PV.Common.Supply.Fertilizer;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Common.List.TreatmentKind;
using Lanlavik.PV.Common.Action;
using Lanlavik.Progiciel.Data;
using Lanlavik.Rights;

namespace Lanlavik.PV.Core.Supply
{
    /// <summary>
    /// Contrat du service LoadSupplyService
    /// </summary>
    public interface ILoadSupplyService
    {
        LookupSupplyCategoryCollection LoadSupplyCategories(LookupSupplyCategoryFilter lookupSupplyCategoryFilter, out BusinessResult businessResult);

        LookupSupplyKindCollection LoadSupplyKinds(LookupSupplyKindFilter lookupSupplyKindFilter, out BusinessResult businessResult);

        /// <summary>
        /// The three GetUsedSupplyKindsIn members that follow take farm group ids and return int
        /// lists keyed by Guid, while the phyto one takes nothing and returns a single list.
        /// </summary>
        BusinessResult<Dictionary<Guid, List<int>>> GetUsedSupplyKindsInSeeds(IList<Guid> farmGroupIds);

        BusinessResult<Dictionary<Guid, List<int>>> GetUsedSupplyKindsInFertilizer(IList<Guid> farmGroupIds);

        BusinessResult<Dictionary<Guid, List<int>>> GetUsedSupplyKindsInOtherSupply(IList<Guid> farmGroupIds);

        BusinessResult<List<int>> GetUsedSupplyKindsInPhyto();

        LookupRiskPhraseCollection LoadRiskPhrases(LookupRiskPhraseFilter lookupRiskPhraseFilter, out BusinessResult businessResult);

        LookupSafetyPhraseCollection LoadSafetyPhrases(LookupSafetyPhraseFilter lookupSafetyPhraseFilter, out BusinessResult businessResult);

        /// <summary>
        /// functionManager and connect default to null, so callers may omit them; passing a connect
        /// supplies a connection the caller already holds.
        /// </summary>
        BusinessResult<LookupSupplyCollection> LoadSupplies(LookupSupplyFilter lookupSupplyFilter, FunctionManagerBase functionManager = null, Connect connect = null);

        LookupTreatmentKindCollection LoadTreatmentKinds(LookupTreatmentKindFilter lookupTreatmentKindFilter, out BusinessResult businessResult);

        LookupPhytoUseSupportCollection LoadPhytoUseSupports(LookupPhytoUseSupportFilter lookupPhytoUseSupportFilter, out BusinessResult businessResult);

        LookupPhytoUseTargetCollection LoadPhytoUseTargets(LookupPhytoUseTargetFilter lookupPhytoUseTargetFilter, out BusinessResult businessResult);

        LookupFertiFertilizerCollection LoadFertiFertilizers(LookupFertiFertilizerFilter lookupFertiFertilizerFilter, out BusinessResult businessResult);

        /// <summary>
        /// The dictionary and the result are passed in, not out: the caller owns both, can reuse
        /// the dictionary across calls, and reads the status from its own result object afterwards.
        /// </summary>
        LookupSupply GetSupply(Guid supplyId, Dictionary<Guid, LookupSupply> memorizedSupplies, Connect connect, BusinessResult businessResult);

        /// <summary>
        /// Has the same shape as GetSupply, without a connection.
        /// </summary>
        LookupTreatmentKind GetTreatmentKind(Guid treatmentKindId, Dictionary<Guid, LookupTreatmentKind> memorizedTreatmentKinds, BusinessResult businessResult);

        /// <summary>
        /// From here on each load returns BusinessResult&lt;T&gt;, and the last three take no
        /// filter and return plain lists.
        /// </summary>
        BusinessResult<LookupNitrogenFertilizerKindCollection> LoadNitrogenFertilizerKinds(LookupNitrogenFertilizerKindFilter lookupNitrogenFertilizerKindFilter);

        BusinessResult<LookupActiveSubstanceCollection> LoadActiveSubstances(LookupActiveSubstanceFilter filter);

        BusinessResult<List<LookupDvpKind>> LoadDvpKinds();

        BusinessResult<List<LookupFertilizerMaterial>> LoadFertilizerMaterials();

        BusinessResult<List<LookupFertilizerType>> LoadFertilizerTypes();
    }
}
