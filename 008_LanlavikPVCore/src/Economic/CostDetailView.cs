namespace Lanlavik.PV.Core.Economic
{
	/// <summary>
	/// Class that represents the view model specification of entity <see cref="CostDetail" />.<br />
	/// </summary>
	[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public class CostDetailView : Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Economic.CostDetail>
	{
		#region Properties

		#region CostDetailViewInstance

		/// <summary>
		/// Property describing the instance property <see cref="CostDetail.CostDetailViewInstance" />.<br />
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Economic.CostDetail, CostDetailView> CostDetailViewInstance = new Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Economic.CostDetail, CostDetailView>();
		#endregion

		#region Id

		/// <summary>
		/// Property describing the property <see cref="CostDetail.Id" />.<br />
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.CostDetail, CostDetailView, System.Guid> IdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.CostDetail, CostDetailView, System.Guid>("Id"
		);
		/// <summary>
		/// Detail cost identifier.
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Guid Id
		{
			get
			{
				return GetValue<System.Guid>(IdProperty);
			}
			set
			{
				SetValue<System.Guid>(IdProperty, value);
			}
		}
		#endregion

		#region Name

		/// <summary>
		/// Property describing the property <see cref="CostDetail.Name" />.<br />
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.CostDetail, CostDetailView, string> NameProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.CostDetail, CostDetailView, string>("Name"
		);
		/// <summary>
		/// Detail cost name.
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string Name
		{
			get
			{
				return GetValue<string>(NameProperty);
			}
			set
			{
				SetValue<string>(NameProperty, value);
			}
		}
		#endregion

		#region Cost

		/// <summary>
		/// Property describing the property <see cref="CostDetail.Cost" />.<br />
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.CostDetail, CostDetailView, System.Nullable<decimal>> CostProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Economic.CostDetail, CostDetailView, System.Nullable<decimal>>("Cost"
		);
		/// <summary>
		/// Detail cost value.
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<decimal> Cost
		{
			get
			{
				return GetValue<System.Nullable<decimal>>(CostProperty);
			}
			set
			{
				SetValue<System.Nullable<decimal>>(CostProperty, value);
			}
		}
		#endregion

		#endregion

        /// <summary>
        /// Convert a cost according to amount kind.
        /// </summary>
        /// <param name="amountKind">Amount kind to use for conversion.</param>
        /// <param name="cost">Value.</param>
        /// <returns>Converted amount.</returns>
        public decimal Convert(Lanlavik.PV.Common.Parcels.Plot.Synthesis.AmountKind amountKind, decimal? cost)
        {
            if (Module is Action.ActionCostGraphModule)
                return ((Action.ActionCostGraphModule)Module).Convert(amountKind, cost, true);

            return cost.Value;
        }
	}
}
