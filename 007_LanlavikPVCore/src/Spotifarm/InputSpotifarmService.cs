/*
 * Loads, saves and deletes the stored account for the current user and domain, each method
 * wrapping a single SpotifarmDalService call in its own session. Every method follows the same
 * order: it opens a session on a fresh BusinessResult and gives the DAL the session's connection
 * and that same result, so DAL errors land in it. It then runs the call and completes the session
 * only if the result is still successful. Callers read success or errors from the returned result.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Spotifarm;
using System;
using System.Collections.Generic;
using SqlDataExceptionHandler = Lanlavik.PV.Common.DalTools.SqlDataExceptionHandler<object>;

namespace Lanlavik.PV.Core.Spotifarm;

public class InputSpotifarmService : ServiceModel.ServiceBase, IInputSpotifarmService
{
   public BusinessResult<Account> Load()
   {
      BusinessResult<Account> br = new BusinessResult<Account>();

      using (DataAccessSession<SqlDataExceptionHandler> session = new DataAccessSession<SqlDataExceptionHandler>(br))
      {
         SpotifarmDalService dalService = new SpotifarmDalService();
         dalService.Connect = session.Connection as Progiciel.Data.Connect;
         dalService.Br = br;

         // Value stays null when no account row exists for this user and domain.
         br.Value = dalService.Load();

         if (br.IsSuccess)
            session.Complete();
      }

      return br;
   }

   public BusinessResult Save(Account account)
   {
      BusinessResult br = new BusinessResult();

      using (DataAccessSession<SqlDataExceptionHandler> session = new DataAccessSession<SqlDataExceptionHandler>(br))
      {
         SpotifarmDalService dalService = new SpotifarmDalService();
         dalService.Connect = session.Connection as Progiciel.Data.Connect;
         dalService.Br = br;

         dalService.Save(account);

         if (br.IsSuccess)
            session.Complete();
      }

      return br;
   }

   public BusinessResult Delete(IList<Guid> farmGroupIds)
   {
      BusinessResult br = new BusinessResult();

      using (DataAccessSession<SqlDataExceptionHandler> session = new DataAccessSession<SqlDataExceptionHandler>(br))
      {
         SpotifarmDalService dalService = new SpotifarmDalService();
         dalService.Connect = session.Connection as Progiciel.Data.Connect;
         dalService.Br = br;

         // This removes the accounts of every user whose FarmGroupId is in the list, not just the
         // current user's, limited to the current domain.
         dalService.DeleteFromFarmGroups(farmGroupIds);

         if (br.IsSuccess)
            session.Complete();
      }

      return br;
   }

   public BusinessResult DeleteUserAccount()
   {
      BusinessResult br = new BusinessResult();

      using (DataAccessSession<SqlDataExceptionHandler> session = new DataAccessSession<SqlDataExceptionHandler>(br))
      {
         SpotifarmDalService dalService = new SpotifarmDalService();
         dalService.Connect = session.Connection as Progiciel.Data.Connect;
         dalService.Br = br;

         dalService.DeleteUserAccount();

         if (br.IsSuccess)
            session.Complete();
      }

      return br;
   }
}
