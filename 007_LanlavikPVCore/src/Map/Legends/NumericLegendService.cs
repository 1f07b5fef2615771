/*
 * Loads and saves numeric legends, each inside its own data access session that is committed only
 * when the shared BusinessResult reports success. Load resolves the legend id for a variable and
 * optional third through the DAL service, loads that legend and, when the DAL asks for a copy,
 * gives the legend, its interval aspects, surfaces, brushes and pens fresh ids. Save writes the
 * legends, then deletes the rasters tied to each legend's third and variable.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Settings;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Map.Legends
{
  /// <summary>
  /// Service to load and save numeric legends
  /// </summary>
  public class NumericLegendService : ServiceBase, INumericLegendService
  {
    /// <summary>
    /// Load NumericLegend, if no numericLegend is found, load sample legend from sample third
    /// </summary>
    /// <param name="variableId">variable identifier</param>
    /// <param name="contextLevel">PV context level</param>
    /// <returns>The loaded numeric legend</returns>
    public BusinessResult<NumericLegendSettings> Load(Guid variableId, PVContextLevel contextLevel)
    {
      BusinessResult<NumericLegendSettings> br = new BusinessResult<NumericLegendSettings>();
      using (var session = new DataAccessSession<SqlDataExceptionHandler<NumericLegendSettings>>(br))
      {
        NumericLegendDalService service = new NumericLegendDalService{Connect = session.Connection as Connect, Br=br};
        // An empty Guid means no third; a third is looked up only at the Third context level.
        Guid thirdId = ((contextLevel != PVContextLevel.Third) ? Guid.Empty : PVContextService.GetCurrentThird(session.Connection as Connect, br));
        // Item1 is the legend id to load; when Item2 is true, the loaded legend is reissued below
        // with new identities.
        var idLoadToCreate = service.GetNumericLegendId(variableId, thirdId);
        var legends = service.LoadNoSync(idLoadToCreate.Item1.Yield());

        // Relies on the load returning at least one legend for the single id passed.
        NumericLegendSettings settings = legends[0];
        if (idLoadToCreate.Item2)
        {
          settings.Id = Guid.NewGuid();
          // An empty third id is stored as a null ThirdId.
          settings.ThirdId = thirdId == Guid.Empty ? null : thirdId;
          foreach (var interval in settings.Intervals)
          {
            interval.Aspect.Id = Guid.NewGuid();
            // The aspect surface shares its aspect's new id.
            interval.Aspect.AspectSurface.Id = interval.Aspect.Id;
            interval.Aspect.AspectSurface.BrushId = Guid.NewGuid();
            interval.Aspect.AspectSurface.PenId = Guid.NewGuid();
          }
        }

        br.Value = settings;
        if (br.IsSuccess)
        {
          session.Complete();
        }
      }
      return br;
    }

    /// <summary>
    /// Save numeric legends and delete the related rasters
    /// </summary>
    /// <param name="numericLegends">List of item to save</param> 
    public BusinessResult Save(List<NumericLegendSettings> numericLegends)
    {
      BusinessResult br = new BusinessResult();
      using (var session = new DataAccessSession<SqlDataExceptionHandler<NumericLegendSettings>>(br))
      {
        NumericLegendDalService service = new NumericLegendDalService { Connect = session.Connection as Connect, Br = br };
        service.Save(numericLegends);
        foreach (var item in numericLegends)
        {
          // Uses the same connection and result, so a failed raster deletion also keeps the
          // session from being completed.
          IntraPlotRasterDalService.DeleteRasterWithTilesFromThirdIdandThemeVariableId(item.ThirdId, item.VariableId, br, session.Connection);
        }
        if (br.IsSuccess)
        {
          session.Complete();
        }
      }
      return br;
    }
  }
}
