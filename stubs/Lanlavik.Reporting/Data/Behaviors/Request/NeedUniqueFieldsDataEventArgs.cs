// Stand-in for Lanlavik.Reporting.Data.Behaviors.Request.NeedUniqueFieldsDataEventArgs: the engine asks the values of the fields a report prints once.
using System;
using System.Collections.Generic;

namespace Lanlavik.Reporting.Data.Behaviors.Request
{
    public class NeedUniqueFieldsDataEventArgs : EventArgs
    {
        public NeedUniqueFieldsDataEventArgs(IEnumerable<FieldData> fieldsData)
        {
            FieldsData = new List<FieldData>(fieldsData);
        }

        public List<FieldData> FieldsData { get; }
    }
}
