/*
 * Edits sheet business kinds and their child object business kinds in a list screen with per-item
 * saving. The constructor attaches handlers for these events: current-item change, validation,
 * loading children on demand, deletion, default values, command availability and saving. LoadData
 * fills the list from the service, filtered by the user's rights, and children are fetched only
 * when their list first becomes visible. Manager_SaveExecuted runs one of three paths: deleting
 * the removed kinds, adding the current item, or updating it together with its added, modified and
 * deleted children. It reports any usage conflicts on children and then notifies listeners. Three
 * members carry state between these handlers: _needRefreshObjectBusinessKinds,
 * _deletedObjectBusinessKinds and CancelNextAddItem.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Map.Config.Sheet.InputSheet;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Core.Map.Representation.ConfigAspect;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Core.UIManager;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Rights;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using static Lanlavik.PV.Common.Right.FunctionManagerClientHelper;

namespace Lanlavik.PV.Core.Map.Config.SheetBusinessKind
{
	/// <summary>
	/// Natures d'objet en saisie.
	/// </summary>
	public partial class InputSheetBusinessKindModule : PVModule<Common.Map.Config.Sheet.SheetBusinessKind, SheetBusinessKindView>
	{
		/// <summary>
		/// Set by the save code when children must be fetched again from the service. That happens
		/// when usage conflicts were reported, or when fewer deletions were sent than were
		/// recorded. CurrentItemsProperty_PreviewCurrentItemChange consumes the flag by nulling the
		/// children. The save code also uses it to renumber the display order.
		/// </summary>
		private bool _needRefreshObjectBusinessKinds;

		/// <summary>
		/// Children removed through the grid since the last save. Every save run clears this list,
		/// whatever its outcome. Only entries whose IsSystem is 0 have their ids sent to the
		/// service.
		/// </summary>
		private List<ObjectBusinessKindView> _deletedObjectBusinessKinds = new List<ObjectBusinessKindView>();

		/// <summary>
		/// Result of the type-choice modal. It is only assigned when
		/// OpenSheetBusinessKindTypeChoiceModal runs. CurrentItemsProperty_AddItem reads it to
		/// discard the new item when the user cancelled.
		/// </summary>
		public DialogResult CancelNextAddItem { get; private set; }

		#region RightType

		/// <summary>
		/// Le type de droit de l'ajout d'un type d'objet.
		/// </summary>
		public RightType AddObjectBusinessKindRightType
		{
			// Returns Read when there is no current item.
			get
			{
				if (this.CurrentItems.CurrentItem != null)
				{
					// Two cases give Read: a system kind whose CanAddObjectBusinessKind is 0, and
					// any Image kind. For example, IsSystem true with flag 0 gives Read, IsSystem
					// false with type Vector gives Modification, and an Image kind gives Read
					// whatever its flags.
					if (!(this.CurrentItems.CurrentItem.IsSystem && this.CurrentItems.CurrentItem.CanAddObjectBusinessKind == 0)
						&& this.CurrentItems.CurrentItem.SheetBusinessKindType != SheetBusinessKindType.Image)
					{
						return RightType.Modification;
					}
				}

				return RightType.Read;
			}
		}

		/// <summary>
		/// Le type de droit de l'exclusion associée.
		/// </summary>
		public RightType AssociatedExclusionRightType
		{
			// Returns Read when there is no current item.
			get
			{
				if (this.CurrentItems.CurrentItem != null)
				{
					// Modification requires both CanAddObjectBusinessKind and IsSecondaryObject to
					// be non-zero. Unlike the add right, an Image kind also gives Modification
					// here.
					if ((this.CurrentItems.CurrentItem.CanAddObjectBusinessKind != 0 && this.CurrentItems.CurrentItem.IsSecondaryObject != 0)
						|| this.CurrentItems.CurrentItem.SheetBusinessKindType == SheetBusinessKindType.Image)
					{
						return RightType.Modification;
					}
				}

				return RightType.Read;
			}
		}
		
		/// <summary>
		/// Le type de droit de la saisie de la nature d'objet.
		/// </summary>
		public static RightType InputSheetBusinessKindRightType
		{
			get
			{
				// Static and independent of the current item. Either of the two function rights,
				// if it is not None, is enough to grant Modification.
				Boolean hasInstallerRight = !FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "170");
				Boolean hasModelerRight = !FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "171");

				if (hasInstallerRight || hasModelerRight)
				{
					return RightType.Modification;
				}

				return RightType.None;
			}
		}

		/// <summary>
		/// Indique si l'utilisateur actif peut modifier la liste des sous-objet associé d'une nature d'objet précise.
		/// </summary>
		public Boolean CanAddObjectBusinessKind
		{
			get
			{
				// True for any non-system kind, and for system kinds whose
				// CanAddObjectBusinessKind flag is non-zero. False when nothing is selected. This
				// check ignores the Image type, unlike AddObjectBusinessKindRightType.
				if (this.CurrentItems.CurrentItem != null)
				{
					if (!this.CurrentItems.CurrentItem.IsSystem
						|| this.CurrentItems.CurrentItem.CanAddObjectBusinessKind != 0)
					{
						return true;
					}
				}

				return false;
			}
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Creates a new instance of InputSheetBusinessKindModule.
		/// </summary>
		public InputSheetBusinessKindModule()
			: base(UIListModuleOptions.ItemSaveMode,
					UIModuleBaseOptions.ValidationScopeStable)
		{
			// Several handlers below are attached to members reached through the view type names.
			// Each handler finds the concrete view through its event arguments rather than through
			// a captured instance.
			CurrentItemsProperty.PreviewCurrentItemChange += CurrentItemsProperty_PreviewCurrentItemChange;
			CurrentItemsProperty.DeleteRequestMessage += CurrentItemsProperty_DeleteRequestMessage;
			SheetBusinessKindView.SheetBusinessKindViewInstance.Validating += SheetBusinessKindViewInstance_Validating;
			SheetBusinessKindView.ObjectBusinessKindsProperty.LoadingValueOnVisible += ObjectBusinessKindsProperty_LoadingValueOnVisible;
			SheetBusinessKindView.ObjectBusinessKindsProperty.DeleteItems += ObjectBusinessKindsProperty_DeleteItems;
			SheetBusinessKindView.ObjectBusinessKindsProperty.DeleteRequestMessage += ObjectBusinessKindsProperty_DeleteRequestMessage;
			SheetBusinessKindView.ObjectBusinessKindsProperty.Created += ObjectBusinessKindsProperty_Created;

			ObjectBusinessKindView.GeometryTypeProperty.Changed += GeometryTypeProperty_Changed;
			ObjectBusinessKindView.VisibleProperty.Changing += VisibleProperty_Changing;
			// The lookup events are keyed by the exclusion-cause property, so this handler runs
			// whenever that particular lookup initializes.
			LookupObjectBusinessKindModule.LookupEvents[ObjectBusinessKindView.AssociatedExclusionCauseIdProperty].Initialize += InputSheetBusinessKindModule_Initialize;
			SheetBusinessKindView.SheetBusinessKindViewInstance.SetDefaultValues += SheetBusinessKindViewInstance_SetDefaultValues;
			ObjectBusinessKindView.ObjectBusinessKindViewInstance.SetDefaultValues += ObjectBusinessKindViewInstance_SetDefaultValues;
			Manager.PreviewCommandCanExecute += Manager_PreviewCommandCanExecute;
			Manager.SaveExecuted += Manager_SaveExecuted;
			CurrentItemsProperty.AddItem += CurrentItemsProperty_AddItem;
			CurrentItemsProperty.PreviewAddItem += CurrentItemsProperty_PreviewAddItem;
			
		}
		
		/// <summary>
		/// Reloads the module before a new sheet kind is appended.
		/// </summary>
		void CurrentItemsProperty_PreviewAddItem(object sender, PreviewAddItemEventArgs<SheetBusinessKindView> e)
		{
			this.Refresh();
		}

		/// <summary>
		/// CancelNextAddItem holds the answer given in the type-choice modal opened while default
		/// values were set. The item is only discarded when it is still in edit mode. In that case
		/// the manager's default cancel runs first and the edit is then closed.
		/// </summary>
		void CurrentItemsProperty_AddItem(object sender, AddItemEventArgs<SheetBusinessKindView> e)
		{
			//Mode édition systématique seulement. Si on annule la saisie supprimer l'item créé
			if (CancelNextAddItem == DialogResult.Cancel
				&& this.IsEditing)
			{
				Manager.CancelExecutedDefault(this.CurrentItems);
				CancelEdit();
			}
		}

		#endregion

		#region Custom Events
		/// <summary>
		/// Evènement survenant lors des valeurs par défauts de l'objet associé.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ObjectBusinessKindViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<Common.Map.Config.Sheet.ObjectBusinessKind, ObjectBusinessKindView> e)
		{
			// Only new children get defaults. The current child count is passed along, so with 3
			// existing children the rule receives 3.
			if (e.EntityView.IsAdding)
			{
				//Appliquer les valeurs par défaut
				SheetBusinessKindRule.InitializeObjectBusinessKindDefaultValues(e.NewEntity, this.CurrentItems.CurrentItem.ObjectBusinessKinds.Count);
			}
		}

		/// <summary>
		/// Evènement survenant lors des valeurs par défauts de l'entité métier.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void SheetBusinessKindViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<Common.Map.Config.Sheet.SheetBusinessKind, SheetBusinessKindView> e)
		{
			// Base defaults come first. The user with the right then chooses the type in a modal;
			// otherwise the kind is completed as Vector. If the modal is cancelled, the completion
			// step is skipped entirely.
			SheetBusinessKindRule.InitializeDefaultValues(e.NewEntity);

			if (FunctionManagerClientHelper.HasRight(Windows.Rights.FunctionManager.Instance, "279", RightKind.Modification))
			{
				this.OpenSheetBusinessKindTypeChoiceModal(e.NewEntity);
			}
			else
			{
				SheetBusinessKindRule.CompleteWithVectorDefaultValues(e.NewEntity, SheetBusinessKindType.Vector);
			}
		}

		private void OpenSheetBusinessKindTypeChoiceModal(Common.Map.Config.Sheet.SheetBusinessKind entity)
		{
			SheetBusinessKindType sheetBusinessKindType;
			// The form is resolved through the registration made in InjectDefaultTypes. That
			// registration happens in OnInitialized, so this call only works after initialization.
			this.CancelNextAddItem = this.InstanceOf<IInputSheetBusinessKindTypeForm>().ShowModal(out sheetBusinessKindType);

			if (this.CancelNextAddItem == DialogResult.OK)
			{
				SheetBusinessKindRule.CompleteWithVectorDefaultValues(entity, sheetBusinessKindType);
			}
		}

		#endregion

		#region Override methods

		public override void OnInitialized()
		{
			base.OnInitialized();
			// Must run before any new item is added, since adding may open the form registered
			// here.
			this.InjectDefaultTypes();
		}

		private void InjectDefaultTypes()
		{
			this.RegisterOf<IInputSheetBusinessKindTypeForm, InputSheetBusinessKindTypeForm>();
		}

		#endregion

		#region Event handlers

		/// <summary>
		/// Gère l'initialisation du lookup du type de nature à associer.
		/// </summary>
		/// <param name="sender"> Source de l'évènement. </param>
		/// <param name="e"> Evènement envoyé lors de l'initialisation du lookup. </param>
		private void InputSheetBusinessKindModule_Initialize(
			object sender,
			InitializeLookupModuleEventArgs<LookupObjectBusinessKindFilter> e)
		{
			// Loads the drawing sheet kinds in full and restricts the lookup to the first one
			// found. If the returned list is empty, First throws.
			LookupSheetBusinessKindFilter filter = new LookupSheetBusinessKindFilter();
			filter.LoadingLevel = LoadingLevel.Full;
			filter.SheetBusinessKindKind = SheetBusinessKindKind.Drawing;
			BusinessResult<List<LookupSheetBusinessKind>> sheetKindResult = this.InstanceFor<LookupSheetBusinessKindDataProvider>(LookupSheetBusinessKindDataProvider.Description).GetEntities(filter);

			CheckBusinessResult(sheetKindResult);
			e.Params.SheetBusinessKindId = sheetKindResult.Value.First().Id;

			// Restricts the lookup to the geometry type of the selected child, when one exists.
			if (this.CurrentItems.CurrentItem != null &&
				this.CurrentItems.CurrentItem.ObjectBusinessKinds != null &&
				this.CurrentItems.CurrentItem.ObjectBusinessKinds.CurrentItem != null)
			{
				e.Params.GeometryType = this.CurrentItems.CurrentItem.ObjectBusinessKinds.CurrentItem.GeometryType;
			}

			e.Params.AllType = false;

			// A typed filter switches to Filter loading with the criteria text, and a click loads
			// everything. Any other trigger keeps the loading level already in the parameters.
			if (e.FilterParams != null)
			{
				e.Params.LoadingLevel = LoadingLevel.Filter;
				e.Params.FilterValue = e.FilterParams.Criteria.ToString();
			}
			else if (e.CurrentTrigger == InitializeTrigger.Click)
			{
				e.Params.LoadingLevel = LoadingLevel.Full;
			}
		}

		/// <summary>
		/// Trie les objets associés par ordre d'affichage.
		/// </summary>
		private void ObjectBusinessKindsProperty_Created(object sender, ListPropertyEventArgs<ObjectBusinessKindView> e)
		{
			// The sort is added only if it is not already present. This keeps a repeated Created
			// event from stacking duplicate sort descriptions on the same view.
			SortDescription s = new SortDescription(nameof(ObjectBusinessKindView.DisplayOrder), ListSortDirection.Ascending);
			if (!e.ListView.SortDescriptions.Contains(s))
			{
				e.ListView.SortDescriptions.Add(s);
			}
		}

		/// <summary>
		/// Gère la vérification d'un Changing de la propriété Visibilité des objets
		/// </summary>
		/// <param name="sender"> Source de l'évènement. </param>
		/// <param name="e"> Evènement de validation de la propriété. </param>
		private void VisibleProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<Common.Map.Config.Sheet.ObjectBusinessKind, ObjectBusinessKindView, Boolean?> e)
		{
			//Si on passe la propriété à False, on vérifie qu'il y a au moins un objet dans la nature qui est visible, sinon on refuse la modification
			if (e.ProposedValue.Value)
			{
				// Making a child visible is always accepted.
				return;
			}

			// Hiding is accepted only if another child remains visible. For example, with A
			// visible and B hidden, hiding A finds no other visible child and the change is
			// cancelled.
			if (this.CurrentItems.CurrentItem.ObjectBusinessKinds.Where(item => item != e.EntityView).Any(obj => obj.Visible.Value))
			{
				return;
			}

			e.CancelValue = true;
		}

		/// <summary>
		/// Gère l'événement de vérification avant suppression d'une nature
		/// de représentation.
		/// </summary>
		/// <param name="sender"> Source de l'évènement. </param>
		/// <param name="e"> Evènement envoyé lors de la vérification d'un élément actuel. </param>
		private void Manager_PreviewCommandCanExecute(object sender, PreviewCommandEventArgs e)
		{
			// The delete command is routed by the type of list passed as parameter. Deletion is
			// refused for any other parameter.
			if (e.Command.Equals(UIModuleManager.DeleteCommand))
			{
				if (e.Parameter is ListView<SheetBusinessKindView>)
				{
					e.CanExecute = this.CanDeleteSheetBusinessKind();
				}
				else if (e.Parameter is ListView<ObjectBusinessKindView>)
				{
					e.CanExecute = this.CanDeleteObjectBusinessKind();
				}
				else
				{
					e.CanExecute = false;
				}
			}
			else if (e.Command.Equals(UIModuleManager.AppendCommand))
			{
				// Appending needs the creation right on a function. Other commands are left
				// untouched.
				e.CanExecute = FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "171");
			}
		}

		private bool CanDeleteObjectBusinessKind()
		{
			// With no selection, deletion is refused.
			if (this.CurrentItems?.CurrentItem?.ObjectBusinessKinds?.SelectedItems?.Count > 0)
			{
				// At least one unselected child must stay visible. For example, selecting every
				// visible child makes canDelete false.
				var canDelete = this.CurrentItems.CurrentItem.ObjectBusinessKinds.Where(obk => !obk.IsSelected)
																	.Where(obk2 => obk2.Visible.Value)
																	.Any();

				if (!canDelete)
				{
					return false;
				}

				// Enabled when at least one selected child is non-system. A mix of system and
				// non-system children therefore still enables deletion.
				return this.CurrentItems.CurrentItem.ObjectBusinessKinds.SelectedItems
										.FirstOrDefault(item => item.IsSystem == 0) != null;
			}
			return false;
		}

		private bool CanDeleteSheetBusinessKind()
		{
			if (this.CurrentItems?.SelectedItems?.Count > 0)
			{
				// Enabled as soon as any selected sheet kind is non-system.
				return this.CurrentItems.SelectedItems.FirstOrDefault(item => !item.IsSystem) != null;
			}
			return false;
		}

		private void CurrentItemsProperty_DeleteRequestMessage(object sender, DeleteRequestMessageEventArgs<SheetBusinessKindView> e)
		{
			if (this.CurrentItems != null && this.CurrentItems.SelectedItems != null && this.CurrentItems.SelectedItems.Count > 0)
			{
				// The message variant built with true is used when the selection contains at least
				// one system kind. An empty or missing selection uses the false variant.
				SheetBusinessKindView systemItem = this.CurrentItems.SelectedItems.FirstOrDefault(item => item.IsSystem);

				if (systemItem != null)
				{
					e.Message = new SheetBusinessKindDeleteManager(this).GetDeleteRequestMessage(true);
				}
				else
				{
					e.Message = new SheetBusinessKindDeleteManager(this).GetDeleteRequestMessage(false);
				}
			}
			else
			{
				e.Message = new SheetBusinessKindDeleteManager(this).GetDeleteRequestMessage(false);
			}
		}

		private void ObjectBusinessKindsProperty_DeleteRequestMessage(object sender, DeleteRequestMessageEventArgs<ObjectBusinessKindView> e)
		{
			// The message is built from the items about to be deleted, always using the false
			// variant.
			e.Message = new ObjectBusinessKindDeleteManager(e.DeleteItems).GetDeleteRequestMessage(false);
		}

		/// <summary>
		/// Gère l'event de modification de la propriété GeometryType.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void GeometryTypeProperty_Changed(
			object sender,
			UpdatablePropertyChangedEventArgs<Common.Map.Config.Sheet.ObjectBusinessKind, ObjectBusinessKindView, GeometryType> e)
		{
			// Draws a new aspect for the new geometry, seeded with the current aspect id. Its
			// three parts are then copied without opening an edit on the aspect.
			Aspect randomAspect = AspectRule.GetRandomAspect(e.EntityView.Aspect.Id,
				e.CurrentValue);

			// Définir les aspects.
			e.EntityView.Aspect.SetValueWithoutEdit(AspectView.AspectPointProperty,
				randomAspect.AspectPoint);
			e.EntityView.Aspect.SetValueWithoutEdit(AspectView.AspectLineProperty,
				randomAspect.AspectLine);
			e.EntityView.Aspect.SetValueWithoutEdit(AspectView.AspectSurfaceProperty,
				randomAspect.AspectSurface);

			// The exclusion lookup filters by GeometryType, so the previous choice is cleared when
			// the geometry changes.
			e.EntityView.AssociatedExclusionCauseId = null;

			// Sets the object kind and icon, then refreshes the aspect part used by that geometry.
			// Circle, Ellipse, Rectangle and Polygon all refresh the surface part. Any other value
			// leaves ObjectKind and Icon unchanged.
			switch (e.CurrentValue)
			{
				case GeometryType.LineString:
					e.EntityView.ObjectKind = ObjectKind.LineObject;
					e.EntityView.Icon = "IconeTypeObjetLigne";
					e.EntityView.Aspect.AspectLine.Refresh();
					break;
				case GeometryType.Point:
					e.EntityView.ObjectKind = ObjectKind.PointObject;
					e.EntityView.Icon = "Icone-14E10BC3";
					e.EntityView.Aspect.AspectPoint.Refresh();
					break;
				case GeometryType.Polygon:
					e.EntityView.ObjectKind = ObjectKind.AreaObject;
					e.EntityView.Icon = "IconeIlot";
					e.EntityView.Aspect.AspectSurface.Refresh();
					break;
				case GeometryType.Circle:
					e.EntityView.ObjectKind = ObjectKind.CircleObject;
					e.EntityView.Icon = "Icone-32051A59";
					e.EntityView.Aspect.AspectSurface.Refresh();
					break;
				case GeometryType.Ellipse:
					e.EntityView.ObjectKind = ObjectKind.EllipseObject;
					e.EntityView.Icon = "Icone-32051A62";
					e.EntityView.Aspect.AspectSurface.Refresh();
					break;
				case GeometryType.Rectangle:
					e.EntityView.ObjectKind = ObjectKind.RectangleObject;
					e.EntityView.Icon = "Icone-320519F2";
					e.EntityView.Aspect.AspectSurface.Refresh();
					break;
			}
		}

		#endregion

		#region UI Logic

		/// <summary>
		/// Binds the command to its static Execute and CanExecute handlers. The DependOn paths on
		/// the command property decide when CanExecute is evaluated again.
		/// </summary>
		public static readonly ViewCommandProperty<InputSheetBusinessKindModule> IncreaseObjectBusinessKindOrderCommandProperty =
			new ViewCommandProperty<InputSheetBusinessKindModule>(nameof(IncreaseObjectBusinessKindOrderCommand),
				IncreaseObjectBusinessKindOrderCommandProperty_Execute,
				IncreaseObjectBusinessKindOrderCommandProperty_CanExecute);

		public static readonly ViewCommandProperty<InputSheetBusinessKindModule> DecreaseObjectBusinessKindOrderCommandProperty =
			new ViewCommandProperty<InputSheetBusinessKindModule>(nameof(DecreaseObjectBusinessKindOrderCommand),
				DecreaseObjectBusinessKindOrderCommandProperty_Execute,
				DecreaseObjectBusinessKindOrderCommand_CanExecute);

		/// <summary>
		/// Commande de gestion de l'augmentation de l'ordre de l'objet
		/// </summary>
		[DependOn("CurrentItems.CurrentPosition")]
		[DependOn("CurrentItems.CurrentItem.ObjectBusinessKinds.IsEmpty")]
		[DependOn("CurrentItems.CurrentItem.ObjectBusinessKinds.CurrentPosition")]
		[DependOn("CurrentItems.CurrentItem.ObjectBusinessKinds.Count")]
		[DependOn("CurrentItems.CurrentItem.ObjectBusinessKinds.CurrentItem.Name")]
		public ViewCommand IncreaseObjectBusinessKindOrderCommand
		{
			get { return GetValue<ViewCommand>(IncreaseObjectBusinessKindOrderCommandProperty); }
		}

		/// <summary>
		/// Moves the selected child one place earlier in the sorted list. It needs a current child
		/// with a non-empty name.
		/// </summary>
		static void IncreaseObjectBusinessKindOrderCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<InputSheetBusinessKindModule> e)
		{
			if (e.EntityView.CurrentItems == null || e.EntityView.CurrentItems.CurrentItem == null || e.EntityView.CurrentItems.CurrentItem.ObjectBusinessKinds == null ||
				e.EntityView.CurrentItems.CurrentItem.ObjectBusinessKinds.IsEmpty || e.EntityView.CurrentItems.CurrentItem.ObjectBusinessKinds.Count == 0 ||
				e.EntityView.CurrentItems.CurrentItem.ObjectBusinessKinds.CurrentItem == null ||
				string.IsNullOrEmpty(e.EntityView.CurrentItems.CurrentItem.ObjectBusinessKinds.CurrentItem.Name))
			{
				e.CanExecute = false;
				return;
			}
			// The first position cannot move up.
			e.CanExecute = e.EntityView.CurrentItems.CurrentItem.ObjectBusinessKinds.CurrentPosition != 0;
		}

		static void IncreaseObjectBusinessKindOrderCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputSheetBusinessKindModule> e)
		{
			// Moves the child up by swapping its DisplayOrder with the previous child's.
			if (e.EntityView.CurrentItems.CurrentItem == null
				|| e.EntityView.CurrentItems.CurrentItem.ObjectBusinessKinds.CurrentItem == null)
			{
				return;
			}

			ListView<ObjectBusinessKindView> list = e.EntityView.CurrentItems.CurrentItem.ObjectBusinessKinds;
			// Guards position 0 and the -1 used for no current item.
			if (list.CurrentPosition < 1)
			{
				return;
			}
			// A pending edit on the child must pass validation and be committed before the swap.
			// If validation fails, the command does nothing.
			if (list.CurrentItem.IsEditing)
			{
				if (list.CurrentItem.Validate(Thread.CurrentThread.CurrentUICulture))
				{
					list.CurrentItem.EndEdit();
				}
				else
				{
					return;
				}
			}

			ObjectBusinessKindView selectedItem = list.CurrentItem;
			ObjectBusinessKindView item = list.GetItemView(list.CurrentPosition - 1);
			// The old value is kept before it is overwritten. For example, with the selected child
			// at 3 and the previous one at 2, the selected child becomes 2 and the other becomes
			// 3.
			int? lastDisplay = selectedItem.DisplayOrder;
			selectedItem.BeginEdit();
			selectedItem.DisplayOrder = item.DisplayOrder;
			selectedItem.EndEdit();
			item.BeginEdit();
			item.DisplayOrder = lastDisplay;
			item.EndEdit();
			// Refreshing re-applies the DisplayOrder sort so the two rows change places.
			list.Refresh();
		}

		/// <summary>
		/// Commande de gestion de la diminution de l'ordre de l'objet
		/// </summary>
		[DependOn("CurrentItems.CurrentPosition")]
		[DependOn("CurrentItems.CurrentItem.ObjectBusinessKinds.IsEmpty")]
		[DependOn("CurrentItems.CurrentItem.ObjectBusinessKinds.CurrentPosition")]
		[DependOn("CurrentItems.CurrentItem.ObjectBusinessKinds.Count")]
		[DependOn("CurrentItems.CurrentItem.ObjectBusinessKinds.CurrentItem.Name")]
		public ViewCommand DecreaseObjectBusinessKindOrderCommand
		{
			get { return GetValue<ViewCommand>(DecreaseObjectBusinessKindOrderCommandProperty); }
		}

		/// <summary>
		/// Moves the selected child one place later. It has the same preconditions as the increase
		/// command.
		/// </summary>
		static void DecreaseObjectBusinessKindOrderCommand_CanExecute(object sender, ViewCommandCanExecuteEventArgs<InputSheetBusinessKindModule> e)
		{
			if (e.EntityView.CurrentItems.CurrentItem == null || e.EntityView.CurrentItems.CurrentItem.ObjectBusinessKinds == null ||
				e.EntityView.CurrentItems.CurrentItem.ObjectBusinessKinds.IsEmpty ||
				e.EntityView.CurrentItems.CurrentItem.ObjectBusinessKinds.CurrentItem == null ||
				e.EntityView.CurrentItems.CurrentItem.ObjectBusinessKinds.Count == 0 ||
				string.IsNullOrEmpty(e.EntityView.CurrentItems.CurrentItem.ObjectBusinessKinds.CurrentItem.Name))
			{
				e.CanExecute = false;
				return;
			}
			// The last position, Count - 1, cannot move down.
			e.CanExecute = e.EntityView.CurrentItems.CurrentItem.ObjectBusinessKinds.CurrentPosition != e.EntityView.CurrentItems.CurrentItem.ObjectBusinessKinds.Count - 1;
		}

		/// <summary>
		/// Mirror of the increase execution, swapping DisplayOrder with the next child.
		/// </summary>
		static void DecreaseObjectBusinessKindOrderCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputSheetBusinessKindModule> e)
		{
			if (e.EntityView.CurrentItems.CurrentItem == null || e.EntityView.CurrentItems.CurrentItem.ObjectBusinessKinds.CurrentItem == null)
			{
				return;
			}

			ListView<ObjectBusinessKindView> list = e.EntityView.CurrentItems.CurrentItem.ObjectBusinessKinds;
			if (list.CurrentPosition == list.Count - 1)
			{
				return;
			}
			if (list.CurrentItem.IsEditing)
			{
				if (list.CurrentItem.Validate(Thread.CurrentThread.CurrentUICulture))
				{
					list.CurrentItem.EndEdit();
				}
				else
				{
					return;
				}
			}

			ObjectBusinessKindView selectedItem = list.CurrentItem;
			// The next view is read before any value changes. For example, with the selected child
			// at 2 and the next one at 3, the two orders are exchanged.
			ObjectBusinessKindView item = list.GetItemView(list.CurrentPosition + 1);
			int? lastDisplay = selectedItem.DisplayOrder;
			selectedItem.BeginEdit();
			selectedItem.DisplayOrder = item.DisplayOrder;
			selectedItem.EndEdit();
			item.BeginEdit();
			item.DisplayOrder = lastDisplay;
			item.EndEdit();
			list.Refresh();
		}
		#endregion

		#region Private methods

		/// <summary>
		/// Réinitialise les objets associés de l'item courant lorsqu'un rechargement est nécessaire.
		/// </summary>
		/// <param name="sender"> Source de l'évènement. </param>
		/// <param name="e"> Evènement envoyé lors de la préview de change de l'item courrant. </param>
		private void CurrentItemsProperty_PreviewCurrentItemChange(
			object sender,
			PreviewCurrentItemChangeEventArgs<SheetBusinessKindView> e)
		{
			// Nulling the children makes ObjectBusinessKindsProperty_LoadingValueOnVisible fetch
			// them again from the service. Resetting the flag means this happens only once per
			// request.
			if (_needRefreshObjectBusinessKinds)
			{
				e.CurrentItem.Entity.ObjectBusinessKinds = null;
				_needRefreshObjectBusinessKinds = false;
			}
		}

		/// <summary>
		/// Méthode 'événementielle' appelée sur la validation de la nature d'objet.
		/// </summary>
		/// <param name="sender">La source de l'événement.</param>
		/// <param name="e">Evènement envoyé lors de la validation de la métier class.</param>
		private void SheetBusinessKindViewInstance_Validating(
			object sender,
			EntityInstancePropertyValidatingEventArgs<Common.Map.Config.Sheet.SheetBusinessKind, SheetBusinessKindView> e)
		{
			// Checks the required fields on the entity being edited.
			BusinessResult result = SheetBusinessKindRule.CheckRequiredFields(
				e.EntityView.UpdatingEntity);
			
			// When the first entity reference has violations, the second tab is selected so they
			// are shown.
			if(result.EntitiesRef.Count > 0 && result.EntitiesRef[0].Violations.Count > 0)
			{
				CurrentTabControlIndex = 1;
			}

			// Merging adds these violations to any already in the validation result.
			e.BusinessResult.Merge(result);
		}

		private void ObjectBusinessKindsProperty_LoadingValueOnVisible(
			object sender,
			LoadingOnVisibleEventArgs<SheetBusinessKindView> e)
		{
			ObjectBusinessKindCollection entity = null;
			// Already-loaded children are kept as is, so the service is only called while the
			// collection is null.
			if (e.ParentView.Entity.ObjectBusinessKinds != null)
				return;

			// Loads only this sheet kind, identified by its id, at the level that includes its
			// children.
			BusinessResult<Common.Map.Config.Sheet.SheetBusinessKindCollection> results =
				ServiceProviderHelper<IInputSheetBusinessKindService>.Instance.
					LoadSheetBusinessKinds(new SheetBusinessKindFilter
					{ SheetBusinessKindInfoLevel = SheetBusinessKindInfoLevels.ObjectBusinessKinds },
						LoadingLevel.Ids,
						new List<Guid> { e.ParentView.Entity.Id });

			CheckBusinessResult(results);
			if (results.Value != null && results.Value.Count > 0)
			{
				entity = results.Value.First().ObjectBusinessKinds;

				// The HashSet removes repeated exclusion-cause ids before they are loaded through
				// the lookup filter.
				HashSet<Guid> lookupObjectIds = new HashSet<Guid>();
				foreach (ObjectBusinessKind obk in entity)
				{
					if (!obk.AssociatedExclusionCauseId.IsNullOrEmpty())
					{
						lookupObjectIds.Add(obk.AssociatedExclusionCauseId.Value);
					}
				}

				LoadingListManager<ObjectBusinessKind> loadingManager = new LoadingListManager<ObjectBusinessKind>();
				loadingManager.GetEntities(new LookupObjectBusinessKindFilter
				{
					LoadingLevel = LoadingLevel.Ids,
					IdsToLoad = lookupObjectIds
				});
				loadingManager.LoadEntities(this, out BusinessResult listLoadingResults);

				CheckBusinessResult(listLoadingResults);
				// Children are assigned only when the service returned the sheet kind. Otherwise
				// they stay null and the next visibility triggers another load.
				e.ParentView.Entity.ObjectBusinessKinds = entity;
			}
		}

		/// <summary>
		/// Méthode de gestion de la suppression de nature d'objet associé
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ObjectBusinessKindsProperty_DeleteItems(object sender, DeleteItemsEventArgs<ObjectBusinessKindView> e)
		{
			// Records the deletion for the next save.
			_deletedObjectBusinessKinds.AddRange(e.DeleteItems);

			//Recalcule l'ordre d'affichage
			if (e.ListView.Count > 0)
			{
				CalculateObjectBusinessKindOrder(e.ListView);
			}
		}

		public Boolean LoadData()
		{
			// Loads every sheet kind at header level.
			BusinessResult<SheetBusinessKindCollection> results = this.InstanceOf<IInputSheetBusinessKindService>().LoadSheetBusinessKinds(new SheetBusinessKindFilter { SheetBusinessKindInfoLevel = SheetBusinessKindInfoLevels.Header },
				LoadingLevel.Full, null);
			CheckBusinessResult(results);

			List<Common.Map.Config.Sheet.SheetBusinessKind> filteredList;

			// Users with this right see Vector and Image kinds, and other users see Vector only.
			if (FunctionManagerClientHelper.HasRight(Windows.Rights.FunctionManager.Instance, "279", RightKind.Modification))
			{
				filteredList = results.Value.Where(it => it.SheetBusinessKindType == SheetBusinessKindType.Vector || it.SheetBusinessKindType == SheetBusinessKindType.Image).ToList();
			}
			else
			{
				filteredList = results.Value.Where(it => it.SheetBusinessKindType == SheetBusinessKindType.Vector).ToList();
			}

			this.CurrentEntities.LoadFrom(filteredList);

			// The filtered list is loaded first and the service's success flag is returned
			// afterwards.
			return results.IsSuccess;
		}
		#region Save code
		/// <summary>
		/// Gère l'événement de sauvegarde.
		/// </summary>
		/// <param name="sender"> Source de l'évènement. </param>
		/// <param name="e"> Evènement envoyé sur la sauvegarde. </param>
		private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
		{
			// The notifier arguments are filled before saving, from the module's added, modified
			// and deleted entities.
			BusinessResult result = new BusinessResult();
			List<Guid> deletedObjectBusinessKindIdList = new List<Guid>();

			SheetBusinessKindNotifierEventArgs eventArgs =
					new SheetBusinessKindNotifierEventArgs(new List<Common.Map.Config.Sheet.SheetBusinessKind>(),
															new List<Common.Map.Config.Sheet.SheetBusinessKind>(),
															new List<Common.Map.Config.Sheet.SheetBusinessKind>());

			eventArgs.Added.AddRange(this.AddedEntities);
			eventArgs.Updated.AddRange(this.ModifiedEntities);
			eventArgs.Deleted.AddRange(this.DeletedEntities);

			// Pending deletions take the whole save. When they exist, the current item's own
			// changes are not sent in this run.
			if (this.DeletedEntities.Count > 0)
			{
				new SheetBusinessKindDeleteManager(this).TryDeleteEntities(out result);

				// Moves to the previous row after deletion. For example, position 3 moves to 2,
				// while position 0 or -1 is kept as is.
				if (this.CurrentItems.CurrentPosition <= 0)
				{
					this.MoveCurrentToPosition(this.CurrentItems.CurrentPosition);
				}
				else
				{
					this.MoveCurrentToPosition(this.CurrentItems.CurrentPosition - 1);
				}
			}
			else
			{
				// Sauvegarde de l'entité principale
				SheetBusinessKindCollection entityToSave = new SheetBusinessKindCollection();
				// The copy of the current item that carries its edits is the one saved.
				entityToSave.Add(this.CurrentItems.CurrentItem.UpdatingEntity);

				if(this.CurrentItems.CurrentItem.IsAdded)
				{
					result = ServiceProviderHelper<IInputSheetBusinessKindService>.Instance
					.AddSheetBusinessKinds(entityToSave);
				}
				else if (this.CurrentItems.CurrentItem.IsModified)
				{
					ObjectBusinessKindCollection addedOBK = null,
												modifiedOBK = null;

					SheetBusinessKindFilter filter = new SheetBusinessKindFilter();
					// Child collections are sent only when the info level includes them.
					filter.SheetBusinessKindInfoLevel = this.CalculateSheetBusinessKindInfoLevel();

					if ((filter.SheetBusinessKindInfoLevel & SheetBusinessKindInfoLevels.ObjectBusinessKinds) == SheetBusinessKindInfoLevels.ObjectBusinessKinds)
					{
						addedOBK = new ObjectBusinessKindCollection(this.CurrentItems.CurrentItem.ObjectBusinessKinds
																						.Where(item => item.IsAdded).Select(item => item.Entity));
						modifiedOBK = new ObjectBusinessKindCollection(this.CurrentItems.CurrentItem.ObjectBusinessKinds
																						.Where(item => !item.IsAdded && item.IsModified)
																						.Select(item => item.Entity));
						// System children are excluded from the deletion request. For example,
						// with 3 children deleted and 1 of them system, 2 ids are sent.
						deletedObjectBusinessKindIdList = this._deletedObjectBusinessKinds.Where(item => item.IsSystem == 0)
						                                                                  .Select(item => item.Id).ToList();
					}

					result = ServiceProviderHelper<IInputSheetBusinessKindService>.Instance
						.UpdateSheetBusinessKinds(entityToSave, addedOBK, modifiedOBK, deletedObjectBusinessKindIdList, filter);
				}

			}

			// Gérer les exceptions fonctionnelles spécifiques à la suppression des sous
			// objets associés pour mettre en évidence le avertissement pour cet item spécifique.
			if (result.HasViolations(BusinessErrorKindsPV.EntityRef.UsingError))
			{
				// Donnée spécifique présentant un problème.
				this.ProcessUsingError(deletedObjectBusinessKindIdList,
					result);
				_ = this.CurrentItems.CurrentItem.Entity.ObjectBusinessKinds = null;
				result.Clear(BusinessErrorKindsPV.EntityRef.UsingError);
			}

			// Fewer ids sent than deletions recorded means some removed children still exist on
			// the server, so a reload is requested. This includes the add path, where no ids are
			// sent at all.
			if (deletedObjectBusinessKindIdList.Count < this._deletedObjectBusinessKinds.Count)
				_needRefreshObjectBusinessKinds = true;

			// When a reload is pending, the children still on screen are renumbered.
			if (!this.CurrentItems.CurrentItem.ObjectBusinessKinds.IsNullOrEmpty() && this._needRefreshObjectBusinessKinds)
			{
				CalculateObjectBusinessKindOrder(this.CurrentItems.CurrentItem.ObjectBusinessKinds);
			}

			_deletedObjectBusinessKinds.Clear();

			// Remaining violations are thrown. The notification below is sent only on success.
			if (result.HasViolations())
			{
				ThrowBusinessResult(result);
			}

			e.Success = !result.HasViolations();

			if (e.Success)
			{
				this.InstanceFor<UINotifier<SheetBusinessKindNotifierEventArgs>>(MapDataChangedNotifierDescriptions.SheetBusinessKindNotifierDescription)
				    .Notify(eventArgs);
			}
		}

		/// <summary>
		/// Permet la gestion de l'utilisation associé à un objet
		/// </summary>
		/// <param name="deletedObjectBusinessKindIds"> List d'Ids des objets supprimés. </param>
		/// <param name="businessResult"> Résultats des traitements business. </param>
		private void ProcessUsingError(List<Guid> deletedObjectBusinessKindIds, BusinessResult businessResult)
		{
			// Splits the conflicting children into two groups: children that could not be deleted
			// (their id is in the deletion list) and children that could not be updated (all
			// others). Each violation's reference key gives the child view. Using sets means a
			// repeated name is listed once.
			HashSet<string> undeletedObjectNames = new HashSet<string>();
			HashSet<string> unupdatedObjectNames = new HashSet<string>();

			foreach (BusinessViolation usedEntityRef in businessResult.AllViolations(BusinessErrorKindsPV.EntityRef.UsingError))
			{
				ObjectBusinessKindView item = (ObjectBusinessKindView)this.CurrentItems.CurrentItem.ObjectBusinessKinds.GetView(usedEntityRef.EntityRefKey);
				if (deletedObjectBusinessKindIds.Contains(item.Id))
				{
					_ = undeletedObjectNames.Add(item.Name);
				}
				else
				{
					_ = unupdatedObjectNames.Add(item.Name);
				}
			}

			string values = "";
			string getMessage;

			// Formatting depends on the count. One name is inserted as is. Two to five names
			// become a bulleted list, for example A and B give "\n - A\n - B\n". Above five, only
			// the count is shown.
			if (undeletedObjectNames.Count > 0)
			{
				if (undeletedObjectNames.Count > 1)
				{
					values = "\n - ";
				}

				values += string.Join("\n - ", undeletedObjectNames.ToArray());

				if (undeletedObjectNames.Count > 1)
				{
					values += "\n";
				}

				if (undeletedObjectNames.Count == 1)
				{
					getMessage = ApplicationResources.Instance.GetString("Core.Map.Config.SheetBusinessKind.Message.MessageUndeletedOneEntityObjectBusinessKind", values);
				}
				else if (undeletedObjectNames.Count <= 5)
				{
					getMessage = ApplicationResources.Instance.GetString("Core.Map.Config.SheetBusinessKind.Message.MessageUndeletedSmallListObjectBusinessKind", values);
				}
				else
				{
					getMessage = ApplicationResources.Instance.GetString("Core.Map.Config.SheetBusinessKind.Message.MessageUndeletedLargeListObjectBusinessKind", undeletedObjectNames.Count);
				}

				DialogBox.ShowMessage(getMessage, MessageBoxButton.OK);
			}

			if (unupdatedObjectNames.Count > 0)
			{
				// Resets the text, which may still hold the names from the deletion block above.
				values = "";

				if (unupdatedObjectNames.Count > 1)
				{
					values = "\n - ";
				}

				values += string.Join("\n - ", unupdatedObjectNames.ToArray());

				if (unupdatedObjectNames.Count > 1)
				{
					values += "\n";
				}

				if (unupdatedObjectNames.Count == 1)
				{
					getMessage = ApplicationResources.Instance.GetString("Core.Map.Config.SheetBusinessKind.Message.MessageUnupdatedOneEntityObjectBusinessKind", values);
				}
				else if (unupdatedObjectNames.Count <= 5)
				{
					getMessage = ApplicationResources.Instance.GetString("Core.Map.Config.SheetBusinessKind.Message.MessageUnupdatedSmallListObjectBusinessKind", values);
				}
				else
				{
					getMessage = ApplicationResources.Instance.GetString("Core.Map.Config.SheetBusinessKind.Message.MessageUnupdatedLargeListObjectBusinessKind", unupdatedObjectNames.Count);
				}

				DialogBox.ShowMessage(getMessage, MessageBoxButton.OK);
			}

			// Requests a reload of the children after the conflicts have been reported.
			_needRefreshObjectBusinessKinds = true;
		}

		private SheetBusinessKindInfoLevels CalculateSheetBusinessKindInfoLevel()
		{
			// The header level is always included. The children level is added only when the child
			// list exists and has been modified.
			SheetBusinessKindInfoLevels result = 0;

			result |= SheetBusinessKindInfoLevels.Header;

			if (this.CurrentItems.CurrentItem.ObjectBusinessKinds != null &&
					this.CurrentItems.CurrentItem.ObjectBusinessKinds.IsModified)
			{
				result |= SheetBusinessKindInfoLevels.ObjectBusinessKinds;
			}

			return result;
		}

		/// <summary>
		/// Méthode de recalcul de l'ordre des objets associés
		/// </summary>
		/// <param name="objectBusinessKinds"></param>
		private static void CalculateObjectBusinessKindOrder(ListView<ObjectBusinessKindView> objectBusinessKinds)
		{
			// Walks the children sorted by DisplayOrder over a copied list, so changing values
			// does not disturb the iteration. Any order greater than the running value is lowered
			// to that value plus one. For example, 2, 5, 5, 9 become 1, 2, 3, 4. Values not
			// greater than the running value, such as a second 1, are left unchanged.
			if (objectBusinessKinds.Count > 0)
			{
				int i = 0;
				foreach (ObjectBusinessKindView item in
					objectBusinessKinds.OrderBy(objectBusinessKind => objectBusinessKind.DisplayOrder).ToList())
				{
					int? itemOrder = item.DisplayOrder;
					if (itemOrder > i)
					{
						item.BeginEdit();
						item.DisplayOrder = (short)(i + 1);
					}

					itemOrder = item.DisplayOrder;
					i = itemOrder.Value;
				}
			}
		}
		#endregion
		#endregion

		#region Overriding

		/// <summary>
		/// Reloads the list before appending. The append then raises the add and default-value
		/// events handled above.
		/// </summary>
		public void NewSheetBusinessKind()
		{
			this.LoadData();

			this.CurrentItems.Add();
		}

		#endregion
	}
}
