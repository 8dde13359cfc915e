/*
 * Runs one full update of the manual content. It fetches the server configuration URL, gets the
 * list of patch XML files and their download information, hands the needed patches to a download
 * service, and blocks until that service's completion event arrives. It then unzips the archives
 * with an external helper and copies the extracted folder to two local destinations. ChangeToNorm
 * builds the download list, and the DownLoadCompleted handler marks finished patches through
 * ChangeBack and releases the wait handle. ShouldMoveFile then runs the judge conditions through
 * RuleFactory before the copy. patchInfoList is the state all these steps share.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading;
using HttpUpdate.ManualUpdate.RuleManager;
using PELVOVANCareToolkit.APIs;
using static PELVOVANCareToolkit.App.AppCore;
using PELVOVANCareToolkit.Metrics;


namespace HttpUpdate.ManualUpdate
{
  public class ExecuteManualUpdate : IDisposable
  {
    private readonly string basePath = string.Empty;
    private readonly string localConfigurationPath = string.Empty;
    private readonly string downloadPath = string.Empty;
    private readonly string extractPath = string.Empty;      
    private readonly string desPathLocalSite = string.Empty;
    private readonly string desPathLocalFolder = string.Empty;
    /// <summary>
    /// An auto-reset event that pairs one Download call with one completion callback: ExecuteUpdate
    /// waits on it and the handler sets it.
    /// </summary>
    private EventWaitHandle downloadSyncEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
    /// <summary>
    /// Starts as an empty collection so the cleanup loop at the end of ExecuteUpdate has something
    /// to iterate when the update stops before patch information is fetched.
    /// </summary>
    private Collection<PatchInfo> patchInfoList;

    //Using a IDownloadManager definition for download
    private IDownloadManager downloadManager;

    public ExecuteManualUpdate()
    {
      // DataPath gives an empty string on failure. The derived paths are still built, but
      // ExecuteUpdate checks basePath first and gives up.
      this.basePath = Utilities.DataPath;
      this.localConfigurationPath = basePath + @"\Sony Corporation\VAIO Care\UpdateServerConfiguration.xml";

      this.downloadPath = basePath + @"\Sony Corporation\VAIO Care";
      this.extractPath = basePath + @"\Sony Corporation\VAIO Care\UnzippedFiles";      
      this.desPathLocalSite = basePath + @"\Sony Corporation\VAIO Care\LocalSite\VAIO User Guide";
      this.desPathLocalFolder = basePath + @"\Sony Corporation\VAIO Care\UpdatedManual\VAIO User Guide";
      this.patchInfoList = new Collection<PatchInfo>();

      this.downloadManager = ApplicationService.GetInstanceOf<IDownloadManager>();
      if (this.downloadManager != null)
      {
        // Subscribing here keeps the handler attached to the download service until Dispose or the
        // finalizer removes it.
        this.downloadManager.DownLoadCompleted += this.DownLoadComplete_EventHandler;
      }    
    }

    // Destructor
    ~ExecuteManualUpdate()
    {
      if (this.downloadManager != null)
      {
        try
        {
          this.downloadManager.DownLoadCompleted -= this.DownLoadComplete_EventHandler;
        }
        catch
        {
          // Ignore exceptioin.
        }
      }
    }

    /// <summary>
    /// Returns false when any stage fails. newUpdate is cleared only when the server lists no patch
    /// XML, no download information, or no patch needing download, which separates "nothing to do"
    /// from a failure. updated stays true when the judge conditions reject every patch, even though
    /// nothing is copied.
    /// </summary>
    public bool ExecuteUpdate(out bool newUpdate)
    {
      var updated = true;
      newUpdate = true;
      if (string.IsNullOrEmpty(this.basePath))
      {
        updated = false;
      }
      else
      {
        var pluginProduceUrl = string.Empty;
        var urlInfoMgr = new UrlInfoManager();

        // Get Plugin Source File URL
        pluginProduceUrl = urlInfoMgr.GetServerUrl(this.localConfigurationPath);

        // An empty server URL counts as a failure but leaves newUpdate true, unlike the empty-list
        // cases below.
        if (pluginProduceUrl.Length == 0)
        {
          updated = false;
        }
        else
        {
          // Get XML path list
          var xmlUrlList = urlInfoMgr.GetPatchConfigurationUrl(pluginProduceUrl);

          if ((xmlUrlList == null) || (xmlUrlList.Count == 0))
          {
            updated = false;
            newUpdate = false;
          }
          else
          {
            // To get download patch info including file path with web server domain name , url path an so on. So to call download API with path mentioned.
            this.patchInfoList = urlInfoMgr.GetDownloadPatchInfo(xmlUrlList, PatchCategory.BaseManual);

            if ((this.patchInfoList == null) || (this.patchInfoList.Count == 0))
            {
              updated = false;
              newUpdate = false;
            }
            else
            {
              // Traslate patch info list to base data type(norm) for download.
              var normPatch = ChangeToNorm();

              if ((normPatch == null) || (normPatch.Count == 0))
              {
                updated = false;
                newUpdate = false;
              }
              else
              {
                // Call API to download file with path list (list patch). After complete, it will trigger event handler to tell use user
                // the final file path.

                MetricsController.LogItem("ManualUpdate", "Download", "Start");

                if (this.downloadManager != null)
                {
                  this.downloadManager.Download(normPatch.ToList());

                  // Wait downloading result.
                  this.downloadSyncEvent.WaitOne();
                }
                else
                {
                  updated = false;
                }

                // The handler may have replaced patchInfoList with an empty collection when the
                // service reported nothing, so the list is checked again here.
                if (!updated || (this.patchInfoList == null) || (this.patchInfoList.Count == 0))
                {
                  updated = false;
                }               
                else if (Utilities.IsPlugInPowerCord() == false)
                {
                  updated = false;
                }
                else
                {                  
                  // To Unzip Downloaded file. It will call ziphelper.
                  var ziphelper = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, CommonString.ZipHelper);
                  if (false == File.Exists(ziphelper))
                  {                   
                    updated = false;
                  }
                  else
                  {
                    try
                    {
                      for (var index = 0; index < this.patchInfoList.Count; index++)
                      {
                        if (this.patchInfoList[index].Downloaded)
                        {
                          if (File.Exists(this.patchInfoList[index].LocalDownloadPatch))
                          {
                            var unZipProcess = new System.Diagnostics.Process();
                            unZipProcess.StartInfo.FileName = ziphelper;
                            // The archive path and the extract folder are each wrapped in quotes
                            // so paths containing spaces stay single arguments.
                            unZipProcess.StartInfo.Arguments = " \"" + this.patchInfoList[index].LocalDownloadPatch + "\" \"" + this.extractPath + "\"";
                            unZipProcess.StartInfo.CreateNoWindow = true;
                            unZipProcess.StartInfo.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
                            unZipProcess.StartInfo.UseShellExecute = false;                            
                            unZipProcess.Start();
                            // Each archive is extracted synchronously, one after another, into the
                            // same extract folder.
                            unZipProcess.WaitForExit();
                            unZipProcess.Dispose();
                          }
                        }
                      }                      
                    }
                    catch
                    {                    
                      // An exception while starting or waiting on the helper abandons the
                      // remaining extractions and, by clearing updated, also skips the copy below.
                      updated = false;
                    }
                  }                    

                  // Move extract data to VCD base path (local site)
                  // Notification.PatchIDList.Item stand for "VAIO User Guide".
                  var extractedManualSourcePath = this.extractPath + @"\VAIO User Guide\";

                  try
                  {
                    // updated is tested first, so ShouldMoveFile and its rule checks run only
                    // after every extraction succeeded.
                    if (updated && ShouldMoveFile())
                    {
                      MetricsController.LogItem("ManualUpdate", "Update", "Start");                      
                      CopyFolder(extractedManualSourcePath, this.desPathLocalSite);
                      CopyFolder(extractedManualSourcePath, this.desPathLocalFolder);
                    }                    
                  }
                  catch (Exception)
                  {
                    updated = false;
                  }
                }
              }
            }
          }
        }
      }

      // Remove patch in unzip folder.
      if (Directory.Exists(this.extractPath))
      {
        try
        {
          // The recursive delete removes everything that was extracted, including content that was
          // not copied.
          Directory.Delete(this.extractPath, true);
        }
        catch
        {
          // Ignore Exception.
        }
      }

      // Remove downloaded patch.
      foreach (var patch in this.patchInfoList)
      {
        // Entries that were never downloaded keep an empty LocalDownloadPatch, so File.Exists is
        // false for them and nothing is deleted.
        if (File.Exists(patch.LocalDownloadPatch))
        {
          try
          {
            File.Delete(patch.LocalDownloadPatch);
          }
          catch
          {
            //Ignore Exception.
          }
        }
      }

      return updated;
    }

    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }

    [SuppressMessage("Microsoft.Usage", "CA1816:CallGCSuppressFinalizeCorrectly", Justification = "Finalizer is not necessary here.")]
    protected virtual void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (this.downloadManager != null)
        {
          this.downloadManager.DownLoadCompleted -= this.DownLoadComplete_EventHandler;
        }

        // Once the event is closed, this instance can no longer wait on a download, so
        // ExecuteUpdate is not meant to run after Dispose.
        this.downloadSyncEvent.Close();        
      }
    }

    /// <summary>
    /// Recursively copies a directory tree and overwrites existing files. A missing source does
    /// nothing. A failed directory creation or file copy is skipped, so the copy can end up partial
    /// with no error reaching the caller.
    /// </summary>
    private void CopyFolder(string sourceDirName, string destDirName)
    {
      // Make sure the path ends with a backslash
      if (sourceDirName.Substring(sourceDirName.Length - 1) != "\\")
      {
        sourceDirName = sourceDirName + "\\";
      }
      if (destDirName.Substring(destDirName.Length - 1) != "\\")
      {
        destDirName = destDirName + "\\";
      }
      
      if (Directory.Exists(sourceDirName))
      {
        if (!Directory.Exists(destDirName))
        {
          try
          {
            Directory.CreateDirectory(destDirName);
          }
          catch
          {
            // Ignore Exception.
            return;
          }
        }
        
        // Get all directory under this path.
        var dirArray = Directory.GetDirectories(sourceDirName);

        foreach (var dir in dirArray)
        {
          // Only get directory name excluding path.
          var lastPath = dir.Substring(dir.LastIndexOf("\\", StringComparison.Ordinal) + 1);
          CopyFolder(dir, destDirName + lastPath);
        }
        
        var fileList = Directory.GetFiles(sourceDirName);

        // Copy file.
        foreach (var file in fileList)
        {
          try
          {
            File.Copy(file, destDirName + Path.GetFileName(file), true);
          }
          catch
          {
            // Ignore Exception.
          }
        }
      }
    }

    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "Framework event which is needed to be stay.")]
    private void DownLoadComplete_EventHandler(object sender, DownloadCompleteEventArgs e)
    {     
      // Copies the event's list into a Collection because ChangeBack takes that type.
      var normPatch = new Collection<Patch>();
      foreach (var patch in e.InstalledPatchList)
      {
        normPatch.Add(patch);
      }

      // Know which one has been download.
      ChangeBack(normPatch);

      // Notify that callback event raised.
      this.downloadSyncEvent.Set();
    }

    private Collection<Patch> ChangeToNorm()
    {
      if (this.patchInfoList == null)
      {
        return new Collection<Patch>();
      }

      var normPatch = new Collection<Patch>();
      foreach (var patch in this.patchInfoList)
      {
        if (patch.NeedToDownload)
        {
          try
          {
            // Change Object to base date type.
            var temp = new Patch();
            temp.UrlPath = patch.DownloadUrl;
            temp.DownLoadPath = downloadPath  + "\\" + System.IO.Path.GetFileName(patch.DownloadUrl);
            normPatch.Add(temp);
          }
          catch
          {
            // Ignore Exception.
          }
        }
      }

      return normPatch;
    }

    /// <summary>
    /// Matches completed downloads back to patchInfoList by exact, case-sensitive URL comparison
    /// and records their local paths. An empty or null result list replaces patchInfoList with an
    /// empty collection, which ExecuteUpdate then treats as a failure.
    /// </summary>
    private void ChangeBack(Collection<Patch> patchList)
    {
      if ((patchList == null) || (patchList.Count == 0) ||
          (this.patchInfoList == null) || (this.patchInfoList.Count == 0))
      {
        this.patchInfoList = new Collection<PatchInfo>();
        return;
      }

      foreach (var patch in patchList)
      {
        // Every entry with an equal URL is marked, so duplicate URLs all point at the same local
        // file.
        for (var patchidx = 0; patchidx < this.patchInfoList.Count; patchidx++)
        {
          if (this.patchInfoList[patchidx].DownloadUrl.Equals(patch.UrlPath))
          {
            this.patchInfoList[patchidx].Downloaded = true;
            this.patchInfoList[patchidx].LocalDownloadPatch = patch.DownLoadPath;
          }          
        }
      }
    }

    /// <summary>
    /// Returns true when at least one downloaded archive still on disk has a judge condition that
    /// is absent (Null) or met. The version file for the current region inside the extracted folder
    /// is passed as judgeVersions, so Rule11 tests the new content instead of the installed copy.
    /// </summary>
    private bool ShouldMoveFile()
    {
      var shouldMove = false;
      var versionFullPath = this.extractPath + @"\VAIO User Guide\" + LocalInfo.GetLocalRegion() + @"\version.txt";

      for (var index = 0; index < this.patchInfoList.Count; index++)
      {
        if (this.patchInfoList[index].Downloaded && File.Exists(this.patchInfoList[index].LocalDownloadPatch))
        {
          // Prepare for users retry.
          this.patchInfoList[index].ApplyJudgeConditionMatch = RuleFactory.Instance.CheckCondition(this.patchInfoList[index].ApplyJudgeCondition, versionFullPath);
          if ((this.patchInfoList[index].ApplyJudgeConditionMatch == RuleFactory.DownloadConditionState.Null) ||
            (this.patchInfoList[index].ApplyJudgeConditionMatch == RuleFactory.DownloadConditionState.True))
          {
            shouldMove = true;
          }
        }
      }

      return shouldMove;
    }
  }
}
