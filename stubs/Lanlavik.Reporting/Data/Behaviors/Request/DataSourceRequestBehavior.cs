// Stand-in for Lanlavik.Reporting.Data.Behaviors.Request.DataSourceRequestBehavior: the behaviour through which the engine asks the application for data.
// The report layout is not read here: the iteration tree comes from the report description (or from the caller), and the behaviour
// walks it the way the engine does, asking each iteration for its records once per record of its parent, and hands back what was filled.
using System;
using System.Collections.Generic;
using System.Data;
using Lanlavik.Reporting.Data.ReportDescription;

namespace Lanlavik.Reporting.Data.Behaviors.Request
{
    public class DataSourceRequestBehavior
    {
        /// <summary>Raised before each report, to learn which report to print.</summary>
        public event EventHandler<NeedReportEventArgs> NeedReport;

        /// <summary>Raised once per report for the fields it prints once.</summary>
        public event EventHandler<NeedUniqueFieldsDataEventArgs> NeedUniqueFieldsData;

        /// <summary>Raised for each iteration to fill, with the parents standing on their current record.</summary>
        public event EventHandler<NeedIterationDataEventArgs> NeedIterationData;

        /// <summary>
        /// Fills the given iterations and, for each of their records, their child iterations. Returns one table per
        /// iteration name, holding the records of every pass over that iteration, in the order they were given.
        /// </summary>
        public DataSet FillIterations(IEnumerable<Iteration> iterations)
        {
            var data = new DataSet();
            FillIterations(iterations, data, null);
            return data;
        }

        /// <summary>
        /// Fills the iterations into the data set. Before the children of each record, asks goOn whether the step
        /// goes on; returns false once it said no.
        /// </summary>
        public bool FillIterations(IEnumerable<Iteration> iterations, DataSet data, Func<Iteration, bool> goOn)
        {
            foreach (var iteration in iterations)
            {
                if (!Fill(iteration, data, goOn))
                {
                    return false;
                }
            }
            return true;
        }

        internal NeedReportEventArgs OnNeedReport()
        {
            var e = new NeedReportEventArgs();
            NeedReport?.Invoke(this, e);
            return e;
        }

        internal void OnNeedUniqueFieldsData(NeedUniqueFieldsDataEventArgs e)
        {
            NeedUniqueFieldsData?.Invoke(this, e);
        }

        private bool Fill(Iteration iteration, DataSet data, Func<Iteration, bool> goOn)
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
                return true;
            }

            using (var records = table.CreateDataReader())
            {
                iteration.DataSource = records;
                while (records.Read())
                {
                    iteration.CurrentDataRecord = records;
                    if (goOn != null && !goOn(iteration))
                    {
                        iteration.CurrentDataRecord = null;
                        iteration.DataSource = null;
                        return false;
                    }
                    foreach (var child in iteration.IterationChilds)
                    {
                        if (!Fill(child, data, goOn))
                        {
                            iteration.CurrentDataRecord = null;
                            iteration.DataSource = null;
                            return false;
                        }
                    }
                }
            }
            iteration.CurrentDataRecord = null;
            iteration.DataSource = null;
            return true;
        }
    }
}
