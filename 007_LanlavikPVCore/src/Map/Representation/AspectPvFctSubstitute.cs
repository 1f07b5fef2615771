/*
 * Rewrites a parsed expression tree so that calls named PVFCT.* are replaced by literal values or
 * by other function calls. Run walks the tree and hands each node to SubstituteImpl, which leaves
 * every node that is not such a call unchanged. Resource-string calls become IW.* calls that carry
 * the current language and country, or become a literal read from application resources. Unit
 * calls become a literal holding one property of a unit. That unit is either the surface unit
 * chosen by SheetBusinessKind or the unit of the numeric legend chosen by ThemeVariableId and
 * ThirdId. Both units are loaded through Connect on first use and cached per instance, with load
 * messages merged into Br, so Connect and Br must be set before Run meets a unit call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.SqlParsing;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.Map.Legends;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.ServiceModel;

namespace Lanlavik.PV.Core.Map.Representation
{
    public class AspectPvFctSubstitute
    {
        public Connect Connect { get; set; }

        public BusinessResult Br { get; set; }

        private Guid _themeVariableId;

        public Guid ThemeVariableId
        {
            get { return _themeVariableId; }
            set
            {
                // A new value drops the cached legend and its unit, so the next LegendUnit call
                // reloads both. Assigning the same value keeps the cache.
                if (_themeVariableId != value)
                {
                    _themeVariableId = value;

                    _numericLegend = null;
                    _legendUnit = null;
                }
            }
        }

        private Guid _thirdId;

        public Guid ThirdId
        {
            get { return _thirdId; }
            set
            {
                // Resets the same legend cache as ThemeVariableId, because the legend is looked up
                // from both ids together.
                if (_thirdId != value)
                {
                    _thirdId = value;

                    _numericLegend = null;
                    _legendUnit = null;
                }
            }
        }

        public SheetBusinessKindKind SheetBusinessKind { get; set; }

        private NumericLegendSettings _numericLegend;

        private LookupUnit _legendUnit;

        /// <summary>
        /// Surface units loaded so far, keyed by unit type. Entries are only added, so an instance
        /// keeps the first unit it loaded for each type.
        /// </summary>
        private readonly Dictionary<PlotKindSurfaceUnitType, Unit> _surfaceUnits;

        public AspectPvFctSubstitute()
        {
            _surfaceUnits = new Dictionary<PlotKindSurfaceUnitType, Unit>();
        }

        #region public methods

        public AstNode Run(AstNode v)
        {
            // v is passed by reference so the transform can hand back a replaced root, and that
            // root is what Run returns.
            AstTransform.DepthFirstPostOrder(ref v, SubstituteImpl);
            return v;
        }

        #endregion public methods

        #region private/protected methods

        private LookupUnit GetLegendUnit()
        {
            // Only _numericLegend is tested, which works because both setters clear it together
            // with _legendUnit.
            if (_numericLegend == null)
            {
                NumericLegendDalService svc = new NumericLegendDalService();
                svc.Connect = Connect;
                svc.Br = Br;

                // Only Item1 of the returned tuple is used. First throws InvalidOperationException
                // if the load returns no legend.
                Guid numLegId = svc.GetNumericLegendId(ThemeVariableId, ThirdId).Item1;
                _numericLegend = svc.LoadNoSync(numLegId.Yield()).First();

                var unitFilter = new LookupUnitFilter();
                // Loads just the one unit referenced by the legend, rather than the full unit
                // list.
                unitFilter.LoadingLevel = LoadingLevel.OnlyFilteredValue;
                unitFilter.IdsToLoad = new HashSet<Guid> { _numericLegend.UnitId };

                BusinessResult br;
                var unitCollection = new LoadListService().LoadUnits(unitFilter, Connect, out br);
                // Unit-load messages are accumulated in the shared Br rather than thrown.
                Br.Merge(br);

                _legendUnit = unitCollection.First();
            }

            return _legendUnit;
        }

        private PlotKindSurfaceUnitType GetSurfaceUnitType()
        {
            return SheetBusinessKindRule.GetSurfaceUnitType(SheetBusinessKind);
        }

        private Unit GetSurfaceUnit(PlotKindSurfaceUnitType surfUnitType)
        {
            Unit unit;

            // Each surface unit type hits the database once per instance; later calls with the
            // same type reuse the stored Unit.
            if (!_surfaceUnits.TryGetValue(surfUnitType, out unit))
            {
                BusinessResult br;
                unit = LoadUnitService.LoadPlotKindSurfaceUnit(surfUnitType, Connect, out br);
                Br.Merge(br);

                _surfaceUnits.Add(surfUnitType, unit);
            }

            return unit;
        }

        private AstNode SubstituteImpl(AstNode node)
        {
            var call = node as FunctionCall;
            // Only function calls are candidates; literals and other nodes pass through as they
            // are.
            if (call == null) return node;

            if (!call.Name.StartsWith("PVFCT.", StringComparison.OrdinalIgnoreCase))
                return node;

            // Every handler reads only the first argument. A PVFCT name not listed here throws
            // NotImplementedException, which stops the whole Run.
            switch (call.Name)
            {
                case "PVFCT.DbResourceString":
                    return SubstDbResourceString(call.Args[0]);
                case "PVFCT.DbResourceStringTarget":
                    return SubstDbResourceStringTarget(call.Args[0]);
                case "PVFCT.ResourceString":
                    return SubstResourceString(call.Args[0]);
                case "PVFCT.SurfaceUnit":
                    return SubstSurfaceUnit(call.Args[0]);
                case "PVFCT.LegendUnit":
                    return SubstLegendUnit(call.Args[0]);
                default:
                    throw new NotImplementedException();
            }
        }

        private static AstNode SubstDbResourceString(AstNode arg)
        {
            // For example, PVFCT.DbResourceString(x) becomes IW.GetResourceString(x, 'en',
            // country) when the current language is English. The database function then resolves
            // the text.
            return new FunctionCall("IW.GetResourceString", new List<AstNode>
            {
                arg,
                new LiteralText(ServiceContext.Current.Language.TwoLetterISOLanguageName),
                new LiteralText(ServiceContext.Current.Country)
            });
        }

        private static AstNode SubstDbResourceStringTarget(AstNode arg)
        {
            // Same shape as SubstDbResourceString, with the current activity from
            // InformationRuleService added as a fourth argument.
            return new FunctionCall("IW.GetResourceStringFromTarget", new List<AstNode>
            {
                arg,
                new LiteralText(ServiceContext.Current.Language.TwoLetterISOLanguageName),
                new LiteralText(ServiceContext.Current.Country),
                new LiteralText(InformationRuleService.GetActivity())
            });
        }

        private static AstNode SubstResourceString(AstNode arg)
        {
            // Resolved here rather than in SQL. The argument must be a LiteralText, otherwise the
            // cast throws InvalidCastException.
            return new LiteralText(ApplicationResources.Instance.GetString(((LiteralText)arg).Value));
        }

        private AstNode SubstSurfaceUnit(AstNode arg)
        {
            // The unit is loaded, or taken from the cache, before the requested field is read, so
            // an unknown field name still triggers the load.
            Unit unit = GetSurfaceUnit(GetSurfaceUnitType());

            // The text argument selects one property. Id uses format "D", giving 32 hex digits in
            // hyphenated groups. Conversion is cast to double because LiteralNumber holds a
            // double.
            switch (((LiteralText)arg).Value)
            {
                case "Id":
                    return new LiteralText(unit.Id.ToString("D", CultureInfo.InvariantCulture));
                case "Conversion":
                    return new LiteralNumber((double)unit.Conversion);
                case "Symbol":
                    return new LiteralText(unit.Symbol);
                case "UnitKindCode":
                    return new LiteralText(EnumHelper.GetDataValue( unit.UnitKind));
                case "UnitUsageCode":
                    return new LiteralText(EnumHelper.GetDataValue( unit.UnitUsage));
                default:
                    throw new NotImplementedException();
            }
        }

        private AstNode SubstLegendUnit(AstNode arg)
        {
            // Same field names as SubstSurfaceUnit, but the kind and usage codes come from
            // UnitKinds and UnitUsages. GetLegendUnit is called in every branch, yet it loads only
            // once.
            switch (((LiteralText)arg).Value)
            {
                case "Id":
                    return new LiteralText(GetLegendUnit().Id.ToString("D", CultureInfo.InvariantCulture));
                case "Conversion":
                    return new LiteralNumber((double)GetLegendUnit().Conversion);
                case "Symbol":
                    return new LiteralText(GetLegendUnit().Symbol);
                case "UnitKindCode":
                    return new LiteralText(EnumHelper.GetDataValue(GetLegendUnit().UnitKinds));
                case "UnitUsageCode":
                    return new LiteralText(EnumHelper.GetDataValue(GetLegendUnit().UnitUsages));
                default:
                    throw new NotImplementedException();
            }
        }

        #endregion private/protected methods
    }
}
