namespace Lanlavik.PV.Core.List.Crop.InputCrop
{
    using Lanlavik.PV.Common.List.Crop;
    using Lanlavik.Windows.Data.PropertyDescription;

    /// <summary>
    /// MeadowExport view
    /// </summary>
    public class MeadowExportView : Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.List.Crop.MeadowExport>
    {
        /// <summary>
        /// MeadowExport view instance
        /// </summary>
        public static readonly EntityInstanceProperty<MeadowExport, MeadowExportView> MeadowExportViewInstance = new EntityInstanceProperty<MeadowExport, MeadowExportView>();

        /// <summary>
        /// CropDestinationId property
        /// </summary>
        public static readonly EntityValueProperty<MeadowExport, MeadowExportView, int> CropDestinationIdProperty = new EntityValueProperty<MeadowExport, MeadowExportView, int>("CropDestinationId");

        /// <summary>
        /// MeadowExportN property
        /// </summary>
        public static readonly EntityValueProperty<MeadowExport, MeadowExportView, decimal?> MeadowExportNValueProperty = new EntityValueProperty<MeadowExport, MeadowExportView, decimal?>("MeadowExportNValue");

        /// <summary>
        /// MeadowExportP property
        /// </summary>
        public static readonly EntityValueProperty<MeadowExport, MeadowExportView, decimal?> MeadowExportPValueProperty = new EntityValueProperty<MeadowExport, MeadowExportView, decimal?>("MeadowExportPValue");

        /// <summary>
        /// MeadowExportK property
        /// </summary>
        public static readonly EntityValueProperty<MeadowExport, MeadowExportView, decimal?> MeadowExportKValueProperty = new EntityValueProperty<MeadowExport, MeadowExportView, decimal?>("MeadowExportKValue");

        /// <summary>
        /// Name property
        /// </summary>
        public static readonly EntityValueProperty<MeadowExport, MeadowExportView, string> NameProperty = new EntityValueProperty<MeadowExport, MeadowExportView, string>("Name");

        /// <summary>
        /// Initializes a new instance of the <see cref="MeadowExportView"/> class.
        /// </summary>
        public MeadowExportView()
        {
        }

        /// <summary>
        /// Gets or sets the crop destination identifier.
        /// </summary>
        /// <value>
        /// The crop destination identifier.
        /// </value>
        public int CropDestinationId
        {
            get
            {
                // Unlike the nutrient values, CropDestinationId is a non-nullable int, so an unset
                // value reads as 0, not null.
                return this.GetValue(CropDestinationIdProperty);
            }

            set
            {
                // Values are stored through the descriptor, so observers of
                // CropDestinationIdProperty see the change. A plain field would bypass them.
                this.SetValue(CropDestinationIdProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the meadow export n value.
        /// </summary>
        /// <value>
        /// The meadow export n value.
        /// </value>
        public decimal? MeadowExportNValue
        {
            get
            {
                // A null N value means no figure was entered, which is not the same as a zero
                // export.
                return this.GetValue(MeadowExportNValueProperty);
            }

            set
            {
                // The decimal? type lets N be cleared to null as well as set to zero.
                this.SetValue(MeadowExportNValueProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the meadow export p value.
        /// </summary>
        /// <value>
        /// The meadow export p value.
        /// </value>
        public decimal? MeadowExportPValue
        {
            get
            {
                return this.GetValue(MeadowExportPValueProperty);
            }

            set
            {
                // P follows the same null rule as N. Nothing in this view copies it to other rows,
                // unlike the residue export values in CropExportView.
                this.SetValue(MeadowExportPValueProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the meadow export k value.
        /// </summary>
        /// <value>
        /// The meadow export k value.
        /// </value>
        public decimal? MeadowExportKValue
        {
            get
            {
                return this.GetValue(MeadowExportKValueProperty);
            }

            set
            {
                // K is stored on its own like P. This view applies no range check, so negative
                // values pass through to the entity.
                this.SetValue(MeadowExportKValueProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name
        {
            get
            {
                return this.GetValue(NameProperty);
            }

            set
            {
                // Name is stored as given. Null or empty text is not rejected here.
                this.SetValue(NameProperty, value);
            }
        }
    }
}
