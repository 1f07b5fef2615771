using Lanlavik.Data;
using Lanlavik.PV.Common.eLMID;

namespace Lanlavik.PV.Engine.eLMID
{
    /// <summary>The exchange with eLMID: signing the user in, then downloading the drawings of the user's plots.</summary>
    public interface IElmidManager
    {
        /// <summary>Sets the user the exchange signs in as (password in clear), and whether only the drawings changed since
        /// the last download are asked.</summary>
        void ConfigElmidApiClient(ElmidUser elmidUser, bool isDifferential);

        /// <summary>Whether eLMID accepts the user.</summary>
        BusinessResult<bool> CheckAuthentification();

        /// <summary>Downloads the drawings in the system given; the number of drawings downloaded.</summary>
        BusinessResult<int> DownloadElmidDrawing(string srsId);

        /// <summary>The folder the last download wrote its drawings in.</summary>
        string GetDowloadedFilePath();
    }
}
