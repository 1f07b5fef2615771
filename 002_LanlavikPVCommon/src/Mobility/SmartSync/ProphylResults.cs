using System;

namespace Lanlavik.PV.Common.Mobility.SmartSync
{
    /// <summary>Whether the records of one field were sent.</summary>
    public class ProphylResults
    {
        public Guid FieldId { get; set; }

        public bool IsOK { get; set; }
    }
}
