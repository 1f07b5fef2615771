// Stand-in for Lanlavik.Reporting.Data.DocumentRequest: the engine's request for the data of a document, report after report.
// For each report the behaviours name (NeedReport), it reads the report description, asks the unique fields (NeedUniqueFieldsData)
// and fills the iterations (NeedIterationData); a step that runs past the time or grows past the size allowed raises DataTimeout or
// DataSizeOut, and stops there when the handler says so, handing back the context to resume from. No layout is rendered.
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.NativeReport;
using Lanlavik.Reporting.Data.NativeReport.Description;
using Lanlavik.Reporting.Data.ReportDescription;

namespace Lanlavik.Reporting.Data
{
    public class DocumentRequest
    {
        /// <summary>Name of the table holding the unique fields of a report (one row).</summary>
        public const string UniqueFieldsTableName = "UniqueFields";

        public event EventHandler<DataTimeoutEventArgs> DataTimeout;

        public event EventHandler<DataSizeOutEventArgs> DataSizeOut;

        public List<DataSourceRequestBehavior> RequestBehaviors { get; } = new List<DataSourceRequestBehavior>();

        /// <summary>Context given to resume a print; on a stop, the context the handler handed back.</summary>
        public object Context { get; set; }

        /// <summary>Runs one step of the print. The value is null when the step stopped with violations.</summary>
        public BusinessResult<DocumentPackage> RequestData(DataBreakingParameters parameters, bool isPreview)
        {
            var result = new BusinessResult<DocumentPackage>(new DocumentPackage());
            var watch = Stopwatch.StartNew();
            long size = 0;

            foreach (var behavior in RequestBehaviors)
            {
                bool isDocumentCompleted = false;
                while (!isDocumentCompleted)
                {
                    NeedReportEventArgs report = behavior.OnNeedReport();
                    if (report.ReportStream == null)
                    {
                        break;
                    }
                    isDocumentCompleted = report.IsDocumentCompleted;

                    var loader = new NativeReportDescriptionLoader(report.ReportStream);
                    var uniqueFields = new List<Field>();
                    var iterations = new List<Iteration>();
                    ReadIterations(loader.RootVisualElement, null, iterations, uniqueFields);

                    var data = new DataSet(report.ReportName);
                    var fieldsData = new NeedUniqueFieldsDataEventArgs(uniqueFields.Select(f => new FieldData(f)));
                    behavior.OnNeedUniqueFieldsData(fieldsData);
                    data.Tables.Add(ToTable(fieldsData.FieldsData));

                    bool stopped = false;
                    bool notified = false;
                    behavior.FillIterations(iterations, data, iteration =>
                    {
                        if (notified || watch.Elapsed <= parameters.TimeOut)
                        {
                            return true;
                        }
                        notified = true;
                        var timeout = new DataTimeoutEventArgs(iteration);
                        DataTimeout?.Invoke(this, timeout);
                        if (timeout.Action == DataTimeoutAction.Continue)
                        {
                            return true;
                        }
                        Context = timeout.Context;
                        stopped = true;
                        return false;
                    });
                    result.Value.Reports.Add(new KeyValuePair<string, DataSet>(report.ReportName, data));
                    if (stopped)
                    {
                        return result;
                    }

                    size += data.Tables.Cast<DataTable>().Sum(t => (long)t.Rows.Count * Math.Max(1, t.Columns.Count) * 16);
                    if (parameters.MaxSize.HasValue && size > parameters.MaxSize.Value)
                    {
                        var sizeOut = new DataSizeOutEventArgs();
                        DataSizeOut?.Invoke(this, sizeOut);
                        if (sizeOut.Action == DataSizeOutAction.Stop)
                        {
                            Context = sizeOut.Context;
                            if (sizeOut.BusinessResult != null)
                            {
                                result.Merge(sizeOut.BusinessResult);
                            }
                            result.Value = null;
                            return result;
                        }
                    }
                }
            }
            return result;
        }

        private static void ReadIterations(IfmVisualElement element, Iteration parent, List<Iteration> roots, List<Field> uniqueFields)
        {
            foreach (IfmVisualElement child in element.OrderedChildrenElements.Values)
            {
                if (child.ElementType == ComponentIfmType.OBJECT_BST)
                {
                    var iteration = new Iteration(child.ApplicationName);
                    if (parent == null)
                    {
                        roots.Add(iteration);
                    }
                    else
                    {
                        parent.AddChild(iteration);
                    }
                    ReadIterations(child, iteration, roots, uniqueFields);
                }
                else if (child.ElementType == ComponentIfmType.OBJECT_DATA_VAR)
                {
                    var field = new Field(child.ElementValueName ?? child.ApplicationName);
                    if (parent == null)
                    {
                        uniqueFields.Add(field);
                    }
                    else
                    {
                        parent.Fields.Add(field);
                    }
                }
                else
                {
                    ReadIterations(child, parent, roots, uniqueFields);
                }
            }
        }

        private static DataTable ToTable(List<FieldData> fieldsData)
        {
            var table = new DataTable(UniqueFieldsTableName);
            foreach (var fieldData in fieldsData)
            {
                table.Columns.Add(fieldData.Field.Name, typeof(object));
            }
            table.Rows.Add(fieldsData.Select(f => f.Value ?? DBNull.Value).ToArray());
            return table;
        }
    }
}
