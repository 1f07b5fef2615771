/*
 * Drives the map editing tools of a list module: it decides which tool kinds may run, launches
 * them on the map engine, and later validates, cancels or steps back through whichever tool is
 * active. Most editing launches save pending changes first, collect rule violations into a
 * BusinessResult and throw them before starting a tool, then call an overridable hook such as
 * BeforeModifyMapObject or BeforeCut. Cancellation, validation and undo are reached through three
 * lazily built commands that forward to CurrentModule, and each branches on the runtime type of
 * PVMapEngine.ActiveTool. Shared state such as IsCutting, IsMerging, _isRecursiveMode, the
 * localize step and the modified object ids links a tool's launch to its later validation or
 * cancellation.
 */
namespace Lanlavik.PV.Core.UIEntityForm
{
    using Lanlavik.ComponentModel;
    using Lanlavik.Data;
    using Lanlavik.IC.Core;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Entities;
    using Lanlavik.PV.Common.Map;
    using Lanlavik.PV.Common.Rules;
    using Lanlavik.PV.Core.Map;
    using Lanlavik.PV.Core.Map.Labels;
    using Lanlavik.PV.Core.Map.SideBar.Localize;
    using Lanlavik.PV.Core.Map.UIMapForm;
    using Lanlavik.PV.Engine.Entities;
    using Lanlavik.Windows;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.Internal;
    using Lanlavik.Windows.Data.PropertyDescription;
    using Lanlavik.Windows.Input;
    using HtmlAgilityPack;
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Data.Common;
    using System.Drawing;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Web;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Threading;
    using System.Xml.Serialization;

    /// <summary>
    /// Module de gestion des objets de type <see cref="UIMapForm.IMapObject"/>.
    /// </summary>
    /// <typeparam name="TEntity">Le type de l'entité</typeparam>
    /// <typeparam name="TEntityView">Le type de la présentation</typeparam>
    public abstract partial class PVModule<TEntity, TEntityView> : Lanlavik.Windows.Data.UIListModule<TEntity, TEntityView>, IPVModule
        where TEntity : class
        where TEntityView : Lanlavik.Windows.Data.Internal.ViewBase<TEntity>
    {
        #region Modale

        /// <summary>
        /// Ouvre la modale
        /// </summary>
        /// <returns><see cref="DialogResult"/></returns>
        protected DialogResult OpenModale()
        {
            // The expander state is captured before anything changes so it can be put back once
            // the modale closes; the collapse and the restore use the same condition, main sheet
            // active and not in Edit map mode, so in Edit mode the expander is never touched.
            bool lastIsSlaveExpanded = this.IsSlaveExpanded;
            if (this.IsMainSheetActive && this.MapMode != MapMode.Edit)
            {
                this.IsSlaveExpanded = false;
            }

            ShowModaleEventArgs showModaleEventArgs = new ShowModaleEventArgs();
            // The flag is raised on CurrentModule while both the hook and the ShowModale event
            // run, and the finally block lowers it even when either one throws. ValidateInternal
            // lets base validation through while SuppressValidateMap is set, instead of reporting
            // the map tool error.
            this.CurrentModule.SuppressValidateMap = true;
            try
            {
                this.BeforeShowModale();
                // BeforeShowModale runs first so an overriding module can prepare its state before
                // handlers of the ShowModale event see it; the handlers store their outcome in the
                // event args.
                this.OnShowModale(showModaleEventArgs);
            }
            finally
            {
                this.CurrentModule.SuppressValidateMap = false;
            }

            if (this.IsMainSheetActive && this.MapMode != MapMode.Edit)
            {
                this.IsSlaveExpanded = lastIsSlaveExpanded;
            }

            // The result is read from the event args after the expander restore, so the caller
            // gets whatever DialogResult the ShowModale handlers left there.
            return showModaleEventArgs.DialogResult;
        }

        /// <summary>
        /// Permet de traiter des fonctionnalités avant l'affichage de la modale.
        /// </summary>
        protected virtual void BeforeShowModale()
        {
        }

        #endregion Modale

        /// <summary>
        /// Méthode appelée lors d'une validation de grille.
        /// </summary>
        /// <returns></returns>
        protected override bool ValidateInternal(CultureInfo cultureInfo)
        {
            // The map selection is refreshed before any decision so that both the base validation
            // and the tool error below work on the current selection.
            if (this.PVMapEngine != null)
            {
                this.PVMapEngine.Selection.Update();
            }

            // Grid validation is refused only while a map tool context is active: map mode on,
            // MapMode neither ConsultationList nor Dynamic, and no suppression. For example,
            // IsMapMode true with MapMode Edit and SuppressValidateMap false skips the base call
            // and reports an error instead.
            if (!this.IsMapMode || this.MapMode == MapMode.ConsultationList || this.MapMode == MapMode.Dynamic || this.SuppressValidateMap)
            {
                return base.ValidateInternal(cultureInfo);
            }

            // A single Error-level violation carrying the given message key is built and handed to
            // ThrowBusinessResult; the method then returns false.
            Lanlavik.Data.BusinessResult result = new Lanlavik.Data.BusinessResult();
            result.Violations.Add(BusinessErrorKinds.Empty, BusinessViolationLevel.Error, "Core.Map.UIMapForm.Message.ValidateToolCarto");
            this.ThrowBusinessResult(result);
            return false;
        }

        #region 2D / 3D conversion

        /// <summary>
        /// Active la vue en 2D.
        /// </summary>
        protected void To2D()
        {
            // Both view switches do nothing outside map mode. Setting AngleX to 0 flattens the
            // view and turning off AllowInclinaison keeps the user from tilting it again until
            // To3D runs.
            if (this.IsMapMode)
            {
                this.ToolManager.AngleChange.AngleX = 0;
                this.ToolManager.AngleChange.AllowInclinaison = false;
            }
        }

        /// <summary>
        /// Active la vue en 3D.
        /// </summary>
        protected void To3D()
        {
            if (this.IsMapMode)
            {
                // To3D only allows tilting again; it does not restore the AngleX that To2D reset
                // to 0.
                this.ToolManager.AngleChange.AllowInclinaison = true;
            }
        }

        #endregion 2D / 3D conversion

        #region Outils

        #region Execution

        /// <summary>
        /// Indique si le module permet d'exécuter l'outil passé en paramètre.
        /// </summary>
        /// <param name="tool">Le type de l'outil</param>
        /// <returns>True si l'action est permise, false sinon</returns>
        public virtual bool CanExecuteTool(MapToolKind tool)
        {
            // Answers for the same tool kinds that ExecuteTool dispatches, so this switch should
            // be kept in step when a case is added there. The explicit list of kinds returning
            // false behaves exactly like default; since the method is virtual, derived modules can
            // return true for them.
            switch (tool)
            {
                case MapToolKind.Zone:
                case MapToolKind.Gravier:
                case MapToolKind.Billon:
                case MapToolKind.TraceSimple:
                case MapToolKind.TraceBarreau:
                case MapToolKind.TraceBarrage:
                    // Creation tools depend only on the module's CanAddMapObject permission, not
                    // on the current selection.
                    return this.CanAddMapObject;

                case MapToolKind.TraceTerrain:
                    return this.CanExecuteAddTraceTool();

                case MapToolKind.ObjectModification:
                    // Modification needs at least one selected map object plus the modify
                    // permission.
                    return (this.MapEngine != null) && this.PVMapEngine.Selection.TotalCount > 0 && this.CanModifyMapObject;

                case MapToolKind.ObjectCreateHole:
                    // Hole tools ask the tool class itself, through the static CanStart, whether
                    // the engine state allows them, then add the modify permission.
                    return this.PVMapEngine != null && CreateHoleTool.CanStart(this.PVMapEngine) && this.CanModifyMapObject;

                case MapToolKind.ObjectDeleteHole:
                    return (this.PVMapEngine != null) && DeleteHoleTool.CanStart(this.PVMapEngine) && this.CanModifyMapObject;

                case MapToolKind.ObjectCutLayerLine:
                case MapToolKind.ObjectCutLayerBandBetweenLines:
                case MapToolKind.ObjectCutWholeLayer:
                case MapToolKind.ObjectSplitPolyLine:
                    return this.CanExecuteCutTool();

                case MapToolKind.ObjectMerge:
                    return this.CanExecuteMergeTool();

                case MapToolKind.ObjectDelete:
                    return this.CanDeleteMapObject;

                case MapToolKind.Localize:
                    return this.HasLocalisableObjects();

                case MapToolKind.MoveLabel:
                    // Label move, measure and coordinate display only need consultation mode and a
                    // loaded map engine; MoveGeometry additionally needs the modify permission and
                    // a non-empty selection.
                    return this.IsConsultationMode && this.MapEngine != null;

                case MapToolKind.MoveGeometry:
                    return this.IsConsultationMode && this.MapEngine != null && this.CanModifyMapObject && PVMapEngine.Selection.TotalCount > 0;

                case MapToolKind.Measure:
                case MapToolKind.ViewCoordinate:
                    return this.IsConsultationMode && this.MapEngine != null;

                case MapToolKind.ErosionCorridor:
                case MapToolKind.Harvester:
                case MapToolKind.DistributionHeap:
                case MapToolKind.Burnt:
                case MapToolKind.AdminBoundsUpdating:
                case MapToolKind.ForestRoutes:
                case MapToolKind.Drain:
                case MapToolKind.Arrow:
                case MapToolKind.Vineyard:
                case MapToolKind.GeoZoneUpdating:
                case MapToolKind.AutoRoadType:
                case MapToolKind.Gap2023:
                case MapToolKind.PatchAgricole2023:
                default:
                    return false;
            }
        }

        /// <summary>
        /// DIndique si le module permet d'exécuter l'outil de saisie de trace terrain passé en paramètre.
        /// </summary>
        /// <returns>True si l'action est permise, false sinon</returns>
        private bool CanExecuteAddTraceTool()
        {
            // Field trace entry needs map mode, consultation mode and an active sheet whose
            // business kind is Harvesting, Logistics or Tracking; any other kind, or no active
            // sheet, disables it.
            return this.IsMapMode &&
                   this.IsConsultationMode &&
                   this.LookupActiveSheet != null &&
                   (this.LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.Harvesting ||
                   this.LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.Logistics ||
                   this.LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.Tracking);
        }

        private bool CanExecuteCutTool()
        {
            // In map mode exactly one object must be selected and it must be a polygon, with
            // consultation mode and the modify permission. For example one polygon and one line
            // selected gives TotalCount 2 and returns false. Outside map mode the only rule is
            // exactly one selected grid item.
            if (this.IsMapMode)
            {
                return this.PVMapEngine != null && this.PVMapEngine.Selection.TotalCount == 1 && this.PVMapEngine.Selection.SelectedPolygonsCount == 1 && this.IsConsultationMode && this.CanModifyMapObject;
            }
            else
            {
                return this.CurrentItems.SelectedItems.Count == 1;
            }
        }

        private bool CanExecuteMergeTool()
        {
            if (this.IsMapMode)
            {
                // Map-mode merge needs at least two selected objects, all of them polygons:
                // TotalCount 3 with SelectedPolygonsCount 2 returns false, while 3 and 3 returns
                // true. Outside map mode more than one selected grid item suffices, with null
                // checks on the list and its selection.
                return this.PVMapEngine != null && this.PVMapEngine.Selection.TotalCount > 1 && this.PVMapEngine.Selection.TotalCount == this.PVMapEngine.Selection.SelectedPolygonsCount && this.CanModifyMapObject;
            }
            else
            {
                return this.CurrentItems != null && this.CurrentItems.SelectedItems != null && this.CurrentItems.SelectedItems.Count > 1;
            }
        }

        /// <summary>
        /// Exécution d'un outil.
        /// </summary>
        /// <param name="tool">Le type d'outil à exécuter</param>
        /// <param name="param">Le paramètre nécessaire à l'exécution de l'outil</param>
        public virtual void ExecuteTool(MapToolKind tool, object param = null)
        {
            // The optional param is read only by the creation branches, which cast it to MapTool
            // and read its members, so callers of those kinds must pass one; the other kinds
            // ignore it.
            switch (tool)
            {
                case MapToolKind.Zone:
                case MapToolKind.Gravier:
                case MapToolKind.Billon:
                    this.ExecuteCreateTool((MapTool)param);
                    break;

                case MapToolKind.TraceTerrain:
                    this.ExecuteCreateTraceTool((MapTool)param);
                    break;

                case MapToolKind.ObjectModification:
                    this.ExecuteModifyTool();
                    break;

                case MapToolKind.ObjectCreateHole:
                    this.ExecuteCreateHoleTool();
                    break;

                case MapToolKind.ObjectDeleteHole:
                    this.ExecuteDeleteHoleTool();
                    break;

                case MapToolKind.ObjectCutLayerLine:
                case MapToolKind.ObjectCutLayerBandBetweenLines:
                case MapToolKind.ObjectCutWholeLayer:
                case MapToolKind.ObjectSplitPolyLine:
                    this.ExecuteCutTool(tool);
                    break;

                case MapToolKind.ObjectMerge:
                    this.ExecuteMergeTool();
                    // Returning here ends the method the same way break would, since nothing
                    // follows the switch.
                    return;

                case MapToolKind.ObjectDelete:
                    // Deletion through the tool happens only in ConsultationList mode; in any
                    // other map mode this branch does nothing.
                    if (this.MapMode == MapMode.ConsultationList)
                    {
                        this.DeleteSelectedItems();
                    }

                    break;

                case MapToolKind.Localize:
                    this.LaunchLocalize();
                    break;

                case MapToolKind.MoveLabel:
                    // These three tools start directly on the engine without saving or checking
                    // business rules first, unlike the editing tools below.
                    this.PVMapEngine.StartTool(new MoveLabelTool(this.CurrentModule));
                    break;

                case MapToolKind.MoveGeometry:
                    this.ExecuteMoveGeometryTool();
                    break;

                case MapToolKind.Measure:
                    this.PVMapEngine.StartTool(new DistanceMeasureTool(this.CurrentModule));
                    break;

                case MapToolKind.ViewCoordinate:
                    this.PVMapEngine.StartTool(new ViewCoordinateTool(this.CurrentModule));
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Exécute un outil de création.
        /// </summary>
        /// <param name="mt">Description de l'outil</param>
        protected void ExecuteCreateTool(MapTool mt)
        {
            // The permission is rechecked here, so a call that bypasses CanExecuteTool still adds
            // nothing.
            if (!this.CanAddMapObject)
            {
                return;
            }

            // The map creation tool is activated only when AddIMapObjectView returns true; the
            // false argument distinguishes this call from the field trace path, which passes true.
            if (this.AddIMapObjectView(false, mt.ObjectBusinessKind))
            {
                this.ActiveMapCreationTool(mt.MapToolKind);
            }
        }

        /// <summary>
        /// Exécute un outil de création de trace terrain.
        /// </summary>
        /// <param name="mt">Description de l'outil</param>
        private void ExecuteCreateTraceTool(MapTool mt)
        {
            // Unlike ExecuteCreateTool there is no CanAddMapObject guard; availability of this
            // path comes from CanExecuteAddTraceTool, and true is passed to AddIMapObjectView.
            if (this.AddIMapObjectView(true, mt.ObjectBusinessKind))
            {
                this.ActiveMapCreationTool(mt.MapToolKind);
            }
        }

        /// <summary>
        /// Exécute l'outil de modification.
        /// </summary>
        private void ExecuteModifyTool()
        {
            // Pending edits are saved first; if Save returns false the tool is not started. The
            // rule check that follows fills a fresh BusinessResult, and any violation is thrown
            // and stops the launch before the map state is touched.
            if (!this.Save(true))
            {
                return;
            }

            Lanlavik.Data.BusinessResult result = new Lanlavik.Data.BusinessResult();

            this.CanModifyGeo(result, MapToolKind.ObjectModification);
            if (result.HasViolations())
            {
                this.ThrowBusinessResult(result);
                return;
            }

            // On met la vue des points en 2d
            this.SwitchPointAspect2d();

            // On réalise des actions préalables avant la création
            this.BeforeModifyMapObject(MapToolKind.ObjectModification, this.CurrentItems.SelectedItems.Cast<IMapObjectView>());

            // Lancement de l'outil
            this.PVMapEngine.StartTool(new ModificationTool(this.CurrentModule));
        }

        /// <summary>
        /// Exécute l'outil de création de trou.
        /// </summary>
        private void ExecuteCreateHoleTool()
        {
            if (!this.Save(true))
            {
                return;
            }

            Lanlavik.Data.BusinessResult result = new Lanlavik.Data.BusinessResult();

            this.CanModifyGeo(result, MapToolKind.ObjectCreateHole);
            if (result.HasViolations())
            {
                this.ThrowBusinessResult(result);
                return;
            }

            // On réalise les actions sur les objects sélectionnés
            this.BeforeModifyMapObject(MapToolKind.ObjectCreateHole, this.CurrentItems.SelectedItems.Cast<IMapObjectView>());

            // Lancement de l'outil
            this.PVMapEngine.StartTool(new CreateHoleTool(this.CurrentModule));

            // Ctrl is read after the tool has started, and only an exact Control modifier counts:
            // Ctrl+Shift leaves _isRecursiveMode false. The flag stays set until CancelTool clears
            // it.
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                this._isRecursiveMode = true;
            }
        }

        /// <summary>
        /// Exécute l'outil de suppression de trou.
        /// </summary>
        private void ExecuteDeleteHoleTool()
        {
            // Same launch sequence as the modification tool, except that points are not switched
            // to 2D here, and cancelling this tool does not switch them back to 3D either.
            if (!this.Save(true))
            {
                return;
            }

            Lanlavik.Data.BusinessResult result = new Lanlavik.Data.BusinessResult();

            this.CanModifyGeo(result, MapToolKind.ObjectDeleteHole);
            if (result.HasViolations())
            {
                this.ThrowBusinessResult(result);
                return;
            }

            // On réalise les actions sur les objects sélectionnés
            this.BeforeModifyMapObject(MapToolKind.ObjectDeleteHole, this.CurrentItems.SelectedItems.Cast<IMapObjectView>());

            // Lancement de l'outil
            this.PVMapEngine.StartTool(new DeleteHoleTool(this.CurrentModule));
        }

        /// <summary>
        /// Exécute l'outil de découpe.
        /// </summary>
        /// <param name="tool">Type d'outil de découpe à exécuter</param>
        private void ExecuteCutTool(MapToolKind tool)
        {
            if (!this.Save(true))
            {
                return;
            }

            // Cut uses its own rule check, CanCutGeo, then the BeforeCut hook, in both map and
            // grid mode.
            Lanlavik.Data.BusinessResult result = new Lanlavik.Data.BusinessResult();

            this.CanCutGeo(result);
            if (result.HasViolations())
            {
                this.ThrowBusinessResult(result);
                return;
            }

            this.BeforeCut();

            // In map mode the cut is interactive: the matching tool is started, the current view
            // is put into editing, and the cut is completed later through ValidateTool or
            // CancelCutTool. CutBandTool serves both band and whole-layer cuts, told apart by
            // WholeOutline.
            if (this.IsMapMode)
            {
                switch (tool)
                {
                    case MapToolKind.ObjectCutLayerBandBetweenLines:
                        this.PVMapEngine.StartTool(new CutBandTool(this.CurrentModule) { WholeOutline = false });
                        break;
                    case MapToolKind.ObjectCutLayerLine:
                        this.PVMapEngine.StartTool(new CutLineTool(this.CurrentModule));
                        break;
                    case MapToolKind.ObjectCutWholeLayer:
                        this.PVMapEngine.StartTool(new CutBandTool(this.CurrentModule) { WholeOutline = true });
                        break;
                }

                // SetInModifyingState returns early when the view is already modifying, so a view
                // already in that state is left as is.
                this.SetInModifyingState(this.GetCurrentMapObjectView());
            }
            else
            {
                // Sauvegarde de la valeur de l'expander
                bool lastIsSlaveExpanded = this.IsSlaveExpanded;
                // Outside map mode the cut is done on the grid: the slave expander is collapsed
                // while it runs and restored at the end.
                this.IsSlaveExpanded = false;

                // Ne pas faire appel à AddEntityWithDecoration car le systeme va prendre en compte la dernière création
                // et la sélection sera modifiée !!!!
                this.CuttingView = this.CurrentItems.CurrentItem;
                this.CutViews = new ObservableCollection<TEntityView>();
                // IsCutting is raised before any entity is added and lowered in the outer finally
                // after FinalizeCut, so it is true while the views are created, while the cut
                // modale is open and during finalization.
                this.IsCutting = true;
                try
                {
                    try
                    {
                        // Affichage du sablier
                        Hourglass.StartWait();

                        // Two new entities are built from the original with the same 0.5 argument;
                        // each AddEntity call returns the position of the added item, which is
                        // used to fetch its view into CutViews. The original view is removed only
                        // after both pieces exist and AfterCreatingCutViews has run, and stays
                        // reachable through CuttingView.
                        int index = this.CurrentItems.AddEntity(this.GetCutEntity(this.CuttingView.Entity, 0.5));
                        this.CutViews.Add(this.CurrentItems[index]);

                        index = this.CurrentItems.AddEntity(this.GetCutEntity(this.CuttingView.Entity, 0.5));
                        this.CutViews.Add(this.CurrentItems[index]);

                        this.AfterCreatingCutViews();

                        this.CurrentItems.Remove(this.CuttingView);
                    }
                    finally
                    {
                        // Arrêt du sablier
                        Hourglass.StopWait();
                    }

                    // The modale opens after the hourglass stops; FinalizeCut then runs whether
                    // the modale returns normally or throws.
                    this.OpenCutModale();
                }
                finally
                {
                    this.FinalizeCut();
                    this.IsCutting = false;
                }

                this.IsSlaveExpanded = lastIsSlaveExpanded;
            }
        }

        #region Merge

        /// <summary>
        /// Exécute l'outil de fusion.
        /// </summary>
        private void ExecuteMergeTool()
        {
            // The merge launch follows the same save-then-check sequence as the other editing
            // tools, using CanMergeGeo for the rule check.
            if (!this.Save(true))
            {
                return;
            }

            Lanlavik.Data.BusinessResult result = new Lanlavik.Data.BusinessResult();
            this.CanMergeGeo(result);
            if (result.HasViolations())
            {
                this.ThrowBusinessResult(result);
                return;
            }

            try
            {
                // IsMerging is true for the whole merge, including the 2D switch, and the finally
                // block resets it even if Merge throws.
                this.IsMerging = true;

                if (this.IsMapMode)
                {
                    // La fusion permet la récupération d'image, l'affichage doit être en 2d pour
                    // faciliter la rapidité de réalisation de l'action.
                    // Néanmoins le test canAggregate réalisé en amont permet de savoir si le calcul
                    // de nouvelles lignes terrain doit être effectué ou non.
                    this.To2D();
                    // In map mode the merge is bracketed by To2D and To3D; the angle reset by To2D
                    // is not restored afterwards.
                    this.Merge();
                    this.To3D();
                }
                else
                {
                    this.Merge();
                }
            }
            finally
            {
                this.IsMerging = false;
            }
        }

        /// <summary>
        /// Indique qu'une fusion est en cours.
        /// </summary>
        public bool IsMerging { get; set; }

        /// <summary>
        /// Réalisation de la fusion.
        /// </summary>
        public virtual void Merge()
        {
        }
        #endregion Merge

        /// <summary>
        /// Exécute l'outil de déplacement de la géométrie.
        /// </summary>
        private void ExecuteMoveGeometryTool()
        {
            if (!this.Save(true))
            {
                return;
            }

            Lanlavik.Data.BusinessResult result = new Lanlavik.Data.BusinessResult();
            // Moving geometry works on SelectedIMapObjectViews, while the modification and hole
            // tools pass the grid's selected items cast to IMapObjectView.
            this.CanModifyGeo(result, MapToolKind.MoveGeometry);
            if (result.HasViolations())
            {
                this.ThrowBusinessResult(result);
                return;
            }

            // On met la vue des points en 2d
            this.SwitchPointAspect2d();

            // On réalise des actions préalables avant la création
            this.BeforeModifyMapObject(MapToolKind.MoveGeometry, this.SelectedIMapObjectViews);

            // Lancement de l'outil
            this.PVMapEngine.StartTool(new MoveTool(this.CurrentModule));
        }

        #endregion Execution

        #region Annulation

        /// <summary>
        /// Built once on first access and then returned from _cancelToolCommand; executing it
        /// cancels through CurrentModule with confirmation requested.
        /// </summary>
        public DelegateCommand CancelToolCommand
        {
            get
            {
                if (_cancelToolCommand == null)
                {
                    _cancelToolCommand = new DelegateCommand("CancelToolCommand", typeof(PVModule<TEntity, TEntityView>), this.CancelToolCommand_Execute);
                }

                return _cancelToolCommand;
            }
        }

        private void CancelToolCommand_Execute(object parameter)
        {
            this.CurrentModule.CancelTool(true);
        }

        /// <summary>
        /// Annulation de l'outil en cours.
        /// </summary>
        /// <param name="askConfirmation">Sollicitation de la confirmation d'annulation de la part de l'utilisateur</param>
        public virtual void CancelTool(bool askConfirmation)
        {
            // Recursive hole creation and both overlap popups are reset before any tool test, so
            // they are cleared even when no tool is active.
            this._isRecursiveMode = false;
            this.IsOverlapPopupOpen = this.IsDoubleClickOverlapPopupOpen = false;

            //A noter que la longueur de cette méthode est largement supérieur à la moyenne pour des raisons de performance :
            // https://msdn.microsoft.com/en-us/library/ms973852.aspx#highperfcode_topic8
            // Ordonnancer les if pour accélérer certains appels
            // PS : pensez à l'extraction dans des méthodes autonomes avant les if dès que la condition du if est propre à une méthode !
            bool need = this.CancelCreationTool(askConfirmation);

            // Each handler returns true once it has dealt with the active tool, or kept it after
            // the user declined; need then blocks the later tests, so the first matching handler
            // in this order wins.
            if (!need)
            {
                need = this.CancelModificationTool(askConfirmation);
            }

            if (!need)
            {
                need = this.CancelCutTool(askConfirmation);
            }

            if (!need && this.PVMapEngine.ActiveTool is DistanceMeasureTool)
            {
                this.PVMapEngine.StopActiveTool();
                need = true;
            }

            // Localization is detected from ToolLocalizeStep rather than the tool type;
            // CancelToolLocalize cancels the point tool only when one is active.
            if (!need && this.ToolLocalizeStep != LocalizeStep.Stop)
            {
                this.CancelToolLocalize();
                need = true;
            }

            // The last two tests do not set need because nothing follows them; the label move tool
            // discards its pending changes with CancelAll before being stopped, whereas the
            // coordinate tool is just stopped.
            if (!need && this.PVMapEngine.ActiveTool is MoveLabelTool)
            {
                this.PVMapEngine.ActiveTool.CancelAll();
                this.PVMapEngine.StopActiveTool();
            }

            if (!need && this.PVMapEngine.ActiveTool is Lanlavik.PV.Core.Map.ViewCoordinateTool)
            {
                this.PVMapEngine.StopActiveTool();
            }
        }

        private bool CancelCreationTool(bool askConfirmation)
        {
            // A true return from ShowCancelingWarning means the user did not answer Yes, so the
            // method reports the cancel as handled and leaves the polygon tool running. Otherwise
            // the tool's own changes are discarded, then the entity edit, then the tool stops and
            // the current item is reselected.
            if (this.PVMapEngine.ActiveTool is CreatePolygonTool)
            {
                // Demande eventuelle de confirmation d'annulation des modifications de l'utilisateur
                if (askConfirmation && ShowCancelingWarning())
                {
                    return true;
                }
                else
                {
                    this.IsNotNeededToValidate = false;

                    this.PVMapEngine.ActiveTool.CancelAll();
                    this.CancelEdit();
                    this.PVMapEngine.StopActiveTool();
                    this.SelectCurrentItem();
                    return true;
                }
            }
            else if (!this._toolLocalizeActive && this.PVMapEngine.ActiveTool is CreatePointTool)
            {
                this.CancelToolPoint();
                return true;
            }
            else if (this.PVMapEngine.ActiveTool is CreateLineTool)
            {
                // Line creation is cancelled without any confirmation, even when askConfirmation
                // is true.
                this.IsNotNeededToValidate = false;

                this.PVMapEngine.ActiveTool.CancelAll();
                this.CancelEdit();
                this.PVMapEngine.StopActiveTool();
                this.SelectCurrentItem();
                return true;
            }
            else if (this.PVMapEngine.ActiveTool is CreateHoleTool)
            {
                // Demande eventuelle de confirmation d'annulation des modifications de l'utilisateur
                if (askConfirmation && this.PVMapEngine.ActiveTool.CanCancel() && ShowCancelingWarning())
                {
                    return true;
                }
                else
                {
                    this.PVMapEngine.ActiveTool.CancelAll();
                    this.CancelEdit();
                    this.PVMapEngine.StopActiveTool();
                    this.SelectCurrentItem();
                    return true;
                }
            }
            return false;
        }

        private bool CancelModificationTool(bool askConfirmation)
        {
            if (this.PVMapEngine.ActiveTool is ModificationTool)
            {
                // Demande eventuelle de confirmation d'annulation des modifications de l'utilisateur
                if (askConfirmation && this.PVMapEngine.ActiveTool.CanCancel() && ShowCancelingWarning())
                {
                    return true;
                }
                else
                {
                    this.PVMapEngine.ActiveTool.CancelAll();
                    this.CancelEdit();
                    this.PVMapEngine.StopActiveTool();

                    // Modification and move tools switched points to 2D when launched, so
                    // cancelling them switches back to 3D, clears the map selection and moves the
                    // grid to position -1, leaving no current item; the hole branch instead
                    // reselects the current item.
                    this.SwitchPointAspect3d();
                    this.ToolManager.Select.UnselectAll();
                    this.CurrentItems.MoveCurrentToPosition(-1);
                    return true;
                }
            }
            else if (this.PVMapEngine.ActiveTool is DeleteHoleTool)
            {
                // Demande eventuelle de confirmation d'annulation des modifications de l'utilisateur
                if (askConfirmation && this.PVMapEngine.ActiveTool.CanCancel() && ShowCancelingWarning())
                {
                    return true;
                }
                else
                {
                    this.PVMapEngine.ActiveTool.CancelAll();
                    this.CancelEdit();
                    this.PVMapEngine.StopActiveTool();
                    this.SelectCurrentItem();
                    return true;
                }
            }
            else if (this.PVMapEngine.ActiveTool is MoveTool)
            {
                // Demande eventuelle de confirmation d'annulation des modifications de l'utilisateur
                if (askConfirmation && this.PVMapEngine.ActiveTool.CanCancel() && ShowCancelingWarning())
                {
                    return true;
                }
                else
                {
                    this.PVMapEngine.ActiveTool.CancelAll();
                    this.CancelEdit();
                    this.PVMapEngine.StopActiveTool();

                    this.SwitchPointAspect3d();
                    this.ToolManager.Select.UnselectAll();
                    this.CurrentItems.MoveCurrentToPosition(-1);
                    return true;
                }
            }
            return false;
        }

        private bool CancelCutTool(bool askConfirmation)
        {
            // Cut tools are stopped without CancelAll; FinalizeCut runs after the tool stops, as
            // in the grid cut path.
            if (this.PVMapEngine.ActiveTool is CutBandTool || this.PVMapEngine.ActiveTool is CutLineTool)
            {
                // Demande eventuelle de confirmation d'annulation des modifications de l'utilisateur
                if (askConfirmation && ShowCancelingWarning())
                {
                    return true;
                }
                else
                {
                    this.CancelEdit();
                    this.PVMapEngine.StopActiveTool();
                    this.FinalizeCut();
                    this.SelectCurrentItem();
                    return true;
                }
            }
            return false;
        }

        private static bool ShowCancelingWarning()
        {
            // Inverted result: true when the warning was answered with anything other than Yes,
            // which callers treat as keeping the tool running.
            return !(DialogBox.ShowCancelingWarning() == MessageBoxResult.Yes);
        }

        /// <summary>
        /// Rend les points des objets en 3D.
        /// </summary>
        private void SwitchPointAspect3d()
        {
            // Both aspect switches call the same engine method on the active sheet, differing only
            // in the boolean, and pass the module's aspect and image data providers.
            this.PVMapEngine.SetAspectPoint2dOnActiveSheet(false, this.AspectDataProvider, this.ImageDataProvider);
        }

        /// <summary>
        /// Rend les points des objets en 2D.
        /// </summary>
        public void SwitchPointAspect2d()
        {
            this.PVMapEngine.SetAspectPoint2dOnActiveSheet(true, this.AspectDataProvider, this.ImageDataProvider);
        }

        /// <summary>
        /// Annule l'outil de relocalisation.
        /// </summary>
        private void CancelToolLocalize()
        {
            // The point tool is cancelled only when a tool is active, because CancelToolPoint
            // calls members of ActiveTool directly.
            if (this.PVMapEngine.ActiveTool != null)
            {
                this.CancelToolPoint();
            }

            // The main module goes back to ConsultationList and the localize state is cleared in
            // full, step, active flag and target view, before the current item is reselected.
            this.MainModule.MapMode = MapMode.ConsultationList;
            this.ToolLocalizeStep = LocalizeStep.Stop;
            this._toolLocalizeActive = false;
            this.ViewToLocalize = null;

            this.SelectCurrentItem();
        }

        /// <summary>
        /// Annule l'outil de création de point.
        /// </summary>
        private void CancelToolPoint()
        {
            this.IsNotNeededToValidate = false;

            this.PVMapEngine.ActiveTool.CancelAll();
            this.CancelEdit();
            this.PVMapEngine.StopActiveTool();
            this.SwitchPointAspect3d();

            // Ce n'est pas le except car parfois positionne à -1
            if (this.GetCurrentMapObjectView() != null && this.GetCurrentMapObjectView().MapObjectId == Guid.Empty)
            {
                this.MoveCurrentToPosition(-1);
            }

            this.SelectCurrentItem();
            return;
        }
        #endregion Annulation

        /// <summary>
        /// Modifie la vue en mode édition.
        /// </summary>
        /// <param name="view">MapObjectView à mettre en mode édition</param>
        public void SetInModifyingState(IMapObjectView view)
        {
            // A view already modifying is left untouched. Otherwise an edit is opened unless one
            // is running, and MapEditer is flipped while keeping null: null stays null, true
            // becomes false and false becomes true.
            if (view is Lanlavik.Data.IEditableObject editableObject && editableObject.IsModifying)
            {
                return;
            }

            if (!(view as Lanlavik.Data.IEditableObject).IsEditing)
            {
                (view as Lanlavik.Data.IEditableObject).BeginEdit();
            }

            view.MapEditer = (!view.MapEditer.HasValue ? null : !view.MapEditer) as bool?;
        }

        #region Validation outil

        /// <summary>
        /// Created once and cached; besides its command binding it carries a left double-click
        /// gesture, and it is enabled only through ValidateToolCommand_CanExecute.
        /// </summary>
        public UIDelegateCommand ValidateToolCommand
        {
            get
            {
                if (_validatingToolCommand == null)
                {
                    _validatingToolCommand = new UIDelegateCommand("ValidateToolCommand", typeof(PVModule<TEntity, TEntityView>), this.ValidateToolCommand_Execute, this.ValidateToolCommand_CanExecute, new ExtendedMouseGesture(MouseAction.LeftDoubleClick));
                }

                return _validatingToolCommand;
            }
        }

        /// <summary>
        /// Validation is offered only with a loaded map engine and in Edit mode; the final answer
        /// comes from CurrentModule.CanValidateTool.
        /// </summary>
        private bool ValidateToolCommand_CanExecute(object parameter)
        {
            if (this.MapEngine == null)
            {
                return false;
            }
            if (this.MapMode != MapMode.Edit)
            {
                return false;
            }

            return this.CurrentModule.CanValidateTool();
        }

        private void ValidateToolCommand_Execute(object parameter)
        {
            this.CurrentModule.ValidateTool();
        }

        /// <summary>
        /// Indique s'il est possible de valider l'outil en cours.
        /// </summary>
        /// <returns>True si l'action est permise, false sinon</returns>
        public virtual bool CanValidateTool()
        {
            // With no active tool the answer is false; otherwise the tool's own CanValidate
            // decides.
            return this.PVMapEngine.ActiveTool != null && this.PVMapEngine.ActiveTool.CanValidate();
        }

        /// <summary>
        /// Valide l'outil en cours.
        /// </summary>
        public virtual void ValidateTool()
        {
            // For creation, cut and hole tools, validating means validating the shape the tool
            // holds; only the first matching type in this chain is validated, while the checks
            // that follow are independent ifs.
            if (this.PVMapEngine.ActiveTool is CreatePolygonTool)
            {
                ((CreatePolygonTool)this.PVMapEngine.ActiveTool).Polygon.Validate();
            }
            else if (this.PVMapEngine.ActiveTool is CutBandTool)
            {
                CutBandTool cutBandTool = (CutBandTool)this.PVMapEngine.ActiveTool;
                cutBandTool.CutBand.Validate();
            }
            else if (this.PVMapEngine.ActiveTool is CutLineTool)
            {
                ((CutLineTool)this.PVMapEngine.ActiveTool).CutLine.Validate();
            }
            else if (this.PVMapEngine.ActiveTool is CreateHoleTool)
            {
                ((CreateHoleTool)this.PVMapEngine.ActiveTool).Hole.Validate();
            }
            else if (this.PVMapEngine.ActiveTool is DeleteHoleTool)
            {
                ((DeleteHoleTool)this.PVMapEngine.ActiveTool).Tool.Validate();
            }
            else if (this.PVMapEngine.ActiveTool is CreatePointTool)
            {
                ((CreatePointTool)this.PVMapEngine.ActiveTool).Point.Validate();
            }
            else if (this.PVMapEngine.ActiveTool is CreateLineTool)
            {
                ((CreateLineTool)this.PVMapEngine.ActiveTool).Line.Validate();
            }

            // This branch gathers the ids, validates, runs AfterModifyMapObject, recomputes
            // surfaces or lengths with UpdateIfEqual, drops user label positions on the active
            // sheet and restores 3D points. The ids are cleared and the tool stopped only when
            // Save returns true, so after a failed save the tool stays active and the ids are
            // kept.
            if (this.PVMapEngine.ActiveTool is ModificationTool)
            {
                ModificationTool modificationTool = (ModificationTool)this.PVMapEngine.ActiveTool;
                this.ModifiedMapObjectIds = modificationTool.GetModifiedMapObjectIds().ToList(); // (dois être réalisé avant la validation de l'outil)
                modificationTool.Validate();

                // Si la modification est "réelle"
                this.AfterModifyMapObject();

                // Recalcul des surfaces ou des longueurs.
                this.UpdateMapObjectSurfacesLengths(this._modifiedMapObjectIds, UpdateInputMode.UpdateIfEqual);

                // Supprime les étiquettes utilisateur des objets modifiés.
                this.PVMapEngine.DeleteUserLabelPosition(this.LookupActiveSheet.Id, this._modifiedMapObjectIds);

                this.SwitchPointAspect3d();

                // Sauvegarde si modification réelle
                if (this.Save(true))
                {
                    // Annulation
                    this._modifiedMapObjectIds.Clear(); // Pour liberation mémoire

                    // Arrêt de l'outil
                    this.PVMapEngine.StopActiveTool(); // Arrêt du mode dessin si l'outil est toujours en cours ou lorsque l'objet est créé.
                }
            }

            // Pour la gestion de la selection
            // Après la sauvegarder pour ne pas sauvegarder les nouvellles données du selected item
            if (this.MoveTool != null)
            {
                // This block runs whenever the MoveTool property is set, independently of the
                // active tool branches above. The modified ids come from the engine selection, and
                // unlike the modification branch no surface or length update is made.
                this.MoveTool.Validate();

                // Identifiant des objets modifiés
                this.ModifiedMapObjectIds = this.MapEngine.Content.Selection.Select(item => item.Id).ToList();

                // Si la modification est "réelle"
                this.AfterModifyMapObject();

                // Supprime les étiquettes utilisateur des objets modifiés.
                this.PVMapEngine.DeleteUserLabelPosition(this.LookupActiveSheet.Id, this._modifiedMapObjectIds);

                this.SwitchPointAspect3d();

                // Sauvegarde si modification réelle
                if (this.Save(true))
                {
                    // Annulation
                    this._modifiedMapObjectIds.Clear(); // Pour liberation mémoire

                    // Arrêt de l'outil
                    this.PVMapEngine.StopActiveTool(); // Arrêt du mode dessin si l'outil est toujours en cours ou lorsque l'objet est créé.
                }
            }

            // Que l'on peut sauvegarder
            if (this.PVMapEngine.ActiveTool is MoveLabelTool)
            {
                ((MoveLabelTool)this.PVMapEngine.ActiveTool).Validate();
                // The label tool is validated and stopped right away, with no Save call in this
                // branch.
                this.PVMapEngine.StopActiveTool();
            }
        }
        #endregion Validation outil

        #region Annuler dernière action outil

        /// <summary>
        /// Lazily created and cached like the other tool commands, but without a mouse gesture.
        /// </summary>
        public UIDelegateCommand CancelLastCommand
        {
            get
            {
                if (_cancelLastCommand == null)
                {
                    _cancelLastCommand = new UIDelegateCommand("CancelLastCommand", typeof(PVModule<TEntity, TEntityView>), this.CancelLastCommand_Execute, this.CancelLastCommand_CanExecute);
                }

                return _cancelLastCommand;
            }
        }

        private bool CancelLastCommand_CanExecute(object parameter)
        {
            if (this.MapEngine == null)
            {
                return false;
            }
            // This localize case is tested before the Edit mode check, so stepping back out of
            // localization is offered even when MapMode is not Edit; it applies only while
            // ActiveTool.CanCancel returns false.
            if (this.ToolLocalizeStep == LocalizeStep.Localizing && !this.PVMapEngine.ActiveTool.CanCancel())
            {
                return true;
            }
            if (this.MapMode != MapMode.Edit)
            {
                return false;
            }

            return this.CurrentModule.CanCancelLastAction();
        }

        /// <summary>
        /// Indique s'il est possible d'annuler la dernière action de l'outil en cours.
        /// </summary>
        /// <returns>True si l'action est permise, false sinon</returns>
        public virtual bool CanCancelLastAction()
        {
            // False with no active tool; otherwise the tool's CanCancel decides.
            return this.PVMapEngine.ActiveTool != null && this.PVMapEngine.ActiveTool.CanCancel();
        }

        private void CancelLastCommand_Execute(object parameter)
        {
            this.CurrentModule.CancelLastAction();
        }

        /// <summary>
        /// Annule l'action précédente de l'outil en cours.
        /// </summary>
        public virtual void CancelLastAction()
        {
            // Mirrors the localize test in CancelLastCommand_CanExecute: while localizing with
            // CanCancel false, the tool is stopped, the main module returns to Edit and the step
            // goes back to Selecting. Otherwise a single Cancel is sent to the tool, whereas
            // CancelTool uses CancelAll.
            if (this.ToolLocalizeStep == LocalizeStep.Localizing && !this.PVMapEngine.ActiveTool.CanCancel())
            {
                this.PVMapEngine.StopActiveTool();
                this.MainModule.MapMode = MapMode.Edit;
                this.ToolLocalizeStep = LocalizeStep.Selecting;
            }
            else if (this.PVMapEngine.ActiveTool != null)
            {
                this.PVMapEngine.ActiveTool.Cancel();
            }
        }
        #endregion Annuler dernière action outil

        #endregion Outils

        /// <summary>
        /// Gestionnaire de l'événement CurrentItemsProperty.DeleteItems
        /// </summary>
        private void CurrentItemsProperty_DeleteItems(object sender, DeleteItemsEventArgs<TEntityView> e)
        {
            // Deleting grid items removes map objects only when a map engine is loaded; the
            // deleted views are cast to IMapObjectView and passed to DeleteMapObject together.
            if (this.MapEngine == null)
            {
                return;
            }

            this.DeleteMapObject(e.DeleteItems.Cast<IMapObjectView>());
        }
    }
}
