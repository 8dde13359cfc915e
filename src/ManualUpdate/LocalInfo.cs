/*
 * Three static helpers read facts about the running machine: the OS major.minor version, the model
 * name from the system-information service, and the current region from the localization service.
 * The OS version falls back to an empty string on any error; the other two return an empty string
 * when their service is not registered.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using PELVOVANCareToolkit.APIs;
using static PELVOVANCareToolkit.App.AppCore;
using PELVOVANCareToolkit.Localization;

namespace HttpUpdate.ManualUpdate
{
  public static class LocalInfo
  {
    /// <summary>
    /// Obtain local OS version. ex: Version : "6.2.9200.0" OS Version : "6.2"
    /// </summary>
    /// <returns>OS version</returns>
    public static string GetLocalOSVersion()
    {
      string osVersion;
      try
      {
        osVersion = Convert.ToString(Environment.OSVersion.Version.Major, CultureInfo.InvariantCulture) + "." +
                          Convert.ToString(Environment.OSVersion.Version.Minor, CultureInfo.InvariantCulture);
      }
      catch
      {
        osVersion = string.Empty;
      }     
      return osVersion;
    }

    /// <summary>
    /// To get local SXX model name。
    /// </summary>
    public static string GetLocalModelName()
    {
      var modelName = string.Empty;
      var sysInfomation = ApplicationService.GetInstanceOf<ISystemInfomation>();
      if (sysInfomation != null)
      {
        modelName = sysInfomation.GetSystemInformation().ModelName; 
      }

      return modelName;
    }

    /// <summary>
    /// Get current region of local machine. 
    /// </summary>
    public static string GetLocalRegion()
    {
      var region = string.Empty;
      var localSupport = ApplicationService.GetInstanceOf<ILocalizationSupport>();
      if (localSupport != null)
      {
        // Rule11 and ShouldMoveFile insert this string as a folder name in version-file paths, so
        // an empty region changes which file those checks look up.
        region = localSupport.GetCurrentRegion();
      }

      return region;
    }
  }
}
