using Lanlavik.PV.Common.Parcels.Plot.IntraPlot;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Parcels.Plot.InputPlot
{
	/// <summary>
	///	IntraPlotDataSourceView
	/// <para>Vue Plot > Parcele > Intra-Plot > Data Source</para>
	/// </summary>
	public class IntraPlotDataSourceView : Lanlavik.Windows.Data.EntityViewBase<IntraPlotDataSource>
	{
		#region Properties

		#region Instance (IntraPlotDataSourceViewInstance)

		/// <summary>
		/// Descripteur d'instance
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<Lanlavik.PV.Common.Parcels.Plot.IntraPlot.IntraPlotDataSource, IntraPlotDataSourceView> IntraPlotDataSourceViewInstance = new EntityInstanceProperty<Lanlavik.PV.Common.Parcels.Plot.IntraPlot.IntraPlotDataSource, IntraPlotDataSourceView>();

		#endregion


		#region Id (Id)

		/// <summary>
		/// Descripteur de propriété : Identifiant
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.IntraPlot.IntraPlotDataSource, IntraPlotDataSourceView, System.Guid> IdProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.IntraPlot.IntraPlotDataSource, IntraPlotDataSourceView, System.Guid>("Id");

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
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.IntraPlot.IntraPlotDataSource, IntraPlotDataSourceView, string> NameProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.IntraPlot.IntraPlotDataSource, IntraPlotDataSourceView, string>("Name");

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


		#region Date (Date)

		/// <summary>
		/// Descripteur de propriété : Date
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.IntraPlot.IntraPlotDataSource, IntraPlotDataSourceView, System.DateTime?> DateProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.IntraPlot.IntraPlotDataSource, IntraPlotDataSourceView, System.DateTime?>("Date");

		/// <summary>
		/// Date
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.DateTime? Date
		{
			get { return this.GetValue(DateProperty); }
			set { this.SetValue(DateProperty, value); }
		}

		#endregion


		#region Content (Content)

		/// <summary>
		/// Descripteur de propriété : Contenu
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.IntraPlot.IntraPlotDataSource, IntraPlotDataSourceView, byte[]> ContentProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.IntraPlot.IntraPlotDataSource, IntraPlotDataSourceView, byte[]>("Content");

		/// <summary>
		/// Contenu
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public byte[] Content
		{
			get { return this.GetValue(ContentProperty); }
			set { this.SetValue(ContentProperty, value); }
		}

		#endregion


		#region Coverage (Coverage)

		/// <summary>
		/// Descripteur de propriété : Coverage
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.IntraPlot.IntraPlotDataSource, IntraPlotDataSourceView, byte[]> CoverageProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.IntraPlot.IntraPlotDataSource, IntraPlotDataSourceView, byte[]>("Coverage");

		/// <summary>
		/// Coverage
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public byte[] Coverage
		{
			get { return this.GetValue(CoverageProperty); }
			set { this.SetValue(CoverageProperty, value); }
		}

		#endregion


		#region VariableIds (VariableIds)

		/// <summary>
		/// Descripteur de propriété multi-valué : Identifiant variables
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityListPrimitiveProperty<Lanlavik.PV.Common.Parcels.Plot.IntraPlot.IntraPlotDataSource, IntraPlotDataSourceView, System.Guid> VariableIdsProperty = new EntityListPrimitiveProperty<Lanlavik.PV.Common.Parcels.Plot.IntraPlot.IntraPlotDataSource, IntraPlotDataSourceView, System.Guid>("VariableIds");

		/// <summary>
		/// Identifiant variables
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public IList<System.Guid> VariableIds
		{
			get { return this.GetValue(VariableIdsProperty); }
			set { this.SetValue(VariableIdsProperty, value); }
		}

		#endregion


		#region VariableCodes (VariableCodes)

		/// <summary>
		/// Descripteur de propriété multi-valué : Codes Variables
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityListPrimitiveProperty<Lanlavik.PV.Common.Parcels.Plot.IntraPlot.IntraPlotDataSource, IntraPlotDataSourceView, string> VariableCodesProperty = new EntityListPrimitiveProperty<Lanlavik.PV.Common.Parcels.Plot.IntraPlot.IntraPlotDataSource, IntraPlotDataSourceView, string>("VariableCodes");

		/// <summary>
		/// Codes Variables
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public IList<string> VariableCodes
		{
			get { return this.GetValue(VariableCodesProperty); }
			set { this.SetValue(VariableCodesProperty, value); }
		}

		#endregion


		#region SrsId (SrsId)

		/// <summary>
		/// Descripteur de propriété : Système géodésique
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.IntraPlot.IntraPlotDataSource, IntraPlotDataSourceView, string> SrsIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Parcels.Plot.IntraPlot.IntraPlotDataSource, IntraPlotDataSourceView, string>("SrsId");

		/// <summary>
		/// Système géodésique
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string SrsId
		{
			get { return this.GetValue(SrsIdProperty); }
			set { this.SetValue(SrsIdProperty, value); }
		}

		#endregion

		#endregion
    }
}
