// Stand-in for Lanlavik.Reporting.Data.Behaviors.Request.DataSourceRequestBehavior: the behaviour through which the engine asks the application for data.
// The report layout is not read here: the caller hands over the iteration tree of the report, and the behaviour walks it the way the
// engine does, asking each iteration for its records once per record of its parent, and hands back what was filled.
using System;
using System.Collections.Generic;
using System.Data;
using Lanlavik.Reporting.Data.ReportDescription;

namespace Lanlavik.Reporting.Data.Behaviors.Request
{
    public class DataSourceRequestBehavior
    {
        /// <summary>Raised for each iteration to fill, with the parents standing on their current record.</summary>
        public event EventHandler<NeedIterationDataEventArgs> NeedIterationData;

        /// <summary>
        /// Fills the given iterations and, for each of their records, their child iterations. Returns one table per
        /// iteration name, holding the records of every pass over that iteration, in the order they were given.
        /// </summary>
        public DataSet FillIterations(IEnumerable<Iteration> iterations)
        {
            var data = new DataSet();
            foreach (var iteration in iterations)
            {
                Fill(iteration, data);
            }
            return data;
        }

        private void Fill(Iteration iteration, DataSet data)
        {
            var e = new NeedIterationDataEventArgs(iteration);
            NeedIterationData?.Invoke(this, e);

            var table = new DataTable(iteration.Name);
            if (e.DataSource != null)
            {
                using (var reader = e.DataSource)
                {
                    table.Load(reader);
                }
            }

            if (data.Tables.Contains(iteration.Name))
            {
                data.Tables[iteration.Name].Merge(table, false, MissingSchemaAction.Add);
            }
            else
            {
                data.Tables.Add(table);
            }

            if (iteration.IterationChilds.Count == 0)
            {
                return;
            }

            using (var records = table.CreateDataReader())
            {
                while (records.Read())
                {
                    iteration.CurrentDataRecord = records;
                    foreach (var child in iteration.IterationChilds)
                    {
                        Fill(child, data);
                    }
                }
            }
            iteration.CurrentDataRecord = null;
        }
    }
}
