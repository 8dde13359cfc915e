/*
 * Tests the three lookups of UrlInfoManager over encrypted files written by
 * TestData.WriteEncrypted. The first finds the current region's server URL in the configuration.
 * The second builds patch configuration URLs from the notification. The third decides which
 * patches need downloading.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using HttpUpdate.ManualUpdate;
using PELVOVANCareToolkit.APIs;
using Xunit;

namespace HttpUpdate.Tests
{
    public class UrlInfoManagerTests
    {
        private readonly UrlInfoManager manager = new UrlInfoManager();

        public UrlInfoManagerTests()
        {
            TestData.Reset();
        }

        [Fact]
        public void GetServerUrlPicksTheUrlOfTheCurrentRegion()
        {
            var configuration = TestData.Root + "/UpdateServerConfiguration.xml";
            // The current region is US, so the result is the US url followed by
            // PELVOVANCareMetro.xml.
            TestData.WriteEncrypted(configuration, "<Configuration><Base><SonyRegion code='JP' url='http://127.0.0.1/jp/'/><SonyRegion code='US' url='http://127.0.0.1/us/'/></Base></Configuration>");

            Assert.Equal("http://127.0.0.1/us/PELVOVANCareMetro.xml", manager.GetServerUrl(configuration));
            // A region with no entry gives an empty string. The finally block restores US because
            // the variable is process-wide and other tests expect it.
            Environment.SetEnvironmentVariable("PELVOVAN_REGION", "EU");
            try
            {
                Assert.Equal(string.Empty, manager.GetServerUrl(configuration));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PELVOVAN_REGION", "US");
            }
        }

        [Fact]
        public void GetPatchConfigurationUrlBuildsAnUrlForEachItem()
        {
            var notification = TestData.Server + "PELVOVANCareMetro.xml";
            TestData.WriteEncrypted(notification, "<vaionotification><XMLBaseURL>http://127.0.0.1/patches/</XMLBaseURL><PatchIDList>"
                + "<Item id='A' lastupdate='20261201'/><Item id='B' lastupdate='20261202'/><Item id='C'/></PatchIDList></vaionotification>");

            // Each URL is XMLBaseURL plus the id plus ".xml"; item C has no lastupdate and gets
            // none.
            Assert.Equal(new[] { "http://127.0.0.1/patches/A.xml", "http://127.0.0.1/patches/B.xml" }, manager.GetPatchConfigurationUrl(notification));
        }

        [Fact]
        public void GetDownloadPatchInfoDownloadsOnlyWhatTheRulesAndSizeAllow()
        {
            // The local guide version is vr260101.
            TestData.Write(TestData.LocalGuide + "/version.txt", "vr260101");
            var judge = "<ApplyJudgeCondition><Group><Rule kind='11' param1='Documentation\\VAIO User Guide\\US\\version.txt' param2='{0}'/></Group></ApplyJudgeCondition>";
            var urls = new Collection<string>();
            // Each entry is a FileSize element and a judge version separated by '|'. Only the
            // first, sized and judged against vr261214, should download. The second, judged
            // against the local vr260101, and the third, with no FileSize, should not.
            foreach (var patch in new[] { "<FileSize>1024</FileSize>|vr261214", "<FileSize>1024</FileSize>|vr260101", "|vr261214" })
            {
                var parts = patch.Split('|');
                // urls.Count is read before the add, naming the files 0.xml, 1.xml and 2.xml.
                urls.Add(TestData.Server + urls.Count + ".xml");
                TestData.WriteEncrypted(urls.Last(), "<vaiodetailinfo><Attribute><DownloadURL>http://127.0.0.1/p.zip</DownloadURL>" + parts[0] + "</Attribute>"
                    + "<ApplyCondition><Group><Rule kind='14' param1='PVC15A'/></Group></ApplyCondition>" + string.Format(judge, parts[1]) + "</vaiodetailinfo>");
            }

            var patches = manager.GetDownloadPatchInfo(urls, PatchCategory.BaseManual);

            // The results come in the order of the URLs.
            Assert.Equal(new[] { true, false, false }, patches.Select(p => p.NeedToDownload));
        }
    }
}
