/*
 * Data shapes for cadastral plot ordering: a filter holding three boolean switches, plot, action
 * and crop identifiers and an optional farm identifier, and a detail holding an order string and
 * three integer values.
 */
using System;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Engine.DataAccess
{
    public class CadastralPlotOrderFilter
    {
        public bool ByAction { get; set; }

        public bool ByCrop { get; set; }

        public bool ByPlot { get; set; }

        public Guid ActionId { get; set; }

        public Guid? CropId { get; set; }

        public Guid PlotId { get; set; }

        public Guid? FarmId { get; set; }
    }

    public class CadastralPlotOrderDetail
    {
        public string CadastralPlotOrder { get; set; }

        public int SmallestCadastralPlotOrder { get; set; }

        public int HasCadastralPlot { get; set; }

        public int HasCadastralPlotWithOrder { get; set; }
    }
}
