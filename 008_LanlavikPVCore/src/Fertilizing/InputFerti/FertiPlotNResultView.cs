using System;
using System.Text;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.ComponentModel;
using Lanlavik.Rights;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Common.Rules;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Farm;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.Unit;

namespace Lanlavik.PV.Core.Fertilizing.InputFerti
{
    /// <summary>
    /// Vue de "FertiPlotNResultView" pour la saisie des apports
    /// </summary>
    public class FertiPlotNResultView : FertiPlotResultView<FertiPlotNResult>
    {
        #region Constructeur

        /// <summary>
        /// Constructeur de "FertiPlotNResultView"
        /// </summary>
        public FertiPlotNResultView()
        {
        }

        #endregion

        #region Champs Immuables

        /// <summary>Propriété "FertiPlotNResult".</summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly new EntityInstanceProperty<FertiPlotNResult, FertiPlotNResultView> FertiPlotNResultViewInstance = new EntityInstanceProperty<FertiPlotNResult, FertiPlotNResultView>();

        /// <summary>Propriété "CropNeeds".</summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotNResult, FertiPlotNResultView, decimal?> CropNeedsProperty = new EntityValueProperty<FertiPlotNResult, FertiPlotNResultView, decimal?>("CropNeeds");

        /// <summary>Propriété "MeadowInclusiveDoseBeforeIntake".</summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotNResult, FertiPlotNResultView, decimal?> MeadowInclusiveDoseBeforeIntakeProperty = new EntityValueProperty<FertiPlotNResult, FertiPlotNResultView, decimal?>("MeadowInclusiveDoseBeforeIntake");

        /// <summary>Propriété "NBalanceStartNAbsorbed".</summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotNResult, FertiPlotNResultView, decimal?> NBalanceStartNAbsorbedProperty = new EntityValueProperty<FertiPlotNResult, FertiPlotNResultView, decimal?>("NBalanceStartNAbsorbed");

        /// <summary>Propriété "RemainsAfterHarvest".</summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotNResult, FertiPlotNResultView, decimal?> RemainsAfterHarvestProperty = new EntityValueProperty<FertiPlotNResult, FertiPlotNResultView, decimal?>("RemainsAfterHarvest");

        /// <summary>Propriété "MeadowDestrEffect".</summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotNResult, FertiPlotNResultView, decimal?> MeadowDestrEffectProperty = new EntityValueProperty<FertiPlotNResult, FertiPlotNResultView, decimal?>("MeadowDestrEffect");

        /// <summary>Propriété "PreviousMineralisation".</summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotNResult, FertiPlotNResultView, decimal?> PreviousMineralisationProperty = new EntityValueProperty<FertiPlotNResult, FertiPlotNResultView, decimal?>("PreviousMineralisation");

        /// <summary>Propriété "UndersownCropEffectContent".</summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotNResult, FertiPlotNResultView, decimal?> UndersownCropEffectContentProperty = new EntityValueProperty<FertiPlotNResult, FertiPlotNResultView, decimal?>("UndersownCropEffectContent");

        /// <summary>Propriété "RemainsAfterWinter".</summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotNResult, FertiPlotNResultView, decimal?> RemainsAfterWinterProperty = new EntityValueProperty<FertiPlotNResult, FertiPlotNResultView, decimal?>("RemainsAfterWinter");

        /// <summary>Propriété "PastureIntake".</summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotNResult, FertiPlotNResultView, decimal?> PastureIntakeProperty = new EntityValueProperty<FertiPlotNResult, FertiPlotNResultView, decimal?>("PastureIntake");

        /// <summary>Propriété "PulseCropEffect".</summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotNResult, FertiPlotNResultView, decimal?> PulseCropEffectProperty = new EntityValueProperty<FertiPlotNResult, FertiPlotNResultView, decimal?>("PulseCropEffect");

        /// <summary>Propriété "HumusMineralisation".</summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotNResult, FertiPlotNResultView, decimal?> HumusMineralisationProperty = new EntityValueProperty<FertiPlotNResult, FertiPlotNResultView, decimal?>("HumusMineralisation");

        /// <summary>Propriété "IrrigationIntakes".</summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotNResult, FertiPlotNResultView, decimal?> IrrigationIntakesProperty = new EntityValueProperty<FertiPlotNResult, FertiPlotNResultView, decimal?>("IrrigationIntakes");

        /// <summary>Propriété "SoilSupplies".</summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotNResult, FertiPlotNResultView, decimal?> SoilSuppliesProperty = new EntityValueProperty<FertiPlotNResult, FertiPlotNResultView, decimal?>("SoilSupplies");

        /// <summary>Propriété "AppCoeffUse".</summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotNResult, FertiPlotNResultView, decimal?> AppCoeffUseProperty = new EntityValueProperty<FertiPlotNResult, FertiPlotNResultView, decimal?>("AppCoeffUse");

        /// <summary>Propriété "NeedsCoeff".</summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotNResult, FertiPlotNResultView, decimal?> NeedsCoeffProperty = new EntityValueProperty<FertiPlotNResult, FertiPlotNResultView, decimal?>("NeedsCoeff");

        /// <summary>Propriété "MeadowInclusiveDoseCoeff".</summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotNResult, FertiPlotNResultView, decimal?> MeadowInclusiveDoseCoeffProperty = new EntityValueProperty<FertiPlotNResult, FertiPlotNResultView, decimal?>("MeadowInclusiveDoseCoeff");

        /// <summary>Propriété "NeedsKindCode".</summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotNResult, FertiPlotNResultView, string> NeedsKindCodeProperty = new EntityValueProperty<FertiPlotNResult, FertiPlotNResultView, string>("NeedsKindCode");

        /// <summary>Propriété "PrevOrgMatterIntakeEffect".</summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotNResult, FertiPlotNResultView, decimal?> PrevOrgMatterIntakeEffectProperty = new EntityValueProperty<FertiPlotNResult, FertiPlotNResultView, decimal?>("PrevOrgMatterIntakeEffect");

        /// <summary>Propriété "MeadowNExported".</summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotNResult, FertiPlotNResultView, decimal?> MeadowNExportedProperty = new EntityValueProperty<FertiPlotNResult, FertiPlotNResultView, decimal?>("MeadowNExported");

        /// <summary>Propriété "TheoricDoseBeforeIntake".</summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotNResult, FertiPlotNResultView, decimal?> TheoricDoseBeforeIntakeProperty = new EntityValueProperty<FertiPlotNResult, FertiPlotNResultView, decimal?>("TheoricDoseBeforeIntake");

        /// <summary>Propriété "FrostRivenPulseCropAssociated".</summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotNResult, FertiPlotNResultView, decimal?> FrostRivenPulseCropAssociatedProperty = new EntityValueProperty<FertiPlotNResult, FertiPlotNResultView, decimal?>("FrostRivenPulseCropAssociated");

        /// <summary>Propriété "AutumnNIntakeAfterNBalanceStartContent".</summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotNResult, FertiPlotNResultView, decimal?> AutumnNIntakeAfterNBalanceStartContentProperty = new EntityValueProperty<FertiPlotNResult, FertiPlotNResultView, decimal?>("AutumnNIntakeAfterNBalanceStartContent");

        /// <summary>Propriété "IsInclusiveDoseModified".</summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<FertiPlotNResult, FertiPlotNResultView, bool?> IsInclusiveDoseModifiedProperty = new EntityValueProperty<FertiPlotNResult, FertiPlotNResultView, bool?>("IsInclusiveDoseModified");

        #endregion

        #region Droits

        /// <summary>
        /// Obtient le droit du champ amendement organique restituant la matière organique du sol pour la prévision de l'humus
        /// </summary>
        [DependOn("MainFormulaCode"), DependOn("MethodCode")]
        public RightType PrevOrgMatterIntakeEffectRightType
        {
            get
            {
                // FR N°174 Les options Bret 1 et Bret 2 pour le GRENETTE uniquement (réunion 16/09/2016) 
                if ((MainFormulaCode == FertiMainFormulaCode.F_X_NF && (MethodCode == FertiMethodCode.BRET || MethodCode == FertiMethodCode.HNORMANDIE)) ||
                    (MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_GC || MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_LEGINDUST))
                {
                    return RightType.IsReadWrite;
                }
                return RightType.None;
            }
        }

        /// <summary>
        /// Obtient le droit du champ dose Arvalis
        /// </summary>
        [DependOn("MainFormulaCode"), DependOn("IsInclusiveDoseModified")]
        public RightType ArvalisRightType
        {
            get
            {
                if (FertiMethodRule.IsInclusiveDoseMainFormula(MainFormulaCode) || FertiMethodRule.IsGRENMainFormula(MainFormulaCode))
                {
                    return RightType.None;
                }
                if (HasInclusiveDoseModified()) //can be modified
                {
                    return RightType.None;
                }
                return RightType.IsReadWrite;
            }
        }

        /// <summary>
        /// Obtient le droit du GRENETTE
        /// </summary>
        [DependOn("MainFormulaCode")]
        public RightType GRENRightType
        {
            get
            {
                // FR N°174 Les options Bret 1 et Bret 2 pour le GRENETTE uniquement (réunion 16/09/2016) 
                if (FertiMethodRule.IsGRENMainFormula(MainFormulaCode))
                {
                    return RightType.IsReadWrite;
                }
                return RightType.None;
            }
        }

        /// <summary>
        /// Obtient le droit du champ de la méthode de saisie du formulaire associé à la méthode
        /// </summary>
        [DependOn("MainFormulaCode")]
        public RightType MethodInfoRightType
        {
            get
            {
                if (MainFormulaCode == FertiMainFormulaCode.F_X_Autre_F_Inter_N)
                {
                    return RightType.None;
                }

                return RightType.IsReadWrite;
            }
        }

        /// <summary>
        /// Obtient le droit de la dose permise
        /// </summary>
        [DependOn("MethodCode"), DependOn("DoseBeforeIntake")]
        public RightType PermittedDoseInfoRightType
        {
            get
            {
                var permittedDose = PermittedDose;
                if (permittedDose > 0)
                {
                    if (permittedDose == System.Math.Round(DoseBeforeIntake.GetValueOrDefault(0), 0))
                    {
                        return RightType.IsReadWrite;
                    }
                }
                return RightType.None;
            }
        }

        /// <summary>
        /// Obtient le droit du champ besoin de raisonnement
        /// </summary>
        [DependOn("MainFormulaCode"), DependOn("MeadowInclusiveDoseCoeff")]
        public RightType CropNeedsRightType
        {
            get
            {
                if (MainFormulaCode == FertiMainFormulaCode.F_X_NF ||
                    MainFormulaCode == FertiMainFormulaCode.F_X_CAUCAPSW ||
                    MainFormulaCode == FertiMainFormulaCode.F_X_CAUMSW ||
                    MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_PRAIRIE ||
                    MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_GC ||
                    MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_LEGINDUST ||
                    MainFormulaCode == FertiMainFormulaCode.F_X_LOR ||
                    MainFormulaCode == FertiMainFormulaCode.F_X_MRA ||
                    MainFormulaCode == FertiMainFormulaCode.F_X_PCN ||
                    MainFormulaCode == FertiMainFormulaCode.F_X_CAUPrairie && MeadowInclusiveDoseCoeff != 0 ||
                    MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_DEROBEE)
                {
                    return RightType.IsReadWrite;
                }
                return RightType.None;
            }
        }

        /// <summary>
        /// Obtient le droit du champ dose prairie incluse avant apport
        /// </summary>
        [DependOn("MainFormulaCode"), DependOn("MeadowInclusiveDoseCoeff")]
        public RightType MeadowInclusiveDoseBeforeIntakeRightType
        {
            get
            {
                if (MainFormulaCode == FertiMainFormulaCode.F_X_CAUPrairie && MeadowInclusiveDoseCoeff == 0)
                {
                    return RightType.IsReadWrite;
                }
                return RightType.None;
            }
        }

        /// <summary>
        /// Obtient le droit du champ bilan N début + entrée N absorbée
        /// </summary>
        [DependOn("MainFormulaCode")]
        public RightType NBalanceStartNAbsorbedRightType
        {
            get
            {
                if (MainFormulaCode == FertiMainFormulaCode.F_X_NF ||
                    MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_GC ||
                    MainFormulaCode == FertiMainFormulaCode.F_X_LOR ||
                    MainFormulaCode == FertiMainFormulaCode.F_X_PCN ||
                    MainFormulaCode == FertiMainFormulaCode.F_X_CAUCAPSW ||
                    MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_DEROBEE)
                {
                    return RightType.IsReadWrite;
                }
                return RightType.None;
            }
        }

        /// <summary>
        /// Obtient le droit du champ dose brute incluse avant entrées CULTURE
        /// </summary>
        [DependOn("MainFormulaCode"), DependOn("IsInclusiveDoseModified")]
        public RightType InclusiveDoseBeforeIntakeCropRightType
        {
            get
            {
                if (FertiMethodRule.IsInclusiveDoseMainFormula(MainFormulaCode))
                {
                    return RightType.IsReadWrite;
                }
                if (HasInclusiveDoseModified())
                {
                    return RightType.IsReadWrite;
                }
                if (MainFormulaCode == FertiMainFormulaCode.F_X_Forfaitaire ||
                    MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_FORFAITAIRE)
                {
                    return RightType.IsReadOnly;
                }
                return RightType.None;
            }
        }

        /// <summary>
        /// Indique si la "dose incluse engrais" a été modifié pour certaines méthodes
        /// NB: si l'utilisateur modifiel la valeur par défaut de la dose --> le montrer
        /// </summary>
        public bool HasInclusiveDoseModified()
        {
            if (MainFormulaCode == FertiMainFormulaCode.F_X_Forfaitaire)
            {
                if (IsInclusiveDoseModified != null)
                {
                    return IsInclusiveDoseModified.Value;
                }
            }
            return false;
        }

        /// <summary>
        /// Rajouter l'indicateur fonctionnel "IsEditing" obsolete à l'étage supérieur    
        /// </summary>
        public void CustomBeginEdit()
        {
            if (!this.IsEditing)
            {
                BeginEdit();
            }
        }

        /// <summary>
        /// Reset flag "dose incluse engrais" a été modifié par l'utilisateur pour certaines méthodes
        /// NB: Mis à faux que si l'utilisateur modifiel la valeur par défaut de la dose --> le montrer
        /// </summary>
        public void ResetInclusiveDoseModified()
        {
            if (HasInclusiveDoseModified())
            {
                CustomBeginEdit();
                IsInclusiveDoseModified = false;
            }
        }


        /// <summary>
        /// Obtient le droit du "resteS au champ après la récolte (sous couvert)"
        /// </summary>
        [DependOn("MainFormulaCode")]
        public RightType RemainsAfterHarvestRightType
        {
            get
            {
                if (MainFormulaCode == FertiMainFormulaCode.F_X_NF ||
                    MainFormulaCode == FertiMainFormulaCode.F_X_CAUCAPSW ||
                    MainFormulaCode == FertiMainFormulaCode.F_X_CAUMSW ||
                    MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_GC ||
                    MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_LEGINDUST)
                {
                    return RightType.IsReadWrite;
                }
                return RightType.None;
            }
        }

        /// <summary>
        /// Obtient le droit de "Fourniture sol brute"
        /// </summary>
        [DependOn("MainFormulaCode")]
        public RightType SuppliesRightType
        {
            get
            {

                if (MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_FORFAITAIRE ||
                    MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_DEROBEE)
                {
                    return RightType.None;
                }
                return RightType.IsReadWrite;
            }
        }

        /// <summary>
        /// Obtient le droit du "restes de destruction de la prairie"
        /// </summary>
        [DependOn("MainFormulaCode")]
        public RightType MeadowDestrEffectRightType
        {
            get
            {
                if (MainFormulaCode == FertiMainFormulaCode.F_X_NF ||
                    MainFormulaCode == FertiMainFormulaCode.F_X_CAUCAPSW ||
                    MainFormulaCode == FertiMainFormulaCode.F_X_LOR ||
                    MainFormulaCode == FertiMainFormulaCode.F_X_MRA ||
                    MainFormulaCode == FertiMainFormulaCode.F_X_PCN ||
                    MainFormulaCode == FertiMainFormulaCode.F_X_CAUMSW ||
                    MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_GC)
                {
                    return RightType.IsReadWrite;
                }
                return RightType.None;
            }
        }

        /// <summary>
        /// Obtient le droit du "restes de couvert précédent"
        /// </summary>
        [DependOn("MainFormulaCode")]
        public RightType PreviousMineralisationRightType
        {
            get
            {
                if (MainFormulaCode == FertiMainFormulaCode.F_X_NF ||
                    MainFormulaCode == FertiMainFormulaCode.F_X_CAUCAPSW ||
                    MainFormulaCode == FertiMainFormulaCode.F_X_MRA ||
                    MainFormulaCode == FertiMainFormulaCode.F_X_PCN ||
                    MainFormulaCode == FertiMainFormulaCode.F_X_CAUMSW ||
                    MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_GC ||
                    MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_LEGINDUST)
                {
                    return RightType.IsReadWrite;
                }
                return RightType.None;
            }
        }

        /// <summary>
        /// Obtient le droit du "reliquat intercultures + effet intercultures associées"
        /// </summary>
        [DependOn("MainFormulaCode")]
        public RightType UndersownCropEffectRightType
        {
            get
            {
                if (MainFormulaCode == FertiMainFormulaCode.F_X_NF ||
                     MainFormulaCode == FertiMainFormulaCode.F_X_CAUCAPSW ||
                     MainFormulaCode == FertiMainFormulaCode.F_X_LOR ||
                     MainFormulaCode == FertiMainFormulaCode.F_X_MRA ||
                     MainFormulaCode == FertiMainFormulaCode.F_X_PCN ||
                     MainFormulaCode == FertiMainFormulaCode.F_X_CAUMSW)
                {
                    return RightType.IsReadWrite;
                }
                return RightType.None;
            }
        }

        /// <summary>
        /// Obtient le droit du "reliquat sorties d'hiver"
        /// </summary>
        [DependOn("MainFormulaCode")]
        public RightType RemainsAfterWinterRightType
        {
            get
            {
                if (MainFormulaCode == FertiMainFormulaCode.F_X_NF ||
                    MainFormulaCode == FertiMainFormulaCode.F_X_CAUCAPSW ||
                    MainFormulaCode == FertiMainFormulaCode.F_X_PCN ||
                    MainFormulaCode == FertiMainFormulaCode.F_X_CAUMSW ||
                    MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_GC ||
                    MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_LEGINDUST)
                {
                    return RightType.IsReadWrite;
                }
                return RightType.None;
            }
        }

        /// <summary>
        /// Obtient le droit de l'"apport par pâturage"
        /// </summary>
        [DependOn("MainFormulaCode"), DependOn("MeadowInclusiveDoseCoeff")]
        public RightType PastureIntakeRightType
        {
            get
            {
                if (MainFormulaCode == FertiMainFormulaCode.F_X_CAUPrairie && MeadowInclusiveDoseCoeff != 0)
                {
                    return RightType.IsReadWrite;
                }
                return RightType.None;
            }
        }

        /// <summary>
        /// Obtient le droit de l'"effet des cultures préc. associées"
        /// </summary>
        [DependOn("MainFormulaCode"), DependOn("MeadowInclusiveDoseCoeff"), DependOn("PulseCropEffect")]
        public RightType PulseCropEffectRightType
        {
            get
            {
                if ((MainFormulaCode == FertiMainFormulaCode.F_X_CAUPrairie && MeadowInclusiveDoseCoeff != 0) ||
                    (MainFormulaCode == FertiMainFormulaCode.F_X_NF && PulseCropEffect > 0) ||
                    MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_PRAIRIE)
                {
                    return RightType.IsReadWrite;
                }
                return RightType.None;
            }
        }

        /// <summary>
        /// Obtient le droit de "la minéralisation pendant la période culturale (avant interculture/derobée)"
        /// </summary>
        [DependOn("MainFormulaCode"), DependOn("MeadowInclusiveDoseCoeff")]
        public RightType HumusMineralisationRightType
        {
            get
            {
                if (MainFormulaCode == FertiMainFormulaCode.F_X_NF ||
                     MainFormulaCode == FertiMainFormulaCode.F_X_CAUCAPSW ||
                     MainFormulaCode == FertiMainFormulaCode.F_X_CAUMSW ||
                     MainFormulaCode == FertiMainFormulaCode.F_X_PCN ||
                     (MainFormulaCode == FertiMainFormulaCode.F_X_CAUPrairie && MeadowInclusiveDoseCoeff != 0) ||
                     MainFormulaCode == FertiMainFormulaCode.F_X_MRA ||
                     MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_GC ||
                     MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_LEGINDUST)
                {
                    return RightType.IsReadWrite;
                }
                return RightType.None;
            }
        }

        /// <summary>
        /// Obtient le droit des fournitures, mobilisations du sol
        /// </summary>
        [DependOn("MainFormulaCode")]
        public RightType SoilSuppliesRightType
        {
            get
            {
                if (MainFormulaCode == FertiMainFormulaCode.F_X_LOR ||
                    MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_PRAIRIE)
                {
                    return RightType.IsReadWrite;
                }
                return RightType.None;
            }
        }

        /// <summary>
        /// Obtient le droit de "S Fourniture par irrigation"
        /// </summary>
        [DependOn("MainFormulaCode")]
        public RightType IrrigationIntakesRightType
        {
            get
            {
                if (!FertiMethodRule.IsGRENMainFormula(MainFormulaCode))
                {
                    return RightType.IsReadWrite;
                }
                return RightType.None;
            }
        }

        /// <summary>
        /// Obtient le droit de l'absorbable systemique = CAU
        /// </summary>
        [DependOn("MainFormulaCode"), DependOn("MeadowInclusiveDoseCoeff")]
        public RightType CAURightType
        {
            get
            {
                if (MainFormulaCode == FertiMainFormulaCode.F_X_CAUCAPSW ||
                    MainFormulaCode == FertiMainFormulaCode.F_X_CAUMSW ||
                    MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_PRAIRIE ||
                    MainFormulaCode == FertiMainFormulaCode.F_X_LOR ||
                    MainFormulaCode == FertiMainFormulaCode.F_X_PCN ||
                    MainFormulaCode == FertiMainFormulaCode.F_X_MRA ||
                    (MainFormulaCode == FertiMainFormulaCode.F_X_CAUPrairie && MeadowInclusiveDoseCoeff != 0))
                {
                    return RightType.IsReadWrite;
                }
                return RightType.None;
            }
        }

        #endregion

        #region Champs Calculés

        /// <summary>
        /// Retourne la dose permise
        /// </summary>
        private decimal PermittedDose { get { return FertilizingRule.GetPermittedDose(MethodCode); } }

        /// <summary>
        /// Obtient une information sur la dose minimum de N permis
        /// </summary>
        [DependOn("MethodCode")]
        public string PermittedDoseInfo { get { return ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.NPermittedDoseInfo", PermittedDose); } }

        /// <summary>
        /// Retourne le "Besoin de raisonnement"
        /// </summary>
        [DependOn("MainFormulaCode"), DependOn("CropNeeds"), DependOn("NBalanceStartNAbsorbed"), DependOn("RemainsAfterHarvest"), DependOn("MeadowInclusiveDoseBeforeIntake"), DependOn("InclusiveDoseBeforeIntakeCrop")]
        public decimal Needs
        {
            get
            {
                decimal needs = 0;
                if (CropNeeds != null && CropNeedsRightType == RightType.IsReadWrite)
                {
                    needs = needs + CropNeeds.Value;
                }
                if (MeadowInclusiveDoseBeforeIntake != null && MeadowInclusiveDoseBeforeIntakeRightType == RightType.IsReadWrite)
                {
                    needs = needs + MeadowInclusiveDoseBeforeIntake.Value;
                }
                if (NBalanceStartNAbsorbed != null && NBalanceStartNAbsorbedRightType == RightType.IsReadWrite)
                {
                    needs = needs - NBalanceStartNAbsorbed.Value;
                }
                if (RemainsAfterHarvest != null && RemainsAfterHarvestRightType == RightType.IsReadWrite)
                {
                    needs = needs + RemainsAfterHarvest.Value;
                }
                if (InclusiveDoseBeforeIntakeCrop != null && InclusiveDoseBeforeIntakeCropRightType != RightType.None)
                {
                    needs = needs + InclusiveDoseBeforeIntakeCrop.Value;
                }
                return Math.Round(Math.RoundKind.HalfUp, needs, 0);
            }
        }

        /// <summary>
        /// Obtient {-x}
        /// </summary>
        [DependOn("NBalanceStartNAbsorbed")]
        public decimal? MinusNBalanceStartNAbsorbed
        {
            get
            {
                return NBalanceStartNAbsorbed != null ? -NBalanceStartNAbsorbed : null;
            }
        }

        /// <summary>
        /// Obtient les "Sources"
        /// </summary>
        [DependOn("MainFormulaCode"), DependOn("MeadowDestrEffect"), DependOn("PreviousMineralisation"), DependOn("UndersownCropEffectContent"), DependOn("RemainsAfterWinter"), DependOn("HumusMineralisation"), DependOn("IrrigationIntakes"), DependOn("PastureIntake"),
            DependOn("PulseCropEffect"), DependOn("SoilSupplies"), DependOn("FrostRivenPulseCropAssociated"), DependOn("PrevOrgMatterIntakeEffect")]
        public decimal Supplies
        {
            get
            {
                decimal supplies = 0;
                if (MeadowDestrEffect != null && MeadowDestrEffectRightType == RightType.IsReadWrite)
                {
                    supplies = supplies + MeadowDestrEffect.Value;
                }
                if (PreviousMineralisation != null && PreviousMineralisationRightType == RightType.IsReadWrite)
                {
                    supplies = supplies + PreviousMineralisation.Value;
                }
                if (UndersownCropEffectContent != null && UndersownCropEffectRightType == RightType.IsReadWrite)
                {
                    supplies = supplies + UndersownCropEffectContent.Value;
                }
                if (RemainsAfterWinter != null && RemainsAfterWinterRightType == RightType.IsReadWrite)
                {
                    supplies = supplies + RemainsAfterWinter.Value;
                }
                if (PastureIntake != null && MainFormulaCode == FertiMainFormulaCode.F_X_CAUPrairie)
                {
                    supplies = supplies + PastureIntake.Value;
                }
                if (PulseCropEffect != null && PulseCropEffectRightType == RightType.IsReadWrite)
                {
                    supplies = supplies + PulseCropEffect.Value;
                }
                if (HumusMineralisation != null && HumusMineralisationRightType == RightType.IsReadWrite)
                {
                    supplies = supplies + HumusMineralisation.Value;
                }
                if (PrevOrgMatterIntakeEffect != null && PrevOrgMatterIntakeEffectRightType == RightType.IsReadWrite)
                {
                    supplies = supplies + PrevOrgMatterIntakeEffect.Value;
                }
                if (SoilSupplies != null && SoilSuppliesRightType == RightType.IsReadWrite)
                {
                    supplies = supplies + SoilSupplies.Value;
                }
                if (IrrigationIntakes != null && IrrigationIntakesRightType == RightType.IsReadWrite)
                {
                    supplies = supplies + IrrigationIntakes.Value;
                }
                if (FrostRivenPulseCropAssociated != null && MainFormulaCode == FertiMainFormulaCode.F_X_NF)
                {
                    supplies = supplies + FrostRivenPulseCropAssociated.Value;
                }
                return Math.Round(Math.RoundKind.HalfUp, supplies, 0);
            }
        }

        /// <summary>
        /// Obtient le total des additions au sol pour LOR
        /// </summary>
        [DependOn("MainFormulaCode"), DependOn("PreviousMineralisation"), DependOn("FrostRivenPulseCropAssociated")]
        public decimal AdditionalSupplies
        {
            get
            {
                decimal additionalSupplies = 0;
                if (MainFormulaCode == FertiMainFormulaCode.F_X_LOR)
                {
                    if (PreviousMineralisation != null)
                    {
                        additionalSupplies = additionalSupplies + PreviousMineralisation.Value;
                    }
                    if (FrostRivenPulseCropAssociated != null)
                    {
                        additionalSupplies = additionalSupplies + FrostRivenPulseCropAssociated.Value;
                    }
                }
                return Math.Round(Math.RoundKind.HalfUp, additionalSupplies, 0);
            }
        }

        /// <summary>
        /// Obtient le total des apports organique et minéral
        /// </summary>
        [DependOn("OrganicIntakeDose"), DependOn("MineralIntakeDose")]
        public decimal OrganicAndMineralIntakeDose
        {
            get
            {
                decimal organicAndMineralIntakeDose = 0;
                if (OrganicIntakeDose != null)
                {
                    organicAndMineralIntakeDose = organicAndMineralIntakeDose + OrganicIntakeDose.Value;
                }
                if (MineralIntakeDose != null)
                {
                    organicAndMineralIntakeDose = organicAndMineralIntakeDose + MineralIntakeDose.Value;
                }
                return Math.Round(Math.RoundKind.HalfUp, organicAndMineralIntakeDose, 0);
            }
        }

        /// <summary>
        /// Obtient le libellé du "besoins culture" en fonction du paramètre "ratios raisonnement" de l'élement complémentaires
        /// </summary>
        [DependOn("MainFormulaCode"), DependOn("CropNeeds"), DependOn("NeedsCoeff")]
        public string CropNeedsLabel
        {
            get
            {
                Guid? unitId = (ParentView as FertiPlotDescriptionView).YieldUnitId; // unité de l'unité de rendement
                if (!GuidHelper.IsNullOrEmpty(unitId) && Module != null && NeedsCoeff != null)
                {
                    LookupUnit unit = Module.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(unitId.Value);
                    decimal quantity = Math.Round(Math.RoundKind.HalfUp, NeedsCoeff.GetValueOrDefault() * unit.Conversion, 2);
                    if (quantity != 0)
                    {
                        return ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.CropNeedsCoeff", quantity);
                    }
                }
                return ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.CropNeeds");
            }
        }

        /// <summary>
        /// Obtient le libellé du champ "Dose brute incluse avant apport" en fonction de si la dose a été modifié ou pas
        /// </summary>
        [DependOn("MainFormulaCode"), DependOn("IsInclusiveDoseModified")]
        public string InclusiveDoseBeforeIntakeCropLabel
        {
            get
            {
                if (HasInclusiveDoseModified())
                {
                    return ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.InclusiveDoseBeforeIntakeCropModified");
                }
                return ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.InclusiveDoseBeforeIntakeCrop");
            }
        }

        /// <summary>
        /// Obtient le libellé du champ "bilan N Début + entrée N absorbée"
        /// </summary>
        [DependOn("MainFormulaCode")]
        public string NBalanceStartNAbsorbedLabel
        {
            get
            {
                if (MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_GC)
                {
                    return ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.GBRETNBalanceStartNAbsorbed");
                }
                return ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.NBalanceStartNAbsorbed");
            }
        }

        /// <summary>
        /// Obtient le libellé du champ "resteS au champ après la récolte (sous couvert)"
        /// </summary>
        [DependOn("MainFormulaCode")]
        public string RemainsAfterHarvestLabel
        {
            get
            {
                if (MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_GC)
                {
                    return ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.GBRETRemainsAfterHarvest");
                }
                return ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.RemainsAfterHarvest");
            }
        }

        /// <summary>
        /// Obtient le libellé du champ "Reliquat sorties d'hiver"
        /// </summary>
        [DependOn("MainFormulaCode")]
        public string RemainsAfterWinterLabel
        {
            get
            {
                if (MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_GC)
                {
                    return ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.GBRETRemainsAfterWinter");
                }
                return ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.RemainsAfterWinter");
            }
        }

        /// <summary>
        /// Obtient le libellé du champ "effet des cultures préc. associées"
        /// </summary>
        [DependOn("MainFormulaCode")]
        public string PulseCropEffectLabel
        {
            get
            {
                if (MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_PRAIRIE)
                {
                    return ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.GBRETPulseCropEffect");
                }
                return ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.PulseCropEffect");
            }
        }

        /// <summary>
        /// Nom de la méthode ou de la formule de besoin de l'amendement
        /// </summary>
        [DependOn("MethodCode"), DependOn("IsInclusiveDoseModified")]
        public string MethodName
        {
            get
            {
                return FertiMethodCode.GetFertiMethodName(MethodCode, IsInclusiveDoseModified);
            }
        }

        #endregion

        #region Accesseurs Propriétés

        /// <summary>Accesseur de la propriété "CropNeeds".</summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? CropNeeds
        {
            get { return GetValue(CropNeedsProperty); }
            set { SetValue(CropNeedsProperty, value); }
        }

        /// <summary>Accesseur de la propriété "MeadowInclusiveDoseBeforeIntake".</summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? MeadowInclusiveDoseBeforeIntake
        {
            get { return GetValue(MeadowInclusiveDoseBeforeIntakeProperty); }
            set { SetValue(MeadowInclusiveDoseBeforeIntakeProperty, value); }
        }

        /// <summary>Accesseur de la propriété "NBalanceStartNAbsorbed".</summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? NBalanceStartNAbsorbed
        {
            get { return GetValue(NBalanceStartNAbsorbedProperty); }
            set { SetValue(NBalanceStartNAbsorbedProperty, value); }
        }

        /// <summary>Accesseur de la propriété "RemainsAfterHarvest".</summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? RemainsAfterHarvest
        {
            get { return GetValue(RemainsAfterHarvestProperty); }
            set { SetValue(RemainsAfterHarvestProperty, value); }
        }

        /// <summary>Accesseur de la propriété "MeadowDestrEffect".</summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? MeadowDestrEffect
        {
            get { return GetValue(MeadowDestrEffectProperty); }
            set { SetValue(MeadowDestrEffectProperty, value); }
        }

        /// <summary>Accesseur de la propriété "PreviousMineralisation".</summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? PreviousMineralisation
        {
            get { return GetValue(PreviousMineralisationProperty); }
            set { SetValue(PreviousMineralisationProperty, value); }
        }

        /// <summary>Accesseur de la propriété "UndersownCropEffectContent".</summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? UndersownCropEffectContent
        {
            get { return GetValue(UndersownCropEffectContentProperty); }
            set { SetValue(UndersownCropEffectContentProperty, value); }
        }

        /// <summary>Accesseur de la propriété "RemainsAfterWinter".</summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? RemainsAfterWinter
        {
            get { return GetValue(RemainsAfterWinterProperty); }
            set { SetValue(RemainsAfterWinterProperty, value); }
        }

        /// <summary>Accesseur de la propriété "PastureIntake".</summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? PastureIntake
        {
            get { return GetValue(PastureIntakeProperty); }
            set { SetValue(PastureIntakeProperty, value); }
        }

        /// <summary>Accesseur de la propriété "PulseCropEffect".</summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? PulseCropEffect
        {
            get { return GetValue(PulseCropEffectProperty); }
            set { SetValue(PulseCropEffectProperty, value); }
        }

        /// <summary>Accesseur de la propriété "HumusMineralisation".</summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? HumusMineralisation
        {
            get { return GetValue(HumusMineralisationProperty); }
            set { SetValue(HumusMineralisationProperty, value); }
        }

        /// <summary>Accesseur de la propriété "IrrigationIntakes".</summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? IrrigationIntakes
        {
            get { return GetValue(IrrigationIntakesProperty); }
            set { SetValue(IrrigationIntakesProperty, value); }
        }

        /// <summary>Accesseur de la propriété "SoilSupplies".</summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? SoilSupplies
        {
            get { return GetValue(SoilSuppliesProperty); }
            set { SetValue(SoilSuppliesProperty, value); }
        }

        /// <summary>Accesseur de la propriété "AppCoeffUse".</summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? AppCoeffUse
        {
            get { return GetValue(AppCoeffUseProperty); }
            set { SetValue(AppCoeffUseProperty, value); }
        }

        /// <summary>Accesseur de la propriété "NeedsCoeff".</summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? NeedsCoeff
        {
            get { return GetValue(NeedsCoeffProperty); }
            set { SetValue(NeedsCoeffProperty, value); }
        }

        /// <summary>Accesseur de la propriété "MeadowInclusiveDoseCoeff".</summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? MeadowInclusiveDoseCoeff
        {
            get { return GetValue(MeadowInclusiveDoseCoeffProperty); }
            set { SetValue(MeadowInclusiveDoseCoeffProperty, value); }
        }

        /// <summary>Accesseur de la propriété "NeedsKindCode".</summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string NeedsKindCode
        {
            get { return GetValue(NeedsKindCodeProperty); }
            set { SetValue(NeedsKindCodeProperty, value); }
        }

        /// <summary>Accesseur de la propriété "PrevOrgMatterIntakeEffect".</summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? PrevOrgMatterIntakeEffect
        {
            get { return GetValue(PrevOrgMatterIntakeEffectProperty); }
            set { SetValue(PrevOrgMatterIntakeEffectProperty, value); }
        }

        /// <summary>Accesseur de la propriété "MeadowNExported".</summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? MeadowNExported
        {
            get { return GetValue(MeadowNExportedProperty); }
            set { SetValue(MeadowNExportedProperty, value); }
        }

        /// <summary>Accesseur de la propriété "TheoricDoseBeforeIntake".</summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? TheoricDoseBeforeIntake
        {
            get { return GetValue(TheoricDoseBeforeIntakeProperty); }
            set { SetValue(TheoricDoseBeforeIntakeProperty, value); }
        }

        /// <summary>Accesseur de la propriété "FrostRivenPulseCropAssociated".</summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? FrostRivenPulseCropAssociated
        {
            get { return GetValue(FrostRivenPulseCropAssociatedProperty); }
            set { SetValue(FrostRivenPulseCropAssociatedProperty, value); }
        }

        /// <summary>Accesseur de la propriété "AutumnNIntakeAfterNBalanceStartContent".</summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? AutumnNIntakeAfterNBalanceStartContent
        {
            get { return GetValue(AutumnNIntakeAfterNBalanceStartContentProperty); }
            set { SetValue(AutumnNIntakeAfterNBalanceStartContentProperty, value); }
        }

        /// <summary>Accesseur de la propriété "IsInclusiveDoseModified".</summary>
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? IsInclusiveDoseModified
        {
            get { return GetValue(IsInclusiveDoseModifiedProperty); }
            set { SetValue(IsInclusiveDoseModifiedProperty, value); }
        }

        #endregion
    }
}
