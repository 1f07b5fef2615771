/*
 * Part of the crop input module: it works out right types that decide whether crop description,
 * variety, growth-stage and SIEX fields are editable, read-only or absent, and it exposes two
 * commands that reorder the current crop's growth stages. The right types come from
 * FunctionManager function ids and the licence country. Both commands work on the growth-stage
 * list of CurrentItems.CurrentItem: CanExecute checks the selection, the name and the order
 * bounds. Execute first commits the current row's pending edit, then shifts each chosen stage by
 * one, swaps it with any stage already at that order, and finally forces an ascending sort on
 * Order. The static right properties query FunctionManager.Instance on every read and cache
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using Lanlavik.Data;
using Lanlavik.PV.Common.Database;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Export;
using Lanlavik.PV.Core.List.Crop.InputCrop;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Progiciel;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.Rights;
using Lanlavik.Reporting.Data;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.List.Crop {
	/// <summary>
	/// Module page Culture.
	/// </summary>
	public partial class InputCropModule : PVModule<Common.List.Crop.Crop, InputCrop.CropView> {
		#region Attributes

		#region Membres de données

		private bool _hasDeletedVarieties;
		private bool _hasDeletedGrowthStages;
		private bool _needRefreshVarieties;
		private bool _needRefreshGrowthStages;
		/// <summary>
		/// The three id lists start as empty lists rather than null.
		/// </summary>
		private List<Guid> _cropIdsWithFertiAssociationChange = new List<Guid>();
		private List<Guid> _varietyIdsWithNationalAssociationChange = new List<Guid>();
		private List<Guid> _growthStageIdsWithNationalAssociationChange = new List<Guid>();
		private bool _fertiCropIdChangedAutomatically;
		private bool _canManageUpdateFertiData;
		private bool _hasFertiCropIdChanged;
		private bool _hasCropNameChanged;
		private bool _hasPACCropIdChanged;
		private bool _hasOFAGCropIdChanged;
		private bool _hasNormCropIdChanged;
		private bool _isYieldUnitLookupOpening;
		private bool _isResidueYieldUnitLookupOpening;
		/// <summary>
		/// Compared against the installed licence country to enable the SIEX code rights.
		/// </summary>
		private const string SpainCountryCode = "ES";
		/// <summary>
		/// Function ids looked up in the SIEX right properties below: the referential function and
		/// the SIEX client function.
		/// </summary>
		private const string ReferentialRightId = "13";
		private const string SiexRightId = "303";

		#endregion Membres de données

		#region Proprietes

		/// <summary>
		/// Type d'attachment à ajouter.
		/// </summary>
		public AttachmentKind AddingAttachmentKind { get; set; }

		/// <summary>
		/// Droits sur la description de la culture.
		/// </summary>
		public RightType CropDescriptionIsVisibleRightType {
			// Reads and writes go through GetValue and SetValue with the registered property, so
			// bindings see changes.
			get {
				return GetValue<RightType>(CropDescriptionIsVisibleRightTypeProperty);
			}
			set {
				SetValue(CropDescriptionIsVisibleRightTypeProperty, value);
			}
		}

		public static RightType DescriptionRightType {
			get {
				// Creation or add-from-referential rights on function "91" give ReadWrite,
				// consultation alone gives ReadOnly, and a missing function or none of these gives
				// None.
				Function cropDescription = FunctionManager.Instance.GetFunction("91");
				if (cropDescription != null) {
					if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "91")
						|| FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "91")) {
						return RightType.ReadWrite;
					}
					if (FunctionManagerClientHelper.IsRightTypeConsultation(FunctionManager.Instance, "91")) {
						return RightType.ReadOnly;
					}
				}
				return RightType.None;
			}
		}

		public static RightType VarietyRightType {
			get {
				// Same rule as DescriptionRightType, applied to function "92".
				Function cropDescription = FunctionManager.Instance.GetFunction("92");
				if (cropDescription != null) {
					if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "92")
						|| FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "92")) {
						return RightType.ReadWrite;
					}
					if (FunctionManagerClientHelper.IsRightTypeConsultation(FunctionManager.Instance, "92")) {
						return RightType.ReadOnly;
					}
				}
				return RightType.None;
			}
		}

		/// <summary>
		/// Uniquement si espagne.
		/// </summary>
		public static RightType CropSiexCodeRightType {
			get {
				// A null client context or licence leaves country null, which yields None.
				string country = ClientContext.Current?.InstalledLicence?.Country;
				if (country == SpainCountryCode) {
					return RightType.ReadWrite;
				}
				return RightType.None;
			}
		}

		public static RightType SiexCropLabelClientRightType {
			get {
				// Grants ReadWrite exactly when SiexCodeClientRightType is ReadOnly, its only
				// other value besides None.
				if (SiexCodeClientRightType != RightType.None) {
					return RightType.ReadWrite;
				}
				return RightType.None;
			}
		}

		public static RightType SiexCodeClientRightType {
			get {
				Function cultureReferential = FunctionManager.Instance.GetFunction(ReferentialRightId);
				// A missing referential function also passes this test, since a null RightType is
				// not ReadWrite; users with referential ReadWrite get None here.
				if (cultureReferential?.RightType != RightType.ReadWrite) {
					Function siexClient = FunctionManager.Instance.GetFunction(SiexRightId);
					if (siexClient?.RightType == RightType.ReadWrite) {
						return RightType.ReadOnly;
					}
				}
				return RightType.None;
			}
		}

		/// <summary>
		/// Uniquement si espagne.
		/// </summary>
		public static RightType VarietySiexCodeRightType {
			get {
				// ReadWrite only needs both conditions: a Spanish licence and ReadWrite on the
				// referential function; anything else gives None.
				string country = ClientContext.Current?.InstalledLicence?.Country;
				if (country == SpainCountryCode) {
					Function cultureReferential = FunctionManager.Instance.GetFunction(ReferentialRightId);
					if (cultureReferential?.RightType == RightType.ReadWrite) {
						return RightType.ReadWrite;
					}
				}
				return RightType.None;
			}
		}

		public static RightType GrowthStageRightType {
			get {
				// Same rule as DescriptionRightType, applied to function "93".
				Function cropDescription = FunctionManager.Instance.GetFunction("93");
				if (cropDescription != null) {
					if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "93")
						|| FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "93")) {
						return RightType.ReadWrite;
					}
					if (FunctionManagerClientHelper.IsRightTypeConsultation(FunctionManager.Instance, "93")) {
						return RightType.ReadOnly;
					}
				}
				return RightType.None;
			}
		}

		private UIDelegateCommand _increaseGrowthStageOrderCommand;

		/// <summary>
		/// Action lancée lors d'un clic sur le bouton"+"
		/// </summary>
		public UIDelegateCommand IncreaseGrowthStageOrderCommand {
			get {
				// Created on first read and cached, so every binding shares one command instance,
				// wired to the Execute and CanExecute methods below.
				if (_increaseGrowthStageOrderCommand == null) {
					this._increaseGrowthStageOrderCommand = new UIDelegateCommand("IncreaseGrowthStageOrderCommand", typeof(InputCropModule), this.IncreaseGrowthStageOrderCommand_Execute, this.IncreaseGrowthStageOrderCommand_CanExecute);
				}
				return _increaseGrowthStageOrderCommand;
			}
		}

		/// <summary>
		/// Fonction de test pour activer le bouton.
		/// </summary>
		/// <param name="param"></param>
		/// <returns>Vrai si le bouton est actif, faux sinon.</returns>
		public bool IncreaseGrowthStageOrderCommand_CanExecute(object param) {
			// Disabled when there is no current crop, no growth stages, no selection, or the
			// current stage has an empty name. It is also disabled when any selected stage, or the
			// current stage, is already at order 0, because it cannot move lower.
			if (this.CurrentItems.CurrentItem != null) {
				if (CurrentItems.CurrentItem.GrowthStages.IsEmpty) {
					return false;
				}

				if (CurrentItems.CurrentItem.GrowthStages != null) {
					//pas de lignes sélectionnées
					if (CurrentItems.CurrentItem.GrowthStages.SelectedItems == null || CurrentItems.CurrentItem.GrowthStages.SelectedItems.Count == 0) {
						return false;
					}
				}

				if (CurrentItems.CurrentItem.GrowthStages != null) {
					if (CurrentItems.CurrentItem.GrowthStages.Count == 0
						|| (CurrentItems.CurrentItem.GrowthStages.CurrentItem != null	//champs nom renseigné?
							&& String.IsNullOrEmpty(CurrentItems.CurrentItem.GrowthStages.CurrentItem.Name))) {
						return false;
					}
				}

				if (CurrentItems.CurrentItem.GrowthStages != null) {
					//aucun des items sélectionnés ne possède un order = 0
					return CurrentItems.CurrentItem.GrowthStages.SelectedItems.FirstOrDefault((GrowthStageView item) => { return item.Order == 0; }) == null &&
						CurrentItems.CurrentItem.GrowthStages.CurrentItem.Order != 0;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Fonction à exécuter.
		/// </summary>
		/// <param name="sender"></param>
		public void IncreaseGrowthStageOrderCommand_Execute(object sender) {
			if (CurrentItems.CurrentItem == null) {
				return;
			}

			// The "+" action lowers Order values, which moves the stages earlier in the ascending
			// sort.
			ListView<GrowthStageView> growthStages = CurrentItems.CurrentItem.GrowthStages;
			// The current row's pending edit is committed first, but only if it validates in the
			// UI culture; otherwise nothing moves.
			if (growthStages.CurrentItem.IsEditing) {
				//s'assurer que la ligne en cours n'est pas en cours d'edition sinon la sauvegarder (pour le nom)
				if (growthStages.CurrentItem.Validate(System.Threading.Thread.CurrentThread.CurrentUICulture)) {
					growthStages.CurrentItem.EndEdit();
				} else {
					return;
				}
			}

			// on ordonne les lignes sélectionnées
			List<GrowthStageView> itemsSelected = growthStages.SelectedItems.OrderBy((GrowthStageView item) => { return item.Order; }).ToList();
			//on passe l'item courant s'il n'y a pas de ligne sélectionné
			if (CurrentItems.CurrentItem.GrowthStages.SelectedItems.Count == 0 && CurrentItems.CurrentItem.GrowthStages.CurrentItem != null) {
				itemsSelected = new List<GrowthStageView>() { CurrentItems.CurrentItem.GrowthStages.CurrentItem };
			}

			foreach (GrowthStageView item in itemsSelected) {
				// The first stage already at 0 stops the loop, so the stages after it keep their
				// order.
				if (item.Order > 0) {
					item.BeginEdit();
					short newOrder = --item.Order;
					item.EndEdit();

					//si une ligne est déjà à cet ordre on l'incrémente
					IEnumerable<GrowthStageView> intersection = CurrentItems.CurrentItem.GrowthStages.Where((GrowthStageView itemToTest) => { return itemToTest.Order == newOrder && itemToTest.Id != item.Id; });
					// The neighbour is swapped only when exactly one other stage holds the new
					// order; if none or several do, the list is left with a gap or a duplicate.
					if (intersection.Count() == 1) {
						GrowthStageView index = intersection.First();
						index.BeginEdit();
						index.Order++;
						index.EndEdit();
					}
				} else {
					break;
				}
			}

			//on ordonne la liste
			SortDescription sd = new SortDescription("Order", ListSortDirection.Ascending);
			// The Order sort is added once, then Refresh reorders the view so the rows follow
			// their new orders.
			if (!CurrentItems.CurrentItem.GrowthStages.SortDescriptions.Contains(sd)) {
				//default sort
				CurrentItems.CurrentItem.GrowthStages.SortDescriptions.Add(sd);
			}
			CurrentItems.CurrentItem.GrowthStages.Refresh();
		}

		private UIDelegateCommand _decreaseGrowthStageOrderCommand;

		/// <summary>
		/// Action lancée lors d'un clic sur le bouton "-".
		/// </summary>
		public UIDelegateCommand DecreaseGrowthStageOrderCommand {
			get {
				// Created on first read and cached in the same way as the increase command.
				if (_decreaseGrowthStageOrderCommand == null) {
					this._decreaseGrowthStageOrderCommand = new UIDelegateCommand("DecreaseGrowthStageOrderCommand", typeof(InputCropModule), this.DecreaseGrowthStageOrderCommand_Execute, this.DecreaseGrowthStageOrderCommand_CanExecute);
				}
				return _decreaseGrowthStageOrderCommand;
			}
		}

		/// <summary>
		/// Fonction de test pour activer le bouton
		/// </summary>
		/// <param name="param"></param>
		/// <returns></returns>
		public bool DecreaseGrowthStageOrderCommand_CanExecute(object param) {
			// Same checks as the "+" command, except the bound: disabled when any selected stage,
			// or the current stage, already has order Count - 1, the last position.
			if (this.CurrentItems.CurrentItem != null) {
				if (CurrentItems.CurrentItem.GrowthStages.IsEmpty) {
					return false;
				}

				if (CurrentItems.CurrentItem.GrowthStages != null) {
					//pas de lignes sélectionnées
					if (CurrentItems.CurrentItem.GrowthStages.SelectedItems == null || CurrentItems.CurrentItem.GrowthStages.SelectedItems.Count == 0) {
						return false;
					}
				}

				if (CurrentItems.CurrentItem.GrowthStages != null) {
					if (CurrentItems.CurrentItem.GrowthStages.Count == 0
						|| (CurrentItems.CurrentItem.GrowthStages.CurrentItem != null 	//champs nom renseigné?
							&& String.IsNullOrEmpty(CurrentItems.CurrentItem.GrowthStages.CurrentItem.Name))) {
						return false;
					}
				}

				//l'une des lignes sélectionnées est-elle déjà au dernier ordre?
					return CurrentItems.CurrentItem.GrowthStages == null || CurrentItems.CurrentItem.GrowthStages.SelectedItems.FirstOrDefault((GrowthStageView item) => { return item.Order >= CurrentItems.CurrentItem.GrowthStages.Count - 1; }) == null &&
						CurrentItems.CurrentItem.GrowthStages.CurrentItem.Order != CurrentItems.CurrentItem.GrowthStages.Count - 1;
				
			}

			return false;

		}

		/// <summary>
		/// Fonction à exécuter.
		/// </summary>
		/// <param name="sender"></param>
		public void DecreaseGrowthStageOrderCommand_Execute(object sender) {
			if (this.CurrentItems.CurrentItem == null) {
				return;
			}
			// Like the "+" action, the current row's edit must validate and be committed before
			// any order changes.
			if (this.CurrentItems.CurrentItem.GrowthStages.CurrentItem.IsEditing) {
				//s'assurer que la ligne en cours n'est pas en cours d'edition sinon la sauvegarder (pour le nom)
				if (this.CurrentItems.CurrentItem.GrowthStages.CurrentItem.Validate(System.Threading.Thread.CurrentThread.CurrentUICulture)) {
					this.CurrentItems.CurrentItem.GrowthStages.CurrentItem.EndEdit();
				} else {
					return;
				}
			}

			ListView<GrowthStageView> growthStages = CurrentItems.CurrentItem.GrowthStages;

			// on ordonne les lignes sélectionnées
			List<GrowthStageView> itemsSelected = growthStages.SelectedItems.OrderByDescending((GrowthStageView item) => { return item.Order; }).ToList();
			if (this.CurrentItems.CurrentItem.GrowthStages.SelectedItems.Count == 0 && this.CurrentItems.CurrentItem.GrowthStages.CurrentItem != null) {
				itemsSelected = new List<GrowthStageView>() { this.CurrentItems.CurrentItem.GrowthStages.CurrentItem };
			}
			foreach (GrowthStageView item in itemsSelected) {
				// Count - 1 is the last valid order; reaching it stops the loop for the remaining,
				// lower stages.
				if (item.Order < this.CurrentItems.CurrentItem.GrowthStages.Count - 1) {
					item.BeginEdit();
					short newOrder = ++item.Order;
					item.EndEdit();

					//si une ligne est déjà à cet ordre on la décrémente
					IEnumerable<GrowthStageView> intersection = this.CurrentItems.CurrentItem.GrowthStages.Where(itemToTest => itemToTest.Order == newOrder && itemToTest.Id != item.Id);
					// The displaced stage moves back by one only if it is the single stage with
					// the new order.
					if (intersection.Count() == 1) {
						GrowthStageView index = intersection.First();
						index.BeginEdit();
						index.Order--;
						index.EndEdit();
					}
				} else {
					break;
				}
			}

			//on ordonne la liste
			SortDescription sd = new SortDescription("Order", ListSortDirection.Ascending);
			// The Order sort is ensured once, then Refresh makes the view reflect the changed
			// orders.
			if (!this.CurrentItems.CurrentItem.GrowthStages.SortDescriptions.Contains(sd)) {
				//default sort
				this.CurrentItems.CurrentItem.GrowthStages.SortDescriptions.Add(sd);
			}
			this.CurrentItems.CurrentItem.GrowthStages.Refresh();
		}

		/// <summary>
		/// Date du jour.
		/// </summary>
		public static DateTime DefaultDate {
			get {
				// Evaluated on each read, so it gives midnight of the current day.
				return DateTime.Today;
			}
		}

		public static Visibility GrowthStageOrderArrowVisibility {
			get {
				// Hidden, not Collapsed, so the arrows keep their layout space. They are hidden
				// only when function "93" exists and is ReadOnly; a missing function leaves them
				// visible.
				if (FunctionManager.Instance.GetFunction("93") != null &&
					FunctionManager.Instance.GetFunction("93").RightType == RightType.ReadOnly) {
					return Visibility.Hidden;
				}

				return Visibility.Visible;
			}
		}

		#endregion Proprietes

		#endregion Attributes
	}
}
