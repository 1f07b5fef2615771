using System;
using System.ServiceModel;
using System.Windows;
using Lanlavik.Windows;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Rights;
using System.CodeDom.Compiler;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Core.Parcels.Plot.InputPlot
{
    /// <summary>
    /// Classe de gestion de l'entité 'CropPlot (MWC)'
    /// </summary>
    public partial class PlotCropView : Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Parcels.Plot.PlotCrop>
    {
        /// <summary>
        /// Champ d'instance qui represente l'identifiant de la culture
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView> PlotCropViewInstance = new EntityInstanceProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView>();
        /// <summary>
        /// Champ propriété qui represente l'identifiant de la culture
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, System.Nullable<Guid>> CropIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, System.Nullable<Guid>>("CropId");
        /// <summary>
        /// Champ propriété qui represente l'identifiant de la culture CIPAN du couvert
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, System.Nullable<Guid>> FertiCropIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, System.Nullable<Guid>>("FertiCropId");
        /// <summary>
        /// Champ propriété qui contient le nom de la culture
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, System.String> CropNameProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, System.String>("CropName");
        /// <summary>
        /// Champ propriété qui represente si la culture est pérenne ou non
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, System.Nullable<System.Int16>> IsCropPerennialProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, System.Nullable<System.Int16>>("IsCropPerennial");
        /// <summary>
        /// Champ propriété qui contient l'identifiant de la variété de la culture
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, System.Nullable<Guid>> VarietyIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, System.Nullable<Guid>>("VarietyId");
        /// <summary>
        /// Champ propriété qui contient le rendement
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, System.Nullable<System.Decimal>> ObjectiveYieldProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, System.Nullable<System.Decimal>>("ObjectiveYield");
        /// <summary>
        /// Champ propriété qui contient l'identifiant de l'unité de mesure du rendement objectif
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, System.Nullable<Guid>> YieldUnitIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, System.Nullable<Guid>>("YieldUnitId");
        /// <summary>
        /// Champ propriété qui contient la date d'estimation de semis, prévue en intercalaire sur parcelle principale ou tache de sol
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, System.Nullable<System.DateTime>> EstimatedSowingDateProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, System.Nullable<System.DateTime>>("EstimatedSowingDate");
        /// <summary>
        /// Champ propriété qui contient la date de semis
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, System.Nullable<System.DateTime>> SowingDateProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, System.Nullable<System.DateTime>>("SowingDate");
        /// <summary>
        /// Champ propriété qui contient indique si la date de semis est verrouillée
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, System.Nullable<System.Int16>> IsSowingDateLockedProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, System.Nullable<System.Int16>>("IsSowingDateLocked");
        /// <summary>
        /// Champ propriété qui contient la date d'estimation de récolte, prévue en sur sol associé à une parcelle intercalaire ou en intercalaire de couvert
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, System.Nullable<System.DateTime>> EstimatedHarvestingDateProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, System.Nullable<System.DateTime>>("EstimatedHarvestingDate");
        /// <summary>
        /// Champ propriété qui contient la date de récolte
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, System.Nullable<System.DateTime>> HarvestingDateProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, System.Nullable<System.DateTime>>("HarvestingDate");
        /// <summary>
        /// Champ propriété qui contient indique si la date de récolte est verrouillée
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, System.Nullable<System.Int16>> IsHarvestingDateLockedProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, System.Nullable<System.Int16>>("IsHarvestingDateLocked");
        /// <summary>
        /// Champ propriété qui contient la date d'estimation de destruction, prévue en intercalaire sur parcelle principale ou tache de sol
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, System.Nullable<System.DateTime>> EstimatedDestructionDateProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, System.Nullable<System.DateTime>>("EstimatedDestructionDate");
        /// <summary>
        /// Champ propriété qui contient la date de destruction
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, System.Nullable<System.DateTime>> DestructionDateProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, System.Nullable<System.DateTime>>("DestructionDate");
        /// <summary>
        /// Champ propriété qui contient l'identifiant de la destination de la culture
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, System.Nullable<System.Int32>> CropDestinationIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, System.Nullable<System.Int32>>("CropDestinationId");
        /// <summary>
        /// Champ propriété qui indique si la culture est pâturée par des vaches laitières
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, System.Nullable<System.Boolean>> IsGrazedByDairyCowsProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, System.Nullable<System.Boolean>>("IsGrazedByDairyCows");
        /// <summary>
        /// Champ propriété qui contient l'identifiant de l'aspect associé à la culture
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, System.Nullable<Guid>> AspectIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, System.Nullable<Guid>>("AspectId");
        /// <summary>
        /// Champ propriété qui contient l'identifiant de l'espèce botanique associé à la culture
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, System.Nullable<System.Int32>> BotanicalSpeciesIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, System.Nullable<System.Int32>>("BotanicalSpeciesId");
        /// <summary>
        /// Champ propriété qui contient le rendement réalisé
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, System.Nullable<System.Decimal>> RealizedYieldProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, System.Nullable<System.Decimal>>("RealizedYield");
        /// <summary>
        /// Champ propriété qui contient l'identifiant de l'unité de mesure du rendement réalisé
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, System.Nullable<Guid>> RealizedYieldUnitIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, System.Nullable<Guid>>("RealizedYieldUnitId");
        /// <summary>
        /// Champ propriété qui indique si le  rendement réalisé est verrouillé
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, System.Nullable<System.Int16>> IsRealizedYieldLockedProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, System.Nullable<System.Int16>>("IsRealizedYieldLocked");
        /// <summary>
        /// Champ référence qui represente l'historique des rendements
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, Lanlavik.PV.Common.Parcels.Plot.PlotYieldHistory, PlotYieldHistoryView> YieldHistoryProperty = new EntityReferenceProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, Lanlavik.PV.Common.Parcels.Plot.PlotYieldHistory, PlotYieldHistoryView>("YieldHistory");
        /// <summary>
        /// Champ propriété qui represente l'identifiant de la parcelle associée à la culture.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, System.Guid> MainPlotIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, System.Guid>("MainPlotId");
        /// <summary>
        /// Champ propriété qui contient l'indentifiant de la nature de parcelle associé à la culture
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, System.Nullable<System.Int32>> PVPlotKindIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, System.Nullable<System.Int32>>("PVPlotKindId");
        /// <summary>
        /// Champ propriété qui contient l'identifiant du regain associé à la culture
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, System.Nullable<System.Int32>> RegrowthIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, System.Nullable<System.Int32>>("RegrowthId");
        /// <summary>
        /// Champ propriété qui contient l'identifiant des résidus associé à la culture
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, System.Nullable<System.Int32>> ResiduesIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, System.Nullable<System.Int32>>("ResiduesId");
        /// <summary>
        /// Champ propriété qui contient l'identifiant du mode de destruction associé à la culture
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, System.Nullable<System.Int32>> DestructionModeIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, System.Nullable<System.Int32>>("DestructionModeId");
        /// <summary>
        /// Champ propriété qui contient l'identifiant de l'image de la nature de parcelle associé à la culture
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, System.String> PVPlotKindImageResourceIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, System.String>("PVPlotKindImageResourceId");
        /// <summary>
        /// Champ propriété qui represente la catégorie de rattachement de la culture
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, Lanlavik.PV.Common.Parcels.Plot.AttachmentKind> AttachmentKindProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, Lanlavik.PV.Common.Parcels.Plot.AttachmentKind>("AttachmentKind");
        /// <summary>
        /// Champ propriété qui contient l'identifiant de la culture suivante
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, System.Nullable<Guid>> NextCropIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, System.Nullable<Guid>>("NextCropId");
        /// <summary>
        /// Champ propriété qui contient le rendement des résidus
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, System.Nullable<System.Decimal>> ResidueYieldProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, System.Nullable<System.Decimal>>("ResidueYield");
        /// <summary>
        /// Champ propriété qui contient l'identifiant de l'unité de mesure du rendement des résidus
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, System.Nullable<System.Guid>> ResidueYieldUnitIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, System.Nullable<System.Guid>>("ResidueYieldUnitId");
        /// <summary>
        /// Champ propriété qui contient la qualification des rafles de raisins non évacuées ou exportées vers une cave de transformation
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, System.Nullable<System.Boolean>> IsExportedGrapeStalksProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, System.Nullable<System.Boolean>>("IsExportedGrapeStalks");

        /// <summary>
        /// Propriété 'identifiant' de la culture de la parcelle (CropId)
        /// </summary>
        /// <remarks>Cette propriété est simple</remarks>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<Guid> CropId
        {
            get { return this.GetValue(CropIdProperty); }
            set { this.SetValue(CropIdProperty, value); }
        }

        /// <summary>
        /// Propriété 'identifiant' de la culture CIPAN du couvert (FertiCropId)
        /// </summary>
        /// <remarks>Cette propriété est simple</remarks>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<Guid> FertiCropId
        {
            get { return this.GetValue(FertiCropIdProperty); }
            set { this.SetValue(FertiCropIdProperty, value); }
        }

        /// <summary>
        /// Propriété 'nom' de la culture de la parcelle (CropName)
        /// </summary>
        /// <remarks>Cette propriété est simple</remarks>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.String CropName
        {
            get { return this.GetValue(CropNameProperty); }
            set { this.SetValue(CropNameProperty, value); }
        }

        /// <summary>
        /// Propriété de détermination d'annéee de la culture (IsCropPerennial)
        /// </summary>
        /// <remarks>Cette propriété est simple</remarks>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Int16> IsCropPerennial
        {
            get { return this.GetValue(IsCropPerennialProperty); }
            set { this.SetValue(IsCropPerennialProperty, value); }
        }

        /// <summary>
        /// Propriété 'identifiant' de la variété de la culture (VarietyId)
        /// </summary>
        /// <remarks>Cette propriété est simple</remarks>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<Guid> VarietyId
        {
            get { return this.GetValue(VarietyIdProperty); }
            set { this.SetValue(VarietyIdProperty, value); }
        }

        /// <summary>
        /// Propriété du rendement (ObjectiveYield)
        /// </summary>
        /// <remarks>Cette propriété est simple</remarks>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Decimal> ObjectiveYield
        {
            get { return this.GetValue(ObjectiveYieldProperty); }
            set { this.SetValue(ObjectiveYieldProperty, value); }
        }

        /// <summary>
        /// Propriété 'identifiant' de l'unité de mesure du rendement objectif (YieldUnitId)
        /// </summary>
        /// <remarks>Cette propriété est simple</remarks>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<Guid> YieldUnitId
        {
            get { return this.GetValue(YieldUnitIdProperty); }
            set { this.SetValue(YieldUnitIdProperty, value); }
        }

        /// <summary>
        /// Propriété date estimée de semis (EstimatedSowingDate)
        /// </summary>
        /// <remarks>Cette propriété est simple</remarks>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.DateTime> EstimatedSowingDate
        {
            get { return this.GetValue(EstimatedSowingDateProperty); }
            set { this.SetValue(EstimatedSowingDateProperty, value); }
        }

        /// <summary>
        /// Propriété date de semis (SowingDate)
        /// </summary>
        /// <remarks>Cette propriété est simple</remarks>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.DateTime> SowingDate
        {
            get { return this.GetValue(SowingDateProperty); }
            set { this.SetValue(SowingDateProperty, value); }
        }

        /// <summary>
        /// Propriété de détermination de verrouillage d'édition de la date de semis (IsSowingDateLocked)
        /// </summary>
        /// <remarks>Cette propriété est simple</remarks>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Int16> IsSowingDateLocked
        {
            get { return this.GetValue(IsSowingDateLockedProperty); }
            set { this.SetValue(IsSowingDateLockedProperty, value); }
        }

        /// <summary>
        /// Propriété date estimée de récolte (EstimatedHarvestingDate)
        /// </summary>
        /// <remarks>Cette propriété est simple</remarks>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.DateTime> EstimatedHarvestingDate
        {
            get { return this.GetValue(EstimatedHarvestingDateProperty); }
            set { this.SetValue(EstimatedHarvestingDateProperty, value); }
        }

        /// <summary>
        /// Propriété date de récolte (HarvestingDate)
        /// </summary>
        /// <remarks>Cette propriété est simple</remarks>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.DateTime> HarvestingDate
        {
            get { return this.GetValue(HarvestingDateProperty); }
            set { this.SetValue(HarvestingDateProperty, value); }
        }

        /// <summary>
        /// Propriété de détermination de verrouillage d'édition de la date de récolte (IsHarvestingDateLocked)
        /// </summary>
        /// <remarks>Cette propriété est simple</remarks>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Int16> IsHarvestingDateLocked
        {
            get { return this.GetValue(IsHarvestingDateLockedProperty); }
            set { this.SetValue(IsHarvestingDateLockedProperty, value); }
        }

        /// <summary>
        /// Propriété date estimée de destruction (EstimatedDestructionDate)
        /// </summary>
        /// <remarks>Cette propriété est simple</remarks>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.DateTime> EstimatedDestructionDate
        {
            get { return this.GetValue(EstimatedDestructionDateProperty); }
            set { this.SetValue(EstimatedDestructionDateProperty, value); }
        }

        /// <summary>
        /// Propriété date de destruction (DestructionDate)
        /// </summary>
        /// <remarks>Cette propriété est simple</remarks>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.DateTime> DestructionDate
        {
            get { return this.GetValue(DestructionDateProperty); }
            set { this.SetValue(DestructionDateProperty, value); }
        }

        /// <summary>
        /// Propriété 'identifiant' de la destination de la culture (CropDestinationId)
        /// </summary>
        /// <remarks>Cette propriété est simple</remarks>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Int32> CropDestinationId
        {
            get { return this.GetValue(CropDestinationIdProperty); }
            set { this.SetValue(CropDestinationIdProperty, value); }
        }

        /// <summary>
        /// Propriété témoin de pâturage de la culture par des vaches laitières (IsGrazedByDairyCows)
        /// </summary>
        /// <remarks>Cette propriété est simple</remarks>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Boolean> IsGrazedByDairyCows
        {
            get { return this.GetValue(IsGrazedByDairyCowsProperty); }
            set { this.SetValue(IsGrazedByDairyCowsProperty, value); }
        }

        /// <summary>
        /// Propriété 'identifiant' de l'aspect associé à la culture (AspectId)
        /// </summary>
        /// <remarks>Cette propriété est simple</remarks>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<Guid> AspectId
        {
            get { return this.GetValue(AspectIdProperty); }
            set { this.SetValue(AspectIdProperty, value); }
        }

        /// <summary>
        /// Propriété 'identifiant' d'espèce botanique associé à la culture (BotanicalSpeciesId)
        /// </summary>
        /// <remarks>Cette propriété est simple</remarks>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Int32> BotanicalSpeciesId
        {
            get { return this.GetValue(BotanicalSpeciesIdProperty); }
            set { this.SetValue(BotanicalSpeciesIdProperty, value); }
        }

        /// <summary>
        /// Propriété du  rendement réalisé (RealizedYield)
        /// </summary>
        /// <remarks>Cette propriété est simple</remarks>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Decimal> RealizedYield
        {
            get { return this.GetValue(RealizedYieldProperty); }
            set { this.SetValue(RealizedYieldProperty, value); }
        }

        /// <summary>
        /// Propriété 'identifiant' de l'unité de mesure du rendement réalisé (RealizedYieldUnitId)
        /// </summary>
        /// <remarks>Cette propriété est simple</remarks>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<Guid> RealizedYieldUnitId
        {
            get { return this.GetValue(RealizedYieldUnitIdProperty); }
            set { this.SetValue(RealizedYieldUnitIdProperty, value); }
        }

        /// <summary>
        /// Propriété de détermination de verrouillage d'édition du rendement réalisé (IsRealizedYieldLocked)
        /// </summary>
        /// <remarks>Cette propriété est simple</remarks>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Int16> IsRealizedYieldLocked
        {
            get { return this.GetValue(IsRealizedYieldLockedProperty); }
            set { this.SetValue(IsRealizedYieldLockedProperty, value); }
        }

        /// <summary>
        /// Propriété de l'historique des rendements (YieldHistory)
        /// </summary>
        /// <remarks>Cette propriété est composée</remarks>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public PlotYieldHistoryView YieldHistory
        {
            get { return this.GetValue(YieldHistoryProperty); }
        }

        /// <summary>
        /// Propriété 'identifiant' de la parcelle associée à la culture. (MainPlotId)
        /// </summary>
        /// <remarks>Cette propriété est simple</remarks>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid MainPlotId
        {
            get { return this.GetValue(MainPlotIdProperty); }
            set { this.SetValue(MainPlotIdProperty, value); }
        }

        /// <summary>
        /// Propriété 'indentifiant' de nature de parcelle associé à la culture (PVPlotKindId)
        /// </summary>
        /// <remarks>Cette propriété est simple</remarks>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Int32> PVPlotKindId
        {
            get { return this.GetValue(PVPlotKindIdProperty); }
            set { this.SetValue(PVPlotKindIdProperty, value); }
        }

        /// <summary>
        /// Propriété 'identifiant' du regain associé à la culture (RegrowthId)
        /// </summary>
        /// <remarks>Cette propriété est simple</remarks>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Int32> RegrowthId
        {
            get { return this.GetValue(RegrowthIdProperty); }
            set { this.SetValue(RegrowthIdProperty, value); }
        }

        /// <summary>
        /// Propriété 'identifiant' des résidus associés à la culture (ResiduesId)
        /// </summary>
        /// <remarks>Cette propriété est simple</remarks>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Int32> ResiduesId
        {
            get { return this.GetValue(ResiduesIdProperty); }
            set { this.SetValue(ResiduesIdProperty, value); }
        }

        /// <summary>
        /// Propriété 'identifiant' du type de destruction de la culture (DestructionModeId)
        /// </summary>
        /// <remarks>Cette propriété est simple</remarks>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Int32> DestructionModeId
        {
            get { return this.GetValue(DestructionModeIdProperty); }
            set { this.SetValue(DestructionModeIdProperty, value); }
        }

        /// <summary>
        /// Propriété 'identifiant' de l'image associé à la nature de la parcelle (PVPlotKindImageResourceId)
        /// </summary>
        /// <remarks>Cette propriété est simple</remarks>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.String PVPlotKindImageResourceId
        {
            get { return this.GetValue(PVPlotKindImageResourceIdProperty); }
            set { this.SetValue(PVPlotKindImageResourceIdProperty, value); }
        }

        /// <summary>
        /// Propriété la catégorie de rattachement de la culture (AttachmentKind)
        /// </summary>
        /// <remarks>Cette propriété est simple</remarks>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.PV.Common.Parcels.Plot.AttachmentKind AttachmentKind
        {
            get { return this.GetValue(AttachmentKindProperty); }
            set { this.SetValue(AttachmentKindProperty, value); }
        }

        /// <summary>
        /// Propriété 'identifiant' de la culture suivante (NextCropId)
        /// </summary>
        /// <remarks>Cette propriété est simple</remarks>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<Guid> NextCropId
        {
            get { return this.GetValue(NextCropIdProperty); }
            set { this.SetValue(NextCropIdProperty, value); }
        }

        /// <summary>
        /// Propriété du rendement des résidus (ResidueYield)
        /// </summary>
        /// <remarks>Cette propriété est simple</remarks>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Decimal> ResidueYield
        {
            get { return this.GetValue(ResidueYieldProperty); }
            set { this.SetValue(ResidueYieldProperty, value); }
        }

        /// <summary>
        /// Propriété 'identifiant' de l'unité de mesure du rendement des résidus (ResidueYieldUnitId)
        /// </summary>
        /// <remarks>Cette propriété est simple</remarks>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<Guid> ResidueYieldUnitId
        {
            get { return this.GetValue(ResidueYieldUnitIdProperty); }
            set { this.SetValue(ResidueYieldUnitIdProperty, value); }
        }

        /// <summary>
        /// Propriété de qualification des rafles de raisins non évacuées ou exportées vers une cave de transformation (IsExportedGrapeStalks)
        /// </summary>
        /// <remarks>Cette propriété est simple</remarks>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Boolean> IsExportedGrapeStalks
        {
            get { return this.GetValue(IsExportedGrapeStalksProperty); }
            set { this.SetValue(IsExportedGrapeStalksProperty, value); }
        }
    }
}
