using Lanlavik.Data;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.Supply.Fertilizer.InputFertilizer;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System;
using System.CodeDom.Compiler;
using System.Text;
namespace Lanlavik.PV.Core.Supply {
    /// <summary>
    /// Permet la saisie d'un entrant
    /// (Vue lecteur)
    /// </summary>
    public class LookupSupplyView : LookupEntityView<LookupSupply> {
        #region Propriétés détentes

        /// <summary>
        /// Nom de la Catégorie de l'Entrant.
        /// </summary>
        [DependOn(nameof(SupplyKindId))]
        public string SupplyKindName {
            get {
                if (!SupplyKindId.HasValue) {
                    return string.Empty;
                }

                LookupSupplyKind supplyKind = Module.InstanceFor<LookupSupplyKindDataProvider>(LookupSupplyKindDataProvider.ContextDescription).GetEntity(SupplyKindId.Value);

                if (supplyKind == null) {
                    return string.Empty;
                }
                return supplyKind.Name;
            }
        }

        /// <summary>
        /// Nom de l'espèce botanique de l'Entrant.
        /// </summary>
        [DependOn(nameof(SeedVarietyId))]
        public string BotanicalSpeciesName {
            get {
                if (!SeedVarietyId.HasValue) {
                    return string.Empty;
                }

                LookupVariety variety =
                    Module.InstanceFor<LookupVarietyDataProvider>(
                        LookupVarietyDataProvider.Description).
                    GetEntity(SeedVarietyId.Value);

                if (variety == null) {
                    return string.Empty;
                }
                return variety.BotanicalSpecies.Name;
            }
        }

        /// <summary>
        /// Image état Retrait.
        /// </summary>
        public string ImageId {
            get {
                if (WithdrawalDateState
                    == SupplyWithdrawalDateState.NonAuthorized) {
                    return "IconeNonAutoriser";
                }
                if (WithdrawalDateState == SupplyWithdrawalDateState.Alert) {
                    return "IconeMessageAlerte";
                }
                return null;
            }
        }

        /// <summary>
        /// Image pour le type de produit.
        /// </summary>
        public string DomainImageId {
            get {
                string toRet = null;
                if (Entity.IsReferential != 1) {
                    if (Lanlavik.GuidHelper.IsNullOrEmpty(FarmGroupId))
                        toRet = "IconeEntreprise";
                    else
                        toRet = "IconeExploitation";
                }

                return toRet;
            }
        }

        /// <summary>
        /// Tooltip sur le pictogramme selon le type de produit.
        /// </summary>
        public string DomainImageToolTip {
            get {
                if (Entity.IsReferential == 1) {
                    return null;
                }               
                    if (Lanlavik.GuidHelper.IsNullOrEmpty(FarmGroupId))
                        return Lanlavik.ApplicationResources.Instance.GetString("Core.Supply.Message.SupplyDomain");
                    else
                        return Lanlavik.ApplicationResources.Instance.GetString("Core.Supply.Message.SupplyFarmGroup");                
                
            }
        }

        /// <summary>
        /// Tooltip sur l'image selon l'état de retrait.
        /// </summary>
        public string ImageToolTip {
            get {
                if (!LastDateForUse.HasValue || !LastDateForUse.HasValue) {
                    return null;
                }

                string[] parameters = new string[] { LastDateForUse.Value.ToShortDateString() };

                // Affichage message de blocage si le mode "interdiction a priori" est actif.
                if ((IsOpenFromAction.HasValue && IsOpenFromAction.Value && WithdrawalDateState == SupplyWithdrawalDateState.NonAuthorized)
                    || (IsOpenFromAction.HasValue && !IsOpenFromAction.Value && LastDateForUse.HasValue && LastDateForUse.Value < System.DateTime.Today )) {
                    return ApplicationResources.Instance.GetString("Core.Supply.Phyto.Message.PhytoUseForbiddenMessage", parameters);
                }

                // Affichage message d'avertissement si le mode "interdiction a priori" est actif.
                if ((IsOpenFromAction.HasValue && IsOpenFromAction.Value && WithdrawalDateState == SupplyWithdrawalDateState.Alert)
                    || (IsOpenFromAction.HasValue && !IsOpenFromAction.Value && LastDateForUse.HasValue && LastDateForUse.Value >= System.DateTime.Today)) {
                    return ApplicationResources.Instance.GetString("Core.Supply.Phyto.Message.PhytoUseWarningMessage", parameters);
                }

                return null;
            }
        }


        /// <summary>
        /// Couleur du texte selon le fait que l'article soit un produit standard ou de ferme
        /// </summary>
        public string ReferentialForeground {
            get {
                return PVLookupHelper.GetForeground(Entity.IsReferential, Entity.IsVisible);
            }
        }

        /// <summary>
        /// Mise en forme italique de l'article temporaire
        /// </summary>
        [DependOn(nameof(IsReferential))]
        public string ReferentialFontStyle {
            get {
                return PVLookupHelper.GetReferentialFontStyle(Entity.IsReferential);
            }
        }

        /// <summary>
        /// Mis en forme gras si l'article est utilisé actuellement
        /// </summary>
        public string UsedFontWeight {
            get {
                return PVLookupHelper.GetUsedFontWeight(Entity.IsUsed);                
            }
        }

        #endregion

        #region Propriétés générées

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid Id {
            get { return GetValue<Guid>(IdProperty); }
            set { SetValue<Guid>(IdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Name {
            get { return GetValue<string>(NameProperty); }
            set { SetValue<string>(NameProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Code {
            get { return GetValue<string>(CodeProperty); }
            set { SetValue<string>(CodeProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string UnitName {
            get { return GetValue<string>(UnitNameProperty); }
            set { SetValue<string>(UnitNameProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string UnitSymbol {
            get { return GetValue<string>(UnitSymbolProperty); }
            set { SetValue<string>(UnitSymbolProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? SupplyKindId {
            get { return GetValue<int?>(SupplyKindIdProperty); }
            set { SetValue<int?>(SupplyKindIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public SupplyWithdrawalDateState WithdrawalDateState {
            get { return GetValue<SupplyWithdrawalDateState>(WithdrawalDateStateProperty); }
            set { SetValue<SupplyWithdrawalDateState>(WithdrawalDateStateProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid UnitId {
            get { return GetValue<Guid>(UnitIdProperty); }
            set { SetValue<Guid>(UnitIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid ImageIconeId {
            get { return GetValue<Guid>(ImageIconeIdProperty); }
            set { SetValue<Guid>(ImageIconeIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid? FarmGroupId {
            get { return GetValue<Guid?>(FarmGroupIdProperty); }
            set { SetValue<Guid?>(FarmGroupIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public FertilizerComponentDataSetView FertilizerComponentDataSet {
            get { return GetValue<FertilizerComponentDataSetView>(FertilizerComponentDataSetProperty); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid? SeedVarietyId {
            get { return GetValue<Guid?>(SeedVarietyIdProperty); }
            set { SetValue<Guid?>(SeedVarietyIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid? SeedNationalVarietyId {
            get { return GetValue<Guid?>(SeedNationalVarietyIdProperty); }
            set { SetValue<Guid?>(SeedNationalVarietyIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public short? IsReferential {
            get { return GetValue<short?>(IsReferentialProperty); }
            set { SetValue<short?>(IsReferentialProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public SupplyCategories SupplyCategory {
            get { return GetValue<SupplyCategories>(SupplyCategoryProperty); }
            set { SetValue<SupplyCategories>(SupplyCategoryProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? DoseSeedNumber {
            get { return GetValue<int?>(DoseSeedNumberProperty); }
            set { SetValue<int?>(DoseSeedNumberProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? IsUnapproved {
            get { return GetValue<bool?>(IsUnapprovedProperty); }
            set { SetValue<bool?>(IsUnapprovedProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? IsOpenFromAction {
            get { return GetValue<bool?>(IsOpenFromActionProperty); }
            set { SetValue<bool?>(IsOpenFromActionProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ListView<RiskPhraseView> RiskPhrases {
            get { return GetValue<ListView<RiskPhraseView>>(RiskPhrasesProperty); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ListView<SafetyPhraseView> SafetyPhrases {
            get { return GetValue<ListView<SafetyPhraseView>>(SafetyPhrasesProperty); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ToxicityDescriptionView ToxicityDescription {
            get { return GetValue<ToxicityDescriptionView>(ToxicityDescriptionProperty); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public short? IsVisible {
            get { return GetValue<short?>(IsVisibleProperty); }
            set { SetValue<short?>(IsVisibleProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public DateTime? LastDateForUse {
            get { return GetValue<DateTime?>(LastDateForUseProperty); }
            set { SetValue<DateTime?>(LastDateForUseProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid? FertiFertilizerId {
            get { return GetValue<Guid?>(FertiFertilizerIdProperty); }
            set { SetValue<Guid?>(FertiFertilizerIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? Stock {
            get { return GetValue<decimal?>(StockProperty); }
            set { SetValue<decimal?>(StockProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? PurchaseUnitConversion {
            get { return GetValue<decimal?>(PurchaseUnitConversionProperty); }
            set { SetValue<decimal?>(PurchaseUnitConversionProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid? PurchaseUnitId {
            get { return GetValue<Guid?>(PurchaseUnitIdProperty); }
            set { SetValue<Guid?>(PurchaseUnitIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string PurchaseUnitSymbol {
            get { return GetValue<string>(PurchaseUnitSymbolProperty); }
            set { SetValue<string>(PurchaseUnitSymbolProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? PurchaseDoseSeedNumber {
            get { return GetValue<int?>(PurchaseDoseSeedNumberProperty); }
            set { SetValue<int?>(PurchaseDoseSeedNumberProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? NitrogenFertilizerKindId {
            get { return GetValue<int?>(NitrogenFertilizerKindIdProperty); }
            set { SetValue<int?>(NitrogenFertilizerKindIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public short? IsUsed {
            get { return GetValue<short?>(IsUsedProperty); }
            set { SetValue<short?>(IsUsedProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid? NationalSupplyId {
            get { return GetValue<Guid?>(NationalSupplyIdProperty); }
            set { SetValue<Guid?>(NationalSupplyIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public short? CuadernoFertilizerMaterialId {
            get { return GetValue<short?>(CuadernoFertilizerMaterialIdProperty); }
            set { SetValue<short?>(CuadernoFertilizerMaterialIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string FertilizerMaterialSiexCode {
            get { return GetValue<string>(FertilizerMaterialSiexCodeProperty); }
            set { SetValue<string>(FertilizerMaterialSiexCodeProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? DelayAfterApplication {
            get { return GetValue<int?>(DelayAfterApplicationProperty); }
            set { SetValue<int?>(DelayAfterApplicationProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<LookupSupply, LookupSupplyView> LookupSupplyViewInstance = new EntityInstanceProperty<LookupSupply, LookupSupplyView>();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupSupply, LookupSupplyView, Guid> IdProperty = new EntityValueProperty<LookupSupply, LookupSupplyView, Guid>("Id");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupSupply, LookupSupplyView, string> NameProperty = new EntityValueProperty<LookupSupply, LookupSupplyView, string>("Name");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupSupply, LookupSupplyView, string> CodeProperty = new EntityValueProperty<LookupSupply, LookupSupplyView, string>("Code");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupSupply, LookupSupplyView, string> UnitNameProperty = new EntityValueProperty<LookupSupply, LookupSupplyView, string>("UnitName");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupSupply, LookupSupplyView, string> UnitSymbolProperty = new EntityValueProperty<LookupSupply, LookupSupplyView, string>("UnitSymbol");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupSupply, LookupSupplyView, int?> SupplyKindIdProperty = new EntityValueProperty<LookupSupply, LookupSupplyView, int?>("SupplyKindId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupSupply, LookupSupplyView, SupplyWithdrawalDateState> WithdrawalDateStateProperty = new EntityValueProperty<LookupSupply, LookupSupplyView, SupplyWithdrawalDateState>("WithdrawalDateState");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupSupply, LookupSupplyView, Guid> UnitIdProperty = new EntityValueProperty<LookupSupply, LookupSupplyView, Guid>("UnitId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupSupply, LookupSupplyView, Guid> ImageIconeIdProperty = new EntityValueProperty<LookupSupply, LookupSupplyView, Guid>("ImageIconeId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupSupply, LookupSupplyView, Guid?> FarmGroupIdProperty = new EntityValueProperty<LookupSupply, LookupSupplyView, Guid?>("FarmGroupId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<LookupSupply, LookupSupplyView, Lanlavik.PV.Common.Supply.Fertilizer.FertilizerComponentDataSet, FertilizerComponentDataSetView> FertilizerComponentDataSetProperty = new EntityReferenceProperty<LookupSupply, LookupSupplyView, Lanlavik.PV.Common.Supply.Fertilizer.FertilizerComponentDataSet, FertilizerComponentDataSetView>("FertilizerComponentDataSet");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupSupply, LookupSupplyView, Guid?> SeedVarietyIdProperty = new EntityValueProperty<LookupSupply, LookupSupplyView, Guid?>("SeedVarietyId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupSupply, LookupSupplyView, Guid?> SeedNationalVarietyIdProperty = new EntityValueProperty<LookupSupply, LookupSupplyView, Guid?>("SeedNationalVarietyId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupSupply, LookupSupplyView, short?> IsReferentialProperty = new EntityValueProperty<LookupSupply, LookupSupplyView, short?>("IsReferential");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupSupply, LookupSupplyView, SupplyCategories> SupplyCategoryProperty = new EntityValueProperty<LookupSupply, LookupSupplyView, SupplyCategories>("SupplyCategory");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupSupply, LookupSupplyView, int?> DoseSeedNumberProperty = new EntityValueProperty<LookupSupply, LookupSupplyView, int?>("DoseSeedNumber");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupSupply, LookupSupplyView, bool?> IsUnapprovedProperty = new EntityValueProperty<LookupSupply, LookupSupplyView, bool?>("IsUnapproved");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupSupply, LookupSupplyView, bool?> IsOpenFromActionProperty = new EntityValueProperty<LookupSupply, LookupSupplyView, bool?>("IsOpenFromAction");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<LookupSupply, LookupSupplyView, Lanlavik.PV.Common.Supply.RiskPhrase, RiskPhraseView> RiskPhrasesProperty = new EntityListProperty<LookupSupply, LookupSupplyView, Lanlavik.PV.Common.Supply.RiskPhrase, RiskPhraseView>("RiskPhrases");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<LookupSupply, LookupSupplyView, Lanlavik.PV.Common.Supply.SafetyPhrase, SafetyPhraseView> SafetyPhrasesProperty = new EntityListProperty<LookupSupply, LookupSupplyView, Lanlavik.PV.Common.Supply.SafetyPhrase, SafetyPhraseView>("SafetyPhrases");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<LookupSupply, LookupSupplyView, Lanlavik.PV.Common.Supply.ToxicityDescription, ToxicityDescriptionView> ToxicityDescriptionProperty = new EntityReferenceProperty<LookupSupply, LookupSupplyView, Lanlavik.PV.Common.Supply.ToxicityDescription, ToxicityDescriptionView>("ToxicityDescription");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupSupply, LookupSupplyView, short?> IsVisibleProperty = new EntityValueProperty<LookupSupply, LookupSupplyView, short?>("IsVisible");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupSupply, LookupSupplyView, DateTime?> LastDateForUseProperty = new EntityValueProperty<LookupSupply, LookupSupplyView, DateTime?>("LastDateForUse");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupSupply, LookupSupplyView, Guid?> FertiFertilizerIdProperty = new EntityValueProperty<LookupSupply, LookupSupplyView, Guid?>("FertiFertilizerId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupSupply, LookupSupplyView, decimal?> StockProperty = new EntityValueProperty<LookupSupply, LookupSupplyView, decimal?>("Stock");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupSupply, LookupSupplyView, decimal?> PurchaseUnitConversionProperty = new EntityValueProperty<LookupSupply, LookupSupplyView, decimal?>("PurchaseUnitConversion");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupSupply, LookupSupplyView, Guid?> PurchaseUnitIdProperty = new EntityValueProperty<LookupSupply, LookupSupplyView, Guid?>("PurchaseUnitId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupSupply, LookupSupplyView, string> PurchaseUnitSymbolProperty = new EntityValueProperty<LookupSupply, LookupSupplyView, string>("PurchaseUnitSymbol");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupSupply, LookupSupplyView, int?> PurchaseDoseSeedNumberProperty = new EntityValueProperty<LookupSupply, LookupSupplyView, int?>("PurchaseDoseSeedNumber");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupSupply, LookupSupplyView, int?> NitrogenFertilizerKindIdProperty = new EntityValueProperty<LookupSupply, LookupSupplyView, int?>("NitrogenFertilizerKindId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupSupply, LookupSupplyView, short?> IsUsedProperty = new EntityValueProperty<LookupSupply, LookupSupplyView, short?>("IsUsed");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupSupply, LookupSupplyView, Guid?> NationalSupplyIdProperty = new EntityValueProperty<LookupSupply, LookupSupplyView, Guid?>("NationalSupplyId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupSupply, LookupSupplyView, short?> CuadernoFertilizerMaterialIdProperty = new EntityValueProperty<LookupSupply, LookupSupplyView, short?>("CuadernoFertilizerMaterialId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupSupply, LookupSupplyView, string> FertilizerMaterialSiexCodeProperty = new EntityValueProperty<LookupSupply, LookupSupplyView, string>("FertilizerMaterialSiexCode");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupSupply, LookupSupplyView, int?> DelayAfterApplicationProperty = new EntityValueProperty<LookupSupply, LookupSupplyView, int?>("DelayAfterApplication");

        #endregion
    }
}
