/*
 * Drives the fertilizing validation dialog: it resolves the farm from the filter, lists the
 * company labors matching that farm's group and company, and seeds a new validation entity. The
 * labor is prefilled only when exactly one exists. CompanyLaborCount is set as a side effect of
 * GetCompanyLabors, and it decides both that prefill and the right level the form reads before
 * opening the labor lookup. The lookup's own initializer builds a similar filter but takes the
 * company from the current user's labor record rather than from the farm. ValidateOADValidation
 * only checks that a labor is chosen; saving goes through SaveOADValidation and the service.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Third.CompanyLabor;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Fertilizing.OADValidating.InputOADValidating;
using Lanlavik.PV.Core.Third.CompanyLabor;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;
using System.Linq;

namespace Lanlavik.PV.Core.Fertilizing.OADValidating
{
    public class InputOADValidatingModule : UIItemModule<Common.Fertilizing.OADValidating, OADValidatingView>
    {
        /// <summary>
        /// Resolved on first read and then cached for the module's lifetime.
        /// </summary>
        private LookupFarmDataProvider _lookupFarmDataProvider;
        public LookupFarmDataProvider LookupFarmDataProvider
        {
            get
            {
                if (_lookupFarmDataProvider == null)
                {
                    _lookupFarmDataProvider = InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description);
                }

                return _lookupFarmDataProvider;
            }
        }

        private LookupCompanyLaborDataProvider _lookupCompanyLaborDataProvider;
        public LookupCompanyLaborDataProvider LookupCompanyLaborDataProvider
        {
            get
            {
                if (_lookupCompanyLaborDataProvider == null)
                {
                    _lookupCompanyLaborDataProvider = InstanceFor<LookupCompanyLaborDataProvider>(LookupCompanyLaborDataProvider.ContextDescription);
                }
                return _lookupCompanyLaborDataProvider;
            }
        }

        /// <summary>
        /// Constructeur
        /// </summary>
        public InputOADValidatingModule() : base(UIModuleBaseOptions.ReadOnly)
        {
            // Hooks the initialization of the lookup bound to ThirdIdProperty, so each time that
            // lookup starts it receives the clauses set below.
            LookupCompanyLaborModule.LookupEvents[OADValidatingView.ThirdIdProperty].Initialize += InputOADValidatingModule_Initialize;
        }

        /// <summary>
        /// Nombre de Main d'oeuvre possible
        /// </summary>
        public int CompanyLaborCount { get; set; }

        /// <summary>
        /// Retourne le niveau de droit propre à la main d'oeuvre
        /// </summary>
        public RightType CompanyLaborOverrideRightType
        {
            get
            {
                // Example: one labor gives Block, so the form does not open the lookup; zero or
                // two labors give Ordinary.
                return CompanyLaborCount == 1 ? RightType.Block : RightType.Ordinary;
            }
        }

        /// <summary>
        /// Définit les clauses d'initialisation du lookup Main d'oeuvre
        /// </summary>
        private void InputOADValidatingModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupCompanyLaborFilter> e)
        {
            e.Params.LoadingLevel = LoadingLevel.FiftyOne;

            // The farm may be missing, as GetCompanyLabors also allows; the group filter is then
            // left unset.
            var farm = InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).GetEntity(OADValidatingFilter.FarmId);
            if (farm != null)
            {
                e.Params.FarmGroupIds = [farm.FarmGroupId];
            }
            // Unlike GetCompanyLabors, the company comes from the labor record of the current
            // user, not from the farm.
            var lookupCompanyLabor = this.LookupCompanyLaborDataProvider.GetEntity(PVContextManager.GetCurrentThirdUserId());
            e.Params.CompanyIds = [lookupCompanyLabor.CompanyId];
            e.Params.OrganizationIncluded = true;
            e.Params.UsersOnly = false;
            e.Params.DisplayOnlyVisibleInList = PVContextManager.DefaultFilterSettings.DisplayOnlyVisibleInList;
        }

        public OADValidatingFilter OADValidatingFilter { get; set; }

        /// <summary>
        /// Load des datas du module
        /// </summary>
        public void LoadData()
        {
            var lookupCompanyLabors = GetCompanyLabors();
            Guid thirdId = Guid.Empty;
            // Only a single match is prefilled; with none or several, thirdId stays empty and the
            // user must choose, which ValidateOADValidation then enforces.
            if (CompanyLaborCount == 1)
            {
                thirdId = lookupCompanyLabors.First().Id;
            }

            Common.Fertilizing.OADValidating oADValidating = OADValidatingRule.InitOADValidating(OADValidatingFilter, thirdId);
            this.CurrentEntity = oADValidating;
        }

        internal IEnumerable<LookupCompanyLabor> GetCompanyLabors()
        {
            // Both early exits reset the count, so a value left by an earlier call cannot make
            // LoadData prefill a labor.
            if (OADValidatingFilter == null)
            {
                CompanyLaborCount = 0;
                return [];
            }

            var lookupFarm = LookupFarmDataProvider.GetEntity(OADValidatingFilter.FarmId);
            if (lookupFarm == null)
            {
                CompanyLaborCount = 0;
                return [];
            }

            LookupCompanyLaborFilter f = new()
            {
                FarmGroupIds = [lookupFarm.FarmGroupId],
                CompanyIds = [lookupFarm.CompanyId],
                OrganizationIncluded = true,
                UsersOnly = false,
                LoadingLevel = LoadingLevel.FiftyOne,
                DisplayOnlyVisibleInList = PVContextManager.DefaultFilterSettings.DisplayOnlyVisibleInList
            };

            // Value may be null; the count then drops to zero and null is returned, which LoadData
            // tolerates because it reads First only when the count is one.
            var result = LookupCompanyLaborDataProvider.GetEntities(f).Value;
            if (result != null)
            {
                CompanyLaborCount = result.Count();
            }
            else
            {
                CompanyLaborCount = 0;
            }
            return result;
        }

        /// <summary>
        /// Permet d'enregistrer les modifications d'une ordonnance de validation d'épandage.
        /// </summary>
        public void SaveOADValidation()
        {
            // The current item's entity is sent as it stands, and the service's result is handed
            // to CheckBusinessResult.
            BusinessResult result = ServiceProviderHelper<IFertiService>.Instance.SaveOADValidating(CurrentItem.Entity);
            CheckBusinessResult(result);
        }

        /// <summary>
        ///  Vérifie les informations modifiées de l'ordonnance de validation
        /// </summary>
        public bool ValidateOADValidation()
        {
            var businessResult = new Data.BusinessResult();

            if (CurrentItem.ThirdId.IsNullOrEmpty())
            {
                // Recorded against the entity's ThirdId property at error level, with a resource
                // key for the message.
                businessResult.EntitiesRef[CurrentItem.Entity].PropertiesRef["ThirdId"].Violations.Add(BusinessErrorKinds.FieldRef.Required, BusinessViolationLevel.Error, "Core.Fertilizing.OADValidating.InputOADValidatingForm.CompanyLaborRequired");
            }

            // An empty result passes; the returned flag is what the form's Closing handler uses to
            // cancel the close.
            return CurrentItem.CheckBusinessResult(businessResult);
        }
    }
}
