using System;
using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>Which import/export converters to load: one by its id, or those the filter's sync context names.</summary>
    public class ConverterParameters
    {
        public FilterBase Filter { get; set; }

        /// <summary>The converter loaded outside a synchronisation.</summary>
        public Guid IdConverter { get; set; }
    }
}
