/*
 * Tests the guide update and what triggers it at start. ManualUpdateTests calls ApplyUpdate for
 * VAIOCARE over an update laid out by TestData.LayManualUpdate with a given version. It then
 * checks the local guide, the copy under UpdatedManual, the cleanup, and that one
 * ReloadManualVersionXME message is sent. StartTests initializes the module once, publishes
 * PluginLoadXME and checks the registry values LastManualUpdate and LastManualUpdateResult to see
 * when start-up updates. Environment variables, the registry, the static subscriber list and the
 * static counter are shared by the whole process.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using HttpUpdate.ManualUpdate;
using PELVOVANCareToolkit.APIs;
using PELVOVANCareToolkit.App;
using PELVOVANCareToolkit.Plugins;
using PELVOVANCareToolkit.PubSub;
using Xunit;

namespace HttpUpdate.Tests
{
    public class ManualUpdateTests
    {
        /// <summary>
        /// This count grows over the whole run and is never reset, so tests compare it against a
        /// snapshot. Interlocked keeps the increments whole if messages come from more than one
        /// thread.
        /// </summary>
        private static int reloads;

        /// <summary>
        /// A static constructor subscribes once per process. Subscribing in the instance
        /// constructor would add a subscriber for every test and count each message several times.
        /// </summary>
        static ManualUpdateTests()
        {
            CrossModuleCommunication<ReloadManualVersionXME>.Subscribe(message => Interlocked.Increment(ref reloads), DispatchThread.PublisherThread);
        }

        public ManualUpdateTests()
        {
            TestData.Reset();
        }

        /// <summary>
        /// The export is looked up from the container again on each use.
        /// </summary>
        private static IHttpUpdate Update
        {
            get { return AppCore.ApplicationService.GetInstanceOf<IHttpUpdate>(); }
        }

        [Fact]
        public void ApplyUpdateCopiesTheNewGuideAndCleansUp()
        {
            TestData.LayManualUpdate("vr261214");
            // The snapshot is taken before the apply, so messages from earlier tests do not count.
            var before = reloads;

            Assert.True(Update.ApplyUpdate(PatchCategory.VAIOCARE));

            // The new version and page must reach both the local guide and UpdatedManual/VAIO User
            // Guide/US.
            Assert.Equal("vr261214", File.ReadAllText(TestData.LocalGuide + "/version.txt"));
            Assert.Equal("new page", File.ReadAllText(TestData.LocalGuide + "/html/index.html"));
            Assert.Equal("vr261214", File.ReadAllText(TestData.Manual + "/UpdatedManual/VAIO User Guide/US/version.txt"));
            Assert.Equal("new page", File.ReadAllText(TestData.Manual + "/UpdatedManual/VAIO User Guide/US/html/index.html"));
            Assert.Equal(before + 1, reloads);
            Assert.False(Directory.Exists(TestData.Manual + "/UnzippedFiles"));
            Assert.False(File.Exists(TestData.Manual + "/Patch.zip"));
        }

        [Fact]
        public async Task ApplyUpdateFinishesAfterAnotherManualUpdateWasDisposed()
        {
            // A separate ExecuteManualUpdate is disposed first. The apply that follows must still
            // finish.
            new ExecuteManualUpdate().Dispose();
            TestData.LayManualUpdate("vr261214");

            var apply = Task.Run(() => Update.ApplyUpdate(PatchCategory.VAIOCARE));

            // WhenAny returns whichever task ends first. If the 30-second delay wins, Assert.Same
            // fails, so a hang ends as a failure instead of stalling the run.
            Assert.Same(apply, await Task.WhenAny(apply, Task.Delay(TimeSpan.FromSeconds(30))));
            Assert.True(await apply);
        }

        [Fact]
        public void ApplyUpdateCopiesNothingOfAGuideThatFailsTheJudgeRule()
        {
            // With version vr261215 the update fails its judge rule. The local guide must keep
            // vr260101, UpdatedManual must not appear, and the downloads must still be removed.
            TestData.LayManualUpdate("vr261215");

            Update.ApplyUpdate(PatchCategory.VAIOCARE);

            Assert.Equal("vr260101", File.ReadAllText(TestData.LocalGuide + "/version.txt"));
            Assert.False(Directory.Exists(TestData.Manual + "/UpdatedManual"));
            Assert.False(Directory.Exists(TestData.Manual + "/UnzippedFiles"));
            Assert.False(File.Exists(TestData.Manual + "/Patch.zip"));
        }

        [Fact]
        public void ApplyUpdateRefusesOfflineOrAnotherCategory()
        {
            TestData.LayManualUpdate("vr261214");

            // CONTACT is refused by ApplyUpdate. PELVOVAN_OFFLINE=1 then makes the stub report no
            // internet, so VAIOCARE is refused too.
            Assert.False(Update.ApplyUpdate(PatchCategory.CONTACT));
            Environment.SetEnvironmentVariable("PELVOVAN_OFFLINE", "1");
            Assert.False(Update.ApplyUpdate(PatchCategory.VAIOCARE));

            Assert.Equal("vr260101", File.ReadAllText(TestData.LocalGuide + "/version.txt"));
            Assert.False(Directory.Exists(TestData.Manual + "/UpdatedManual"));
        }
    }

    public class StartTests
    {
        /// <summary>
        /// Lazy makes Initialize run only once for all StartTests, on the first constructor that
        /// reads Module.Value.
        /// </summary>
        private static readonly Lazy<IModuleInit> Module = new Lazy<IModuleInit>(() =>
        {
            var module = AppCore.ApplicationService.GetInstanceOf<IModuleInit>();
            module.Initialize();
            return module;
        });

        public StartTests()
        {
            TestData.Reset();
            TestData.LayManualUpdate("vr261214");
            // Set again before every test because one theory case switches the host to Unknown.
            AppCore.HostProcess = VCHostProcess.GUI;
            Assert.NotNull(Module.Value);
        }

        /// <summary>
        /// Gives a UTC time some days back in the invariant "yyyy/MM/dd HH:mm:ss" form; Time(0) is
        /// the current moment.
        /// </summary>
        private static string Time(int daysAgo)
        {
            var time = DateTime.UtcNow.AddDays(-daysAgo);
            return time.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// True only when the laid version vr261214 has reached the local guide.
        /// </summary>
        private static bool Updated()
        {
            return File.ReadAllText(TestData.LocalGuide + "/version.txt") == "vr261214";
        }

        [Fact]
        public void FirstStartUpdatesAndRecordsTheResult()
        {
            CrossModuleCommunication<PluginLoadXME>.Publish(new PluginLoadXME { InitializedEvent = true });

            Assert.True(Updated());
            Assert.Equal("1", TestData.GetRegistry("LastManualUpdateResult"));
            // LastManualUpdate must parse as an invariant-culture time within the last minute of
            // UTC now.
            Assert.InRange(DateTime.Parse(TestData.GetRegistry("LastManualUpdate"), CultureInfo.InvariantCulture), DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow);
        }

        /// <summary>
        /// Success today gives no update, while failure today gives one. Two days after a success,
        /// the update is expected when first boot (written to csup.txt) was 100 days ago. It is not
        /// expected when first boot was 400 days ago.
        /// </summary>
        [Theory]
        [InlineData("1", 0, null, false)]
        [InlineData("0", 0, null, true)]
        [InlineData("1", 2, 400, false)]
        [InlineData("1", 2, 100, true)]
        public void StartUpdatesOnceADayOrAWeekAfterAYearOrAfterAFailure(string lastResult, int lastUpdateDaysAgo, int? firstBootDaysAgo, bool updates)
        {
            TestData.SetRegistry("LastManualUpdateResult", lastResult);
            TestData.SetRegistry("LastManualUpdate", Time(lastUpdateDaysAgo));
            if (firstBootDaysAgo.HasValue)
            {
                TestData.Write(TestData.Root + "/case/csup.txt", DateTime.Now.AddDays(-firstBootDaysAgo.Value).ToString(CultureInfo.InvariantCulture));
            }

            CrossModuleCommunication<PluginLoadXME>.Publish(new PluginLoadXME { InitializedEvent = true });

            Assert.Equal(updates, Updated());
            // A run records "1"; otherwise the earlier result is left unchanged.
            Assert.Equal(updates ? "1" : lastResult, TestData.GetRegistry("LastManualUpdateResult"));
        }

        /// <summary>
        /// Each case breaks one condition: the host is not GUI, DeployManualContents is "0", or
        /// EventTarget is "Other".
        /// </summary>
        [Theory]
        [InlineData(false, true, null)]
        [InlineData(true, false, null)]
        [InlineData(true, true, "Other")]
        public void StartDoesNothingOutsideTheGuiHostWithoutPreinstallOrForAnotherTarget(bool gui, bool preinstalled, string eventTarget)
        {
            AppCore.HostProcess = gui ? VCHostProcess.GUI : VCHostProcess.Unknown;
            TestData.SetRegistry("DeployManualContents", preinstalled ? "1" : "0");

            CrossModuleCommunication<PluginLoadXME>.Publish(new PluginLoadXME { InitializedEvent = true, EventTarget = eventTarget });

            Assert.False(Updated());
            // LastManualUpdate must stay unset, so nothing was recorded.
            Assert.Null(TestData.GetRegistry("LastManualUpdate"));
        }
    }
}
