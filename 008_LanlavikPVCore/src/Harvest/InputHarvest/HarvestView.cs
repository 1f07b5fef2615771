using System;
using Lanlavik.Data;
using Lanlavik.PV.Common.Harvest;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Harvest.InputHarvest
{
    public class HarvestView : EntityViewBase<Common.Harvest.Harvest>
    {
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<Common.Harvest.Harvest, HarvestView> HarvestViewInstance = new EntityInstanceProperty<Common.Harvest.Harvest, HarvestView>();

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.Harvest.Harvest, HarvestView, Guid> IdProperty = new EntityValueProperty<Common.Harvest.Harvest, HarvestView, Guid>("Id");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<Common.Harvest.Harvest, HarvestView, Common.Harvest.HarvestDescription, HarvestDescriptionView> HarvestDescriptionProperty = new EntityReferenceProperty<Common.Harvest.Harvest, HarvestView, Common.Harvest.HarvestDescription, HarvestDescriptionView>("HarvestDescription");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<Common.Harvest.Harvest, HarvestView, HarvestCuadernoInfo, HarvestCuadernoInfoView> CuadernoInfoProperty = new EntityReferenceProperty<Common.Harvest.Harvest, HarvestView, HarvestCuadernoInfo, HarvestCuadernoInfoView>("CuadernoInfo");

        private RightType _botanicalSpeciesOverrideRightType = RightType.ReadWrite;

        /// <summary>
        /// Création : 25/08/2016
        /// Description : Calcul le property IsCustom. Quand IsCustom vaut 0 alors la Récolte n'est pas personnalisée.
        /// </summary>
        public RightType IsCustom
        {
            get
            {
                if (HarvestDescription == null || HarvestDescription.IsCustom == 0)
                {
                    return RightType.ReadOnly;
                }
                return RightType.ReadWrite;
            }
        }

        /// <summary>
        /// Création: le 17/08/2016
        /// Description : Droit sur la nature des récoiltes
        /// </summary>
        public RightType BotanicalSpeciesOverrideRightType
        {
            get
            {
                if (IsCustom >= _botanicalSpeciesOverrideRightType)
                {
                    return _botanicalSpeciesOverrideRightType;
                }
                return IsCustom;
            }
            set
            {
                _botanicalSpeciesOverrideRightType = value;
            }
        }

        /// <summary>
        /// Création : 04/09/2016
        /// Description: Sur les informations de réferentiel végétal le bouton sélection est grisé dès lors que la récolte est dans le référentiel agricole 
        /// 
        /// </summary>
        [DependOn("HarvestDescription.BotanicalSpeciesId")]
        public RightType VegetalProductRightType
        {
            get
            {
                if (HarvestDescription != null)
                {
                    if (HarvestDescription.BotanicalSpeciesId.HasValue)
                    {
                        if (HarvestDescription.BotanicalSpeciesId.Value > 0)
                        {
                            return RightType.ReadWrite;
                        }
                    }
                }
                return RightType.ReadOnly;
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid Id
        {
            get { return GetValue<Guid>(IdProperty); }
            set { SetValue<Guid>(IdProperty, value); }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public HarvestDescriptionView HarvestDescription
        {
            get { return GetValue<HarvestDescriptionView>(HarvestDescriptionProperty); }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public HarvestCuadernoInfoView CuadernoInfo
        {
            get { return GetValue<HarvestCuadernoInfoView>(CuadernoInfoProperty); }
        }

        /// <summary>
        /// Règles du formulaire
        /// </summary>
        static HarvestView()
        {
            HarvestViewInstance.Validating += HarvestViewInstance_Validating;
        }
        /// <summary>
        /// Création : 20/07/2016
        /// Description : Appel des règles du formulaire
        /// </summary>
        private static void HarvestViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<Common.Harvest.Harvest, HarvestView> e)
        {
            var bgr = new BusinessResult();
            new HarvestRule().CheckRequiredFields(e.EntityView.UpdatingEntity, bgr);
            if (bgr.HasViolations())
            {
                e.BusinessResult.Merge(bgr);
                return;
            }

        }
    }
}
