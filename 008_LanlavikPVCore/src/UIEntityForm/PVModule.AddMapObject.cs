using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Rights;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.PV.Core.Map.SideBar.Localize;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.Data;
using Lanlavik.Rights;
using Lanlavik.PV.Common.Right;
using Lanlavik.ServiceModel;
using Lanlavik.ComponentModel;
using Lanlavik.IC.Core;
using Lanlavik.IC.Core.Tools;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.Geometries.Operations;
using Lanlavik.IC.Common.Linq;

namespace Lanlavik.PV.Core.UIEntityForm
{
	public abstract partial class PVModule<TEntity, TEntityView> : UIListModule<TEntity, TEntityView>, IPVModule, IMapModule
		where TEntity : class
		where TEntityView : ViewBase<TEntity>
	{
		#region IsDoubleClickOverlapPopupOpen
		public bool IsDoubleClickOverlapPopupOpen
		{
			get { return _isDoubleClickOverlapPopupOpen; }
			set
			{
				_isDoubleClickOverlapPopupOpen = value;
				RaisePropertyChanged("IsDoubleClickOverlapPopupOpen");
			}
		}
		#endregion

		public DelegateCommand ShowModaleCommand
		{
			get
			{
				if (_showModaleCommand == null)
				{
					_showModaleCommand = new DelegateCommand("ShowModaleCommand", typeof(PVModule<TEntity, TEntityView>), this.ShowModaleCommand_Execute);
				}
				return _showModaleCommand;
			}
		}
		private void ShowModaleCommand_Execute(object parameter)
		{
			if (this.CurrentModule == null)
				return;
			if (this.CurrentModule.MoveCurrentToMapObjectId((Guid)parameter))
				this.OpenModale();
		}

		#region SelectItemFromLegendOccurs
		public bool SelectItemFromLegendOccurs { get; set; }
		#endregion





		public virtual void CanModifyGeo(BusinessResult businessResult, MapToolKind mapToolKind) { }


		private void MapObjectManager_Modified(object sender, IdsEventArgs e)
		{
			this.CurrentModule.ApplyMapObjectModifications(e.Ids.ToList(), UpdateInputMode.UpdateIfEqual);
		}

		public void ApplyMapObjectModifications(List<Guid> modifiedMapObjectIds, UpdateInputMode updateInputMode)
		{
			// The list is kept by reference and cleared after a successful save, so the caller's
			// list is emptied too.
			this._modifiedMapObjectIds = modifiedMapObjectIds;
			// An empty list or no current module ends here, before surfaces, labels or saving are
			// touched.
			if (this._modifiedMapObjectIds.Count < 1 || this.CurrentModule == null)
				return;

			this.ModifiedMapObjectIds = this._modifiedMapObjectIds;
			this.AfterModifyMapObject();
			// While a move is in progress the geometry is only transformed, so the computed
			// surfaces and lengths are left as they are.
			if (this.MoveTool == null)
			{
				this.UpdateMapObjectSurfacesLengths(this._modifiedMapObjectIds, updateInputMode);
			}
			// User label positions for the modified objects are dropped so that labels are placed
			// again on the new geometry.
			this.PVMapEngine.DeleteUserLabelPosition(this.LookupActiveSheet.Id, this._modifiedMapObjectIds);
			this.SwitchPointAspect3d();

			// Read before Save so that recursive hole creation still knows which tool was running
			// once the tool has been stopped.
			bool createHole = this.PVMapEngine.ActiveTool is CreateHoleTool;

			// The hole tool is captured before saving because the save branch below stops the
			// active tool; checking it afterwards would miss the recursive hole restart.
			if (this.Save(true))
			{
				this._modifiedMapObjectIds.Clear();

				//si je fais un save sur un outil de modif
				if (this.PVMapEngine.ActiveTool is ModificationTool)
					this.PVMapEngine.StopActiveTool();
				//si je fais un save sur un outil de trou
				else if (this.PVMapEngine.ActiveTool is CreateHoleTool)
					this.PVMapEngine.StopActiveTool();
				//si je fais un save sur l'outil de suppression de trou
				else if (this.PVMapEngine.ActiveTool is DeleteHoleTool)
					this.PVMapEngine.StopActiveTool();
				else if (this.MoveTool != null)
					this.PVMapEngine.StopActiveTool();
			}

			//Créer un autre trou après la validation du précédent
			if (this._isRecursiveMode && createHole)
				CreateHoleCommandProperty_Execute(this, new ViewCommandExecutedEventArgs<PVModule<TEntity, TEntityView>>(CreateHoleCommand, null));

			this.DeleteHoleCommand.Refresh();   
		}

		#region LIFO Modification de MO
		public virtual void BeginUpdateMapObjectSurfacesLengths()
		{
		}
		public virtual void EndUpdateMapObjectSurfacesLengths()
		{
		}

		/// <summary>
		/// Begin and End bracket the whole loop so that derived modules can batch the view updates;
		/// End runs only if no view throws.
		/// </summary>
		public void UpdateMapObjectSurfacesLengths(IEnumerable<Guid> moIds, UpdateInputMode updateInputMode)
		{
			this.BeginUpdateMapObjectSurfacesLengths();
			foreach (IMapObjectView view in GetIMapObjectViews(moIds))
			{
				Guid moId = view.MapObjectId;
				// FirstOrDefault can return null when the object is missing from its sheet, and
				// the next line then dereferences it.
				GeoObject geoObject = ToolManager.IO.GetGeometriesRef(ToolManager.IO.FindSheet(view.MapObjectId), moId.Yield()).FirstOrDefault();
				if (geoObject.Geometry.GeometryType == GeometryType.Area)
				{
					// on force la conversion pour éviter des potentiels problèmes.
					Double Valeur = geoObject.Geometry.Area();
					// Without a unit or with a zero conversion the surface is left unchanged
					// rather than dividing by zero. For example, an area of 25000 with a
					// conversion of 10000 gives 2.5.
					if (SurfaceLookupUnit != null && SurfaceLookupUnit.Conversion != 0)
					{
						view.SetSurface(Valeur / (double)SurfaceLookupUnit.Conversion, updateInputMode);
					}
				}
				else if (geoObject.Geometry.GeometryType == GeometryType.Line)
				{
					double longueur = geoObject.Geometry.Length();
					view.SetLength(longueur, updateInputMode);
				}
			}
			this.EndUpdateMapObjectSurfacesLengths();
		}

		protected void SaveMoveGeometries(Data.BusinessResult br)
		{
			IMapService mapService = ServiceProviderHelper<IMapService>.Instance;
			// Only the first recorded transformation of the move tool is sent, and it is applied
			// to every modified object on the active sheet.
			BusinessResult movedGeometriesBr = mapService.Transform(ModifiedMapObjectIds, this.GetActiveSheetId(), MoveTool.LastTransformations[0].Item2);
			br.Merge(movedGeometriesBr);
		}

		/// <summary>
		/// Permet de comparer entre deux geometries
		/// </summary>
		protected bool Compare(Guid sheetId, Guid mapObjectId1, Guid mapObjectId2)
		{
			GeoObject r = ToolManager.IO.GetGeometry(sheetId, mapObjectId1);
			GeoObject m = ToolManager.IO.GetGeometry(sheetId, mapObjectId2);
			// Strict equality compares the geometries exactly, with no tolerance.
			return GeometryEquals.Strict(r.Geometry, m.Geometry);
		}

		public virtual void BeforeModifyMapObject(MapToolKind mapToolKind, IEnumerable<IMapObjectView> views)
		{
			foreach (IMapObjectView view in views)
			{
				this.SetInModifyingState(view);
			}
			// The current item is also put in modifying state, even when it is not among the given
			// views.
			if (this.CurrentItems.CurrentItem != null)
				this.SetInModifyingState(this.CurrentItems.CurrentItem as IMapObjectView);
		}

		public virtual void AfterModifyMapObject()
		{
		}
		#endregion

		#region Save
		/// <summary>
		/// Saves the module (once <see cref="BeforeSaveExecuted"/> agrees); a module saved with refreshAfterSave loads its
		/// data again after a successful save.
		/// </summary>
		public bool Save(bool suppressValidateMap = false, bool refreshAfterSave = false)
		{
			if (!BeforeSaveExecuted())
			{
				return false;
			}

			// The flag is set only for the duration of this save and is always reset afterwards,
			// even if saving throws.
			_suppressValidateMap = suppressValidateMap;
			try	
			{
				bool saved = this.Manager.SaveExecutedDefault(this);
				if (saved && refreshAfterSave)
				{
					RefreshData(null, null);
				}
				return saved;
			}
			finally
			{
				_suppressValidateMap = false;
			}
		}

		/// <summary>
		/// The map's save of the module (without the refresh after it).
		/// </summary>
		bool IMapModule.Save(bool suppressValidateMap)
		{
			return Save(suppressValidateMap);
		}

		/// <summary>
		/// Runs before the module is saved (by its save command or <see cref="Save"/>): a module checks or completes its
		/// data there, and stops the save by returning false.
		/// </summary>
		protected virtual bool BeforeSaveExecuted()
		{
			return true;
		}
		#endregion

		#region GetModifiedMapObjects
		public List<PVMapObject> GetModifiedMapObjects()
		{
			List<PVMapObject> lstModified = new List<PVMapObject>();
			// A null id list or a missing map engine gives an empty list rather than null.
			if (MapEngine == null || _modifiedMapObjectIds == null)
				return lstModified;

			SheetRef sheet = MapEngine.Content.Map.Sheets.Get(this.MapCategorySheetView.SheetId);

			foreach (var mapObjectId in _modifiedMapObjectIds)
			{
				PVMapObject mapObject = MapToolHelper.MakePVMapObject(sheet.Get(mapObjectId));
                mapObject.SheetId = sheet.Id;

				lstModified.Add(mapObject);
			}
			return lstModified;
		}
		#endregion

		protected Guid GetActiveSheetId()
		{
			// Without a map engine Guid.Empty stands for "no active sheet".
			if (this.MapEngine != null)
				return ToolManager.Sheet.ActiveSheetId;
			return Guid.Empty;
		}



		#region GetAddedMapObjects
		protected List<PVMapObject> GetAddedMapObjects()
		{
			List<PVMapObject> lstAdded = new List<PVMapObject>();
			if (MapEngine == null)
				return lstAdded;

			SheetRef sheet = MapEngine.Content.Map.Sheets.Get(this.MapCategorySheetView.SheetId);

			// Only views that are still being added are collected; views whose geometry is not on
			// the sheet yet are skipped.
			foreach (IMapObjectView view in this.CurrentItems.Where(o => (o as UpdatableObjectBase).IsAdding))
			{
				GeometryRef geo = sheet.Get(view.MapObjectId);
				if (geo != null)
				{
					PVMapObject value = MapToolHelper.MakePVMapObject(geo);
					value.SheetId = sheet.Id;
					lstAdded.Add(value);
				}
			}

            // While localizing, the object being positioned counts as added even though it is not
            // in the adding state.
            if (ToolLocalizeStep == LocalizeStep.Localizing)
            {
                PVMapObject value = MapToolHelper.MakePVMapObject(sheet.Get(ViewToLocalize.MapObjectId));
                value.SheetId = this.MapCategorySheetView.SheetId;
                lstAdded.Add(value);
            }

			return lstAdded;
		}
		#endregion




		#region AddMapObject
        private bool AddItem(bool isTrace)
		{
			// The trace flag is visible only during the append call and is always cleared
			// afterwards.
			IsTraceToAdd = isTrace;
            try
            {
                if (this.CurrentItems != null)
                    return this.Manager.AppendExecutedDefault(this.CurrentItems);

                return false;
            }
            finally
            {
                IsTraceToAdd = false;
            }
		}
			
        public virtual bool CanAddMapObject
		{
			get 
			{ 
				//en mode Texte, on ne peut pas ajouter d'objet
				return this.MapMode == MapMode.Map
					//en mode carto, on vérifie les droits sur le menu courant
					&& FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, UIMapHelper.GetFunctionId(this.LookupActiveSheet));
			}
		}
		public virtual bool CanModifyMapObject
		{
			get
			{
				//en mode Texte, on ne peut pas modifier d'objet
				return this.MapMode == MapMode.Map;					
			}
		}
		protected bool AddIMapObjectView(bool isTrace, ObjectBusinessKind objectBusinessKind)
		{
			
                
			// If a live item is already being added, a second add is refused so that two pending
			// new objects never coexist.
			if (this.GetCurrentMapObjectView() != null && (this.GetCurrentMapObjectView() as Lanlavik.ComponentModel.IIsAliveProvider).IsAlive && (this.GetCurrentMapObjectView() as UpdatableObjectBase).IsAdding)
				return false;
			
			// Pending edits are saved first; if that save fails, nothing is added.
			if (!this.Save(true))
				return false;

			try
            {
				Lanlavik.Wait.EnableWaitStatus();
                // Si la touche Control est pressée, on crée plusieurs occurences d'affilée
				if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control
                    && !System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.Insert) //TFS #18 : Quand l'utilisateur clique sur Control + Insert pour dupliquer un objet même si on saisit simultanément un enregistrement en édition rapide.
                    //TFS #9105 : Lors de la validation des modifications d'un objet Control + n permet de rebasculer en saisi rapide
                    && !System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.N))
                {
                    // Once set here, recursive mode is never cleared in the code shown.
                    this._isRecursiveMode = true;
			    }

                CurrentObjectBusinessKindToAdd = objectBusinessKind;
			
    			// Créé un objet TEntity et le met en EditState pour être édité
                BeforeAddMapObject();
                if (AddItem(isTrace) == false)
                    return false;

                // Met le nouvel item créé en mode modification (ne le met pas en mode ajout sinon un nouvel objet sera
                // créé à la première modif de l'objet cartographique)
                this.SetInModifyingState(this.GetCurrentMapObjectView());

                // The new item is put into modifying state rather than adding state, so the first
                // geometry change does not create another object.
                this.IsNotNeededToValidate = true;

                return true;
		
           }
           finally
           {
				Lanlavik.Wait.DisableWaitStatus();
           }
		}



		private void ActiveMapCreationTool(MapToolKind tool)
		{
			switch (tool)
			{
				case MapToolKind.AddZone:
					PVMapEngine.StartTool(new CreatePolygonTool(this.CurrentModule));
					break;

				case MapToolKind.AddLine:
					PVMapEngine.StartTool(new CreateLineTool(this.CurrentModule));
					break;

				case MapToolKind.AddPoint:
				// Holes are placed with the point tool, in the 2D point aspect; GeometryCreated
				// switches back to 3D for AddPoint only.
				case MapToolKind.AddHole:
					SwitchPointAspect2d();
					PVMapEngine.StartTool(new CreatePointTool(this.CurrentModule));
					break;
			}
		}

		private void UnactiveMapCreationTool(MapToolKind tool)
		{
			if (tool == MapToolKind.AddZone || tool == MapToolKind.AddZoneGuided)
			{
				PVMapEngine.StopActiveTool();
			}
			else if (tool == MapToolKind.AddPoint)
			{
				PVMapEngine.StopActiveTool();
				// Stopping the point tool also leaves the localize switch, restoring map mode.
				if (_toolLocalizeActive)
				{
					MainModule.MapMode = Common.Map.MapMode.Map;
					_toolLocalizeActive = false;
				}
			}
			else if (tool == MapToolKind.AddLine)
			{
				PVMapEngine.StopActiveTool();
			}
		}

		public virtual void BeforeAddMapObject()
		{
			//Déselectionner tous les objet de la carte 
			//si l'utilisateur a selectionner des objet
			ToolManager.Select.UnselectAll();
		}

		public bool IsAddMapObjectModaleOpen { get; set; }

		private void GeometryCreated(List<Guid> idGeos,MapToolKind tool)
		{
			IMapObjectView view;
			if (ToolLocalizeStep != LocalizeStep.Localizing)
				view = GetCurrentMapObjectView();
			else
				view = ViewToLocalize;
			// Only a view without a geometry yet gets the new id, so a view is never linked twice.
			// Only the first id of idGeos is used.
			if (view != null && view.MapObjectId == Guid.Empty)
			{
				this.SetInModifyingState(view);
				view.MapObjectId = idGeos[0];
                view.MapObjectIdOnEntity = idGeos[0];
                InitMapNewView(view, ToolManager.IO.GetGeometry(this.ActiveSheetId, view.MapObjectId));

				// Wind sheets select the new geometry after the save and modal handling, and other
				// sheets select it before.
				if (!IsSheetActive(SheetBusinessKindKind.Wind))
				{
					SelectCarto(idGeos);
				}
				//si le numéro du mapobject retourné n'est pas vide, on ajoute un objet
				//ToolLocalizeStep ne doit pas être sur Localize pour éviter l'apparition du modal s'il n'y a pas de newview creer
				SelectCurrentItem();
				if (ToolLocalizeStep != LocalizeStep.Localizing)
				{
                    try 
					{
						IsAddMapObjectModaleOpen = true;
						IsNotNeededToValidate = false;
						// A view with no business kind cannot be stored, so creation is cancelled
						// with a warning.
						if (view.ObjectBusinessKind == null)
						{
							DialogBox.Warning("Core.Map.Config.SheetBusinessKind.Message.MapObjectDalFKObjectBusinessKind");
							CancelCreationTool(false);
						}
						else
						{
							var openModal = ShouldOpenModal(view.ObjectBusinessKind.OpenModalAfterCreated);
							if (openModal)
								this.OpenModale();
							else
							{
								(view as IEditableObject)?.EndEdit();
								this.Save(true);
							}
						}
					}
					finally
					{
						// The flag only covers the modal and save; cancel confirmation in
						// ManagerPreviewCancelCommandExecuted depends on it.
						IsAddMapObjectModaleOpen = false;
					}
				}
				else
				{
                    (view as IEditableObject)?.EndEdit();
					
					view.IsVisibleInMaster = true;
					this.Save(true);
					// ViewToLocalize is read here before being cleared, so this order matters.
					MoveCurrentToMapObjectId(ViewToLocalize.MapObjectId);
					ViewToLocalize = null;
				}
									
				if(IsSheetActive(SheetBusinessKindKind.Wind))
				{
					SelectCarto(idGeos);
				}
			}

            // In recursive mode the tool stays active and a new view is prepared at once;
            // otherwise the creation tool is stopped.
            if (this._isRecursiveMode && ToolLocalizeStep != LocalizeStep.Localizing)
            {
                if (view != null)
                    AddIMapObjectView(view.IsTrace, this.CurrentObjectBusinessKindToAdd);
            }
            else
                UnactiveMapCreationTool(tool);




			if (tool == MapToolKind.AddPoint) SwitchPointAspect3d();
            // Localizing goes on through every localisable object, starting the tool again for
            // each one until none is left.
            if (ToolLocalizeStep == LocalizeStep.Localizing)
            {
                if(!HasLocalisableObjects())
                {
                    // On sort du mode localize : 
                    ToolLocalizeStep = LocalizeStep.Stop;
                }
                else
                {
                    //On relance le tool sur l'item suivant à positionner:
                    LaunchLocalize();
                }
            }
		}

        protected bool ShouldOpenModal(bool openModalAfterCreated)
        {
            var lookupSheet = CurrentModule.LookupActiveSheet;
            switch (lookupSheet.SheetBusinessKind.SheetBusinessKindKind)
            {
                case SheetBusinessKindKind.Weather: // weather
                    return false;
                case SheetBusinessKindKind.Main: // Plots
                case SheetBusinessKindKind.Alert: // Alerts
                case SheetBusinessKindKind.ZoneCulturale:
                case SheetBusinessKindKind.Custom:
                    // When the right level covers several farm groups or farms, the modal is
                    // always opened, whatever the business kind asks for.
                    if (lookupSheet.RightLinkLevel == RightLinkLevel.FarmGroup && DefaultFilter.FarmGroupIds.Count != 1)
                        return true;
                    if (lookupSheet.RightLinkLevel == RightLinkLevel.Farm && DefaultFilter.FarmIds.Count != 1)
                        return true;

                    return openModalAfterCreated;
                // Sheets of any other kind always open the modal.
                default:
                    return true;
            }
        }

        /// <summary>
        /// Initialisation de la vue juste après la création de l'objet
        /// </summary>
        public virtual void InitMapNewView(IMapObjectView view, GeoObject geoObject)
        {
            switch (geoObject.Geometry.GeometryType)
            {
                case GeometryType.Line:
                    Double longueur = geoObject.Geometry.Length();
                    view.SetLength(longueur, UpdateInputMode.UpdateAlways);
                    break;
                case GeometryType.Area:
                    // on force la conversion pour éviter des potentiels problèmes.
                    Double Valeur = geoObject.Geometry.Area();
                    if (SurfaceLookupUnit != null && SurfaceLookupUnit.Conversion != 0)
                    {
                        view.SetSurface(Valeur/(double)SurfaceLookupUnit.Conversion, UpdateInputMode.UpdateAlways);
                    }
    
                    break;
            }
        }
		#endregion



		#region Suppression
		protected override void RaiseDependOn(string propertyName)
		{
			if (_mapObjectPendingDelete != null)
			{
				// Returning to the Default edit state ends the pending deletions, so the deleted
				// geometries are no longer restored.
				if (propertyName == "EditState" && EditState == EditState.Default)
				{
					_mapObjectPendingDelete.Clear();
				}
			}

			base.RaiseDependOn(propertyName);
		}
		protected override void CancelEditInternal()
		{
			#region Gestion de la carto
			// Dans le contexte d'une fiche maître connectée sur la carto
			if (IsMapMode)
			{
				if (MapEngine != null)
				{
					//On régénère les géometries supprimées puis on les set Visible.
					if (_mapObjectPendingDelete != null)
					{
						// Cancelling reloads every geometry deleted during the edit and restores
						// its earlier visibility.
						foreach (GeoObjectPendingDelete geoObjectAvecIndic in _mapObjectPendingDelete)
						{
							ToolManager.IO.LoadGeometry(this.MapCategorySheetView.SheetId, geoObjectAvecIndic.GeoObject);
							ToolManager.IO.SetVisible(this.MapCategorySheetView.SheetId, geoObjectAvecIndic.GeoObject.Id, geoObjectAvecIndic.WasVisible);

						}
						_mapObjectPendingDelete.Clear();
					}
				}
                if (AppendNavigator)
                {
                    AppendNavigator = false;
                }
			}
			#endregion

			base.CancelEditInternal();
		}
		#endregion

		#region MapModeChanged
		private void MapModeChanged()
		{
			// Text mode forces 2D with attraction on and selection off; map mode does the
			// opposite, and the toolbar is refreshed afterwards.
			if (this.MapMode == MapMode.Text)
			{
				this.To2D();
				ToolManager.Attraction.Active = true;
				ToolManager.Attraction.MouseAttractionActive = true;
				ToolManager.Select.Active = false;
			}
			else
			{
				this.To3D();
				ToolManager.Attraction.Active = false;
				ToolManager.Select.Active = true;
			}

			UpdateToolBar();
			RefreshCommand();
		}
		#endregion

		/// <summary>
		/// Force le rafraîchissement visuel des boutons de la barre d'outils de la carto principale
		/// </summary>
        public void RefreshCommand()
        {
			this.AssertParentModule();
            if (this.CurrentModule != null)
                this.CurrentModule.RefreshCurrentModuleCommand();
        }
        /// <summary>
        /// Force le rafraîchissement visuel des boutons de la barre d'outils de la carto principale
        /// </summary>
        public virtual void RefreshCurrentModuleCommand()
        {
            this.CreateHoleCommand.Refresh();
            this.DeleteHoleCommand.Refresh();
            this.CopyToCommand.Refresh();
            this.MoveCommand.Refresh();
            this.MoveLabelCommand.Refresh();
            this.ModifyMapObjectCommand.Refresh();
            this.DeleteCommand.Refresh();
            this.MergeCommand.Refresh();
            this.DistanceMeasureCommand.Refresh();
            this.ViewCoordinateCommand.Refresh();
        }

		private void MapObjectManager_Created(object sender, IdsEventArgs e)
		{
			this.CurrentModule.MapObjectCreated(e.IdSheet, e.Ids.ToList());
		}

		public void MapObjectCreated(Guid sheetId, List<Guid> mapObjectIds)
		{
			SheetRef sheet = MapEngine.Content.Map.Sheets.Get(sheetId);
			foreach (Guid mapObjectId in mapObjectIds)
			{
				// Labels of new objects are made visible before being handed to the tool-specific
				// handler.
				sheet.Get(mapObjectId).LabelVisible = true;
			}

			if (PVMapEngine.ActiveTool is CreatePolygonTool)
			{
				GeometryCreated(mapObjectIds, MapToolKind.AddZone);
			}
			else if (PVMapEngine.ActiveTool is CreatePointTool)
			{
				GeometryCreated(mapObjectIds, MapToolKind.AddPoint);
			}
			else if (PVMapEngine.ActiveTool is CreateLineTool)
			{
				GeometryCreated(mapObjectIds, MapToolKind.AddLine);
			}
			else if (PVMapEngine.ActiveTool is CutBandTool || PVMapEngine.ActiveTool is CutLineTool)
			{
				CutCreated(mapObjectIds);
				PVMapEngine.StopActiveTool();
			}
		}

		private void CurrentItems_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			if (this.MapEngine == null) return;

			// Removing items from the list deletes their map objects; no other action is handled
			// here.
			if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
			{
				DeleteMapObject(e.OldItems.Cast<IMapObjectView>());
			}
		}

		/// <summary>
		/// Renvoi la vue de l'objet courant
		/// </summary>
		public IMapObjectView GetCurrentMapObjectView()
		{
			if (this.CurrentItems != null && this.CurrentItems.CurrentItem != null)
				return this.CurrentItems.CurrentItem as IMapObjectView;
			else
				return null;
		}
		/// <summary>
		/// Renvoi la vue de la trace courante (issue d'un mapObject à caractère de trace)
		/// </summary>
		public ITraceView GetCurrentTraceView()
		{
			if (this.CurrentItems != null && this.CurrentItems.CurrentItem != null)
				return this.CurrentItems.CurrentItem as ITraceView;
			else
				return null;
		}

		/// ----------------------------------------------------------------------------
		/// <summary>
		/// This function handles the Manager PreviewCommandExecuted event. This cancels out the 
		/// execution of Refresh command.
		/// </summary>
		/// ----------------------------------------------------------------------------
		protected void Manager_PreviewCommandExecuted(object sender, PreviewCommandEventArgs e)
		{
             // Appending in map mode with a list or module parameter creates a map object instead
             // of a plain row.
             if (e.Command == Lanlavik.Windows.Data.UIModuleManager.AppendCommand && this.IsMapMode) 
			{
                if (e.Parameter is IList<TEntityView> || e.Parameter is IMapModule)
                {
                    ManagerPreviewAppendCommandExecuted(e);
                    return;
                }
            }

			if (e.Command == Windows.Input.UICommands.Cancel)
			{
				ManagerPreviewCancelCommandExecuted(e);
				return;
			}

			if (e.Command == UIModuleManager.SaveCommand && !BeforeSaveExecuted())
			{
				e.CanExecute = false;
				return;
			}

			// On non-main sheets the delete is always taken away from the manager and handled by
			// the module, and only in map mode.
			if (e.Command == UIModuleManager.DeleteCommand && this.IsMapMode && !this.IsMainSheetActive && e.Parameter is IList<TEntityView>)
			{
				e.CanExecute = false;
				if (this.MapMode == MapMode.Map &&  this.CurrentModule != null)
					this.CurrentModule.DeleteSelectedItems();
			}
			else if (e.Command == UIModuleManager.DeleteCommand && this.IsMapMode)
			{
				if (this.MapMode == MapMode.Text)
				{
					e.CanExecute = false;
				}
			}
			else if (e.Command == UIModuleManager.RefreshCommand)
			{
				if (this.IsMapMode && this.MapMode == MapMode.Text)
					e.CanExecute = false;
			}
			// Dans le cadre d'une commande ajouter sur menu courant, on signale qu'il faut ajouter
			// un navigateur en réalisant un Append
			else if (e.Parameter == this.CurrentItems)
			{
				AppendNavigator = (e.Command == UIModuleManager.AppendCommand);
			}
		}
        private void ManagerPreviewCancelCommandExecuted(PreviewCommandEventArgs e)
        {
            //TFSOPTI : 30524  depuis l'application de mo il est possible de lancer le mode decoupe, invite a l'utilisateur lui confirmer via un modal si il souhaite quitter le mode,
            //il peut aussi annuler cela.
            //IsCutting est True, Si l'utilisateur a déjà défini les limites de découpe, il doit confirmer la sortie du mode decoupe
            if (IsCutting)
            {
                string message;

                if (IsMapMode)
                {
                    //si on est en mode map
                    message = ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.CancelCutMessageMapMode");
                }
                else
                {
                    message = ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.CancelCutMessageTextMode");
                }
                if (DialogBox.ShowDeletingWarning(message) != System.Windows.MessageBoxResult.Yes)
                {
                    e.CanExecute = false;
                }
            }

					
            if (IsAddMapObjectModaleOpen)
            {
                // Wind sheets cancel a pending add without asking.
                if (this.LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind  != SheetBusinessKindKind.Wind)
                {
                    if (DialogBox.ShowDeletingWarning(ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.CancelAddMessage")) != System.Windows.MessageBoxResult.Yes)
                    {
                        e.CanExecute = false;
                    }
                }
            }

            if (IsMerging)
            {
                if (DialogBox.ShowDeletingWarning(ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.CancelMergeMessage")) != System.Windows.MessageBoxResult.Yes)
                {
                    e.CanExecute = false;
                }
            }
		}
		private void ManagerPreviewAppendCommandExecuted(PreviewCommandEventArgs e)
		{
			// The default append is always cancelled; creation goes through the sheet's default
			// tool instead.
			e.CanExecute = false;
			//Création d'objet avec les outils par default de la sheet
			//on recupere l'objet defaut dans la liste

			ObjectBusinessKind objectBusinessKindDefault = this.ActiveSheetBusinessKind.ObjectBusinessKinds.Find(o => o.IsDefault);

			//si rien défini sur le menu courant, on sort de la fct
			if (objectBusinessKindDefault == null)
				return;

            MapTool mapTool;
            if (objectBusinessKindDefault.GeometryType == Lanlavik.IC.Core.Geometries.GeometryType.Raster && IsRasterSheetActive)
            {
                if (this.WizardImportRasterOverrideRightType == RightType.Enabled)
                {
                    this.OnShowImportRasterWizard(this, EventArgs.Empty);
                    Guid sheetId = this.LookupActiveSheet.Id;
                    //ResetRasterCache if somme geometry exist
                    if (ToolManager.IO.GetGeometriesRef(sheetId, GeometryOrder.Descending).Any())
                    {
                        Guid geomId = ToolManager.IO.GetGeometriesRef(sheetId, GeometryOrder.Descending).First().Id;
                        ToolManager.IO.ResetRasterCache(sheetId, geomId);
                    }
                }
                // Raster sheets never fall through to a creation tool, even when the wizard right
                // is not enabled.
                return;
            }


            mapTool = new MapTool(objectBusinessKindDefault);
            mapTool.ShowModal = false;
            CurrentModule.ExecuteTool(mapTool.MapToolKind, mapTool);
        }
		#region Evènements show modal
		public event EventHandler<ShowModaleEventArgs> ShowModale;
		protected virtual void OnShowModale(ShowModaleEventArgs e)
		{
			// The current module is the sender, not this instance.
			if (ShowModale != null)
				ShowModale(CurrentModule, e);
		}
		#endregion

		#region Evènements focus map
        /// <summary>
        /// Evènement indiquant à la fenêtre maître qu'il faut donner le focus à la carto
        /// </summary>
        public event EventHandler<EventArgs> MapFocus;
        /// <summary>
        /// Donne le focus à la carto
        /// </summary>
        protected void OnFocus(EventArgs e)
        {
            if (MapFocus != null)
                MapFocus(CurrentModule, e);
        }
		#endregion		
	}
}
