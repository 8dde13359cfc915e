/*
 * Answers two yes/no questions about the local manual content for callers that import it through
 * its exported interface. The first is whether a registry value marks the machine as set up with
 * preinstalled content. The second is whether a version.txt file sits two folders above the manual
 * file. Both checks catch every exception and report false, so a missing registry value, an absent
 * mapping service and an unreadable path all look like "not present".
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using PELVOVANCare.Utilities.VCUtilities;
using PELVOVANCareToolkit.APIs;
using static PELVOVANCareToolkit.App.AppCore;
using PELVOVANCareToolkit.LanguageMappingMgr;
using PELVOVANCareToolkit.Localization;

namespace HttpUpdateBL.ManualUpdate
{
  /// <summary>
  /// Exported as a shared part, so every importer of the interface receives the same instance; it
  /// holds no mutable state.
  /// </summary>
  [System.ComponentModel.Composition.Export(typeof(IManualUpdateManager))]
  [System.ComponentModel.Composition.PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
  public class ManualUpdateRule : IManualUpdateManager
  {
    private const string LOCAL_SITE_PATH_NAME = @"\LocalSite\VAIO User Guide\";

    public ManualUpdateRule()
    {
    }

    /// <summary>
    /// Is Manual preinstalled in Windows Pc?
    /// </summary>
    public bool IsPreinstall()
    {
      // The registry string is compared with the text form of this number, so only a value reading
      // exactly "1" counts; "01", " 1" or "true" give false.
      var pluginPreInstalled = 1;
      var runOnPreinstallEnv = false;
      try
      {
        var tempPluginPreInstalled = VCCommonFunc.GetRegistryValue("DeployManualContents");
        if (!string.IsNullOrEmpty(tempPluginPreInstalled) &&
            tempPluginPreInstalled.Equals(pluginPreInstalled.ToString()))
        {
          runOnPreinstallEnv = true;
        }
      }
      catch
      {
        runOnPreinstallEnv = false;
      }

      return runOnPreinstallEnv;
    }

    // Check whether Manual is exist.
    public bool IsManualVersionExist()
    {
      var manualVersionExist = false;

      try
      {
        // If manual location has version.txt file, that means vCD provides product. 
        var languageMapping = ApplicationService.GetInstanceOf<ILanguageMapping>();

        // The mapping service can be unregistered; the method then falls through and reports
        // false.
        if (languageMapping != null)
        {
          // Unified VAIOUserGuide setting by LaunchManual.ini
          var manualPath = languageMapping.VAIOManualFilePath;
          if (!string.IsNullOrEmpty(manualPath))
          {
            var directoryName = Path.GetDirectoryName(manualPath);
            // Goes two levels up from the manual file. For C:\A\B\manual.htm, the first
            // GetDirectoryName gives C:\A\B and the second gives C:\A, so the file checked is
            // C:\A\version.txt.
            var versionFile = Path.GetDirectoryName(directoryName) + @"\version.txt";
            if (File.Exists(versionFile))
            {
              manualVersionExist = true;
            }
          }
        }
      }
      catch
      {
        manualVersionExist = false;
      }

      return manualVersionExist;
    }    
  }
}
