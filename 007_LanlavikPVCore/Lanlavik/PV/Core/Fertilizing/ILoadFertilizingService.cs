/*
 * Declares loaders for fertilizing reference data and for id mappings between plots and ferti
 * plots. The loaders either return BusinessResult<T> or return the data with an out
 * BusinessResult. The three mapping members follow a third style. The caller supplies both the
 * Connect object and the BusinessResult instance they write into, and gets the mapping as the
 * return value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Fertilizing.FertiCeiling;
using Lanlavik.PV.Common.Fertilizing.FertilizerDeliveryNote;
using Lanlavik.PV.Common.Fertilizing.Fodder;
using Lanlavik.PV.Common.Fertilizing.Methanation;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>Contract of LoadFertilizingService: its public methods.</summary>
    public interface ILoadFertilizingService
    {
        /// <summary>
        /// Returns one LookupFertiListDataCollection per FertiListDataKind in a dictionary, so a
        /// single call can serve several kinds.
        /// </summary>
        Dictionary<FertiListDataKind, LookupFertiListDataCollection> LoadFertiListDatas(LookupFertiListDataFilter lookupFertiListDataFilter, out BusinessResult businessResult);

        /// <summary>
        /// Same shape as the list data loader, keyed by FertiGroupKind instead.
        /// </summary>
        Dictionary<FertiGroupKind, LookupFertiGroupCollection> LoadFertiGroups(LookupFertiGroupFilter lookupFertiGroupFilter, out BusinessResult businessResult);

        LookupFertiBotanicalSpeciesCollection LoadFertiBotanicalSpecies(LookupFertiBotanicalSpeciesFilter lookupFertiBotanicalSpeciesFilter, out BusinessResult businessResult);

        /// <summary>
        /// Takes no filter, so the whole NBalanceStartDevelopmentCollection comes back in one call.
        /// </summary>
        NBalanceStartDevelopmentCollection LoadNBalanceStartDevelopments(out BusinessResult businessResult);

        /// <summary>
        /// Groups the ids found for the given plots under a two-Guid KeyValuePair key, which the
        /// name gives as harvest year and farm, with a Guid list per key.
        /// </summary>
        Dictionary<KeyValuePair<Guid, Guid>, List<Guid>> GetFertiPlotIdsSortedByHarvestYearFarm(List<Guid> plotIds, Connect connect, BusinessResult businessResult);

        /// <summary>
        /// GetFertiPlotIds and GetPlotIds are mirror lookups, each returning a Guid-to-Guid
        /// dictionary built from the list of ids it receives.
        /// </summary>
        Dictionary<Guid, Guid> GetFertiPlotIds(List<Guid> plotIds, Connect connect, BusinessResult businessResult);

        Dictionary<Guid, Guid> GetPlotIds(List<Guid> fertiPlotIds, Connect connect, BusinessResult businessResult);

        BusinessResult<LookupFertiCeilingCalculModeCollection> LoadFertiCeilingCalculModes(LookupFertiCeilingCalculModeFilter filter);

        BusinessResult<LookupFertiCeilingCollection> LoadFertiCeilings(LookupFertiCeilingFilter filter);

        BusinessResult<LookupFertilizerDeliveryNoteCollection> LoadFertilizerDeliveryNotes(LookupFertilizerDeliveryNoteFilter filter);

        LookupFodderKindCollection LoadFodderKinds(LookupFodderKindFilter filter, out BusinessResult businessResult);

        BusinessResult<LookupOFAGMethanationKindCollection> LoadOFAGMethanationKinds(LookupOFAGMethanationKindFilter filter);
    }
}
