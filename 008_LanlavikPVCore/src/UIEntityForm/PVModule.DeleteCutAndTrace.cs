using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.IC.Core;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Rights;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Labels;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Config.ConfigMap.ConfigMap;
using Lanlavik.PV.Core.Map.Config.Sheet;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.PV.Core.Settings;
namespace Lanlavik.PV.Core.UIEntityForm
{
	public abstract partial class PVModule<TEntity, TEntityView> : UIListModule<TEntity, TEntityView>, IPVModule, IMapModule, ISurfaceProvider, IDistanceProvider, IBusinessModule
		where TEntity : class
		where TEntityView : ViewBase<TEntity>
	{
		#region carto
		#region Delete Object
		/// <summary>
		/// Supprime un objet cartographique.
		/// Attention, cela suppose que l'entité ou ses dépendances a déjà été supprimée 
		/// dans le state de l'entityView donc il faut quand appeller DeleteMapObject
		/// lorsque l'on appelle le delete de la classe de base.
		/// </summary>
		protected void DeleteMapObject(IEnumerable<IMapObjectView> items)
		{
			Guid idSheet = MapCategorySheetView.SheetId;
			// Only items with a map object that is actually loaded on the active sheet are kept.
			// ToList fixes this set, because the geometries are removed below.
			items = items.Where(item => item.MapObjectId != Guid.Empty && ToolManager.IO.Contain(idSheet, item.MapObjectId)).ToList();
			// Geometries are kept for a later delete only when the record already exists. A new or
			// deleted record has nothing to delete on the server side.
			if (EditState != EditState.New && EditState != EditState.Deleted)
				_mapObjectPendingDelete.AddRange(items.Where(item => item.MapObjectId != Guid.Empty).Select(item => new GeoObjectPendingDelete(ToolManager.IO.GetGeometry(idSheet, item.MapObjectId), ToolManager.IO.GetVisible(idSheet, item.MapObjectId))));
			// The geometries are removed from the map before the view lookup entries are dropped.
			// Both use the same filtered list.
			PVMapEngine.RemoveGeometries(idSheet, items.Select(item => item.MapObjectId));
			foreach (var item in items)
			{
				if (_dicMapObjectView.ContainsKey(item.MapObjectId))
				{
					_dicMapObjectView.Remove(item.MapObjectId);
				}
			}
		}
		#endregion
		#endregion Carto
		#region DeleteSelectedItems

		/// <summary>
		/// Permet de savoir qu'on est en train de supprimer la sélection
		/// </summary>
		public bool IsDeletingSelectedItems { get; private set; }
		/// <summary>
		/// Supprime les objets dont la sélection est cochée.
		/// 1 - Place le currentItem sur le premier élément s'il n'y en a pas.
		/// 2 - Demande confirmation à l'utilisateur.
		/// 3 - Supprime les view sélectionnées.
		/// 4 - Sauvegarde les modifs si l'utilisateur l'a confirmée.
		/// 5 - En mode carte, retire le currentItem s'il n'a pas d'objet cartographique.
		/// </summary>
		/// <returns>False si l'utilisateur a dit non ou si une erreur est survenue.</returns>
		public bool DeleteSelectedItems()
		{
			// The delete works on the current item, so the first item is made current when none is
			// set.
			if (this.CurrentItems.CurrentItem == null)
			{
				this.CurrentItems.MoveCurrentToFirst();
			}
			bool result;
			try
			{
				this.IsDeletingSelectedItems = true;
				// IsDeletingSelectedItems stays true only while the delete runs, and finally
				// resets it even on an exception.
				result = ((UIModuleManager)this.Manager).DeleteExecutedDefault(this.CurrentItems);
			}
			finally
			{
				this.IsDeletingSelectedItems = false;
			}
			Hourglass.StartWait();
			var save = false;
			try
			{
				// Nothing is saved if the delete was refused or failed. The method then returns
				// false, even though AfterDeleteMapItems still runs.
				if (result)
					save = ((IMapModule)this).Save(true);
				// In map mode, a current item without geometry cannot be shown on the map, so the
				// position is cleared.
				if (this.IsMapMode && this.CurrentItems.CurrentItem != null && (this.CurrentItems.CurrentItem as IMapObjectView).MapObjectId == Guid.Empty)
					this.CurrentItems.MoveCurrentToPosition(-1);
				AfterDeleteMapItems();
			}
			finally
			{
				Hourglass.StopWait();
			}
			return save;
		}
		protected virtual void AfterDeleteMapItems()
		{

		}
		/// <summary>
		/// Indique si l'utilisateur a le droit de supprimer un obget cartographique et s'il y a des objets sélectionnés
		/// </summary>
		/// <returns>Propriété runtime => OnPropertyChanged('CanDeleteMapObject') obligatoire</returns>
		public virtual bool CanDeleteMapObject
		{
			get
			{
				// Deleting needs a loaded map engine, consultation mode, at least one selected map
				// object and creation rights on the active sheet's function.
				return MapEngine != null && IsConsultationMode && PVMapEngine.Selection.TotalCount > 0
						&& FunctionManager.Instance.IsRightTypeCreation(UIMapHelper.GetFunctionId(LookupActiveSheet));
			}
		}
		#endregion
		#region Unit

		public UnitSettings UnitSettings
		{
			get
			{
				// Prendre les reglages globals dans tous les cas :
				// - lecture
				// - conversion
				// pas de gestion des droits
				return SettingsManager.GetSettings<UnitSettings>();
			}
		}
		/// <summary>
		/// ComboBox Unit pour la surface.
		/// </summary>
		public virtual LookupUnit SurfaceLookupUnit { get { return null; } }
		public LookupUnit DistanceLookupUnit
		{
			get
			{
				// The unit is cached after the first load. If the provider does not have it yet, a
				// full load of just that id is forced, and then it is read again.
				if (_distanceLookupUnit == null && UnitSettings != null)
				{
					LookupUnitDataProvider provider = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription);
					Guid id = UnitSettings.DistanceUnitId;
					_distanceLookupUnit = provider.GetEntity(id);
					//Si l'unité n'a pas était chargé initialement alors on le force
					if (_distanceLookupUnit == null)
					{
						provider.GetEntities(new LookupUnitFilter() { IdsToLoad = new HashSet<Guid>() { UnitSettings.DistanceUnitId }, LoadingLevel = LoadingLevel.Full }, out BusinessResult ds);
						_distanceLookupUnit = provider.GetEntity(id);
					}
				}
				return _distanceLookupUnit;
			}
		}

		#region IMapModule Implementations

		public virtual string DistanceFormat
		{
			get
			{
				var precisionDecimal = 2;
				var result = "##,###,##0";
				// With a precision of 2, the format is "##,###,##0.##". Decimals are optional, so
				// 3 shows as "3".
				for (var i = 0; i < precisionDecimal; i++)
				{
					if (i == 0)
						result += ".#";
					else
						result += "#";
				}
				return result;
			}
		}
		public virtual string SurfaceFormat
		{
			get { return GetValue(SurfaceFormatProperty); }
			set { SetValue(SurfaceFormatProperty, value); }
		}
		#endregion
		#endregion

		#region Cut
		public event EventHandler<CutEventArgs> ShowCutModale;
		protected void OnShowCutModale(object sender, CutEventArgs e)
		{
			if (ShowCutModale != null)
				ShowCutModale(sender, e);
		}

		public ObservableCollection<TEntityView> CutViews { get; set; }
		public TEntityView CuttingView { get; set; }
		public bool IsCutting { get; set; }

		public virtual void BeforeCut()
		{ }
		/// <summary>
		/// Méthode appellée après la création des entités découpées (géométrie ok).
		/// </summary>
		public virtual void FinalizeCut()
		{
			this.CutViews = null;
			this.CuttingView = null;
		}
		public virtual void CanCutGeo(BusinessResult businessResult)
		{
			if (this.CurrentItems.CurrentItem == null)
			{
				businessResult.Violations.Add(BusinessErrorKinds.Empty, BusinessViolationLevel.Message, "Core.Map.UIMapForm.UIMapForm.CutImpossibleNoSelection");
				return;
			}
			// Outside map mode, a current item that already has geometry cannot be cut.
			if (!this.IsMapMode && (this.CurrentItems.CurrentItem as IMapObjectView).MapObjectId != Guid.Empty)
				businessResult.Violations.Add(BusinessErrorKinds.Empty, BusinessViolationLevel.Message, "Core.Map.UIMapForm.UIMapForm.CutImpossibleHasGeo");
		}
		/// <summary>
		/// Crée les entités découpées à partir des géométries issues de la découpe.
		/// </summary>
		/// <param name="idGeos">Un tableau contenant les id des geométries découpées</param>
		public void CutCreated(List<Guid> idGeos)
		{
			try
			{
				try
				{
					Hourglass.StartWait();
					this.IsCutting = true;
					// The original view is remembered before the cut records are added. It is
					// removed from the list only after AfterCreatingCutViews has run.
					this.CuttingView = this.CurrentItems.CurrentItem;
					this.CutViews = new ObservableCollection<TEntityView>();
					var mapObjects = this.ToolManager.IO.GetGeometries(this.MapCategorySheetView.SheetId, idGeos);
					foreach (var mapObject in mapObjects)
					{
						var cutEntity = this.GetCutEntity(mapObject, this.CuttingView.Entity);
						// A null from GetCutEntity skips that geometry. The base implementation
						// returns null for every geometry, so subclasses must override it.
						if (cutEntity != null)
						{
							var idx = this.CurrentItems.AddEntity(cutEntity, ListViewAddState.New);
							this.CutViews.Add(this.CurrentItems[idx]);
						}
					}
					this.AfterCreatingCutViews();
					this.CurrentItems.Remove(this.CuttingView);
				}
				finally
				{
					Hourglass.StopWait();
				}
				// With the modal, saving is left to the modal flow. Without it, the cut is saved
				// at once.
				if (this.NeedOpenCutModale)
				{
					this.OpenCutModale();
					this.CurrentItems.Refresh();
				}
				else
				{
					((IMapModule)this).Save(true);
				}
			}
			finally
			{
				// The cut state is always reset, even when creating the records or saving fails.
				this.FinalizeCut();
				this.SelectCurrentItem();
				this.IsCutting = false;
				this.CuttingView = null;
			}
		}
		public virtual bool NeedOpenCutModale
		{
			get
			{
				return false;
			}
		}
		protected virtual void AfterCreatingCutViews()
		{
		}
		private void OpenCutModale()
		{
			var e = new CutEventArgs();
			// Map validation is suppressed while the modal runs, and it is restored even on an
			// exception.
			_suppressValidateMap = true;
			try
			{
				//Désélectionne les objets qui ne font pas partie des découpées
				foreach (var item in this.CurrentModule.CurrentIMapObjectViews)
				{
					if (!this.CutViews.Contains(item as TEntityView))
						item.IsSelected = false;
				}
				this.OnShowCutModale(this, e);
				// If the modal is cancelled in map mode, the geometries of the cut records are
				// removed, and the original record becomes current again.
				if (!e.IsValidate)
				{
					if (this.IsMapMode)
						this.DeleteMapObject(this.CutViews.Cast<IMapObjectView>());
					this.CurrentModule.MoveCurrentTo(this.CuttingView as IMapObjectView);
				}
				else
				{
					if (this.IsMapMode)
						this.ToolManager.Select.UnselectAll();
				}
			}
			finally
			{
				_suppressValidateMap = false;
			}
		}
		public IEnumerable<IMapObjectView> CurrentIMapObjectViews
		{
			get
			{
				return this.CurrentItems.Cast<IMapObjectView>();
			}
		}
		public IEnumerable<IMapObjectView> SelectedIMapObjectViews
		{
			get
			{
				return this.CurrentItems.SelectedItems.Cast<IMapObjectView>();
			}
		}
		protected virtual TEntity GetCutEntity(GeoObject mapObject, TEntity cuttingEntity)
		{
			return null;
		}
		protected virtual TEntity GetCutEntity(TEntity cuttingEntity, double coefProrata)
		{
			return null;
		}
		#endregion
		#region Import raster	
		public event EventHandler<EventArgs> ShowImportRasterWizard;
		/// <summary>
		/// Envoie un event sur le click du menu de l'Import wizard
		/// Les sous classes concretes doivent s'abonner a cette event
		/// </summary>
		protected void OnShowImportRasterWizard(object sender, EventArgs e)
		{
			if (ShowImportRasterWizard != null)
				ShowImportRasterWizard(sender, e);
		}

		/// <summary>
		/// Le droit qui va s'appliquer au menu d'import raster de l'import wizard
		/// </summary>
		/// <returns></returns>
		[DependOn(nameof(IsRasterSheetActive))]
		[DependOn(nameof(IsMapMode))]
		public Lanlavik.Rights.RightType WizardImportRasterOverrideRightType
		{
			get
			{
				//si le droit du menu d'import matriciel n'est pas accordé, pas d'import matriciel
				if (FunctionManager.Instance.GetFunction("10257") == null
					|| FunctionManager.Instance.GetFunction("10257").RightType == Lanlavik.Rights.RightType.Deny)
					return Lanlavik.Rights.RightType.Deny;
				//en mode carte?
				if (this.IsMapMode && this.IsRasterSheetActive)
				{
					//Le type de feuille
					DataSourceKind dataSourceKind = InstanceFor<LookupSheetDataSourceDataProvider>(LookupSheetDataSourceDataProvider.Description).GetEntity(LookupActiveSheet.SheetDataSourceId).DataSourceKind;
					//Si c'est un fond de carte importé
					if (dataSourceKind == DataSourceKind.File)
						//Alors on peut modifier
						return FunctionManager.Instance.GetFunction("10257").RightType;
					//On peut pas modifier
					return Lanlavik.Rights.RightType.Deny;
				}
				//on peut pas modifier
				return Lanlavik.Rights.RightType.Deny;
			}
		}
		#endregion

		#region Trace
		protected bool IsTraceToAdd { get; set; }

		[DependOn(nameof(MapMode))]
		[DependOn(nameof(CurrentModule))]
		[DependOn(nameof(IsMapMode))]
		public ViewCommand AddTraceCommand
		{
			get { return GetValue<ViewCommand>(AddTraceCommandProperty); }
		}
		private static void AddTraceCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<PVModule<TEntity, TEntityView>> e)
		{
			// The command is enabled only when a current map module exists and it allows the
			// AddTrace tool.
			e.CanExecute = e.EntityView.CurrentModule != null && e.EntityView.CurrentModule.CanExecuteTool(MapToolKind.AddTrace);
		}
		private static void AddTraceCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<PVModule<TEntity, TEntityView>> e)
		{
			e.EntityView.CurrentModule.ExecuteTool(MapToolKind.AddTrace, e.Parameter);
		}
		protected virtual void ManageTraceStart()
		{
			MapMode = MapMode.Trace;
		}
		protected virtual void ManageTraceStop()
		{
			MapMode = MapMode.Consultation;
			OnFocus(EventArgs.Empty);
		}
		#endregion

		public bool IsCreatingObjectFromTrace { get; private set; }
		/// <summary>
		/// Transforme les traces sélectionnées en objets complets puis sauvegarde
		/// </summary>
		/// <returns></returns>
		public void CreateObjectFromTrace()
		{
			this.IsCreatingObjectFromTrace = true;
			List<Guid> selectedGeoId = this.ToolManager.Select.GetSelectedGeometriesId().ToList();
			try
			{
				Wait.EnableWaitStatus();
				// Only selected geometries that are still traces are converted. Their ids are
				// recorded as modified so that the save includes them.
				List<TEntityView> listViewFromSelectedGeo = this.GetIMapObjectViews(selectedGeoId).Where(item => item.IsTrace).Select(item => item as TEntityView).ToList();
				this.ChangeToFullObject(listViewFromSelectedGeo);
				this._modifiedMapObjectIds.AddRange(listViewFromSelectedGeo.Select(view => (view as IMapObjectView).MapObjectId));
				Wait.DisableWaitStatus();
				//Si les geo venant du croisement on plusieurs objets, on ne peux pas savoir lequel l'utilisateur veux remplir, on ne peux donc pas lui proposé de saisir la suite de l'objet
				if (listViewFromSelectedGeo.Count == 1)
					this.OpenModale();
				// If the save fails, the conversion is rolled back by CancelEdit. The modified ids
				// are cleared in both cases.
				if (!((IMapModule)this).Save(true))
					this.CancelEdit();
				this._modifiedMapObjectIds.Clear();
				this.RaiseManagerTrace();
			}
			finally
			{
				this.IsCreatingObjectFromTrace = false;
			}
		}
		/// <summary>
		/// Méthode permettant de passé la Traces selectionnée en entière
		/// </summary>
		/// <param name="traceList"> Liste de Traces à modifier</param>
		protected virtual void ChangeToFullObject(List<TEntityView> traceList)
		{
			foreach (TEntityView item in traceList)
			{
				item.BeginEdit();
				(item as IMapObjectView).IsTrace = false;
			}
		}
		/// <summary>
		/// Indique si on est en train de séparer les mailles selectionnée
		/// </summary>
		public bool IsSeparatingTrace { get; private set; }
		/// <summary>
		/// Méthode permettant de séparer les module parent, impactés par les mailles sélectionnées dans la liste
		/// </summary>
		public void SeparateTrace()
		{
			List<TEntityView> cannotSeparate = new List<TEntityView>();
			List<TEntityView> selectedviewsToSepar = new List<TEntityView>();
			this.IsSeparatingTrace = true;
			Wait.EnableWaitStatus();
			try
			{
				// Only views that already have a map object and are not traces can be separated.
				// Selected traces and views without geometry are skipped without any message.
				List<TEntityView> selectedViews = this.GetIMapObjectViews(this.ToolManager.Select.GetSelectedGeometriesId().ToList()).Where(mapObjectView => mapObjectView.MapObjectId != Guid.Empty && !mapObjectView.IsTrace).Cast<TEntityView>().ToList();
				this.BeforeSeparateTrace(selectedViews);
				foreach (var selectedView in selectedViews)
				{
					if (this.CanBeSeparate(selectedView))
						selectedviewsToSepar.Add(selectedView);
					else
						cannotSeparate.Add(selectedView);
				}
				List<Guid> guidToDeleteDb = new List<Guid>();
				foreach (var selectedview in selectedviewsToSepar)
				{
					var traceView = selectedview as ITraceView;
					var newObject = this.CurrentItems.Add();
					selectedview.BeginEdit();
					var geut = ToolManager.IO.GetGeometry(this.MapCategorySheetView.SheetId, traceView.MapObjectId);
					// The geometry is copied under a new id, so the trace record gets its own map
					// object. The old id is then queued for deletion and cleared on the separated
					// view.
					geut.Id = Guid.NewGuid();
					(newObject as IMapObjectView).MapObjectId = geut.Id;
					ToolManager.IO.LoadGeometry(this.MapCategorySheetView.SheetId, geut);
					(newObject as IMapObjectView).IsTrace = true;
					SelectCarto(new List<Guid>() { geut.Id });
					//Une fois le cartogo crée, on modifie le traceId du DomainObject
					guidToDeleteDb.Add(traceView.MapObjectId);
					// The old id must be added to guidToDeleteDb before it is cleared here. Once
					// it is Guid.Empty it can no longer be recovered.
					traceView.MapObjectId = Guid.Empty;
					//Avant d'appeller InitTrace, il faut récupéré la view de la trace liée à la traceView que l'on va séparé, puisque ces la trace que l'on va dé-lier
					List<TEntityView> mapLinkedViewInDb = this.GetMapLinkedViewForSeparateTrace(selectedview);
					//Des qu'une view est utilisée pour l'impact, il faut l'entrer en Edit pour qu'on puisse la modifier et la sauvegarder
					foreach (var mapLinkedView in mapLinkedViewInDb)
					{
						// A linked view is put into edit before its MapObjectId is cleared. This
						// lets the change be saved, or undone by CancelEdit.
						mapLinkedView.BeginEdit();
						//Une fois que l'on a un mapObjectView(l'ancienne).on met son MapObectId a vide pour qu'il ne soit plus persister dans la base de données
						guidToDeleteDb.Add((mapLinkedView as IMapObjectView).MapObjectId);
						(mapLinkedView as IMapObjectView).MapObjectId = Guid.Empty;
					}
					(newObject as ITraceView).InitTrace(selectedview as IMapObjectView);
					//On permet de redéfinir la surface sur l'entité lors de la création de l'autre
					(traceView as ITraceView).SetSurface(null, UpdateInputMode.Never);
				}
				this.AfterSeparateTrace(selectedviewsToSepar);
				// The map objects are deleted in the database and unloaded from the sheet only
				// after a successful save. If the save fails or nothing was unlinked, every view
				// started in edit is cancelled instead.
				if (((IMapModule)this).Save(true) && guidToDeleteDb.Any())
				{
					BusinessResult result;
					ServiceProviderHelper<IMapService>.Instance.DeleteMapObjects(guidToDeleteDb, out result);
					ToolManager.IO.UnloadGeometries(ActiveSheetId, guidToDeleteDb);
				}
				else
					this.CancelEdit();
				this.RaiseManagerTrace();
			}
			finally
			{
				Wait.DisableWaitStatus();
				this.FinallySeparateTrace();
				this.IsSeparatingTrace = false;
			}
			// This runs after the finally block, so the message about views that could not be
			// separated comes after the wait status is lifted. It is not shown if an exception
			// escapes.
			this.ShowImpossibleSeparationMessage(cannotSeparate);
		}
		protected virtual void BeforeSeparateTrace(IEnumerable<TEntityView> toSeparate)
		{

		}
		protected virtual void AfterSeparateTrace(IEnumerable<TEntityView> views)
		{

		}
		protected virtual void FinallySeparateTrace()
		{
		}
		protected virtual void ShowImpossibleSeparationMessage(List<TEntityView> cannotSeparate)
		{

		}


		/// <summary>
		/// vérifie si on peut utiliser l'objet mail pour en faire un
		/// </summary>
		/// <param name="view"></param>
		/// <returns></returns>
		protected virtual bool CanBeSeparate(TEntityView view)
		{
			return true;
		}
		#region Associer


		/// <summary>
		/// indique si on est en train d'associer la maille à un objet, permet d'empêcher le refresh sur onChange de l'EntityForm
		/// </summary>
		public bool IsAssociatingTrace { get; private set; }

		/// <summary>
		/// propriété permettant de savoir si on peut associer une maille à un objet existant
		/// doit avoir un objet détail en cours de création ou un seul objet de sélectionné dans le detailGrid
		/// </summary>
		[DependOn("CurrentItems[AnyItems].IsSelected")]
		public bool AssociateRightType
		{
			get
			{
				//Il faut qu'il ya un seul objet sélectionné ou currentItem en cours de création
				if (this.CurrentItems.SelectedItems.Count == 1 || ((this.CurrentItems.CurrentItem != null && this.CurrentItems.SelectedItems.Count == 0)))
				{//si Il ya une maille connexe on peut l'associé
					if (this.CurrentItems.Any(item => (item as ITraceView).IsAssociable))
					{
						return true;
					}
				}
				return false;
			}
		}
		public void AssociateTrace(EntityKey key)
		{
			this.IsAssociatingTrace = true;
			try
			{
				TEntityView viewToAssociate = this.GetViewFromEntityKey(key) as TEntityView;
				TEntityView mappedView;
				// A single selected trace takes priority over the current item. If neither one is
				// a trace, or the key resolves to no view, the method returns without changing
				// anything.
				if (this.CurrentItems.SelectedItems.Count == 1 && (this.CurrentItems.SelectedItems[0] as IMapObjectView).IsTrace)
				{
					mappedView = this.CurrentItems.SelectedItems[0];
				}
				else if (this.CurrentItems.CurrentItem != null && (this.CurrentItems.CurrentItem as IMapObjectView).IsTrace) 
				{
					mappedView = this.CurrentItems.CurrentItem;
				}
				else
					return;
				if (viewToAssociate == null)
					return;
				this.BeforeAssociateTrace(viewToAssociate);//==> Pour les cus les it, on vérifit que la maille ne viens pas avec un cu différent de celui en cours de traitement
				IC.Core.GeoObject g_toTransferInView = this.ToolManager.IO.GetGeometry(this.MapCategorySheetView.SheetId, (mappedView as IMapObjectView).MapObjectId);
				// The area is taken once, before any record is touched. Every impacted view then
				// gets the same surface, divided by the unit's Conversion. For example, an area of
				// 10000 with a Conversion of 10000 gives a surface of 1.
				double surfaceAreaHa = g_toTransferInView.Geometry.Area();
				// The trace view is taken out of the list before its geometry is copied onto the
				// linked views. Each linked view gets a new MapObjectId, and the same GeoObject is
				// reloaded under that id.
				this.CurrentItems.Remove(mappedView);
				var viewToImpact = this.GetMapLinkedViewForAssociateTrace(viewToAssociate);
				viewToImpact.Add(viewToAssociate);
				//Faire la méme chose que l'associateMap lorsqu'on lie une maille existante
				foreach (var item in viewToImpact)
				{
					item.BeginEdit();
					(item as IMapObjectView).MapObjectId = Guid.NewGuid();
					g_toTransferInView.Id = (item as IMapObjectView).MapObjectId;
					this.ToolManager.IO.LoadGeometry(this.MapCategorySheetView.SheetId, g_toTransferInView);
					this.ModifiedMapObjectIds.Add((item as IMapObjectView).MapObjectId);
					// The surface is set only when a unit exists and its Conversion is not 0.
					// Otherwise the existing surface is kept rather than dividing by zero.
					if (this.SurfaceLookupUnit != null && this.SurfaceLookupUnit.Conversion != 0)
						(item as IMapObjectView).SetSurface(surfaceAreaHa / (double)this.SurfaceLookupUnit.Conversion, UpdateInputMode.Never);
					(item as IMapObjectView).IsVisibleInMaster = true;
					item.EndEdit();
				}
				this.AfterAssociateTrace(viewToAssociate);
				// After a failed save, the edits are cancelled and the pending modified ids are
				// cleared. They must not leak into the next save.
				if (((IMapModule)this).Save(true))
				{
					this.RaiseManagerTrace();
					this.ModifiedMapObjectIds.Clear();
					//1/ refresh the grid
					this.CurrentItems.Refresh();
					//2/ positioner le currentItem sur l'élément associé
					this.CurrentItems.MoveCurrentTo(viewToAssociate);
					//3/ mettre l'objet cartographique en couleur
					SelectCarto(new List<Guid>() { (viewToAssociate as IMapObjectView).MapObjectId });
				}
				else
				{
					this.CancelEdit();
					this.ModifiedMapObjectIds.Clear();
				}
			}
			finally
			{
				this.IsAssociatingTrace = false;
			}

		}
		protected virtual void BeforeAssociateTrace(TEntityView view)
		{
		}

		protected virtual void AfterAssociateTrace(TEntityView view)
		{
			if (this.ToolManager != null)
				this.ToolManager.Select.UnselectAll();
		}
		#endregion Associer
		#region Universal
		private void RaiseManagerTrace()
		{
			base.RaisePropertyChanged("SelectionContentKind");
			base.RaisePropertyChanged("AssociableObjects");
			base.RaisePropertyChanged("AssociateRightType");
		}
		protected virtual List<TEntityView> GetMapLinkedViewForAssociateTrace(TEntityView viewToAssociate)
		{
			return new List<TEntityView> { };
		}
		protected virtual List<TEntityView> GetMapLinkedViewForSeparateTrace(TEntityView viewToDissociate)
		{
			return new List<TEntityView> { };
		}
		protected void RefreshLabels()
		{
			// This takes every geometry of the active sheet in no set order, then refreshes their
			// labels. The cost grows with the size of the sheet.
			var mapObjectIds = this.MapEngine.Content.Map.Sheets.Get(MapCategorySheetView.SheetId).GetGeometries(GeometryOrder.Arbitrary).Select(item => item.Id).ToList();
			RefreshLabels(mapObjectIds);
		}
		protected void RefreshLabels(List<Guid> mapObjectIds)
		{
			// If there is no map engine or no sheet view, nothing is refreshed and no error is
			// raised.
			if (this.MapEngine == null || this.MapCategorySheetView == null)
				return;
			RefreshLabels(this.MapCategorySheetView, mapObjectIds);
		}
		protected void RefreshLabels(MapCategorySheetView sheetView, List<Guid> mapObjectIds)
		{
			// With an empty list the method returns before making any service call and leaves the
			// map untouched.
			if (mapObjectIds.Count == 0)
				return;
			BusinessResult result;
			// One service call loads the labels for every id in the list. The style is set before
			// the content, and both use the same id list.
			var dicLabels = ServiceProviderHelper<IMapService>.Instance.LoadLabels(sheetView.SheetId, mapObjectIds, sheetView.MapSheetSettings.Id, sheetView.MapSheetSettings.ThemeVariableId, sheetView.LookupSheet.SheetBusinessKind.SheetBusinessKindKind, out result);
			CheckBusinessResult(result);
			PVMapEngine.SetGeometryLabelStyle(sheetView.SheetId, mapObjectIds);
			PVMapEngine.SetGeometryLabelContent(sheetView.SheetId, mapObjectIds.Select(id =>
			{
				LabelMapDescription label;
				dicLabels.TryGetValue(id, out label);
				// TryGetValue leaves label at its default when the id has no entry, and the code
				// then reads LabelContent from it. An empty content is sent as null rather than as
				// an empty string.
				return new KeyValuePair<Guid, string>(id, string.IsNullOrEmpty(label.LabelContent) ? null : label.LabelContent);
			}));
		}
		#endregion Universal
	}
}
