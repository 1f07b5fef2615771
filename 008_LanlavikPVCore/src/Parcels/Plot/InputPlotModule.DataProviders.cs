/*
 * Lazily creates and caches the lookup and data providers that the plot input module reads. Each
 * provider is built on first access through InstanceFor with the provider's own description value
 * and is kept in a backing field for later reads. The file also handles the module's
 * notifications. Plot settings changes refresh the phyto lookup and re-raise the right-type
 * properties. Crop and variety footer events gate creation by rights and write a newly added crop
 * or variety into a plot. Action settings toggle the ending-date field, and a one-shot handler
 * filters the help videos. A crop added from the footer flows into AfterAddCropByFooter, which
 * reloads that crop and picks a single target from the module's creation flags.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.Parcels.CadastralPlot;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Location;
using Lanlavik.PV.Core.Parcels.CadastralPlot;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.SoilKind;
using Lanlavik.PV.Core.Analysis.IrrigationWater;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Analysis.SoilAnalysis;
using System.Collections;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Core.Mobility;
using Lanlavik.Progiciel.Windows.Controls.HelpVideos;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Gère le module de saisie des parcelles d'une exploitation
    /// </summary>
    public partial class InputPlotModule : PVModule<Common.Parcels.Plot.Plot, InputPlot.PlotView>, IEnvironmentInfo, IActionModal<InputPlotModule, Common.Parcels.Plot.Plot, InputPlot.PlotView>
    {
        #region Public Properties
        /// <summary>
        /// Retourne le fournisseur de données des localisations des parcelles
        /// </summary>
        public LocationDataProvider LocationDataProvider
        {
            // Every provider property uses the same lazy pattern. While the backing field is null,
            // the getter builds the provider with InstanceFor and stores it, and later reads
            // return the stored instance. This one is keyed by the provider's AppDescription value
            // rather than Description.
            get
            {
                if (_locationDataProvider == null)
                {
                    _locationDataProvider = InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription);
                }

                return (_locationDataProvider);
            }
        }

        /// <summary>
        /// Retourne le fournisseur des données relatives au lookup d'un mode de conseil
        /// </summary>
        public LookupAdviceModeDataProvider LookupAdviceModeDataProvider
        {
            // Built once on first read from its Description value and then reused for the life of
            // the module instance.
            get
            {
                if (_lookupAdviceModeDataProvider == null)
                {
                    _lookupAdviceModeDataProvider = InstanceFor<LookupAdviceModeDataProvider>(LookupAdviceModeDataProvider.Description);
                }

                return _lookupAdviceModeDataProvider;
            }
        }

        /// <summary>
        /// Retourne le fournisseur des données relatives au lookup des espèces botaniques
        /// </summary>
        public List.Crop.LookupBotanicalSpeciesDataProvider LookupBotanicalSpeciesDataProvider
        {
            // Uses ContextDescription as the creation key, unlike most providers here, which pass
            // Description.
            get
            {
                if (_lookupBotanicalSpeciesDataProvider == null)
                {
                    _lookupBotanicalSpeciesDataProvider = InstanceFor<List.Crop.LookupBotanicalSpeciesDataProvider>(List.Crop.LookupBotanicalSpeciesDataProvider.ContextDescription);
                }

                return _lookupBotanicalSpeciesDataProvider;
            }
        }

        /// <summary>
        /// Retourne le fournisseur de données relatives au lookup d'une parcelle cadastrale
        /// </summary>
        public Parcels.CadastralPlot.LookupCadastralPlotDataProvider LookupCadastralPlotDataProvider
        {
            // Same lazy creation. The type is qualified with its namespace in both the return type
            // and the InstanceFor call.
            get
            {
                if (_lookupCadastralPlotDataProvider == null)
                {
                    _lookupCadastralPlotDataProvider = InstanceFor<Parcels.CadastralPlot.LookupCadastralPlotDataProvider>(Parcels.CadastralPlot.LookupCadastralPlotDataProvider.Description);
                }

                return (_lookupCadastralPlotDataProvider);
            }
        }

        /// <summary>
        /// Retourne le fournisseur des données relatives au lookup d'une culture
        /// </summary>
        public List.Crop.LookupCropDataProvider LookupCropDataProvider
        {
            // This provider is invalidated and queried by AfterAddCropByFooter. Going through this
            // property means the same cached instance is invalidated and then reloaded.
            get
            {
                if (_lookupCropDataProvider == null)
                {
                    _lookupCropDataProvider = InstanceFor<List.Crop.LookupCropDataProvider>(List.Crop.LookupCropDataProvider.Description);
                }

                return _lookupCropDataProvider;
            }
        }

        /// <summary>
        /// Retourne le fournisseur des données relatives au lookup d'une destination des cultures
        /// </summary>
        public LookupCropDestinationDataProvider LookupCropDestinationDataProvider
        {
            // Created on first access and cached. A null field simply triggers creation on that
            // read.
            get
            {
                if (_lookupCropDestinationDataProvider == null)
                {
                    _lookupCropDestinationDataProvider = InstanceFor<LookupCropDestinationDataProvider>(LookupCropDestinationDataProvider.Description);
                }

                return _lookupCropDestinationDataProvider;
            }
        }

        /// <summary>
        /// Retourne le fournisseur des données relatives au lookup d'une ferme
        /// </summary>
        public LookupFarmDataProvider LookupFarmDataProvider
        {
            // Lazy, cached provider created from its Description value.
            get
            {
                if (_lookupFarmDataProvider == null)
                {
                    _lookupFarmDataProvider = InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description);
                }

                return _lookupFarmDataProvider;
            }
        }

        /// <summary>
        /// Retourne le fournisseur des données relatives au lookup d'une campagne
        /// </summary>
        public List.HarvestYear.LookupHarvestYearDataProvider LookupHarvestYearDataProvider
        {
            // Keyed by ApplicationDescription rather than Description.
            get
            {
                if (_lookupHarvestYearDataProvider == null)
                {
                    _lookupHarvestYearDataProvider = InstanceFor<List.HarvestYear.LookupHarvestYearDataProvider>(List.HarvestYear.LookupHarvestYearDataProvider.ApplicationDescription);
                }

                return _lookupHarvestYearDataProvider;
            }
        }

        /// <summary>
        /// Retourne le fournisseur des données relatives au lookup d'un type d'irrigation
        /// </summary>
        public LookupIrrigationKindDataProvider LookupIrrigationKindDataProvider
        {
            // Same first-read creation and cached return as the other providers.
            get
            {
                if (_lookupIrrigationKindDataProvider == null)
                {
                    _lookupIrrigationKindDataProvider = InstanceFor<LookupIrrigationKindDataProvider>(LookupIrrigationKindDataProvider.Description);
                }

                return _lookupIrrigationKindDataProvider;
            }
        }

        /// <summary>
        /// Retourne le fournisseur des données relatives au lookup fertiliser
        /// </summary>
        public LookupOADFertilizingDataProvider LookupOADFertilizingDataProvider
        {
            // Lazily created from Description. Later reads get the cached instance without calling
            // InstanceFor again.
            get
            {
                if (_lookupOADFertilizingDataProvider == null)
                {
                    _lookupOADFertilizingDataProvider = InstanceFor<LookupOADFertilizingDataProvider>(LookupOADFertilizingDataProvider.Description);
                }

                return _lookupOADFertilizingDataProvider;
            }
        }

        /// <summary>
        /// Retourne le fournisseur des données relatives au lookup d'une opération
        /// </summary>
        public List.Operation.LookupOperationDataProvider LookupOperationDataProvider
        {
            // Created once from its Description value and then reused.
            get
            {
                if (_lookupOperationDataProvider == null)
                {
                    _lookupOperationDataProvider = InstanceFor<List.Operation.LookupOperationDataProvider>(List.Operation.LookupOperationDataProvider.Description);
                }

                return (_lookupOperationDataProvider);
            }
        }

        /// <summary>
        /// Retourne le fournisseur des données relatives au lookup d'un cahier des charges des parcelles associées
        /// </summary>
        public LookupPACAssociatedPlotSpecificationDataProvider LookupPACAssociatedPlotSpecificationDataProvider
        {
            // Same lazy creation pattern, keyed by Description.
            get
            {
                if (_lookupPACAssociatedPlotSpecificationDataProvider == null)
                {
                    _lookupPACAssociatedPlotSpecificationDataProvider = InstanceFor<LookupPACAssociatedPlotSpecificationDataProvider>(LookupPACAssociatedPlotSpecificationDataProvider.Description);
                }

                return (_lookupPACAssociatedPlotSpecificationDataProvider);
            }
        }

        /// <summary>
        /// Retourne le fournisseur des données relatives au lookup des déclaration de culture PAC
        /// </summary>
        public List.Crop.LookupPACCropDataProvider LookupPACCropDataProvider
        {
            // First read builds the provider and later reads return it unchanged.
            get
            {
                if (_lookupPACCropDataProvider == null)
                {
                    _lookupPACCropDataProvider = InstanceFor<List.Crop.LookupPACCropDataProvider>(List.Crop.LookupPACCropDataProvider.Description);
                }

                return _lookupPACCropDataProvider;
            }
        }

        /// <summary>
        /// Retourne le fournisseur des données relatives au lookup des code PAC
        /// </summary>
        public LookupPACSpecificationDataProvider LookupPACSpecificationDataProvider
        {
            // Lazily instantiated and cached in its backing field.
            get
            {
                if (_lookupPACSpecificationDataProvider == null)
                {
                    _lookupPACSpecificationDataProvider = InstanceFor<LookupPACSpecificationDataProvider>(LookupPACSpecificationDataProvider.Description);
                }

                return (_lookupPACSpecificationDataProvider);
            }
        }

        /// <summary>
        /// Retourne le fournisseur des données relatives au lookup d'une parcelle
        /// </summary>
        public LookupPlotDataProvider LookupPlotDataProvider
        {
            // Same pattern. The provider is created through InstanceFor only while the field is
            // still null.
            get
            {
                if (_lookupPlotDataProvider == null)
                {
                    _lookupPlotDataProvider = InstanceFor<LookupPlotDataProvider>(LookupPlotDataProvider.Description);
                }

                return (_lookupPlotDataProvider);
            }
        }

        /// <summary>
        /// Retourne le fournisseur des données relatives au lookup d'un type de protection
        /// </summary>
        public LookupProtectionKindDataProvider LookupProtectionKindDataProvider
        {
            // Created on first read from Description and returned from the field afterwards.
            get
            {
                if (_lookupProtectionKindDataProvider == null)
                {
                    _lookupProtectionKindDataProvider = InstanceFor<LookupProtectionKindDataProvider>(LookupProtectionKindDataProvider.Description);
                }

                return _lookupProtectionKindDataProvider;
            }
        }

        /// <summary>
        /// Retourne le fournisseur des données relatives au lookup d'un type de zone sensible
        /// </summary>
        public LookupSensitiveAreaKindDataProvider LookupSensitiveAreaKindDataProvider
        {
            // Lazy provider with the same null-check-then-create logic.
            get
            {
                if (_lookupSensitiveAreaKindDataProvider == null)
                {
                    _lookupSensitiveAreaKindDataProvider = InstanceFor<LookupSensitiveAreaKindDataProvider>(LookupSensitiveAreaKindDataProvider.Description);
                }

                return _lookupSensitiveAreaKindDataProvider;
            }
        }

        /// <summary>
        /// Retourne le fournisseur des données relatives au lookup d'une analyse de sol 
        /// </summary>
        public Analysis.SoilAnalysis.LookupSoilAnalysisDataProvider LookupSoilAnalysisDataProvider
        {
            // Namespace-qualified provider, created once and cached.
            get
            {
                if (_lookupSoilAnalysisDataProvider == null)
                {
                    _lookupSoilAnalysisDataProvider = InstanceFor<Analysis.SoilAnalysis.LookupSoilAnalysisDataProvider>(Analysis.SoilAnalysis.LookupSoilAnalysisDataProvider.Description);
                }

                return (_lookupSoilAnalysisDataProvider);
            }
        }

        /// <summary>
        /// Retourne le fournisseur des données relatives au lookup d'une analyse d'eau pour l'irrigation
        /// </summary>
        public Analysis.IrrigationWater.LookupIrrigationWaterAnalysisDataProvider LookupIrrigationWaterAnalysisDataProvider
        {
            // Same lazy pattern, with the type qualified by the Analysis.IrrigationWater
            // namespace.
            get
            {
                if (_lookupIrrigationWaterAnalysisDataProvider == null)
                {
                    _lookupIrrigationWaterAnalysisDataProvider = InstanceFor<Analysis.IrrigationWater.LookupIrrigationWaterAnalysisDataProvider>(Analysis.IrrigationWater.LookupIrrigationWaterAnalysisDataProvider.Description);
                }

                return (_lookupIrrigationWaterAnalysisDataProvider);
            }
        }

        /// <summary>
        /// Retourne le fournisseur des données relatives au lookup d'un type de sol
        /// </summary>
        public List.SoilKind.LookupSoilKindDataProvider LookupSoilKindDataProvider
        {
            // Created on first access from Description and reused afterwards.
            get
            {
                if (_lookupSoilKindDataProvider == null)
                {
                    _lookupSoilKindDataProvider = InstanceFor<List.SoilKind.LookupSoilKindDataProvider>(List.SoilKind.LookupSoilKindDataProvider.Description);
                }

                return (_lookupSoilKindDataProvider);
            }
        }

        /// <summary>
        /// Retourne le fournisseur des données relatives au lookup d'un type de cartographie de spécificité
        /// </summary>
        public LookupSpecificAreaKindDataProvider LookupSpecificAreaKindDataProvider
        {
            // Lazily created and cached like the other lookup providers.
            get
            {
                if (_lookupSpecificAreaKindDataProvider == null)
                {
                    _lookupSpecificAreaKindDataProvider = InstanceFor<LookupSpecificAreaKindDataProvider>(LookupSpecificAreaKindDataProvider.Description);
                }

                return _lookupSpecificAreaKindDataProvider;
            }
        }

        /// <summary>
        /// Retourne le fourmisseurs de données de gestion des unitées
        /// </summary>
        public List.Unit.LookupUnitDataProvider LookupUnitDataProvider
        {
            // Keyed by ApplicationDescription, like the harvest year provider.
            get
            {
                if (_lookupUnitDataProvider == null)
                {
                    _lookupUnitDataProvider = InstanceFor<List.Unit.LookupUnitDataProvider>(List.Unit.LookupUnitDataProvider.ApplicationDescription);
                }

                return _lookupUnitDataProvider;
            }
        }

        /// <summary>
        /// Retourne le fournisseur de données relative au lookup produit phyto
        /// </summary>
        public LookupOADPhytoDataProvider LookupOADPhytoDataProvider
        {
            // The plot settings handler clears and reloads this provider's cache. Because this
            // property returns one cached instance, that refresh reaches every reader of the
            // property.
            get
            {
                if (_lookupOADPhytoDataProvider == null)
                {
                    _lookupOADPhytoDataProvider = InstanceFor<LookupOADPhytoDataProvider>(LookupOADPhytoDataProvider.Description);
                }

                return _lookupOADPhytoDataProvider;
            }
        }

        /// <summary>
        /// Retourne le fournisseurs de données de gestion des variétés
        /// </summary>
        public List.Crop.LookupVarietyDataProvider LookupVarietyDataProvider
        {
            // Both footer handlers invalidate this provider's queries. Both go through this
            // property, so they act on the same cached instance.
            get
            {
                if (_lookupVarietyDataProvider == null)
                {
                    _lookupVarietyDataProvider = InstanceFor<List.Crop.LookupVarietyDataProvider>(List.Crop.LookupVarietyDataProvider.Description);
                }

                return (_lookupVarietyDataProvider);
            }
        }

        /// <summary>
        /// Retourne le fournisseur de données de gestion des cahiers de charges des parcelles
        /// </summary>
        public LookupSpecificationDataProvider LookupSpecificationDataProvider
        {
            // Same lazy creation, keyed by the provider's Description value.
            get
            {
                if (_lookupSpecificationDataProvider == null)
                {
                    _lookupSpecificationDataProvider = InstanceFor<LookupSpecificationDataProvider>(LookupSpecificationDataProvider.Description);
                }

                return (_lookupSpecificationDataProvider);
            }
        }

        /// <summary>
        /// Fournisseur de données des caractéristiques des parcelles
        /// </summary>
        public Core.Characteristic.CharacteristicDataProvider CharacteristicDataProvider
        {
            // Uses Characteristic.CharacteristicDataProvider.Description as its key and caches the
            // result like the others.
            get
            {
                if (_characteristicDataProvider == null)
                {
                    _characteristicDataProvider = InstanceFor<Core.Characteristic.CharacteristicDataProvider>(Characteristic.CharacteristicDataProvider.Description);
                }

                return _characteristicDataProvider;
            }
        }
        #endregion

        #region Handle Events
        /// <summary>
        /// Filters the help video list only when the feature id is "InputPlotForm". It always
        /// detaches itself at the end, so it handles at most one raised event, whatever that
        /// event's FeatureId was.
        /// </summary>
        private void HelpVideosManager_FilterHelpVideos(object sender, FilterHelpVideosEventArgs e)
        {
            if (e.FeatureId.Equals("InputPlotForm"))
            {
                // Removal applies only when the right type for function "114" resolves to None
                // through the function manager instance.
                if (FunctionManagerClientHelper.IsRightTypeNone(Windows.Rights.FunctionManager.Instance, "114"))
                {
                    // Videos are removed only once PVContextManager reports them as loaded. If
                    // they are not loaded yet, the list stays whole, and because the handler
                    // detaches below, this event gets no second pass.
                    if (PVContextManager.IsVideosLoaded)
                    {
                        // Each RemoveAll drops every video whose title matches the text, ignoring
                        // case. A title not present in the list removes nothing and raises no
                        // error.
                        e.Videos.RemoveAll(videoSearch => videoSearch.Title.Equals("Découper ses parcelles dans la carte", StringComparison.OrdinalIgnoreCase));
                        e.Videos.RemoveAll(videoSearch => videoSearch.Title.Equals("Saisir une intervention dans la carte", StringComparison.OrdinalIgnoreCase));
                        e.Videos.RemoveAll(videoSearch => videoSearch.Title.Equals("Modifier son assolement dans la carte", StringComparison.OrdinalIgnoreCase));
                        e.Videos.RemoveAll(videoSearch => videoSearch.Title.Equals("Regrouper ses parcelles dans la carte", StringComparison.OrdinalIgnoreCase));
                        e.Videos.RemoveAll(videoSearch => videoSearch.Title.Equals("Utiliser la carte", StringComparison.OrdinalIgnoreCase));
                    }
                }
            }
            // The unsubscribe sits outside every condition, so the handler is removed after its
            // first call even when FeatureId did not match and nothing was filtered.
            HelpVideosManager.FilterHelpVideos -= HelpVideosManager_FilterHelpVideos;
        }

        /// <summary>
        /// Handles plot settings changes. It refreshes the phyto lookup, re-raises the dependent
        /// right and visibility properties, then applies the new settings.
        /// </summary>
        private void InputPlotModule_Notified(object sender, PlotSettingsNotifierEventArgs e)
        {
            // Clearing the cache and then calling GetEntities with an empty filter reloads the
            // phyto lookup from scratch. CheckBusinessResult receives the load's result.
            LookupOADPhytoDataProvider.ClearCache();
            CheckBusinessResult(LookupOADPhytoDataProvider.GetEntities(new LookupOADPhytoFilter()));

            // Property names are passed as strings, so renaming any of these properties requires
            // updating the matching string here, or bindings will stop refreshing.
            RaisePropertyChanged("OADPhytoRightType");
            RaisePropertyChanged("OADPhytoButtonListRightType");
            RaisePropertyChanged("OADPhytoLookupRightType");
            RaisePropertyChanged("OADAvisioConsultRightType");
            RaisePropertyChanged("OADPrevilisConsultRightType");
            RaisePropertyChanged("OADRimproConsultRightType");
            RaisePropertyChanged("OADAtlasConsultRightType");
            RaisePropertyChanged("OADMileosConsultRightType");
            RaisePropertyChanged("OADAvisioValidRightType");
            RaisePropertyChanged("OADPrevilisValidRightType");
            RaisePropertyChanged("OADRimproValidRightType");
            RaisePropertyChanged("OADAtlasValidRightType");
            RaisePropertyChanged("OADMileosValidRightType");
            RaisePropertyChanged("OADPortailRightType");

            RaisePropertyChanged("LookupOADFormVisibility");
            RaisePropertyChanged("LookupOADComboVisibility");
            RaisePropertyChanged("LookupOADKind");

            // Settings dependencies are applied last, after the phyto lookup reload and the change
            // notifications.
            InitializePlotSettingsDependency(e.Settings);
        }

        /// <summary>
        /// Crop footer handler. Null event args or level None do nothing, and any unlisted level
        /// falls to the empty default case.
        /// </summary>
        private void InputPlotModule_Notified(object sender, CropFooterNotifierEventArgs e)
        {
            if (e != null && e.NotifierLevel != FooterNotifierLevel.None)
            {
                switch (e.NotifierLevel)
                {
                    case FooterNotifierLevel.Exploitation:
                        // At Exploitation level the footer asks whether it may create a crop. The
                        // answer written to CanExecute is the creation right on function "91".
                        e.CanExecute = FunctionManagerClientHelper.IsRightTypeCreation(Windows.Rights.FunctionManager.Instance, "91");
                        break;
                    case FooterNotifierLevel.Workplace:
                        //rien faire sinon boucle infini avec footernotifiermenu
                        break;
                    case FooterNotifierLevel.EndAction:
                        // EndAction carries the id of the crop just added, and all follow-up work
                        // is delegated to AfterAddCropByFooter.
                        AfterAddCropByFooter(e.AddedEntityId);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Traitement post ajout d'une culture via le footer de menu et les icons rajoutés pour le mode simplifié.
        /// </summary>
        /// <param name="newId">Id de la culture dont le menu a été ajouté.</param>
        private void AfterAddCropByFooter(Guid newId)
        {
            // Crop and variety queries are invalidated first so that the GetEntities call below,
            // and later lookups, are not served stale cached results that lack the new crop.
            LookupCropDataProvider.InvalidateAllQueries();
            LookupVarietyDataProvider.InvalidateAllQueries();

            //  Load l'objet nouvellement ajouté
            BusinessResult res;
            // Loads only the new id at FluidLookup level with Minimal crop info. The outcome goes
            // into res, which is raised at the end of the method.
            IEnumerable<LookupCrop> crops = LookupCropDataProvider.GetEntities(new LookupCropFilter { IdsToLoad = new HashSet<Guid> { newId }, LoadingLevel = LoadingLevel.FluidLookup, DataKinds = DataKinds.Development, CropInfoLevels = LookupCropInfoLevels.Minimal }, out res);
            // The null-conditional gives a null lookupCrop when no collection comes back. Only the
            // selected-plot branch reads lookupCrop, and it skips assignment in that case.
            LookupCrop lookupCrop = crops?.FirstOrDefault();

            //  si ajout par icon 'Culture dérobée précédente/suivante', on l'assigne à la parcelle principale courante
            if (IsPreviousUndersownPlotCreating)
            {
                // The creation flags are tested in order and only the first true one acts. A
                // previous catch crop is attached to the current main plot through
                // AddUndersownPlot with CatchCropBefore.
                AddUndersownPlot(newId, PVPlotKinds.CatchCropBefore);
            }
            // This continues the else-if chain, so the previous catch-crop case does not reach
            // the next-crop or selected-plot branches.
            else if (IsNextUndersownPlotCreating)
            {
                // Same attachment as above, but as the catch crop after the main crop.
                AddUndersownPlot(newId, PVPlotKinds.CatchCropAfter);
            }
            //  ajout par icon 'ManageCultureListButton' (icon 'Modifier culture précédente/suivante)
            else if (IsNextCropCreating)
            {
                // This branch writes NextCropId on CurrentMainPlot, not on the selected plot, and
                // it applies no attachment-kind check.
                PlotView currentPlot = CurrentMainPlot;
                currentPlot.PlotCrop.BeginEdit();
                currentPlot.PlotCrop.NextCropId = newId;
            }
            // ajout par icon 'Ajouter culture'
            else if (CurrentPlots.CurrentItem != null)
            {
                // Reached only when no creation flag is set and a plot is selected.
                PlotView selectedPlot = CurrentPlots.CurrentItem as PlotView;

                // The allowed kind comes from the selected plot and restricts which crops may be
                // assigned to it.
                AttachmentKind? attachmentKindAllowed = GetAllowedAttachmentKind(selectedPlot);

                // Example: if the allowed kind is None, any loaded crop is assigned. If the
                // allowed kind is one value and the crop has another, the plot keeps its crop. If
                // the allowed kind is null, both comparisons are false, so nothing is assigned.
                if (lookupCrop != null)
                {
                    // si pour l'attachement est indifférent ou correspondant à l'attachment de la nouvelle culture
                    if (attachmentKindAllowed == AttachmentKind.None || lookupCrop.AttachmentKind == attachmentKindAllowed)
                    {
                        // PlotCrop is put into edit mode before its id changes, as in every branch
                        // here that writes to PlotCrop.
                        selectedPlot.PlotCrop.BeginEdit();
                        selectedPlot.PlotCrop.CropId = newId;
                    }
                }
            }
            // The load result is raised only after the branch has run, so any plot change made
            // above is already in place when ThrowBusinessResult processes res.
            ThrowBusinessResult(res);
        }

        /// <summary>
        /// Variety footer handler, following the same level dispatch as the crop handler. Null args
        /// or level None do nothing.
        /// </summary>
        private void InputPlotModule_Notified(object sender, VarietyFooterNotifierEventArgs e)
        {
            if (e != null && e.NotifierLevel != FooterNotifierLevel.None)
            {
                switch (e.NotifierLevel)
                {
                    case FooterNotifierLevel.Exploitation:
                        // Creation is allowed at Exploitation level only if the user has the
                        // creation right on function "92".
                        e.CanExecute = FunctionManagerClientHelper.IsRightTypeCreation(Windows.Rights.FunctionManager.Instance, "92");
                        break;
                    case FooterNotifierLevel.Workplace:
                        //rien faire sinon boucle infini avec footernotifiermenu
                        break;
                    case FooterNotifierLevel.EndAction:
                        // Variety queries are invalidated so that the lookup will include the
                        // variety just added.
                        LookupVarietyDataProvider.InvalidateAllQueries();
                        // A non-empty id loads that variety into the provider first and then sets
                        // it as the current plot's VarietyId. An empty id clears VarietyId to
                        // Guid.Empty instead.
                        if (e.AddedEntityId != Guid.Empty)
                        {
                            // A one-element id set limits the load to the new variety alone.
                            HashSet<Guid> idsToLoad = new HashSet<Guid>();
                            idsToLoad.Add(e.AddedEntityId);
                            //  Load l'objet nouvellement ajouté
                            CheckBusinessResult(this.LookupVarietyDataProvider.GetEntities(new LookupVarietyFilter { IdsToLoad = idsToLoad, LoadingLevel = LoadingLevel.FluidLookup, DataKinds = DataKinds.Development }));

                            (CurrentPlots.CurrentItem as PlotView).PlotCrop.BeginEdit();
                            (CurrentPlots.CurrentItem as PlotView).PlotCrop.VarietyId = e.AddedEntityId;
                        }
                        else
                        {
                            (CurrentPlots.CurrentItem as PlotView).PlotCrop.BeginEdit();
                            (CurrentPlots.CurrentItem as PlotView).PlotCrop.VarietyId = Guid.Empty;
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// With EndingDateInput true, the ending date becomes editable and the start column uses
        /// the StartingDate resource. With it false, the ending date right becomes None and the
        /// header uses the Date resource.
        /// </summary>
        private void InputPlotModule_Notified(object sender, ActionSettingsNotifierEventArgs e)
        {
            if (e.Settings.ActionDomainSettings.EndingDateInput)
            {
                EndingDateActionRightType = RightType.Edition;
                // The header text is read from application resources by key, so the displayed
                // wording follows the current resource set.
                this.ActionStartingDateHeader = ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.StartingDate");
            }
            else
            {
                EndingDateActionRightType = RightType.None;
                this.ActionStartingDateHeader = ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.Date");
            }
        }

        /// <summary>
        /// A diagnosis settings change only re-raises the phyto diagnosis command right, so its
        /// binding re-reads that value.
        /// </summary>
        private void InputPlotModule_Notified(object sender, DiagnosisSettingsNotifierEventArgs e)
        {
            RaisePropertyChanged("PhytoDiagnosisCommandRightType");
        }
        #endregion
    }
}
