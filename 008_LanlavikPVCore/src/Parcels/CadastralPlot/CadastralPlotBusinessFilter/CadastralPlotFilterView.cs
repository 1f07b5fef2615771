using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.CadastralPlot;

namespace Lanlavik.PV.Core.Parcels.CadastralPlot.CadastralPlotBusinessFilter
{
	public class CadastralPlotFilterView : FilterBaseView<CadastralPlotFilter>
	{
		/// <summary>
		/// CadastralPlotFilter Instance property 
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public static readonly EntityInstanceProperty<CadastralPlotFilter, CadastralPlotFilterView> CadastralPlotFilterViewInstance = new EntityInstanceProperty<CadastralPlotFilter, CadastralPlotFilterView>();
		/// <summary>
		/// CadastralPlotFilter.CityIds property description
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public static readonly EntityListPrimitiveProperty<CadastralPlotFilter, CadastralPlotFilterView, string> CityIdsProperty = new EntityListPrimitiveProperty<CadastralPlotFilter, CadastralPlotFilterView, string>( "CityIds" );
		/// <summary>
		/// CadastralPlotFilter.FarmingKinds property description
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public static readonly EntityListPrimitiveProperty<CadastralPlotFilter, CadastralPlotFilterView, FarmingKind> FarmingKindsProperty = new EntityListPrimitiveProperty<CadastralPlotFilter, CadastralPlotFilterView, FarmingKind>( "FarmingKinds" );
		/// <summary>
		/// CadastralPlotFilter.OwnerIds property description
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public static readonly EntityListPrimitiveProperty<CadastralPlotFilter, CadastralPlotFilterView, Guid> OwnerIdsProperty = new EntityListPrimitiveProperty<CadastralPlotFilter, CadastralPlotFilterView, Guid>( "OwnerIds" );
		/// <summary>
		/// CadastralPlotFilter.Area property description
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public static readonly EntityReferenceProperty<CadastralPlotFilter, CadastralPlotFilterView, AreaFilter, AreaFilterView> AreaProperty = new EntityReferenceProperty<CadastralPlotFilter, CadastralPlotFilterView, AreaFilter, AreaFilterView>( "Area" );
		/// <summary>
		/// CadastralPlotFilter.PVCadastralPlotKinds property description
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public static readonly EntityValueProperty<CadastralPlotFilter, CadastralPlotFilterView, Lanlavik.PV.Common.Parcels.CadastralPlot.PVCadastralPlotKind> PVCadastralPlotKindsProperty = new EntityValueProperty<CadastralPlotFilter, CadastralPlotFilterView, PVCadastralPlotKind>( "PVCadastralPlotKinds" );

		[DependOn("PVCadastralPlotKinds")]
		public bool IsTraceVisible
		{
			get
			{
				return ( PVCadastralPlotKinds & PVCadastralPlotKind.Trace ) == PVCadastralPlotKind.Trace;
			}

			set
			{
				if( value )
				{
					PVCadastralPlotKinds |= PVCadastralPlotKind.Trace;
				}
				else
				{
					PVCadastralPlotKinds &= ~PVCadastralPlotKind.Trace;
				}
			}
		}

		[DependOn("PVCadastralPlotKinds")]
		public bool IsCadastralPlotVisible
		{
			get
			{
				return ( PVCadastralPlotKinds & PVCadastralPlotKind.CadastralPlot ) == PVCadastralPlotKind.CadastralPlot;
			}

			set
			{
				if( value )
				{
					PVCadastralPlotKinds |= PVCadastralPlotKind.CadastralPlot;
				}
				else
				{
					PVCadastralPlotKinds &= ~PVCadastralPlotKind.CadastralPlot;
				}
			}
		}

		[System.CodeDom.Compiler.GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public IList<string> CityIds
		{
			get
			{
				return GetValue(CityIdsProperty);
			}

			set
			{
				SetValue(CityIdsProperty, value);
			}
		}

		[System.CodeDom.Compiler.GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public IList<FarmingKind> FarmingKinds
		{
			get
			{
				return GetValue(FarmingKindsProperty);
			}

			set
			{
				SetValue(FarmingKindsProperty, value);
			}
		}

		[System.CodeDom.Compiler.GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public IList<Guid> OwnerIds
		{
			get
			{
				return GetValue(OwnerIdsProperty);
			}

			set
			{
				SetValue(OwnerIdsProperty, value);
			}
		}

		[System.CodeDom.Compiler.GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public AreaFilterView Area
		{
			get
			{
				return GetValue(AreaProperty);
			}
		}

		[System.CodeDom.Compiler.GeneratedCode( "Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0" )]
		public Lanlavik.PV.Common.Parcels.CadastralPlot.PVCadastralPlotKind PVCadastralPlotKinds
		{
			get
			{
				return GetValue(PVCadastralPlotKindsProperty);
			}

			set
			{
				SetValue(PVCadastralPlotKindsProperty, value);
			}
		}
	}
}
