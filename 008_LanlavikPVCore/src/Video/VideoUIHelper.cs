namespace Lanlavik.PV.Core.Video
{
  using System.Collections.ObjectModel;
  using System.Linq;
  using Lanlavik.Data;
  using Lanlavik.PV.Common;
  using Lanlavik.PV.Common.Settings;
  using Lanlavik.PV.Core.Settings;
  using Lanlavik.Progiciel.Data.HelpVideos;
  using Lanlavik.Progiciel.Windows.Controls.HelpVideos;
  using ServiceModel;

  /// <summary>
  /// Class to manage video (launch, get datas)
  /// </summary>
  public static class VideoUIHelper
  {
    /// <summary>
    /// The get video data for a code.
    /// </summary>
    /// <param name="videoCode"> The video code. </param>
    /// <returns> The <see cref="VideoData"/>. </returns>
    public static VideoData GetVideoData( VideoCode videoCode )
    {
      VideoSettings videoSettings = SettingsManager.GetSettings<VideoSettings>();
      return GetVideoData( videoCode, videoSettings );
    }

    /// <summary>
    /// The get video data for a video code and a settings.
    /// </summary>
    /// <param name="videoCode"> The video code. </param>
    /// <param name="videoSettings"> The settings. </param>
    /// <returns> The <see cref="VideoData"/>. </returns>
    public static VideoData GetVideoData( VideoCode videoCode, VideoSettings videoSettings )
    {
      // Takes the first entry for the code, or null when the settings have none.
      return videoSettings.VideoDatas.Where( item => item.Code == videoCode ).FirstOrDefault();
    }

    /// <summary>
    /// Opens the video linked to a video code and update the video settings.
    /// </summary>
    /// <param name="videoCode"> The video code. </param>
    public static void LaunchVideoWithSettings( VideoCode videoCode )
    {
      VideoSettings videoSettings = SettingsManager.GetSettings<VideoSettings>();
      VideoData videoData = GetVideoData( videoCode, videoSettings );
      if( videoData == null )
      {
        // A code missing from the settings is never launched, even if help videos exist for it.
        return;
      }

      // Open the video.
      bool launchSucess = LaunchVideo( videoCode );
      // The video is marked as watched only when a link was actually opened.
      if( launchSucess == true )
      {
        // Set the video as viewed if it has been launched.
        videoData.IsAlreadyPlayed = true;
        BusinessResult result;
        // The settings are saved through the service first, then the local cached copy is updated.
        ServiceProviderHelper<ISettingsService>.Instance.SaveVideo( videoSettings, PVContextManager.CurrentSettingMode, out result );
        SettingsManager.UpdateSettings( videoSettings );
      }
    }

    /// <summary>
    /// Opens the video linked to a videoCode.
    /// </summary>
    /// <param name="videoCode"> The videoCode. </param>
    /// <returns> <see langword="true"/> if the video is launched, <see langword="false"/> otherwise. </returns>
    public static bool LaunchVideo( VideoCode videoCode )
    {
      ReadOnlyCollection<VideoLink> resources = HelpVideosManager.Instance.GetAllVideos( videoCode.GetResourceId() );
      if( resources.IsNullOrEmpty() == false )
      {
        // When several links share the resource, only the first one is opened.
        HelpVideosManager.Instance.LaunchVideo( resources.FirstOrDefault() );
        return true;
      }

      // Returning false leaves IsAlreadyPlayed unchanged in LaunchVideoWithSettings.
      return false;
    }
  }
}
