using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Core.Map.Representation.Legend;
using Lanlavik.PV.Core.Map.Representation.Legend.Islet;
using Lanlavik.PV.Core.Parcels.Islet.InputIslet;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Core.Mobility;

namespace Lanlavik.PV.Core.Parcels.Islet.ALRARIX
{
    /// <summary>
    /// Module de saisie des ilots MAS
    /// </summary>
    public class InputALRARIXIsletModule :
        InputIsletModule
    {
        #region Properties

        /// <summary>
        /// Description de l'objet InputALRARIXIsletModule.
        /// </summary>
        internal static readonly ObjectDescription<InputALRARIXIsletModule> MapALRARIXDescription = new ObjectDescription<InputALRARIXIsletModule>(ObjectScope.View);

        /// <summary>
        /// Identifiant de la propriété Command UpdateIsletGeometryCommandProperty du module InputALRARIXIsletModule.
        /// </summary>
        public static readonly ViewCommandProperty<InputALRARIXIsletModule> UpdateIsletGeometryCommandProperty = new ViewCommandProperty<InputALRARIXIsletModule>(nameof(UpdateIsletGeometryCommand),
                 UpdateIsletGeometryCommandProperty_Execute,
              UpdateIsletGeometryCommandProperty_CanExecute);

        /// <summary>
        /// Accès à la propriété UpdateIsletGeometryCommand
        /// </summary> 
        [DependOn("CurrentItems[AnyItems].IsSelected")]
        [DependOn("CurrentItems.CurrentPosition")]
        public ViewCommand UpdateIsletGeometryCommand
        {
            get
            {
                return GetValue<ViewCommand>(UpdateIsletGeometryCommandProperty);
            }
        }

        /// <summary>   
        /// Accès à la propriété CanDeleteMapObject
        /// </summary>
        public override bool CanDeleteMapObject
        {
            get
            {
                // Read-only mobility mode wins over the base rule: in READONLY no map object can
                // be deleted, whatever the base class allows.
                return OrganismMobilityModeManager.CurrentMode != OrganismMobilityMode.READONLY && base.CanDeleteMapObject;
            }
        }

        /// <summary>   
        /// Accès à la propriété CanAddMapObject
        /// </summary>
        public override bool CanAddMapObject
        {
            get
            {
                // Same rule as for deletion: READONLY mode blocks adding map objects before the
                // base check is consulted.
                return OrganismMobilityModeManager.CurrentMode != OrganismMobilityMode.READONLY && base.CanAddMapObject;
            }
        }

        #endregion Properties

        #region Constructors

        #endregion Constructors

        #region Methods

        #region Commands

        /// <summary>
        /// Méthode executée lors du clic sur le bouton UpdateIsletGeometry. Cette méthode appel le service avec tous les id sélectionnés ou l'id de l'ilot en cours.
        /// L'ihm est rafraichis lorsque le traitement est terminé ou bien une popup est affichée si la méthode ne s'est pas déroulée correctement.
        /// </summary>
        /// <param name="sender">L'émetteur de l'événement.</param>
        /// <param name="e">Les arguments de l'événement.</param>
        private static void UpdateIsletGeometryCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputALRARIXIsletModule> e)
        {
            e.EntityView.UpdateIsletGeometry();
        }

        /// <summary>
        /// Méthode qui réalise la mise à jour des géométries des ilots sélectionnées dans l'écran de saisie des ilots MAS.
        /// </summary>
        private void UpdateIsletGeometry()
        {
            // Ensemble des id des ilots sélectionnés dans l'écran de saisie des ilots.
            var ids = new HashSet<Guid>();
            // Si l'ilot courant est créé on l'ajoute dans les ilots sélectionnés.
            if (CurrentItems.CurrentItem != null)
            {
                // A HashSet is used so the current islet is sent only once even when it is also
                // among the selected items; UnionWith below skips the duplicate id.
                ids.Add(CurrentItems.CurrentItem.Id);
            }
            // On ajoute l'ensemble des id des ilots sélectionnés.
            ids.UnionWith(CurrentItems.SelectedItems.Select(item => item.Id));

            // On appel le service.
            var updateResult = ServiceProviderHelper<IInputIsletService>.Instance.UpdateIsletFromALRARIXIslet(ids.ToList());
            // The result is checked before IsSuccess is read, so a failed call ends here with no
            // refresh and no message.
            CheckBusinessResult(updateResult);

            if (updateResult.IsSuccess)
            {
                // On rafraichis l'IHM dans le cas d'un succès. Et on affiche un message pour le consulater qu'on a mis à jour X ilots sur Y sélectionnés.
                ParentModule.RefreshData(null, null, true, false, true);
                // The message gets two counts in this order, updated islets then created islets;
                // the resource string must take its arguments in the same order.
                DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Parcels.Islet.ALRARIXIslet.Message.UpdateIsletMessage", updateResult.Value.IsletUpdatedCount, updateResult.Value.IsletCreatedCount), MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Méthode qui détermine la possibilité d'exécuter la méthode principale du boutton UpdateIsletGeometryCommand. Cette méthode permet la désacctivation du boutton si aucun ilot n'est sélectionnés ou si l'ilot ciblé n'est pas créé.
        /// </summary>
        /// <param name="sender">L'émetteur de l'événement.</param>
        /// <param name="e">Les arguments de l'événement.</param>
        private static void UpdateIsletGeometryCommandProperty_CanExecute(object sender, Lanlavik.Windows.Data.PropertyDescription.ViewCommandCanExecuteEventArgs<InputALRARIXIsletModule> e)
        {
            // The command is enabled as soon as either a selection or a current item exists,
            // matching the two id sources gathered in UpdateIsletGeometry, so the service is never
            // called with an empty id list from this button.
            e.CanExecute = e.EntityView.CurrentItems.SelectedItems.Count > 0 || e.EntityView.CurrentItems.CurrentItem != null;
        }

        #endregion

        #region Overrides - WizardModuleBase

        /// <summary>
        /// Met à jour le <see cref="WizardModule.RightType"/> si le droit <see cref="RightType.NONE"/> pour l'import doit surcharger celui de l'écran.
        /// <para>Le surcharge peut d'agir que si le droit est <see cref="RightType.HIGH"/>.</para>
        /// </summary>
        public override RightType WizardImportOverrideRightType
        {
            get { return RightType.NONE; }
        }

        #endregion

        #region Overrides - VisualManagedModule

        /// <summary>
        /// Gets a value indicating whether this instance can open modale.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance can open modale; otherwise, <c>false</c>.
        /// Par défaut le module courant <see cref="VisualManagedModule"/> ne peux pas être ouvert en modale.
        /// </value>
        public override bool CanOpenModale
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Retourne la liste des légendes à afficher pour les éléments présents
        /// </summary>
        /// <returns></returns>
        protected override List<LegendMaker<IsletView>.Item> GetItemLegends()
        {
            var deletedIds = new HashSet<Guid>(DeletedEntities.Select(item => item.Id));
            // Only islets shown in the master list, not pending deletion and linked to a map
            // object take part in the legend; deleted ids are put in a HashSet so each Contains
            // check is a lookup rather than a scan.
            var inputs = CurrentItems.Where(item => item.IsVisibleInMaster && !deletedIds.Contains(item.Id) && !item.MapObjectId.IsNullOrEmpty());

            if (CurrentTheme.Theme == Theme.CompareWritingWithAlrarix)
            {
                // Si la variable de comparaison n'a pas encore été définie on le fait
                if (_alrarixComparisonAspects == null)
                {
                    // Comparison kinds are fetched once and kept in _alrarixComparisonAspects for
                    // later legend builds; a failed call leaves the field null, so the next build
                    // tries again.
                    var isletServiceResult = ServiceProviderHelper<IInputIsletService>.Instance.GetAlrarixComparisons();
                    if (isletServiceResult.IsSuccess)
                    {
                        // ToDictionary throws if the service returns the same AspectId twice, so
                        // each aspect must appear only once in the result.
                        _alrarixComparisonAspects = isletServiceResult.Value.ToDictionary(item => item.AspectId, item => item.ALRARIXComparisonKind);
                    }
                    else
                    {
                        // When the comparison data cannot be loaded, the screen falls back to the
                        // default legend instead of showing a partial comparison.
                        return base.GetItemLegends();
                    }
                }

                var legendMaker = new Map.Representation.Legend.Islet.ALRARIXComparisonKindIsletLegendMaker(MapEngine.Content.Map.Sheets.Get(MapCategorySheetView.SheetId)) 
                { DefaultAspectId = AspectDataProvider.GetDefaultAspect(MapCategorySheetView.MapSheetSettings.ThemeVariableId), AlrarixComparisonAspects = _alrarixComparisonAspects, Inputs = inputs };

                return legendMaker.GetItemLegends();
            }
            else
            {
                return base.GetItemLegends();
            }
        }

        /// <summary>
        /// Méthode appelée lorsque le module devient le module courant.
        /// </summary>
        public override void BecomeCurrentModule()
        {
            if (CurrentTheme.Theme == Theme.CompareWritingWithAlrarix)
            {
                // Si des géométries de la couche des îlots sont chargées, on rafraîchit les aspects et la légende
                var objectIds = ToolManager.IO.GetIdGeometriesLoaded(MapCategorySheetView.SheetId);
                // Aspects are refreshed only when geometries of the islet sheet are already
                // loaded; with nothing on the map there is nothing to recolour.
                if (objectIds.Any())
                {
                    RefreshMapAspects(CurrentItems.Select(item => item.MapObjectId).ToList());
                    RefreshLegend();
                }
            }

            // The aspect and legend refresh runs before the base call, so the base handling sees
            // the map already coloured for the comparison theme.
            base.BecomeCurrentModule();
        }
        #endregion       

        #region Variables

        /// <summary>
        /// Liste des comparaisons des îlots ALRARIX 
        /// </summary>
        private Dictionary<Guid, ALRARIXComparisonKind> _alrarixComparisonAspects;

        #endregion Variables



        #endregion Methods


    }
}
