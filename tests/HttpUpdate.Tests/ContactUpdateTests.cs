/*
 * Runs the contact update of the exported IHttpUpdate end to end over files laid out by TestData.
 * The four calls go in a fixed order: GetAvailableInformation, ExecuteUpdate, ExtractFile, then
 * CopyFile, and each later call works on what the earlier ones left on disk. The tests check what
 * lands under the contact folder and that the work folder and Patch.zip are gone afterwards.
 */
using System;
using System.IO;
using PELVOVANCareToolkit.APIs;
using PELVOVANCareToolkit.App;
using Xunit;

namespace HttpUpdate.Tests
{
    public class ContactUpdateTests
    {
        /// <summary>
        /// The assertions look for Contact, ContactAssets, UnzippedFilesForContact and Patch.zip
        /// beneath this folder.
        /// </summary>
        private static readonly string Contact = TestData.Data + "/Sony Corporation/PELVOVAN Care";

        private readonly IHttpUpdate update = AppCore.ApplicationService.GetInstanceOf<IHttpUpdate>();

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts from TestData.Reset.
        /// </summary>
        public ContactUpdateTests()
        {
            TestData.Reset();
        }

        /// <summary>
        /// The model pattern becomes a kind 14 rule of the apply condition, and the judge condition
        /// is left empty; the remaining arguments pair a file path with its content.
        /// </summary>
        private static void LayContactUpdate(string model)
        {
            TestData.LayUpdate(Contact, "<ApplyCondition><Group><Rule kind='14' param1='" + model + "'/></Group></ApplyCondition><ApplyJudgeCondition/>",
                "Contact/US/version.txt", "ct261214",
                "Contact/US/support.xml", "<Contacts><Contact><Name>Support</Name><Phone>0100</Phone><Hours>9-18</Hours></Contact></Contacts>",
                "Contact/US/offices.xml", "<Contacts><Office/></Contacts>",
                "Contact/US/logo.svg", "<svg/>");
        }

        [Fact]
        public void TheFourCallsCopyTheValidContactFilesAndCleanUp()
        {
            LayContactUpdate("PVC15*");

            Assert.True(update.GetAvailableInformation(PatchCategory.CONTACT));
            update.ExecuteUpdate();
            Assert.True(update.ExtractFile());
            update.CopyFile();

            // version.txt and support.xml are expected under langregion/US. offices.xml, whose
            // only child is Office rather than Contact, must be left out, and logo.svg goes to
            // ContactAssets/Temp.
            Assert.Equal("ct261214", File.ReadAllText(Contact + "/Contact/langregion/US/version.txt"));
            Assert.True(File.Exists(Contact + "/Contact/langregion/US/support.xml"));
            Assert.False(File.Exists(Contact + "/Contact/langregion/US/offices.xml"));
            Assert.True(File.Exists(Contact + "/ContactAssets/Temp/logo.svg"));
            Assert.False(Directory.Exists(Contact + "/UnzippedFilesForContact"));
            Assert.False(File.Exists(Contact + "/Patch.zip"));
        }

        [Fact]
        public void ExtractFileOnBatteryDeletesTheDownloads()
        {
            LayContactUpdate("PVC15*");
            Assert.True(update.GetAvailableInformation(PatchCategory.CONTACT));
            update.ExecuteUpdate();
            // Battery power is set only after ExecuteUpdate, so the download still happens. The
            // Utilities stub reads PELVOVAN_BATTERY=1 as DC power.
            Environment.SetEnvironmentVariable("PELVOVAN_BATTERY", "1");

            // ExtractFile must refuse on battery and still remove Patch.zip and the unzip folder.
            Assert.False(update.ExtractFile());

            Assert.False(File.Exists(Contact + "/Patch.zip"));
            Assert.False(Directory.Exists(Contact + "/UnzippedFilesForContact"));
        }

        [Fact]
        public void GetAvailableInformationFindsNothingWhenTheApplyConditionFails()
        {
            LayContactUpdate("XY*");

            // "XY*" does not match the test model, so no update qualifies.
            Assert.False(update.GetAvailableInformation(PatchCategory.CONTACT));
        }
    }
}
