/*
 * Builds, on first request, two lookup tables over the surface units read from the unit data
 * provider. One maps a running position to the unit symbol, and the other maps the unit Id to the
 * same position. Each table queries the provider separately through GetSurfaceUnits, so a symbol
 * and an Id share a position only when both queries return the units in the same order.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.UIEntityForm;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Module Fiche Parcelle
    /// </summary>
    public partial class InputPlotModule : PVModule<Common.Parcels.Plot.Plot, InputPlot.PlotView>, IEnvironmentInfo, Action.IActionModal<InputPlotModule, Common.Parcels.Plot.Plot, PlotView>
    {
        /// <summary>
        /// Dictionnaire des libellés d'unité de surface
        /// </summary>
        public Dictionary<int, string> SurfaceUnitSymbols
        {
            get
            {
                // Built on the first read only; later reads return the cached dictionary without
                // querying again.
                if (_surfaceUnitSymbols == null)
                {
                    int i = 0;
                    IEnumerable<LookupUnit> list = GetSurfaceUnits();
                    _surfaceUnitSymbols = new Dictionary<int, string>();
                    foreach (LookupUnit item in list)
                    {
                        // Keys run from zero in query order, so three units give keys 0, 1 and 2.
                        _surfaceUnitSymbols.Add(i++, item.Symbol);
                    }
                }
                return _surfaceUnitSymbols;
            }
        }
        /// <summary>
        /// Dictionnaire des codes d'unité de surface
        /// </summary>
        public Dictionary<Guid, int> SurfaceUnitCodes
        {
            get
            {
                if (_surfaceUnitCodes == null)
                {
                    int i = 0;
                    IEnumerable<LookupUnit> list = GetSurfaceUnits();
                    _surfaceUnitCodes = new Dictionary<Guid, int>();
                    foreach (LookupUnit item in list)
                    {
                        // Dictionary.Add throws if two units share an Id, leaving
                        // _surfaceUnitCodes assigned but only partly filled.
                        _surfaceUnitCodes.Add(item.Id, i++);
                    }
                }
                return _surfaceUnitCodes;
            }
        }

        /// <summary>
        /// Retourne la liste des unités de surface
        /// </summary>
        /// <returns></returns>
        private IEnumerable<LookupUnit> GetSurfaceUnits()
        {
            // Restricts the query to surface units of the Data kind.
            LookupUnitFilter filter = new LookupUnitFilter() { DataKinds = DataKinds.Data, UnitKinds = UnitKinds.Surface };
            Lanlavik.Data.BusinessResult<List<LookupUnit>> rez = LookupUnitDataProvider.GetEntities(filter);
            // The result is passed to CheckBusinessResult before its Value is handed to both
            // properties above.
            CheckBusinessResult(rez);
            return rez.Value;
        }
    }
}
