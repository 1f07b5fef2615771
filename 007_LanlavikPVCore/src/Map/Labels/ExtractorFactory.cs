/*
 * Turns a label configuration into an extractor that reads label values for map objects of one
 * business kind. Make first parses each variable's SQL text into expression trees, then rewrites
 * PVFCT function calls in those trees, and then dispatches on SheetBusinessKind to a per-kind
 * method. Each per-kind method puts the map object id first in a query builder's field list,
 * appends every variable's expressions in order, builds the query and pairs it with one formatter
 * per variable whose column indexes follow that same order. Unit settings, plot settings and units
 * are loaded lazily through the factory's connection and cached in its fields, and each load's
 * business result is merged into Br.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.IC.Common.Parsing;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Analysis.SoilAnalysis;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Location;
using Lanlavik.PV.Common.Map.PrintingZone;
using Lanlavik.PV.Common.Map.SIE;
using Lanlavik.PV.Common.Map.Secondary;
using Lanlavik.PV.Common.Map.SNA;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Map.Znt;
using Lanlavik.PV.Common.Map.ZDH;
using Lanlavik.PV.Common.Parcel;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.CadastralPlot;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.SqlParsing;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Labels;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Core.Settings;

namespace Lanlavik.PV.Core.Map.Labels
{
  /// <summary>
  /// Callers set the properties and then call Make. The lazily loaded settings and units stay
  /// cached on the instance, so later Make calls on the same factory reuse them rather than
  /// reloading.
  /// </summary>
  public class ExtractorFactory
  {
    /// <summary>
    /// Connect and Br are handed to every query and extractor, and Br also collects the business
    /// results of each settings or unit load, so both must be set before Make.
    /// </summary>
    public Progiciel.Data.Connect Connect { get; set; }
    public BusinessResult Br { get; set; }
    public SheetBusinessKindKind SheetBusinessKind { get; set; }
    public MapObjectTables MapObjectTable { get; set; }
    /// <summary>
    /// Read only by the Plot branch, where it is passed to the economic runtime parameters.
    /// </summary>
    public Guid ThirdId { get; set; }
    /// <summary>
    /// Read only when a formatter uses CostPerSurfaceDecimal, to look up the main currency.
    /// </summary>
    public Rights.FunctionManager FunctionManager { get; set; }

    /// <summary>
    /// Mutates desc: every variable's AstExpressions list is replaced and then rewritten in place,
    /// so the same settings object reflects the last Make call made with it.
    /// </summary>
    public Extractor Make(LabelSqlSettings desc)
    {
      // Must run first: substitution, field collection and formatter indexing all read
      // AstExpressions, which only exist after parsing.
      BuildAst(desc);
      // PVFCT calls are resolved here, before any builder sees the expressions, so the generated
      // SQL holds literals or database calls instead of them.
      new FctSubstitute(this).Substitute(desc);

      switch (SheetBusinessKind)
      {
        case SheetBusinessKindKind.Plot:
          return Plot(desc);

        case SheetBusinessKindKind.Islet:
        case SheetBusinessKindKind.IsletBalance:
          return Islet(desc);

        case SheetBusinessKindKind.CadastralPlot:
          return CadastralPlot(desc);

        case SheetBusinessKindKind.ExclusionCause:
          return ExclusionCause(desc);

        case SheetBusinessKindKind.ExclusionZone:
          return ExclusionZone(desc);

        case SheetBusinessKindKind.ExcludedArea:
          return ExcludedArea(desc);

        case SheetBusinessKindKind.SIE:
          return Sie(desc);

        case SheetBusinessKindKind.ZDH:
          return Zdh(desc);

        case SheetBusinessKindKind.SNA:
          return Sna(desc);

        case SheetBusinessKindKind.PlantedGrape:
          return PlantedGrape(desc);

        case SheetBusinessKindKind.ZPS:
        case SheetBusinessKindKind.Ladder:
        case SheetBusinessKindKind.ZV:
          return SecondaryObject(desc);

        case SheetBusinessKindKind.City:
          return City(desc);

        case SheetBusinessKindKind.Country:
          return Country(desc);

        case SheetBusinessKindKind.RegionLevel1:
          return RegionLevel1(desc);

        case SheetBusinessKindKind.RegionLevel2:
          return RegionLevel2(desc);

        case SheetBusinessKindKind.SpreadingUnit:
          return SpreadingUnit(desc);

        case SheetBusinessKindKind.ExcludedSPArea:
          return ExcludedSPArea(desc);

        case SheetBusinessKindKind.ExclusionSPZone:
          return ExclusionSPZone(desc);

        case SheetBusinessKindKind.PrintingZone:
          return PrintingZone(desc);

        case SheetBusinessKindKind.SoilAnalysis:
          return SoilAnalysis(desc);

        case SheetBusinessKindKind.ExcludedZntArea:
          return ExcludedZntArea(desc);

        case SheetBusinessKindKind.ExclusionZntZone:
          return ExclusionZntZone(desc);

        case SheetBusinessKindKind.FertiPlot:
          return FertiPlot(desc);

        // These kinds get an extractor that produces no database query, so their labels stay empty
        // instead of failing.
        case SheetBusinessKindKind.Node:
        case SheetBusinessKindKind.Arc:
        case SheetBusinessKindKind.PlantedGrapeLot:
        case SheetBusinessKindKind.BeePlot:
        case SheetBusinessKindKind.PastOff:
          return new NullExtractor();
      }

      // Reached for any kind not listed in the switch.
      throw new NotImplementedException();
    }

    // Extractor on ExcludedSPArea.
    Extractor ExcludedSPArea(LabelSqlSettings desc)
    {
      var qb = new ExcludedSPAreaQueryBuilder();
      // Column 0 is always the map object id; GetFormatters starts its indexes at 1 because of
      // this.
      qb.Fields.Add("PV.ExcludedSPArea.MapObjectId");
      AddSqlExpressions(desc, qb.Fields);

      qb.MapObjectIds = new[] { Guid.Empty, Guid.Empty };
      qb.Build();

      return new DbExtractor(Connect, Br, qb.Query, qb.Params, GetFormatters(desc), desc.ConcatMode);
    }

    // Extractor on ExclusionSPZone.
    Extractor ExclusionSPZone(LabelSqlSettings desc)
    {
      var qb = new ExclusionSPZoneQueryBuilder();
      qb.Fields.Add("PV.ExclusionSPZone.MapObjectId");
      AddSqlExpressions(desc, qb.Fields);

      qb.MapObjectIds = new[] { Guid.Empty, Guid.Empty };
      qb.Build();

      return new DbExtractor(Connect, Br, qb.Query, qb.Params, GetFormatters(desc), desc.ConcatMode);
    }

    // Extractor on ExcludedZntArea.
    Extractor ExcludedZntArea(LabelSqlSettings desc)
    {
      var qb = new ExcludedZntAreaQueryBuilder();
      qb.Fields.Add("PV.ExcludedZntArea.MapObjectId");
      AddSqlExpressions(desc, qb.Fields);

      qb.MapObjectIds = new[] { Guid.Empty, Guid.Empty };
      qb.Build();

      return new DbExtractor(Connect, Br, qb.Query, qb.Params, GetFormatters(desc), desc.ConcatMode);
    }

    // Extractor on ExclusionZntZone.
    Extractor ExclusionZntZone(LabelSqlSettings desc)
    {
      var qb = new ExclusionZntZoneQueryBuilder();
      qb.Fields.Add("PV.ExclusionZntZone.MapObjectId");
      AddSqlExpressions(desc, qb.Fields);

      qb.MapObjectIds = new[] { Guid.Empty, Guid.Empty };
      qb.Build();

      return new DbExtractor(Connect, Br, qb.Query, qb.Params, GetFormatters(desc), desc.ConcatMode);
    }

    // Extractor on SpreadingUnit.
    Extractor SpreadingUnit(LabelSqlSettings desc)
    {
      var qb = new SpreadingUnitQueryBuilder();
      qb.Fields.Add("PV.SpreadingUnit.MapObjectId");
      AddSqlExpressions(desc, qb.Fields);

      qb.MapObjectIds = new[] { Guid.Empty, Guid.Empty };
      qb.Build();

      return new DbExtractor(Connect, Br, qb.Query, qb.Params, GetFormatters(desc), desc.ConcatMode);
    }

    // Extractor on Plot.
    Extractor Plot(LabelSqlSettings desc)
    {
      var qb = new PlotQueryBuilder();
      qb.Fields.Add("PV.Plot.MapObjectId");
      AddSqlExpressions(desc, qb.Fields);

      qb.MapObjectIds = new[] { Guid.Empty, Guid.Empty };
      // The flags are OR-ed, so the query covers all five plot kinds together; OnlyWithGeometry
      // adds a restriction to rows that have a geometry.
      qb.Kinds = PVPlotKinds.Registered | PVPlotKinds.Macro | PVPlotKinds.Hexagon | PVPlotKinds.Micro | PVPlotKinds.BlockingPaperwork;
      qb.OnlyWithGeometry = true;
      qb.Build();

      var r = new DbExtractor(Connect, Br, qb.Query, qb.Params, GetFormatters(desc), desc.ConcatMode);

      // Setup runtime parameters.
      var tableVariables = GetTableVariables(desc);
      EconomicRuntimeParameters.Add(Connect, Br, ThirdId, tableVariables, r.RuntimeParameters);
      // TFI runtime parameters are added only when at least one variable carries one of these two
      // ids; other variables do not trigger them.
      if (desc.Variables.FirstOrDefault(item => item.Id == new Guid("B01D1F14-C3BC-4504-A06C-4A42599FB879") || item.Id == new Guid("BA4BDD7E-5BDD-4528-AB9C-45158E8E88D4")) != null)
      {
        TfiRuntimeParameters.Add(Connect, Br, Theme.Tfi, r.RuntimeParameters);
      }

      return r;
    }

    // Extractor on Islet.
    Extractor Islet(LabelSqlSettings desc)
    {
      var qb = new IsletQueryBuilder();
      qb.Fields.Add("PV.Islet.MapObjectId");
      AddSqlExpressions(desc, qb.Fields);

      qb.MapObjectIds = new[] { Guid.Empty, Guid.Empty };
      // Unlike most kinds, islets and cadastral plots are limited to polygon geometries.
      qb.GeometryFilter = GeometryFilter.Polygon;
      qb.Build();

      return new DbExtractor(Connect, Br, qb.Query, qb.Params, GetFormatters(desc), desc.ConcatMode);
    }

    // Extractor on CadastralPlot.
    Extractor CadastralPlot(LabelSqlSettings desc)
    {
      var qb = new CadastralPlotQueryBuilder();
      qb.Fields.Add("PV.CadastralPlot.MapObjectId");
      AddSqlExpressions(desc, qb.Fields);

      qb.MapObjectIds = new[] { Guid.Empty, Guid.Empty };
      qb.GeometryFilter = GeometryFilter.Polygon;

      qb.Build();

      var r = new DbExtractor(Connect, Br, qb.Query, qb.Params, GetFormatters(desc), desc.ConcatMode);

      return r;
    }

    // Extractor on ExclusionCause.
    Extractor ExclusionCause(LabelSqlSettings desc)
    {
      var qb = new ExclusionCauseQueryBuilder();
      qb.Fields.Add("PV.ExclusionCause.MapObjectId");
      AddSqlExpressions(desc, qb.Fields);

      qb.MapObjectIds = new[] { Guid.Empty, Guid.Empty };
      qb.Build();

      return new DbExtractor(Connect, Br, qb.Query, qb.Params, GetFormatters(desc), desc.ConcatMode);
    }

    // Extractor on ExclusionZone.
    Extractor ExclusionZone(LabelSqlSettings desc)
    {
      var qb = new ExclusionZoneQueryBuilder();
      qb.Fields.Add("PV.ExclusionZone.MapObjectId");
      AddSqlExpressions(desc, qb.Fields);

      qb.MapObjectIds = new[] { Guid.Empty, Guid.Empty };
      qb.Build();

      return new DbExtractor(Connect, Br, qb.Query, qb.Params, GetFormatters(desc), desc.ConcatMode);
    }

    // Extractor on ExcludedArea.
    Extractor ExcludedArea(LabelSqlSettings desc)
    {
      var qb = new ExcludedAreaQueryBuilder();
      qb.Fields.Add("PV.ExcludedArea.MapObjectId");
      AddSqlExpressions(desc, qb.Fields);

      qb.MapObjectIds = new[] { Guid.Empty, Guid.Empty };
      qb.Build();

      return new DbExtractor(Connect, Br, qb.Query, qb.Params, GetFormatters(desc), desc.ConcatMode);
    }

    // Extractor on SIE.
    Extractor Sie(LabelSqlSettings desc)
    {
      var qb = new SIEQueryBuilder();
      qb.Fields.Add("PV.Sie.MapObjectId");
      AddSqlExpressions(desc, qb.Fields);

      qb.MapObjectIds = new[] { Guid.Empty, Guid.Empty };
      qb.Build();

      return new DbExtractor(Connect, Br, qb.Query, qb.Params, GetFormatters(desc), desc.ConcatMode);
    }

    // Extractor on ZDH.
    Extractor Zdh(LabelSqlSettings desc)
    {
      var qb = new ZDHQueryBuilder();
      qb.Fields.Add("PV.Zdh.MapObjectId");
      AddSqlExpressions(desc, qb.Fields);

      qb.MapObjectIds = new[] { Guid.Empty, Guid.Empty };
      qb.Build();

      return new DbExtractor(Connect, Br, qb.Query, qb.Params, GetFormatters(desc), desc.ConcatMode);
    }

    // Extractor on SNA.
    Extractor Sna(LabelSqlSettings desc)
    {
      var qb = new SnaQueryBuilder();
      qb.Fields.Add("PV.Sna.MapObjectId");
      AddSqlExpressions(desc, qb.Fields);

      qb.MapObjectIds = new[] { Guid.Empty, Guid.Empty };
      qb.Build();

      return new DbExtractor(Connect, Br, qb.Query, qb.Params, GetFormatters(desc), desc.ConcatMode);
    }

    // Extractor on PlantedGrape.
    Extractor PlantedGrape(LabelSqlSettings desc)
    {
      var qb = new PlantedGrapeQueryBuilder();
      qb.Fields.Add("PV.PlantedGrape.MapObjectId");
      AddSqlExpressions(desc, qb.Fields);

      qb.MapObjectIds = new[] { Guid.Empty, Guid.Empty };
      qb.OnlyWithGeometry = true;
      qb.Build();

      return new DbExtractor(Connect, Br, qb.Query, qb.Params, GetFormatters(desc), desc.ConcatMode);
    }

    // Extractor on SecondaryObject.
    Extractor SecondaryObject(LabelSqlSettings desc)
    {
      var qb = new SecondaryObjectQueryBuilder();
      // The right link level follows the table the map objects come from: Plot for documents,
      // Islet for every other table.
      qb.Level = MapObjectTable == MapObjectTables.Document ? RightLinkLevel.Plot : RightLinkLevel.Islet;
      qb.Fields.Add("SecondaryObject.MapObjectId");
      AddSqlExpressions(desc, qb.Fields);

      qb.MapObjectIds = new[] { Guid.Empty, Guid.Empty };
      qb.Build();

      return new DbExtractor(Connect, Br, qb.Query, qb.Params, GetFormatters(desc), desc.ConcatMode);
    }

    // Extractor on City.
    Extractor City(LabelSqlSettings desc)
    {
      var qb = new CityQueryBuilder();
      qb.Fields.Add("PV.City.MapObjectId");
      AddSqlExpressions(desc, qb.Fields);

      qb.MapObjectIds = new[] { Guid.Empty, Guid.Empty };
      qb.Build();

      return new DbExtractor(Connect, Br, qb.Query, qb.Params, GetFormatters(desc), desc.ConcatMode);
    }

    // Extractor on RegionLevel2.
    Extractor RegionLevel2(LabelSqlSettings desc)
    {
      var qb = new RegionLevel2QueryBuilder();
      // For the location kinds the id column comes from an alias without the PV schema prefix, so
      // the field name must match the alias the builder uses.
      qb.Fields.Add("RegionLevel2Location.MapObjectId");
      AddSqlExpressions(desc, qb.Fields);

      qb.MapObjectIds = new[] { Guid.Empty, Guid.Empty };
      qb.Build();

      return new DbExtractor(Connect, Br, qb.Query, qb.Params, GetFormatters(desc), desc.ConcatMode);
    }

    // Extractor on RegionLevel1.
    Extractor RegionLevel1(LabelSqlSettings desc)
    {
      var qb = new RegionLevel1QueryBuilder();
      qb.Fields.Add("RegionLevel1Location.MapObjectId");
      AddSqlExpressions(desc, qb.Fields);

      qb.MapObjectIds = new[] { Guid.Empty, Guid.Empty };
      qb.Build();

      return new DbExtractor(Connect, Br, qb.Query, qb.Params, GetFormatters(desc), desc.ConcatMode);
    }

    // Extractor on Country.
    Extractor Country(LabelSqlSettings desc)
    {
      var qb = new CountryQueryBuilder();
      qb.Fields.Add("CountryLocation.MapObjectId");
      AddSqlExpressions(desc, qb.Fields);

      qb.MapObjectIds = new[] { Guid.Empty, Guid.Empty };
      qb.Build();

      return new DbExtractor(Connect, Br, qb.Query, qb.Params, GetFormatters(desc), desc.ConcatMode);
    }

    // Extractor on PrintingZone.
    Extractor PrintingZone(LabelSqlSettings desc)
    {
      var qb = new PrintingZoneQueryBuilder();
      qb.Fields.Add("PV.PrintingZone.MapObjectId");
      AddSqlExpressions(desc, qb.Fields);

      qb.MapObjectIds = new[] { Guid.Empty, Guid.Empty };
      qb.Build();

      return new DbExtractor(Connect, Br, qb.Query, qb.Params, GetFormatters(desc), desc.ConcatMode);
    }

    // Extractor on SoilAnalysis.
    Extractor SoilAnalysis(LabelSqlSettings desc)
    {
      var qb = new SoilAnalysisQueryBuilder();
      qb.Fields.Add("PV.SoilAnalysis.MapObjectId");
      AddSqlExpressions(desc, qb.Fields);

      qb.MapObjectIds = new[] { Guid.Empty, Guid.Empty };
      qb.Build();

      return new DbExtractor(Connect, Br, qb.Query, qb.Params, GetFormatters(desc), desc.ConcatMode);
    }

    // Extractor on FertiPlot.
    Extractor FertiPlot(LabelSqlSettings desc)
    {
      var qb = new FertiPlotQueryBuilder();
      // FertiPlot reads the id from the Plot table rather than a table of its own name.
      qb.Fields.Add("PV.Plot.MapObjectId");
      AddSqlExpressions(desc, qb.Fields);

      qb.MapObjectIds = new[] { Guid.Empty, Guid.Empty };
      qb.OnlyWithGeometry = true;
      qb.Build();

      return new DbExtractor(Connect, Br, qb.Query, qb.Params, GetFormatters(desc), desc.ConcatMode);
    }

    /// <summary>
    /// Fills AstExpressions for each variable with one tree per expression in its SqlExpression
    /// text. TryParse advances i past what it consumed; the loop then skips one token and parses
    /// the next expression until the token list is exhausted. For example, if the first parse stops
    /// at index 1 in three tokens, i becomes 2, the second parse ends at 3 and the variable holds
    /// two trees. Any failed parse throws ArgumentException naming desc.
    /// </summary>
    static void BuildAst(LabelSqlSettings desc)
    {
      foreach (var v in desc.Variables)
      {
        // A fresh list each time, so a second call does not append to trees left from an earlier
        // one.
        v.AstExpressions = new List<AstNode>();
        var i = 0;
        string msg;
        var toks = Tokenizer.Tokenize(v.SqlExpression);
        var e = SqlExpressionParser.TryParse(toks, ref i, out msg);
        if (e == null)
          throw new ArgumentException("Parse failed.", nameof(desc));

        v.AstExpressions.Add(e);

        while (i != toks.Count)
        {
          i++;
          e = SqlExpressionParser.TryParse(toks, ref i, out msg);
          if (e == null)
            throw new ArgumentException("Parse failed.", nameof(desc));

          v.AstExpressions.Add(e);
        }
      }
    }

    /// <summary>
    /// Appends expressions variable by variable and, within a variable, in parse order;
    /// GetFormatters relies on this exact order to compute column indexes.
    /// </summary>
    static void AddSqlExpressions(LabelSqlSettings desc, QueriedExpressionCollection fields)
    {
      foreach (var v in desc.Variables)
      {
        foreach (var e in v.AstExpressions)
        {
          fields.Add(e);
        }
      }
    }

    /// <summary>
    /// Returns one formatter per variable, in variable order. fmtIndex is the first column of the
    /// current variable: it starts at 1 after the id column and grows by that variable's expression
    /// count. With two variables holding 2 and 1 expressions, their formatters get base indexes 1
    /// and 3.
    /// </summary>
    List<Formatter> GetFormatters(LabelSqlSettings desc)
    {
      var fmtIndex = 1;
      var r = new List<Formatter>(desc.Variables.Count);

      var fm = new FormatMaker(this);
      foreach (var v in desc.Variables)
      {
        Formatter f;
        // Without formatter code, the variable's first column is shown as a plain string.
        if (string.IsNullOrEmpty(v.FormatterCode))
        {
          f = new StringFormat(fmtIndex, null);
        }
        else
        {
          string msg;
          var toks = Tokenizer.Tokenize(v.FormatterCode);
          // The formatter code is parsed as a single expression and walked by the shared
          // FormatMaker, which is reused for each variable; BaseIndex is set before each visit and
          // Result is read right after it.
          var expr = SqlExpressionParser.TryParse(toks, out msg);

          fm.BaseIndex = fmtIndex;
          expr.Accept(fm);

          f = fm.Result;
        }
        r.Add(f);

        // Advances by the expression count, not by one, because a variable with several
        // expressions occupies several consecutive columns.
        fmtIndex += v.AstExpressions.Count;
      }

      return r;
    }

    // Get the list of all tables referenced via {...} in desc.
    static List<string> GetTableVariables(LabelSqlSettings desc)
    {
      var res = new List<string>();
      foreach (var v in desc.Variables)
      {
        foreach (var node in v.AstExpressions)
        {
          // The callback collects each table name found in the tree; duplicates are allowed here
          // and removed below.
          FindVariables.Execute(
            node,
            null,
            tbl => { res.Add(tbl.Name); } );
        }
      }

      // Make the elements of the list unique.
      res.Sort();
      // Unique returns the count of distinct leading entries; RemoveRange drops everything after
      // them, so the list ends sorted and free of duplicates.
      var p = Lanlavik.IC.Common.Std.Unique(res);
      res.RemoveRange(p, res.Count - p);
      return res;
    }

    PlotKindSurfaceUnitType GetSurfaceUnitType()
    {
      // The surface unit type depends only on the current SheetBusinessKind.
      return SheetBusinessKindRule.GetSurfaceUnitType(SheetBusinessKind);
    }

    Common.Settings.UnitSettings GetUnitSettings()
    {
      // Loaded once per factory; later calls return the cached settings.
      if ((_unitSettings == null))
        _unitSettings = Lanlavik.PV.Core.Settings.UnitSettingsDalService.Load(Connect, Br);

      return _unitSettings;
    }

    Common.Settings.PlotSettings GetPlotSettings()
    {
      if ((_plotSettings == null))
      {
        BusinessResult brPlotSettings;
        // The load's business result is merged into Br so load problems surface with the factory's
        // other results.
        _plotSettings = (PlotSettings)(new PlotSettingsDalService().LoadSettings(PVContextLevel.Service, out brPlotSettings));
        Br.Merge(brPlotSettings);
      }

      return _plotSettings;
    }

    Unit GetSurfaceUnit(PlotKindSurfaceUnitType surfUnitType)
    {
      Unit u;
      // Units are cached per surface unit type, so each type is loaded at most once; Add follows a
      // failed lookup and so never meets an existing key.
      if (!_surfaceUnits.TryGetValue(surfUnitType, out u))
      {
        BusinessResult br;
        u = LoadUnitService.LoadPlotKindSurfaceUnit(surfUnitType, Connect, out br);
        Br.Merge(br);
        _surfaceUnits.Add(surfUnitType, u);
      }
      return u;
    }

    Unit GetUnitU()
    {
      if ((_unitU == null))
      {
        // A fixed unit id; the result wrapper is merged into Br before its Value is cached.
        var r = LoadUnitService.GetUnit(new Guid("5091D672-BAF9-4A96-A182-3AC59C95F018"), Connect);
        Br.Merge(r);
        _unitU = r.Value;
      }
      return _unitU;
    }

    /// <summary>
    /// Rewrites PVFCT function calls in the parsed label expressions into plain SQL nodes before
    /// the query is built. It reaches back into the owning factory for settings and units, so those
    /// loads happen during Make.
    /// </summary>
    class FctSubstitute
    {
      readonly ExtractorFactory _owner;

      public FctSubstitute(ExtractorFactory owner)
      {
        this._owner = owner;
      }

      public void Substitute(LabelSqlSettings desc)
      {
        foreach (var v in desc.Variables)
        {
          for (var i = 0; i != v.AstExpressions.Count; ++i)
          {
            var e = v.AstExpressions[i];
            // Post-order traversal visits children before parents, so nested calls are already
            // replaced when their enclosing node is examined; the possibly replaced root is
            // written back into the list.
            AstTransform.DepthFirstPostOrder(ref e, Substitute);
            v.AstExpressions[i] = e;
          }
        }
      }

      AstNode Substitute(AstNode node)
      {
        // Only function calls whose name has the PVFCT prefix are rewritten; every other node is
        // returned unchanged.
        if (!(node is FunctionCall fc))
          return node;

        if (!fc.Name.StartsWith("PVFCT.", StringComparison.OrdinalIgnoreCase))
          return node;

        switch (fc.Name)
        {
          case "PVFCT.DbResourceString":
            return DbResourceString(fc.Args[0]);

          case "PVFCT.ResourceString":
            return ResourceString(fc.Args[0]);

          case "PVFCT.Settings":
            return Settings(fc.Args[0]);

          case "PVFCT.SurfaceUnit":
            return SurfaceUnit(fc.Args[0]);
        }

        // Reached for a prefixed name with no case above.
        throw new NotImplementedException();
      }

      /// <summary>
      /// Keeps the lookup in the database by calling IW.GetResourceString, adding the current
      /// service context's two-letter language code and country as extra text arguments.
      /// </summary>
      static AstNode DbResourceString(AstNode arg)
      {
        return new FunctionCall(
          "IW.GetResourceString",
          new List<AstNode>
          {
            arg,
            new LiteralText(Progiciel.ServiceModel.ServiceContext.Current.Language.TwoLetterISOLanguageName),
            new LiteralText(Progiciel.ServiceModel.ServiceContext.Current.Country)
          });
      }

      static AstNode ResourceString(AstNode arg)
      {
        // Resolved now from the application resources into a text literal; the argument must be a
        // text literal or the cast throws.
        return new LiteralText(ApplicationResources.Instance.GetString(((LiteralText)arg).Value));
      }

      /// <summary>
      /// Replaces a named plot setting with its integer value, loading plot settings on first use.
      /// Unknown setting names throw NotImplementedException.
      /// </summary>
      AstNode Settings(AstNode arg)
      {
        LiteralInteger r = new LiteralInteger();
        switch (((LiteralText)arg).Value)
        {
          case "Plot.IsSPEManureManaged":
            r.Value = (int)_owner.GetPlotSettings().IsSPEManureManaged;
            break;
          case "Plot.IsSPELiquidManureManaged":
            r.Value = (int)_owner.GetPlotSettings().IsSPELiquidManureManaged;
            break;
          case "Plot.IsSPEOtherManaged":
            r.Value = (int)_owner.GetPlotSettings().IsSPEOtherManaged;
            break;
          default:
            throw new NotImplementedException();
        }
        return r;
      }

      AstNode SurfaceUnit(AstNode arg)
      {
        switch (((LiteralText)arg).Value)
        {
          case "Conversion":
            // Conversion becomes a numeric literal and Symbol a text literal, both taken from the
            // surface unit of the factory's current business kind.
            return new LiteralNumber((double)_owner.GetSurfaceUnit(_owner.GetSurfaceUnitType()).Conversion);
          case "Symbol":
            return new LiteralText(_owner.GetSurfaceUnit(_owner.GetSurfaceUnitType()).Symbol);
        }

        throw new NotImplementedException();
      }

    }

    /// <summary>
    /// Walks a parsed formatter expression and leaves the matching Formatter in Result. Only
    /// function calls, null literals and text literals produce a formatter; every other node kind
    /// throws. Column arguments in formatter code are offsets added to BaseIndex, so the same code
    /// works for a variable at any position.
    /// </summary>
    class FormatMaker : NodeVisitor
    {
      readonly ExtractorFactory _owner;

      public Formatter Result { get; set; }

      public int BaseIndex { get; set; }

      public FormatMaker(ExtractorFactory owner)
      {
        this._owner = owner;
      }

      public override void BinaryOperator(BinaryOperator node)
      {
        throw new NotImplementedException();
      }

      public override void CaseNode(CaseNode node)
      {
        throw new NotImplementedException();
      }

      public override void CastNode(CastNode node)
      {
        throw new NotImplementedException();
      }

      public override void CountNode(CountNode node)
      {
        throw new NotImplementedException();
      }

      public override void RowNumber(RowNumberNode node)
      {
        throw new NotImplementedException();
      }

      public override void Field(Field node)
      {
        throw new NotImplementedException();
      }

      /// <summary>
      /// Each case picks unit parameters and wraps the column at BaseIndex, or columns at BaseIndex
      /// plus the given offsets. Unknown names throw NotSupportedException.
      /// </summary>
      public override void FunctionCall(FunctionCall node)
      {
        UnitParameters unitFormatParameters;
        switch (node.Name)
        {
          case "AreaDecimal":
            unitFormatParameters = GetAreaFormatParameters();
            Result = new DecimalFormat(BaseIndex, unitFormatParameters.Factor, unitFormatParameters.Format);
            break;

          case "AreaDouble":
            unitFormatParameters = GetAreaFormatParameters();
            Result = new DoubleFormat(BaseIndex, (double)unitFormatParameters.Factor, unitFormatParameters.Format);
            break;

          case "CostPerSurfaceDecimal":
            unitFormatParameters = GetCostPerSurfaceFormatString();
            Result = new DecimalFormat(BaseIndex, unitFormatParameters.Factor, unitFormatParameters.Format);
            break;

          case "UPerSurfaceDecimal":
            unitFormatParameters = GetUPerSurfaceFormatString();
            Result = new DecimalFormat(BaseIndex, unitFormatParameters.Factor, unitFormatParameters.Format);
            break;

          case "DistanceDecimal":
            unitFormatParameters = GetDistanceFormatParameters();
            Result = new DecimalFormat(BaseIndex, unitFormatParameters.Factor, unitFormatParameters.Format);
            break;

          case "DistanceDouble":
            unitFormatParameters = GetDistanceFormatParameters();
            Result = new DoubleFormat(BaseIndex, (double)unitFormatParameters.Factor, unitFormatParameters.Format);
            break;

          case "BoolLabel":
            Result = new BoolLabelFormat(BaseIndex, (node.Args[0] as LiteralText).Value);
            break;

          case "StringFormat":
            Result = new StringFormat(BaseIndex, (node.Args[0] as LiteralText).Value);
            break;

          case "Column":
            // Offset from the variable's first column: Column(1) with BaseIndex 3 reads column 4
            // as a string.
            var column = ((LiteralInteger)node.Args[0]).Value;
            Result = new StringFormat(BaseIndex + column, null);
            break;

          case "ResourceString":
            Result = new LiteralFormat(ApplicationResources.Instance.GetString((node.Args[0] as LiteralText).Value));
            break;

          case "UnitFormat":
            // Each argument is visited in turn and Result is captured right away, because the next
            // visit overwrites it; the two inner formatters are then combined into one.
            node.Args[0].Accept(this);
            var fmt1 = Result;
            node.Args[1].Accept(this);
            var fmt2 = Result;
            Result = new UnitFormat(BaseIndex, fmt1, fmt2);
            break;

          case "WkbArea":
            unitFormatParameters = GetAreaFormatParameters();
            // Both offsets are relative to BaseIndex: WkbArea(0, 1) with BaseIndex 3 reads columns
            // 3 and 4.
            Result = new AreaWkbFormat(
              BaseIndex + ((LiteralInteger)node.Args[0]).Value,
              BaseIndex + ((LiteralInteger)node.Args[1]).Value,
              (double)unitFormatParameters.Factor, unitFormatParameters.Format);
            break;

          case "WkbLength":
            unitFormatParameters = GetDistanceFormatParameters();
            Result = new LengthWkbFormat(
              BaseIndex + ((LiteralInteger)node.Args[0]).Value,
              BaseIndex + ((LiteralInteger)node.Args[1]).Value,
              (double)unitFormatParameters.Factor, unitFormatParameters.Format);
            break;

          case "WkbInteriorPoint":
            Result = new InteriorPointWkbFormat(
              BaseIndex + ((LiteralInteger)node.Args[0]).Value,
              BaseIndex + ((LiteralInteger)node.Args[1]).Value);
            break;

          case "IAESET":
            unitFormatParameters = GetAreaFormatParameters();
            // Six columns are read, each at BaseIndex plus its integer argument, and are shown in
            // the area unit and format.
            Result = new IAESETFormatter(
              BaseIndex + ((LiteralInteger)node.Args[0]).Value,
              BaseIndex + ((LiteralInteger)node.Args[1]).Value,
              BaseIndex + ((LiteralInteger)node.Args[2]).Value,
              BaseIndex + ((LiteralInteger)node.Args[3]).Value,
              BaseIndex + ((LiteralInteger)node.Args[4]).Value,
              BaseIndex + ((LiteralInteger)node.Args[5]).Value,
              (double)unitFormatParameters.Factor, unitFormatParameters.Format);
            break;


          default:
            throw new NotSupportedException();
        }
      }

      public override void ExpressionList(ExpressionList node)
      {
        throw new NotImplementedException();
      }

      public override void LiteralNull(LiteralNull node)
      {
        // A null literal gives a constant formatter with no text.
        Result = new LiteralFormat(null);
      }

      public override void LiteralNumber(LiteralNumber node)
      {
        throw new NotImplementedException();
      }

      public override void LiteralInteger(LiteralInteger node)
      {
        throw new NotImplementedException();
      }

      public override void LiteralText(LiteralText node)
      {
        // A text literal is shown as is, without reading any column.
        Result = new LiteralFormat(node.Value);
      }

      public override void Query(Query node)
      {
        throw new NotImplementedException();
      }

      public override void StarColumn(StarColumn node)
      {
        throw new NotImplementedException();
      }

      public override void UnaryOperator(UnaryOperator node)
      {
        throw new NotImplementedException();
      }

      public override void LocalVariable(LocalVariable node)
      {
        throw new NotImplementedException();
      }

      /// <summary>
      /// Loads only the configured distance unit and divides by its conversion to get the factor: a
      /// conversion of 1000 gives 0.001. luc[0] relies on the load returning that unit first.
      /// </summary>
      UnitParameters GetDistanceFormatParameters()
      {
        var us = _owner.GetUnitSettings();
        var filter = new LookupUnitFilter();
        filter.LoadingLevel = LoadingLevel.OnlyFilteredValue;
        filter.IdsToLoad = new HashSet<Guid>
        {
          us.DistanceUnitId
        };

        BusinessResult br;
        var luc = new LoadListService().LoadUnits(filter, _owner.Connect, out br);
        _owner.Br.Merge(br);

        var factor = 1M / luc[0].Conversion;

        var format = "##,###,##0.##";
        // Doubled braces escape to literal braces, so with a unit symbol m the result is
        // {0:##,###,##0.##} m, a composite format for the value followed by the symbol.
        format = string.Format(CultureInfo.InvariantCulture, "{{0:{0}}} {1}", format, luc[0].Symbol);

        return new UnitParameters(factor, format);
      }

      /// <summary>
      /// The numeric pattern comes from the unit settings for the current surface unit type, and
      /// the factor is the inverse of that unit's conversion, as in the distance case.
      /// </summary>
      UnitParameters GetAreaFormatParameters()
      {
        var us = _owner.GetUnitSettings();
        var uType = _owner.GetSurfaceUnitType();

        var format = ParcelRule.SurfaceFormat(us, uType);
        var u = _owner.GetSurfaceUnit(uType);
        format = string.Format(CultureInfo.InvariantCulture, "{{0:{0}}} {1}", format, u.Symbol);

        return new UnitParameters(1M / u.Conversion, format);
      }

      /// <summary>
      /// Factor 1 leaves the value unscaled; only the text changes, giving the currency symbol per
      /// surface unit symbol after a two-decimal number.
      /// </summary>
      UnitParameters GetCostPerSurfaceFormatString()
      {
        var currency = (_owner.FunctionManager.GetFunction("CountrySolution") as CountryInfoFunction).MainCurrency;
        var uType = _owner.GetSurfaceUnitType();
        var u = _owner.GetSurfaceUnit(uType);

        var format = string.Format(CultureInfo.InvariantCulture, "{{0:{0}}} {1}/{2}", "##,##0.00", currency.CurrencySymbol, u.Symbol);

        return new UnitParameters(1M, format);
      }

      /// <summary>
      /// Same layout as the cost format, but with the fixed unit from GetUnitU in place of the
      /// currency symbol.
      /// </summary>
      UnitParameters GetUPerSurfaceFormatString()
      {
        var u1 = _owner.GetUnitU();
        var uType = _owner.GetSurfaceUnitType();
        var u = _owner.GetSurfaceUnit(uType);

        var format = string.Format(CultureInfo.InvariantCulture, "{{0:{0}}} {1}/{2}", "##,##0.00", u1.Symbol, u.Symbol);

        return new UnitParameters(1M, format);
      }

      /// <summary>
      /// Pairs the multiplier applied to a raw value with the composite format string used to
      /// render it.
      /// </summary>
      class UnitParameters
      {
        public decimal Factor { get; set; }
        public string Format { get; set; }

        public UnitParameters(decimal factor, string format)
        {
          this.Factor = factor;
          this.Format = format;
        }
      }
    }

    /// <summary>
    /// Lazily filled caches; null or a missing key means not loaded yet for this factory.
    /// </summary>
    UnitSettings _unitSettings;
    PlotSettings _plotSettings;
    readonly Dictionary<PlotKindSurfaceUnitType, Unit> _surfaceUnits = new Dictionary<PlotKindSurfaceUnitType, Unit>();
    Unit _unitU;
  }
}
