namespace Lanlavik.PV.Core.Parcels.Plot.InputPlot
{
    using Lanlavik.ComponentModel;
    using Lanlavik.PV.Common.Parcels.Plot;
    using Lanlavik.PV.Core.List.Crop;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;
    using System;
    using System.CodeDom.Compiler;
    using System.Globalization;
    using Common = Lanlavik.PV.Common.List.Crop;

    public class PlotHistoryView : EntityViewBase<PlotHistory>
    {
        #region Properties

        private string GetCropLabel(Guid? cropId)
        {
            if (!cropId.HasValue)
            {
                return string.Empty;
            }

            if (this.Module == null)
            {
                return string.Empty;
            }

            Common.LookupCrop crop = ((IObjectProvider)this.Module).InstanceFor<LookupCropDataProvider>(LookupCropDataProvider.Description).GetEntity(cropId.Value);
            if (crop == null)
            {
                return string.Empty;
            }

            return crop.Name;
        }

        public string PreviousPlotLabel => Lanlavik.ApplicationResources.Instance.GetString("Core.Parcels.Plot.%Activity%.InputPlotForm.PreviousCropIn") + " " + this.Entity.YearCode.ToString(CultureInfo.InvariantCulture);

        public string PreviousCropLabel => this.GetCropLabel(this.PreviousCropId);

        public string PenultimateCropLabel => this.GetCropLabel(this.PenultimateCropId);

        public string PrePenultimateCropLabel => this.GetCropLabel(this.PrePenultimateCropId);

        public string N4CropLabel => this.GetCropLabel(this.N4CropId);

        public string N5CropLabel => this.GetCropLabel(this.N5CropId);

        public string N6CropLabel => this.GetCropLabel(this.N6CropId);

        public string N7CropLabel => this.GetCropLabel(this.N7CropId);

        public string N8CropLabel => this.GetCropLabel(this.N8CropId);

        #endregion

        #region EntityViewBase<PlotHistory> overrides

        /// <summary>Instance associée à la vue.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<PlotHistory, PlotHistoryView> PlotHistoryViewInstance = new EntityInstanceProperty<PlotHistory, PlotHistoryView>();
        #endregion
        #region Entity properties accessors
        /// <summary>Accesseur de la propriété YearCode.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotHistory, PlotHistoryView, Int32?> YearCodeProperty = new EntityValueProperty<PlotHistory, PlotHistoryView, Int32?>("YearCode");
        /// <summary>Accesseur de la propriété PreviousPlotId.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotHistory, PlotHistoryView, Guid?> PreviousPlotIdProperty = new EntityValueProperty<PlotHistory, PlotHistoryView, Guid?>("PreviousPlotId");
        /// <summary>Accesseur de la propriété PreviousCropId.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotHistory, PlotHistoryView, Guid?> PreviousCropIdProperty = new EntityValueProperty<PlotHistory, PlotHistoryView, Guid?>("PreviousCropId");
        /// <summary>Accesseur de la propriété PenultimateCropId.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotHistory, PlotHistoryView, Guid?> PenultimateCropIdProperty = new EntityValueProperty<PlotHistory, PlotHistoryView, Guid?>("PenultimateCropId");
        /// <summary>Accesseur de la propriété PrePenultimateCropId.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotHistory, PlotHistoryView, Guid?> PrePenultimateCropIdProperty = new EntityValueProperty<PlotHistory, PlotHistoryView, Guid?>("PrePenultimateCropId");
        /// <summary>Accesseur de la propriété N4CropId.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotHistory, PlotHistoryView, Guid?> N4CropIdProperty = new EntityValueProperty<PlotHistory, PlotHistoryView, Guid?>("N4CropId");
        /// <summary>Accesseur de la propriété N5CropId.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotHistory, PlotHistoryView, Guid?> N5CropIdProperty = new EntityValueProperty<PlotHistory, PlotHistoryView, Guid?>("N5CropId");
        /// <summary>Accesseur de la propriété N6CropId.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotHistory, PlotHistoryView, Guid?> N6CropIdProperty = new EntityValueProperty<PlotHistory, PlotHistoryView, Guid?>("N6CropId");
        /// <summary>Accesseur de la propriété N7CropId.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotHistory, PlotHistoryView, Guid?> N7CropIdProperty = new EntityValueProperty<PlotHistory, PlotHistoryView, Guid?>("N7CropId");
        /// <summary>Accesseur de la propriété N8CropId.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotHistory, PlotHistoryView, Guid?> N8CropIdProperty = new EntityValueProperty<PlotHistory, PlotHistoryView, Guid?>("N8CropId");
        #endregion
        #region Entity list properties accessors
        /// <summary>Accesseur de la propriété PlotHistoryItems.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<PlotHistory, PlotHistoryView, PlotHistoryItem, PlotHistoryItemView> PlotHistoryItemsProperty = new EntityListProperty<PlotHistory, PlotHistoryView, PlotHistoryItem, PlotHistoryItemView>("PlotHistoryItems");
        #endregion
        #region Entity Properties
        /// <summary>Accesseur de la propriété YearCode.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Int32? YearCode
        {
            get
            {
                return this.GetValue(YearCodeProperty);
            }

            set
            {
                this.SetValue(YearCodeProperty, value);
            }
        }
        /// <summary>Accesseur de la propriété PreviousPlotId.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid? PreviousPlotId
        {
            get
            {
                return this.GetValue(PreviousPlotIdProperty);
            }

            set
            {
                this.SetValue(PreviousPlotIdProperty, value);
            }
        }
        /// <summary>Accesseur de la propriété PreviousCropId.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid? PreviousCropId
        {
            get
            {
                return this.GetValue(PreviousCropIdProperty);
            }

            set
            {
                this.SetValue(PreviousCropIdProperty, value);
            }
        }
        /// <summary>Accesseur de la propriété PenultimateCropId.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid? PenultimateCropId
        {
            get
            {
                return this.GetValue(PenultimateCropIdProperty);
            }

            set
            {
                this.SetValue(PenultimateCropIdProperty, value);
            }
        }
        /// <summary>Accesseur de la propriété PrePenultimateCropId.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid? PrePenultimateCropId
        {
            get
            {
                return this.GetValue(PrePenultimateCropIdProperty);
            }

            set
            {
                this.SetValue(PrePenultimateCropIdProperty, value);
            }
        }
        /// <summary>Accesseur de la propriété N4CropId.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid? N4CropId
        {
            get
            {
                return this.GetValue(N4CropIdProperty);
            }

            set
            {
                this.SetValue(N4CropIdProperty, value);
            }
        }
        /// <summary>Accesseur de la propriété N5CropId.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid? N5CropId
        {
            get
            {
                return this.GetValue(N5CropIdProperty);
            }

            set
            {
                this.SetValue(N5CropIdProperty, value);
            }
        }
        /// <summary>Accesseur de la propriété N6CropId.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid? N6CropId
        {
            get
            {
                return this.GetValue(N6CropIdProperty);
            }

            set
            {
                this.SetValue(N6CropIdProperty, value);
            }
        }
        /// <summary>Accesseur de la propriété N7CropId.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid? N7CropId
        {
            get
            {
                return this.GetValue(N7CropIdProperty);
            }

            set
            {
                this.SetValue(N7CropIdProperty, value);
            }
        }
        /// <summary>Accesseur de la propriété N8CropId.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid? N8CropId
        {
            get
            {
                return this.GetValue(N8CropIdProperty);
            }

            set
            {
                this.SetValue(N8CropIdProperty, value);
            }
        }
        #endregion
        #region Entity list properties
        /// <summary>Accesseur de la propriété PlotHistoryItems.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ListView<PlotHistoryItemView> PlotHistoryItems
        {
            get
            {
                return this.GetValue(PlotHistoryItemsProperty);
            }
        }
        #endregion
    }
}
