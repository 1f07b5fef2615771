/*
 * Builds, for one legend variable, the Extractor that pairs map objects with aspect ids, choosing
 * a per-kind query builder from SheetBusinessKind. Make first rewrites the variable's aspect
 * expression in place through AspectPvFctSubstitute. The chosen branch then adds the object id
 * column and that expression to its builder, builds the SQL and passes the query, parameters and
 * the theme's default aspect to a DbExtractor. Numerical plot themes are wrapped in an outer query
 * that turns each value into the aspect of the numeric legend interval containing it. The public
 * properties are state that the branches read, so they must be set before Make is called.
 */
using Microsoft.Data.SqlClient;
using Lanlavik.PV.Common.Right;
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Analysis.SoilAnalysis;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Location;
using Lanlavik.PV.Common.Map.PrintingZone;
using Lanlavik.PV.Common.Map.SIE;
using Lanlavik.PV.Common.Map.SNA;
using Lanlavik.PV.Common.Map.Secondary;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Map.ZDH;
using Lanlavik.PV.Common.Map.Znt;
using Lanlavik.PV.Common.Parcels.CadastralPlot;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.SqlParsing;
using Lanlavik.PV.Core.Map.Legends;
using System.Linq;

namespace Lanlavik.PV.Core.Map.Representation {

	public class ExtractorFactory {
		/// <summary>
		/// Connect and Br are passed to every DbExtractor and to each helper service this class
		/// creates.
		/// </summary>
		public Lanlavik.Progiciel.Data.Connect Connect { get; set; }
		public Lanlavik.Data.BusinessResult Br { get; set; }
		/// <summary>
		/// Selects the branch in Make and is also handed to the substitution step.
		/// </summary>
		public SheetBusinessKindKind SheetBusinessKind { get; set; }
		/// <summary>
		/// Used by the substitution step, the economic runtime parameters and the numeric legend
		/// lookup.
		/// </summary>
		public Guid ThirdId { get; set; }
		/// <summary>
		/// Only SecondaryObject reads this.
		/// </summary>
		public MapObjectTables MapObjectTable { get; set; }

		public Extractor Make(LegendVariable theme) {
			// Runs before the dispatch because every branch reads theme.AspectIdPathAst. It
			// replaces that tree on the caller's object, so calling Make twice with the same theme
			// substitutes the already rewritten tree again.
			SubstituteFct(theme);

			switch(this.SheetBusinessKind) {
				case SheetBusinessKindKind.PlotBusinessKind:
					return this.Plot(theme);
				case SheetBusinessKindKind.IsletBusinessKind:
					return Islet(theme);
				case SheetBusinessKindKind.AlrarixIsletBusinessKind:
					return AlrarixIslet(theme);
				case SheetBusinessKindKind.CadastralPlotBusinessKind:
					return CadastralPlot(theme);
				case SheetBusinessKindKind.ExclusionCauseBusinessKind:
					return ExclusionCause(theme);
				case SheetBusinessKindKind.ExclusionZoneBusinessKind:
					return ExclusionZone(theme);
				case SheetBusinessKindKind.ExcludedAreaBusinessKind:
					return ExcludedArea(theme);
				case SheetBusinessKindKind.SieBusinessKind:
					return Sie(theme);
				case SheetBusinessKindKind.ZdhBusinessKind:
					return Zdh(theme);
				case SheetBusinessKindKind.SnaBusinessKind:
					return Sna(theme);
				case SheetBusinessKindKind.PlantedGrapeBusinessKind:
					return PlantedGrape(theme);
				// All three kinds share one secondary object query.
				case SheetBusinessKindKind.SecondaryBusinessKind:
				case SheetBusinessKindKind.ContainerBusinessKind:
				case SheetBusinessKindKind.ContainerLinkBusinessKind:
					return SecondaryObject(theme);
				case SheetBusinessKindKind.CityBusinessKind:
					return City(theme);
				case SheetBusinessKindKind.CountryBusinessKind:
					return Country(theme);
				case SheetBusinessKindKind.RegionLevel1BusinessKind:
					return RegionLevel1(theme);
				case SheetBusinessKindKind.RegionLevel2BusinessKind:
					return RegionLevel2(theme);
				case SheetBusinessKindKind.SoilAnalysisBusinessKind:
					return SoilAnalysis(theme);
				case SheetBusinessKindKind.SpreadingUnitBusinessKind:
					return SpreadingUnit(theme);
				case SheetBusinessKindKind.ExcludedSPAreaBusinessKind:
					return ExcludedSPArea(theme);
				case SheetBusinessKindKind.ExclusionSPZoneBusinessKind:
					return ExclusionSPZone(theme);
				case SheetBusinessKindKind.PrintingZoneBusinessKind:
					return this.PrintingZone(theme);
				case SheetBusinessKindKind.ExcludedZntAreaBusinessKind:
					return ExcludedZntArea(theme);
				case SheetBusinessKindKind.ExclusionZntZoneBusinessKind:
					return ExclusionZntZone(theme);
				case SheetBusinessKindKind.FertiPlotBusinessKind:
					return FertiPlot(theme);
				// These kinds build no query: the NullExtractor maps every object to Guid.Empty.
				case SheetBusinessKindKind.BopaBusinessKind:
				case SheetBusinessKindKind.BcufBusinessKind:
				case SheetBusinessKindKind.PlmcBusinessKind:
				case SheetBusinessKindKind.AgrislopeBusinessKind:
				case SheetBusinessKindKind.AgriflowBusinessKind:
					return new NullExtractor(Guid.Empty);
				// Any kind without a case, including a newly added enum value, fails here.
				default:
					throw new NotImplementedException();
			}
		}

		/// <summary>
		/// Copies this factory's context onto the substitute and tags it with the theme variable id
		/// before rewriting the aspect expression tree.
		/// </summary>
		private void SubstituteFct(LegendVariable lv) {
			AspectPvFctSubstitute fctSubstitute = new AspectPvFctSubstitute();
			fctSubstitute.Connect = this.Connect;
			fctSubstitute.Br = this.Br;
			fctSubstitute.ThirdId = this.ThirdId;
			fctSubstitute.SheetBusinessKind = this.SheetBusinessKind;
			fctSubstitute.ThemeVariableId = lv.Id;

			// A theme without an expression tree is left untouched.
			if(lv.AspectIdPathAst != null) {
				lv.AspectIdPathAst = fctSubstitute.Run(lv.AspectIdPathAst);
			}
		}

		private Extractor PrintingZone(LegendVariable theme) {
			PrintingZoneQueryBuilder qb = new PrintingZoneQueryBuilder();
			// Every branch adds the object id column first and the aspect expression second.
			qb.Fields.Add("PV.PrintingZone.MapObjectId");
			qb.Fields.Add(theme.AspectIdPathAst);
			qb.MapObjectIds = new Guid[] { Guid.Empty, Guid.Empty };
			qb.Build();

			return new DbExtractor(Connect, Br, qb.Query, qb.Params, theme.DefaultAspectId);
		}

		private Extractor ExclusionSPZone(LegendVariable theme) {
			ExclusionSPZoneQueryBuilder qb = new ExclusionSPZoneQueryBuilder();
			qb.Fields.Add("PV.ExclusionSPZone.MapObjectId");
			qb.Fields.Add(theme.AspectIdPathAst);
			qb.MapObjectIds =new Guid[] { Guid.Empty, Guid.Empty };
			qb.Build();

			return new DbExtractor(Connect, Br, qb.Query, qb.Params, theme.DefaultAspectId);
		}
		private Extractor ExcludedSPArea(LegendVariable theme) {
			ExcludedSPAreaQueryBuilder qb = new ExcludedSPAreaQueryBuilder();
			qb.Fields.Add("PV.ExcludedSPArea.MapObjectId");
			qb.Fields.Add(theme.AspectIdPathAst);
			qb.MapObjectIds = new Guid[] { Guid.Empty, Guid.Empty };
			qb.Build();

			return new DbExtractor(Connect, Br, qb.Query, qb.Params, theme.DefaultAspectId);
		}

		private Extractor ExclusionZntZone(LegendVariable theme) {
			ExclusionZntZoneQueryBuilder qb = new ExclusionZntZoneQueryBuilder();
			qb.Fields.Add("PV.ExclusionZntZone.MapObjectId");
			qb.Fields.Add(theme.AspectIdPathAst);
			qb.MapObjectIds = new Guid[] { Guid.Empty, Guid.Empty };
			qb.Build();

			return new DbExtractor(Connect, Br, qb.Query, qb.Params, theme.DefaultAspectId);
		}
		private Extractor ExcludedZntArea(LegendVariable theme) {
			ExcludedZntAreaQueryBuilder qb = new ExcludedZntAreaQueryBuilder();
			qb.Fields.Add("PV.ExcludedZntArea.MapObjectId");
			qb.Fields.Add(theme.AspectIdPathAst);
			qb.MapObjectIds = new Guid[] { Guid.Empty, Guid.Empty };
			qb.Build();

			return new DbExtractor(Connect, Br, qb.Query, qb.Params, theme.DefaultAspectId);
		}

		private Extractor Plot(LegendVariable theme) {
			PlotQueryBuilder qb = new PlotQueryBuilder();
			qb.Fields.Add("PV.Plot.MapObjectId");
			// The numeric wrapper reads V.MapObjectId and V.Value, so this alias is required when
			// the theme is Numerical.
			qb.Fields.Add(theme.AspectIdPathAst, "Value");
			qb.MapObjectIds = new Guid[] { Guid.Empty, Guid.Empty };
			// Objects without geometry are left out of the query.
			qb.OnlyWithGeometry = true;

			String query;
			if(theme.ThemeKind == ThemeKind.Numerical) {
				// Indent has to be set before Build, because Build produces the qb.Query text that
				// is nested in the wrapper.
				qb.Indent = 1;
				qb.Build();
				query = MakeNumericLegendQuery(theme, qb.Query, qb.Params);
			}
			else {
				qb.Build();
				query = qb.Query;
			}

			// The runtime parameters are added after construction, onto the extractor's own
			// RuntimeParameters collection.
			DbExtractor result = new DbExtractor(Connect, Br, query, qb.Params, theme.DefaultAspectId);

			// Names of the table variables used by the aspect expression drive which economic
			// parameters are added.
			List<String> tableVariables = GetTableVariables(theme.AspectIdPathAst);
			EconomicRuntimeParameters.Add(Connect, Br, ThirdId, tableVariables, result.RuntimeParameters);

			// Unlike the economic parameters, these depend on the theme rather than on the
			// expression.
			TfiRuntimeParameters.Add(Connect, Br, theme.Theme, result.RuntimeParameters);
			return result;
		}

		/// <summary>
		/// Walks the tree with FindVariables and collects the Name of each table variable the
		/// callback receives. A name met twice is added twice.
		/// </summary>
		private static List<String> GetTableVariables(AstNode aspectIdPath) {
			List<String> res = new List<String>();
			FindVariables.Execute(aspectIdPath, null, tbl => res.Add(tbl.Name));
			return res;
		}

		private Extractor Islet(LegendVariable theme) {
			IsletQueryBuilder qb = new IsletQueryBuilder();
			qb.Fields.Add("PV.Islet.MapObjectId");
			qb.Fields.Add(theme.AspectIdPathAst);
			qb.MapObjectIds = new Guid[] { Guid.Empty, Guid.Empty };
			// Islet, AlrarixIslet and CadastralPlot filter on geometry through GeometryFilter
			// instead of OnlyWithGeometry.
			qb.GeometryFilter = GeometryFilter.WithGeometry;
			qb.Build();

			return new DbExtractor(Connect, Br, qb.Query, qb.Params, theme.DefaultAspectId);
		}
		private Extractor AlrarixIslet(LegendVariable theme) {
			// This theme needs no SQL from the builder; a dedicated extractor handles it with just
			// the connection and result object.
			if(theme.Theme == Theme.NonComparedAlrarixComparisonAspectTense) {
				return new AlrarixComparisonAspectExtractor(Connect, Br);
			}

			// Apart from the early return above, this builds exactly the same query as Islet.
			IsletQueryBuilder qb = new IsletQueryBuilder();
			qb.Fields.Add("PV.Islet.MapObjectId");
			qb.Fields.Add(theme.AspectIdPathAst);
			qb.MapObjectIds = new Guid[] { Guid.Empty, Guid.Empty };
			qb.GeometryFilter = GeometryFilter.WithGeometry;
			qb.Build();

			return new DbExtractor(Connect, Br, qb.Query, qb.Params, theme.DefaultAspectId);
		}
		private Extractor CadastralPlot(LegendVariable theme) {
			CadastralPlotQueryBuilder qb = new CadastralPlotQueryBuilder();
			qb.Fields.Add("PV.CadastralPlot.MapObjectId");
			qb.Fields.Add(theme.AspectIdPathAst);
			qb.MapObjectIds = new Guid[] { Guid.Empty, Guid.Empty };
			qb.GeometryFilter = GeometryFilter.WithGeometry;
			qb.Build();

			return new DbExtractor(Connect, Br, qb.Query, qb.Params, theme.DefaultAspectId);
		}
		/// <summary>
		/// ExclusionCause, ExclusionZone, ExcludedArea, Sie, Zdh and Sna apply no geometry filter.
		/// </summary>
		private Extractor ExclusionCause(LegendVariable theme) {
			ExclusionCauseQueryBuilder qb = new ExclusionCauseQueryBuilder();
			qb.Fields.Add("PV.ExclusionCause.MapObjectId");
			qb.Fields.Add(theme.AspectIdPathAst);
			qb.MapObjectIds = new Guid[] { Guid.Empty, Guid.Empty };
			qb.Build();

			return new DbExtractor(Connect, Br, qb.Query, qb.Params, theme.DefaultAspectId);
		}
		private Extractor ExclusionZone(LegendVariable theme) {
			ExclusionZoneQueryBuilder qb = new ExclusionZoneQueryBuilder();
			qb.Fields.Add("PV.ExclusionZone.MapObjectId");
			qb.Fields.Add(theme.AspectIdPathAst);
			qb.MapObjectIds = new Guid[] { Guid.Empty, Guid.Empty };
			qb.Build();

			return new DbExtractor(Connect, Br, qb.Query, qb.Params, theme.DefaultAspectId);
		}
		private Extractor ExcludedArea(LegendVariable theme) {
			ExcludedAreaQueryBuilder qb = new ExcludedAreaQueryBuilder();
			qb.Fields.Add("PV.ExcludedArea.MapObjectId");
			qb.Fields.Add(theme.AspectIdPathAst);
			qb.MapObjectIds = new Guid[] { Guid.Empty, Guid.Empty };
			qb.Build();

			return new DbExtractor(Connect, Br, qb.Query, qb.Params, theme.DefaultAspectId);
		}
		private Extractor Sie(LegendVariable theme) {
			SIEQueryBuilder qb = new SIEQueryBuilder();
			qb.Fields.Add("PV.Sie.MapObjectId");
			qb.Fields.Add(theme.AspectIdPathAst);
			qb.MapObjectIds = new Guid[] { Guid.Empty, Guid.Empty };
			qb.Build();

			return new DbExtractor(Connect, Br, qb.Query, qb.Params, theme.DefaultAspectId);
		}
		private Extractor Zdh(LegendVariable theme) {
			ZDHQueryBuilder qb = new ZDHQueryBuilder();
			qb.Fields.Add("PV.Zdh.MapObjectId");
			qb.Fields.Add(theme.AspectIdPathAst);
			qb.MapObjectIds = new Guid[] { Guid.Empty, Guid.Empty };
			qb.Build();

			return new DbExtractor(Connect, Br, qb.Query, qb.Params, theme.DefaultAspectId);
		}
		private Extractor Sna(LegendVariable theme) {
			SnaQueryBuilder qb = new SnaQueryBuilder();
			qb.Fields.Add("PV.Sna.MapObjectId");
			qb.Fields.Add(theme.AspectIdPathAst);
			qb.MapObjectIds = new Guid[] { Guid.Empty, Guid.Empty };
			qb.Build();

			return new DbExtractor(Connect, Br, qb.Query, qb.Params, theme.DefaultAspectId);
		}
		private Extractor PlantedGrape(LegendVariable theme) {
			PlantedGrapeQueryBuilder qb = new PlantedGrapeQueryBuilder();
			qb.Fields.Add("PV.PlantedGrape.MapObjectId");
			qb.Fields.Add(theme.AspectIdPathAst);
			qb.MapObjectIds = new Guid[] { Guid.Empty, Guid.Empty };
			// PlantedGrape is the only non-plot kind that uses OnlyWithGeometry.
			qb.OnlyWithGeometry = true;
			qb.Build();

			return new DbExtractor(Connect, Br, qb.Query, qb.Params, theme.DefaultAspectId);
		}
		private Extractor SecondaryObject(LegendVariable theme) {
			SecondaryObjectQueryBuilder qb = new SecondaryObjectQueryBuilder();
			// Parcel tables link secondary objects at plot level; any other table links them at
			// ALRARIX islet level.
			qb.Level = this.MapObjectTable == MapObjectTables.Parcel ? RightLinkLevel.Plot : RightLinkLevel.AlrarixIslet;
			// The column is qualified by a bare alias, not a PV. table name, so it must match the
			// alias the secondary object builder uses.
			qb.Fields.Add("SecondaryObject.MapObjectId");
			qb.Fields.Add(theme.AspectIdPathAst);
			qb.MapObjectIds = new Guid[] { Guid.Empty, Guid.Empty };
			qb.Build();

			return new DbExtractor(Connect, Br, qb.Query, qb.Params, theme.DefaultAspectId);
		}

		private Extractor SoilAnalysis(LegendVariable theme) {
			// SoilAnalysis, SpreadingUnit and the location kinds below follow the same two-column
			// pattern with no geometry filter.
			SoilAnalysisQueryBuilder qb = new SoilAnalysisQueryBuilder();
			qb.Fields.Add("PV.SoilAnalysis.MapObjectId");
			qb.Fields.Add(theme.AspectIdPathAst);
			qb.MapObjectIds = new Guid[] { Guid.Empty, Guid.Empty };
			qb.Build();

			return new DbExtractor(Connect, Br, qb.Query, qb.Params, theme.DefaultAspectId);
		}
		private Extractor SpreadingUnit(LegendVariable theme) {
			SpreadingUnitQueryBuilder qb = new SpreadingUnitQueryBuilder();
			qb.Fields.Add("PV.SpreadingUnit.MapObjectId");
			qb.Fields.Add(theme.AspectIdPathAst);
			qb.MapObjectIds = new Guid[] { Guid.Empty, Guid.Empty };
			qb.Build();

			return new DbExtractor(Connect, Br, qb.Query, qb.Params, theme.DefaultAspectId);
		}

		//Location
		private Extractor City(LegendVariable theme) {
			CityQueryBuilder qb = new CityQueryBuilder();
			qb.Fields.Add("PV.City.MapObjectId");
			qb.Fields.Add(theme.AspectIdPathAst);
			qb.MapObjectIds = new Guid[] { Guid.Empty, Guid.Empty };
			qb.Build();

			return new DbExtractor(Connect, Br, qb.Query, qb.Params, theme.DefaultAspectId);
		}
		private Extractor RegionLevel2(LegendVariable theme) {
			RegionLevel2QueryBuilder qb = new RegionLevel2QueryBuilder();
			// The region and country columns use the builder's location aliases rather than PV.
			// table names.
			qb.Fields.Add("RegionLevel2Location.MapObjectId");
			qb.Fields.Add(theme.AspectIdPathAst);
			qb.MapObjectIds = new Guid[] { Guid.Empty, Guid.Empty };
			qb.Build();

			return new DbExtractor(Connect, Br, qb.Query, qb.Params, theme.DefaultAspectId);
		}
		private Extractor RegionLevel1(LegendVariable theme) {
			RegionLevel1QueryBuilder qb = new RegionLevel1QueryBuilder();
			qb.Fields.Add("RegionLevel1Location.MapObjectId");
			qb.Fields.Add(theme.AspectIdPathAst);
			qb.MapObjectIds = new Guid[] { Guid.Empty, Guid.Empty };
			qb.Build();

			return new DbExtractor(Connect, Br, qb.Query, qb.Params, theme.DefaultAspectId);
		}
		private Extractor Country(LegendVariable theme) {
			CountryQueryBuilder qb = new CountryQueryBuilder();
			qb.Fields.Add("CountryLocation.MapObjectId");
			qb.Fields.Add(theme.AspectIdPathAst);
			qb.MapObjectIds = new Guid[] { Guid.Empty, Guid.Empty };
			qb.Build();

			return new DbExtractor(Connect, Br, qb.Query, qb.Params, theme.DefaultAspectId);
		}

		/// <summary>
		/// Same numeric handling as Plot, and it keys on PV.Plot.MapObjectId, but it adds neither
		/// economic nor Tfi runtime parameters.
		/// </summary>
		private Extractor FertiPlot(LegendVariable theme) {
			FertiPlotQueryBuilder qb = new FertiPlotQueryBuilder();
			qb.Fields.Add("PV.Plot.MapObjectId");
			qb.Fields.Add(theme.AspectIdPathAst, "Value");
			qb.MapObjectIds = new Guid[] { Guid.Empty, Guid.Empty };
			qb.OnlyWithGeometry = true;

			String query;
			if(theme.ThemeKind == ThemeKind.Numerical) {
				qb.Indent = 1;
				qb.Build();
				query = MakeNumericLegendQuery(theme, qb.Query, qb.Params);
			}
			else {
				qb.Build();
				query = qb.Query;
			}

			return new DbExtractor(Connect, Br, query, qb.Params, theme.DefaultAspectId);
		}

		/// <summary>
		/// Wraps a built value query so that each object gets the aspect of the numeric legend
		/// interval its value falls in. It returns the new SQL and adds two parameters to the list
		/// passed in, which must be the same list given to the DbExtractor.
		/// </summary>
		private String MakeNumericLegendQuery(LegendVariable theme, String baseQuery, IList<SqlParameter> parameters) {
			// The legend is looked up by theme variable id and third id, and only the first tuple
			// item is used.
			Guid numericLegendId = new NumericLegendDalService() { Connect = this.Connect, Br = this.Br }.GetNumericLegendId(theme.Id, this.ThirdId).Item1;

			// InvariantCulture keeps the formatting independent of the thread culture; the base
			// query is inserted verbatim at {0}.
			String result = String.Format(System.Globalization.CultureInfo.InvariantCulture, @"
SELECT V.MapObjectId, NLI.AspectId
FROM (
{0}
) V
LEFT OUTER JOIN (
   SELECT AspectId, Min, Max
   FROM PV.NumericLegendInterval
   WHERE DomainId IN (@LanlavikDomainId, @DomainId) AND NumericLegendId = @NumericLegendId
   ) NLI ON V.Value >= ISNULL(NLI.Min, -99999999999) AND V.Value < ISNULL(NLI.Max, +99999999999) 
", baseQuery);
			// Only @NumericLegendId and @LanlavikDomainId are added here; the wrapper also
			// references @DomainId.
			parameters.Add(SqlQueryService.CreateGuidParameter("@NumericLegendId", numericLegendId));
			parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

			return result;
		}
	}
}
