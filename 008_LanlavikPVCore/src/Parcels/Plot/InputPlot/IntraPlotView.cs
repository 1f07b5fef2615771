using Lanlavik.PV.Common.Parcels.Plot.IntraPlot;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Parcels.Plot.InputPlot
{
	/// <summary>
	///	IntraPlotView
	/// <para>Vue Plot > Parcele > Intra-Plot</para>
	/// </summary>
	public class IntraPlotView : Lanlavik.Windows.Data.EntityViewBase<PV.Common.Parcels.Plot.IntraPlot.IntraPlot>
	{
		#region Properties

		#region Instance (IntraPlotViewInstance)

		/// <summary>
		/// Descripteur d'instance
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<PV.Common.Parcels.Plot.IntraPlot.IntraPlot, IntraPlotView> IntraPlotViewInstance = new EntityInstanceProperty<PV.Common.Parcels.Plot.IntraPlot.IntraPlot, IntraPlotView>();

		#endregion


		#region IntraPlotDataCategories (IntraPlotDataCategories)

		/// <summary>
		/// Descripteur de propriété multi-valué : Catégories intra-parcellaires
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityListProperty<PV.Common.Parcels.Plot.IntraPlot.IntraPlot, IntraPlotView, IntraPlotCategory, IntraPlotCategoryView> IntraPlotDataCategoriesProperty = new EntityListProperty<PV.Common.Parcels.Plot.IntraPlot.IntraPlot, IntraPlotView, IntraPlotCategory, IntraPlotCategoryView>("IntraPlotDataCategories");

		/// <summary>
		/// Catégories intra-parcellaires
		/// </summary>

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public ListView<IntraPlotCategoryView> IntraPlotDataCategories
		{
			get { return this.GetValue(IntraPlotDataCategoriesProperty); }
		}

		#endregion

		#endregion
	}
}
