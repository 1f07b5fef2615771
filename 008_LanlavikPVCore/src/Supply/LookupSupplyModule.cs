/*
 * Backs a supply lookup list that covers the phyto, fertilizer, seed and other-supply categories.
 * It loads its entries through LookupSupplyDataProvider and renders each entry as text. It can
 * turn a referential entry into a user-owned supply: it builds the matching domain object, saves
 * it through that category's input service, and swaps the provider's cached entry for a copy that
 * carries the new Id. Visibility properties and the add command all ask a shared footer notifier,
 * at different levels, which categories apply, and then check function-code rights. The add
 * command strips the categories the user may not create, asks the user to pick one when several
 * remain, and opens a creation form. When a supply is created, it invalidates the provider and
 * notifies again at the sync level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Right;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Rights;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Supply.Fertilizer;
using Lanlavik.PV.Common.Supply.OtherSupply;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.PV.Common.Supply.Seed;
using Lanlavik.PV.Common.List.Crop;
using System.Globalization;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Supply.Fertilizer;
using Lanlavik.PV.Core.Supply.Fertilizer.InputFertilizer;
using Lanlavik.PV.Core.Supply.OtherSupply;
using Lanlavik.PV.Core.Supply.OtherSupply.InputOtherSupply;
using Lanlavik.PV.Core.Supply.Phyto;
using Lanlavik.PV.Core.Supply.Phyto.InputPhyto;
using Lanlavik.PV.Core.Supply.Seed;
using Lanlavik.PV.Core.Supply.Seed.InputSeed;
using Lanlavik.Data;
using Lanlavik.Rights;

namespace Lanlavik.PV.Core.Supply
{
	/// <summary>
	/// The overridden members supply the data access, the entity-to-text rendering and the
	/// referential-to-user conversion for the generic lookup base, keyed by Guid.
	/// </summary>
	public class LookupSupplyModule : LookupReferentialModule<LookupSupplyModule, LookupSupply, LookupSupplyView, Guid, LookupSupplyFilter, LookupSupplyFilterView>
	{
		#region Variables membres
		/// <summary>
		/// Caches the last text built by ViewToText in import mode, so a later call can return it
		/// unchanged when no rebuild is triggered; it is reset to empty when a view has no name.
		/// </summary>
		private string _textDisplay = string.Empty;
		#endregion

		#region Properties

		/// <summary>
		/// Write when at least one creation right matches a category the notifier allows, Hidden
		/// otherwise. The args are filled by whoever handles the GetAuthorizations notification;
		/// CanExecute, SupplyCategories and SupplyKinds are read only after Notify returns.
		/// </summary>
		public RightType CanAddOverrideRightType
		{
			get
			{
				var footerNotifierEventArgs = new SupplyFooterNotifierEventArgs
				                              {
				                              	NotifierLevel = FooterNotifierLevel.GetAuthorizations
				                              };

				InstanceFor<UINotifier<SupplyFooterNotifierEventArgs>>(SupplyFooterNotifierDescriptions.SupplyFooterNotifierDescription).Notify(footerNotifierEventArgs);
				if (footerNotifierEventArgs.CanExecute)
				{
					var supplyCategories = footerNotifierEventArgs.SupplyCategories;
					// Each category yielded for the notifier's supply kinds is OR-ed into the
					// category flags, so a kind filter widens the set tested against rights below.
					foreach (var tmp in EnumHelperPV.MasterEnumValuesOf<SupplyCategories, SupplyKinds>(footerNotifierEventArgs.SupplyKinds))
					{
						supplyCategories |= tmp;
					}

					// Each function code is paired with one category: 41 and 42 with Fertilizer,
					// 43 and 45 with Seed, 44 with Phyto, 111 and 112 with OtherSupply. A category
					// set of None accepts any code. For example, categories = Seed with a creation
					// right only on 41 fails every term and falls through to Hidden.
					if ((((FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "41"))
						&& (supplyCategories == SupplyCategories.None || ((supplyCategories & SupplyCategories.Fertilizer) == SupplyCategories.Fertilizer)))
						|| ((FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "42"))
						&& (supplyCategories == SupplyCategories.None || ((supplyCategories & SupplyCategories.Fertilizer) == SupplyCategories.Fertilizer)))
						|| ((FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "43"))
						&& (supplyCategories == SupplyCategories.None || ((supplyCategories & SupplyCategories.Seed) == SupplyCategories.Seed)))
						|| ((FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "45"))
						&& (supplyCategories == SupplyCategories.None || ((supplyCategories & SupplyCategories.Seed) == SupplyCategories.Seed)))
						|| ((FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "44"))
						&& (supplyCategories == SupplyCategories.None || ((supplyCategories & SupplyCategories.Phyto) == SupplyCategories.Phyto)))
						|| ((FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "111"))
						&& (supplyCategories == SupplyCategories.None || ((supplyCategories & SupplyCategories.OtherSupply) == SupplyCategories.OtherSupply)))
						|| ((FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "112"))
						&& (supplyCategories == SupplyCategories.None || ((supplyCategories & SupplyCategories.OtherSupply) == SupplyCategories.OtherSupply)))))
					{
						return RightType.Write;
					}
					// The property is Hidden both when no right matches and, below, when the
					// notifier refuses execution.
					return RightType.Hidden;
				}
				return RightType.Hidden;
			}
		}

		/// <summary>
		/// The domain image column is shown read-only only to the Admin customer kind and hidden
		/// for every other kind.
		/// </summary>
		public RightType DomainImageIdRightType
		{
			get
			{
				if (FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.Admin)
				{
					return RightType.ReadOnly;
				}
				return RightType.Hidden;
			}
		}

		/// <summary>
		/// Stock is shown read-only either in the supply-count action status or when the parameters
		/// explicitly request stock display.
		/// </summary>
		public RightType AvailableStockRightType
		{
			get
			{
				if (((Params.ActionStatus == ActionStatuses.SupplyCount))
					|| (Params.IsStockDisplayed))
				{
					return RightType.ReadOnly;
				}
				return RightType.Hidden;
			}
		}

		/// <summary>
		/// Driven only by the IsBotanicalSpeciesDisplayed parameter flag.
		/// </summary>
		public RightType DisplayBotanicalSpeciesRightType
		{
			get
			{
				if (Params.IsBotanicalSpeciesDisplayed)
				{
					return RightType.ReadOnly;
				}
				return RightType.Hidden;
			}
		}

		/// <summary>
		/// Returns the command registered by AddSupplyCommandProperty, whose execution runs the
		/// static AddSupplyCommandProperty_Execute handler.
		/// </summary>
		public ViewCommand AddSupplyCommand
		{
			get
			{
				return GetValue<ViewCommand>(AddSupplyCommandProperty);
			}
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Constructeur.
		/// </summary>
		public LookupSupplyModule()
			: base()
		{
		}
		#endregion

		#region Public methods
		/// <summary>
		/// Ré-initialiser le filtre.
		/// </summary>
		public override void ClearFilters()
		{
			// The filter state lives in Params, so clearing Params is the whole reset.
			Params.Clear();
		}
		#endregion

		#region Overrided methods
		/// <summary>
		/// Méthode permettant de réaliser l'affichage de l'entité
		/// </summary>
		/// <param name="view">LookupSupplyView</param>
		/// <returns>Affichage de l'entité</returns>
		protected override string ViewToText(LookupSupplyView view)
		{
			// In import mode the text is "Name - kind name - unit"; outside it, only the name is
			// shown.
			if (Params.Entity.IsOpenFromImport)
			{
				// A nameless entry yields empty text and also clears the cache, so the next named
				// entry always rebuilds its text.
				if (view.Entity.Name == null)
				{
					_textDisplay = string.Empty;
					return _textDisplay;
				}

				// The kind name comes from the supply-kind provider, looked up by the entity's
				// SupplyKindId.
				LookupSupplyKind lookupSupplyKind = InstanceFor<LookupSupplyKindDataProvider>(LookupSupplyKindDataProvider.ContextDescription).
					GetEntity(view.Entity.SupplyKindId);

				// The text is rebuilt when the cache is empty, when the cache lacks this name, or
				// when the kind has a name. So the cached text is reused only when the kind name
				// is null and the cached text already contains the entity name.
				if (string.IsNullOrEmpty(_textDisplay) || (!_textDisplay.Contains(view.Entity.Name) || lookupSupplyKind.Name != null))
				{
					// The purchase unit symbol wins when present. For example, Name "A", kind "K",
					// PurchaseUnitSymbol empty and UnitSymbol "kg" give "A - K - kg"; with
					// PurchaseUnitSymbol "t" they give "A - K - t".
					if (string.IsNullOrEmpty(view.Entity.PurchaseUnitSymbol))
					{
						_textDisplay = view.Entity.Name + " - " + lookupSupplyKind.Name + " - " + view.Entity.UnitSymbol;
					}
					else
					{
						_textDisplay = view.Entity.Name + " - " + lookupSupplyKind.Name + " - " + view.Entity.PurchaseUnitSymbol;
					}
				}
				return _textDisplay;
			}
			return view.Entity.Name;
		}

		/// <summary>
		/// Méthode permettant de réaliser la recherche des entités
		/// </summary>
		/// <returns>Liste des entités</returns>
		protected override IEnumerable<LookupSupply> LoadEntities()
		{
			BusinessResult businessResult;

			// Loads the list for Params.UpdatingEntity; the provider reports problems through the
			// out BusinessResult rather than by returning null.
			var lookupSupplies = InstanceFor<LookupSupplyDataProvider>(LookupSupplyDataProvider.Description).
				GetEntities(Params.UpdatingEntity, out businessResult);

			if (businessResult.HasViolations())
			{
				// On a too-many-items violation, the loaded list is swapped for an empty
				// collection before the result is passed on, so an oversized list is not what gets
				// returned.
				if (businessResult.HasViolations(BusinessErrorKinds.Lookup.HasTooManyItems))
				{
					lookupSupplies = new LookupSupplyCollection();
				}
				ThrowBusinessResult(businessResult);
			}
			return lookupSupplies;
		}

		/// <summary>
		/// Resolves a single selected key through the same provider used for the list.
		/// </summary>
		protected override LookupSupply KeyToEntity(Guid key)
		{
			return InstanceFor<LookupSupplyDataProvider>(LookupSupplyDataProvider.Description).GetEntity(key);
		}

		/// <summary>
		/// Turns a referential entry into a user-owned supply of the same category and returns the
		/// new lookup entry, or null when nothing was created. Violations are reported through
		/// businessResult. On success, the provider's referential entry is removed and a copy that
		/// carries the saved supply's Id, with IsReferential 0, is added in its place. A category
		/// other than the four handled leaves the result null with an empty businessResult.
		/// </summary>
		protected override LookupSupply AddUserDataEntity(LookupSupply referentialEntity, out BusinessResult businessResult)
		{
			LookupSupply userDataLookupSupply = null;
			// new Guid() equals Guid.Empty; these two variables serve as out arguments of the
			// AddSeed calls.
			Guid phytoSupplyId = new Guid(), varietyHarvestId = new Guid();
			businessResult = new BusinessResult();

			if (referentialEntity.SupplyCategory == SupplyCategories.Phyto)
			{
				// ajout du produit phyto
				Lanlavik.PV.Common.Supply.Phyto.Phyto phyto = new Lanlavik.PV.Common.Supply.Phyto.Phyto();
				// Defaults are applied first, so the fields copied from the referential entry
				// below overwrite them; IsLocked is set to 1 on the new phyto.
				new PhytoRule().InitializeDefaultValues(phyto, null, null, null);
				phyto.SupplyDescription.Name = referentialEntity.Name;
				phyto.SupplyDescription.ReferentialSupplyId = referentialEntity.Id;
				phyto.SupplyDescription.UnitId = referentialEntity.UnitId;
				phyto.SupplyDescription.PurchaseUnitId = referentialEntity.PurchaseUnitId;
				phyto.SupplyDescription.PurchaseUnitConversion = referentialEntity.PurchaseUnitConversion;
				phyto.SupplyDescription.IsLocked = 1;

				// The phyto is saved before any lookup change, so a failed save leaves the
				// provider's list untouched and only merges the violations.
				BusinessResult businessResultAddPhyto = ServiceProviderHelper<IInputPhytoService>.Instance.AddPhyto(phyto);

				if (!businessResultAddPhyto.HasViolations())
				{
					// The deep copy keeps every referential field for display, while the Id is
					// taken from the saved phyto so that selecting the entry points at the
					// user-owned product.
					userDataLookupSupply = referentialEntity.DeepCopy<LookupSupply>();
					userDataLookupSupply.Id = phyto.Id;
					userDataLookupSupply.IsReferential = 0;

					// The referential entry is removed by its old Id before the copy is added, so
					// the list does not show both entries.
					InstanceFor<LookupSupplyDataProvider>(LookupSupplyDataProvider.Description).RemoveEntity(referentialEntity.Id);
					InstanceFor<LookupSupplyDataProvider>(LookupSupplyDataProvider.Description).AddEntity(userDataLookupSupply);
				}
				else
				{
					businessResult.Merge(businessResultAddPhyto);
				}
			}
			else if (referentialEntity.SupplyCategory == SupplyCategories.Fertilizer)
			{
				// ajout du produit fertilizer
				var fertilizer = new Lanlavik.PV.Common.Supply.Fertilizer.Fertilizer();
				var fertilizerComponentDataSet = new FertilizerComponentDataSet();

				// Fertilizer defaults take the referential image, kind and unit, plus the current
				// farm group and a one-element list holding the current harvest year.
				new FertilizerRule().InitializeDefaultValues(fertilizer, referentialEntity.ImageIconeId, referentialEntity.SupplyKindId, referentialEntity.UnitId,
															 Params.Entity.FarmGroupId, new List<Guid?> { Params.Entity.CurrentHarvestYearId });
				new FertilizerComponentDataSetRule().InitializeDefaultValues(fertilizerComponentDataSet);
				fertilizer.SupplyDescription.Name = referentialEntity.Name;
				fertilizer.SupplyDescription.ReferentialSupplyId = referentialEntity.Id;
				fertilizer.SupplyDescription.SupplyKindId = referentialEntity.SupplyKindId;
				fertilizer.SupplyDescription.PurchaseUnitConversion = referentialEntity.PurchaseUnitConversion;
				fertilizer.SupplyDescription.PurchaseUnitId = referentialEntity.PurchaseUnitId;
				fertilizer.Description.NitrogenFertilizerKindId = referentialEntity.NitrogenFertilizerKindId;
				// SupplyKindId is turned into an invariant string and parsed into SupplyKinds.
				// Manure, slurry and farm-product kinds get a component set tied to the current
				// harvest year; every other kind gets a set with no year.
				SupplyKinds libType = EnumHelperPV.EnumValueOf<SupplyKinds>(referentialEntity.SupplyKindId.ToString(CultureInfo.InvariantCulture));
				switch (libType)
				{
					case SupplyKinds.Manure:
					case SupplyKinds.Slurry:
					case SupplyKinds.FarmProduct:
						fertilizerComponentDataSet.HarvestYearId = Params.Entity.CurrentHarvestYearId;
						break;
					default:
						fertilizerComponentDataSet.HarvestYearId = null;
						break;
				}
				// Each nutrient value is copied into a new description object instead of reusing
				// the referential description instance.
				fertilizerComponentDataSet.Description = new FertilizerComponentDataSetDescription
				{
					N = referentialEntity.FertilizerComponentDataSet.Description.N,
					NH4 = referentialEntity.FertilizerComponentDataSet.Description.NH4,
					B = referentialEntity.FertilizerComponentDataSet.Description.B,
					C_N = referentialEntity.FertilizerComponentDataSet.Description.C_N,
					CaO = referentialEntity.FertilizerComponentDataSet.Description.CaO,
					Co = referentialEntity.FertilizerComponentDataSet.Description.Co,
					Cu = referentialEntity.FertilizerComponentDataSet.Description.Cu,
					DryMatter = referentialEntity.FertilizerComponentDataSet.Description.DryMatter,
					Fe = referentialEntity.FertilizerComponentDataSet.Description.Fe,
					K2O = referentialEntity.FertilizerComponentDataSet.Description.K2O,
					MgO = referentialEntity.FertilizerComponentDataSet.Description.MgO,
					Mn = referentialEntity.FertilizerComponentDataSet.Description.Mn,
					Mo = referentialEntity.FertilizerComponentDataSet.Description.Mo,
					Na2O = referentialEntity.FertilizerComponentDataSet.Description.Na2O,
					OrganicMatter = referentialEntity.FertilizerComponentDataSet.Description.OrganicMatter,
					P2O5 = referentialEntity.FertilizerComponentDataSet.Description.P2O5,
					SO3 = referentialEntity.FertilizerComponentDataSet.Description.SO3,
					Zn = referentialEntity.FertilizerComponentDataSet.Description.Zn,
					LivestockOrigin = referentialEntity.FertilizerComponentDataSet.Description.LivestockOrigin
				};

				// Removes the first component set whose harvest year equals the current one, then
				// adds the new set, so the fertilizer does not end up with two sets for the
				// current year from the defaults and the copy.
				fertilizer.ComponentDataSets.Remove(fertilizer.ComponentDataSets.
										 FirstOrDefault(
										  componentDataSet1 =>
								(componentDataSet1.HarvestYearId == Params.Entity.CurrentHarvestYearId)));
				fertilizer.ComponentDataSets.Add(fertilizerComponentDataSet);

				fertilizer.ToxicityDescription = referentialEntity.ToxicityDescription;

				// Phrase lists are written into the description, so it is created first when the
				// defaults left it null.
				if (fertilizer.RiskAndSafetyPhrasesDescription == null)
				{
					fertilizer.RiskAndSafetyPhrasesDescription = new RiskAndSafetyPhrasesDescription();
				}
				fertilizer.RiskAndSafetyPhrasesDescription.RiskPhrases = referentialEntity.RiskPhrases;
				fertilizer.RiskAndSafetyPhrasesDescription.SafetyPhrases = referentialEntity.SafetyPhrases;

				// A right on 41 ties the fertilizer to the current farm group, a right on 42
				// clears the farm group, and with neither right the value from
				// InitializeDefaultValues stays.
				if ((FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "41"))
					|| (FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "41")))
				{
					fertilizer.Description.FarmGroupId = Params.Entity.FarmGroupId;
				}
				else if ((FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "42"))
					|| (FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "42")))
				{
					fertilizer.Description.FarmGroupId = null;
				}

				fertilizer.Description.FertiFertilizerId = referentialEntity.FertiFertilizerId;

				// Required fields are checked before the service call; any violation skips the
				// save and is returned to the caller.
				BusinessResult requiredFieldsResult = new FertilizerRule().CheckRequiredFields(fertilizer);
				businessResult.Merge(requiredFieldsResult);

				if (!businessResult.HasViolations())
				{
					BusinessResult businessResultAddFertilizer = ServiceProviderHelper<IInputFertilizerService>.Instance.AddFertilizer(fertilizer, false, Params.Entity.CurrentHarvestYearId);

					// Only Error-level violations block the swap. Lower-level violations from
					// AddFertilizer still let the entry be replaced, and they are not merged into
					// the returned result.
					if (!businessResultAddFertilizer.HasViolations(BusinessViolationLevel.Error))
					{
						userDataLookupSupply = referentialEntity.DeepCopy<LookupSupply>();
						userDataLookupSupply.Id = fertilizer.Id;
						userDataLookupSupply.IsReferential = 0;

						if ((FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "41"))
							|| (FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "41")))
						{
							// The lookup copy receives the farm group only under the 41 rights,
							// matching the assignment made before the save.
							userDataLookupSupply.FarmGroupId = fertilizer.Description.FarmGroupId;
						}
						InstanceFor<LookupSupplyDataProvider>(LookupSupplyDataProvider.Description).RemoveEntity(referentialEntity.Id);
						InstanceFor<LookupSupplyDataProvider>(LookupSupplyDataProvider.Description).AddEntity(userDataLookupSupply);
					}
					else
					{
						businessResult.Merge(businessResultAddFertilizer);
					}
				}
			}
			else if (referentialEntity.SupplyCategory == SupplyCategories.OtherSupply)
			{
				// ajout du produit otherSupply
				var otherSupply = new Lanlavik.PV.Common.Supply.OtherSupply.OtherSupply();

				// Other-supply defaults take the referential kind and unit; the description is
				// then filled from the referential entry and marked visible.
				new OtherSupplyRule().InitializeDefaultValues(otherSupply, referentialEntity.SupplyKindId, referentialEntity.UnitId, null);

				if (otherSupply.SupplyDescription == null)
				{
					otherSupply.SupplyDescription = new SupplyDescription();
				}
				otherSupply.SupplyDescription.Code = referentialEntity.Code;
				otherSupply.SupplyDescription.ImageId = referentialEntity.ImageIconeId;
				otherSupply.SupplyDescription.IsVisible = 1;
				otherSupply.SupplyDescription.Name = referentialEntity.Name;
				otherSupply.SupplyDescription.ReferentialSupplyId = referentialEntity.Id;
				otherSupply.SupplyDescription.PurchaseUnitConversion = referentialEntity.PurchaseUnitConversion;
				otherSupply.SupplyDescription.PurchaseUnitId = referentialEntity.PurchaseUnitId;
				otherSupply.ToxicityDescription = referentialEntity.ToxicityDescription;

				if (otherSupply.RiskAndSafetyPhrasesDescription == null)
				{
					otherSupply.RiskAndSafetyPhrasesDescription = new RiskAndSafetyPhrasesDescription();
				}
				otherSupply.RiskAndSafetyPhrasesDescription.RiskPhrases = referentialEntity.RiskPhrases;
				otherSupply.RiskAndSafetyPhrasesDescription.SafetyPhrases = referentialEntity.SafetyPhrases;

				// For this category, a right on 112 ties the supply to the current farm group,
				// while a right on 111 clears the farm group.
				if ((FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "112"))
					|| (FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "112")))
				{
					otherSupply.OtherSupplyDescription.FarmGroupId = Params.Entity.FarmGroupId;
				}
				else if ((FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "111"))
					|| (FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "111")))
				{
					otherSupply.OtherSupplyDescription.FarmGroupId = null;
				}

				BusinessResult requiredFieldsResult = new OtherSupplyRule().CheckRequiredFields(otherSupply);
				businessResult.Merge(requiredFieldsResult);

				if (!businessResult.HasViolations())
				{
					// The service result replaces businessResult; at this point it held only the
					// required-field check, which had no violations.
					businessResult = ServiceProviderHelper<IInputOtherSupplyService>.Instance.AddOtherSupply(otherSupply, false);

					if (!businessResult.HasViolations())
					{
						userDataLookupSupply = referentialEntity.DeepCopy<LookupSupply>();
						userDataLookupSupply.Id = otherSupply.Id;
						userDataLookupSupply.IsReferential = 0;
						userDataLookupSupply.IsVisible = 1;

						// For the water-mix kind, the resource text is appended to the name of the
						// lookup entry only, not to the saved supply.
						if (Params.Entity.MustAddTextToWaterSupplies)
						{
							if (EnumHelperPV.EnumValueOf<SupplyKinds>(userDataLookupSupply.SupplyKindId.ToString(CultureInfo.InvariantCulture)) == SupplyKinds.WaterMix)
							{
								userDataLookupSupply.Name += ApplicationResources.Instance.GetString("Core.Supply.LookupSupplyModal.RatioInfo");
							}
						}

						InstanceFor<LookupSupplyDataProvider>(LookupSupplyDataProvider.Description).RemoveEntity(referentialEntity.Id);
						InstanceFor<LookupSupplyDataProvider>(LookupSupplyDataProvider.Description).AddEntity(userDataLookupSupply);
					}
				}
			}
			else if (referentialEntity.SupplyCategory == SupplyCategories.Seed)
			{
				// A seed entry not flagged referential is saved as a seed directly; a referential
				// one is first turned into a user variety, and a seed is then built on that
				// variety.
				if (referentialEntity.IsReferential == (short)IsReferential.No)
				{
					// ajout de la semence
					var seed = new Lanlavik.PV.Common.Supply.Seed.Seed();

					new SeedRule().InitializeDefaultValues(seed, referentialEntity.SupplyKindId, null);
					if (seed.SupplyDescription == null)
					{
						seed.SupplyDescription = new SupplyDescription();
					}

					// SeedVarietyId must have a value here; .Value on an empty nullable throws
					// InvalidOperationException before anything is saved.
					LookupVariety lookupVariety = InstanceFor<LookupVarietyDataProvider>(LookupVarietyDataProvider.Description).GetEntity(referentialEntity.SeedVarietyId.Value);

					seed.SupplyDescription.Code = referentialEntity.Code;
					seed.SupplyDescription.ImageId = referentialEntity.ImageIconeId;
					seed.SupplyDescription.IsVisible = 1;
					seed.SupplyDescription.Name = referentialEntity.Name;
					seed.SupplyDescription.ReferentialSupplyId = referentialEntity.Id;
					seed.SupplyDescription.PurchaseUnitConversion = referentialEntity.PurchaseUnitConversion;
					seed.SupplyDescription.PurchaseUnitId = referentialEntity.PurchaseUnitId;
					seed.ToxicityDescription = referentialEntity.ToxicityDescription;
					seed.VarietyName = lookupVariety.Name;

					if (seed.RiskAndSafetyPhrasesDescription == null)
					{
						seed.RiskAndSafetyPhrasesDescription = new RiskAndSafetyPhrasesDescription();
					}
					seed.RiskAndSafetyPhrasesDescription.RiskPhrases = referentialEntity.RiskPhrases;
					seed.RiskAndSafetyPhrasesDescription.SafetyPhrases = referentialEntity.SafetyPhrases;

					if ((FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "43"))
						|| (FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "43")))
					{
						seed.FarmGroupId = Params.Entity.FarmGroupId;
					}
					else if ((FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "45"))
						|| (FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "45")))
					{
						seed.FarmGroupId = null;
					}

					BusinessResult requiredFieldsResult = new SeedRule().CheckRequiredFields(seed);
					businessResult.Merge(requiredFieldsResult);

                    if (!businessResult.HasViolations())
                    {
                        // The seed is saved with the flag set to true, and the service result
                        // replaces businessResult, which held only the passing required-field
                        // check.
                        businessResult = ServiceProviderHelper<IInputSeedService>.Instance.
                            AddSeed(seed, true, out phytoSupplyId);

                        if (!businessResult.HasViolations())
                        {
                            userDataLookupSupply = referentialEntity.DeepCopy<LookupSupply>();
                            userDataLookupSupply.Id = seed.Id;
                            userDataLookupSupply.IsReferential = 0;
                            userDataLookupSupply.IsVisible = 1;

                            InstanceFor<LookupSupplyDataProvider>(LookupSupplyDataProvider.Description).RemoveEntity(referentialEntity.Id);
                            InstanceFor<LookupSupplyDataProvider>(LookupSupplyDataProvider.Description).AddEntity(userDataLookupSupply);
                        }
                    }
				}
                else
				{
					// ajout de la variété de la semence
					var variety = new Variety();
					// The national variety fetched here supplies the name, code, botanical species
					// and NationalId of the new user variety.
					LookupVariety lookupVariety = InstanceFor<LookupVarietyDataProvider>(LookupVarietyDataProvider.Description).GetEntity(referentialEntity.SeedVarietyId.Value);
					
					// Both the default initialisation and the required-field check write their
					// violations into businessResult, which gates the AddVariety call.
					new CropRule().InitializeVarietyDefaultValues(variety, lookupVariety.BotanicalSpecies.Id, businessResult);
					variety.Name = lookupVariety.Name;
					variety.NationalId = lookupVariety.Id;
					variety.BotanicalSpeciesId = lookupVariety.BotanicalSpecies.Id;
					variety.Code = lookupVariety.Code;
					variety.IsVisible = 1;
					new CropRule().CheckRequiredVarietyField(variety, businessResult);

					if (!businessResult.HasViolations())
					{
						BusinessResult businessResultAddVariety = null;

						// AddVariety reports through its out parameter, which is tested instead of
						// the method's return.
						ServiceProviderHelper<IInputCropService>.Instance.AddVariety(variety, false, Guid.Empty, null, out businessResultAddVariety);

						// The add counts as successful when every violation other than UsingError
						// is absent, so a UsingError alone still lets the conversion go ahead.
						if ((businessResultAddVariety.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError) != null)
							&& ((businessResultAddVariety.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError).Count == 0)))
						{
							// On doit transformer la LookupSupply de type variété en LookupSupply semence
							userDataLookupSupply = referentialEntity.DeepCopy<LookupSupply>();
							userDataLookupSupply.Id = variety.Id;
							userDataLookupSupply.IsReferential = 0;

							// Only the referential entry is removed here; the lookup entry for the
							// new seed is added once the seed is saved below.
							InstanceFor<LookupSupplyDataProvider>(LookupSupplyDataProvider.Description).RemoveEntity(referentialEntity.Id);
						}
						else
						{
							businessResult.Merge(businessResultAddVariety);
						}
					}

					// Loads the variety's botanical species with its supply kind, whose unit,
					// image and kind become the seed's; businessResult is reassigned by this
					// call's out parameter.
					BotanicalSpecies localBotanicalSpecies = ServiceProviderHelper<ILoadListService>.Instance.LoadBotanicalSpeciesFromBotanicalSpeciesId(
						new BotanicalSpeciesFilter { BotanicalSpeciesId = variety.BotanicalSpeciesId, FilterInfoLevels = FilterInfoLevels.LoadSupplyKind }, null, out businessResult);
						
					// The seed Id is generated locally, and the seed links to the variety through
					// VarietyHarvestId.
					var seed = new Lanlavik.PV.Common.Supply.Seed.Seed();
					seed.Id = Guid.NewGuid();
                    seed.SupplyDescription.Name = variety.Name;
					seed.VarietyHarvestId = variety.Id;
					seed.VarietyName = variety.Name;
					seed.VarietyCode = variety.Code;
					seed.BotanicalSpecies = localBotanicalSpecies;
					seed.SupplyDescription.UnitId = localBotanicalSpecies.UnitId;
					seed.SupplyDescription.IsVisible = 1;
					seed.SupplyDescription.ImageId = localBotanicalSpecies.ImageId;
					seed.SupplyDescription.SupplyKindId = localBotanicalSpecies.SupplyKindId;

					// The same 43/45 farm-group rule as in the non-referential seed branch
					// applies.
					if ((FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "43"))
						|| (FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "43")))
					{
						seed.FarmGroupId = Params.Entity.FarmGroupId;
					}
					else if ((FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "45"))
						|| (FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "45")))
					{
						seed.FarmGroupId = null;
					}

					BusinessResult requiredFieldsResult = new SeedRule().CheckRequiredFields(seed);
					businessResult.Merge(requiredFieldsResult);

					if (!businessResult.HasViolations())
					{
							BusinessResult businessResultAddSeed = ServiceProviderHelper<IInputSeedService>.Instance.
								AddSeed(seed, true, out varietyHarvestId);

							if (!businessResultAddSeed.HasViolations())
							{
                            // The lookup entry is built from the saved seed rather than copied
                            // from the referential variety entry. Its unit symbol is resolved
                            // through the unit provider so that ViewToText can display it.
                            userDataLookupSupply = new LookupSupply();
                            userDataLookupSupply.Id = seed.Id;
                            userDataLookupSupply.Code = seed.SupplyDescription.Code;
                            userDataLookupSupply.DoseSeedNumber = seed.DoseSeedNumber;
                            userDataLookupSupply.FarmGroupId = seed.FarmGroupId;
                            userDataLookupSupply.Name = seed.SupplyDescription.Name;
                            userDataLookupSupply.SupplyKindId = seed.SupplyDescription.SupplyKindId;
                            userDataLookupSupply.UnitId = seed.SupplyDescription.UnitId;
							var lookupUnit = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(userDataLookupSupply.UnitId);
                            userDataLookupSupply.UnitSymbol = lookupUnit.Symbol;
                            userDataLookupSupply.IsReferential = 0;
                            userDataLookupSupply.IsVisible = 1;
                            userDataLookupSupply.SupplyCategory = SupplyCategories.Seed;

                            InstanceFor<LookupSupplyDataProvider>(LookupSupplyDataProvider.Description).AddEntity(userDataLookupSupply);
							}
							else
							{
								businessResult.Merge(businessResultAddSeed);
							}
					}
				}
			}

			// The result is null when the category is unhandled or any save failed; callers read
			// businessResult for the reason.
			return userDataLookupSupply;
		}


		/// <summary>
		/// Only the Yes value counts as referential; any other short value is treated as user data.
		/// </summary>
		protected override bool IsReferentialEntity(LookupSupply entity)
		{
			return entity.IsReferential == (short)IsReferential.Yes;
		}
		#endregion

		#region Events
		/// <summary>
		/// Opens the phyto creation form on a fresh module seeded with the notifier's default
		/// filter. It returns the new item's Id on OK and Guid.Empty on any other dialog result.
		/// </summary>
		private static Guid CreatePhyto(SupplyFooterNotifierEventArgs eventArgs)
		{
			var result = Guid.Empty;
			var inputPhytoModule = new InputPhytoModule();
			inputPhytoModule.PhytoFilter = new PhytoFilter();
			inputPhytoModule.PhytoFilter.DefaultFilterSettings = eventArgs.DefaultFilter;
			inputPhytoModule.NewPhyto(eventArgs);
			var inputPhytoDetailControl = new InputPhytoDetailControl();
			inputPhytoDetailControl.DataContext = inputPhytoModule.CurrentItems;

			// The using block disposes the modal form once the dialog closes, whatever the result.
			using (var modalForm = new UIModalForm(inputPhytoModule, inputPhytoDetailControl, ApplicationResources.Instance.GetString("Core.Supply.Phyto.InputPhytoForm.NewPhytoFormTitle")))
			{
				if (modalForm.ShowDialog(false) == DialogResult.OK)
				{
					result = inputPhytoModule.CurrentItems.CurrentItem.Id;
				}
			}
			return result;
		}

		/// <summary>
		/// Same flow as CreatePhyto. It also overwrites SupplyKinds on the shared args with
		/// EntryLevelSeed before NewSeed, and that change stays on the args the command later
		/// re-sends.
		/// </summary>
		private static Guid CreateSeed(SupplyFooterNotifierEventArgs eventArgs)
		{
			var result = Guid.Empty;
			var inputSeedModule = new InputSeedModule();
			inputSeedModule.SeedFilter = new SeedFilter();
			inputSeedModule.SeedFilter.DefaultFilterSettings = eventArgs.DefaultFilter;
			eventArgs.SupplyKinds = SupplyKinds.EntryLevelSeed;
			inputSeedModule.NewSeed(eventArgs);
			var inputSeedDetailControl = new InputSeedDetailControl();
			inputSeedDetailControl.DataContext = inputSeedModule.CurrentItems;

			using (var modalForm = new UIModalForm(inputSeedModule, inputSeedDetailControl, ApplicationResources.Instance.GetString("Core.Supply.Seed.%Activity%.InputSeedForm.NewSeedFormTitle")))
			{
				if (modalForm.ShowDialog(false) == DialogResult.OK)
				{
					result = inputSeedModule.CurrentItems.CurrentItem.Id;
				}
			}
			return result;
		}

		/// <summary>
		/// Same flow as CreatePhyto, using the fertilizer module, detail control and title
		/// resource.
		/// </summary>
		private static Guid CreateFertilizer(SupplyFooterNotifierEventArgs eventArgs)
		{
			var result = Guid.Empty;
			var inputFertilizerModule = new InputFertilizerModule();
			inputFertilizerModule.FertilizerFilter = new FertilizerFilter();
			inputFertilizerModule.FertilizerFilter.DefaultFilterSettings = eventArgs.DefaultFilter;
			inputFertilizerModule.NewFertilizer(eventArgs);
			var inputFertilizerDetailControl = new InputFertilizerDetailControl();
			inputFertilizerDetailControl.DataContext = inputFertilizerModule.CurrentItems;

			using (var modalForm = new UIModalForm(inputFertilizerModule, inputFertilizerDetailControl, ApplicationResources.Instance.GetString("Core.Supply.Fertilizer.InputFertilizerForm.NewFertilizerFormTitle")))
			{
				if (modalForm.ShowDialog(false) == DialogResult.OK)
				{
					result = inputFertilizerModule.CurrentItems.CurrentItem.Id;
				}
			}
			return result;
		}

		/// <summary>
		/// Same flow as CreatePhyto, using the other-supply module, detail control and title
		/// resource.
		/// </summary>
		private static Guid CreateOtherSupply(SupplyFooterNotifierEventArgs eventArgs)
		{
			var result = Guid.Empty;
			var inputOtherSupplyModule = new InputOtherSupplyModule();
			inputOtherSupplyModule.OtherSupplyFilter = new OtherSupplyFilter();
			inputOtherSupplyModule.OtherSupplyFilter.DefaultFilterSettings = eventArgs.DefaultFilter;
			inputOtherSupplyModule.NewOtherSupply(eventArgs);
			var inputOtherSupplyDetailControl = new InputOtherSupplyDetailControl();
			inputOtherSupplyDetailControl.DataContext = inputOtherSupplyModule.CurrentItems;

			using (var modalForm = new UIModalForm(inputOtherSupplyModule, inputOtherSupplyDetailControl, ApplicationResources.Instance.GetString("Core.Supply.OtherSupply.InputOtherSupplyForm.NewOtherSupplyFormTitle")))
			{
				if (modalForm.ShowDialog(false) == DialogResult.OK)
				{
					result = inputOtherSupplyModule.CurrentItems.CurrentItem.Id;
				}
			}
			return result;
		}
		#endregion

		#region Property descriptions
		/// <summary>
		/// Registers the command under the name "AddSupplyCommand" and binds it to the static
		/// handler below.
		/// </summary>
		public static readonly ViewCommandProperty<LookupSupplyModule> AddSupplyCommandProperty = new ViewCommandProperty<LookupSupplyModule>("AddSupplyCommand", AddSupplyCommandProperty_Execute);
		/// <summary>
		/// Asks the notifier whether creation is allowed and which categories apply, keeps only the
		/// categories the user can create, and reduces them to a single category. It then opens
		/// that category's creation form and, when an item is created, refreshes the provider and
		/// notifies at the sync level.
		/// </summary>
		static void AddSupplyCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<LookupSupplyModule> e)
		{
			if (e.EntityView == null)
			{
				return;
			}

			var footerNotifierEventArgs = new SupplyFooterNotifierEventArgs
			                              {
			                              	NotifierLevel = FooterNotifierLevel.EmergencyCreate
			                              };

			// EmergencyCreate lets the notifier's handlers veto the command through CanExecute and
			// supply categories, kinds, the default filter and the current farm group.
			e.EntityView.InstanceFor<UINotifier<SupplyFooterNotifierEventArgs>>(SupplyFooterNotifierDescriptions.SupplyFooterNotifierDescription).Notify(footerNotifierEventArgs);
			if (!footerNotifierEventArgs.CanExecute)
				return;

			// Each flag is true when at least one of that category's function codes grants
			// creation; these are the same code pairs used in CanAddOverrideRightType.
			bool canModifyStocks = (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "111"))
				|| (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "112"));
			bool canModifyPhytos = FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "44");
			bool canModifySeeds = (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "43"))
				|| (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "45"));
			bool canModifyFertilizers = (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "41"))
				|| (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "42"));


			var supplyCategories = footerNotifierEventArgs.SupplyCategories;
			foreach (var tmp in EnumHelperPV.MasterEnumValuesOf<SupplyCategories, SupplyKinds>(footerNotifierEventArgs.SupplyKinds))
			{
				supplyCategories |= tmp;
			}

			// Each category bit is cleared when its right is missing. For example, Seed|Phyto with
			// only the 44 right leaves Phyto alone, so no choice dialog appears.
			if (((int)(supplyCategories & SupplyCategories.OtherSupply)) == (int)SupplyCategories.OtherSupply
				&& !canModifyStocks)
			{
				supplyCategories &= ~SupplyCategories.OtherSupply;
			}
			if (((int)(supplyCategories & SupplyCategories.Seed)) == (int)SupplyCategories.Seed
				&& !canModifySeeds)
			{
				supplyCategories &= ~SupplyCategories.Seed;
			}
			if (((int)(supplyCategories & SupplyCategories.Fertilizer)) == (int)SupplyCategories.Fertilizer
				&& !canModifyFertilizers)
			{
				supplyCategories &= ~SupplyCategories.Fertilizer;
			}
			if (((int)(supplyCategories & SupplyCategories.Phyto)) == (int)SupplyCategories.Phyto
				&& !canModifyPhytos)
			{
				supplyCategories &= ~SupplyCategories.Phyto;
			}

			// With more than one category left, the user picks one. A cancelled dialog keeps the
			// multi-flag value, which matches no case in the switch, so nothing is created.
			if (EnumHelperPV.CountValuesOf<SupplyCategories>(supplyCategories) > 1)
			{
				var addFooterSupplyCategoriesForm = new AddFooterSupplyCategoriesForm();

				if (addFooterSupplyCategoriesForm.ShowDialog(false) == DialogResult.OK)
				{
					supplyCategories = addFooterSupplyCategoriesForm.Module.CurrentItem.AddSupplyCategory;
				}
			}

			if (supplyCategories == SupplyCategories.None)
			{
				return;
			}


			// A missing default filter is only traced, with the property name, the exception name
			// and the call stack, and the command stops without opening a form.
			if (footerNotifierEventArgs.DefaultFilter == null)
			{
				var properties = new TraceEventParameters();
				properties.SetProperty("Propriété", "eventArgs.DefaultFilter");
				properties.SetProperty("Exception", "NullReferenceException");
				properties.SetProperty("PVCallStack", CommonRule.GetPVCallStack());
				Lanlavik.Diagnostics.Trace.TrackEvent("LookupSupplyModule.AddSupplyCommandProperty_Execute", properties);
				return;
			}

			// The farm group filter is rebuilt on every run; it holds the current farm group only
			// with the 41 creation right and a non-empty current id.
			footerNotifierEventArgs.DefaultFilter.FarmGroupIds = new List<Guid>();
			if ((FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "41"))
						&& (!GuidHelper.IsNullOrEmpty(footerNotifierEventArgs.CurrentFarmGroupId)))
			{
				footerNotifierEventArgs.DefaultFilter.FarmGroupIds.Add((Guid)footerNotifierEventArgs.CurrentFarmGroupId);
			}

			Guid id = Guid.Empty;
			// Only a single-flag value matches a case; None has already returned, and a multi-flag
			// value falls to the default.
			switch (supplyCategories)
			{
				case SupplyCategories.Phyto:
					id = CreatePhyto(footerNotifierEventArgs);
					break;
				case SupplyCategories.Seed:
					id = CreateSeed(footerNotifierEventArgs);
					break;
				case SupplyCategories.Fertilizer:
					id = CreateFertilizer(footerNotifierEventArgs);
					break;
				case SupplyCategories.OtherSupply:
					id = CreateOtherSupply(footerNotifierEventArgs);
					break;
				default:
					break;
			}

			// Guid.Empty means the form was cancelled. Otherwise the provider is invalidated so
			// the next load fetches the new supply, and the same args are re-sent at EmergencySync
			// carrying the new Id.
			if (id != Guid.Empty)
			{
				footerNotifierEventArgs.NotifierLevel = FooterNotifierLevel.EmergencySync;
				footerNotifierEventArgs.AddedEntityId = id;
				e.EntityView.InstanceFor<LookupSupplyDataProvider>(LookupSupplyDataProvider.Description).Invalidate();
				e.EntityView.InstanceFor<UINotifier<SupplyFooterNotifierEventArgs>>(SupplyFooterNotifierDescriptions.SupplyFooterNotifierDescription).Notify(footerNotifierEventArgs);
			}
		}
		#endregion
	}
}
