/*
 * Declares add, delete, load and update for sheet data sources, each returning a BusinessResult.
 * Add, Delete and Update take a list of entities and return no payload, while Load takes no
 * criteria at all.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map.Config;
using Lanlavik.PV.Common.Map.Config.SheetDataSource;
using Lanlavik.PV.Common.Settings;
using Lanlavik.ServiceModel;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Common.Map.Config.SheetDataSource
{
    /// <summary>
    /// Contrat du service SheetDataSourceService
    /// </summary>
    public interface ISheetDataSourceService
    {
        BusinessResult Add(IList<SheetDataSource> addedEntities);

        BusinessResult Delete(IList<SheetDataSource> deletedEntities);

        /// <summary>
        /// The only generic result in this interface, wrapping a List of SheetDataSource.
        /// </summary>
        BusinessResult<List<SheetDataSource>> Load();

        BusinessResult Update(IList<SheetDataSource> updatedEntities);
    }
}
