/*
 * Runs the biomass operations inside a database session: it reads the crops allowed for biomass
 * entry, and it writes winter fresh weights to plots and then logs history for the plots that were
 * written. Each method opens a DataAccessSession bound to its own BusinessResult. It hands the DAL
 * either the session's connection or the session itself, and completes the session only while that
 * result stays successful.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Spotifarm.Biomass;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.Spotifarm.Biomass;
using System;
using System.Collections.Generic;
using System.Linq;
using SqlDataExceptionHandler = Lanlavik.PV.Common.DalTools.SqlDataExceptionHandler<object>;

namespace Lanlavik.PV.Core.Spotifarm;

public class BiomassManagerService : ServiceModel.ServiceBase, IBiomassManagerService
{
   public List<AuthorizedCropForBiomass> LoadAuthorisedCrops(int domainId)
   {
      BusinessResult br = new BusinessResult();
      List<AuthorizedCropForBiomass> crops;
      using (DataAccessSession<SqlDataExceptionHandler> session = new DataAccessSession<SqlDataExceptionHandler>(br))
      {
         SpotifarmDalService dalService = new SpotifarmDalService()
         {
            Connect = session.Connection as Progiciel.Data.Connect,
            Br = br
         };

         crops = dalService.LoadAuthorizedCropsForBiomass(domainId);

         if (br.IsSuccess)
            session.Complete();
      }

      // A failed read yields an empty list rather than partial rows.
      if (!br.IsSuccess)
         return new List<AuthorizedCropForBiomass>();

      // A crop is kept only if it has a non-blank Code and a FertiCropId for which IsNullOrEmpty
      // is false.
      return crops != null && crops.Count > 0
          ? crops.Where(crop => !string.IsNullOrWhiteSpace(crop.Code) && !crop.FertiCropId.IsNullOrEmpty()).ToList()
          : new List<AuthorizedCropForBiomass>();
   }

   public BusinessResult<(List<Guid> SuccessIds, List<Guid> FailedIds)> SaveBiomass(List<PlotBiomassUpdate> plotsToUpdate)
   {
      BusinessResult<(List<Guid> SuccessIds, List<Guid> FailedIds)> br
         = new BusinessResult<(List<Guid> SuccessIds, List<Guid> FailedIds)>();

      using (DataAccessSession<SqlDataExceptionHandler> session = new DataAccessSession<SqlDataExceptionHandler>(br))
      {
         br.Value = SpotifarmDalService.SaveBiomass(plotsToUpdate, session);

         // History is written only for plots the DAL reported as updated. Merging its result into
         // br means a logging failure also stops the session from completing.
         if (br.IsSuccess && br.Value.SuccessIds.Count > 0)
         {
            List<PlotBiomassUpdate> successUpdates = plotsToUpdate
               .Where(p => br.Value.SuccessIds.Contains(p.FertiPlotId))
               .ToList();

            FertiPlotLogDalService logService = new FertiPlotLogDalService()
            {
               Connect = session.Connection as Progiciel.Data.Connect
            };

            BusinessResult logResult = logService.SaveBiomassHistory(
               FertiPlotHistorySource.Spotifarm,
               successUpdates.Select(PlotBiomassLog.CreateLog)
            );

            br.Merge(logResult);
         }

         if (br.IsSuccess)
            session.Complete();
         else
         {
            // On any failure the session is left uncompleted and every input plot is reported as
            // failed, even ones the DAL had updated.
            br.Value = (new List<Guid>(), plotsToUpdate.Select(p => p.FertiPlotId).ToList());
            return br;
         }

         // Partial success still completes the session. With three plots where one has no weights,
         // two are updated and logged, the session completes, and error 302 is added for the
         // third.
         if (br.Value.FailedIds.Count > 0)
         {
            br.AddError(302, "Core.Fertilizing.InputFertiForm.BiomassSpotifarmUpdateFailed");
         }

         return br;
      }
   }
}
