using System;
using System.Collections.Generic;
using Lanlavik.Data;

namespace Lanlavik.PV.Common.Spotifarm
{
    /// <summary>Spotifarm account of the current user: load, save, and delete (for farm groups or for the user).</summary>
    public interface IInputSpotifarmService
    {
        BusinessResult<Account> Load();

        BusinessResult Save(Account account);

        BusinessResult Delete(IList<Guid> farmGroupIds);

        BusinessResult DeleteUserAccount();
    }
}
