using System;
using Lanlavik.Data;
using Lanlavik.PV.Common.eLMID;

namespace Lanlavik.PV.Engine.eLMID.Contracts
{
    /// <summary>The eLMID sign-in stored for a user (password encrypted): read and saved.</summary>
    public interface IElmidService
    {
        /// <summary>The sign-in stored for the user; null when none is.</summary>
        BusinessResult<ElmidUser> GetElmidUserLoginDatas(Guid userId);

        BusinessResult SaveElmidUserLoginDatas(ElmidUser elmidUser);
    }
}
