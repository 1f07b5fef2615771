/*
 * Reacts to edits of a crop in the crop input module by copying reference data into the edited
 * views. When a crop description's national identifier changes, the matching reference crop
 * supplies residue yield, ministry code, the botanical species and yield unit, the FertiCropId and
 * PACCropId links, the display aspect and the grape-stalk export flag. The Changing handler
 * records the previous identifier before this happens. When a botanical species id changes under a
 * local referential right, the species name, image and possibly the yield unit are copied instead.
 * Both paths end by rebuilding the growth stage and variety lists through the shared update
 * helpers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Contracts;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Rights;


namespace Lanlavik.PV.Core.List.Crop
{
	/// <summary>Logique de présentation du InputCropModule.</summary>
	public partial class InputCropModule : PVModule<Common.List.Crop.Crop, InputCrop.CropView>
	{
		/// <summary>
		/// Mise à jour de l'affichage de la liste des stades phénologiques
		/// </summary>
		private void UpdateGrowthStagesList()
		{
			// A null collection means nothing is rebuilt. Otherwise the view is recreated from the
			// entity, the GrowthStages info level is loaded, and the property is raised for the
			// current item.
			if (this.CurrentItems.CurrentItem.Entity.GrowthStages != null)
			{
				InputCrop.CropView.GrowthStagesProperty.CreateViewFromEntity(this.CurrentItems.CurrentItem, null);
				this.LoadData(Common.List.Crop.CropInfoLevels.GrowthStages);
				InputCrop.CropView.GrowthStagesProperty.RaiseProperty(this.CurrentItems.CurrentItem); // Pour rafraichir le resume dans la grille de liste
			}
		}

		/// <summary>
		/// Mise à jour de l'affichage de la liste des variétés
		/// </summary>
		private void UpdateVarietiesList()
		{
			if (this.CurrentItems.CurrentItem.Entity.Varieties != null)
			{
				InputCrop.CropView.VarietiesProperty.CreateViewFromEntity(this.CurrentItems.CurrentItem, null);
				this.LoadData(Common.List.Crop.CropInfoLevels.Varieties);
				InputCrop.CropView.VarietiesProperty.RaiseProperty(this.CurrentItems.CurrentItem); // Pour rafraichir le resume dans la grille de liste
			}
		}



		private void NationalIdProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<Common.List.Crop.CropDescription, InputCrop.CropDescriptionView, Guid> e)
		{
			// Only the first value seen is kept, because a non-empty value is never overwritten
			// here. Later changes in the same edit therefore leave the identifier from before the
			// first change.
			if (_oldCropNationalId == Guid.Empty)
				_oldCropNationalId = e.CurrentValue;
		}

		private void NationalIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Common.List.Crop.CropDescription, InputCrop.CropDescriptionView, Guid> e)
		{
			// The code goes on to read lookupCrop without testing it, so the lookup must return an
			// entity for the new identifier.
			Common.List.Crop.LookupCrop lookupCrop = this.InstanceFor<LookupCropDataProvider>().GetEntity(e.CurrentValue);
			e.EntityView.ResidueYieldUnitId = lookupCrop.ResidueYieldUnitId;
			e.EntityView.ResidueYield = lookupCrop.ResidueYield.HasValue ? lookupCrop.ResidueYield.Value : 0;
			e.EntityView.MinistryCode = lookupCrop.MinistryCode;
			// This block runs only when the new crop belongs to another species. Picking a crop of
			// the same species keeps the species, image, yield unit and lists untouched.
			if (lookupCrop.BotanicalSpeciesId != e.EntityView.BotanicalSpecies.Id)
			{
				// BotanicalSpecies.EndEdit below closes this edit, but only if the method reaches
				// it.
				e.EntityView.BotanicalSpecies.BeginEdit();



				e.EntityView.BotanicalSpecies.Id = lookupCrop.BotanicalSpeciesId;
				e.EntityView.BotanicalSpecies.Name = lookupCrop.BotanicalSpeciesName;
				e.EntityView.BotanicalSpecies.Code = lookupCrop.BotanicalSpeciesCode;
				e.EntityView.BotanicalSpecies.AttachmentKind = lookupCrop.AttachmentKind;
				e.EntityView.ImageId = lookupCrop.ImageId;

				// Si l'unité de rendement standard que l'on souhaite utiliser n'existe pas
				if (e.EntityView.YieldUnitId == Guid.Empty)
				{
					e.EntityView.YieldUnitId = lookupCrop.YieldUnitId;
				}
				else
				{
					BusinessResult businessResult;

					// On vérifie si les 2 unités existent
					this.InstanceFor<LookupUnitDataProvider>().GetEntities(new LookupUnitFilter(), out businessResult);

					// S'il y a un problème, on quitte la méthode
					if (!this.CheckBusinessResult(businessResult)) return;

					Common.List.Unit.LookupUnit unit1 = this.InstanceFor<LookupUnitDataProvider>().GetEntity(e.EntityView.YieldUnitId);
					Common.List.Unit.LookupUnit unit2 = this.InstanceFor<LookupUnitDataProvider>().GetEntity(lookupCrop.BotanicalSpeciesUnitId);

					// If the species unit is unknown, the current yield unit is compared with
					// itself, so the test below is true and the unit is kept.
					if (unit2 == null)
						unit2 = this.InstanceFor<LookupUnitDataProvider>().GetEntity(e.EntityView.YieldUnitId);

					// On compare les types des unités
					bool unitsAreEqual = (unit1.UnitKinds & unit2.UnitKinds) == unit1.UnitKinds;

					// Si les 2 unités ne sont pas du même type, on affectera la nouvelle
					if (!unitsAreEqual)
					{
						// The test is true when every kind flag of the current unit is also set in
						// the species unit. Example: current flags 01 and species flags 11 give 01
						// & 11 = 01, so the unit is kept. Current flags 11 and species flags 01
						// give 01, which differs from 11, so the species unit replaces it.
						e.EntityView.YieldUnitId = lookupCrop.BotanicalSpeciesUnitId;
					}
				}

				if (lookupCrop.PACCropId != null)
				{
					var lookupPacCropDataProvider = this.InstanceFor<LookupPACCropDataProvider>();

					LookupPACCropFilter filter =
					new LookupPACCropFilter
					{
						LoadingLevel = LoadingLevel.Referentials,
						IdsToLoad = new HashSet<Guid> { lookupCrop.PACCropId.Value }
					};

					BusinessResult result;
					// The PAC crop is loaded into its provider at Referentials level before its id
					// is assigned.
					lookupPacCropDataProvider.GetEntities(filter, out result);


					e.EntityView.PACCropId = lookupCrop.PACCropId;
				}
				else
				{
					e.EntityView.PACCropId = null;
				}
				e.EntityView.BotanicalSpecies.EndEdit();

				// A species change invalidates the lists and may invalidate the chosen crop
				// destination, so all three are refreshed here.
				this.UpdateGrowthStagesList();
				this.UpdateVarietiesList();
				this.ClearInvalidCropDestination(e.EntityView);
			}
			// PER crop associations are updated on every national identifier change, whether or
			// not the species changed.
			this.UpdatePERCropAssociations(e.EntityView);
			if (!GuidHelper.IsNullOrEmpty(lookupCrop.FertiCropId))
			{
				var lookupFertiCropDataProvider = this.InstanceFor<LookupFertiCropDataProvider>();

				LookupFertiCropFilter filter =
				new LookupFertiCropFilter
				{
					IdsToLoad = new HashSet<Guid> { lookupCrop.FertiCropId },
					DataKinds = DataKinds.Application,
					LoadingLevel = LoadingLevel.Referentials,
				};

				BusinessResult result;
				lookupFertiCropDataProvider.GetEntities(filter, out result);

				if (!result.HasViolations())
				{
					// The flag is raised only around the assignment, and finally clears it even if
					// the setter throws. When loading returns violations, FertiCropId keeps its
					// old value.
					_fertiCropIdChangedAutomatically = true;
					try
					{
						e.EntityView.BeginEdit();
						e.EntityView.FertiCropId = lookupCrop.FertiCropId;
					}
					finally
					{
						_fertiCropIdChangedAutomatically = false;
					}
				}
			}
			else
			{
				// A reference crop with no ferti crop clears the link to Guid.Empty under the same
				// flag.
				_fertiCropIdChangedAutomatically = true;
				try
				{
					e.EntityView.BeginEdit();
					e.EntityView.FertiCropId = Guid.Empty;
				}
				finally
				{
					_fertiCropIdChangedAutomatically = false;
				}
			}

			// PACCropId is set again here, this time only when loading has no violations. When the
			// species changed, the block above has already assigned it.
			if (!GuidHelper.IsNullOrEmpty(lookupCrop.PACCropId))
			{
				var lookupPacCropDataProvider = this.InstanceFor<LookupPACCropDataProvider>();

				LookupPACCropFilter filter =
				new LookupPACCropFilter
				{
					IdsToLoad = new HashSet<Guid> { lookupCrop.PACCropId.Value },
					LoadingLevel = LoadingLevel.Referentials,
				};

				BusinessResult result;
				lookupPacCropDataProvider.GetEntities(filter, out result);

				if (!result.HasViolations())
				{
					e.EntityView.BeginEdit();
					e.EntityView.PACCropId = lookupCrop.PACCropId;
				}
			}
			else
			{
				e.EntityView.BeginEdit();
				e.EntityView.PACCropId = null;
			}




			// The reference aspect is copied only onto an aspect that still has its default look,
			// so styling the user has customised is kept.
			if (lookupCrop.AspectId.HasValue && IsAspectEmpty(e.EntityView.Aspect.UpdatingEntity))// le cas PHENO225
			{
				Common.Map.Representation.Aspect aspect = this.AspectDataProvider.AspectFromId(lookupCrop.AspectId.Value, true);
				if (aspect != null)
				{
					// Edits are opened on the aspect, its surface and its brush pattern before the
					// copy, so the values are written inside an edit.
					e.EntityView.Aspect.BeginEdit();
					e.EntityView.Aspect.AspectSurface.BeginEdit();
					e.EntityView.Aspect.AspectSurface.BrushPattern.BeginEdit();
					e.EntityView.Aspect.AspectSurface.FillColor = aspect.AspectSurface.FillColor;
					e.EntityView.Aspect.AspectSurface.LineColor = aspect.AspectSurface.LineColor;
					e.EntityView.Aspect.AspectSurface.LineStyle = aspect.AspectSurface.LineStyle;
					e.EntityView.Aspect.AspectSurface.LineWidth = aspect.AspectSurface.LineWidth;
					e.EntityView.Aspect.AspectSurface.PatternColor = aspect.AspectSurface.PatternColor;
					e.EntityView.Aspect.AspectSurface.BrushPattern.Id = aspect.AspectSurface.BrushPattern.Id;
					e.EntityView.Aspect.AspectSurface.BrushPattern.ResourceId = aspect.AspectSurface.BrushPattern.ResourceId;
				}
			}

			e.EntityView.BeginEdit();
			// The grape-stalk export flag is reset to false after every national identifier
			// change.
			e.EntityView.IsExportedGrapeStalks = false; //PHENO211
		}

		private void ClearInvalidCropDestination(InputCrop.CropDescriptionView view)
		{
			// A null destination has nothing to check.
			if (view.CropDestinationId == null) return;

			var filter = new LookupCropDestinationFilter()
			{
				LoadingLevel = LoadingLevel.Varieties,
				BotanicalSpeciesId = view.BotanicalSpecies.Id.Value
			};
			BusinessResult result;
			// Destinations are loaded for the species now on the view, which requires
			// BotanicalSpecies.Id to have a value. CheckBusinessResult's outcome does not stop the
			// check below. If no loaded destination matches, the destination is cleared.
			var destinations = InstanceFor<LookupCropDestinationDataProvider>().GetEntities(filter, out result).ToList();

			CheckBusinessResult(result);
			if (!destinations.Any(item => item.Id == view.CropDestinationId)) view.CropDestinationId = null;
		}

		private bool IsAspectEmpty(Common.Map.Representation.Aspect aspect)
		{
			// The aspect counts as empty only when all six values match: gray fill, black line,
			// line style 65535, width 2, pattern colour with ARGB 0, and no brush resource.
			// Colours are compared through ToArgb, so only their 32-bit values are compared.
			Color brushColor = Color.FromArgb(0, 0, 0, 0);
			return (aspect.AspectSurface.FillColor.ToArgb() == Color.Gray.ToArgb() &&
				aspect.AspectSurface.LineColor.ToArgb() == Color.Black.ToArgb() &&
				(int)aspect.AspectSurface.LineStyle == 65535 &&
				aspect.AspectSurface.LineWidth == 2 &&
				aspect.AspectSurface.PatternColor.ToArgb() == brushColor.ToArgb() &&
				aspect.AspectSurface.BrushPattern.ResourceId == null);
		}

		private void IdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Common.List.Crop.BotanicalSpecies, InputCrop.BotanicalSpeciesView, int?> e)
		{
			// Species changes are applied only when the referential right function exists and is
			// of the Local right type.
			if (FunctionManager.Instance.GetFunction(ReferentialRightId) != null &&
				FunctionManager.Instance.GetFunction(ReferentialRightId).RightType == RightType.Local)
			{
				// e.CurrentValue.Value requires a non-null species id.
				Common.List.Crop.LookupBotanicalSpecies lookupBotanicalSpecies = this.InstanceFor<LookupBotanicalSpeciesDataProvider>().GetEntity(e.CurrentValue.Value);

				this.CurrentItems.CurrentItem.CropDescription.BotanicalSpecies.Name = lookupBotanicalSpecies.Name;
				this.CurrentItems.CurrentItem.CropDescription.ImageId = lookupBotanicalSpecies.ImageId;

				// Si l'unité de rendement standard que l'on souhaite utiliser n'existe pas
				if (this.CurrentItems.CurrentItem.CropDescription.YieldUnitId == Guid.Empty)
				{
					this.CurrentItems.CurrentItem.CropDescription.YieldUnitId = lookupBotanicalSpecies.UnitId;
				}
				else
				{
					// On vérifie si les 2 unités existent
					Common.List.Unit.LookupUnit unit1 = this.InstanceFor<LookupUnitDataProvider>().GetEntity(this.CurrentItems.CurrentItem.CropDescription.YieldUnitId);
					Common.List.Unit.LookupUnit unit2 = this.InstanceFor<LookupUnitDataProvider>().GetEntity(lookupBotanicalSpecies.UnitId);

					// Here an unknown species unit leaves the yield unit unchanged, whereas the
					// national identifier path compares the current unit with itself.
					if (unit2 != null)
					{
						// On compare les types des unités
						bool unitsAreEqual = (unit1.UnitKinds & unit2.UnitKinds) == unit1.UnitKinds;

						// Si les 2 unités ne sont pas du même type, on affectera la nouvelle
						if (!unitsAreEqual)
						{
							this.CurrentItems.CurrentItem.CropDescription.YieldUnitId = lookupBotanicalSpecies.UnitId;
						}
					}
				}

				// Only the lists are refreshed on this path. Crop destination and PER associations
				// are not revisited.
				this.UpdateGrowthStagesList();
				this.UpdateVarietiesList();
			}
		}
	}
}
