namespace Lanlavik.PV.Core.Analysis.SoilAnalysis.InputSoilAnalysis
{
    using System;
	using System.Windows;
    
    using Lanlavik.Data;
    using Lanlavik.PV.Common.Analysis.SoilAnalysis;
    using Lanlavik.PV.Core.List.Unit;
    using Lanlavik.Rights;
	using Lanlavik.Windows;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.Internal;
    using Lanlavik.Windows.Data.PropertyDescription;
	using Lanlavik.Windows.Rights;
    using Lanlavik.PV.Common.List.Unit;
    using Lanlavik.PV.Common.Right;

    using Lanlavik.PV;
    using System.Linq;
    using FunctionManager = global::Lanlavik.Windows.Rights.FunctionManager;

    /// <summary>
    /// Facades view over the <see cref="SoilAnalysisElements"/> entity, providing user-relevant members.
    /// </summary>
    public class SoilAnalysisElementsView : EntityViewBase<SoilAnalysisElements>
	{
        #region fields

        /// <summary>
        /// Lookup unit data provider
        /// </summary>
        private LookupUnitDataProvider _lookupUnitDataProviderApplicationDescription;

        /// <summary>
        /// The kg/ha unit
        /// </summary>
        private readonly string kilogramPerHectareSymbol = "kg/ha";

        /// <summary>
        /// The ppm unit
        /// </summary>
        private readonly string partPerMillionSymbol = "ppm";

        #endregion fields

        /// <summary>
        /// <c>PropertyDescription</c> for the <see cref="SoilAnalysisElementsViewInstance"/> property.
        /// </summary>
        public static readonly EntityInstanceProperty<SoilAnalysisElements, SoilAnalysisElementsView> SoilAnalysisElementsViewInstance = new EntityInstanceProperty<SoilAnalysisElements, SoilAnalysisElementsView>();

		/// <summary>
        /// <c>PropertyDescription</c> for the <see cref="Phosphorus"/> property.
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Nullable<System.Decimal>> PhosphorusProperty =
            new EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Nullable<System.Decimal>>("Phosphorus");

        /// <summary>
        /// <c>PropertyDescription</c> for the <see cref="PhosphorusUnitId"/> property.
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Guid> PhosphorusUnitIdProperty =
            new EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Guid>("PhosphorusUnitId");

        /// <summary>
        /// <c>PropertyDescription</c> for the <see cref="PhosphorusMethodId"/> property.
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Int32> PhosphorusMethodIdProperty =
            new EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Int32>("PhosphorusMethodId");

        /// <summary>
        /// <c>PropertyDescription</c> for the <see cref="PhosphorusElementClassId"/> property.
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Nullable<System.Int32>> PhosphorusElementClassIdProperty =
            new EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Nullable<System.Int32>>("PhosphorusElementClassId");

        /// <summary>
        /// <c>PropertyDescription</c> for the <see cref="PotassiumElementClassId"/> property.
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Nullable<System.Int32>> PotassiumElementClassIdProperty =
            new EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Nullable<System.Int32>>("PotassiumElementClassId");

        /// <summary>
        /// <c>PropertyDescription</c> for the <see cref="MagnesiumElementClassId"/> property.
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Nullable<System.Int32>> MagnesiumElementClassIdProperty =
            new EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Nullable<System.Int32>>("MagnesiumElementClassId");

        /// <summary>
        /// <c>PropertyDescription</c> for the <see cref="TotalNitrogenElementClassId"/> property.
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Nullable<System.Int32>> TotalNitrogenElementClassIdProperty =
            new EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Nullable<System.Int32>>("TotalNitrogenElementClassId");

        /// <summary>
        /// <c>PropertyDescription</c> for the <see cref="OrganicMatterElementClassId"/> property.
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Nullable<System.Int32>> OrganicMatterElementClassIdProperty =
            new EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Nullable<System.Int32>>("OrganicMatterElementClassId");

        /// <summary>
        /// <c>PropertyDescription</c> for the <see cref="Potassium"/> property.
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Nullable<System.Decimal>> PotassiumProperty =
            new EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Nullable<System.Decimal>>("Potassium");

		/// <summary>
        /// <c>PropertyDescription</c> for the <see cref="PotassiumUnitId"/> property.
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Guid> PotassiumUnitIdProperty =
            new EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Guid>("PotassiumUnitId");

		/// <summary>
        /// <c>PropertyDescription</c> for the <see cref="Calcium"/> property.
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Nullable<System.Decimal>> CalciumProperty =
            new EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Nullable<System.Decimal>>("Calcium");

		/// <summary>
        /// <c>PropertyDescription</c> for the <see cref="CalciumUnitId"/> property.
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Guid> CalciumUnitIdProperty =
            new EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Guid>("CalciumUnitId");

		/// <summary>
        /// <c>PropertyDescription</c> for the <see cref="Magnesium"/> property.
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Nullable<System.Decimal>> MagnesiumProperty =
            new EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Nullable<System.Decimal>>("Magnesium");

		/// <summary>
        /// <c>PropertyDescription</c> for the <see cref="MagnesiumUnitId"/> property.
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Guid> MagnesiumUnitIdProperty =
            new EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Guid>("MagnesiumUnitId");

		/// <summary>
        /// <c>PropertyDescription</c> for the <see cref="Sodium"/> property.
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Nullable<System.Decimal>> SodiumProperty =
            new EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Nullable<System.Decimal>>("Sodium");

		/// <summary>
        /// <c>PropertyDescription</c> for the <see cref="SodiumUnitId"/> property.
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Guid> SodiumUnitIdProperty =
            new EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Guid>("SodiumUnitId");

		/// <summary>
        /// <c>PropertyDescription</c> for the <see cref="Sulfur"/> property.
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Nullable<System.Decimal>> SulfurProperty =
            new EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Nullable<System.Decimal>>("Sulfur");

		/// <summary>
        /// <c>PropertyDescription</c> for the <see cref="SulfurUnitId"/> property.
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Guid> SulfurUnitIdProperty =
            new EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Guid>("SulfurUnitId");

		/// <summary>
        /// <c>PropertyDescription</c> for the <see cref="SolubleSalts"/> property.
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Nullable<System.Decimal>> SolubleSaltsProperty =
            new EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Nullable<System.Decimal>>("SolubleSalts");

		/// <summary>
        /// <c>PropertyDescription</c> for the <see cref="KMgRatio"/> property.
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Nullable<System.Decimal>> KMgRatioProperty =
            new EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Nullable<System.Decimal>>("KMgRatio");

		/// <summary>
        /// <c>PropertyDescription</c> for the <see cref="H2OpH"/> property.
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Nullable<System.Decimal>> H2OpHProperty =
            new EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Nullable<System.Decimal>>("H2OpH");

		/// <summary>
        /// <c>PropertyDescription</c> for the <see cref="KClpH"/> property.
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Nullable<System.Decimal>> KClpHProperty =
            new EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Nullable<System.Decimal>>("KClpH");

		/// <summary>
        /// <c>PropertyDescription</c> for the <see cref="TotalCaCO3"/> property.
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Nullable<System.Decimal>> TotalCaCO3Property =
            new EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Nullable<System.Decimal>>("TotalCaCO3");

		/// <summary>
        /// <c>PropertyDescription</c> for the <see cref="TotalCaCO3UnitId"/> property.
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Guid> TotalCaCO3UnitIdProperty =
            new EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Guid>("TotalCaCO3UnitId");

		/// <summary>
        /// <c>PropertyDescription</c> for the <see cref="FreeCaCO3"/> property.
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Nullable<System.Decimal>> FreeCaCO3Property =
            new EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Nullable<System.Decimal>>("FreeCaCO3");

		/// <summary>
        /// <c>PropertyDescription</c> for the <see cref="FreeCaCO3UnitId"/> property.
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Guid> FreeCaCO3UnitIdProperty =
            new EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Guid>("FreeCaCO3UnitId");

		/// <summary>
        /// <c>PropertyDescription</c> for the <see cref="IPC"/> property.
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Nullable<System.Decimal>> IPCProperty =
            new EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Nullable<System.Decimal>>("IPC");

		/// <summary>
        /// <c>PropertyDescription</c> for the <see cref="CEC"/> property.
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Nullable<System.Decimal>> CECProperty =
            new EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Nullable<System.Decimal>>("CEC");

		/// <summary>
        /// <c>PropertyDescription</c> for the <see cref="CECUnitId"/> property.
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Guid> CECUnitIdProperty =
            new EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Guid>("CECUnitId");

		/// <summary>
        /// <c>PropertyDescription</c> for the <see cref="CECSaturation"/> property.
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Nullable<System.Decimal>> CECSaturationProperty =
            new EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Nullable<System.Decimal>>("CECSaturation");

		/// <summary>
        /// <c>PropertyDescription</c> for the <see cref="CECSaturationUnitId"/> property.
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Guid> CECSaturationUnitIdProperty =
            new EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Guid>("CECSaturationUnitId");

		/// <summary>
        /// <c>PropertyDescription</c> for the <see cref="TotalCarbon"/> property.
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Nullable<System.Decimal>> TotalCarbonProperty =
            new EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Nullable<System.Decimal>>("TotalCarbon");

		/// <summary>
        /// <c>PropertyDescription</c> for the <see cref="TotalCarbonUnitId"/> property.
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Guid> TotalCarbonUnitIdProperty =
            new EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Guid>("TotalCarbonUnitId");

		/// <summary>
        /// <c>PropertyDescription</c> for the <see cref="TotalNitrogen"/> property.
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Nullable<System.Decimal>> TotalNitrogenProperty =
            new EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Nullable<System.Decimal>>("TotalNitrogen");

		/// <summary>
        /// <c>PropertyDescription</c> for the <see cref="TotalNitrogenUnitId"/> property.
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Guid> TotalNitrogenUnitIdProperty =
            new EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Guid>("TotalNitrogenUnitId");

		/// <summary>
        /// <c>PropertyDescription</c> for the <see cref="CNRatio"/> property.
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Nullable<System.Decimal>> CNRatioProperty =
            new EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Nullable<System.Decimal>>("CNRatio");

		/// <summary>
        /// <c>PropertyDescription</c> for the <see cref="OrganicMatter"/> property.
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Nullable<System.Decimal>> OrganicMatterProperty =
            new EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Nullable<System.Decimal>>("OrganicMatter");

		/// <summary>
        /// <c>PropertyDescription</c> for the <see cref="OrganicMatterUnitId"/> property.
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Guid> OrganicMatterUnitIdProperty =
            new EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Guid>("OrganicMatterUnitId");

		/// <summary>
        /// <c>PropertyDescription</c> for the <see cref="NitricN"/> property.
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Nullable<System.Decimal>> NitricNProperty =
            new EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Nullable<System.Decimal>>("NitricN");

		/// <summary>
        /// <c>PropertyDescription</c> for the <see cref="NitricNUnitId"/> property.
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Guid> NitricNUnitIdProperty =
            new EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Guid>("NitricNUnitId");

		/// <summary>
        /// <c>PropertyDescription</c> for the <see cref="AmmoniacalN"/> property.
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Nullable<System.Decimal>> AmmoniacalNProperty =
            new EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Nullable<System.Decimal>>("AmmoniacalN");

		/// <summary>
        /// <c>PropertyDescription</c> for the <see cref="AmmoniacalNUnitId"/> property.
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Guid> AmmoniacalNUnitIdProperty =
            new EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Guid>("AmmoniacalNUnitId");

		/// <summary>
        /// <c>PropertyDescription</c> for the <see cref="MineralN"/> property.
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Nullable<System.Decimal>> MineralNProperty =
            new EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Nullable<System.Decimal>>("MineralN");

		/// <summary>
        /// <c>PropertyDescription</c> for the <see cref="MineralNUnitId"/> property.
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Guid> MineralNUnitIdProperty =
            new EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Guid>("MineralNUnitId");

		/// <summary>
        /// <c>PropertyDescription</c> for the <see cref="OrganicN"/> property.
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Nullable<System.Decimal>> OrganicNProperty =
            new EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Nullable<System.Decimal>>("OrganicN");

		/// <summary>
        /// <c>PropertyDescription</c> for the <see cref="OrganicNUnitId"/> property.
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Guid> OrganicNUnitIdProperty =
            new EntityValueProperty<SoilAnalysisElements, SoilAnalysisElementsView, System.Guid>("OrganicNUnitId");

        /// <summary>
		/// Gets or sets the <see cref="Phosphorus"/> property.
		/// </summary>
		/// <value>The Phosphorus.</value>
		public System.Nullable<System.Decimal> Phosphorus
		{
			get { return this.GetValue<System.Nullable<System.Decimal>>(PhosphorusProperty); }
			set { this.SetValue(PhosphorusProperty, value); }
		}

		/// <summary>
		/// Gets or sets the <see cref="PhosphorusUnitId"/> property.
		/// </summary>
		/// <value>The PhosphorusUnitId.</value>
		public System.Guid PhosphorusUnitId
		{
			get { return this.GetValue<System.Guid>(PhosphorusUnitIdProperty); }
			set { this.SetValue(PhosphorusUnitIdProperty, value); }
		}

		/// <summary>
		/// Gets or sets the <see cref="PhosphorusMethodId"/> property.
		/// </summary>
		/// <value>The PhosphorusMethodId.</value>
		public System.Int32 PhosphorusMethodId
		{
			get { return this.GetValue<System.Int32>(PhosphorusMethodIdProperty); }
			set { this.SetValue(PhosphorusMethodIdProperty, value); }
		}

		/// <summary>
		/// Gets or sets the <see cref="PhosphorusElementClassId"/> property.
		/// </summary>
		/// <value>The PhosphorusElementClassId.</value>
		public System.Nullable<System.Int32> PhosphorusElementClassId
		{
			get { return this.GetValue<System.Nullable<System.Int32>>(PhosphorusElementClassIdProperty); }
			set { this.SetValue(PhosphorusElementClassIdProperty, value); }
		}

		/// <summary>
		/// Gets or sets the <see cref="PotassiumElementClassId"/> property.
		/// </summary>
		/// <value>The PotassiumElementClassId.</value>
		public System.Nullable<System.Int32> PotassiumElementClassId
		{
			get { return this.GetValue<System.Nullable<System.Int32>>(PotassiumElementClassIdProperty); }
			set { this.SetValue(PotassiumElementClassIdProperty, value); }
		}

		/// <summary>
		/// Gets or sets the <see cref="MagnesiumElementClassId"/> property.
		/// </summary>
		/// <value>The MagnesiumElementClassId.</value>
		public System.Nullable<System.Int32> MagnesiumElementClassId
		{
			get { return this.GetValue<System.Nullable<System.Int32>>(MagnesiumElementClassIdProperty); }
			set { this.SetValue(MagnesiumElementClassIdProperty, value); }
		}

		/// <summary>
		/// Gets or sets the <see cref="TotalNitrogenElementClassId"/> property.
		/// </summary>
		/// <value>The TotalNitrogenElementClassId.</value>
		public System.Nullable<System.Int32> TotalNitrogenElementClassId
		{
			get { return this.GetValue<System.Nullable<System.Int32>>(TotalNitrogenElementClassIdProperty); }
			set { this.SetValue(TotalNitrogenElementClassIdProperty, value); }
		}

		/// <summary>
		/// Gets or sets the <see cref="OrganicMatterElementClassId"/> property.
		/// </summary>
		/// <value>The OrganicMatterElementClassId.</value>
		public System.Nullable<System.Int32> OrganicMatterElementClassId
		{
			get { return this.GetValue<System.Nullable<System.Int32>>(OrganicMatterElementClassIdProperty); }
			set { this.SetValue(OrganicMatterElementClassIdProperty, value); }
		}

		/// <summary>
		/// Gets or sets the <see cref="Potassium"/> property.
		/// </summary>
		/// <value>The Potassium.</value>
        public System.Nullable<System.Decimal> Potassium
		{
			get { return this.GetValue<System.Nullable<System.Decimal>>(PotassiumProperty); }
			set { this.SetValue(PotassiumProperty, value); }
		}

        /// <summary>
		/// Gets or sets the <see cref="PotassiumUnitId"/> property.
		/// </summary>
		/// <value>The PotassiumUnitId.</value>
		public System.Guid PotassiumUnitId
		{
			get { return this.GetValue<System.Guid>(PotassiumUnitIdProperty); }
			set { this.SetValue(PotassiumUnitIdProperty, value); }
		}

		/// <summary>
		/// Gets or sets the <see cref="Calcium"/> property.
		/// </summary>
		/// <value>The Calcium.</value>
        public System.Nullable<System.Decimal> Calcium
		{
			get { return this.GetValue<System.Nullable<System.Decimal>>(CalciumProperty); }
			set { this.SetValue(CalciumProperty, value); }
		}

        /// <summary>
		/// Gets or sets the <see cref="CalciumUnitId"/> property.
		/// </summary>
		/// <value>The CalciumUnitId.</value>
		public System.Guid CalciumUnitId
		{
			get { return this.GetValue<System.Guid>(CalciumUnitIdProperty); }
			set { this.SetValue(CalciumUnitIdProperty, value); }
		}

		/// <summary>
		/// Gets or sets the <see cref="Magnesium"/> property.
		/// </summary>
		/// <value>The Magnesium.</value>
        public System.Nullable<System.Decimal> Magnesium
		{
			get { return this.GetValue<System.Nullable<System.Decimal>>(MagnesiumProperty); }
			set { this.SetValue(MagnesiumProperty, value); }
		}

        /// <summary>
		/// Gets or sets the <see cref="MagnesiumUnitId"/> property.
		/// </summary>
		/// <value>The MagnesiumUnitId.</value>
		public System.Guid MagnesiumUnitId
		{
			get { return this.GetValue<System.Guid>(MagnesiumUnitIdProperty); }
			set { this.SetValue(MagnesiumUnitIdProperty, value); }
		}

		/// <summary>
		/// Gets or sets the <see cref="Sodium"/> property.
		/// </summary>
		/// <value>The Sodium.</value>
        public System.Nullable<System.Decimal> Sodium
		{
			get { return this.GetValue<System.Nullable<System.Decimal>>(SodiumProperty); }
			set { this.SetValue(SodiumProperty, value); }
		}

        /// <summary>
		/// Gets or sets the <see cref="SodiumUnitId"/> property.
		/// </summary>
		/// <value>The SodiumUnitId.</value>
		public System.Guid SodiumUnitId
		{
			get { return this.GetValue<System.Guid>(SodiumUnitIdProperty); }
			set { this.SetValue(SodiumUnitIdProperty, value); }
		}

		/// <summary>
		/// Gets or sets the <see cref="Sulfur"/> property.
		/// </summary>
		/// <value>The Sulfur.</value>
        public System.Nullable<System.Decimal> Sulfur
		{
			get { return this.GetValue<System.Nullable<System.Decimal>>(SulfurProperty); }
			set { this.SetValue(SulfurProperty, value); }
		}

        /// <summary>
		/// Gets or sets the <see cref="SulfurUnitId"/> property.
		/// </summary>
		/// <value>The SulfurUnitId.</value>
		public System.Guid SulfurUnitId
		{
			get { return this.GetValue<System.Guid>(SulfurUnitIdProperty); }
			set { this.SetValue(SulfurUnitIdProperty, value); }
		}

		/// <summary>
		/// Gets or sets the <see cref="SolubleSalts"/> property.
		/// </summary>
		/// <value>The SolubleSalts.</value>
        public System.Nullable<System.Decimal> SolubleSalts
		{
			get { return this.GetValue<System.Nullable<System.Decimal>>(SolubleSaltsProperty); }
			set { this.SetValue(SolubleSaltsProperty, value); }
		}

		/// <summary>
		/// Gets or sets the <see cref="KMgRatio"/> property.
		/// </summary>
		/// <value>The KMgRatio.</value>
        public System.Nullable<System.Decimal> KMgRatio
		{
			get { return this.GetValue<System.Nullable<System.Decimal>>(KMgRatioProperty); }
			set { this.SetValue(KMgRatioProperty, value); }
		}

		/// <summary>
		/// Gets or sets the <see cref="H2OpH"/> property.
		/// </summary>
		/// <value>The H2OpH.</value>
        public System.Nullable<System.Decimal> H2OpH
		{
			get { return this.GetValue<System.Nullable<System.Decimal>>(H2OpHProperty); }
			set { this.SetValue(H2OpHProperty, value); }
		}

		/// <summary>
		/// Gets or sets the <see cref="KClpH"/> property.
		/// </summary>
		/// <value>The KClpH.</value>
        public System.Nullable<System.Decimal> KClpH
		{
			get { return this.GetValue<System.Nullable<System.Decimal>>(KClpHProperty); }
			set { this.SetValue(KClpHProperty, value); }
		}

		/// <summary>
		/// Gets or sets the <see cref="TotalCaCO3"/> property.
		/// </summary>
		/// <value>The TotalCaCO3.</value>
        public System.Nullable<System.Decimal> TotalCaCO3
		{
			get { return this.GetValue<System.Nullable<System.Decimal>>(TotalCaCO3Property); }
			set { this.SetValue(TotalCaCO3Property, value); }
		}

        /// <summary>
		/// Gets or sets the <see cref="TotalCaCO3UnitId"/> property.
		/// </summary>
		/// <value>The TotalCaCO3UnitId.</value>
		public System.Guid TotalCaCO3UnitId
		{
			get { return this.GetValue<System.Guid>(TotalCaCO3UnitIdProperty); }
			set { this.SetValue(TotalCaCO3UnitIdProperty, value); }
		}

        /// <summary>
		/// Gets or sets the <see cref="FreeCaCO3"/> property.
		/// </summary>
		/// <value>The FreeCaCO3.</value>
        public System.Nullable<System.Decimal> FreeCaCO3
		{
			get { return this.GetValue<System.Nullable<System.Decimal>>(FreeCaCO3Property); }
			set { this.SetValue(FreeCaCO3Property, value); }
		}

        /// <summary>
		/// Gets or sets the <see cref="FreeCaCO3UnitId"/> property.
		/// </summary>
		/// <value>The FreeCaCO3UnitId.</value>
		public System.Guid FreeCaCO3UnitId
		{
			get { return this.GetValue<System.Guid>(FreeCaCO3UnitIdProperty); }
			set { this.SetValue(FreeCaCO3UnitIdProperty, value); }
		}

		/// <summary>
		/// Gets or sets the <see cref="IPC"/> property.
		/// </summary>
		/// <value>The IPC.</value>
        public System.Nullable<System.Decimal> IPC
		{
			get { return this.GetValue<System.Nullable<System.Decimal>>(IPCProperty); }
			set { this.SetValue(IPCProperty, value); }
		}

		/// <summary>
		/// Gets or sets the <see cref="CEC"/> property.
		/// </summary>
		/// <value>The CEC.</value>
        public System.Nullable<System.Decimal> CEC
		{
			get { return this.GetValue<System.Nullable<System.Decimal>>(CECProperty); }
			set { this.SetValue(CECProperty, value); }
		}

        /// <summary>
		/// Gets or sets the <see cref="CECUnitId"/> property.
		/// </summary>
		/// <value>The CECUnitId.</value>
		public System.Guid CECUnitId
		{
			get { return this.GetValue<System.Guid>(CECUnitIdProperty); }
			set { this.SetValue(CECUnitIdProperty, value); }
		}

        /// <summary>
		/// Gets or sets the <see cref="CECSaturation"/> property.
		/// </summary>
		/// <value>The CECSaturation.</value>
        public System.Nullable<System.Decimal> CECSaturation
		{
			get { return this.GetValue<System.Nullable<System.Decimal>>(CECSaturationProperty); }
			set { this.SetValue(CECSaturationProperty, value); }
		}

        /// <summary>
		/// Gets or sets the <see cref="CECSaturationUnitId"/> property.
		/// </summary>
		/// <value>The CECSaturationUnitId.</value>
		public System.Guid CECSaturationUnitId
		{
			get { return this.GetValue<System.Guid>(CECSaturationUnitIdProperty); }
			set { this.SetValue(CECSaturationUnitIdProperty, value); }
		}

		/// <summary>
		/// Gets or sets the <see cref="TotalCarbon"/> property.
		/// </summary>
		/// <value>The TotalCarbon.</value>
        public System.Nullable<System.Decimal> TotalCarbon
		{
			get { return this.GetValue<System.Nullable<System.Decimal>>(TotalCarbonProperty); }
			set { this.SetValue(TotalCarbonProperty, value); }
		}

        /// <summary>
		/// Gets or sets the <see cref="TotalCarbonUnitId"/> property.
		/// </summary>
		/// <value>The TotalCarbonUnitId.</value>
		public System.Guid TotalCarbonUnitId
		{
			get { return this.GetValue<System.Guid>(TotalCarbonUnitIdProperty); }
			set { this.SetValue(TotalCarbonUnitIdProperty, value); }
		}

		/// <summary>
		/// Gets or sets the <see cref="TotalNitrogen"/> property.
		/// </summary>
		/// <value>The TotalNitrogen.</value>
        public System.Nullable<System.Decimal> TotalNitrogen
		{
			get { return this.GetValue<System.Nullable<System.Decimal>>(TotalNitrogenProperty); }
			set { this.SetValue(TotalNitrogenProperty, value); }
		}

        /// <summary>
		/// Gets or sets the <see cref="TotalNitrogenUnitId"/> property.
		/// </summary>
		/// <value>The TotalNitrogenUnitId.</value>
		public System.Guid TotalNitrogenUnitId
		{
			get { return this.GetValue<System.Guid>(TotalNitrogenUnitIdProperty); }
			set { this.SetValue(TotalNitrogenUnitIdProperty, value); }
		}

		/// <summary>
		/// Gets or sets the <see cref="CNRatio"/> property.
		/// </summary>
		/// <value>The CNRatio.</value>
        public System.Nullable<System.Decimal> CNRatio
		{
			get { return this.GetValue<System.Nullable<System.Decimal>>(CNRatioProperty); }
			set { this.SetValue(CNRatioProperty, value); }
		}

		/// <summary>
		/// Gets or sets the <see cref="OrganicMatter"/> property.
		/// </summary>
		/// <value>The OrganicMatter.</value>
        public System.Nullable<System.Decimal> OrganicMatter
		{
			get { return this.GetValue<System.Nullable<System.Decimal>>(OrganicMatterProperty); }
			set { this.SetValue(OrganicMatterProperty, value); }
		}

        /// <summary>
		/// Gets or sets the <see cref="OrganicMatterUnitId"/> property.
		/// </summary>
		/// <value>The OrganicMatterUnitId.</value>
		public System.Guid OrganicMatterUnitId
		{
			get { return this.GetValue<System.Guid>(OrganicMatterUnitIdProperty); }
			set { this.SetValue(OrganicMatterUnitIdProperty, value); }
		}

		/// <summary>
		/// Gets or sets the <see cref="NitricN"/> property.
		/// </summary>
		/// <value>The NitricN.</value>
        public System.Nullable<System.Decimal> NitricN
		{
			get { return this.GetValue<System.Nullable<System.Decimal>>(NitricNProperty); }
			set { this.SetValue(NitricNProperty, value); }
		}

        /// <summary>
		/// Gets or sets the <see cref="NitricNUnitId"/> property.
		/// </summary>
		/// <value>The NitricNUnitId.</value>
		public System.Guid NitricNUnitId
		{
			get { return this.GetValue<System.Guid>(NitricNUnitIdProperty); }
			set { this.SetValue(NitricNUnitIdProperty, value); }
		}

		/// <summary>
		/// Gets or sets the <see cref="AmmoniacalN"/> property.
		/// </summary>
		/// <value>The AmmoniacalN.</value>
        public System.Nullable<System.Decimal> AmmoniacalN
		{
			get { return this.GetValue<System.Nullable<System.Decimal>>(AmmoniacalNProperty); }
			set { this.SetValue(AmmoniacalNProperty, value); }
		}

        /// <summary>
		/// Gets or sets the <see cref="AmmoniacalNUnitId"/> property.
		/// </summary>
		/// <value>The AmmoniacalNUnitId.</value>
		public System.Guid AmmoniacalNUnitId
		{
			get { return this.GetValue<System.Guid>(AmmoniacalNUnitIdProperty); }
			set { this.SetValue(AmmoniacalNUnitIdProperty, value); }
		}

		/// <summary>
		/// Gets or sets the <see cref="MineralN"/> property.
		/// </summary>
		/// <value>The MineralN.</value>
        public System.Nullable<System.Decimal> MineralN
		{
			get { return this.GetValue<System.Nullable<System.Decimal>>(MineralNProperty); }
			set { this.SetValue(MineralNProperty, value); }
		}

        /// <summary>
		/// Gets or sets the <see cref="MineralNUnitId"/> property.
		/// </summary>
		/// <value>The MineralNUnitId.</value>
		public System.Guid MineralNUnitId
		{
			get { return this.GetValue<System.Guid>(MineralNUnitIdProperty); }
			set { this.SetValue(MineralNUnitIdProperty, value); }
		}

		/// <summary>
		/// Gets or sets the <see cref="OrganicN"/> property.
		/// </summary>
		/// <value>The OrganicN.</value>
        public System.Nullable<System.Decimal> OrganicN
		{
			get { return this.GetValue<System.Nullable<System.Decimal>>(OrganicNProperty); }
			set { this.SetValue(OrganicNProperty, value); }
		}

        /// <summary>
		/// Gets or sets the <see cref="OrganicNUnitId"/> property.
		/// </summary>
		/// <value>The OrganicNUnitId.</value>
		public System.Guid OrganicNUnitId
		{
			get { return this.GetValue<System.Guid>(OrganicNUnitIdProperty); }
			set { this.SetValue(OrganicNUnitIdProperty, value); }
		}

        /// <summary>
        /// Gets the IsCanada value
        /// </summary>
        public static bool IsCanada
        {
            // Compared ordinally against the enum member name after upper-casing the solution
            // country code, so the code must equal that member name exactly apart from letter
            // case. This is evaluated on every access and is not cached, and all the static right
            // types below call it on every read.
            get { return string.Equals(FunctionManagerClientHelper.GetSolutionCountryCode().ToUpperInvariant(), Lanlavik.PV.Common.TargetCountries.CA_Canada.ToString(), StringComparison.Ordinal); }
        }

        /// <summary>
        /// Gets the RightType of the Element Content Class for Portugal farms
        /// </summary>
        /// <returns>RightType of the Element Content Class</returns>
        public RightType ElementContentClassPortugalRightType
        {
            get
            {
                // Forbid is the default whenever function "238" is not registered. GetFunction is
                // called twice, so the result relies on the same instance being returned by both
                // calls.
                return FunctionManager.Instance.GetFunction("238") != null &&
                    FunctionManager.Instance.GetFunction("238").RightType == RightType.Allow ?
                    RightType.Allow : RightType.Forbid;
            }
        }

        #region Canada

        /// <summary>
        /// Gets the SoilAnalysisView
        /// </summary>
        public SoilAnalysisView SoilAnalysisView
        {
            get
            {
                // Null when this view is hosted under any other parent type. Callers that
                // dereference it, such as ISP1, assume the soil analysis view is the parent.
                return this.ParentView as SoilAnalysisView;
            }
        }

        /// <summary>
        /// Gets the lookup unit data provider
        /// </summary>
        public LookupUnitDataProvider LookupUnitDataProviderApplicationDescription
        {
            get
            {
                // Resolved lazily from the module on first use and then reused for the life of
                // this view. ISP1 reads it for every recalculation.
                if (this._lookupUnitDataProviderApplicationDescription == null)
                {
                    this._lookupUnitDataProviderApplicationDescription = this.Module.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription);
                }

                return this._lookupUnitDataProviderApplicationDescription;
            }
        }

        /// <summary>
        /// Gets the correct phosphorus method state for Canada
        /// </summary>
        public static RightType PhosphorusCorrectionRightType
        {
            get
            {
                // Same pattern as the Portugal right type, using function "275": an unregistered
                // function means Forbid. This one is static, so it does not depend on any
                // particular analysis.
                return FunctionManager.Instance.GetFunction("275") != null &&
                    FunctionManager.Instance.GetFunction("275").RightType == RightType.Allow ?
                    RightType.Allow : RightType.Forbid;
            }
        }

        /// <summary>
        /// Gets the ISP1
        /// </summary>
        [DependOn("SoilAnalysisView.Micronutrients.Aluminum")]
        [DependOn("SoilAnalysisView.Micronutrients.AluminumUnitId")]
        [DependOn("Phosphorus")]
        [DependOn("PhosphorusUnitId")]
        public decimal? ISP1
        {
            // Recomputed whenever any property listed in the DependOn attributes changes. That
            // list includes aluminium and its unit on the sibling micronutrients view, so a new
            // input to the formula must also be added there or the displayed value goes stale.
            get
            {
                // calcul ISP1
                if (IsCanada)
                {
                    // Both unit entities are dereferenced for their Symbol in the guard below, so
                    // a unit id the lookup cannot resolve must not produce a null entity here. The
                    // Canada check above keeps these lookups and the parent-view access from
                    // running in other countries.
                    var phosphorusUnit = this.LookupUnitDataProviderApplicationDescription.GetEntity(this.PhosphorusUnitId);
                    // This depends on the parent view being a SoilAnalysisView with Micronutrients
                    // loaded. SoilAnalysisView is an "as" cast and is null for any other parent,
                    // so this line needs that parent.
                    var aluminiumUnit = this.LookupUnitDataProviderApplicationDescription.GetEntity(this.SoilAnalysisView.Micronutrients.AluminumUnitId);

                    // The index is computed only when aluminium is present and strictly positive,
                    // phosphorus is present, and both units match the expected symbols exactly
                    // (case-sensitive comparison). The positive check keeps the divisor away from
                    // zero. Any other combination falls through to the null result below, so a
                    // missing or mismatched unit yields no index.
                    if (this.SoilAnalysisView.Micronutrients.Aluminum.HasValue && this.SoilAnalysisView.Micronutrients.Aluminum.Value > 0 &&
                        this.Phosphorus.HasValue && phosphorusUnit.Symbol == this.kilogramPerHectareSymbol && aluminiumUnit.Symbol == this.partPerMillionSymbol)
                    {
                        // The getter sets ISP1RightType as a side effect, so the field's enabled
                        // state follows whether a value could be computed. The right type is only
                        // correct after ISP1 has been read at least once since its inputs changed.
                        this.ISP1RightType = RightType.Allow;

                        // Worked example: phosphorus 224 kg/ha with aluminium 100 ppm gives 224 /
                        // (100 * 2.24) * 100 = 100. The 2.24 factor only makes sense because the
                        // guard above has already fixed phosphorus to kg/ha and aluminium to ppm;
                        // widening the accepted units without converting first would give a wrong
                        // index.
                        return this.Phosphorus.Value / (this.SoilAnalysisView.Micronutrients.Aluminum.Value * 2.24m) * 100m;
                    }
                }

                // Reached outside Canada and whenever any input is missing, non-positive or in the
                // wrong unit. Forbid and null always go together, so the field is never shown as
                // editable while empty because of bad inputs.
                this.ISP1RightType = RightType.Forbid;

                return null;
            }
        }

        /// <summary>
		/// <c>PropertyDescription</c> for the <see cref="ISP1RightType"/> property.
		/// </summary>
		public static readonly ViewValueProperty<SoilAnalysisElementsView, RightType> ISP1RightTypeProperty =
			new ViewValueProperty<SoilAnalysisElementsView, RightType>("ISP1RightType");

		/// <summary>
		/// Gets or sets the <see cref="ISP1RightType"/> property.
		/// </summary>
		/// <value>The ISP1RightType.</value>
		public RightType ISP1RightType
		{
			// This is a view-only property, backed by a ViewValueProperty rather than an entity
			// property, so it is never persisted. It is written by the ISP1 getter rather than by
			// user input.
			get { return this.GetValue<RightType>(ISP1RightTypeProperty); }
			set { this.SetValue(ISP1RightTypeProperty, value); }
		}

        #endregion Canada

        #region Sodium

        /// <summary>
        /// Gets the Sodium states
        /// </summary>
        public static RightType SodiumRightType
        {
            get
            {
                // This right type and the ones that follow for soluble salts, CaCO3, IPC, total
                // carbon and C/N ratio all hide their field in Canada and allow it everywhere
                // else. They do not look at any function right, so access settings cannot
                // re-enable them in Canada.
                return IsCanada ? RightType.Forbid : RightType.Allow;
            }
        }

        #endregion Sodium

        #region SolubleSalts

        /// <summary>
        /// Gets the Soluble Salts states
        /// </summary>
        public static RightType SolubleSaltsRightType
        {
            get
            {
                return IsCanada ? RightType.Forbid : RightType.Allow;
            }
        }

        #endregion SolubleSalts

        #region TotalCaCO3

        /// <summary>
        /// Gets the Total CaCO3 states
        /// </summary>
        public static RightType TotalCaCO3RightType
        {
            get
            {
                return IsCanada ? RightType.Forbid : RightType.Allow;
            }
        }

        #endregion TotalCaCO3

        #region FreeCaCO3

        /// <summary>
        /// Gets the Free CaCO3 states
        /// </summary>
        public static RightType FreeCaCO3RightType
        {
            get
            {
                return IsCanada ? RightType.Forbid : RightType.Allow;
            }
        }

        #endregion FreeCaCO3

        #region IPC

        /// <summary>
        /// Gets the IPC states
        /// </summary>
        public static RightType IPCRightType
        {
            get
            {
                return IsCanada ? RightType.Forbid : RightType.Allow;
            }
        }

        #endregion IPC

        #region TotalCarbon

        /// <summary>
        /// Gets the Total Carbon states
        /// </summary>
        public static RightType TotalCarbonRightType
        {
            get
            {
                return IsCanada ? RightType.Forbid : RightType.Allow;
            }
        }

        #endregion TotalCarbon

        #region CN Ratio

        /// <summary>
        /// Gets the CN Ratio states
        /// </summary>
        public static RightType CNRatioRightType
        {
            get
            {
                return IsCanada ? RightType.Forbid : RightType.Allow;
            }
        }

        #endregion CN Ratio

        /// <summary>
        /// Gets the KClpHLabel
        /// </summary>
        public string KClpHLabel
        {
            // In Canada the same KCl pH value is shown under a different resource label. Only the
            // label changes; the stored property stays KClpH in every country.
            get { return IsCanada ? ApplicationResources.Instance.GetString("Core.Analysis.SoilAnalysis.InputSoilAnalysisForm.CanadaKClpHLabel")
                    : ApplicationResources.Instance.GetString("Core.Analysis.SoilAnalysis.InputSoilAnalysisForm.KClpHLabel"); }
        }
    }
}
