/*
 * Finds, downloads, unpacks and copies update patches over HTTP. ApplyUpdate runs a separate
 * manual-update step. GetAvailableInformation, ExecuteUpdate, ExtractFile and CopyFile must be
 * called in that order, because each one reads state the previous one wrote.
 * GetAvailableInformation fills _patchInfoList from the server configuration and derives
 * _patchList, the download requests; ExecuteUpdate hands _patchList to the download manager and
 * blocks until the completion handler marks entries of _patchInfoList as downloaded. ExtractFile
 * runs an external unzip helper on each downloaded archive, and CopyFile copies the accepted
 * extracted files into the local data folders, then deletes the extracted folder and the archives.
 * The class is exported as one shared instance, so every caller shares these lists and the two
 * wait handles.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using PubSub = PELVOVANCareToolkit.PubSub;
using HttpUpdate.ManualUpdate;
using HttpUpdate.ManualUpdate.RuleManager;
using PELVOVANCare.Utilities.VCUtilities;
using PELVOVANCareToolkit.APIs;
using PELVOVANCareToolkit.App;
using PELVOVANCareToolkit.HighPrivilegeCommonFunc;
using PELVOVANCareToolkit.KnownPath;
using PELVOVANCareToolkit.Metrics;

namespace HttpUpdate
{
    /// <summary>
    /// Exported both as its own type and as IHttpUpdate with a shared creation policy, so MEF gives
    /// every importer the same instance and therefore the same patch lists and wait handles.
    /// </summary>
    [Export]
    [Export(typeof(IHttpUpdate))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class HttpUpdateBL : IHttpUpdate
    {
        #region Fields

        /// <summary>
        /// Patch descriptions read from the server. Each GetAvailableInformation call replaces the
        /// list. It is then updated in place by ChangeBack (Downloaded, LocalDownloadPatch) and by
        /// ShouldMoveFile (ApplyJudgeConditionMatch).
        /// </summary>
        private Collection<PatchInfo> _patchInfoList;

        /// <summary>
        /// MEF sets imported fields only after the constructor has run, so the constructor cannot
        /// rely on this field and looks the manager up itself.
        /// </summary>
        [Import]
        private IDownloadManager _downloadManager;

        private string _localConfigurationPath = string.Empty;
        private string _extractPath = string.Empty;
        private string _downloadPath = string.Empty;
        private string _desPathLocalSite = string.Empty;
        /// <summary>
        /// Download requests built by ChangeToNorm. The list starts empty, so calling ExecuteUpdate
        /// before GetAvailableInformation passes an empty list rather than null.
        /// </summary>
        private Collection<Patch> _patchList = new Collection<Patch>();
        /// <summary>
        /// Auto-reset and initially unset. DownLoadComplete_EventHandler sets it and ExecuteUpdate
        /// waits on it, so ExecuteUpdate blocks until a completion notification arrives.
        /// </summary>
        private EventWaitHandle downloadSyncEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
        /// <summary>
        /// Auto-reset and initially set; it acts as a gate so that only one ExecuteUpdate at a time
        /// starts a download. A successful WaitOne consumes the signal, and the caller sets it
        /// again when its download is done.
        /// </summary>
        private EventWaitHandle downloadFinishEvent = new EventWaitHandle(true, EventResetMode.AutoReset);

        #endregion Fields

        #region Ctor

        /// <summary>
        /// Default constructor
        /// </summary>
        public HttpUpdateBL()
        {

            _localConfigurationPath = Utilities.DataPath + "\\Sony Corporation\\PELVOVAN Care\\UpdateServerConfiguration.xml";
            // Used as the unzip target, and CopyFile later deletes it recursively, so it must not
            // point at content that has to survive an update run.
            _extractPath = Utilities.DataPath + "\\Sony Corporation\\PELVOVAN Care\\UnzippedFilesForContact";
            _downloadPath = Utilities.DataPath + "\\Sony Corporation\\PELVOVAN Care";
            _desPathLocalSite = Utilities.DataPath + "\\Sony Corporation\\PELVOVAN Care\\Contact\\langregion";
            _patchInfoList = new Collection<PatchInfo>();
            // The imported field is still null during construction, so this lookup through the
            // application service runs here.
            if (_downloadManager == null)
            {
                _downloadManager = AppCore.ApplicationService.GetInstanceOf<IDownloadManager>();
            }

            if (_downloadManager != null)
            {
                // If the lookup returned null, no handler is attached and ExecuteUpdate skips
                // downloading; Dispose removes the subscription.
                _downloadManager.DownLoadCompleted += DownLoadComplete_EventHandler;
            }
        }
        #endregion Ctor

        #region  public interface
        public bool ApplyUpdate(PatchCategory patchCategory)
        {
            // Proceeds only when the machine is online, the user is an administrator, the
            // connection is not pay-as-you-go, the OS version equals CommonString.OSVersion and
            // the category matches; in every other case it returns false.
            bool ret = false;
            var utilities = new Utilities();
            if (!utilities.IsInternetConnected() || !utilities.IsUserInAdminGroup() || utilities.IsConnectedToPaygNetwork() || !LocalInfo.GetLocalOSVersion().Equals(CommonString.OSVersion))
            {
                return ret;
            }

            if (!(patchCategory == PatchCategory.VAIOCARE)) return ret;

            var manualUpdate = new ExecuteManualUpdate();
            bool forceUpdateFlag = true;
            // The out parameter overwrites forceUpdateFlag's initial true. value true gives a true
            // result plus the reload message. value false with the flag true gives false. value
            // false with the flag false still returns true, but without the reload.
            bool value = manualUpdate.ExecuteUpdate(out forceUpdateFlag);
            if (!value && forceUpdateFlag) return ret;
            ret = true;
            if (value)
            {
                var reloadManualVersionXme = new PubSub.ReloadManualVersionXME { EventTarget = "Apply Reload" };
                CrossModuleCommunication<PubSub.ReloadManualVersionXME>.Publish(reloadManualVersionXme);
            }

            return ret;
        }

        /// <summary>
        /// Getting patch information
        /// </summary>
        /// <param name="patchCategory">patchcategory</param>
        /// <returns>succeeded or not</returns>
        public bool GetAvailableInformation(PatchCategory patchCategory)
        {
            // Each stage feeds the next: the local configuration gives the region's server URL,
            // that server's XML lists patch XML URLs, those yield PatchInfo entries, and
            // ChangeToNorm keeps the entries flagged NeedToDownload. An empty result at any stage
            // stops with false.
            bool ret = false;
            
            var utilities = new Utilities();
            // Unlike ApplyUpdate, this method does not check the OS version.
            if (!utilities.IsInternetConnected() || !utilities.IsUserInAdminGroup() || utilities.IsConnectedToPaygNetwork())
            {
                ret = false;
            }
            else
            {
                string serverUrl = string.Empty;

                var urlInfoManager = new UrlInfoManager();

                // Service Server 
                serverUrl = urlInfoManager.GetServerUrl(_localConfigurationPath);
                // GetServerUrl returns an empty string when the configuration has no entries or no
                // entry for the local region, so a length of zero means no server.
                if (serverUrl.Length == 0)
                {
                    ret = false;
                    return ret;
                }

                Collection<string> patchUrlList = urlInfoManager.GetPatchConfigurationUrl(serverUrl);
                if (patchUrlList == null || patchUrlList.Count == 0)
                {
                    ret = false;
                    return ret;
                }

                // The field is overwritten even when the result is empty, so a refresh that finds
                // nothing also discards the previous list.
                _patchInfoList = urlInfoManager.GetDownloadPatchInfo(patchUrlList, patchCategory);
                if (_patchInfoList == null || _patchInfoList.Count == 0)
                {
                    ret = false;
                    return ret;
                }

                // The list is empty when no entry needs downloading, either because its conditions
                // were unmet or because disk space was short; that case counts as no update
                // available.
                _patchList = ChangeToNorm();
                if (_patchList == null || _patchList.Count == 0)
                {
                    ret = false;
                    return ret;
                }

                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// Unzip 
        /// </summary>
        /// <returns>succeeded or not</returns>
        public bool ExtractFile()
        {
            // Unzips only when the machine runs on mains power and the helper executable exists in
            // the application folder; otherwise it deletes every listed archive and returns false.
            // True means at least one archive was handed to the helper; the helper's exit code is
            // not read.
            bool ret = false;

            string addedProgram = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, CommonString.ZipHelper);
            if (Utilities.IsPlugInPowerCord() && File.Exists(addedProgram))
            {
                try
                {
                    for (int i = 0; i < _patchInfoList.Count; i++)
                    {
                        // Only entries that ChangeBack marked Downloaded, and whose file still
                        // exists, are unpacked. All of them go into the same _extractPath.
                        if (_patchInfoList[i].Downloaded && File.Exists(_patchInfoList[i].LocalDownloadPatch))
                        {
                            var unZip = new Process();
                            unZip.StartInfo.FileName = addedProgram;
                            // The archive path and the target folder are each wrapped in quotes so
                            // that paths containing spaces stay single arguments.
                            unZip.StartInfo.Arguments = " \"" + _patchInfoList[i].LocalDownloadPatch + "\" \"" + _extractPath + "\"";
                            unZip.StartInfo.CreateNoWindow = true;
                            unZip.StartInfo.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
                            unZip.StartInfo.UseShellExecute = false;
                            unZip.Start();
                            // Waiting for the helper to exit makes extraction sequential, so the
                            // output is complete when ExtractFile returns.
                            unZip.WaitForExit();
                            unZip.Dispose();
                            ret = true;
                        }
                    }
                }
                catch
                {
                    // Any exception discards all downloaded archives. ShouldMoveFile then finds no
                    // existing archive, so a following CopyFile copies nothing.
                    ret = false;
                    foreach (var patchInfo in this._patchInfoList)
                    {
                        if (!File.Exists(patchInfo.LocalDownloadPatch)) continue;
                        try
                        {
                            File.Delete(patchInfo.LocalDownloadPatch);
                        }
                        catch
                        {
                            //ignored
                        }
                    }
                }
            }
            else
            {
                // Without mains power or without the helper, the archives are removed unextracted
                // and have to be downloaded again in a later run.
                foreach (var patchInfo in this._patchInfoList)
                {
                    if (!File.Exists(patchInfo.LocalDownloadPatch)) continue;
                    try
                    {
                        File.Delete(patchInfo.LocalDownloadPatch);
                    }
                    catch
                    {
                        // ignored
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Download files
        /// </summary>
        public void ExecuteUpdate()
        {
            // With no download manager, this method only logs the metric.
            if (_downloadManager != null)
            {
                try
                {
                    // WaitOne without a timeout returns only once the gate is signalled, and the
                    // auto-reset consumes that signal for this caller.
                    if (this.downloadFinishEvent.WaitOne())
                    {
                        // Start download
                        this.downloadSyncEvent.Reset(); // another caller's download or a failed call may have set it
                        // Completion is reported through DownLoadCompleted, which sets
                        // downloadSyncEvent. If that happens before the wait below, the auto-reset
                        // event stays signalled, so the wait still returns.
                        _downloadManager.Download(_patchList.ToList());
                        // Keeps the gate closed until the Set that follows the wait.
                        this.downloadFinishEvent.Reset();
                    }
                    // Wait for download
                    this.downloadSyncEvent.WaitOne();
                    // Reopens the gate for the next caller only after this download has finished.
                    downloadFinishEvent.Set();
                }
                catch
                {
                    // Stop waiting
                    this.downloadSyncEvent.Set();
                    // On an exception, both handles are signalled so that neither this caller nor
                    // a queued one stays blocked.
                    this.downloadFinishEvent.Set();
                }
            }

            // Logged after the wait, and also when there is no download manager.
            MetricsController.LogItem("ContactSupport", "Download", "Start");
        }

        /// <summary>
        /// Move files
        /// </summary>
        public void CopyFile()
        {
            // Copies from the Contact folder of the extraction output, and only if ShouldMoveFile
            // approves a downloaded patch. Afterwards the extraction folder and all archives are
            // deleted whatever the outcome, so ExtractFile must run again before another CopyFile.
            string temPath = _extractPath + "\\Contact\\";

            try
            {
                // Exceptions from the judgement or from the copy are swallowed so that the cleanup
                // below always runs.
                if(ShouldMoveFile())
                {
                    CopyFolder(temPath, _desPathLocalSite);

                    MetricsController.LogItem("ContactSupport", "Update", "Start");
                }
            }
            catch 
            {
            }

            // Remove extracted directory
            if (Directory.Exists(_extractPath))
            {
                try
                {
                    Directory.Delete(_extractPath, true);
                }
                catch
                {
                    //ignored
                }
            }

            // Delete the downladed patch
            foreach (var patchInfo in this._patchInfoList)
            {
                // Archives are deleted even when nothing was copied, so no archive outlives one
                // update run.
                if (!File.Exists(patchInfo.LocalDownloadPatch)) continue;
                try
                {
                    File.Delete(patchInfo.LocalDownloadPatch);
                }
                catch
                {
                    //ignored
                }
            }
        }

        /// <summary>
        /// Recursively mirrors sourceDirName into destDirName, filtering each file. Version.txt
        /// files overwrite their destination copy. Files whose path contains CommonString.FileType
        /// are copied only if they pass XSD validation. All other files go flat into a shared
        /// ContactAssets Temp folder. A failing file is skipped; failing to create a destination
        /// folder skips that whole subtree.
        /// </summary>
        private void CopyFolder(string sourceDirName, string destDirName)
        {
            // Appends a trailing backslash so names can be added by plain concatenation. Both
            // arguments must be non-empty, because Substring(Length - 1) throws on an empty
            // string.
            if (sourceDirName.Substring(sourceDirName.Length - 1) != "\\")
            {
                sourceDirName += "\\";
            }

            if (destDirName.Substring(destDirName.Length - 1) != "\\")
            {
                destDirName += "\\";
            }

            // A missing source folder, for example an archive with no Contact folder, copies
            // nothing and raises no error.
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
                        return;
                    }
                }
                string[] sourceModelPaths = Directory.GetDirectories(sourceDirName);
                foreach (string sourceModelPath in sourceModelPaths)
                {
                    // The child name is the text after the last backslash: a source ending in
                    // \Contact\Sub copies into destDirName plus Sub.
                    CopyFolder(sourceModelPath, destDirName + sourceModelPath.Substring(sourceModelPath.LastIndexOf("\\", StringComparison.Ordinal) + 1));
                }

                string[] fileNames = Directory.GetFiles(sourceDirName);
                foreach (string fileName in fileNames)
                {
                    try
                    {
                        // The search covers the full path, ignores case, and only checks whether
                        // the text is present at all.
                        var versionFile = fileName.LastIndexOf("Version.txt", StringComparison.CurrentCultureIgnoreCase);
                        if(versionFile != -1)
                        {
                            File.Copy(fileName, destDirName + Path.GetFileName(fileName), true);
                        }
                        else
                        {
                            var xmlFile = fileName.LastIndexOf(CommonString.FileType, StringComparison.CurrentCultureIgnoreCase);
                            if(xmlFile != -1)
                            {
                                // The file is validated against VCPathManager.ContactsXSDFilePath;
                                // files that fail validation are skipped without notice.
                                var xsdValidation = new XsdValidation(fileName, VCPathManager.ContactsXSDFilePath);
                                if(xsdValidation.Result)
                                {
                                    File.Copy(fileName, destDirName + Path.GetFileName(fileName), true);
                                }
                            }
                            else
                            {
                                // These files lose their subfolder, so same-named files from
                                // different subfolders overwrite each other here.
                                var realDesPath = Utilities.DataPath + "\\Sony Corporation\\PELVOVAN Care\\ContactAssets\\Temp\\";
                                if(!Directory.Exists(realDesPath))
                                    Directory.CreateDirectory(realDesPath);
                                File.Copy(fileName, realDesPath + Path.GetFileName(fileName), true);
                            }
                        }
                    }
                    catch
                    {
                        //ignore
                    }
                }
            }
        }

        /// <summary>
        /// Dispose function
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion public interface

        #region Private function

        /// <summary>
        /// Convert patch to download list
        /// </summary>
        /// <returns>Patch list</returns>
        private Collection<Patch> ChangeToNorm()
        {
            // Builds one Patch for each entry flagged NeedToDownload. Its target is _downloadPath
            // plus the URL's file name, so a URL ending in /b.zip is saved as b.zip in that
            // folder. Two URLs with the same file name therefore share one local path. Entries
            // whose construction throws are skipped.
            Collection<Patch> temp = new Collection<Patch>();
            if (_patchInfoList != null)
            {
                Patch pitem;
                foreach (PatchInfo item in _patchInfoList)
                {
                    if (item.NeedToDownload)
                    {
                        try
                        {
                            pitem = new Patch();
                            pitem.UrlPath = item.DownloadUrl;
                            pitem.DownLoadPath = _downloadPath + "\\" + Path.GetFileName(item.DownloadUrl);
                            temp.Add(pitem);
                        }
                        catch
                        {
                            // ignored
                        }
                    }
                }

            }

            return temp;
        }

        /// <summary>
        /// Set download information
        /// </summary>
        /// <param name="patchList">download info</param>
        private void ChangeBack(Collection<Patch> patchList)
        {
            // Matches each downloaded Patch back to its PatchInfo by exact, case-sensitive URL
            // equality and marks every matching entry Downloaded with its local path. Patches with
            // no match are ignored.
            if ((patchList == null || patchList.Count == 0) || (_patchInfoList == null || _patchInfoList.Count == 0))
            {
                return;
            }

            foreach (Patch item in patchList)
            {
                for (int j = 0; j < _patchInfoList.Count; j++)
                {
                    if (_patchInfoList[j].DownloadUrl.Equals(item.UrlPath))
                    {
                        _patchInfoList[j].Downloaded = true;
                        _patchInfoList[j].LocalDownloadPatch = item.DownLoadPath;
                    }
                }
            }
        }

        /// <summary>
        /// Records the results before setting downloadSyncEvent, so when ExecuteUpdate returns,
        /// _patchInfoList already reflects the download.
        /// </summary>
        private void DownLoadComplete_EventHandler(object sender, DownloadCompleteEventArgs e)
        {
            Collection<Patch> installedPatchList = new Collection<Patch>();

            foreach (Patch patch in e.InstalledPatchList)
            {
                installedPatchList.Add(patch);
            }
            
            ChangeBack(installedPatchList);

            this.downloadSyncEvent.Set();
        }

        private bool ShouldMoveFile()
        {
            // Re-evaluates each downloaded patch's judge condition, this time against the region's
            // extracted version.txt, and stores the result on the entry. It returns true if any
            // such patch has no judge condition (Null) or one that holds (True). UrlInfoManager,
            // by contrast, chose downloads with judge Null or False and no version path.
            bool ret = false;

            // Built from the local region, so only that region's extracted version file is
            // consulted.
            string localJudgeVersionPath = _extractPath + "\\Contact\\" + LocalInfo.GetLocalRegion() + "\\version.txt";

            for (int j = 0; j < _patchInfoList.Count; j++)
            {
                if (_patchInfoList[j].Downloaded && File.Exists(_patchInfoList[j].LocalDownloadPatch))
                {
                    _patchInfoList[j].ApplyJudgeConditionMatch = RuleFactory.Instance.CheckCondition(_patchInfoList[j].ApplyJudgeCondition, localJudgeVersionPath, PatchCategory.CONTACT);

                    if ((_patchInfoList[j].ApplyJudgeConditionMatch == RuleFactory.DownloadConditionState.Null) || (_patchInfoList[j].ApplyJudgeConditionMatch == RuleFactory.DownloadConditionState.True))
                    {
                        ret = true;
                    }
                }
            }
            return ret;
        }

        #endregion Private function

        #region Dispose

        /// <summary>
        /// Disposable interface
        /// </summary>
        /// <param name="disposing">Resource is disposed or not</param>
        protected virtual void Dispose(bool disposing)
        {
            // Only the managed path does any work. Unsubscribing lets the shared download manager
            // drop its reference to this instance, and closing releases both handles, so
            // ExecuteUpdate cannot be used afterwards.
            if (disposing)
            {
                if (_downloadManager != null)
                {
                    _downloadManager.DownLoadCompleted -= DownLoadComplete_EventHandler;
                }

                downloadSyncEvent.Close();
                downloadFinishEvent.Close();
            }
        }
        #endregion Dispose
    }
}
