using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Internal;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.List.Crop
{
    /// <summary>
    /// Module pour le module d'origine Saisie de variété.
    /// </summary>
    public class InputVarietyModule : UIItemModule<Variety, InputCrop.VarietyView>
    {
        /// <summary>
        /// Propriété bindable CropId
        /// </summary>
        public static readonly ViewValueProperty<InputVarietyModule, Guid?> CropIdProperty = new ViewValueProperty<InputVarietyModule, Guid?>("CropId");

        /// <summary>
        /// Id de la culture
        /// </summary>
        public Guid? CropId
        {
            get { return GetValue(CropIdProperty); }
            set { SetValue(CropIdProperty, value); }
        }

        /// <summary>
        /// Propriété bindable BotanicalSpeciesName
        /// </summary>
        public static readonly ViewValueProperty<InputVarietyModule, string> BotanicalSpeciesNameProperty = new ViewValueProperty<InputVarietyModule, string>("BotanicalSpeciesName");

        /// <summary>
        /// Nom de l'espèce botanique
        /// </summary>
        public string BotanicalSpeciesName
        {
            get { return GetValue(BotanicalSpeciesNameProperty); }
            set { SetValue(BotanicalSpeciesNameProperty, value); }
        }

        /// <summary>
        /// Propriété bindable VarietyReadOnlyRightType
        /// </summary>
        public static readonly ViewValueProperty<InputVarietyModule, RightType> VarietyReadOnlyRightTypeProperty = new ViewValueProperty<InputVarietyModule, RightType>("VarietyReadOnlyRightType");

        /// <summary>
        /// Type de droit du Variety
        /// </summary>
        public RightType VarietyReadOnlyRightType
        {
            get { return GetValue(VarietyReadOnlyRightTypeProperty); }
            set { SetValue(VarietyReadOnlyRightTypeProperty, value); }
        }

        /// <summary>
        /// Propriété bindable CropRightType
        /// </summary>
        public static readonly ViewValueProperty<InputVarietyModule, RightType> CropRightTypeProperty = new ViewValueProperty<InputVarietyModule, RightType>("CropRightType");

        /// <summary>
        /// Type de droit du Crop
        /// </summary>
        public RightType CropRightType
        {
            get { return GetValue(CropRightTypeProperty); }
            set { SetValue(CropRightTypeProperty, value); }
        }

        /// <summary>
        /// True si on ajoute la variété à la culture
        /// </summary>
        public Boolean AddSeed { get; set; }

        /// <summary>
        /// .cstor
        /// </summary>
        public InputVarietyModule()
        {
            // The constructor subscribes to the static CropIdProperty.Changed, the static
            // VarietyViewInstance event and the lookup events. None of these handlers is detached
            // in the code shown.
            CropIdProperty.Changed += CropIdProperty_Changed;
            InputCrop.VarietyView.VarietyViewInstance.SetDefaultValues += VarietyViewInstance_SetDefaultValues;
            Manager.SaveExecuted += Manager_SaveExecuted;
            // The same handler name is bound to three lookups. Overload resolution picks the
            // crop-filter version here and the variety-filter version for the name and national id
            // lookups.
            LookupCropModule.LookupEvents[CropIdProperty].Initialize += InputVarietyModule_Initialize;
            LookupVarietyReferentialModule.LookupEvents[InputCrop.VarietyView.NameProperty].Initialize += InputVarietyModule_Initialize;
            LookupVarietyModule.LookupEvents[InputCrop.VarietyView.NationalIdProperty].Initialize += InputVarietyModule_Initialize;

            //On initialise la valeur par défaut de la propriété de lecture seule sur le Variety à ReadOnly
            VarietyReadOnlyRightType = RightType.ReadOnly;

            // Both notifiers use the name InputVarietyModule_Notified. The variety overload blocks
            // creation from the variety footer, and the crop overload reacts after a crop has been
            // created.
            InstanceFor<UINotifier<VarietyFooterNotifierEventArgs>>(ListFooterNotifierDescriptions.VarietyFooterNotifierDescription).Notified += InputVarietyModule_Notified;
            InstanceFor<UINotifier<CropFooterNotifierEventArgs>>(ListFooterNotifierDescriptions.CropFooterNotifierDescription).Notified += InputVarietyModule_Notified;
        }

        #region InputVarietyModule_Notified

        /// <summary>
        /// InputVarietyModule_Notified
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void InputVarietyModule_Notified(object sender, FooterNotifierEventArgs e)
        {
            if (e != null)
            {
                switch (e.NotifierLevel)
                {
                    case FooterNotifierLevel.AfterCreation:

                        //On recharge la culture et l'espece botanique, et les varietes
                        InstanceFor<LookupCropDataProvider>(LookupCropDataProvider.Description).InvalidateAllQueries();
                        // Both the crop and the variety queries are invalidated, so later searches
                        // query again instead of reusing results from before the creation.
                        InstanceFor<LookupVarietyDataProvider>(LookupVarietyDataProvider.Description).InvalidateAllQueries();


                        //On recharge les données de la culture sélectionnée
                        {
                            BusinessResult businessResult;
                            HashSet<Guid> ids = new HashSet<Guid>();
                            ids.Add(e.AddedEntityId);
                            // Only the newly created crop is loaded, at parent level with minimal
                            // info. This happens before CropId is set, so the change handler's
                            // GetEntity read can find the crop's botanical species.
                            InstanceFor<LookupCropDataProvider>(LookupCropDataProvider.Description).GetEntities(new LookupCropFilter { IdsToLoad = ids, LoadingLevel = LoadingLevel.Parent, DataKinds = Common.DataKinds.BaseData, CropInfoLevels = LookupCropInfoLevels.Minimal }, out businessResult);

                            if (CurrentItem != null)
                            {
                                // Setting CropId raises CropIdProperty_Changed, which fills the
                                // species and unlocks the variety fields. It is skipped when no
                                // item is being edited.
                                CropId = e.AddedEntityId;
                            }

                            // Violations from the reload are raised only after CropId has been
                            // set, so a failed reload still leaves the new crop selected.
                            CheckBusinessResult(businessResult);
                        }

                        break;
                }
            }
            
        }


        /// <summary>
        /// InputVarietyModule_Notified
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void InputVarietyModule_Notified(object sender, VarietyFooterNotifierEventArgs e)
        {
            if(e != null)
            {
                switch(e.NotifierLevel)
                {
                    case FooterNotifierLevel.BeforeCreation:

                        //Lors de l'ajout d'une variété, on la lie d'office donc on ne peut pas créer
                        e.CanExecute = false;
                        break;
                }
            }
        }
        
        #endregion //InputVarietyModule_Notified


        #region Initialize

        /// <summary>
        /// Initialisation des délégués pour la recherche
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InputVarietyModule_Initialize(object sender,
                                                   InitializeLookupModuleEventArgs<LookupVarietyFilter> e)
        {

            //Espèce botanique du Crop
            e.Params.DataKinds = DataKinds.Record;
            // Without a crop, or when the crop is not found, BotanicalSpeciesId keeps the filter's
            // default, so the variety search is not narrowed to a species.
            if (CropId.HasValue == true)
            {
                LookupCrop cropLoaded = this.InstanceFor<LookupCropDataProvider>(LookupCropDataProvider.Description)
                            .GetEntity((Guid)CropId.Value);

                if (cropLoaded != null)
                    e.Params.BotanicalSpeciesId = cropLoaded.BotanicalSpeciesId;
            }
            // The species override right is always reset to None, whether or not a crop is chosen.
            e.Params.BotanicalSpeciesOverrideRightType = RightType.None;

            // Typed criteria search one degree deep by text. Otherwise only the drop-down button
            // sets a loading level and a preselection, and other triggers keep the filter
            // defaults.
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.OneDegree;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else
            {
                if (e.CurrentTrigger == InitializeTrigger.DropDownButton)
                {
                    e.Params.LoadingLevel = LoadingLevel.Establishing;
                    // When there is no national id, Guid.Empty is used as the selected key, so
                    // SelectedKeys always holds exactly one entry.
                    if (base.CurrentItem.NationalId.HasValue == true)
                        e.Params.SelectedKeys = new HashSet<Guid>() { base.CurrentItem.NationalId.Value };
                    else
                        e.Params.SelectedKeys = new HashSet<Guid>() { Guid.Empty };
                }
            }
        }

        /// <summary>
        /// Initialisation des délégués pour la recherche
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InputVarietyModule_Initialize(object sender,
                                                   InitializeLookupModuleEventArgs<LookupCropFilter> e)
        {
            // CROP uniquement référentiel
            e.Params.DataKinds = DataKinds.BaseData;
            e.Params.CropInfoLevels = LookupCropInfoLevels.Minimal;

            // The crop lookup is limited to base data at minimal info level, whatever the trigger.
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.OneDegree;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else
            {
                if (e.CurrentTrigger == InitializeTrigger.DropDownButton)
                {
                    e.Params.LoadingLevel = LoadingLevel.Establishing;

                    // With no crop chosen the drop-down opens with nothing preselected.
                    if (CropId.HasValue)
                    {
                        e.Params.SelectedKeys = new HashSet<Guid>() { CropId.Value };
                    }
                }
            }
        }
        
        #endregion //Initialize


        /// <summary>
        /// Méthode appelée lors du changement de CropId
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CropIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<ItemOfEntity<Variety>, InputVarietyModule, Guid?> e)
        {
            //S'il y a un Id dans le Crop
            if (e.CurrentValue.HasValue == true && e.CurrentValue != Guid.Empty)
            {
                //On gère les Rights
                VarietyReadOnlyRightType = RightType.Edition;

                //Lecture de la culture choisie
                LookupCrop selectedCrop = this.InstanceFor<LookupCropDataProvider>(LookupCropDataProvider.Description).GetEntity(e.CurrentValue.Value);

                //Lecture de la culture précédemment choisie s'il y avait des choses
                LookupCrop oldCrop = null;
                // OldValue is null on the first selection, so oldCrop stays null and no reset can
                // happen then.
                if (e.OldValue != null)
                    oldCrop = this.InstanceFor<LookupCropDataProvider>(LookupCropDataProvider.Description).GetEntity(e.OldValue.Value);

                if (selectedCrop != null)
                {
                    //S'il y avait quelquechose dans oldCrop, on vérifie que l'on a pas changé l'espece botanique de la culture. Si c'est le cas, 
                    //on remet à zéro les infos de la variété
                    if (oldCrop != null && selectedCrop.BotanicalSpeciesId != oldCrop.BotanicalSpeciesId && CurrentItem != null)
                    {
                        // Name, code and national id were chosen under the previous species, so
                        // they are cleared when the species changes. Switching to another crop of
                        // the same species keeps them.
                        CurrentItem.Name = string.Empty;
                        CurrentItem.Code = string.Empty;
                        CurrentItem.NationalId = Guid.Empty;
                    }

                    // The species always follows the selected crop, even when the old and new
                    // crops share it.
                    CurrentItem.BotanicalSpeciesId = selectedCrop.BotanicalSpeciesId;
                    BotanicalSpeciesName = selectedCrop.BotanicalSpeciesName;
                }
            }

            //Sinon
            else
            {
                //On vide la variété
                CurrentItem.Name = string.Empty;
                // This branch is reached both for a null CropId and for Guid.Empty, so both clear
                // the variety and set it back to ReadOnly.
                CurrentItem.Code = string.Empty;
                CurrentItem.NationalId = Guid.Empty;

                BotanicalSpeciesName = String.Empty;

                //On gère les Rights
                VarietyReadOnlyRightType = RightType.ReadOnly;
            }
        }


        #region Manager_SaveExecuted
        /// <summary>
        /// Méthode exécutée lors de l'évènement SaveExecuted du Manager.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
        {
            BusinessResult result = null;

            // AddSeed decides whether the variety is also added to the crop. CropId.Value throws
            // InvalidOperationException if no crop has been chosen.
            ServiceProviderHelper<IInputCropService>.Instance.AddVariety(CurrentItem.Entity, AddSeed, CropId.Value, null, out result);
            // When violations are found the save is reported as failed through e.Success.
            if (result.HasViolations() == true)
            {
                ThrowBusinessResult(result);
                e.Success = false;
            }
        }

        #endregion //Manager_SaveExecuted


        #region VarietyViewInstance_SetDefaultValues
        /// <summary>
        /// Méthode appelée lors de l'évènement VarietyViewInstance_SetDefaultValues.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VarietyViewInstance_SetDefaultValues(object sender,
                                                            EntityInstancePropertySetDefaultValuesEventArgs<Variety, InputCrop.VarietyView> e)
        {
            BusinessResult businessResult = new BusinessResult();

            // 0 is passed as the species when there is no crop or the crop is not found, and the
            // default values are then built for species 0.
            int botanicalSpeciesId = 0;
            if (CropId != null)
            {
                LookupCrop lookupCrop = this.InstanceFor<LookupCropDataProvider>(LookupCropDataProvider.Description).GetEntity((Guid)CropId);
                if (lookupCrop != null)
                {
                    botanicalSpeciesId = lookupCrop.BotanicalSpeciesId;
                }
            }


            // Données de base de la variété
            new CropRule().InitializeVarietyDefaultValues(e.NewEntity,
            botanicalSpeciesId, businessResult);

            // Violations from the default values are raised through ThrowBusinessResult and are
            // not returned to the caller.
            if (businessResult.HasViolations() == true)
                ThrowBusinessResult(businessResult);
        }
        #endregion //VarietyViewInstance_SetDefaultValues


        /// <summary>
        /// Charge les données depuis le provider
        /// </summary>
        public void LoadData()
        {
            // Identifiant de culture
            LookupCropDataProvider lookupCropDataProvider = this.InstanceFor<LookupCropDataProvider>(LookupCropDataProvider.Description);
            // CropId must have a value before LoadData is called. CropId.Value throws
            // InvalidOperationException otherwise.
            var cropQueryParams = new LookupCropFilter
            {
                CropInfoLevels = LookupCropInfoLevels.Minimal,
                DataKinds = Common.DataKinds.BaseData,
                IdsToLoad = new HashSet<Guid> { CropId.Value },
                LoadingLevel = LoadingLevel.Parent
            };
            BusinessResult<IEnumerable<LookupCrop>> cropResult = lookupCropDataProvider.GetEntities(cropQueryParams);
            // The species name is updated only when exactly one crop comes back. With zero or
            // several results the previous name stays as it was.
            if (cropResult?.Value != null && cropResult.Value.Count() == 1)
            {
                BotanicalSpeciesName = cropResult.Value.First().BotanicalSpeciesName;
            }
        }
    }
}
