/*
 * Reacts to edits of plot fields, both after and before a value changes. After a crop's
 * destruction date changes, it clears and re-runs the date checks when the parent plot has date
 * testing on; otherwise it may carry the estimated sowing date into the actual one. After the
 * sensitive-area flag changes, it passes the new value and property name to CopyPlotData. Before a
 * crop id changes, it may turn clearing the crop into a deferred plot deletion, reject or confirm
 * tree versus arable switches, and reset variety and crop destination when the botanical species
 * differs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Parcels.Plot
{
	/// <summary>
	/// Classe métier de la fonctionnalité de saisie des parcelles de l'exploitation.
	/// </summary>
	public partial class InputPlotModule : Core.UIEntityForm.PVModule<Common.Parcels.Plot.Plot, Core.Parcels.Plot.InputPlot.PlotView>, IEnvironmentInfo, Core.Action.IActionModal<InputPlotModule, Common.Parcels.Plot.Plot, Core.Parcels.Plot.InputPlot.PlotView>
	{
		#region Evénements sur les champs

		/// <summary>
		/// Runs after DestructionDate changes. IsDatesToTest equal to 1 selects full validation and
		/// estimate adjustment; any other value only handles the sowing transfer.
		/// </summary>
		private void DestructionDateProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Common.Parcels.Plot.PlotCrop, Core.Parcels.Plot.InputPlot.PlotCropView, DateTime?> e)
		{
			BusinessResult businessResult = new BusinessResult();

			// All three date violations are cleared first so errors from earlier edits do not
			// remain once the new destruction date is checked.
			PlotCropView.SowingDateProperty.ClearViolations(e.EntityView);
			PlotCropView.HarvestingDateProperty.ClearViolations(e.EntityView);
			PlotCropView.DestructionDateProperty.ClearViolations(e.EntityView);

			PlotView plotView = (PlotView)e.EntityView.ParentView;
			short? isDatesToTest = plotView.IsDatesToTest;
			if (isDatesToTest == 1)
			{
				// Both pair checks write to one BusinessResult, so CheckBusinessResult reports
				// them together and any violation blocks the estimate updates below.
				ConsistencyRule.CheckNullableDateConsistency(e.EntityView.SowingDate, e.CurrentValue, e.EntityView.Entity, "SowingDate", "DestructionDate",   "Core.Parcels.Plot.Message.SowingAndDestructionDateConsistencyError", businessResult);
				ConsistencyRule.CheckNullableDateConsistency(e.EntityView.HarvestingDate, e.CurrentValue, e.EntityView.Entity, "HarvestingDate", "DestructionDate", "Core.Parcels.Plot.%Activity%.Message.HarvestingAndDestructionDateConsistencyError", businessResult);

				this.CheckBusinessResult(businessResult);
				if (!businessResult.HasViolations() && plotView != null)
				{
					if (e.CurrentValue.HasValue)
					{
						// The estimated destruction date follows the actual one only when there is
						// no sowing date or the sowing date is before it.
						if (!e.EntityView.SowingDate.HasValue || DateHelper.IsLessThan(e.EntityView.SowingDate, e.CurrentValue))
						{
							e.EntityView.EstimatedDestructionDate = e.CurrentValue;
						}
					}

					if (!e.EntityView.SowingDate.HasValue)
					{
						// For catch and undersown plots without an actual sowing date, the
						// estimated sowing date is kept at least 10 days before destruction.
						if ((plotView.PlotCrop.PVPlotKind == PVPlotKinds.LANDCATCH || plotView.PlotCrop.PVPlotKind == PVPlotKinds.INTERCROP_UNDERSOW) && e.CurrentValue.HasValue)
						{
							if (e.EntityView.EstimatedSowingDate.HasValue)
							{
								TimeSpan timeSpanDifferenceBetweenDestructionAndEstimatedSowing = e.CurrentValue.Value - e.EntityView.EstimatedSowingDate.Value;
								// TimeSpan.Days truncates, so a gap of 9 days and some hours
								// counts as 9. For example, destruction on day 12 and estimated
								// sowing on day 8 give 4 days, so the estimated sowing moves to
								// day 2.
								if (timeSpanDifferenceBetweenDestructionAndEstimatedSowing.Days < 10)
								{
									e.EntityView.EstimatedSowingDate = e.CurrentValue.Value.AddDays(-10);
								}
							}
						}
					}
					else
					{
						// When an actual sowing date exists, differs from the estimate and falls
						// before destruction, the estimate is realigned to it.
						if (!DateHelper.IsEqualTo(e.EntityView.SowingDate, e.EntityView.EstimatedSowingDate) && DateHelper.IsLessThan(e.EntityView.SowingDate, e.CurrentValue))
						{
							e.EntityView.EstimatedSowingDate = e.EntityView.SowingDate;
						}
					}
				}
			}
			else if (e.CurrentValue.HasValue) //Si on ne travail pas avec les dates (c'est à ce moment que l'on transfert la valeur sur le semis effectif)
			{
				int? isCropPerenial = e.EntityView.IsCropPerennial;
				// This needs IsCropPerennial to be exactly 0, not null, and no actual sowing date
				// yet. Only then is the estimated sowing date copied in.
				if (isCropPerenial.GetValueOrDefault() == 0 && isCropPerenial.HasValue && !e.EntityView.SowingDate.HasValue)
				{
					e.EntityView.SowingDate = e.EntityView.EstimatedSowingDate;
				}
			}
		}

		private void IsSensitiveAreaProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Common.Parcels.Plot.PlotDescription, PlotDescriptionView, bool?> e)
		{
			CopyPlotData((PlotView)e.EntityView.ParentView, e.Property.Name, e.CurrentValue);
		}

		/// <summary>
		/// Runs before CropId changes. Setting CancelValue rejects the proposed crop, and setting
		/// Handled means a plot deletion has taken over the change.
		/// </summary>
		private void CropIdProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<Common.Parcels.Plot.PlotCrop, PlotCropView, Guid?> e)
		{
			// Nothing is checked when no plot is current.
			if (CurrentItems.CurrentItem == null)
			{
				return;
			}

			LookupCrop newLookupCrop = null;
			LookupCrop currentLookupCrop = e.CurrentValue != null ? this.LookupCropDataProvider.GetEntity(e.CurrentValue.Value) : null;

			if (currentLookupCrop == null)
			{
				// An empty LookupCrop stands in for a missing current crop so the species
				// comparison further down can still run.
				currentLookupCrop = new LookupCrop();
			}

			if (e.ProposedValue == null)
			{
				if (((PlotView)e.EntityView.ParentView).PlotCrop.PVPlotKind == PVPlotKinds.LANDCATCH || ((PlotView)e.EntityView.ParentView).PlotCrop.PVPlotKind == PVPlotKinds.INTERCROP_UNDERSOW)
				{
					// Removing the crop from a catch or undersown plot needs the creation right
					// "4" and IsCutting to be false. Otherwise the removal is rejected.
					if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "4") && !IsCutting)
					{
						// Nouvelle parcelle sur laquelle la culture vient d'être supprimée
						if (this.CurrentItems.CurrentItem != null && this.CurrentItems.CurrentItem != this.CurrentPlots.CurrentItem as PlotView)
						{
							this.IsDeleteCancelable = true;
						}

						// The view is captured now so the deferred deletion acts on this plot even
						// if the event arguments change later.
						PlotView deletingView = (PlotView)e.EntityView.ParentView;

						if (DialogBox.ShowDeletingWarning(ApplicationResources.Instance.GetString("Core.Parcels.Plot.Message.ConfirmDeleteOneUndersownField", ((PlotView)e.EntityView.ParentView).PlotCrop.CropName, ((PlotView)e.EntityView.ParentView).PlotDescription.Name)) == MessageBoxResult.Yes)
						{
							IsUndersownPlotDeleting = true;
							e.Handled = true;

							// Deletion is queued at Background priority, so it runs after this
							// change event returns instead of inside it.
							Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new System.Action(() =>
							{
								DeletePlot(deletingView);
							})
							);
						}
						else
						{
							e.CancelValue = true;
						}
					}
					else
					{
						e.CancelValue = true;
					}
				}
			}
			else
			{
				newLookupCrop = this.LookupCropDataProvider.GetEntity(e.ProposedValue.Value);
			}

			// Data-loss prompts apply only to existing crop rows (not IsAdding) with a resolved
			// new crop, and only if the change is still active.
			if (!e.CancelValue && !e.Handled && !e.EntityView.IsAdding && newLookupCrop != null)
			{
				// Message d'avertissement sur la perte de données si le champ est dédié à la viticulture
				if (e.EntityView.PVPlotKind == PVPlotKinds.CULTURE)
				{
					// TFS 2463 : le libellé du message de pertes de données varie suivant si l'on a une culture boisée et une culture arable ou l'inverse
					if (e.EntityView.AttachmentKind == AttachmentKind.TREE && newLookupCrop.AttachmentKind == AttachmentKind.CROP)
					{
						// Declining the confirmation, or any result other than OK, keeps the old
						// crop.
						if (DialogBox.Confirm(ApplicationResources.Instance.GetString("Core.Parcels.Plot.%Activity%.Message.PlantedGrapeDataLossWarning", ((PlotView)e.EntityView.ParentView).PlotDescription.Name, newLookupCrop.Name)) != MessageBoxResult.OK)
						{
							e.CancelValue = true;
						}
					}

					if (e.EntityView.AttachmentKind == AttachmentKind.CROP && newLookupCrop.AttachmentKind == AttachmentKind.TREE)
					{
						if (DialogBox.Confirm(ApplicationResources.Instance.GetString("Core.Parcels.Plot.Message.OtherCropDataLossWarning", ((PlotView)e.EntityView.ParentView).PlotDescription.Name, newLookupCrop.Name)) != MessageBoxResult.OK)
						{
							e.CancelValue = true;
						}
					}
				}
				else if (newLookupCrop.AttachmentKind == AttachmentKind.TREE)
				{
					// Plot kinds other than CULTURE can never take a TREE crop, so the change is
					// rejected silently.
					e.CancelValue = true;	// Seul le type Culture y est autorisé
				}
			}

			if (!e.CancelValue && !e.Handled)
			{
				if (newLookupCrop == null)
				{
					newLookupCrop = new LookupCrop();
				}

				// A change of botanical species always clears the variety. On CULTURE and
				// INTERCROP plots, destinations are also reloaded for the new species.
				if (currentLookupCrop.BotanicalSpeciesId != newLookupCrop.BotanicalSpeciesId)
				{
					e.EntityView.BeginEdit();

					e.EntityView.VarietyId = null;

					if (((PlotView)e.EntityView.ParentView).PlotCrop.PVPlotKind == PVPlotKinds.CULTURE || ((PlotView)e.EntityView.ParentView).PlotCrop.PVPlotKind == PVPlotKinds.INTERCROP)
					{
						LookupCropDestinationFilter filter = new LookupCropDestinationFilter();
						filter.LoadingLevel = LoadingLevel.Friendly;
						filter.BotanicalSpeciesId = newLookupCrop.BotanicalSpeciesId;
						BusinessResult businessResult;
						List<LookupCropDestination> cropDestinations = this.LookupCropDestinationDataProvider.GetEntities(filter, out businessResult).ToList();

						if (businessResult.HasViolations())
						{
							// If loading the destinations fails, the error is thrown and the
							// destination is left unchanged.
							this.ThrowBusinessResult(businessResult);
						}
						else
						{
							if (cropDestinations.Any())
							{
								// The current destination is kept only if it appears in the loaded
								// list and lists the new species. An empty list always clears it.
								if (!cropDestinations.Where(cropDestination => cropDestination.Id == e.EntityView.CropDestinationId && cropDestination.BotanicalSpeciesIds.Contains(newLookupCrop.BotanicalSpeciesId)).ToList().Any())
								{
									e.EntityView.CropDestinationId = null;
								}
							}
							else
							{
								e.EntityView.CropDestinationId = null;
							}
						}
					}
				}
			}
		}
		#endregion
	}
}
