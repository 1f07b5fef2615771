namespace Lanlavik.PV.Core.Import.WizardImport {
    
    
    /// <summary>
    /// Vue de l'entité 'PlotRecognition' permettant l’accès et la modification de ses données.
    /// </summary>
    public partial class PlotRecognitionView : RecognitionBaseView<Lanlavik.PV.Common.Import.PlotRecognition> {
        
        /// <summary>
        /// Instance de cette entité.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Import.PlotRecognition, PlotRecognitionView> PlotRecognitionViewInstance = new Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Import.PlotRecognition, PlotRecognitionView>();
        
        /// <summary>
        /// Propriété 'LocalId' : 
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.PlotRecognition, PlotRecognitionView, System.Guid> LocalIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.PlotRecognition, PlotRecognitionView, System.Guid>("LocalId");
        
        /// <summary>
        /// Propriété 'PlotId' : Identifiant de la parcelle dans le plan
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.PlotRecognition, PlotRecognitionView, System.Nullable<System.Guid>> PlotIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.PlotRecognition, PlotRecognitionView, System.Nullable<System.Guid>>("PlotId");
        
        /// <summary>
        /// Propriété 'TechnicalId' : Identifiant de l'îlot technique dans le plan
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.PlotRecognition, PlotRecognitionView, System.Nullable<System.Guid>> TechnicalIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.PlotRecognition, PlotRecognitionView, System.Nullable<System.Guid>>("TechnicalId");
        
        /// <summary>
        /// Propriété 'Code' : Code de la parcelle ou de l'îlot technique dans le plan
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.PlotRecognition, PlotRecognitionView, System.String> CodeProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.PlotRecognition, PlotRecognitionView, System.String>("Code");
        
        /// <summary>
        /// Propriété 'CodeSiexCrop' : Code de la culture de la parcelle (SIEX)
        /// Concept : CadastralPlot:c_carac_CropYield
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.PlotRecognition, PlotRecognitionView, System.String> CodeSiexCropProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.PlotRecognition, PlotRecognitionView, System.String>("CodeSiexCrop");
        
        /// <summary>
        /// Propriété 'FarmId' : Identifiant de l'exploitation à laquelle la parcelle ou l'îlot technique appartient.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.PlotRecognition, PlotRecognitionView, System.Guid> FarmIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.PlotRecognition, PlotRecognitionView, System.Guid>("FarmId");
        
        /// <summary>
        /// Propriété 'HarvestYearId' : Identifiant de l'année de récolte concernant la parcelle ou l'îlot technique.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.PlotRecognition, PlotRecognitionView, System.Guid> HarvestYearIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.PlotRecognition, PlotRecognitionView, System.Guid>("HarvestYearId");
        
        /// <summary>
        /// Propriété 'IsTrace' : Est tracée
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.PlotRecognition, PlotRecognitionView, System.Nullable<bool>> IsTraceProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.PlotRecognition, PlotRecognitionView, System.Nullable<bool>>("IsTrace");
        
        /// <summary>
        /// Propriété 'PACNumber' : Numéro PAC
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.PlotRecognition, PlotRecognitionView, System.String> PACNumberProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.PlotRecognition, PlotRecognitionView, System.String>("PACNumber");
        
        /// <summary>
        /// Propriété 'IsletCode' : 
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.PlotRecognition, PlotRecognitionView, System.String> IsletCodeProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.PlotRecognition, PlotRecognitionView, System.String>("IsletCode");
        
        /// <summary>
        /// Propriété 'ExternalId' : Identifiant externe du plan concepteur
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.PlotRecognition, PlotRecognitionView, System.String> ExternalIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.PlotRecognition, PlotRecognitionView, System.String>("ExternalId");
        
        /// <summary>
        /// Propriété 'PVPlotKind' : Genre de la parcelle ou de l’îlot technique
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.PlotRecognition, PlotRecognitionView, System.Nullable<int>> PVPlotKindProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.PlotRecognition, PlotRecognitionView, System.Nullable<int>>("PVPlotKind");
        
        /// <summary>
        /// Propriété 'MapObjectId' : 
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.PlotRecognition, PlotRecognitionView, System.Guid> MapObjectIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.PlotRecognition, PlotRecognitionView, System.Guid>("MapObjectId");
        
        /// <summary>
        /// Propriété 'Name' : Libellé de la parcelle ou de l’îlot technique
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.PlotRecognition, PlotRecognitionView, System.String> NameProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.PlotRecognition, PlotRecognitionView, System.String>("Name");
        
        /// <summary>
        /// Propriété 'CropId' : Identifiant de la culture rattachée à la parcelle ou l’îlot technique
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.PlotRecognition, PlotRecognitionView, System.Guid> CropIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.PlotRecognition, PlotRecognitionView, System.Guid>("CropId");
        
        /// <summary>
        /// Propriété 'VarietyId' : Identifiant de la variété de la culture rattachée à la parcelle ou l’îlot technique
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.PlotRecognition, PlotRecognitionView, System.Guid> VarietyIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.PlotRecognition, PlotRecognitionView, System.Guid>("VarietyId");
        
        /// <summary>
        /// Propriété 'SowingDate' : Date de semis
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.PlotRecognition, PlotRecognitionView, System.Nullable<System.DateTime>> SowingDateProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.PlotRecognition, PlotRecognitionView, System.Nullable<System.DateTime>>("SowingDate");
        
        /// <summary>
        /// Propriété 'HarvestingDate' : Date de recolte
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.PlotRecognition, PlotRecognitionView, System.Nullable<System.DateTime>> HarvestingDateProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.PlotRecognition, PlotRecognitionView, System.Nullable<System.DateTime>>("HarvestingDate");
        
        /// <summary>
        /// Propriété 'CadastralPlotDGC' : DGC Identifiant la parcelle de cadastre
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.PlotRecognition, PlotRecognitionView, System.String> CadastralPlotDGCProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.PlotRecognition, PlotRecognitionView, System.String>("CadastralPlotDGC");
        
        /// <summary>
        /// Propriété 'CuadernoPlotKind' : Genre de la parcelle cultivée
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.PlotRecognition, PlotRecognitionView, System.Nullable<int>> CuadernoPlotKindProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.PlotRecognition, PlotRecognitionView, System.Nullable<int>>("CuadernoPlotKind");
        
        /// <summary>
        /// Propriété 'DGCCropBeginDate' : DGC Date de début d'affectation de la culture à la parcelle.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.PlotRecognition, PlotRecognitionView, System.Nullable<System.DateTime>> DGCCropBeginDateProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.PlotRecognition, PlotRecognitionView, System.Nullable<System.DateTime>>("DGCCropBeginDate");
        
        /// <summary>
        /// Propriété 'Traceability' : Traçabilité : entités, id, valeurs, operation
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.PlotRecognition, PlotRecognitionView, System.String> TraceabilityProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.PlotRecognition, PlotRecognitionView, System.String>("Traceability");
        
        /// <summary>
        /// Référence de la propriété 'LocalId'.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid LocalId {
            get {
                return this.GetValue(LocalIdProperty);
            }
            set {
                this.SetValue(LocalIdProperty, value);
            }
        }
        
        /// <summary>
        /// Référence de la propriété 'PlotId'.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Guid> PlotId {
            get {
                return this.GetValue(PlotIdProperty);
            }
            set {
                this.SetValue(PlotIdProperty, value);
            }
        }
        
        /// <summary>
        /// Référence de la propriété 'TechnicalId'.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Guid> TechnicalId {
            get {
                return this.GetValue(TechnicalIdProperty);
            }
            set {
                this.SetValue(TechnicalIdProperty, value);
            }
        }
        
        /// <summary>
        /// Référence de la propriété 'Code'.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Code {
            get {
                return this.GetValue(CodeProperty);
            }
            set {
                this.SetValue(CodeProperty, value);
            }
        }
        
        /// <summary>
        /// Référence de la propriété 'CodeSiexCrop'.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string CodeSiexCrop {
            get {
                return this.GetValue(CodeSiexCropProperty);
            }
            set {
                this.SetValue(CodeSiexCropProperty, value);
            }
        }
        
        /// <summary>
        /// Référence de la propriété 'FarmId'.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid FarmId {
            get {
                return this.GetValue(FarmIdProperty);
            }
            set {
                this.SetValue(FarmIdProperty, value);
            }
        }
        
        /// <summary>
        /// Référence de la propriété 'HarvestYearId'.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid HarvestYearId {
            get {
                return this.GetValue(HarvestYearIdProperty);
            }
            set {
                this.SetValue(HarvestYearIdProperty, value);
            }
        }
        
        /// <summary>
        /// Référence de la propriété 'IsTrace'.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<bool> IsTrace {
            get {
                return this.GetValue(IsTraceProperty);
            }
            set {
                this.SetValue(IsTraceProperty, value);
            }
        }
        
        /// <summary>
        /// Référence de la propriété 'PACNumber'.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string PACNumber {
            get {
                return this.GetValue(PACNumberProperty);
            }
            set {
                this.SetValue(PACNumberProperty, value);
            }
        }
        
        /// <summary>
        /// Référence de la propriété 'IsletCode'.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string IsletCode {
            get {
                return this.GetValue(IsletCodeProperty);
            }
            set {
                this.SetValue(IsletCodeProperty, value);
            }
        }
        
        /// <summary>
        /// Référence de la propriété 'ExternalId'.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string ExternalId {
            get {
                return this.GetValue(ExternalIdProperty);
            }
            set {
                this.SetValue(ExternalIdProperty, value);
            }
        }
        
        /// <summary>
        /// Référence de la propriété 'PVPlotKind'.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<int> PVPlotKind {
            get {
                return this.GetValue(PVPlotKindProperty);
            }
            set {
                this.SetValue(PVPlotKindProperty, value);
            }
        }
        
        /// <summary>
        /// Référence de la propriété 'MapObjectId'.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid MapObjectId {
            get {
                return this.GetValue(MapObjectIdProperty);
            }
            set {
                this.SetValue(MapObjectIdProperty, value);
            }
        }
        
        /// <summary>
        /// Référence de la propriété 'Name'.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Name {
            get {
                return this.GetValue(NameProperty);
            }
            set {
                this.SetValue(NameProperty, value);
            }
        }
        
        /// <summary>
        /// Référence de la propriété 'CropId'.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid CropId {
            get {
                return this.GetValue(CropIdProperty);
            }
            set {
                this.SetValue(CropIdProperty, value);
            }
        }
        
        /// <summary>
        /// Référence de la propriété 'VarietyId'.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid VarietyId {
            get {
                return this.GetValue(VarietyIdProperty);
            }
            set {
                this.SetValue(VarietyIdProperty, value);
            }
        }
        
        /// <summary>
        /// Référence de la propriété 'SowingDate'.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.DateTime> SowingDate {
            get {
                return this.GetValue(SowingDateProperty);
            }
            set {
                this.SetValue(SowingDateProperty, value);
            }
        }
        
        /// <summary>
        /// Référence de la propriété 'HarvestingDate'.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.DateTime> HarvestingDate {
            get {
                return this.GetValue(HarvestingDateProperty);
            }
            set {
                this.SetValue(HarvestingDateProperty, value);
            }
        }
        
        /// <summary>
        /// Référence de la propriété 'CadastralPlotDGC'.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string CadastralPlotDGC {
            get {
                return this.GetValue(CadastralPlotDGCProperty);
            }
            set {
                this.SetValue(CadastralPlotDGCProperty, value);
            }
        }
        
        /// <summary>
        /// Référence de la propriété 'CuadernoPlotKind'.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<int> CuadernoPlotKind {
            get {
                return this.GetValue(CuadernoPlotKindProperty);
            }
            set {
                this.SetValue(CuadernoPlotKindProperty, value);
            }
        }
        
        /// <summary>
        /// Référence de la propriété 'DGCCropBeginDate'.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.DateTime> DGCCropBeginDate {
            get {
                return this.GetValue(DGCCropBeginDateProperty);
            }
            set {
                this.SetValue(DGCCropBeginDateProperty, value);
            }
        }
        
        /// <summary>
        /// Référence de la propriété 'Traceability'.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Traceability {
            get {
                return this.GetValue(TraceabilityProperty);
            }
            set {
                this.SetValue(TraceabilityProperty, value);
            }
        }
    }
}
