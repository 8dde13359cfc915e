/*
 * Turns the local server configuration into patch descriptions in three steps, which
 * GetAvailableInformation calls in order. First it picks the region's server and builds the
 * address of its XML. Then it expands the patch file names listed there into full URLs. Finally it
 * loads each patch file into a PatchInfo, evaluates its conditions and sets its download flag.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using PELVOVANCareToolkit.APIs;
using HttpUpdate.ManualUpdate.RuleManager;

namespace HttpUpdate.ManualUpdate
{
    public class UrlInfoManager
    {
        /// <summary>
        /// To acquire server URL
        /// </summary>
        /// <param name="localXml"></param>
        /// <returns></returns>
        public string GetServerUrl(string localXml)
        {
            string result = string.Empty;

            ConfigurationManager configurationManager = new ConfigurationManager();

            configurationManager.LoadConfigurationFile(localXml);

            Dictionary<string, string> retDic = configurationManager.GetVaioBaseServer();

            string url = string.Empty;
            if (retDic != null && retDic.Count != 0)
            {
                try
                {
                    // A region missing from the dictionary throws KeyNotFoundException, which the
                    // catch turns into an empty result. The stored base URL must end with a
                    // separator, because the file name is appended directly.
                    url = retDic[LocalInfo.GetLocalRegion()];
                    result = url + "PELVOVANCareMetro.xml";        
                }
                catch
                {
                    
                    result = string.Empty;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns null rather than an empty collection when no patch files are listed. Otherwise
        /// each name becomes patch base URL + name + CommonString.FileType, for example base B and
        /// name p give Bp followed by the file type.
        /// </summary>
        public Collection<string> GetPatchConfigurationUrl(string serverUrl)
        {
            ConfigurationManager configurationManager = new ConfigurationManager();
            configurationManager.LoadConfigurationFile(serverUrl);

            string patchBaseUrl = configurationManager.GetPatchBaseUrl();

            Collection<string> result = configurationManager.GetPatchXmlFile();
            if (result == null || result.Count == 0)
            {
                return null;
            }

            for (int i = 0; i < result.Count; i++)
            {
                result[i] = patchBaseUrl + result[i] + CommonString.FileType;
            }

            return result;
        }

        public Collection<PatchInfo> GetDownloadPatchInfo(Collection<string> patchFileUrlList, PatchCategory patchCategory = PatchCategory.VAIOCARE)
        {
            Collection<PatchInfo> retPatchList = new Collection<PatchInfo>();

            // One ConfigurationManager is reused for every URL, and an entry is added only when
            // XmlConfiguration is non-null after loading.
            ConfigurationManager configurationManager = new ConfigurationManager();

            foreach (string urlItem in patchFileUrlList)
            {
                configurationManager.LoadConfigurationFile(urlItem);
                if (configurationManager.XmlConfiguration != null)
                {
                    retPatchList.Add(new PatchInfo(configurationManager.GetPatchApplyCondition(), configurationManager.GetPatchApplyJudgeCondition(), configurationManager.GetPatchDownloadUrl(), configurationManager.GetPatchDownloadSize()));
                }
            }

            for (int i = 0; i < retPatchList.Count; i++)
            {
                retPatchList[i].ApplyConditionMatch = RuleFactory.Instance.CheckCondition(retPatchList[i].ApplyCondition, null, patchCategory);
                retPatchList[i].ApplyJudgeConditionMatch = RuleFactory.Instance.CheckCondition(retPatchList[i].ApplyJudgeCondition, null, patchCategory);

                // Download is wanted when the apply condition is Null or True and the judge
                // condition is Null or False, both evaluated without a version path. Any other
                // pair, including an apply condition of False, leaves NeedToDownload unchanged
                // here.
                if ((retPatchList[i].ApplyConditionMatch == RuleFactory.DownloadConditionState.Null && retPatchList[i].ApplyJudgeConditionMatch == RuleFactory.DownloadConditionState.Null) ||
                    (retPatchList[i].ApplyConditionMatch == RuleFactory.DownloadConditionState.Null && retPatchList[i].ApplyJudgeConditionMatch == RuleFactory.DownloadConditionState.False) ||
                    (retPatchList[i].ApplyConditionMatch == RuleFactory.DownloadConditionState.True && retPatchList[i].ApplyJudgeConditionMatch == RuleFactory.DownloadConditionState.Null) ||
                    (retPatchList[i].ApplyConditionMatch == RuleFactory.DownloadConditionState.True && retPatchList[i].ApplyJudgeConditionMatch == RuleFactory.DownloadConditionState.False))
                {
                    retPatchList[i].NeedToDownload = true;
                }
                //Check the disk space
                if (retPatchList[i].PatchSize == -1 || !Utilities.IsHDDSpaceEnough((retPatchList[i].PatchSize + 1) / (1024.0 * 1024.0)))
                {
                    retPatchList[i].NeedToDownload = false;
                }
            }
            return retPatchList;
        }
    }
}
