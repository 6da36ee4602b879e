/*
 * Drives the dongle step and LanreLixDongleDetectionManager against dongle files written by
 * Program.AttachDongles, hosting the licence and maintenance services only where a test needs
 * them. DetectionEvents records the manager's events in order, so each test asserts which events
 * come, in what order, and where none comes within a timeout. The manager is a singleton and the
 * firmware flags are static fields of LanreLixGlobals, so tests that set a flag set it back
 * afterwards.
 */
using System;
using NASCommonResources;
using TalveTor.ViewModels;
using Xunit;

namespace TalveTor.Tests
{
    /// <summary>The dongle step and the firmware decisions of the dongle detection.</summary>
    [Collection("Program")]
    public class DongleTests
    {
        /// <summary>
        /// Every test shares this instance, so its Dongles and proof flag are whatever the latest
        /// detection left.
        /// </summary>
        private readonly LanreLixDongleDetectionManager _manager = LanreLixDongleDetectionManager.Instance;

        [Fact]
        public void WorldwideMaintenanceBlocksTheDongleStep()
        {
            Program.AttachDongles("6.0");
            using (var events = new DetectionEvents())
            using (Program.Services("Maintenance until 18:00"))
            {
                var dongleStep = new LanreLixDongleViewModel();

                Assert.True(dongleStep.IsMaintenanceStatus);
                Assert.Equal(LanreLixResourceManager.GetResourceString(LanreLixResourceManager.SiEStringResource.IDS_WorlwideMaintenance), dongleStep.DongleText);
                Assert.False(_manager.IsProofDongleSuccessful);
                // A null from Next means no event came within one second: under maintenance the
                // step raises no detection event.
                Assert.Null(events.Next(1000));
            }
        }

        [Fact]
        public void AnAttachedDongleIsProvenOutsideMaintenance()
        {
            Program.AttachDongles("6.0");
            using (var events = new DetectionEvents())
            using (Program.Services())
            {
                var dongleStep = new LanreLixDongleViewModel();

                Assert.False(dongleStep.IsMaintenanceStatus);
                Assert.Equal("DongleCheckSucc", events.Next());
                Assert.True(_manager.IsProofDongleSuccessful);
                Assert.Single(_manager.Dongles);
            }
        }

        [Fact]
        public void WithoutADongleTheCheckFails()
        {
            Program.AttachDongles();
            using (var events = new DetectionEvents())
            {
                // the maintenance service is not reachable here: that is no maintenance
                var dongleStep = new LanreLixDongleViewModel();

                Assert.False(dongleStep.IsMaintenanceStatus);
                Assert.Equal("DongleCheckFail", events.Next());
                Assert.False(_manager.IsProofDongleSuccessful);
                Assert.Equal(LanreLixResourceManager.GetResourceString(LanreLixResourceManager.SiEStringResource.IDS_PlugInLanreLixDevice), _manager.DongleMessage);
            }
        }

        /// <summary>
        /// The tests treat a 5.0 dongle as older than the MinFirmwareVersion that Program loads. A
        /// single outdated dongle gives doFirmwareUpdate when the update starts by itself and
        /// doAskFirmwareUpdate otherwise. A 6.0 dongle beside it gives doFirmwareWarning instead.
        /// </summary>
        [Theory]
        [InlineData(true, new[] { "5.0" }, "doFirmwareUpdate")]
        [InlineData(false, new[] { "5.0" }, "doAskFirmwareUpdate")]
        [InlineData(true, new[] { "6.0", "5.0" }, "doFirmwareWarning")]
        public void AnOutdatedDongleIsNotProvenAndAsksForItsUpdate(bool autoStart, string[] firmwares, string expected)
        {
            Program.AttachDongles(firmwares);
            LanreLixGlobals.doAutoStartFirmwareUpdate = autoStart;
            using (var events = new DetectionEvents())
            {
                _manager.StartDongleDetection(false);

                Assert.Equal(expected, events.Next());
                // DongleCheckSucc still follows the firmware event, yet the dongle is not counted
                // as proven.
                Assert.Equal("DongleCheckSucc", events.Next());
                Assert.False(_manager.IsProofDongleSuccessful);
            }
            LanreLixGlobals.doAutoStartFirmwareUpdate = false;
        }

        [Fact]
        public void AnOutdatedDongleIsLeftAloneWhileAnUpdateIsProcessing()
        {
            Program.AttachDongles("5.0");
            // While an update is processing, the same 5.0 dongle raises no firmware event and
            // counts as proven.
            LanreLixGlobals.isFirmwareUpdateProcessing = true;
            using (var events = new DetectionEvents())
            {
                _manager.StartDongleDetection(false);

                Assert.Equal("DongleCheckSucc", events.Next());
                Assert.True(_manager.IsProofDongleSuccessful);
            }
            LanreLixGlobals.isFirmwareUpdateProcessing = false;
        }

        [Fact]
        public void ANewDetectionDropsTheResultOfTheRunningOne()
        {
            Program.AttachDongles("6.0");
            using (var events = new DetectionEvents())
            {
                // The run started with true is still going when the second detection sees two
                // dongles. Only one success event comes, and the 1.5 second wait shows the first
                // run's result is dropped.
                _manager.StartDongleDetection(true);
                Program.AttachDongles("6.0", "6.0");
                _manager.StartDongleDetection(false);

                Assert.Equal("DongleCheckSucc", events.Next());
                Assert.Equal(2, _manager.Dongles.Count);
                Assert.Null(events.Next(1500));
            }
        }
    }
}
