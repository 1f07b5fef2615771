using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Core.List.Unit.InputUnit;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Data;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.List.Unit
{
    /// <summary>
    /// UI Module de gestion des unités de saisie
    /// </summary>
    public class InputUnitModule : PVModule<Lanlavik.PV.Common.List.Unit.Unit, Lanlavik.PV.Core.List.Unit.InputUnit.UnitView>
	{
        public UnitKinds DisplayableUnitKinds
        {
            get;
            set;
        }

        /// <summary>
        /// Element du Type record permet de savoir si la propriété est en lecture seule
        /// </summary>
        public Boolean IsPlotUsedIsReadOnly
        {
            get;
            set;
        }

		#region Constructor & Initialization

		/// <summary>
		/// Initializes a new instance of the <see cref="InputUnitModule"/> class.
		/// </summary>
		public InputUnitModule()
			: base(UIListModuleOptions.ItemSaveMode, UIModuleBaseOptions.ValidationScopeStable)
		{
			#region Abonnement aux évènements du module
			// Abonnement aux évènements du module
			Manager.SaveExecuted += Manager_SaveExecuted;
			Manager.PreviewCommandCanExecute += Manager_PreviewCommandCanExecute;
			#endregion

			#region Abonnement aux évènements du ListContainer CurrentItems
			// Abonnement pour gérer le MessageDeleteRequest(automatiquement appelé pour chaque itération d'une suppression multi lignes)
			CurrentItemsProperty.DeleteRequestMessage += CurrentItemsProperty_DeleteRequestMessage;
			// Abonnement à l'évènement avant que l'élément courant ne soit changé
            CurrentItemsProperty.CurrentItemChange += CurrentItemsProperty_CurrentItemChange;
			#endregion


            #region Abonnement aux évènements de la propriété UnitKind

            // Abonnement du précédent de la propriété UnitKind
            UnitView.UnitKindProperty.Changing += new EventHandler<UpdatablePropertyChangingEventArgs<Lanlavik.PV.Common.List.Unit.Unit, UnitView, UnitKinds>>(UnitKindProperty_Changing);

            // Abonnement du précédent de la propriété Conversion
            UnitView.ConversionProperty.Changing += new EventHandler<UpdatablePropertyChangingEventArgs<Lanlavik.PV.Common.List.Unit.Unit, UnitView, decimal>>(ConversionProperty_Changing);
            #endregion


			#region Abonnement aux évènements de l'instance UnitView
			// Abonnement pour renseigner les valeurs par défaut
			UnitView.UnitViewInstance.SetDefaultValues += UnitViewInstance_SetDefaultValues;
			#endregion

            #region Abonnement aux évènements du lookup UnitKind
            // Abonnement pour initialiser le lookup des Types d'unités
            // pour la consulation des Types ne s'affichant pas dans l'interface de travail.
            LookupUnitKindModule.LookupEvents[UnitView.UnitKindProperty].Initialize +=new EventHandler<InitializeLookupModuleEventArgs<Common.List.Unit.LookupUnitKindFilter>>(InputUnitModule_Initialize);
            #endregion
        }

		/// <summary>
		/// Handles the SetDefaultValues event of the UnitViewInstance control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="Lanlavik.Windows.Data.PropertyDescription.EntityInstancePropertySetDefaultValuesEventArgs&lt;Lanlavik.PV.Common.List.Unit.Unit, Lanlavik.PV.Core.List.Unit.InputUnit.UnitView&gt;"/> instance containing the event data.</param>
		void UnitViewInstance_SetDefaultValues(object sender, Lanlavik.Windows.Data.PropertyDescription.EntityInstancePropertySetDefaultValuesEventArgs<Lanlavik.PV.Common.List.Unit.Unit, UnitView> e)
		{
			new UnitRule().InitializeDefaultValues(e.NewEntity, DisplayableUnitKinds);
		}

        /// <summary>
        /// Initialize lookup data editor(Unit)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void InputUnitModule_Initialize(object sender, InitializeLookupModuleEventArgs<Common.List.Unit.LookupUnitKindFilter> e)
        {
            // Zero means no restriction was set, so the lookup keeps its own default kinds.
            if (this.DisplayableUnitKinds != 0) {
                e.Params.DisplayableUnitKinds = DisplayableUnitKinds;
            }
        }

        /// <summary>
        /// Mémorise la valeur courante de Conversion
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ConversionProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<Common.List.Unit.Unit, UnitView, decimal> e) {
            // Only the first change is captured, so the value kept is the one from before editing,
            // even after several edits of the same item.
            if (this._oldConversion == -1) {
                this._oldConversion = e.CurrentValue;
            }
        }

        /// <summary>
        /// Mémorise la valeur courante du Kind d'une unité
        /// Et empêche la modification de IsPlotUsed
        /// 
        /// Met le bool IsPlotUsed à True  SI le type unité passe de Zero à Plot
        /// Et met les autres boolean fields à False
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void UnitKindProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<Common.List.Unit.Unit, UnitView, UnitKinds> e)
        {
            // Modifie l'utilisation dans les validations terrain
            //
            if (((int)e.CurrentValue <= 0 && e.ProposedValue == UnitKinds.PlotSurface)) {
                // Moving from no kind to plot surface makes the unit plot-only: the other usage
                // flags are cleared.
                e.EntityView.IsPlotUsed = 1;
                e.EntityView.IsHarvestUsed = 0;
                e.EntityView.IsSupplyUsed = 0;
                e.EntityView.IsEquipmentUsed = 0;
            }

            // Modification de l'utilisation dans la parcelle
            //
            if (e.ProposedValue != Common.List.Unit.UnitKinds.PlotSurface) {
                // Plot usage is only allowed for plot surface units, so any other proposed kind
                // clears it even if it was set just above.
                e.EntityView.IsPlotUsed = 0;
            }
            // stockage de l'ancienne valeur
            if (this._oldUnitKind == UnitKinds.Undefine) this._oldUnitKind = e.CurrentValue; 
        }

        #endregion

        #region Gestion des Evenements

        /// <summary>
        /// Evenement sur la préparation d'une ou plusieurs opérations de sauvegarde (Insertion, Modification)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <remarks>
        /// Exécution du code métier pour la sauvegarde:
        /// - Vérif code, seq, ...
        /// - Intégration dans la collection de données ex: VLSupplyLines
        /// - Appel des services métier
        /// - Récupération des violations
        /// </remarks>
        void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
        {
            BusinessResult businessResult;
            BusinessResult deleteResult = new BusinessResult();
            if (this.DeletedEntities != null && this.DeletedEntities.Count > 0)
            {
                UnitDeleteManager deleteManager = new UnitDeleteManager(this);
                deleteManager.TryDeleteEntities(out deleteResult);
            }
            if (this.CurrentItems.CurrentItem != null && this.CurrentItems.CurrentItem.IsAdded) {
                ServiceProviderHelper<IInputUnitService>.Instance.AddUnit(this.CurrentItems.CurrentItem.Entity, out businessResult);
            }
            else if (this.CurrentItems.CurrentItem != null && this.CurrentItems.CurrentItem.IsModified) {

                // Must be computed before the update so the service knows which original values to
                // restore if the unit is in use.
                InputUnitInfoLevels infoLevel = this.CalculateInputUnitInfoLevel();

                ServiceProviderHelper<IInputUnitService>.Instance.UpdateUnit(this.CurrentItems.CurrentItem.Entity, infoLevel, out businessResult);

                if (infoLevel.HasFlag(InputUnitInfoLevels.VerifyUnitUsed) || infoLevel.HasFlag(InputUnitInfoLevels.UseSameConversionFactorAsConsistentUnit)) {
                    // In this case the service returns the usage error as the first entity
                    // reference; it is removed and replaced by a violation on UnitKind or
                    // Conversion of the current entity, so the message appears on the edited
                    // field.
                    var usingErrorKeyInfo = businessResult.EntitiesRef.FirstOrDefault();
                    if (usingErrorKeyInfo != null )
                    {
                        businessResult.EntitiesRef.Remove(usingErrorKeyInfo);
                        // When both flags are set only the UnitKind message is added.
                        if (infoLevel.HasFlag(InputUnitInfoLevels.VerifyUnitUsed))
                        {
                            businessResult.EntitiesRef[this.CurrentItems.CurrentItem.Entity]
                                .PropertiesRef["UnitKind"].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError, BusinessViolationLevel.Error, "Core.List.Unit.Message.UnitsUsedCantUpdateUnitKind");
                        }
                        else if (infoLevel.HasFlag(InputUnitInfoLevels.UseSameConversionFactorAsConsistentUnit))
                        {
                            businessResult.EntitiesRef[this.CurrentItems.CurrentItem.Entity]
                                .PropertiesRef["Conversion"].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError, BusinessViolationLevel.Error, "Core.List.Unit.Message.UnitsUsedCantUpdateConversion");
                        }
                    }
                }
            }
            else businessResult = new BusinessResult();
            businessResult.Merge(deleteResult);
          
            // The unit lookups are refreshed after every save, including failed ones, and their
            // load errors count as save violations.
            businessResult.Merge(RefreshUnits());
            if (businessResult.HasViolations())
            {
                if (this.CurrentItems.CurrentItem != null)
                    this.CurrentItems.CurrentItem.ThrowBusinessResult(businessResult);
                else
                    this.ThrowBusinessResult(businessResult);
            }
            // The save only succeeds when neither the service nor the refresh reported a
            // violation.
            e.Success = !businessResult.HasViolations();
        }  

        void Manager_PreviewCommandCanExecute(object sender, PreviewCommandEventArgs e)
		{
			bool authorizedRow = false;
			// Deletion is allowed when at least one selected row is not read-only; if every
			// selected row is read-only, or nothing is selected, the command is disabled.
			if (e.Command.Equals(UIModuleManager.DeleteCommand))
			{
				foreach (UnitView unitView in CurrentItems.SelectedItems)
				{
					if (!unitView.BellaTroReadOnlyRowValue)
					{
						authorizedRow = true;
						break;
					}
				}
				if (!authorizedRow)
				{
					e.CanExecute = false;
				}
			}
		}
		
		#endregion

		#region Methods


        /// <summary>
        /// Rafraichit les unités modifiées dans le Memory des Units
        /// </summary>
        /// <returns></returns>
        BusinessResult RefreshUnits()
        {
            // The shared provider is cleared first so that GetEntities reloads from the service
            // instead of returning cached units.
            InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).Clear();
            LookupUnitDataProvider provider = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription);
			LookupUnitFilter filter = new LookupUnitFilter(){UnitUsageKinds = UnitUsageKinds.Default, UnitVisibility = UnitVisibilityKind.VisibleOnConsultationAndDataEntry, UnitKinds = UnitKinds.Undefine};
            filter.LoadingLevel = LoadingLevel.EditAll;
            BusinessResult businessResult;
            provider.GetEntities(filter, out businessResult);

            // Sans le RaisePropertiesChanged, lors de la mise à jour des unités les valeurs affichées ne sont pas à jour (Kind, Conversion, Ref, ..)
            foreach (var unitView in CurrentItems)
            {
                // Rows display values taken from the shared unit lookup, so they must be notified
                // after it reloads or they keep showing stale kind, conversion or reference
                // values.
                UnitView.UnitViewInstance.RaisePropertiesChanged(unitView);
            }
            return businessResult;
        }

		#endregion

		#region ListContainer event
		/// <summary>
		/// Réinitialiser les variables lors du changement de l'élément Courant
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="Lanlavik.Windows.Data.PropertyDescription.CurrentItemChangeEventArgs&lt;Lanlavik.PV.Core.List.Unit.InputUnit.UnitView&gt;"/> instance containing the event data.</param>
		void CurrentItemsProperty_CurrentItemChange(object sender, CurrentItemChangeEventArgs<UnitView> e)
		{
			// Without this reset, the original values of the previous item would be compared
			// against the new current item and raise false usage checks.
			this._oldUnitKind = UnitKinds.Undefine;
			this._oldConversion = -1;
		}

		/// <summary>
		/// Personnalisation du message de suppression(CurrentItems.OnDeleteRequestMessage)
		/// </summary>
		void CurrentItemsProperty_DeleteRequestMessage(Object sender, DeleteRequestMessageEventArgs<UnitView> e)
		{
			UnitDeleteManager deleteManager = new UnitDeleteManager(this);
			// Runs once per row in a multi-row delete, so the message is built for each item.
			e.Message = deleteManager.GetDeleteRequestMessage(false);
		}
		#endregion

		#region Data load
		/// <summary>
		/// Loads the data.
		/// </summary>
		public void LoadData()
		{
			BusinessResult businessResult;
            UnitCollection unitCollection = ServiceProviderHelper<IInputUnitService>.Instance.LoadUnits(UnitsInfoLevels.Identification, Lanlavik.PV.Common.PVContextManager.DefaultFilterSettings, out businessResult);

			// Le lookup sera utile dans le composant d'édition permettant la saisie des unités de type Surface Personnalisée.
            // Un lookup contenu dans un autre lookup chacun avec son propre filtre(param) -> condition pour que le composant d'édition fonctionne.
			BusinessResult businessResultLookup;
            // The kind lookup is loaded with no filter so that kinds hidden from the working
            // screen can still be shown; it sits inside another lookup in the edit component, each
            // with its own filter.
            InstanceFor<LookupUnitKindDataProvider>(LookupUnitKindDataProvider.ApplicationDescription).GetEntities(new LookupUnitKindFilter(), out businessResultLookup);
			businessResult.Merge(businessResultLookup);
            // Rows are only loaded when both the units and the kind lookup came back without
            // blocking errors.
            if (CheckBusinessResult(businessResult) && unitCollection != null)
            {
                CurrentEntities.LoadFrom(unitCollection);
                // Moving to the first row sets a current item, which the save and rights code
                // read.
                CurrentItems.MoveCurrentToFirst();
            }
		}
		#endregion

        #region Récupération de l'info Level

        /// <summary>
        /// Calcule l'infolevel pour mettre à jour les lignes sélectionnées.
        /// </summary>
        /// <returns></returns>
        /// <remarks>
        /// L'infolevel sera passé au service de mise à jour des lignes.
        /// On réaffectera à chaque ligne la valeur de l'info level correspondante.
        /// Par exemple , lorsqu'on a modifié le type d'unité et que le BSA est utilisé : on va donc réaffecter le type d'unité initial aux lignes sélectionnées.
        /// </remarks>
        public InputUnitInfoLevels CalculateInputUnitInfoLevel()
        {
            // on reset le tout à chaque appel de la méthode
            //
            InputUnitInfoLevels unitInfoLevel = InputUnitInfoLevels.None;

            // Undefine means no kind change was seen for the current item since it became current,
            // so no usage check is requested.
            if (_oldUnitKind != UnitKinds.Undefine)
            {
                if (CurrentItems.CurrentItem.UnitKind != _oldUnitKind) {
                    // Flags combine: changing both kind and conversion in one edit sends both
                    // checks to the update service.
                    unitInfoLevel = unitInfoLevel | InputUnitInfoLevels.VerifyUnitUsed;
                }
            }
            // le cas 0 pour la conversion est possible
            //
            if (_oldConversion >= 0)
            {
                // Zero is a valid conversion factor, so -1 marks "not captured" and only negative
                // values skip the comparison.
                if (CurrentItems.CurrentItem.Conversion != _oldConversion)
                {
                    unitInfoLevel = unitInfoLevel | InputUnitInfoLevels.UseSameConversionFactorAsConsistentUnit;
                }
            }

            return unitInfoLevel;
        }

        #endregion
        #region Privates
        private UnitKinds _oldUnitKind;
        private decimal _oldConversion = -1;
        #endregion
        #region RightGetters


        /// <summary>
        /// These dependencies make the right re-evaluate when the row, its surface flag or the
        /// read-only setting change.
        /// </summary>
        [DependOn("CurrentItems.CurrentPosition")]
        [DependOn("CurrentItems.CurrentItem.IsSurfaceUnitRowValue")]
        [DependOn("IsPlotUsedIsReadOnly")]
        public RightType IsPlotUsedRightType
        {
            get
            {
                // Read-only mode takes precedence over the per-row right.
                if (this.IsPlotUsedIsReadOnly)
                {
                    return RightType.ReadOnly;
                }
                else
                {
                    if (CurrentItems.CurrentItem == null)
                    {
                        // With no current item the field is locked and hidden rather than left
                        // editable.
                        return RightType.LockedAndHiden;
                    }
                    else
                    {
                        // Otherwise the right follows the row, which depends on whether the unit
                        // is a surface unit.
                        return CurrentItems.CurrentItem.IsSurfaceUnitRowValue;
                    }
                }
            }
        }
        #endregion
    }
}
