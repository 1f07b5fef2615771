/*
 * Edits the category layout of one map: a list of map categories, each with an ordered list of
 * sheets, loaded from and saved through the config map service. The constructor wires handlers on
 * the module manager, the lookups, the default-value hooks, a property change, the delete prompts
 * and two footer notifiers. Together these handlers keep new orders above both saved and unsaved
 * values, hide sheets and categories already in use from the lookups, clear a category's sheets
 * when its sheet category changes, and block appending while the current row is blank. MapId must
 * be set before LoadData or category creation, since both read it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Data;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Lookups.Internal;
using Lanlavik.Data.Query;
using Lanlavik.PV.Common.Map.Config;
using Lanlavik.Windows.Rights;
using Lanlavik.PV.Common.UIEntityForm;
using Lanlavik.PV.Core.Map.Config.ConfigMap.ConfigMap;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Map.Config.SheetCategory;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.ComponentModel;
using Lanlavik.PV.Core.Map;
using FooterNotifierLevel = Lanlavik.PV.Common.FooterNotifierLevel;

namespace Lanlavik.PV.Core.Map.Config.ConfigMap
{
	public class ConfigMapModule : UIListModule<MapCategory, MapCategoryView>
	{
		/// <summary>
		/// Backing value of MapId, also read directly by NextCategoryOrder and by the sheet lookup
		/// filter.
		/// </summary>
		private int _mapId;
		/// <summary>
		/// Arrow-reorder handler for the sheets of the current category. Save does not move items
		/// itself; it opens an edit on the current category and increments its UpdateCount.
		/// Validate then checks the sheet list and ends the module's edit only when the list is
		/// valid and an edit is open.
		/// </summary>
		private sealed class UpDownSheetModule : IUpAndDownArrowModule
		{
			private readonly ConfigMapModule _owner;

			public UpDownSheetModule(ConfigMapModule owner)
			{
				_owner = owner;
			}

			public void Refresh()
			{
				// Expects a current category; it is not checked for null here.
				_owner.CurrentItems.CurrentItem.MapCategorySheets.Refresh();
			}

			public void Save(IUpAndDownArrowItem currenItem, IUpAndDownArrowItem switchItem)
			{
				_owner.CurrentItems.CurrentItem.BeginEdit();
				_owner.CurrentItems.CurrentItem.UpdateCount += 1;
			}

			public bool Validate()
			{
				bool isValid = _owner.CurrentItems.CurrentItem.MapCategorySheets.Validate(System.Globalization.CultureInfo.CurrentCulture);
				bool result = isValid;

				if (result && _owner.EditState != Lanlavik.Data.EditState.NotEditing)
				{
					_owner.EndEdit();
				}

				return result;
			}
		}

		/// <summary>
		/// Same pattern at category level: Save only opens an edit on the whole list, and Validate
		/// ends the module's edit after the list validates.
		/// </summary>
		private sealed class UpDownCategoryModule : IUpAndDownArrowModule
		{
			private readonly ConfigMapModule _owner;

			public UpDownCategoryModule(ConfigMapModule owner)
			{
				_owner = owner;
			}

			public void Refresh()
			{
				_owner.CurrentItems.Refresh();
			}

			public void Save(IUpAndDownArrowItem currenItem, IUpAndDownArrowItem switchItem)
			{
				_owner.CurrentItems.BeginEdit();
			}

			public bool Validate()
			{
				bool isValid = _owner.CurrentItems.Validate(System.Globalization.CultureInfo.CurrentCulture);
				bool result = isValid;

				if (result && _owner.EditState != Lanlavik.Data.EditState.NotEditing)
				{
					_owner.EndEdit();
				}

				return result;
			}
		}
		public IUpAndDownArrowModule UpDownCategoryHandler { get; private set; }

		public IUpAndDownArrowModule UpDownSheetHandler { get; private set; }
		/// <summary>
		/// The current category's sheet category name comes from the lookup cache filled by
		/// LoadData or AddSheetCategory. With no current item or an empty id, the same resource
		/// format receives an empty string.
		/// </summary>
		[DependOn("CurrentItems.CurrentPosition")]
		[DependOn("CurrentItems.CurrentItem.SheetCategoryId")]
		public string DetailTitle => (this.CurrentItems.CurrentItem != null && this.CurrentItems.CurrentItem.SheetCategoryId != System.Guid.Empty) ?
			   string.Format(System.Globalization.CultureInfo.CurrentCulture, ApplicationResources.Instance.GetString("Core.Map.Config.ConfigMap.ConfigMapForm.DetailTitle"), this.InstanceFor(LookupSheetCategoryDataProvider.Description).GetEntity(this.CurrentItems.CurrentItem.SheetCategoryId).Name)
			   : string.Format(System.Globalization.CultureInfo.CurrentCulture, ApplicationResources.Instance.GetString("Core.Map.Config.ConfigMap.ConfigMapForm.DetailTitle"), string.Empty);
		public int MapId
		{
			get { return _mapId; }
			set { _mapId = value; }
		}

		/// <summary>
		/// The sheet panel is MasterHidden until the list has items, a current category exists and
		/// that category has a sheet category chosen; then it is Write.
		/// </summary>
		[DependOn("CurrentItems.Count")]
		[DependOn("CurrentItems.CurrentPosition")]
		[DependOn("CurrentItems.CurrentItem.SheetCategoryId")]
		public RightType MapCategorySheetOverrideRightType
		{
			get
			{
				if (this.CurrentItems.Count == 0 || this.CurrentItems.CurrentItem == null || this.CurrentItems.CurrentItem.SheetCategoryId == System.Guid.Empty)
				{
					return RightType.MasterHidden;
				}

				return RightType.Write;
			}
		}

		/// <summary>
		/// Write only when function "48" exists and grants Write, otherwise MasterHidden.
		/// </summary>
		public RightType MapCategoryOverrideRightType
		{
			get
			{
				if(FunctionManager.Instance.GetFunction("48")  != null
					&& FunctionManager.Instance.GetFunction("48").RightType == RightType.Write)
				{
					return RightType.Write;
				}
				return RightType.MasterHidden;
			}
		}

		/// <summary>
		/// Same check as MapCategoryOverrideRightType, but the fallback is Hidden rather than
		/// MasterHidden.
		/// </summary>
		public RightType MapCategoryUpAndDownOverrideRightType
		{
			get
			{
				if (FunctionManager.Instance.GetFunction("48") != null
					&& FunctionManager.Instance.GetFunction("48").RightType == RightType.Write)
				{
					return RightType.Write;
				}
				return RightType.Hidden;
			}
		}

		public ConfigMapModule()
		{
			this.UpDownSheetHandler = new UpDownSheetModule(this);
			this.UpDownCategoryHandler = new UpDownCategoryModule(this);
			
			Manager.PreviewCommandExecuted += new EventHandler<PreviewCommandEventArgs>(this.Manager_PreviewCommandExecuted);
			Manager.SaveExecuted += new EventHandler<ExecutedEventArgs>(Manager_SaveExecuted);
			//le filtre de la lookup doit récupérer aussi les données masquées
			LookupSheetModule.LookupEvents[MapCategorySheetView.SheetIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupSheetFilter>>(this.ConfigMapModule_Initialize);


			LookupSheetCategoryModule.LookupEvents[MapCategoryView.SheetCategoryIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupSheetCategoryFilter>>(ConfigMapModule_Initialize);
			//Lors de la création d'une nouvelle categorie,
			//l'order est calculé d'après la valeur sauvegardé en base.
			MapCategorySheetView.MapCategorySheetViewInstance.SetDefaultValues += new EventHandler<Lanlavik.Windows.Data.PropertyDescription.EntityInstancePropertySetDefaultValuesEventArgs<Lanlavik.PV.Common.Map.Config.MapCategorySheet, MapCategorySheetView>>(MapCategorySheetViewInstance_SetDefaultValues);
			MapCategoryView.MapCategoryViewInstance.SetDefaultValues += new EventHandler<Lanlavik.Windows.Data.PropertyDescription.EntityInstancePropertySetDefaultValuesEventArgs<Lanlavik.PV.Common.Map.Config.MapCategory, MapCategoryView>>(MapCategoryViewInstance_SetDefaultValues);
			((UpdatablePropertyDescriptor<Lanlavik.PV.Common.Map.Config.MapCategory, MapCategoryView, Guid>)MapCategoryView.SheetCategoryIdProperty).Changed += new EventHandler<UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.Map.Config.MapCategory, MapCategoryView, Guid>>(SheetCategoryIdProperty_Changed);


			CurrentItemsProperty.DeleteRequestMessage += new EventHandler<DeleteRequestMessageEventArgs<MapCategoryView>>(CurrentItemsProperty_DeleteRequestMessage);
			MapCategoryView.MapCategorySheetsProperty.DeleteRequestMessage += new EventHandler<DeleteRequestMessageEventArgs<MapCategorySheetView>>(MapCategorySheetsProperty_DeleteRequestMessage);
			// Both notifiers are routed to overloads of ConfigMapModule_Notified, picked by the
			// event-args type.
			InstanceFor<UINotifier<SheetFooterNotifierEventArgs>>(MapFooterNotifierDescriptions.SheetFooterNotifierDescription).Notified += ConfigMapModule_Notified;
			InstanceFor<UINotifier<SheetCategoryFooterNotifierEventArgs>>(MapFooterNotifierDescriptions.SheetCategoryFooterNotifierDescription).Notified += ConfigMapModule_Notified;

		}

		/// <summary>
		/// FooterChanging and other unhandled levels do nothing. Confirm allows the action, and
		/// OtherEntityChanged puts the newly added sheet category on the current category.
		/// </summary>
		void ConfigMapModule_Notified(object sender, SheetCategoryFooterNotifierEventArgs e)
		{
			if (e != null && e.NotifierLevel != FooterNotifierLevel.FooterChanging)
			{
				switch (e.NotifierLevel)
				{
					case FooterNotifierLevel.Confirm:
						e.CanExecute = true;
						break;
					case FooterNotifierLevel.OtherEntityChanged:
						AddSheetCategory(e.AddedEntityId);
						break;
				}
			}
		}

		/// <summary>
		/// Same handling for the sheet footer, except that the new sheet goes into the current
		/// sheet row.
		/// </summary>
		void ConfigMapModule_Notified(object sender, SheetFooterNotifierEventArgs e)
		{
			if (e != null && e.NotifierLevel != FooterNotifierLevel.FooterChanging)
			{
				switch (e.NotifierLevel)
				{
					case FooterNotifierLevel.Confirm:
						e.CanExecute = true;
						break;
					case FooterNotifierLevel.OtherEntityChanged:
						AddSheet(e.AddedEntityId);
						break;
				}
			}
		}

		/// <summary>
		/// Expects both a current category and a current sheet row inside it.
		/// </summary>
		private void AddSheet(Guid sheetId)
		{
			CurrentItems.CurrentItem.MapCategorySheets.CurrentItem.BeginEdit();
			CurrentItems.CurrentItem.MapCategorySheets.CurrentItem.SheetId = sheetId;
		}
		/// <summary>
		/// Reloads the category lookup cache so that the new name can be resolved by DetailTitle
		/// and the delete prompts. Example: existing categories use A and B, and C is added, so
		/// IdsToLoad is {A, B, C}. If C is already used, the set keeps a single C.
		/// </summary>
		private void AddSheetCategory(Guid sheetCategoryId)
		{
			HashSet<Guid> sheetCategoryIds = new HashSet<Guid>(this.CurrentItems.Select(item => item.SheetCategoryId));
			sheetCategoryIds.Add(sheetCategoryId);
			InstanceFor(LookupSheetCategoryDataProvider.Description).Invalidate();
			BusinessResult result;
			InstanceFor(LookupSheetCategoryDataProvider.Description).InitEntities(new LookupSheetCategoryFilter()
			{
				IdsToLoad = sheetCategoryIds,
				LoadingLevel = Lanlavik.PV.Common.LoadingLevel.Initialized,

			}, out result);


			this.CurrentItems.CurrentItem.BeginEdit();
			this.CurrentItems.CurrentItem.SheetCategoryId = sheetCategoryId;
		}
		/// <summary>
		/// A sheet category change drops every sheet of that category. The list is cleared only
		/// when the entity already has sheets.
		/// </summary>
		private void SheetCategoryIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.Map.Config.MapCategory, MapCategoryView, Guid> e)
		{
			if (e.EntityView.Entity != null && e.EntityView.Entity.MapCategorySheets != null && e.EntityView.Entity.MapCategorySheets.Any())
			{
				e.EntityView.MapCategorySheets.Clear();
			}
		}

		/// <summary>
		/// Replaces the confirm text only when the current sheet row has a sheet. Both names come
		/// from the lookup caches. Otherwise e.Message is left as it was.
		/// </summary>
		private void MapCategorySheetsProperty_DeleteRequestMessage(object sender, DeleteRequestMessageEventArgs<MapCategorySheetView> e)
		{
			if (CurrentItems.CurrentItem.MapCategorySheets.CurrentItem != null && CurrentItems.CurrentItem.MapCategorySheets.CurrentItem.SheetId != Guid.Empty)
			{
				e.Message = string.Format(System.Globalization.CultureInfo.CurrentCulture, ApplicationResources.Instance.GetString("Core.Map.Config.ConfigMap.Message.ConfirmDeleteOneSheet"),
					InstanceFor(LookupSheetDataProvider.Description).GetEntity(CurrentItems.CurrentItem.MapCategorySheets.CurrentItem.SheetId).Name,
					InstanceFor(LookupSheetCategoryDataProvider.Description).GetEntity(CurrentItems.CurrentItem.SheetCategoryId).Name);
			}
		}

		/// <summary>
		/// Custom text only when the current category has a sheet category, whose name comes from
		/// the lookup cache.
		/// </summary>
		private void CurrentItemsProperty_DeleteRequestMessage(object sender, DeleteRequestMessageEventArgs<MapCategoryView> e)
		{
			if (this.CurrentItems.CurrentItem != null && this.CurrentItems.CurrentItem.SheetCategoryId != System.Guid.Empty)
			{
				e.Message = string.Format(System.Globalization.CultureInfo.CurrentCulture, ApplicationResources.Instance.GetString("Core.Map.Config.ConfigMap.Message.ConfirmDeleteOneCategory"),
					this.InstanceFor(LookupSheetCategoryDataProvider.Description).GetEntity(this.CurrentItems.CurrentItem.SheetCategoryId).Name);
			}
		}

		/// <summary>
		/// Runs when a new category is created. Its defaults, including its order, come from
		/// MapCategoryRule, and rule violations are raised through ThrowBusinessResult.
		/// </summary>
		private void MapCategoryViewInstance_SetDefaultValues(object sender, Lanlavik.Windows.Data.PropertyDescription.EntityInstancePropertySetDefaultValuesEventArgs<Lanlavik.PV.Common.Map.Config.MapCategory, MapCategoryView> e)
		{
			BusinessResult result = new BusinessResult();
			new MapCategoryRule().InitializeDefaultValues(e.NewEntity, NextCategoryOrder(), result);
			if (result.HasViolations())
			{
				ThrowBusinessResult(result);
			}
		}

		/// <summary>
		/// Same as for categories, with MapCategorySheetRule and the next sheet order.
		/// </summary>
		private void MapCategorySheetViewInstance_SetDefaultValues(object sender, Lanlavik.Windows.Data.PropertyDescription.EntityInstancePropertySetDefaultValuesEventArgs<Lanlavik.PV.Common.Map.Config.MapCategorySheet, MapCategorySheetView> e)
		{
			BusinessResult result = new BusinessResult();
			new MapCategorySheetRule().InitializeDefaultValues(e.NewEntity, NextSheetOrder(), result);
			if (result.HasViolations())
			{
				ThrowBusinessResult(result);
			}
		}

		/// <summary>
		/// Returns the larger of the server's next order and the highest unsaved order plus one.
		/// Example: the server returns 4 and local orders are 2 and 7, so maxOrderItem is 8 and 8
		/// is used. With no sheets, DefaultIfEmpty(maxOrder - 1) + 1 gives back the server value.
		/// Requires a current category.
		/// </summary>
		private int NextSheetOrder()
		{
			BusinessResult result;
			//On récupére le prochain ordre à utiliser sur la base
			int maxOrder = ServiceProviderHelper<IConfigMapService>.Instance.NextSheetOrder(CurrentItems.CurrentItem.Id, out result);
			if (result.HasViolations())
			{
				ThrowBusinessResult(result);
			}
			//Si on a modifié un ordre qui n'est pas encore sauvegardé. On prend le max des items visible + 1.
			int maxOrderItem = CurrentItems.CurrentItem.MapCategorySheets.Select(item => item.Order.Value).DefaultIfEmpty(maxOrder - 1).Max() + 1;
			if (maxOrderItem > maxOrder)
			{
				maxOrder = maxOrderItem;
			}
			return maxOrder;
		}

		/// <summary>
		/// Same calculation for categories, with the server call keyed by _mapId. Example: the
		/// server returns 3 and local orders are 0 and 1, so maxOrderItem is 2 and 3 is kept.
		/// </summary>
		private int NextCategoryOrder()
		{
			BusinessResult result;
			//On récupére le prochain ordre à utiliser sur la base
			int maxOrder = ServiceProviderHelper<IConfigMapService>.Instance.NextCategoryOrder(_mapId, out result);
			if (result.HasViolations())
			{
				ThrowBusinessResult(result);
			}
			//Si on a modifié un ordre qui n'est pas encore sauvegardé. On prend le max des items visible + 1.
			int maxOrderItem = CurrentItems.Select(item => item.Order.Value).DefaultIfEmpty(maxOrder - 1).Max() + 1;
			if (maxOrderItem > maxOrder)
			{
				maxOrder = maxOrderItem;
			}
			return maxOrder;
		}

		//Le filtre de la lookup doit récupérer aussi les données masquées.
		private void ConfigMapModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupSheetFilter> e)
		{
			// A typed filter switches the load to WithId, using the criteria text. A first open
			// loads at InitAndExpiration. Any other trigger keeps the defaults.
			if (e.FilterParams != null)
			{
				e.Params.LoadingLevel = Common.LoadingLevel.WithId;
				e.Params.FilterValue = e.FilterParams.Criteria.ToString();
			}
			else if (e.CurrentTrigger == Lanlavik.Windows.Controls.InitializeTrigger.Init)
			{
				e.Params.LoadingLevel = Common.LoadingLevel.InitAndExpiration;
			}
			// Hides every sheet used by any category of the map, but keeps the current row's own
			// sheet selectable. Example: category X has S1 and S2, Y has S3, and the current row
			// holds S2, so {S1, S3} is hidden.
			e.Params.SheetsToHideIds = new HashSet<Guid>(this.CurrentItems.SelectMany(item => item.MapCategorySheets).Select(item => item.SheetId));
			if (this.CurrentItems.CurrentItem != null && this.CurrentItems.CurrentItem.MapCategorySheets.CurrentItem != null)
			{
				e.Params.SheetsToHideIds.Remove(this.CurrentItems.CurrentItem.MapCategorySheets.CurrentItem.SheetId);
			}
			// Passes the map id along with the sheets to hide.
			e.Params.MapId = _mapId;
		}
		//Le filtre de la lookup doit récupérer aussi les données masquées.
		private void ConfigMapModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupSheetCategoryFilter> e)
		{
			// Same loading-level choice as the sheet lookup.
			if (e.FilterParams != null)
			{
				e.Params.LoadingLevel = Common.LoadingLevel.WithId;
				e.Params.FilterValue = e.FilterParams.Criteria.ToString();
			}
			else if (e.CurrentTrigger == Lanlavik.Windows.Controls.InitializeTrigger.Init)
			{
				e.Params.LoadingLevel = Common.LoadingLevel.InitAndExpiration;
			}
			// Collects the sheet category ids of every category except those equal to the current
			// one's, so the current choice stays visible. With no current item nothing is hidden.
			// Example: categories A, B and C with B current give [A, C].
			List<Guid> idsToHide = new List<Guid>();
			foreach (MapCategoryView item in this.CurrentItems)
			{
				if (this.CurrentItems.CurrentItem != null && this.CurrentItems.CurrentItem.SheetCategoryId != item.SheetCategoryId)
				{
					idsToHide.Add(item.SheetCategoryId);
				}
			}
			e.Params.SheetCategorieIds = idsToHide;
		}

		/// <summary>
		/// Stops Append while the current row is blank. For the category list that means the
		/// current category has no sheet category; for the sheet list it means the current sheet
		/// row has no sheet. Other commands are not affected.
		/// </summary>
		void Manager_PreviewCommandExecuted(object sender, Lanlavik.Windows.Data.PreviewCommandEventArgs e)
		{
			if (e.Command.Equals(UIModuleManager.AppendCommand) && (CurrentItems.CurrentItem != null))
			{
				if (e.Parameter is ListViewBase<MapCategoryView>)
				{
					if (this.CurrentItems.CurrentItem.SheetCategoryId.IsNullOrEmpty())
					{
						e.CanExecute = false;
					}
				}
				else if (e.Parameter is ListViewBase<MapCategorySheetView> && CurrentItems.CurrentItem.MapCategorySheets.CurrentItem != null && CurrentItems.CurrentItem.MapCategorySheets.CurrentItem.SheetId.IsNullOrEmpty())
				{
					e.CanExecute = false;
				}
			}
		}

		/// <summary>
		/// Sends all current entities and MapId in one call at the AboutMapCategory info level.
		/// Violations go to ThrowBusinessResult and the save is marked unsuccessful.
		/// </summary>
		void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
		{
			BusinessResult result;
			ServiceProviderHelper<IConfigMapService>.Instance.UpdateConfigMap(new ConfigMapFilter()
			{
				FilterInfoLevels = Lanlavik.PV.Common.BusinessFilter.FilterInfoLevels.AboutMapCategory
			}, MapId, new MapCategoryCollection(this.CurrentEntities.ToList()), out result);
			if (result.HasViolations())
			{
				ThrowBusinessResult(result);
				e.Success = false;
			}
		}

		public void LoadData()
		{
			BusinessResult result;
			// Loads with rights applied, since IsNotRightApplied is false.
			MapCategoryCollection _undoList = ServiceProviderHelper<IConfigMapService>.Instance.LoadConfigMap(new ConfigMapFilter()
			{
				MapId = this.MapId,
				IsNotRightApplied = false
			}, out result);

			// When loading fails, nothing is loaded into the list.
			if (!result.HasViolations())
			{
				// Load lookup data
				HashSet<Guid> sheetCategoryIds = new HashSet<Guid>();
				HashSet<Guid> sheetIds = new HashSet<Guid>();
				// Gathers the sheet category ids of all loaded categories so their names can be
				// preloaded in one call.
				foreach (MapCategory category in _undoList)
				{
					sheetCategoryIds.Add(category.SheetCategoryId);
					foreach (MapCategorySheet item in category.MapCategorySheets)
					{
						sheetIds.Add(item.SheetId);
					}
				}
				CurrentEntities.LoadFrom(_undoList);

				// This reassigns result, so the check below also catches lookup failures.
				InstanceFor(LookupSheetCategoryDataProvider.Description).InitEntities(new LookupSheetCategoryFilter()
				{
					IdsToLoad = sheetCategoryIds,
					LoadingLevel = Common.LoadingLevel.Initialized,
				}, out result);


				// Runs after the lookup is filled, so that DetailTitle and the delete prompts find
				// the current item's name.
				CurrentItems.MoveCurrentToFirst();
			}
			if (result.HasViolations())
			{
				ThrowBusinessResult(result);
			}
		}

	}
}
