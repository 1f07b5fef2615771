using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Progiciel.Windows;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Harvest;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.UIEntityForm;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System;
using System.Windows.Controls;
using System.Windows.Media;

namespace Lanlavik.PV.Core.Harvest.InputHarvest
{
    public class HarvestDescriptionView : EntityViewBase<Lanlavik.PV.Common.Harvest.HarvestDescription>
    {
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<Lanlavik.PV.Common.Harvest.HarvestDescription, HarvestDescriptionView> HarvestDescriptionViewInstance = new EntityInstanceProperty<Lanlavik.PV.Common.Harvest.HarvestDescription, HarvestDescriptionView>();

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Harvest.HarvestDescription, HarvestDescriptionView, int?> BotanicalSpeciesIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Harvest.HarvestDescription, HarvestDescriptionView, int?>("BotanicalSpeciesId");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Harvest.HarvestDescription, HarvestDescriptionView, HarvestKinds> HarvestKindProperty = new EntityValueProperty<Lanlavik.PV.Common.Harvest.HarvestDescription, HarvestDescriptionView, HarvestKinds>("HarvestKind");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Harvest.HarvestDescription, HarvestDescriptionView, Guid> ImageIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Harvest.HarvestDescription, HarvestDescriptionView, Guid>("ImageId");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Harvest.HarvestDescription, HarvestDescriptionView, short?> IsCustomProperty = new EntityValueProperty<Lanlavik.PV.Common.Harvest.HarvestDescription, HarvestDescriptionView, short?>("IsCustom");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Harvest.HarvestDescription, HarvestDescriptionView, short?> IsVisibleProperty = new EntityValueProperty<Lanlavik.PV.Common.Harvest.HarvestDescription, HarvestDescriptionView, short?>("IsVisible");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Harvest.HarvestDescription, HarvestDescriptionView, string> NameProperty = new EntityValueProperty<Lanlavik.PV.Common.Harvest.HarvestDescription, HarvestDescriptionView, string>("Name");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Harvest.HarvestDescription, HarvestDescriptionView, Guid> UnitIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Harvest.HarvestDescription, HarvestDescriptionView, Guid>("UnitId");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Harvest.HarvestDescription, HarvestDescriptionView, HarvestOriginKind> HarvestOriginKindProperty = new EntityValueProperty<Lanlavik.PV.Common.Harvest.HarvestDescription, HarvestDescriptionView, HarvestOriginKind>("HarvestOriginKind");

        private string _imageTitle;

        /// <summary>
        /// Création: le 17/08/2016
        /// Date de modification : 25/08/2016
        /// Description : Affiche l'identité de la récolte.
        /// </summary>
        public string HarvestOriginKindResourceId
        {
            get
            {
                switch (HarvestOriginKind)
                {
                    case HarvestOriginKind.Custom:
                        return "IconeInventaire";
                    case HarvestOriginKind.Crop:
                        return ApplicationResources.Instance.ConvertIdWithResourcesAlias("IconeHarvest.%Activity%");
                    case HarvestOriginKind.VarietalTypology:
                        return ApplicationResources.Instance.ConvertIdWithResourcesAlias("IconeSeed.%Activity%");
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Création: le 17/08/2016
        /// Date de modification : 25/08/2016
        /// Description : Affiche l'identité de la récolte.
        /// </summary>
        public ImageSource HarvestOriginKindImageSource
        {
            get
            {
                
                    if (!string.IsNullOrEmpty(HarvestOriginKindResourceId))
                {

                    return (ImageSource)((System.Windows.Application)Lanlavik.Progiciel.Windows.Application.Current).FindResource(HarvestOriginKindResourceId);
                }
                return null;
                

            }
        }

        /// <summary>
        /// Création: le 17/08/2016
        /// Date de modification : 25/08/2016
        /// Description : Affiche l'identité de la récolte.
        /// </summary>
        public string HarvestOriginKindLabel
        {
            get
            {
                switch (HarvestOriginKind)
                {
                    case HarvestOriginKind.Custom:
                        return ApplicationResources.Instance.GetString("Core.Harvest.InputHarvestForm.Custom");
                    case HarvestOriginKind.Crop:
                        return ApplicationResources.Instance.GetString("Core.Harvest.InputHarvestForm.Crop");
                    case HarvestOriginKind.VarietalTypology:
                        return ApplicationResources.Instance.GetString("Core.Harvest.InputHarvestForm.%Activity%Variety");
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Création : le 13/09/2016
        /// Description : Charger 
        /// </summary>
        [DependOn("ImageId")]
        public object PathImageComputed
        {
            get
            {
                if (ImageId != System.Guid.Empty)
                {
                    return ((IObjectProvider)Module).InstanceFor<ImageDataProvider>(ImageDataProvider.ContextDescription).KeyToImage(ImageId).IdResource;
                }
                return null;
            }
        }

        /// <summary>
        /// Création : le 25/08/2016
        /// Description : Titre de l'image, nom de la récolte suivi du symbole de son unité
        /// </summary>
        [DependOn("Name")]
        public string ImageTitle
        {
            get
            {
                _imageTitle = Name; //Le nom de la récolte

                if (UnitId != Guid.Empty)
                {
                    LookupUnit lu = ((IObjectProvider)Module).InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(UnitId);
                    if (lu != null)
                    {
                        _imageTitle = _imageTitle + " (" + lu.Symbol + ") ";
                    }
                }
                return _imageTitle;
            }
            set
            {
                _imageTitle = value;
            }
        }

        /// <summary>
        /// Création: le 04/10/2016
        /// Date de modification : 04/10/2016
        /// Description : Donne les droits sur les unités de récolte
        /// </summary>
        [DependOn("BotanicalSpeciesId")]
        public RightType HarvestUnitOverrideRightType
        {
            get
            {
                if (BotanicalSpeciesId == 0)
                {
                    return RightType.ReadOnly;
                }
                return RightType.ReadWrite;
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? BotanicalSpeciesId
        {
            get { return GetValue<int?>(BotanicalSpeciesIdProperty); }
            set { SetValue<int?>(BotanicalSpeciesIdProperty, value); }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public HarvestKinds HarvestKind
        {
            get { return GetValue<HarvestKinds>(HarvestKindProperty); }
            set { SetValue<HarvestKinds>(HarvestKindProperty, value); }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid ImageId
        {
            get { return GetValue<Guid>(ImageIdProperty); }
            set { SetValue<Guid>(ImageIdProperty, value); }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public short? IsCustom
        {
            get { return GetValue<short?>(IsCustomProperty); }
            set { SetValue<short?>(IsCustomProperty, value); }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public short? IsVisible
        {
            get { return GetValue<short?>(IsVisibleProperty); }
            set { SetValue<short?>(IsVisibleProperty, value); }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Name
        {
            get { return GetValue<string>(NameProperty); }
            set { SetValue<string>(NameProperty, value); }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid UnitId
        {
            get { return GetValue<Guid>(UnitIdProperty); }
            set { SetValue<Guid>(UnitIdProperty, value); }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public HarvestOriginKind HarvestOriginKind
        {
            get { return GetValue<HarvestOriginKind>(HarvestOriginKindProperty); }
            set { SetValue<HarvestOriginKind>(HarvestOriginKindProperty, value); }
        }
    }
}
