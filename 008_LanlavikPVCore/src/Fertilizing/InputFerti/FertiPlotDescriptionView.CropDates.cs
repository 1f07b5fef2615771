using System;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Fertilizing.InputFerti
{
    /// <summary>Vue sur la description de parcelle utilisée en saisie fertilisation </summary>
    public partial class FertiPlotDescriptionView : EntityViewBase<FertiPlotDescription>
    {
		/// <summary>Identifiant des résidus de l'avant-dernière culture </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<int> PenultimateResiduesId
        {
            get
            {
                 return this.GetValue<System.Nullable<int>>(PenultimateResiduesIdProperty);
            }
            set
            {
                this.SetValue<System.Nullable<int>>(PenultimateResiduesIdProperty, value);
            }
        }
		/// <summary>Type de sol </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Guid> SoilKindId
        {
            get
            {
                 return this.GetValue<System.Nullable<System.Guid>>(SoilKindIdProperty);
            }
            set
            {
                this.SetValue<System.Nullable<System.Guid>>(SoilKindIdProperty, value);
            }
        }
		/// <summary>Source de la règle de calcul des reliquats </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public PV.Common.Fertilizing.FertiDataSourceKind RemainsDataSourceKind
        {
            get
            {
                 return this.GetValue<Lanlavik.PV.Common.Fertilizing.FertiDataSourceKind>(RemainsDataSourceKindProperty);
            }
            set
            {
                this.SetValue<Lanlavik.PV.Common.Fertilizing.FertiDataSourceKind>(RemainsDataSourceKindProperty, value);
            }
        }
		/// <summary>Identifiant de la culture gérée dans la table Crop </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Guid> PreviousCropId
        {
            get
            {
                 return this.GetValue<System.Nullable<System.Guid>>(PreviousCropIdProperty);
            }
            set
            {
                this.SetValue<System.Nullable<System.Guid>>(PreviousCropIdProperty, value);
            }
        }
		/// <summary>Caractère obsolète : Identifiant de la culture gérée dans la table Crop </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Guid> PenultimateCropId
        {
            get
            {
                 return this.GetValue<System.Nullable<System.Guid>>(PenultimateCropIdProperty);
            }
            set
            {
                this.SetValue<System.Nullable<System.Guid>>(PenultimateCropIdProperty, value);
            }
        }
		/// <summary>Identifiant de la culture intermédiaire gérée dans la table Crop </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Guid> UndersownCropId
        {
            get
            {
                 return this.GetValue<System.Nullable<System.Guid>>(UndersownCropIdProperty);
            }
            set
            {
                this.SetValue<System.Nullable<System.Guid>>(UndersownCropIdProperty, value);
            }
        }
		/// <summary>Profondeur du sol </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> SoilDepth
        {
            get
            {
                 return this.GetValue<System.Nullable<decimal>>(SoilDepthProperty);
            }
            set
            {
                this.SetValue<System.Nullable<decimal>>(SoilDepthProperty, value);
            }
        }
		/// <summary>Teneur moyenne en cailloux de la couche arable </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> LittleStoneContent
        {
            get
            {
                 return this.GetValue<System.Nullable<decimal>>(LittleStoneContentProperty);
            }
            set
            {
                this.SetValue<System.Nullable<decimal>>(LittleStoneContentProperty, value);
            }
        }
		/// <summary>La parcelle est irriguée </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<bool> IsIrrigated
        {
            get
            {
                 return this.GetValue<System.Nullable<bool>>(IsIrrigatedProperty);
            }
            set
            {
                this.SetValue<System.Nullable<bool>>(IsIrrigatedProperty, value);
            }
        }
		/// <summary>Quantité d'eau moyenne apportée par l'irrigation (en mm) </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> IrrigationQuantity
        {
            get
            {
                 return this.GetValue<System.Nullable<decimal>>(IrrigationQuantityProperty);
            }
            set
            {
                this.SetValue<System.Nullable<decimal>>(IrrigationQuantityProperty, value);
            }
        }
		/// <summary>Concentration moyenne en nitrates de l'eau d'irrigation (en mg N03-N/l) </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> IrrigationConcentrationNO3
        {
            get
            {
                 return this.GetValue<System.Nullable<decimal>>(IrrigationConcentrationNO3Property);
            }
            set
            {
                this.SetValue<System.Nullable<decimal>>(IrrigationConcentrationNO3Property, value);
            }
        }
		/// <summary>Concentration moyenne en phosphores de l'eau d'irrigation (en mg P2O5/l) </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> IrrigationConcentrationP2O5
        {
            get
            {
                 return this.GetValue<System.Nullable<decimal>>(IrrigationConcentrationP2O5Property);
            }
            set
            {
                this.SetValue<System.Nullable<decimal>>(IrrigationConcentrationP2O5Property, value);
            }
        }
		/// <summary>Case cochée </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<bool> IsChecked
        {
            get
            {
                 return this.GetValue<System.Nullable<bool>>(IsCheckedProperty);
            }
            set
            {
                this.SetValue<System.Nullable<bool>>(IsCheckedProperty, value);
            }
        }
		/// <summary>Date de semis de la culture intermédiaire </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.DateTime> UndersownCropSowingDate
        {
            get
            {
                 return this.GetValue<System.Nullable<System.DateTime>>(UndersownCropSowingDateProperty);
            }
            set
            {
                this.SetValue<System.Nullable<System.DateTime>>(UndersownCropSowingDateProperty, value);
            }
        }
		/// <summary>Date de destruction de la culture intermédiaire </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.DateTime> UndersownCropDestructionDate
        {
            get
            {
                 return this.GetValue<System.Nullable<System.DateTime>>(UndersownCropDestructionDateProperty);
            }
            set
            {
                this.SetValue<System.Nullable<System.DateTime>>(UndersownCropDestructionDateProperty, value);
            }
        }
		/// <summary>Rendement objectif </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> ObjectiveYield
        {
            get
            {
                 return this.GetValue<System.Nullable<decimal>>(ObjectiveYieldProperty);
            }
            set
            {
                this.SetValue<System.Nullable<decimal>>(ObjectiveYieldProperty, value);
            }
        }
		/// <summary>Rendement théorique </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> TheoricYield
        {
            get
            {
                 return this.GetValue<System.Nullable<decimal>>(TheoricYieldProperty);
            }
            set
            {
                this.SetValue<System.Nullable<decimal>>(TheoricYieldProperty, value);
            }
        }
		/// <summary>Identifiant de la variété de la culture dans cet assolement [objectif ou estimé] </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Guid> VarietyId
        {
            get
            {
                 return this.GetValue<System.Nullable<System.Guid>>(VarietyIdProperty);
            }
            set
            {
                this.SetValue<System.Nullable<System.Guid>>(VarietyIdProperty, value);
            }
        }
		/// <summary>Identifiant de la variété de la parcelle </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Guid> PlotVarietyId
        {
            get
            {
                 return this.GetValue<System.Nullable<System.Guid>>(PlotVarietyIdProperty);
            }
            set
            {
                this.SetValue<System.Nullable<System.Guid>>(PlotVarietyIdProperty, value);
            }
        }
		/// <summary>Identifiant de la destination de la culture dans cet assolement </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Guid> VarietyOutletId
        {
            get
            {
                 return this.GetValue<System.Nullable<System.Guid>>(VarietyOutletIdProperty);
            }
            set
            {
                this.SetValue<System.Nullable<System.Guid>>(VarietyOutletIdProperty, value);
            }
        }
		/// <summary>Date de récolte [objectif ou estimé] </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.DateTime> HarvestingDate
        {
            get
            {
                 return this.GetValue<System.Nullable<System.DateTime>>(HarvestingDateProperty);
            }
            set
            {
                this.SetValue<System.Nullable<System.DateTime>>(HarvestingDateProperty, value);
            }
        }
		/// <summary>Date de récolte passée </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.DateTime> PreviousHarvestingDate
        {
            get
            {
                 return this.GetValue<System.Nullable<System.DateTime>>(PreviousHarvestingDateProperty);
            }
            set
            {
                this.SetValue<System.Nullable<System.DateTime>>(PreviousHarvestingDateProperty, value);
            }
        }
		/// <summary>Date de début du bilan azoté </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.DateTime> NBalanceStartingDate
        {
            get
            {
                 return this.GetValue<System.Nullable<System.DateTime>>(NBalanceStartingDateProperty);
            }
            set
            {
                this.SetValue<System.Nullable<System.DateTime>>(NBalanceStartingDateProperty, value);
            }
        }
		/// <summary>Date de début du bilan azoté de l'assolement précédent </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.DateTime> PrevNBalanceStartingDate
        {
            get
            {
                 return this.GetValue<System.Nullable<System.DateTime>>(PrevNBalanceStartingDateProperty);
            }
            set
            {
                this.SetValue<System.Nullable<System.DateTime>>(PrevNBalanceStartingDateProperty, value);
            }
        }
		/// <summary>Date de défanage </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.DateTime> HaulmStrippingDate
        {
            get
            {
                 return this.GetValue<System.Nullable<System.DateTime>>(HaulmStrippingDateProperty);
            }
            set
            {
                this.SetValue<System.Nullable<System.DateTime>>(HaulmStrippingDateProperty, value);
            }
        }
		/// <summary>Densité au début du bilan azoté </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> NBalanceStartDensity
        {
            get
            {
                 return this.GetValue<System.Nullable<decimal>>(NBalanceStartDensityProperty);
            }
            set
            {
                this.SetValue<System.Nullable<decimal>>(NBalanceStartDensityProperty, value);
            }
        }
		/// <summary>Azote absorbé [bilan azoté céréales] </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> NAbsorbedCereals
        {
            get
            {
                 return this.GetValue<System.Nullable<decimal>>(NAbsorbedCerealsProperty);
            }
            set
            {
                this.SetValue<System.Nullable<decimal>>(NAbsorbedCerealsProperty, value);
            }
        }
		/// <summary>Azote absorbé [bilan azoté lin] </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> NAbsorbedLin
        {
            get
            {
                 return this.GetValue<System.Nullable<decimal>>(NAbsorbedLinProperty);
            }
            set
            {
                this.SetValue<System.Nullable<decimal>>(NAbsorbedLinProperty, value);
            }
        }
		/// <summary>Stade de développement du lin au début du bilan azoté </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Guid> LinNBalanceStartDevelopmentId
        {
            get
            {
                 return this.GetValue<System.Nullable<System.Guid>>(LinNBalanceStartDevelopmentIdProperty);
            }
            set
            {
                this.SetValue<System.Nullable<System.Guid>>(LinNBalanceStartDevelopmentIdProperty, value);
            }
        }
		/// <summary>Azote absorbé [bilan azoté colza] </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> NAbsorbedCanola
        {
            get
            {
                 return this.GetValue<System.Nullable<decimal>>(NAbsorbedCanolaProperty);
            }
            set
            {
                this.SetValue<System.Nullable<decimal>>(NAbsorbedCanolaProperty, value);
            }
        }
		/// <summary>MF du colza en début d'hiver </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> CanolaFreshWeightBegWinter
        {
            get
            {
                 return this.GetValue<System.Nullable<decimal>>(CanolaFreshWeightBegWinterProperty);
            }
            set
            {
                this.SetValue<System.Nullable<decimal>>(CanolaFreshWeightBegWinterProperty, value);
            }
        }
		/// <summary>MF du colza en sortie d'hiver </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> CanolaFreshWeightEndWinter
        {
            get
            {
                 return this.GetValue<System.Nullable<decimal>>(CanolaFreshWeightEndWinterProperty);
            }
            set
            {
                this.SetValue<System.Nullable<decimal>>(CanolaFreshWeightEndWinterProperty, value);
            }
        }
		/// <summary>Rendement de la récolte précédente </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> PreviousYield
        {
            get
            {
                 return this.GetValue<System.Nullable<decimal>>(PreviousYieldProperty);
            }
            set
            {
                this.SetValue<System.Nullable<decimal>>(PreviousYieldProperty, value);
            }
        }
		/// <summary>Caractère obsolète - Rendement de l'avant-dernière culture </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> PenultimateYield
        {
            get
            {
                 return this.GetValue<System.Nullable<decimal>>(PenultimateYieldProperty);
            }
            set
            {
                this.SetValue<System.Nullable<decimal>>(PenultimateYieldProperty, value);
            }
        }
		/// <summary>Date de semis </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.DateTime> SowingDate
        {
            get
            {
                 return this.GetValue<System.Nullable<System.DateTime>>(SowingDateProperty);
            }
            set
            {
                this.SetValue<System.Nullable<System.DateTime>>(SowingDateProperty, value);
            }
        }
		/// <summary>Date de destruction </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.DateTime> DestructionDate
        {
            get
            {
                 return this.GetValue<System.Nullable<System.DateTime>>(DestructionDateProperty);
            }
            set
            {
                this.SetValue<System.Nullable<System.DateTime>>(DestructionDateProperty, value);
            }
        }
		/// <summary>Date de la dernière destruction </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.DateTime> PreviousDestructionDate
        {
            get
            {
                 return this.GetValue<System.Nullable<System.DateTime>>(PreviousDestructionDateProperty);
            }
            set
            {
                this.SetValue<System.Nullable<System.DateTime>>(PreviousDestructionDateProperty, value);
            }
        }
		/// <summary>Caractère obsolète - Date de l'avant-dernière destruction </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.DateTime> PenultimateDestructionDate
        {
            get
            {
                 return this.GetValue<System.Nullable<System.DateTime>>(PenultimateDestructionDateProperty);
            }
            set
            {
                this.SetValue<System.Nullable<System.DateTime>>(PenultimateDestructionDateProperty, value);
            }
        }
		/// <summary>Prairie - Année de la dernière destruction au cours des 10 dernières années </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<short> MeadowDestrSince10Years
        {
            get
            {
                 return this.GetValue<System.Nullable<short>>(MeadowDestrSince10YearsProperty);
            }
            set
            {
                this.SetValue<System.Nullable<short>>(MeadowDestrSince10YearsProperty, value);
            }
        }
		/// <summary>Date de l'analyse des résidus </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.DateTime> ResiduAnalysisDate
        {
            get
            {
                 return this.GetValue<System.Nullable<System.DateTime>>(ResiduAnalysisDateProperty);
            }
            set
            {
                this.SetValue<System.Nullable<System.DateTime>>(ResiduAnalysisDateProperty, value);
            }
        }
		/// <summary>Reliquat estimé </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> EstimatedRemains
        {
            get
            {
                 return this.GetValue<System.Nullable<decimal>>(EstimatedRemainsProperty);
            }
            set
            {
                this.SetValue<System.Nullable<decimal>>(EstimatedRemainsProperty, value);
            }
        }
		/// <summary>Reliquats en N-NO3 à l'analyse de sol - horizon 1 </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> InputRemainsNO3Horizon1
        {
            get
            {
                 return this.GetValue<System.Nullable<decimal>>(InputRemainsNO3Horizon1Property);
            }
            set
            {
                this.SetValue<System.Nullable<decimal>>(InputRemainsNO3Horizon1Property, value);
            }
        }
		/// <summary>Reliquats en N-NO3 à l'analyse de sol - horizon 2 </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> InputRemainsNO3Horizon2
        {
            get
            {
                 return this.GetValue<System.Nullable<decimal>>(InputRemainsNO3Horizon2Property);
            }
            set
            {
                this.SetValue<System.Nullable<decimal>>(InputRemainsNO3Horizon2Property, value);
            }
        }
		/// <summary>Reliquats en N-NO3 à l'analyse de sol - horizon 3 </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> InputRemainsNO3Horizon3
        {
            get
            {
                 return this.GetValue<System.Nullable<decimal>>(InputRemainsNO3Horizon3Property);
            }
            set
            {
                this.SetValue<System.Nullable<decimal>>(InputRemainsNO3Horizon3Property, value);
            }
        }
		/// <summary>Reliquats en N-NO3 à l'analyse de sol - horizon 4 </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> InputRemainsNO3Horizon4
        {
            get
            {
                 return this.GetValue<System.Nullable<decimal>>(InputRemainsNO3Horizon4Property);
            }
            set
            {
                this.SetValue<System.Nullable<decimal>>(InputRemainsNO3Horizon4Property, value);
            }
        }
		/// <summary>Reliquats en N-NH4 à l'analyse de sol - horizon 1 </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> InputRemainsNH4Horizon1
        {
            get
            {
                 return this.GetValue<System.Nullable<decimal>>(InputRemainsNH4Horizon1Property);
            }
            set
            {
                this.SetValue<System.Nullable<decimal>>(InputRemainsNH4Horizon1Property, value);
            }
        }
    }
}
