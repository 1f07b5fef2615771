/*
 * Adds a runtime SQL parameter only for the two TFI themes, and only when organism mobility mode
 * is not Disabled. When its parameters are requested, it runs the TFI computation over the given
 * map objects and merges the outcome into the BusinessResult passed at construction.
 */
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Engine.Tfi;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Core.Map.Representation
{
    public class TfiRuntimeParameters : RuntimeSqlParameter
    {
        public static void Add(Lanlavik.Progiciel.Data.Connect connect, BusinessResult br, Theme theme, IList<RuntimeSqlParameter> dst)
        {
            // Returns without touching dst for any other theme, or when mobility mode is Disabled.
            if ((theme != Theme.TfiBiomasseTraitement && theme != Theme.TfiDebiDeBoisConstructeur)
                || Lanlavik.PV.Common.ServiceContextPV.CurrentOrganismMobilityMode
                    == Lanlavik.PV.Common.OrganismMobilityMode.Disabled)
                return;

            dst.Add(new TfiRuntimeParameters(connect, br));
        }

        public TfiRuntimeParameters(Lanlavik.Progiciel.Data.Connect connect, BusinessResult br)
            : base(connect, br) { }

        public override List<SqlParameter> GetParameters(IList<Guid> mapObjectIds)
        {
            var filter = new PlotFilter();
            filter.DefaultFilterSettings = null;
            filter.MapFilter.MapObjectIds = mapObjectIds.ToList();
            var manager = new TfiManagerService();
            // The computation is run for its side effect, with its result merged into Br.
            Br.Merge(manager.Compute(filter, true, Connect, null, null));
            // Always empty, so the query receives no extra SQL parameters from this class.
            return new List<SqlParameter>();
        }
    }
}
