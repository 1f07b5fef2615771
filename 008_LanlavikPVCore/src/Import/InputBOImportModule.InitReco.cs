/*
 * Keeps the recognition lists of an import's association view (crops, units, supplies, operations
 * and eight other concepts) in step with the variables chosen for the current import concept.
 * LoadAssociableConcept asks the variable lookup which concepts the current import concept's
 * variables belong to and asks the associable-concept lookup for those concepts. For each concept
 * that lookup returns, it either loads that concept's recognition data or gives it an empty list.
 * ClearDeletedReco empties the lists of the concept tied to a removed variable, and InitReco
 * replaces any null list with an empty one. Both LoadAssociableConcept and ClearDeletedReco
 * invalidate the associable-concept provider's cached queries so the next lookup is rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.List.AnimalCategory;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Core.Import.WizardImport;
using Lanlavik.PV.Core.List.AnimalCategory;
using Lanlavik.PV.Core.List.Operation;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Core.UIEntityForm;

namespace Lanlavik.PV.Core.Import
{
  #region InputBOImportModule
  public partial class InputBOImportModule : PVModule<ImportParameters, ImportParametersView>
  {
    #region Init Reco
    /// <summary>
    /// Called with the variable being removed; clears the recognition lists for that variable's
    /// concept and then refreshes the associated-concept state.
    /// </summary>
    private void ClearDeletedReco(IEAssociationsView ieAssociation, ImportVariableView importVariable)
    {
      // Both collections hold only the given variable, so the filter below keeps that variable and
      // yields a set with its single concept id.
      var variableIdsToLoad = new HashSet<EntityKey>() { importVariable.VariableConceptId };
      var variables = new List<ImportVariableView>() { importVariable };
      var conceptAssociable = new LookupIEVariableFilter()
      {
        ConceptId = CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ConceptId
      };
      // The variable lookup for the current import concept is run here and its business result
      // checked before any list is cleared.
      var result = InstanceFor<LookupIEVariableDataProvider>().GetEntities(conceptAssociable, out BusinessResult businessResult);
      CheckBusinessResult(businessResult);
      var conceptsVariableRemoved = new HashSet<int>(variables.Where(item => variableIdsToLoad.Contains(item.VariableConceptId)).Select(item => (int)item.Concept));
      // The eleven concepts with a recognition list on the association view; this matches the
      // eleven branches handled in ClearConceptsRecos.
      var allConcepts = new HashSet<int>() { (int)Common.Concept.Crop, (int)Common.Concept.JuridicalStatus, (int)Common.Concept.FarmLaborKind, (int)Common.Concept.DestructionMode,
        (int)Common.Concept.Residue, (int)Common.Concept.Unit, (int)Common.Concept.FarmingKind, (int)Common.Concept.Supply, (int)Common.Concept.Operation, (int)Common.Concept.Target, (int)Common.Concept.AnimalCategory };

      // If no concept could be derived from the variable, every recognition list is emptied
      // instead of just one.
      if (conceptsVariableRemoved.IsEmpty())
      {
        ClearConceptsRecos(ieAssociation, allConcepts);
      }
      else
      {
        ClearConceptsRecos(ieAssociation, conceptsVariableRemoved);
      }

      // Cached associable-concept queries are dropped before UpdateAssociatedConcept runs, so any
      // lookup it makes through that provider is fetched again.
      InstanceFor<LookupAssociableConceptDataProvider>().InvalidateAllQueries();
      UpdateAssociatedConcept(ieAssociation);
    }

    /// <summary>
    /// Empties, in place, the recognition list of each concept id in the set; the list objects are
    /// kept, so other references to them also see them empty.
    /// </summary>
    private static void ClearConceptsRecos(IEAssociationsView ieAssociation, HashSet<int> idsConcept)
    {
      // A null association or a null or empty id set makes the call a no-op.
      if (ieAssociation == null || idsConcept.IsNullOrEmpty())
      {
        return;
      }
      // Ids matching none of the eleven concepts fall through every branch and are ignored; a null
      // list is left null rather than created.
      foreach (var idConcept in idsConcept)
      {
        if (idConcept == (int)Common.Concept.Crop)
        {
          if (ieAssociation.RecoCrops != null) ieAssociation.RecoCrops.Clear();
        }
        else if (idConcept == (int)Common.Concept.JuridicalStatus)
        {
          if (ieAssociation.RecoJuridicalStatus != null) ieAssociation.RecoJuridicalStatus.Clear();
        }
        else if (idConcept == (int)Common.Concept.FarmLaborKind)
        {
          if (ieAssociation.RecoFarmLaborKind != null) ieAssociation.RecoFarmLaborKind.Clear();
        }
        else if (idConcept == (int)Common.Concept.DestructionMode)
        {
          if (ieAssociation.RecoDestructionModes != null) ieAssociation.RecoDestructionModes.Clear();
        }
        else if (idConcept == (int)Common.Concept.Residue)
        {
          if (ieAssociation.RecoResidues != null) ieAssociation.RecoResidues.Clear();
        }
        else if (idConcept == (int)Common.Concept.Unit)
        {
          if (ieAssociation.RecoUnits != null) ieAssociation.RecoUnits.Clear();
        }
        else if (idConcept == (int)Common.Concept.FarmingKind)
        {
          if (ieAssociation.RecoFarmingKinds != null) ieAssociation.RecoFarmingKinds.Clear();
        }
        else if (idConcept == (int)Common.Concept.Target)
        {
          if (ieAssociation.RecoTargets != null) ieAssociation.RecoTargets.Clear();
        }
        else if (idConcept == (int)Common.Concept.Operation)
        {
          if (ieAssociation.RecoOperations != null) ieAssociation.RecoOperations.Clear();
        }
        else if (idConcept == (int)Common.Concept.Supply)
        {
          if (ieAssociation.RecoSupplies != null) ieAssociation.RecoSupplies.Clear();
        }
        else if (idConcept == (int)Common.Concept.AnimalCategory)
        {
          if (ieAssociation.RecoAnimalCategories != null) ieAssociation.RecoAnimalCategories.Clear();
        }
      }
    }

    /// <summary>
    /// Ensures every recognition list exists: each null list is replaced by a new empty one, and
    /// lists that already exist, empty or not, are kept untouched.
    /// </summary>
    private static void InitReco(IEAssociationsView ieAssociation)
    {
      // The null checks read through the view's properties, while the assignments write to the
      // underlying Entity.
      if (ieAssociation.RecoCrops == null)
      {
        ieAssociation.Entity.RecoCrops = new List<CropRecognition>();
      }

      if (ieAssociation.RecoFarmLaborKind == null)
      {
        ieAssociation.Entity.RecoFarmLaborKind = new List<FarmLaborKindRecognition>();
      }

      if (ieAssociation.RecoJuridicalStatus == null)
      {
        ieAssociation.Entity.RecoJuridicalStatus = new List<JuridicalStatusRecognition>();
      }

      if (ieAssociation.RecoDestructionModes == null)
      {
        ieAssociation.Entity.RecoDestructionModes = new List<DestructionModeRecognition>();
      }

      if (ieAssociation.RecoResidues == null)
      {
        ieAssociation.Entity.RecoResidues = new List<ResidueRecognition>();
      }

      if (ieAssociation.RecoUnits == null)
      {
        ieAssociation.Entity.RecoUnits = new List<UnitRecognition>();
      }

      if (ieAssociation.RecoFarmingKinds == null)
      {
        ieAssociation.Entity.RecoFarmingKinds = new List<FarmingKindRecognition>();
      }

      if (ieAssociation.RecoTargets == null)
      {
        ieAssociation.Entity.RecoTargets = new List<TargetRecognition>();
      }

      if (ieAssociation.RecoOperations == null)
      {
        ieAssociation.Entity.RecoOperations = new List<OperationRecognition>();
      }

      if (ieAssociation.RecoSupplies == null)
      {
        ieAssociation.Entity.RecoSupplies = new List<SupplyRecognition>();
      }

      if (ieAssociation.RecoAnimalCategories == null)
      {
        ieAssociation.Entity.RecoAnimalCategories = new List<AnimalCategoryRecognition>();
      }
    }

    /// <summary>
    /// Works out which concepts can be associated for the import's current concept and prepares
    /// their recognition lists. AssociatedConceptId ends as 0 in three cases: the variable list is
    /// null, no variable is associated, or the associable-concept lookup fails or returns nothing.
    /// </summary>
    private void LoadAssociableConcept(ImportParametersView currentItem)
    {
      if (currentItem.ImportConcepts.CurrentItem.ImportVariables != null)
      {
        // The cache is invalidated before the filter is built, so the lookup below is not served
        // from an earlier query.
        InstanceFor<LookupAssociableConceptDataProvider>().InvalidateAllQueries();
        // A variable whose IsAssociated is null counts as not associated; the set holds the PV ids
        // of the associated variables.
        var variableIdsToLoad = new HashSet<Guid>(currentItem.ImportConcepts.CurrentItem.ImportVariables.Where(importVariable => importVariable.IsAssociated.GetValueOrDefault()).Select(importVariable => importVariable.VariablePVId));

        if (variableIdsToLoad.Any())
        {
          var conceptAssociable = new LookupIEVariableFilter()
          {
            ConceptId = currentItem.ImportConcepts.CurrentItem.ConceptId
          };
          var result = InstanceFor<LookupIEVariableDataProvider>().GetEntities(conceptAssociable, out BusinessResult variableBusinessResult);
          CheckBusinessResult(variableBusinessResult);
          // idsToLoad takes every concept id among the concept's variables, while idsToDisplay
          // keeps only those whose variable id is associated. Example: variables A (Crop) and B
          // (Unit) with only A associated give IdsToLoad {Crop, Unit} and IdsToDisplay {Crop}.
          var idsToLoad = new HashSet<int>(result.Select(itemConcept => itemConcept.ConceptId));
          var idsToDisplay = new HashSet<int>(result.Where(item => variableIdsToLoad.Contains(item.Id)).Select(item => item.ConceptId));
          var filter = new LookupAssociableConceptFilter()
          {
            ImportId = currentItem.Id,
            LoadingLevel = LoadingLevel.Max,
            IdsToDisplay = idsToDisplay,
            IdsToLoad = idsToLoad
          };

          var resultAssociableConcepts = InstanceFor<LookupAssociableConceptDataProvider>().GetEntities(filter);
          // The first returned concept becomes the current associated concept; the loop then
          // visits every returned concept.
          if (CheckBusinessResult(resultAssociableConcepts) && resultAssociableConcepts.Value.Any())
          {
            currentItem.AssociatedConceptId = resultAssociableConcepts.Value.First().Id;
            var businessResult = new BusinessResult();
            foreach (var itemAssociableConcept in resultAssociableConcepts.Value)
            {
              // The concept id is cast to Common.Concept; ids outside the listed cases match no
              // case and are skipped.
              switch ((Common.Concept)itemAssociableConcept.Id)
              {
                case Common.Concept.Crop:
                  // Pattern for most cases: an existing list, even an empty one, triggers loading
                  // of that concept's recognition data, while a null list is only replaced by an
                  // empty one.
                  if (currentItem.IEAssociations.RecoCrops != null)
                  {
                    businessResult = LoadCropsReco(currentItem);
                    CheckBusinessResult(businessResult);
                  }
                  else
                  {
                    currentItem.IEAssociations.Entity.RecoCrops = new List<CropRecognition>();
                  }
                  break;
                case Common.Concept.JuridicalStatus:
                  if (currentItem.IEAssociations.RecoJuridicalStatus != null)
                  {
                    businessResult = LoadJuridicalStatusReco(currentItem);
                    CheckBusinessResult(businessResult);
                  }
                  else
                  {
                    currentItem.IEAssociations.Entity.RecoJuridicalStatus = new List<JuridicalStatusRecognition>();
                  }
                  break;
                case Common.Concept.FarmLaborKind:
                  if (currentItem.IEAssociations.RecoFarmLaborKind != null)
                  {
                    businessResult = LoadFarmLaborKindReco(currentItem);
                    CheckBusinessResult(businessResult);
                  }
                  else
                  {
                    currentItem.IEAssociations.Entity.RecoFarmLaborKind = new List<FarmLaborKindRecognition>();
                  }
                  break;
                case Common.Concept.DestructionMode:
                  // DestructionMode has no loader here; the list is only created when null.
                  if (currentItem.IEAssociations.RecoDestructionModes == null)
                  {
                    currentItem.IEAssociations.Entity.RecoDestructionModes = new List<DestructionModeRecognition>();
                  }
                  break;
                case Common.Concept.Residue:
                  if (currentItem.IEAssociations.RecoResidues != null)
                  {
                    businessResult = LoadResidueReco(currentItem);
                    CheckBusinessResult(businessResult);
                  }
                  else
                  {
                    currentItem.IEAssociations.Entity.RecoResidues = new List<ResidueRecognition>();
                  }
                  break;
                case Common.Concept.Unit:
                  if (currentItem.IEAssociations.RecoUnits != null)
                  {
                    businessResult = LoadUnitReco(currentItem);
                    CheckBusinessResult(businessResult);
                  }
                  else
                  {
                    currentItem.IEAssociations.Entity.RecoUnits = new List<UnitRecognition>();
                  }
                  break;
                case Common.Concept.FarmingKind:
                  if (currentItem.IEAssociations.RecoFarmingKinds != null)
                  {
                    // Unlike the other loaders, this one is called without the import item.
                    businessResult = LoadFarmingKindReco();
                    CheckBusinessResult(businessResult);
                  }
                  else
                  {
                    currentItem.IEAssociations.Entity.RecoFarmingKinds = new List<FarmingKindRecognition>();
                  }
                  break;
                case Common.Concept.Target:
                  if (currentItem.IEAssociations.RecoTargets != null)
                  {
                    businessResult = LoadTargetReco(currentItem);
                    CheckBusinessResult(businessResult);
                  }
                  else
                  {
                    currentItem.IEAssociations.Entity.RecoTargets = new List<TargetRecognition>();
                  }
                  break;
                case Common.Concept.Operation:
                  if (currentItem.IEAssociations.RecoOperations != null)
                  {
                    businessResult = LoadOperationReco(currentItem);
                    CheckBusinessResult(businessResult);
                  }
                  else
                  {
                    currentItem.IEAssociations.Entity.RecoOperations = new List<OperationRecognition>();
                  }
                  break;
                case Common.Concept.Supply:
                  // Supply differs from the other cases: an existing but empty list also goes to
                  // the else branch and is replaced by a new empty list, so LoadSupplyReco only
                  // runs when there is at least one supply entry.
                  if (currentItem.IEAssociations.RecoSupplies != null && currentItem.IEAssociations.RecoSupplies.Count > 0)
                  {
                    businessResult = LoadSupplyReco(currentItem);
                    CheckBusinessResult(businessResult);
                  }
                  else
                  {
                    currentItem.IEAssociations.Entity.RecoSupplies = new List<SupplyRecognition>();
                  }
                  break;
                case Common.Concept.AnimalCategory:
                  if (currentItem.IEAssociations.RecoAnimalCategories != null)
                  {
                    // The business result from the animal category load is assigned to
                    // businessResult here and is not passed to CheckBusinessResult.
                    businessResult = LoadAnimalCategoryReco(currentItem);
                  }
                  else
                  {
                    currentItem.IEAssociations.Entity.RecoAnimalCategories = new List<AnimalCategoryRecognition>();
                  }
                  break;
              }
            }
          }
          else
          {
            currentItem.AssociatedConceptId = 0;
            return;
          }
        }
        else
        {
          currentItem.AssociatedConceptId = 0;
          return;
        }
      }
      else
      {
        currentItem.AssociatedConceptId = 0;
      }
    }
    #endregion

    #region LoadReco

    /// <summary>
    /// Collects the distinct business ids of the animal category recognitions, skipping entries
    /// without one, and looks them up at maximum loading level with base data kinds. Only the
    /// lookup's BusinessResult is returned.
    /// </summary>
    private BusinessResult LoadAnimalCategoryReco(ImportParametersView currentItem)
    {
      BusinessResult bResult;
      // The HashSet removes repeats: recognitions with business ids X, X and null give IdsToLoad
      // {X}.
      var idsAnimalCategory = new HashSet<Guid>(currentItem.IEAssociations.RecoAnimalCategories.Where(itemAnimalCategory => itemAnimalCategory.BusinessId.HasValue).Select(itemAnimalCategory => itemAnimalCategory.BusinessId.Value));
      var resultAnimalCategories = InstanceFor<LookupAnimalCategoryDataProvider>().GetEntities(new LookupAnimalCategoryFilter() { LoadingLevel = LoadingLevel.Max, IdsToLoad = idsAnimalCategory, DataKinds = DataKinds.Base }, out bResult);
      return bResult;
    }

    /// <summary>
    /// Same pattern as the animal category loader, applied to supply recognitions.
    /// </summary>
    private BusinessResult LoadSupplyReco(ImportParametersView currentItem)
    {
      BusinessResult bResult;
      var idsSupply = new HashSet<Guid>(currentItem.IEAssociations.RecoSupplies.Where(itemSupply => itemSupply.BusinessId.HasValue).Select(itemSupply => itemSupply.BusinessId.Value));
      // The supply lookup is restricted to phytosanitary and animal supplies, combined as flags.
      var resultSupplies = InstanceFor<LookupSupplyDataProvider>().GetEntities(new LookupSupplyFilter() { LoadingLevel = LoadingLevel.Max, IdsToLoad = idsSupply, DataKinds = DataKinds.Base, SupplyCategories = SupplyCategories.Phytosanitary | SupplyCategories.Animal }, out bResult);
      return bResult;
    }

    /// <summary>
    /// Same pattern for operation recognitions: distinct non-null business ids, maximum loading
    /// level, base data kinds, and only the BusinessResult returned.
    /// </summary>
    private BusinessResult LoadOperationReco(ImportParametersView currentItem)
    {
      BusinessResult bResult;
      var idsOperation = new HashSet<Guid>(currentItem.IEAssociations.RecoOperations.Where(itemOperation => itemOperation.BusinessId.HasValue).Select(itemOperation => itemOperation.BusinessId.Value));
      var resultOperations = InstanceFor<LookupOperationDataProvider>().GetEntities(new LookupOperationFilter() { LoadingLevel = LoadingLevel.Max, IdsToLoad = idsOperation, DataKinds = DataKinds.Base }, out bResult);
      return bResult;
    }
    #endregion
  }
  #endregion
}
