/*
 * Chooses which import wizard step to show when the visual layer asks for one, and fills in the
 * entity's recognition lists before their association steps appear. Each association helper asks
 * _importVisualCommunication for the recognitions of one concept, but only while the list on
 * CurrentEntity.IEAssociations is still unset or empty. It then loads the business entities those
 * recognitions point to through a lookup data provider, at BusinessFull level. The handler ends
 * with WizardManager.GotoStep, and for the wait step it then sets up and starts WizardWaitManager.
 */
using System;
using Lanlavik.Data;
using Lanlavik.Windows.Data;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Import;
using Lanlavik.Windows.Data.PropertyDescription;
using LookupCrop = Lanlavik.PV.Common.List.Crop.LookupCrop;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.Import.WizardImport;
using Lanlavik.PV.Core.List.AnimalCategory;
using Lanlavik.PV.Core.Mobility;
using Lanlavik.PV.Common;
using Lanlavik.PV.Core.Contracts;
using Lanlavik.PV.Core.List.Operation;
using Lanlavik.PV.Core.List.Target;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Common.List.Target;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Core.Third;
using UnitRecognition = Lanlavik.PV.Common.Import.UnitRecognition;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Third;
using System.Globalization;

namespace Lanlavik.PV.Core.Import
{
	/// <summary>
	/// Module d'import
	/// </summary>
	public partial class WizardImportModule
	{
		#region Private Method

		/// <summary>
		/// Lorsqu'une étape est affichée la valeur du paramètre "WizardManager.CurrentStepId"
		/// sert à afficher le contenu souhaité.
		/// </summary>
		private void ImportVisualCommunication_NeedDisplayStep(object sender, StepIdEventArgs e)
		{
			// Each switch branch either sets the step or returns early, and an unmatched id falls
			// to Unknown, so GotoStep never gets null here.
			WizardStepId wizardStepId = null;

			switch (e.StepId)
			{
				case "FileChoice":
					wizardStepId = FileChoice;
					FileChoiceDisplay();
					break;
				case "Options":
					wizardStepId = ImportOptions;
					NeedDisplayOption();
					break;
				case "DataChoice":
					DataChoiceDisplay();
					wizardStepId = DataChoice;
					break;
				//Pas 3 import scriptées.
				case "StepAssoCity":
					wizardStepId = AssoCity;
					break;
				case "StepAssoJuridicalStatus":
					wizardStepId = AssoJuridicalStatus;
					break;
				case "WaitImport":
					wizardStepId = WaitImport;
					break;
				case "Log":
					// The wait manager is stopped before the log step is shown, and the report
					// details are then computed from what the visual layer returns through
					// OnNeedReport.
					WizardWaitManager.Stop();
					wizardStepId = Log;
					CurrentItem.ComputeReportInfos(_importVisualCommunication.OnNeedReport());
					break;
				case "StepAssoFarmLaborKind":
					wizardStepId = AssoFarmLaborKind;
					break;
				case "StepAssoCrop":
					wizardStepId = AssoCrop;
					break;
				case "StepAssoDestructionMode":
					wizardStepId = AssoDestructionMode;
					break;
				case "StepAssoResidue":
					wizardStepId = AssoResidue;
					break;
				case "StepAssoUnit":
					wizardStepId = AssoUnit;
					break;
				case "StepAssoPlot":
					// When no plot recognitions exist, the plot step is skipped: NextStep runs
					// under the wait status and the method returns before GotoStep, so AssoPlot is
					// never shown. The finally block turns the wait status off even if NextStep
					// throws.
					var recognitionFields = GetRecoFields();
					if (recognitionFields == null || recognitionFields.Count <= 0)
					{
						try
						{
							Wait.EnableWaitStatus();
							_importVisualCommunication.NextStep();
						}
						finally
						{
							Wait.DisableWaitStatus();
						}
						return;
					}
					wizardStepId = AssoPlot;
					break;
				case "StepAssoLaboratory":
					wizardStepId = AssoLaboratory;
					break;
				case "StepAssoExternalThird":
					wizardStepId = AssoExternalThird;
					break;
				case "StepAssoFarmingKind":
					wizardStepId = AssoFarmingKind;
					break;
				case "StepAssoSupply":
					AssoSupplyDisplay();
					wizardStepId = AssoSupply;
					break;
				case "StepAssoSupplier":
					wizardStepId = AssoSupplier;
					break;
				case "StepAssoOperation":
					AssoOperationDisplay();
					wizardStepId = AssoOperation;
					break;
				case "StepAssoTarget":
					AssoTargetDisplay();
					wizardStepId = AssoTarget;
					break;
				case "StepAssoAnimalCategory":
					// Animal categories follow the same pattern as the other association helpers,
					// written inline: fetch only when the list is unset or empty, then preload the
					// referenced categories.
					if (CurrentEntity.IEAssociations.RecoAnimalCategories == null ||
						CurrentEntity.IEAssociations.RecoAnimalCategories.Count == 0)
					{
						CurrentEntity.IEAssociations.RecoAnimalCategories =
							(List<AnimalCategoryRecognition>)_importVisualCommunication.GetIEAssociation(Concept.AnimalCategory);

						if (CurrentEntity.IEAssociations.RecoAnimalCategories != null &&
							CurrentEntity.IEAssociations.RecoAnimalCategories.Count > 0)
						{
							// Recognitions without a BusinessId are ignored, and the HashSet drops
							// duplicates. For example, ids A, A and one missing give the set {A}.
							HashSet<Guid> animalCategoryIds = new HashSet<Guid>(CurrentEntity.IEAssociations.RecoAnimalCategories.
								Where(item => item.BusinessId.HasValue).Select(item1 => item1.BusinessId.Value));
							var lookupAnimalCategoryDataProvider =
								InstanceFor<LookupAnimalCategoryDataProvider>(LookupAnimalCategoryDataProvider.Description);

							var animalCategoryFilter = new Common.List.AnimalCategory.LookupAnimalCategoryFilter()
							{
								LoadingLevel = LoadingLevel.BusinessFull,
								IdsToLoad = animalCategoryIds,
								DataKinds = DataKinds.BusinessData
							};
							lookupAnimalCategoryDataProvider.GetEntities(animalCategoryFilter);
						}
					}
					wizardStepId = AssoAnimalCategory;
					break;
				case "StepAssoFarmLabor":
					AssoFarmLaborDisplay();
					wizardStepId = AssoFarmLabor;
					break;
				case "StepAssoEquipment":
					AssoEquipmentDisplay();
					wizardStepId = AssoEquipment;
					break;
				default:
					wizardStepId = Unknown;
					break;
			}



			//En cas d'affichage d'un WaitImport, ne pas changer cette étape pour éviter la saturation de la pile de BCK
			if (wizardStepId == WaitImport)
			{
				WizardManager.GotoStep(wizardStepId, false);
			}
			else
			{
				WizardManager.GotoStep(wizardStepId);
			}

			// This runs after GotoStep, so the wait step is already current. While a package is
			// being read, progress is indeterminate and not automatic; otherwise it is automatic
			// and determinate. The current mobility mode is handed to the wait manager as its
			// callback argument before Start.
			if (wizardStepId == WaitImport)
			{
				if (_importVisualCommunication.GetIsReadingPackage())
				{
					WizardWaitManager.IsAutomatic = false;
					WizardWaitManager.IsWaitIndeterminate = true;
				}
				else
				{
					WizardWaitManager.IsAutomatic = true;
					WizardWaitManager.IsWaitIndeterminate = false;
				}
				WizardWaitManager.ArgumentTreatmentCallback = OrganismMobilityModeManager.CurrentMode;
				WizardWaitManager.Start();
			}
		}

		/// <summary>
		/// Fills the target recognitions on first display. A list that already holds items is left
		/// untouched, so returning to the step does not fetch again. The referenced targets are
		/// then loaded by id and the result goes to CheckBusinessResult.
		/// </summary>
		private void AssoTargetDisplay()
		{
			if (CurrentEntity.IEAssociations.RecoTargets == null || CurrentEntity.IEAssociations.RecoTargets.Count == 0)
			{
				CurrentEntity.IEAssociations.RecoTargets =
					(List<TargetRecognition>)_importVisualCommunication.GetIEAssociation(Concept.Target);

				if (CurrentEntity.IEAssociations.RecoTargets != null && CurrentEntity.IEAssociations.RecoTargets.Count > 0)
				{
					HashSet<Guid>
						ids = new HashSet<Guid>(
							CurrentEntity.IEAssociations.RecoTargets.Where(item => item.BusinessId.HasValue)
								.Select(item1 => item1.BusinessId.Value));
					var lookupTargetDataProvider =
						InstanceFor<LookupTargetDataProvider>(LookupTargetDataProvider.Description);

					var filter = new Common.List.Target.LookupTargetFilter()
					{
						LoadingLevel = LoadingLevel.BusinessFull,
						IdsToLoad = ids,
						DataKinds = DataKinds.BusinessData
					};
					CheckBusinessResult(lookupTargetDataProvider.GetEntities(filter));
				}
			}
		}

		/// <summary>
		/// Same flow as the targets, for operations: fetch only when empty, then load the
		/// referenced operations by id and check the result.
		/// </summary>
		private void AssoOperationDisplay()
		{
			if (CurrentEntity.IEAssociations.RecoOperations == null ||
				CurrentEntity.IEAssociations.RecoOperations.Count == 0)
			{
				CurrentEntity.IEAssociations.RecoOperations =
					(List<OperationRecognition>)_importVisualCommunication.GetIEAssociation(Concept.Operation);

				if (CurrentEntity.IEAssociations.RecoOperations != null &&
					CurrentEntity.IEAssociations.RecoOperations.Count > 0)
				{
					HashSet<Guid> ids = new HashSet<Guid>(
						CurrentEntity.IEAssociations.RecoOperations.Where(item => item.BusinessId.HasValue)
							.Select(item1 => item1.BusinessId.Value));
					var lookupOperationDataProvider =
						InstanceFor<LookupOperationDataProvider>(LookupOperationDataProvider.Description);

					var filter = new Common.List.Operation.LookupOperationFilter()
					{
						LoadingLevel = LoadingLevel.BusinessFull,
						IdsToLoad = ids,
						DataKinds = DataKinds.BusinessData
					};
					CheckBusinessResult(lookupOperationDataProvider.GetEntities(filter));
				}
			}
		}

		/// <summary>
		/// Fills the supply recognitions on first display. With exactly one farm group in
		/// _defaultFilter, each recognition gets a category, the referenced supplies are loaded,
		/// and those owned by another group are cleared. With zero or several groups, every
		/// recognition is reset to New with an empty id instead.
		/// </summary>
		private void AssoSupplyDisplay()
		{
			if (CurrentEntity.IEAssociations.RecoSupplies == null ||
				CurrentEntity.IEAssociations.RecoSupplies.Count == 0)
			{
				CurrentEntity.IEAssociations.RecoSupplies =
					(List<SupplyRecognition>)_importVisualCommunication.GetIEAssociation(Concept.Product);
				// The single-group test is what lets EmptySupplySave take First() of FarmGroupIds.
				if (_defaultFilter.FarmGroupIds.Count==1)
				{
					if (CurrentEntity.IEAssociations.RecoSupplies != null && CurrentEntity.IEAssociations.RecoSupplies.Count > 0)
					{
						foreach (var supplyRecoView in CurrentItem.IEAssociations.RecoSupplies)
						{
							supplyRecoView.BeginEdit();
							// The supply kind is written out as an invariant string, parsed back
							// as a SupplyKinds value and mapped to its master SupplyCategories
							// value. BeginEdit and EndEdit wrap this change.
							supplyRecoView.SupplyCategoryEnum=
							EnumHelperPV.MasterEnumValueOf<Common.Supply.SupplyCategories, Common.SupplyKinds>(EnumHelperPV.EnumValueOf<Common.SupplyKinds>(supplyRecoView.SupplyKind.Value.ToString(CultureInfo.InvariantCulture)));
							supplyRecoView.EndEdit();
							}
						HashSet<Guid>
							supplyIds = new HashSet<Guid>(
								CurrentItem.IEAssociations.RecoSupplies.Where(item => !item.BusinessId.IsNullOrEmpty()).Select(item1 => item1.BusinessId.Value));
						// The lookup covers only the phytosanitary, fertilizer, packaging and
						// unique cost categories, combined as flags.
						Common.Supply.LookupSupplyFilter supplyFilter = new Common.Supply.LookupSupplyFilter
						{
							LoadingLevel = LoadingLevel.BusinessFull,
							IdsToLoad = supplyIds,
							DataKinds = DataKinds.BusinessData,
							SupplyCategories = Common.Supply.SupplyCategories.Phytosanitary |
							 Common.Supply.SupplyCategories.Fertilizer | Common.Supply.SupplyCategories.Packaging
							 | Common.Supply.SupplyCategories.UniqueCost
						};
						var supplyReturn =
							InstanceFor<LookupSupplyDataProvider>(LookupSupplyDataProvider.Description).
								GetEntities(supplyFilter);
						// Group clearing runs only when the lookup succeeded and returned
						// supplies, while CheckBusinessResult receives the result in every case.
						if (supplyReturn.IsSuccess && supplyReturn.Value.IsNotNullOrEmpty())
						{
							EmptySupplySave(supplyReturn.Value);
						}
					CheckBusinessResult(supplyReturn);
				}
				}
				else
				{
					if (CurrentEntity.IEAssociations.RecoSupplies != null)
					foreach (SupplyRecognition view in CurrentEntity.IEAssociations.RecoSupplies)
					{
						// Here the id is set to Guid.Empty, not null, and the state goes back to
						// New so the item is treated as unmatched.
						view.BusinessId = Guid.Empty;
						view.State=RecognitionState.New;
					}
				}
			}
		}
		/// <summary>
		/// Same fetch-then-preload flow for equipment, with no category restriction on the lookup.
		/// </summary>
		private void AssoEquipmentDisplay()
		{
			if (CurrentEntity.IEAssociations.RecoEquipments == null ||
			    !CurrentEntity.IEAssociations.RecoEquipments.Any())
			{
				CurrentEntity.IEAssociations.RecoEquipments =
					(List<EquipmentRecognition>)_importVisualCommunication.GetIEAssociation(Concept.Equipment);

				if (!EnumerableHelper.IsNullOrEmpty(CurrentEntity.IEAssociations.RecoEquipments))
				{
						// Ids are filtered with IsNullOrEmpty before the set is built, so only
						// referenced equipment is requested.
						HashSet<Guid>
							equipmentIds = new HashSet<Guid>(
								CurrentEntity.IEAssociations.RecoEquipments.Where(item => !item.BusinessId.IsNullOrEmpty()).Select(item1 => item1.BusinessId.Value));
						var equipmentFilter = new Common.Equipment.LookupEquipmentFilter
						{
							LoadingLevel = LoadingLevel.BusinessFull,
							IdsToLoad = equipmentIds,
							DataKinds = DataKinds.BusinessData
						};
						var equipmentReturn =
							InstanceFor<Core.Equipment.LookupEquipmentDataProvider>(Core.Equipment.LookupEquipmentDataProvider.Description).
								GetEntities(equipmentFilter);
					CheckBusinessResult(equipmentReturn);
				}
				}
			}

		/// <summary>
		/// Farm labor recognitions are resolved as thirds: the lookup goes through the third data
		/// provider, limited to the FarmLabor category.
		/// </summary>
		private void AssoFarmLaborDisplay()
		{
			if (CurrentEntity.IEAssociations.RecoFarmLabors == null ||
			    !CurrentEntity.IEAssociations.RecoFarmLabors.Any())
			{
				CurrentEntity.IEAssociations.RecoFarmLabors =
					(List<FarmLaborRecognition>)_importVisualCommunication.GetIEAssociation(Concept.FarmLabor);

				if (!EnumerableHelper.IsNullOrEmpty(CurrentEntity.IEAssociations.RecoFarmLabors))
				{
						HashSet<Guid>
							farmLaborIds = new HashSet<Guid>(
								CurrentEntity.IEAssociations.RecoFarmLabors
								.Where(item => !item.BusinessId.IsNullOrEmpty()).Select(item1 => item1.BusinessId.Value));
						var farmLaborFilter = new Common.Third.LookupThirdFilter
						{
							LoadingLevel = LoadingLevel.BusinessFull,
							IdsToLoad = farmLaborIds,
							DataKinds = DataKinds.BusinessData,
							ThirdCategories=ThirdCategories.FarmLabor
						};
						var farmLaborReturn =
							InstanceFor<LookupThirdDataProvider>(LookupThirdDataProvider.Description).
								GetEntities(farmLaborFilter);
					CheckBusinessResult(farmLaborReturn);
				}
				}
			}

		/// <summary>
		/// Clears supply recognitions that point at a supply owned by a farm group other than the
		/// single one in _defaultFilter. A supply with no group is kept. For example, with filter
		/// group G and looked-up S1 in G, S2 in H and S3 with no group, only recognitions pointing
		/// to S2 are reset.
		/// </summary>
		private void EmptySupplySave(IEnumerable<Common.Supply.LookupSupply> lookupSupplies)
		{
			var supplyToEmpty =
				lookupSupplies.Where(item => !item.FarmGroupId.IsNullOrEmpty() && item.FarmGroupId != _defaultFilter.FarmGroupIds.First()).Select(item => item.Id).ToList();

			foreach (var supplyRecoView in CurrentItem.IEAssociations.RecoSupplies)
			{
				var businessId = supplyRecoView.BusinessId;
				if (businessId != null && supplyToEmpty.Contains(businessId.Value))
				{
					// Category, id and state are written with SetValueWithoutEdit, so no edit
					// cycle is opened. SupplyCategoryEnum is also set to 0 so both category values
					// agree.
					supplyRecoView.SetValueWithoutEdit(SupplyRecognitionView.SupplyCategoryProperty, 0);
					supplyRecoView.SupplyCategoryEnum = 0;
					supplyRecoView.SetValueWithoutEdit(SupplyRecognitionView.BusinessIdProperty, (Guid?)null);
					supplyRecoView.SetValueWithoutEdit(RecognitionBaseView<Common.Import.SupplyRecognition>.StateProperty, RecognitionState.New);
				}
			}
		}

		/// <summary>
		/// Returns the plot recognitions and fetches them only while the list is null. An empty
		/// list stored once counts as filled, so later calls return it without fetching, and the
		/// plot step is skipped again.
		/// </summary>
		private List<PlotRecognition> GetRecoFields()
		{
			if (CurrentEntity.IEAssociations.RecoPlots == null)
			{
				var fields = (List<PlotRecognition>)_importVisualCommunication.GetIEAssociation(Concept.Plot);
				CurrentEntity.IEAssociations.RecoPlots = fields;

				if (CurrentEntity.IEAssociations.RecoPlots != null &&
					CurrentEntity.IEAssociations.RecoPlots.Count > 0)
				{
					Common.Parcels.Plot.LookupPlotFilter filter = new Common.Parcels.Plot.LookupPlotFilter();
					// Only recognitions in the Existing state are loaded, by their PlotId.
					var ids = CurrentEntity.IEAssociations.RecoPlots
						.Where(item => item.State == RecognitionState.Existing)
						.Select(plot => plot.PlotId.Value).ToList();
					filter.IdsToLoad = new HashSet<Guid>(ids);
					filter.LoadingLevel = LoadingLevel.BusinessFull;
					BusinessResult result;
					// Unlike the other lookups, this one uses ContextDescription and the overload
					// with an out result, which is checked right after.
					InstanceFor<LookupMainPlotDataProvider>(LookupMainPlotDataProvider.ContextDescription).GetEntities(
						filter, out result);
					CheckBusinessResult(result);
				}

				// fields is the same list that was just stored on the entity, so both calls return
				// the same instance.
				return fields;
			}

			return CurrentEntity.IEAssociations.RecoPlots;
		}

		#endregion
	}
}
