using System.Xml;
using System.Xml.XPath;

namespace HttpUpdate.ManualUpdate.RuleManager
{
  /// <summary>
  /// Per-patch state: the URL and conditions parsed from the server XML, plus download results
  /// filled in after the download completes.
  /// </summary>
  public class PatchInfo
  {
    public PatchInfo(IXPathNavigable xmlApplycondition, IXPathNavigable xmlApplyjudgecondition,
                     string downloadUrl, double patchSize)
    {
      this.NeedToDownload = false;
      this.Downloaded = false;
      this.DownloadUrl = downloadUrl;
      this.LocalDownloadPatch = string.Empty;      
      this.PatchSize = patchSize;
      // Null means no condition has been evaluated yet.
      this.ApplyConditionMatch = RuleFactory.DownloadConditionState.Null;
      this.ApplyJudgeConditionMatch = RuleFactory.DownloadConditionState.Null;
      this.ApplyCondition = null;
      this.ApplyJudgeCondition = null;

      // If either condition is missing, both stay null. CheckCondition then returns Null, which
      // ShouldMoveFile treats as a match.
      if (xmlApplycondition == null || xmlApplyjudgecondition == null)
      {
        return;
      }
      // A navigable that is not an XmlNode leaves that condition null.
      var nodeApplyCondition = xmlApplycondition as XmlNode;
      var nodeApplyJudgeCondition = xmlApplyjudgecondition as XmlNode; 
      if (nodeApplyCondition != null)
      {
        this.ApplyCondition = new ApplyCondition(nodeApplyCondition);
      }
      if (nodeApplyJudgeCondition != null)
      {
        this.ApplyJudgeCondition = new ApplyCondition(nodeApplyJudgeCondition);      
      }     
    }
    
    /// <summary>
    /// If patch needs to download, it is true . Default : false
    /// </summary>
    public bool NeedToDownload { get; set; }

    /// <summary>
    /// If patch has been downloaded completely. Mayger, according to applycondition to decide install.
    /// </summary>
    public bool Downloaded { get; set; }

    /// <summary>
    /// Url of patch to download
    /// </summary>
    public string DownloadUrl { get; set; }

    /// <summary>
    /// Local path for download patch success for installation.
    /// </summary>
    public string LocalDownloadPatch { get; set; }
    
    /// <summary>
    /// File size of patch.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "double", Justification = "specified by design.")]
    public double PatchSize { get; set; }   
  
    /// <summary>
    /// Apply Condition match or not.
    /// </summary>
    public RuleFactory.DownloadConditionState ApplyConditionMatch { get; set; }

    /// <summary>
    /// Apply Condition match or not.
    /// </summary>
    public RuleFactory.DownloadConditionState ApplyJudgeConditionMatch { get; set; }

    /// <summary>
    /// Apply condition object.
    /// </summary>
    public ApplyCondition ApplyCondition { get; set;}

    /// <summary>
    /// Apply Judge Condition to judge location.
    /// </summary>
    public ApplyCondition ApplyJudgeCondition { get; set; }
  }
}
