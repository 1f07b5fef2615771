/*
 * Fills the caches of fourteen lookup data providers from a batch of already-loaded lookup
 * entries. The single private method searches the supplied list once for each lookup type and
 * takes the first entry whose Filter is of that filter type. It converts that entry's Entities
 * into a typed list through LoadingListManagerHelper, then passes the filter and the list to the
 * matching provider obtained from the module. Each type has its own independent block, so the list
 * may hold any subset of types in any order. A type with no entry leaves its provider untouched.
 */
using System;
using System.Collections.Generic;

using Lanlavik.Data;
using Lanlavik.ComponentModel;


using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common;

using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot;

using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Common.Analysis.SoilAnalysis;
using Lanlavik.PV.Core.Analysis.SoilAnalysis;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Common.Supply.ActiveSubstance;
using Lanlavik.PV.Core.Supply.ActiveSubstance;
using Lanlavik.PV.Common.Parcels.Plot.Specification;
using Lanlavik.PV.Core.Parcels.Plot;

namespace Lanlavik.PV.Core.UIManager
{
  public partial class LoadingListManager
  {
    #region Methodes privées
    /// <summary>
    /// Takes the module that supplies provider instances and the loaded entries, and works only
    /// through the AddToCache calls. A null list makes the first FindIndex throw a
    /// NullReferenceException before any cache is touched. If an AddToCache call throws, the
    /// exception leaves the method and the later blocks don't run, so earlier types are already
    /// cached while later ones are not.
    /// </summary>
    private void LoadLookupEntities(IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
    {
      // Holds only the latest FindIndex result; each block overwrites it before reading it, so the
      // initial 0 is never used as an index.
      int pos = 0;

      #region Entities

      //Variete
      pos = lookupEntities.FindIndex(lookupEntity => lookupEntity.Filter is LookupSowingKindFilter);
      // FindIndex returns only the first match, so a second entry with a LookupSowingKindFilter is
      // ignored, and -1 means the block is skipped. The is test is false for a null Filter, so
      // such entries never match, and it is true for any filter type derived from
      // LookupSowingKindFilter.
      if (pos != -1)
      {
        // The cast can't fail, because the element at pos was just tested with is against the same
        // type.
        LookupSowingKindFilter filter = (LookupSowingKindFilter)lookupEntities[pos].Filter;
        // The helper turns the entry's untyped Entities into a list of the concrete lookup type;
        // its result is only checked for null here.
        List<LookupSowingKind> entities = LoadingListManagerHelper<LookupSowingKind>.GetEntities(lookupEntities[pos].Entities);
        // When the list is null, InstanceFor is not called at all and this provider's cache is
        // left as it was. Otherwise the provider receives the filter together with the list.
        if (entities != null)
          module.InstanceFor<LookupSowingKindDataProvider>(Lanlavik.Data.QueryBusinessDataProviderBase<LookupSowingKindDataProvider, Int32, LookupSowingKind, LookupSowingKindFilter, LookupSowingKindFilter>.Description).AddToCache(filter, entities);
      }

      //Culture norme
      pos = lookupEntities.FindIndex(lookupEntity => lookupEntity.Filter is LookupNormCropFilter);
      if (pos != -1)
      {
        LookupNormCropFilter filter = (LookupNormCropFilter)lookupEntities[pos].Filter;
        List<LookupNormCrop> entities = LoadingListManagerHelper<LookupNormCrop>.GetEntities(lookupEntities[pos].Entities);
        // Each closed generic type of QueryBusinessDataProviderBase has its own static
        // Description. The type arguments written here, with Guid in second place instead of the
        // Int32 used above, therefore decide which Description value InstanceFor receives.
        if (entities != null)
          module.InstanceFor<LookupNormCropDataProvider>(Lanlavik.Data.QueryBusinessDataProviderBase<LookupNormCropDataProvider, Guid, LookupNormCrop, LookupNormCropFilter, LookupNormCropFilter>.Description).AddToCache(filter, entities);
      }

      //Residus
      pos = lookupEntities.FindIndex(lookupEntity => lookupEntity.Filter is LookupResiduesFilter);
      if (pos != -1)
      {
        LookupResiduesFilter filter = (LookupResiduesFilter)lookupEntities[pos].Filter;
        List<LookupResidues> entities = LoadingListManagerHelper<LookupResidues>.GetEntities(lookupEntities[pos].Entities);
        if (entities != null)
          module.InstanceFor<LookupResiduesDataProvider>(Lanlavik.Data.QueryBusinessDataProviderBase<LookupResiduesDataProvider, Int32, LookupResidues, LookupResiduesFilter, LookupResiduesFilter>.Description).AddToCache(filter, entities);
      }

      //Repousse
      pos = lookupEntities.FindIndex(lookupEntity => lookupEntity.Filter is LookupRegrowthFilter);
      if (pos != -1)
      {
        LookupRegrowthFilter filter = (LookupRegrowthFilter)lookupEntities[pos].Filter;
        List<LookupRegrowth> entities = LoadingListManagerHelper<LookupRegrowth>.GetEntities(lookupEntities[pos].Entities);
        if (entities != null)
          module.InstanceFor<LookupRegrowthDataProvider>(Lanlavik.Data.QueryBusinessDataProviderBase<LookupRegrowthDataProvider, Int32, LookupRegrowth, LookupRegrowthFilter, LookupRegrowthFilter>.Description).AddToCache(filter, entities);
      }

      //Type de parcelle
      pos = lookupEntities.FindIndex(lookupEntity => lookupEntity.Filter is LookupPVPlotKindFilter);
      // The blocks don't depend on one another, so a missing plot-kind entry doesn't stop later
      // types from being cached.
      if (pos != -1)
      {
        LookupPVPlotKindFilter filter = (LookupPVPlotKindFilter)lookupEntities[pos].Filter;
        List<LookupPVPlotKind> entities = LoadingListManagerHelper<LookupPVPlotKind>.GetEntities(lookupEntities[pos].Entities);
        if (entities != null)
          module.InstanceFor<LookupPVPlotKindDataProvider>(Lanlavik.Data.QueryBusinessDataProviderBase<LookupPVPlotKindDataProvider, Int32, LookupPVPlotKind, LookupPVPlotKindFilter, LookupPVPlotKindFilter>.Description).AddToCache(filter, entities);
      }

      //Type d'objet
      pos = lookupEntities.FindIndex(lookupEntity => lookupEntity.Filter is LookupObjectKindFilter);
      if (pos != -1)
      {
        LookupObjectKindFilter filter = (LookupObjectKindFilter)lookupEntities[pos].Filter;
        List<LookupObjectKind> entities = LoadingListManagerHelper<LookupObjectKind>.GetEntities(lookupEntities[pos].Entities);
        // This is the only block whose second type argument is LookupObjectKindKey rather than
        // Int32 or Guid. When adding a block, take the arguments that belong to the new provider,
        // not those of a neighbouring block.
        if (entities != null)
          module.InstanceFor<LookupObjectKindDataProvider>(Lanlavik.Data.QueryBusinessDataProviderBase<LookupObjectKindDataProvider, LookupObjectKindKey, LookupObjectKind, LookupObjectKindFilter, LookupObjectKindFilter>.Description).AddToCache(filter, entities);
      }

      //Thématique
      pos = lookupEntities.FindIndex(lookupEntity => lookupEntity.Filter is LookupThemeFilter);
      if (pos != -1)
      {
        LookupThemeFilter filter = (LookupThemeFilter)lookupEntities[pos].Filter;
        List<LookupTheme> entities = LoadingListManagerHelper<LookupTheme>.GetEntities(lookupEntities[pos].Entities);
        if (entities != null)
          module.InstanceFor<LookupThemeDataProvider>(Lanlavik.Data.QueryBusinessDataProviderBase<LookupThemeDataProvider, Guid, LookupTheme, LookupThemeFilter, LookupThemeFilter>.Description).AddToCache(filter, entities);
      }

      //OADFertilizing
      pos = lookupEntities.FindIndex(lookupEntity => lookupEntity.Filter is LookupOADFertilizingFilter);
      if (pos != -1)
      {
        LookupOADFertilizingFilter filter = (LookupOADFertilizingFilter)lookupEntities[pos].Filter;
        List<LookupOADFertilizing> entities = LoadingListManagerHelper<LookupOADFertilizing>.GetEntities(lookupEntities[pos].Entities);
        if (entities != null)
          module.InstanceFor<LookupOADFertilizingDataProvider>(Lanlavik.Data.QueryBusinessDataProviderBase<LookupOADFertilizingDataProvider, Guid, LookupOADFertilizing, LookupOADFertilizingFilter, LookupOADFertilizingFilter>.Description).AddToCache(filter, entities);
      }

      //PACAssociatedPlotSpecification
      pos = lookupEntities.FindIndex(lookupEntity => lookupEntity.Filter is LookupPACAssociatedPlotSpecificationFilter);
      if (pos != -1)
      {
        LookupPACAssociatedPlotSpecificationFilter filter = (LookupPACAssociatedPlotSpecificationFilter)lookupEntities[pos].Filter;
        List<LookupPACAssociatedPlotSpecification> entities = LoadingListManagerHelper<LookupPACAssociatedPlotSpecification>.GetEntities(lookupEntities[pos].Entities);
        // Each search starts again from the front of the list, so an entry matched by an earlier
        // block can match here too if its filter is also of this type. With fourteen blocks, the
        // list can be scanned up to fourteen times.
        if (entities != null)
          module.InstanceFor<LookupPACAssociatedPlotSpecificationDataProvider>(Lanlavik.Data.QueryBusinessDataProviderBase<LookupPACAssociatedPlotSpecificationDataProvider, Guid, LookupPACAssociatedPlotSpecification, LookupPACAssociatedPlotSpecificationFilter, LookupPACAssociatedPlotSpecificationFilter>.Description).AddToCache(filter, entities);
      }

      //PACSpecification
      pos = lookupEntities.FindIndex(lookupEntity => lookupEntity.Filter is LookupPACSpecificationFilter);
      if (pos != -1)
      {
        LookupPACSpecificationFilter filter = (LookupPACSpecificationFilter)lookupEntities[pos].Filter;
        List<LookupPACSpecification> entities = LoadingListManagerHelper<LookupPACSpecification>.GetEntities(lookupEntities[pos].Entities);
        if (entities != null)
          module.InstanceFor<LookupPACSpecificationDataProvider>(Lanlavik.Data.QueryBusinessDataProviderBase<LookupPACSpecificationDataProvider, Guid, LookupPACSpecification, LookupPACSpecificationFilter, LookupPACSpecificationFilter>.Description).AddToCache(filter, entities);
      }

      //SIECrop
      pos = lookupEntities.FindIndex(lookupEntity => lookupEntity.Filter is LookupSIECropFilter);
      if (pos != -1)
      {
        LookupSIECropFilter filter = (LookupSIECropFilter)lookupEntities[pos].Filter;
        List<LookupSIECrop> entities = LoadingListManagerHelper<LookupSIECrop>.GetEntities(lookupEntities[pos].Entities);
        if (entities != null)
          module.InstanceFor<LookupSIECropDataProvider>(Lanlavik.Data.QueryBusinessDataProviderBase<LookupSIECropDataProvider, Guid, LookupSIECrop, LookupSIECropFilter, LookupSIECropFilter>.Description).AddToCache(filter, entities);
      }

      //ActiveSubstance
      pos = lookupEntities.FindIndex(lookupEntity => lookupEntity.Filter is LookupActiveSubstanceFilter);
      if (pos != -1)
      {
        LookupActiveSubstanceFilter filter = (LookupActiveSubstanceFilter)lookupEntities[pos].Filter;
        List<LookupActiveSubstance> entities = LoadingListManagerHelper<LookupActiveSubstance>.GetEntities(lookupEntities[pos].Entities);
        if (entities != null)
          module.InstanceFor<LookupActiveSubstanceDataProvider>(Lanlavik.Data.QueryBusinessDataProviderBase<LookupActiveSubstanceDataProvider, Guid, LookupActiveSubstance, LookupActiveSubstanceFilter, LookupActiveSubstanceFilter>.Description).AddToCache(filter, entities);
      }

      //Specification
      pos = lookupEntities.FindIndex(lookupEntity => lookupEntity.Filter is LookupSpecificationFilter);
      if (pos != -1)
      {
        LookupSpecificationFilter filter = (LookupSpecificationFilter)lookupEntities[pos].Filter;
        List<LookupSpecification> entities = LoadingListManagerHelper<LookupSpecification>.GetEntities(lookupEntities[pos].Entities);
        if (entities != null)
          module.InstanceFor<LookupSpecificationDataProvider>(Lanlavik.Data.QueryBusinessDataProviderBase<LookupSpecificationDataProvider, Guid, LookupSpecification, LookupSpecificationFilter, LookupSpecificationFilter>.Description).AddToCache(filter, entities);
      }

      //LookupSoilAnalysis
      pos = lookupEntities.FindIndex(lookupEntity => lookupEntity.Filter is LookupSoilAnalysisFilter);
      if (pos != -1)
      {
        LookupSoilAnalysisFilter filter = (LookupSoilAnalysisFilter)lookupEntities[pos].Filter;
        List<LookupSoilAnalysis> entities = LoadingListManagerHelper<LookupSoilAnalysis>.GetEntities(lookupEntities[pos].Entities);
        // Last of the fourteen blocks. A new lookup type follows the same pattern with its own
        // filter, entity and provider types, and it is then found wherever it sits in the list.
        if (entities != null)
          module.InstanceFor<LookupSoilAnalysisDataProvider>(Lanlavik.Data.QueryBusinessDataProviderBase<LookupSoilAnalysisDataProvider, Guid, LookupSoilAnalysis, LookupSoilAnalysisFilter, LookupSoilAnalysisFilter>.Description).AddToCache(filter, entities);
      }

      #endregion

    }

    #endregion
  }
}
