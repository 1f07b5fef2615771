using Lanlavik.PV.Common.Parcels.Plot.IntraPlot;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System;

namespace Lanlavik.PV.Core.Parcels.Plot.InputPlot
{
	/// <summary>
	///	IntraPlotCategoryView
	/// <para>Vue Plot > Parcele > Intra-Plot > Category</para>
	/// </summary>
	public class IntraPlotCategoryView : Lanlavik.Windows.Data.EntityViewBase<IntraPlotCategory>
	{
		#region Properties

		#region Instance (IntraPlotCategoryViewInstance)

		/// <summary>
		/// Descripteur d'instance
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<Lanlavik.PV.Common.Parcels.Plot.IntraPlot.IntraPlotCategory, IntraPlotCategoryView> IntraPlotCategoryViewInstance = new EntityInstanceProperty<Lanlavik.PV.Common.Parcels.Plot.IntraPlot.IntraPlotCategory, IntraPlotCategoryView>();

		#endregion


		#region Id (Id)

		/// <summary>
		/// Descripteur de propriété : Identifiant
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.IntraPlot.IntraPlotCategory, IntraPlotCategoryView, System.Guid> IdProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.IntraPlot.IntraPlotCategory, IntraPlotCategoryView, System.Guid>("Id");

		/// <summary>
		/// Identifiant
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Guid Id
		{
			get { return this.GetValue(IdProperty); }
			set { this.SetValue(IdProperty, value); }
		}

		#endregion


		#region Name (Name)

		/// <summary>
		/// Descripteur de propriété : Désignation
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.IntraPlot.IntraPlotCategory, IntraPlotCategoryView, string> NameProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.IntraPlot.IntraPlotCategory, IntraPlotCategoryView, string>("Name");

		/// <summary>
		/// Désignation
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string Name
		{
			get { return this.GetValue(NameProperty); }
			set { this.SetValue(NameProperty, value); }
		}

		#endregion


		#region IntraPlotDataSources (IntraPlotDataSources)

		/// <summary>
		/// Descripteur de propriété multi-valué : Sources de données intra-parcellaires
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityListProperty<Lanlavik.PV.Common.Parcels.Plot.IntraPlot.IntraPlotCategory, IntraPlotCategoryView, Lanlavik.PV.Common.Parcels.Plot.IntraPlot.IntraPlotDataSource, IntraPlotDataSourceView> IntraPlotDataSourcesProperty = new EntityListProperty<Lanlavik.PV.Common.Parcels.Plot.IntraPlot.IntraPlotCategory, IntraPlotCategoryView, Lanlavik.PV.Common.Parcels.Plot.IntraPlot.IntraPlotDataSource, IntraPlotDataSourceView>("IntraPlotDataSources");

		/// <summary>
		/// Sources de données intra-parcellaires
		/// </summary>

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public ListView<IntraPlotDataSourceView> IntraPlotDataSources
		{
			get { return this.GetValue(IntraPlotDataSourcesProperty); }
		}

		#endregion

		#endregion
	}
}
