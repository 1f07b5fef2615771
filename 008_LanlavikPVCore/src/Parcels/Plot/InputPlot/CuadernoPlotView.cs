using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.Windows.Data.PropertyDescription;
using System;

namespace Lanlavik.PV.Core.Parcels.Plot.InputPlot
{
	/// <summary>
	///	CuadernoPlotView
	/// <para>Classe de vue Parcelles > Parcelles > Cuaderno</para>
	/// </summary>
	public class CuadernoPlotView : Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Parcels.Plot.CuadernoPlot>
	{
		#region Properties

		#region Instance (CuadernoPlotViewInstance)

		/// <summary>
		/// Descripteur d'instance
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<Lanlavik.PV.Common.Parcels.Plot.CuadernoPlot, CuadernoPlotView> CuadernoPlotViewInstance = new EntityInstanceProperty<Lanlavik.PV.Common.Parcels.Plot.CuadernoPlot, CuadernoPlotView>();

		#endregion


		#region AgriculturalActivityDetailId (AgriculturalActivityDetailId)

		/// <summary>
		/// Descripteur de propriété : Activité agricole
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.CuadernoPlot, CuadernoPlotView, short?> AgriculturalActivityDetailIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.CuadernoPlot, CuadernoPlotView, short?>("AgriculturalActivityDetailId");

		/// <summary>
		/// Activité agricole
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public short? AgriculturalActivityDetailId
		{
			get { return this.GetValue(AgriculturalActivityDetailIdProperty); }
			set { this.SetValue(AgriculturalActivityDetailIdProperty, value); }
		}

		#endregion


		#region SustainableManagement (SustainableManagement)

		/// <summary>
		/// Descripteur de propriété : Gestion durable
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.CuadernoPlot, CuadernoPlotView, bool?> SustainableManagementProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.CuadernoPlot, CuadernoPlotView, bool?>("SustainableManagement");

		/// <summary>
		/// Gestion durable
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public bool? SustainableManagement
		{
			get { return this.GetValue(SustainableManagementProperty); }
			set { this.SetValue(SustainableManagementProperty, value); }
		}

		#endregion

		#region CuadernoCropKind (CuadernoCropKind)

		/// <summary>
		/// Descripteur de propriété : Type de culture Cuaderno
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.CuadernoPlot, CuadernoPlotView, PV.Common.Parcels.CuadernoCropKind> CuadernoCropKindProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.CuadernoPlot, CuadernoPlotView, PV.Common.Parcels.CuadernoCropKind>("CuadernoCropKind");

		/// <summary>
		/// Type de culture Cuaderno
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public PV.Common.Parcels.CuadernoCropKind CuadernoCropKind
		{
			get { return this.GetValue(CuadernoCropKindProperty); }
			set { this.SetValue(CuadernoCropKindProperty, value); }
		}

		#endregion


		#region CoverKindIds (CoverKindIds)

		/// <summary>
		/// Descripteur de propriété : Code couvert
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityListPrimitiveProperty<Lanlavik.PV.Common.Parcels.Plot.CuadernoPlot, CuadernoPlotView, System.Int16> CoverKindIdsProperty = new EntityListPrimitiveProperty<Lanlavik.PV.Common.Parcels.Plot.CuadernoPlot, CuadernoPlotView, System.Int16>("CoverKindIds");

		/// <summary>
		/// Code couvert
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Collections.Generic.IList<System.Int16> CoverKindIds
		{
			get { return this.GetValue(CoverKindIdsProperty); }
			set { this.SetValue(CoverKindIdsProperty, value); }
		}

		#endregion

		#endregion
	}
}
