/*
 * Wraps environment checks used by the update flow: the plug-in content data folder, disk space,
 * power source, internet availability, pay-as-you-go policy and admin membership. Most members
 * forward to CUpdateEnvironmentCheck or VCCommonFunc and turn the answer into a bool. The
 * pay-as-you-go check also asks another module for the user's setting.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PELVOVANCare.Utilities.VCUtilities;
using PELVOVANCareToolkit.App;
using PELVOVANCareToolkit.KnownPath;
using PELVOVANCareToolkit.PubSub;
using UpdateCheckAPI;
using PELVOVANCareToolkit.APIs;

namespace HttpUpdate
{
  public class Utilities
  {
    public static string DataPath
    {
      [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "The object is disposed in dispose() of using, so no compile warning.")]
      get
      {
        var dataPath = string.Empty;
        try
        {
          // App Data path = PROGRAMDATA
          dataPath = new KnownPathManager().GetKnownPath(KnownPathManager.PathEnum.PlugInContent);
        }
        catch
        {
          dataPath = string.Empty;
        }

        return dataPath;
      }
    }

    public static bool IsHDDSpaceEnough(double totalSize)
    {
      var bEnough = true;
      // The cast to ulong drops the fraction, so a size of 1536.9 is checked as 1536.
      if (!CUpdateEnvironmentCheck.IsDiskSpaceEnough((ulong)totalSize))
      {
        bEnough = false;
      }

      return bEnough;
    }

    public static bool IsPlugInPowerCord()
    {
      var noneDC = true;
      // Returns true whenever the power state is not reported as DC, so every state other than DC
      // counts as plugged in.
      if (CUpdateEnvironmentCheck.IsPowerStateDC())
      {
        noneDC = false;
      }

      return noneDC;
    }

    public bool IsInternetConnected()
    {
      var internetConnection = true;
      if (!CUpdateEnvironmentCheck.IsInternetAvailable())
      {
        internetConnection = false;
      }
      return internetConnection;
    }

    public bool IsConnectedToPaygNetwork()
    {
      var paygNetwork = false;
      // Pay-as-you-go is reported only when the user has not allowed such connections and
      // IsInternetTypeDUN is true; the user setting is queried first.
      if (!this.IsAllowConnectOnAPay() && CUpdateEnvironmentCheck.IsInternetTypeDUN())
      {
        paygNetwork = true;
      }

      return paygNetwork;
    }

    public bool IsUserInAdminGroup()
    {
      var userInAdminGroup = true;
      if (!VCCommonFunc.Instance.IsUserInAdminGroup())
      {
        userInAdminGroup = false;
      }

      return userInAdminGroup;
    }

    private bool IsAllowConnectOnAPay()
    {
      var connectPayAsYouGo = false;

      // EventArgs eWhen using a API for others cross-module data.
      Action<CrossModuleCallbackData[]> actionUserConfigSetting = replyData =>
      {
        if (replyData.Length > 0)
        {
          // Takes the first reply from the plug-in named AdvancedTools and casts its payload to
          // bool.
          var pluginReply = replyData.Where(e => e.PluginName.Equals("AdvancedTools")).FirstOrDefault();
          if (pluginReply != null)
          {
            connectPayAsYouGo = (bool)pluginReply.PluginReply;
          }          
        }
      };

      // For other cross-module "sendData".
      var message = new QueryConfigSettingXME { EventTarget = "UsePayAsYouGo" };     
      CrossModuleCommunication<QueryConfigSettingXME>.Ask(message, actionUserConfigSetting);  
      return connectPayAsYouGo;
    }
  }
}
