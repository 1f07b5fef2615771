/*
 * Contract for finding, loading, saving and deleting saved layouts, and for reading lookup sort
 * columns; outcomes travel in a BusinessResult that some methods take in, some return and others
 * give out.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.UIEntityForm;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Common
{
    /// <summary>Contract of the format service (FormatService): the saved layouts of the screens, per vendor, domain or third.</summary>
    public interface IFormatService
    {
        List<Format> GetFormatIds(FormatFilter filter, BusinessResult businessResult);

        void DeleteFormat(List<Guid> thirdIds, Connect connect, BusinessResult businessResult);

        /// <summary>
        /// The out BusinessResult is always assigned when the method returns, as C# requires of out
        /// parameters.
        /// </summary>
        MainFormatState LoadFormat(FormatFilter formatFilter, out BusinessResult businessResult);

        void SaveFormat(PVContextLevel infoLevel, MainFormatState mainFormatState, Guid formatId, out BusinessResult businessResult);

        BusinessResult ResetMapRepositioning(PVContextLevel contextLevel);

        List<SortedColumn> GetSortLookupFormat(PVContextLevel infoLevel, string idForm, out BusinessResult businessResult);
    }
}
