using System;
using System.Collections.Generic;
using System.IO;
using Lanlavik.Data;
using Lanlavik.PV.Common.eLMID;

namespace Lanlavik.PV.Engine.eLMID
{
    /// <summary>
    /// The exchange with eLMID through its web client: the user signs in, and the drawings of the user's plots are
    /// downloaded into a folder of their own (under the temporary folder), from which the import reads them.
    /// </summary>
    public class ElmidManager : IElmidManager
    {
        private readonly ElmidAPIClient _client;
        private string _downloadedFilePath;

        public ElmidManager(ElmidAPIClient client)
        {
            _client = client;
        }

        public void ConfigElmidApiClient(ElmidUser elmidUser, bool isDifferential)
        {
            _client.Configure(elmidUser.Login, elmidUser.Password, elmidUser.ApplicationVersion, isDifferential);
        }

        public BusinessResult<bool> CheckAuthentification()
        {
            return new BusinessResult<bool> { Value = _client.Authenticate() };
        }

        public BusinessResult<int> DownloadElmidDrawing(string srsId)
        {
            _downloadedFilePath = Path.Combine(Path.GetTempPath(), "eLMID", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_downloadedFilePath);
            List<string> files = _client.DownloadDrawings(srsId, _downloadedFilePath);
            return new BusinessResult<int> { Value = files.Count };
        }

        public string GetDowloadedFilePath()
        {
            return _downloadedFilePath;
        }
    }
}
