using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.Seed;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.Crop.InputCrop;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.Rights;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Rights;
using System;
using System.CodeDom.Compiler;
using System.Globalization;
using System.Linq;
using SeedEntity = Lanlavik.PV.Common.Supply.Seed.Seed;

namespace Lanlavik.PV.Core.Supply.Seed.InputSeed
{
    public class SeedView : SupplyView<SeedEntity>
    {
        #region Attributs
        /// <summary>
        /// Droit de forçage du nombre de doses de semence
        /// </summary>
        private RightType _doseNumberOverrideRightType;

        /// <summary>
        /// Droit de forçage du nombre de doses de semence d'achat
        /// </summary>
        private RightType _purchaseDoseNumberRightType;
        private string _botanicalSpeciesLabel;
        private string _codeGNIS;
        private string _titleImage;
        #endregion

        #region Descripteurs de propriétés
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<SeedEntity, SeedView> SeedViewInstance;

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SeedEntity, SeedView, int?> DoseSeedNumberProperty;

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SeedEntity, SeedView, string> VarietyNameProperty;

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SeedEntity, SeedView, string> VarietyCodeProperty;

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SeedEntity, SeedView, Guid?> FarmGroupIdProperty;

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SeedEntity, SeedView, Guid> VarietyHarvestIdProperty;

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<SeedEntity, SeedView, BotanicalSpecies, BotanicalSpeciesView> BotanicalSpeciesProperty;

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SeedEntity, SeedView, SeedOrigins> SeedOriginProperty;

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SeedEntity, SeedView, int?> PurchaseDoseSeedNumberProperty;
        #endregion

        /// <summary>
        /// Méthode statique appelé lorsque la classe est appelée pour la première fois.
        /// </summary>
        static SeedView()
        {
            SeedViewInstance = new EntityInstanceProperty<SeedEntity, SeedView>();
            DoseSeedNumberProperty = new EntityValueProperty<SeedEntity, SeedView, int?>("DoseSeedNumber");
            VarietyNameProperty = new EntityValueProperty<SeedEntity, SeedView, string>("VarietyName");
            VarietyCodeProperty = new EntityValueProperty<SeedEntity, SeedView, string>("VarietyCode");
            FarmGroupIdProperty = new EntityValueProperty<SeedEntity, SeedView, Guid?>("FarmGroupId");
            VarietyHarvestIdProperty = new EntityValueProperty<SeedEntity, SeedView, Guid>("VarietyHarvestId");
            BotanicalSpeciesProperty = new EntityReferenceProperty<SeedEntity, SeedView, BotanicalSpecies, BotanicalSpeciesView>("BotanicalSpecies");
            SeedOriginProperty = new EntityValueProperty<SeedEntity, SeedView, SeedOrigins>("SeedOrigin");
            PurchaseDoseSeedNumberProperty = new EntityValueProperty<SeedEntity, SeedView, int?>("PurchaseDoseSeedNumber");

            ((UpdatablePropertyDescriptor<SupplyDescription, SupplyDescriptionView, string>)SupplyDescriptionView.TmpNameProperty).Changed +=
                new EventHandler<UpdatablePropertyChangedEventArgs<SupplyDescription, SupplyDescriptionView, string>>(TmpNameProperty_Changed);
        }

        /// <summary>
        /// Saisie du nom : un nom terminé par deux espaces est découpé sur le tiret
        /// et la variété correspondante est recherchée pour renseigner la semence.
        /// </summary>
        private static void TmpNameProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<SupplyDescription, SupplyDescriptionView, string> e)
        {
            if (e.CurrentValue.EndsWith("  "))
            {
                string[] parts = e.CurrentValue.Split('-');
                e.EntityView.Name = parts[0].Trim();

                if (parts.Length == 2)
                {
                    var seedView = e.EntityView.ParentView as SeedView;
                    if (seedView != null && seedView.VarietyHarvestId == Guid.Empty && !string.IsNullOrEmpty(e.EntityView.Name))
                    {
                        BusinessResult<LookupVariety> result = LookupVarietyCropModule.GetVarietyFromNameBotSpecies(
                            e.EntityView.Module.InstanceFor<LookupVarietyDataProvider>(LookupVarietyDataProvider.Description),
                            e.CurrentValue,
                            DataKinds.All);
                        e.EntityView.CheckBusinessResult(result);

                        if ((object)result != null && (object)result.Value != null)
                        {
                            LookupVariety variety = result.Value;
                            seedView.VarietyHarvestId = variety.Id;
                            seedView.VarietyName = variety.Name;
                            seedView.SupplyDescription.Code = variety.Code;
                            seedView.SupplyDescription.SupplyKindId = variety.BotanicalSpecies.SupplyKindId;
                        }
                    }
                }
            }
            else
            {
                e.EntityView.Name = e.CurrentValue;
            }
        }

        #region Properties

        /// <summary>
        /// Titre de la fiche.
        /// </summary>
        [DependOn("SupplyDescription.UnitId")]
        [DependOn("SupplyDescription.Name")]
        [DependOn("DoseSeedNumber")]
        public string TitleImage
        {
            get
            {
                _titleImage = SupplyDescription.Name;

                if (SupplyDescription.UnitId != Guid.Empty)
                {
                    var unitLibelle = Module.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(SupplyDescription.UnitId);

                    if (unitLibelle != null)
                    {
                        _titleImage = SupplyDescription.Name + "(" + unitLibelle.Symbol + ")";

                        if (unitLibelle.Code == EnumHelperPV.StringValueOf(UnitCodes.DoseNumber))
                        {
                            _titleImage = SupplyDescription.Name + "(" + unitLibelle.Symbol + " " + DoseSeedNumber +")";
                        }
                    }
                }

                return _titleImage;
            }
        }


        /// <summary>
        /// Gets DoseNumberOverrideRightType
        /// </summary>
        /// <remarks>Valeur par défaut : None</remarks>
        [DependOn("SupplyDescription.UnitId")]
        [DependOn("SupplyDescription.SupplyKindId")]
        public RightType DoseNumberOverrideRightType
        {
            get
            {
                _doseNumberOverrideRightType = RightType.None;
                if (IsDoseNumberVisible(SupplyDescription.UnitId))
                {
                    //Si le contexte de la parcelle/essai semence est null, on cherche les droits du forcage: Obtenir des propositions
                    if (FarmGroupId != null)
                    {
                        if (FunctionManager.Instance.GetFunction("43") != null)
                        {
                            _doseNumberOverrideRightType = FunctionManager.Instance.GetFunction("43").RightType;
                        }
                    }
                    else
                    {
                        if (FunctionManager.Instance.GetFunction("45") != null)
                        {
                            _doseNumberOverrideRightType = FunctionManager.Instance.GetFunction("45").RightType;
                        }
                    }
                }

                return _doseNumberOverrideRightType;
            }
        }

        /// <summary>
        /// Gets PurchaseDoseNumberRightType
        /// </summary>
        /// <remarks>Valeur par défaut : None</remarks>
        [DependOn("SupplyDescription.PurchaseUnitId")]
        [DependOn("SupplyDescription.SupplyKindId")]
        public RightType PurchaseDoseNumberRightType
        {
            get
            {
                _purchaseDoseNumberRightType = RightType.None;
                if (IsDoseNumberVisible(SupplyDescription.PurchaseUnitId))
                {
                    _purchaseDoseNumberRightType = RightType.Read;
                }
                return _purchaseDoseNumberRightType;
            }
        }

        /// <summary>
        /// Gets/sets Espece botanique
        /// </summary>
        [DependOn("VarietyHarvestId")]
        public string BotanicalSpeciesLabel
        {
            get
            {
                _botanicalSpeciesLabel = string.Empty;
                if (VarietyHarvestId == Guid.Empty)
                    return _botanicalSpeciesLabel;
                LookupVariety var = Module.InstanceFor<LookupVarietyDataProvider>(LookupVarietyDataProvider.Description).GetEntity(VarietyHarvestId);
                if (var != null)
                    _botanicalSpeciesLabel = var.BotanicalSpecies.Name;
                return _botanicalSpeciesLabel;
            }
            set { _botanicalSpeciesLabel = value; }
        }

        /// <summary>
        /// Gets/sets Code GNIS
        /// </summary>
        [DependOn("VarietyHarvestId")]
        public string CodeGNIS
        {
            get
            {
                _codeGNIS = string.Empty;
                if (VarietyHarvestId == Guid.Empty)
                    return _codeGNIS;
                LookupVariety var = Module.InstanceFor<LookupVarietyDataProvider>(LookupVarietyDataProvider.Description).GetEntity(VarietyHarvestId);
                if (var != null)
                    _codeGNIS = var.Code;
                return _codeGNIS;
            }
            set { _codeGNIS = value; }
        }

        /// <summary>
        /// Nombre de doses de semence
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? DoseSeedNumber
        {
            get { return GetValue<int?>(DoseSeedNumberProperty); }
            set { SetValue<int?>(DoseSeedNumberProperty, value); }
        }

        /// <summary>
        /// Nom de la variété
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string VarietyName
        {
            get { return GetValue<string>(VarietyNameProperty); }
            set { SetValue<string>(VarietyNameProperty, value); }
        }

        /// <summary>
        /// Code de la variété
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string VarietyCode
        {
            get { return GetValue<string>(VarietyCodeProperty); }
            set { SetValue<string>(VarietyCodeProperty, value); }
        }

        /// <summary>
        /// Identifiant du groupe d'exploitations
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid? FarmGroupId
        {
            get { return GetValue<Guid?>(FarmGroupIdProperty); }
            set { SetValue<Guid?>(FarmGroupIdProperty, value); }
        }

        /// <summary>
        /// Identifiant de la variété
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid VarietyHarvestId
        {
            get { return GetValue<Guid>(VarietyHarvestIdProperty); }
            set { SetValue<Guid>(VarietyHarvestIdProperty, value); }
        }

        /// <summary>
        /// Espèce botanique
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public BotanicalSpeciesView BotanicalSpecies
        {
            get { return GetValue<BotanicalSpeciesView>(BotanicalSpeciesProperty); }
        }

        /// <summary>
        /// Origine de la semence
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public SeedOrigins SeedOrigin
        {
            get { return GetValue<SeedOrigins>(SeedOriginProperty); }
            set { SetValue<SeedOrigins>(SeedOriginProperty, value); }
        }

        /// <summary>
        /// Nombre de doses de semence d'achat
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? PurchaseDoseSeedNumber
        {
            get { return GetValue<int?>(PurchaseDoseSeedNumberProperty); }
            set { SetValue<int?>(PurchaseDoseSeedNumberProperty, value); }
        }
        #endregion

        #region Méthodes
        /// <summary>
        /// Indique si l'affichage du nombre de doses est visible pour la "Seed"
        /// </summary>
        /// <param name="unitId">Unité</param>
        public bool IsDoseNumberVisible(Guid? unitId)
        {
            if (!GuidHelper.IsNullOrEmpty(unitId))
            {
                var unit = Module.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(unitId.Value);
                var supplyKind = Module.InstanceFor<LookupSupplyKindDataProvider>(LookupSupplyKindDataProvider.ContextDescription).GetEntity(SupplyDescription.SupplyKindId.Value);
                if (unit != null && unit.Code == EnumHelperPV.StringValueOf(UnitCodes.DoseNumber) && supplyKind.Id == Convert.ToInt32(EnumHelperPV.StringValueOf(SupplyKinds.Seed), CultureInfo.InvariantCulture))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Rafraîchissement du flag de rafraîchissement de la synthèse. 
        /// </summary>
        [DependOn("SupplyDescription.Name")]
        [DependOn("SupplyDescription.SupplyKindId")]
        [DependOn("SupplyDescription.UnitSymbol")]
        [DependOn("ToxicityDescription.Toxicities")]
        [DependOn("RiskAndSafetyPhrasesDescription.RiskPhrases[AnyItems].Id")]
        [DependOn("RiskAndSafetyPhrasesDescription.RiskPhrases.Count")]
        [DependOn("RiskAndSafetyPhrasesDescription.SafetyPhrases[AnyItems].Id")]
        [DependOn("RiskAndSafetyPhrasesDescription.SafetyPhrases.Count")]
        [DependOn("DoseSeedNumber")]
        public override int RefreshSynthesisFlag
        {
            get
            {
                return base.RefreshSynthesisFlag;
            }
        }
        #endregion
    }
}
