/*
 * Starts an automatic update once the GUI host reports that its plugins are loaded and
 * initialized, and throttles it with values kept in the registry. The handler requires a
 * preinstalled manual version and an IHttpUpdate service. If the last recorded result was not
 * success, it runs ApplyUpdate at once. Otherwise it waits until enough days have passed since the
 * last recorded run: seven once the product has been in use for a year, one before that. Every run
 * records its UTC time and its result, and failed registry or file reads are treated as unknown.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using PELVOVANCare.Utilities.VCUtilities;
using PELVOVANCareToolkit.APIs;
using PELVOVANCareToolkit.App;
using PELVOVANCareToolkit.HighPrivilegeCommonFunc;
using PELVOVANCareToolkit.KnownPath;
using PELVOVANCareToolkit.Plugins;
using PELVOVANCareToolkit.PubSub;

namespace HttpUpdate
{
    /// <summary>
    /// Exported as IModuleInit with a shared policy, so a single instance holds the subscription.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IModuleInit))]
    public class HttpUpdateModuleInit : IModuleInit
    {
        #region Public interface

        /// <summary>
        /// Whether Module is initialized 
        /// </summary>
        public bool IsInitialized { get; set; }

        /// <summary>
        /// Whether publish Install
        /// </summary>
        public bool IsPublishedInstall { get; set; }

        /// <summary>
        /// Module Init function, initialize plugin
        /// </summary>
        public void Initialize()
        {
            // No update work happens here; everything waits for the PluginLoadXME subscription to
            // fire.
            IsInitialized = true;
            IsPublishedInstall = false;

            CrossModuleCommunication<PluginLoadXME>.Subscribe(OnPluginsLoadedAndInitialized,
                DispatchThread.GenericThreadPool);
        }

        public void ConfigureLocalization()
        {
        }
        #endregion Public interface

        #region Private function

        /// <summary>
        /// Update patch when GUI initializing 
        /// </summary>
        /// <param name="obj"></param>
        private void OnPluginsLoadedAndInitialized(PluginLoadXME obj)
        {
            bool bJudge = false;
            if (AppCore.HostProcess != VCHostProcess.GUI)
            {
                return;
            }

            // Continues only for a message with an empty EventTarget and InitializedEvent set.
            if (!string.IsNullOrEmpty(obj.EventTarget) || !obj.InitializedEvent)
            {
                return;
            }

            var manualUpdateManager = AppCore.ApplicationService.GetInstanceOf<IManualUpdateManager>();
            if (manualUpdateManager == null || !manualUpdateManager.IsPreinstall() || !manualUpdateManager.IsManualVersionExist())
            {
                return;
            }

            var httpUpdate = AppCore.ApplicationService.GetInstanceOf<IHttpUpdate>();
            if (httpUpdate == null)
            {
                return;
            }

            // A missing or unreadable result, or any value other than 1, counts as failure, so the
            // update is retried at the next start without waiting for the interval.
            bool bUpdateResult = GetUpdateResult();
            if (!bUpdateResult)
            {
                DoUpdate(httpUpdate);
                return;
            }

            // Suppose the last run was on day D: after a year of use the update runs again from
            // day D+7, before that from D+1. If no last time can be read, IsTheDaysPast returns
            // false and nothing runs.
            if (IsVCRunMoreThanOneYear())
            {
                if (IsTheDaysPast(7))
                {
                    bJudge = true;
                }
            }
            else
            {
                if (IsTheDaysPast(1))
                {
                    bJudge = true;
                }
            }

            if (bJudge)
            {
                DoUpdate(httpUpdate);
            }
        }

        /// <summary>
        /// Do patch update
        /// </summary>
        /// <param name="mgr">HttpUpdateBL object</param>
        private void DoUpdate(IHttpUpdate mgr)
        {
            // Time and result are recorded even when ApplyUpdate returns false. A failure
            // therefore causes a retry at the next start, while a success starts the interval.
            var bRet = mgr.ApplyUpdate(PatchCategory.VAIOCARE);
            RecordUpdateTime();
            RecordUpdateResult(bRet);
        }

        /// <summary>
        /// Record the patch update result in current time 
        /// </summary>
        /// <param name="result">bool object</param>
        private void RecordUpdateResult(bool result)
        {
            try
            {
                // Stored as 1 for success and 0 otherwise, which is the value GetUpdateResult
                // compares against.
                int nResult = 0;
                if (result)
                {
                    nResult = 1;
                }

                // Record in registry
                var hpCommonFunc = AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();
                if (hpCommonFunc != null)
                {
                    hpCommonFunc.SetRegistryValue("LastManualUpdateResult", nResult.ToString());
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Get the patch update result in previous time
        /// </summary>
        /// <returns></returns>
        private bool GetUpdateResult()
        {
            bool ret = false;
            try
            {
                int result = 1;
                var strPreResult = VCCommonFunc.GetRegistryValue("LastManualUpdateResult");
                if (!string.IsNullOrEmpty(strPreResult) && strPreResult.Equals(result.ToString()))
                {
                    ret = true;
                }
            }
            catch
            {
                // ignored
            }

            return ret;
        }

        /// <summary>
        /// Record the patch update time in current time
        /// </summary>
        private void RecordUpdateTime()
        {
            try
            {
                var now = DateTime.UtcNow;
                // Zero-padded year/month/day hour:minute:second in UTC. GetLastUpdateTime reads it
                // back with DateTime.TryParse, which uses the current culture, so this format must
                // parse in that culture.
                var strTime = string.Format("{0}/{1:D2}/{2:D2} {3:D2}:{4:D2}:{5:D2}", now.Year,
                    now.Month, now.Day, now.Hour, now.Minute,
                    now.Second);

                // Record in registry
                var hpCommonFunc = AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();
                if (hpCommonFunc != null)
                {
                    hpCommonFunc.SetRegistryValue("LastManualUpdate", strTime);
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Whether this days past 
        /// </summary>
        /// <param name="days">days</param>
        /// <returns>bool</returns>
        private bool IsTheDaysPast(int days)
        {
            // Compares whole UTC dates: with days 7 and a last run on day 1, it returns true from
            // day 8. It also returns true when the stored date lies after today, so a clock set
            // back cannot postpone updates. It returns false when no last time can be read.
            bool ret = false;

            var dtLastTime = DateTime.UtcNow;
            if (GetLastUpdateTime(out dtLastTime))
            {
                var dt = dtLastTime.Date;
                
                if (dt.AddDays(days) <= DateTime.UtcNow.Date || DateTime.UtcNow.Date< dtLastTime.Date)
                {
                    ret = true;
                }
            }

            return ret;
        }

        /// <summary>
        /// Get the last patch update time
        /// </summary>
        /// <param name="dateTime">out parameter:DateTime object </param>
        /// <returns></returns>
        private bool GetLastUpdateTime(out DateTime dateTime)
        {
            // Returns false for a missing, empty or unparsable value. dateTime then holds UtcNow,
            // or DateTime.MinValue after a failed TryParse.
            bool ret = false;
            dateTime = DateTime.UtcNow;
            try
            {
                var dt = VCCommonFunc.GetRegistryValue("LastManualUpdate");
                if (!string.IsNullOrEmpty(dt) && DateTime.TryParse(dt, out dateTime))
                {
                    ret = true;
                }
            }
            catch
            {
                // ignored
            }

            return ret;
        }

        /// <summary>
        /// check whether PELVOVAN Care is run more then one year or not
        /// </summary>
        /// <returns></returns>
        private bool IsVCRunMoreThanOneYear()
        {
            // Prefers the first-boot date stored as text in csup.txt under the case-retention
            // known path. If the file is missing or unparsable, it falls back to the FirstBoot
            // registry value. The file check compares local dates only: a first boot on day D
            // passes from day D of the following year.
            bool bJudge = false;
            DateTime firstBootTime = DateTime.Now;
            try
            {
                var casePath = new KnownPathManager().GetKnownPath(KnownPathManager.PathEnum.FMN_CASE_RETENTION_DATA);
                casePath += "\\csup.txt";
                if (File.Exists(casePath))
                {
                    if (GetDateFromFile(casePath, out firstBootTime))
                    {
                        var yearAfterFirstBootTime = firstBootTime.AddYears(1);
                        if (yearAfterFirstBootTime.Date <= DateTime.Now.Date)
                        {
                            bJudge = true;
                        }
                    }
                    else
                    {
                        bJudge = CompareFirstBootTime(firstBootTime);
                    }
                }
                else
                {
                    bJudge = CompareFirstBootTime(firstBootTime);
                }
            }
            catch
            {
                // ignored
            }

            return bJudge;
        }

        /// <summary>
        /// Compare the first boot time
        /// </summary>
        /// <param name="firstBootTime">DateTime object</param>
        /// <returns></returns>
        private bool CompareFirstBootTime(DateTime firstBootTime)
        {
            // True only when FirstBoot exists, parses, and lies at least one year before the
            // current local time, comparing full timestamps rather than dates alone.
            bool ret = false;
            try
            {
                string rTime = VCCommonFunc.GetRegistryValue("FirstBoot");
                if (!string.IsNullOrEmpty(rTime))
                {
                    if (GetFirstBootTime(out firstBootTime) && firstBootTime.AddYears(1) <= DateTime.Now)
                    {
                        ret = true;
                    }
                }
            }
            catch
            {
                // ignored
            }

            return ret;
        }

        /// <summary>
        /// Get the first boot time from file
        /// </summary>
        /// <param name="csupTxtPath">string: file path</param>
        /// <param name="dateTime">out parameter: DateTime object</param>
        /// <returns></returns>
        private bool GetDateFromFile(string csupTxtPath, out DateTime dateTime)
        {
            // Reads the whole file with Encoding.Default and parses it as a date. TryParse accepts
            // surrounding whitespace, so a trailing newline does not cause a failure.
            bool ret = false;
            dateTime = DateTime.Now;
            try
            {
                var reader = new StreamReader(csupTxtPath, System.Text.Encoding.Default);
                var strTime = reader.ReadToEnd();
                reader.Close();
                if (!string.IsNullOrEmpty(strTime) && DateTime.TryParse(strTime, out dateTime))
                {
                    ret = true;
                }
            }
            catch
            {
                // ignored
            }

            return ret;
        }

        /// <summary>
        /// Get the first boot time
        /// </summary>
        /// <param name="dateTime">out parameter: DateTime object</param>
        /// <returns></returns>
        private bool GetFirstBootTime(out DateTime dateTime)
        {
            // Same rule as GetLastUpdateTime, applied to the FirstBoot value: missing, empty or
            // unparsable gives false.
            bool ret = false;
            dateTime = DateTime.UtcNow;
            try
            {
                string rTime = VCCommonFunc.GetRegistryValue("FirstBoot");
                if (!string.IsNullOrEmpty(rTime))
                {
                    try
                    {
                        if (DateTime.TryParse(rTime, out dateTime))
                        {
                            ret = true;
                        }
                    }
                    catch
                    {
                        ret = false;
                    }
                }
            }
            catch
            {
                // ignored
            }

            return ret;
        }

        #endregion Private function
    }
}
