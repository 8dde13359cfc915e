/*
 * Implements one version-match rule. It first checks that the rule's first parameter names the
 * expected version-file location for the current region. It then reads the first line of a local
 * version.txt, or of a file the caller passes in. That line is tested against the comma- or
 * semicolon-separated list in the second parameter, and the result is inverted when Reverse is
 * non-zero. RuleFactory creates this rule for kinds 11 and 111 and sets Information before calling
 * IsSatisfied.
 */
using System;
using System.Linq;
using PELVOVANCareToolkit.APIs;

namespace HttpUpdate.ManualUpdate.RuleManager
{
  public class Rule11 : IRule
  {
    private readonly string vcdBaseManualPath = string.Empty;
    private readonly string contactXMLPath = string.Empty;

    public Rule11()
    {
      this.vcdBaseManualPath = Utilities.DataPath + @"\Sony Corporation\VAIO Care\LocalSite\";
      this.contactXMLPath = Utilities.DataPath + @"\Sony Corporation\VAIO Care\";
    }

    public RuleInfo Information { get; set; }

    /// <summary>
    /// A null Information counts as satisfied. Missing parameters, a location mismatch, a
    /// judgeVersions that is not a string, or an unreadable or empty version file count as not
    /// satisfied, whatever the value of Reverse.
    /// </summary>
    public bool IsSatisfied(object judgeVersions, PatchCategory patchCategory = PatchCategory.BaseManual)
    {
      // If rule is not available, return true, because we can't know about it.
      if (this.Information == null)
      {
        return true;
      }

      // Parameters are not right.
      if (string.IsNullOrEmpty(this.Information.Param1) || string.IsNullOrEmpty(this.Information.Param2))
      {
        return false;
      }

      // With Param1 to know version file location. [Documentation\VAIO User Guide\<REGION>\version.txt]
      // or [langregion/<REGION>/version.txt]
      var versionFilePath = string.Empty;
      if (patchCategory == PatchCategory.LocalSiteContactXML)
      {
        versionFilePath = CommonString.ContactXmlPath + LocalInfo.GetLocalRegion() + CommonString.RightVersionFile;
      }
      else
      {
        versionFilePath = CommonString.DocumentationPath + CommonString.RightManualPath + LocalInfo.GetLocalRegion() + CommonString.RightVersionFile;
      }
      var specifiedVersionFilePath = this.Information.Param1;
      // Both sides are upper-cased, so the path text must match but its case does not matter.
      if (!versionFilePath.ToUpperInvariant().Equals(specifiedVersionFilePath.ToUpperInvariant()))
      {
        return false;
      }

      // With version file path to obtian local version.
      var versionFullPath = string.Empty;
      if (patchCategory == PatchCategory.LocalSiteContactXML)
      {
        versionFullPath = this.contactXMLPath;
        versionFullPath += CommonString.ContactFolderPath + CommonString.ContactXmlPath + LocalInfo.GetLocalRegion() + CommonString.RightVersionFile;
      }
      else
      {
        versionFullPath = this.vcdBaseManualPath;
        versionFullPath += CommonString.RightManualPath + LocalInfo.GetLocalRegion() + CommonString.RightVersionFile;
      }
     

      // Override versionFullPath if judgeVersions is not NULL.
      // When check manual update, we need to refer to multiple language.
      if (judgeVersions != null)
      {
        versionFullPath = judgeVersions as string;
        if (versionFullPath == null)
        {
          return false;
        }
      }
      var currentVersion = GetCurrentVersion(versionFullPath);
      if (string.IsNullOrEmpty(currentVersion))
      {
        return false;
      }

      // version.txt has two versions. ex: vr110523\nvr120530
      // Compare the first one.
      currentVersion = currentVersion.Contains(Environment.NewLine) ? currentVersion.Substring(0, currentVersion.IndexOf(Environment.NewLine, StringComparison.Ordinal)).Trim().ToLowerInvariant() : currentVersion.Trim().ToLowerInvariant();

      var specifiedVersion = Information.Param2;
      // Empty entries are dropped, so a Param2 of "vr110523;, vr120530" gives two candidates; each
      // is trimmed and lower-cased before the comparison.
      var specifiedVersions = specifiedVersion.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
      var isMatch = specifiedVersions.Any(v => v.Trim().ToLowerInvariant().Equals(currentVersion, StringComparison.CurrentCultureIgnoreCase));
      if (Information.Reverse != 0)
      {
        return !isMatch;
      }
      else
      {
        return isMatch;
      }
    }

    private string GetCurrentVersion(string versionFullPath)
    {
      var version = string.Empty;
      if (System.IO.File.Exists(versionFullPath))
      {
        try
        {
          // Reads with Encoding.Default, the system's default code page. Any read error becomes an
          // empty string, which IsSatisfied treats as not satisfied.
          var file = new System.IO.StreamReader(versionFullPath, System.Text.Encoding.Default);
          version = file.ReadToEnd();
          file.Close();
        }
        catch
        {
          version = string.Empty;
        }
      }
      return version;
    }
  }
}
