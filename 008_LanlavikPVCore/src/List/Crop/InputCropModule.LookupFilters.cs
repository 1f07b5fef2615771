using System;
using System.Collections.Generic;

using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.Data.Query;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.Crop.InputCrop;
using Lanlavik.PV.Core.Rules;

namespace Lanlavik.PV.Core.List.Crop
{
    public partial class InputCropModule : PVModule<Common.List.Crop.Crop, CropView>
    {
        #region PRIVATE METHODS

        /// <summary>
        /// This overload handles the growth-stage lookup and the one further down handles
        /// varieties. They share a name and differ only by the filter type of the event args.
        /// </summary>
        private void InputCropModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupGrowthStageFilter> e)
        {
			// Initialiser les paramètres du lookup
            if (e.FilterParams != null)
            {
                // Charger tous les stades
                e.Params.LoadingLevel = LoadingLevel.WithAdaptedList;

                // Filtrer les stades en fonction de la saisie utilisateur
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.FillCombo)
            {
                // In combo-fill mode only the crop's current growth stage is loaded. This
                // dereferences CurrentItems.CurrentItem and its GrowthStages.CurrentItem before
                // the null check on CurrentItem further down, so both must be set whenever the
                // combo fills.
                e.Params.LoadingLevel = LoadingLevel.SelectedKeys;

                // Afficher le stade actuel
                e.Params.SelectedKeys = new HashSet<Guid> { CurrentItems.CurrentItem.GrowthStages.CurrentItem.Id };
            }

            // The species filter is applied in every mode, so typed searches and combo fills both
            // stay within the current crop's botanical species. BotanicalSpecies.Id.Value throws
            // if the species has no id.
            if (CurrentItems.CurrentItem != null)
            {
                // Récupérer les stades liés à l'espèce botanique de la culture courante
                e.Params.BotanicalSpeciesId = CurrentItems.CurrentItem.CropDescription.BotanicalSpecies.Id.Value;
            }

            // Récupérer les stades de type public ou système
            e.Params.DataKinds = DataKinds.PublicOrSystem;
        }

        /// <summary>
        /// The fertilisation-crop lookup sets no species filter and no selected keys here. In
        /// combo-fill mode it only switches to SelectedKeys loading.
        /// </summary>
        private void Initialize_LookupFertiCrop(object sender, InitializeLookupModuleEventArgs<LookupFertiCropFilter> e)
        {
            // Récupérer les cultures pour le calcul de fertilisation de type public ou système
            e.Params.DataKinds = DataKinds.PublicOrSystem;

            // Initialiser les paramètres du lookup
            if (e.FilterParams != null)
            {
                // Charger toutes les cultures pour le calcul de fertilisation
                e.Params.LoadingLevel = LoadingLevel.WithAdaptedList;

                // Filtrer les cultures pour le calcul de fertilisation en fonction de la saisie utilisateur
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.FillCombo)
            {
                // Charger directement les cultures de la culture de la plante dans la liste déroulante
                e.Params.LoadingLevel = LoadingLevel.SelectedKeys;
            }
        }

        /// <summary>
        /// The PAC code is the subsidy crop code. SelectedKeys is only assigned when the crop has a
        /// PAC code, so a crop without one does not add an empty key.
        /// </summary>
        private void Initialize_LookupPACCrop(object sender, InitializeLookupModuleEventArgs<LookupPACCropFilter> e)
        {
            // Initialiser les paramètres du lookup
            if (CurrentItems.CurrentItem != null)
            {
                // Récupérer l'espèce botanique de la culture courante
                e.Params.BotanicalSpeciesId = CurrentItems.CurrentItem.CropDescription.BotanicalSpecies.Id.Value;

                // Ajouter le code PAC de la culture courante
                if (CurrentItems.CurrentItem.CropDescription.PACCropId.HasValue)
                    e.Params.SelectedKeys = new HashSet<Guid> { CurrentItems.CurrentItem.CropDescription.PACCropId.Value };
            }
            else
            {
                // With no current crop, the species id is set to 0 instead of being left at a
                // value from an earlier call. This is because Params may keep the species of the
                // previously shown crop.
                e.Params.BotanicalSpeciesId = 0;
            }

            // Pas de filtre sur l'année de récolte
            e.Params.HarvestYearId = null;

            // Initialiser les paramètres du lookup
            if (e.FilterParams != null)
            {
                // Charger tous les codes PAC
                e.Params.LoadingLevel = LoadingLevel.WithAdaptedList;

                // Filtrer les codes PAC en fonction de la saisie utilisateur
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.FillCombo)
            {
                // Charger directement le code PAC de la culture
                e.Params.LoadingLevel = LoadingLevel.SelectedKeys;
            }
        }

        /// <summary>
        /// This is the variety lookup, filtered by the current crop's botanical species and limited
        /// to public or system data.
        /// </summary>
        private void InputCropModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupVarietyFilter> e)
        {
            // Récupérer les variétés de type public ou système
            e.Params.DataKinds = DataKinds.PublicOrSystem;

            if (CurrentItems.CurrentItem != null)
            {
                // Récupérer les variétés liées à l'espèce botanique de la culture courante
                e.Params.BotanicalSpeciesId = CurrentItems.CurrentItem.CropDescription.BotanicalSpecies.Id.Value;
            }

            // Right type used when overriding the botanical species filter for varieties.
            e.Params.BotanicalSpeciesOverrideRightType = RightType.Write;

            // Initialiser les paramètres du lookup
            if (e.FilterParams != null)
            {
                // Charger toutes les variétés
                e.Params.LoadingLevel = LoadingLevel.WithAdaptedList;

                // Filtrer les variétés en fonction de la saisie utilisateur
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.FillCombo)
            {
                // Charger directement la variété de la culture
                e.Params.LoadingLevel = LoadingLevel.SelectedKeys;
                // Combo-fill mode dereferences Varieties.CurrentItem without a null check. When
                // the variety has no national id, a set holding only Guid.Empty is sent, so the
                // SelectedKeys load still gets a key set.
                if (CurrentItems.CurrentItem.Varieties.CurrentItem.NationalId.HasValue)
                    e.Params.SelectedKeys = new HashSet<Guid> { CurrentItems.CurrentItem.Varieties.CurrentItem.NationalId.Value };
                else
                    e.Params.SelectedKeys = new HashSet<Guid> { Guid.Empty };
            }
        }

        private void Initialize_LookupOFAGCrop(object sender, InitializeLookupModuleEventArgs<LookupOFAGCropFilter> e)
        {
            // No harvest-year filter, the same as the HarvestYearId reset in the PAC lookup.
            e.Params.HarvestYear = null;
            // Initialiser les paramètres du lookup
            if (e.FilterParams != null)
            {
                // Charger toutes les cultures OFAG
                e.Params.LoadingLevel = LoadingLevel.WithAdaptedList;

                // Filtrer les cultures OFAG en fonction de la saisie utilisateur
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.FillCombo)
            {
                // Charger directement la culture OFAG de la culture de la plante dans la liste déroulante
                e.Params.LoadingLevel = LoadingLevel.SelectedKeys;
            }
        }

        /// <summary>
        /// The standard-crop lookup follows the same two-mode pattern: a filtered list while
        /// typing, and only the selected keys when the combo fills. No species filter is applied.
        /// </summary>
        private void Initialize_LookupNormCrop(object sender, InitializeLookupModuleEventArgs<LookupNormCropFilter> e)
        {
            // Initialiser les paramètres du lookup
            if (e.FilterParams != null)
            {
                // Charger toutes les cultures normalisées
                e.Params.LoadingLevel = LoadingLevel.WithAdaptedList;

                // Filtrer les cultures normalisées en fonction de la saisie utilisateur
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.FillCombo)
            {
                // Charger directement la culture normalisée de la culture de la plante dans la liste déroulante
                e.Params.LoadingLevel = LoadingLevel.SelectedKeys;
            }
        }

        /// <summary>
        /// Gestion du chargement des GrosStade lors de l'ouverture de l'onglet GrosStades
        /// </summary>
        private void GrowthStagesProperty_LoadingValueOnVisible(object sender, LoadingOnVisibleEventArgs<CropView> e)
        {
            // Growth stages are loaded only when their tab becomes visible, not with the crop
            // itself.
            LoadData(CropInfoLevels.GrossGrowthStage);
        }

        /// <summary>
        /// Gestion du chargement des Variétés au chargement de l'onglet variété
        /// </summary>
        private void VarietiesProperty_LoadingValueOnVisible(object sender, LoadingOnVisibleEventArgs<CropView> e)
        {
            // Varieties are loaded on first display of their tab, the same way as growth stages.
            LoadData(CropInfoLevels.Variety);

            // CurrentItem can be null when no crop is selected, so the flag is only set when a
            // crop exists.
            if (CurrentItems.CurrentItem != null)
                // Permet de render accessible la navigation sur les boutons de création de variété en mode consultation.
                CurrentItems.CurrentItem.Varieties.CanNavigateOnError = true;
        }
        #endregion

        #region EVENTS
        /// <summary>
        /// Changement de la culture courante
        /// </summary>
        private void CurrentItemsProperty_CurrentItemChange(object sender, CurrentItemChangeEventArgs<CropView> e)
        {
            // Décocher les variétées cochées lors de la création d'une variété
            if (e.NewCurrentItem != null && e.NewCurrentItem.Varieties != null && !e.NewCurrentItem.Varieties.IsEditing)
            {
                // The outer condition already rules out a null Varieties. The Count check only
                // skips the loop for an empty list.
                if (e.NewCurrentItem.Varieties != null && e.NewCurrentItem.Varieties.Count > 0)
                    foreach (VarietyView varietyItem in e.NewCurrentItem.Varieties)
                        varietyItem.IsSelected = false;
            }

            //décocher les stades cochées lors de la création d'un stade
            if (e.NewCurrentItem != null && e.NewCurrentItem.GrowthStages != null && !e.NewCurrentItem.GrowthStages.IsEditing)
            {
                // Stage selections are cleared the same way, and are likewise kept while the stage
                // list is being edited.
                if (e.NewCurrentItem.GrowthStages != null && e.NewCurrentItem.GrowthStages.Count > 0)
                    foreach (GrowthStageView growthStageItem in e.NewCurrentItem.GrowthStages)
                        growthStageItem.IsSelected = false;
            }

            // Force la réinitialisation de ces variables
            _oldCropNationalId = Guid.Empty;
            // Resetting these stored ids to Guid.Empty keeps the values of the previous crop from
            // being compared against the new one.
            _oldUnitId = Guid.Empty;
            // The order commands are dropped here so they are rebuilt against the newly selected
            // crop's growth stages. Otherwise they would still point at the previous crop's list.
            _increaseGrowthStageOrderCommand = null;
            _decreaseGrowthStageOrderCommand = null;
        }
        #endregion
    }
}
