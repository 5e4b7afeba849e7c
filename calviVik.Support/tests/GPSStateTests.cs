/*
 * Tests streaming state module by module through SetGPSState and GPSState, plus
 * GetGPSInfoWrapper's read of that state, the Ericsson mode switch, the Gobi2000 defaults file and
 * the example program run without native .so libraries. Each device comes from Device(), which
 * loads a document holding one GPS device and then removes it. Success is expected as 0 from both
 * calls. The state read back lands in GpsInfo.GPSStreamingState as 1 (enable) or 0 (disable).
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace calviVik.Support.Tests
{
    /// <summary>
    /// Streaming state through each module's vendor API: the native device stand-in for the
    /// connection-management wrappers, the MBM stand-in for EMPGPSApi.
    /// </summary>
    public class GPSStateTests
    {
        /// <summary>
        /// The CaslDocument is disposed before the device is returned, so everything the tests use
        /// later must have been read by the GetGPSInfoWrapper call.
        /// </summary>
        static GPSDevice Device(string sPid, string sPowerState = "on")
        {
            using (new CaslDocument(CaslDocument.Gps(sPid, sPowerState)))
            {
                GPSDevice device = new GPSDevice();
                device.GetGPSInfoWrapper.ToString();
                return device;
            }
        }

        /// <summary>
        /// Tahoe, Acadia, Amstel, Pathfinder and GobiLTE read the state back after setting it; the
        /// others don't.
        /// </summary>
        [Theory]
        [InlineData("PID_4E1D", GPSType.Tahoe)]
        [InlineData("PID_911D", GPSType.Acadia)]
        [InlineData("PID_9D1D", GPSType.Amstel)]
        [InlineData("PID_581D", GPSType.Pathfinder)]
        [InlineData("PID_411D", GPSType.GobiLTE)]
        [InlineData("PID_251D", GPSType.Gobi2000)]
        [InlineData("PID_371D", GPSType.Gobi3000)]
        [InlineData("PID_521D", GPSType.Wranger)]
        [InlineData("PID_931D", GPSType.Flex)]
        public void VendorApiModulesSwitchState(string sPid, GPSType gpsType)
        {
            GPSDevice device = Device(sPid);

            Assert.Equal(gpsType, device.GpsInfo.GPSModuleType);
            // The order 1, 0, 1 checks both directions and a switch back on after off.
            foreach (uint uiState in new uint[] { 1, 0, 1 })
            {
                Assert.Equal(0u, device.SetGPSState(uiState));
                // The setter's own result is not enough: GPSState reads the state again and must
                // agree with the value just set.
                Assert.Equal(0u, device.GPSState);
                Assert.Equal(uiState, device.GpsInfo.GPSStreamingState);
            }
        }

        [Fact]
        public void GetGPSInfoWrapperReadsStreamingStateWhenPowerIsOn()
        {
            // The first device is dropped at once. The fresh device below is still expected to
            // report 1, so the state must come from the module, not from a GPSDevice object.
            Assert.Equal(0u, Device("PID_4E1D").SetGPSState(1));

            GPSDevice device = Device("PID_4E1D");

            Assert.Equal(1u, device.GpsInfo.GPSStreamingState);
        }

        [Fact]
        public void EricssonSwitchesModeThroughModeChangedEvent()
        {
            GPSDevice device = Device("PID_3A1D");
            Assert.Equal(GPSType.Ericsson, device.GpsInfo.GPSModuleType);

            // SetEricssonGPSState asks for stand-alone mode on 0, which turns auto-sensing on, and
            // GetEricssonGPSState reads that as enabled; any other value asks for the network mode.
            Assert.Equal(0u, device.SetGPSState(0));
            Assert.Equal(0u, device.GPSState);
            Assert.Equal((uint)gpsStreamingStatus.enable, device.GpsInfo.GPSStreamingState);

            Assert.Equal(0u, device.SetGPSState(1));
            Assert.Equal(0u, device.GPSState);
            Assert.Equal((uint)gpsStreamingStatus.disable, device.GpsInfo.GPSStreamingState);
        }

        [Fact]
        public void UnknownModuleIsNotSupported()
        {
            // An unmatched PID, with power off, is expected to give ErrorModuleNotSupported from
            // both the read and the set.
            GPSDevice device = Device("PID_0000", "off");

            Assert.Equal((uint)GPSDevice.ErrorModuleNotSupported, device.GPSState);
            Assert.Equal((uint)GPSDevice.ErrorModuleNotSupported, device.SetGPSState(1));
        }

        [Fact]
        public void Gobi2000DefaultsFileSwitchesStreamingOffOnce()
        {
            // A new folder per run, named by a 32-hex-digit Guid, keeps a defaults file from an
            // earlier run out of the way.
            string sProfile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string sDefaultsFile = Path.Combine(sProfile, "Hewlett-Packard", "HP GPS and Location", "hpSetGPSDefaultFile.ini");
            // The code under test is expected to look for the defaults file under the folder this
            // variable names.
            Environment.SetEnvironmentVariable("allusersprofile", sProfile);
            try
            {
                GPSDevice device = Device("PID_251D");

                foreach (uint uiState in new uint[] { 1, 0 })
                {
                    Assert.Equal(0u, device.SetGPSState(uiState));
                    Directory.CreateDirectory(Path.GetDirectoryName(sDefaultsFile));
                    // The empty file is created after the set, so it can only act on the GPSState
                    // read that follows.
                    File.WriteAllText(sDefaultsFile, "");

                    Assert.Equal(0u, device.GPSState);

                    // The read is expected to delete the file. The next read then finds none and
                    // the state stays disabled, so the switch-off happens once whatever state was
                    // set first.
                    Assert.False(File.Exists(sDefaultsFile));
                    Assert.Equal(0u, device.GPSState);
                    Assert.Equal((uint)gpsStreamingStatus.disable, device.GpsInfo.GPSStreamingState);
                }
            }
            finally
            {
                // Done in finally so a failed assert leaves no profile variable or folder for
                // later tests.
                Environment.SetEnvironmentVariable("allusersprofile", null);
                if (Directory.Exists(sProfile))
                {
                    Directory.Delete(sProfile, true);
                }
            }
        }

        /// <summary>
        /// Runs the example in a copy of its folder without the native libraries; each wrapper
        /// gives its missing-library code at once, and GetGPSInfoWrapper folds it as GetGPSInfo says.
        /// </summary>
        [Theory]
        [InlineData("PID_4E1D", GPSDevice.ErrorMissingTahoeDll, GPSDevice.ErrorCannotGetStreamingStatus)]
        [InlineData("PID_911D", GPSDevice.ErrorMissingAcadiaDll, GPSDevice.ErrorCannotGetStreamingStatus)]
        [InlineData("PID_9D1D", GPSDevice.ErrorMissingAmstelDll, GPSDevice.ErrorCannotGetStreamingStatus)]
        [InlineData("PID_251D", GPSDevice.ErrorMissingQCDll, GPSDevice.ErrorMissingQCDll)]
        [InlineData("PID_371D", GPSDevice.ErrorMissingGobiConnectionMgmtDll, GPSDevice.ErrorMissingGobiConnectionMgmtDll)]
        [InlineData("PID_421D", GPSDevice.ErrorMissingQCDll, GPSDevice.ErrorMissingQCDll)]
        [InlineData("PID_581D", GPSDevice.ErrorMissingPathFinderDll, GPSDevice.ErrorCannotGetStreamingStatus)]
        [InlineData("PID_521D", GPSDevice.ErrorMissingHuaweiDll, GPSDevice.ErrorCannotGetStreamingStatus)]
        [InlineData("PID_931D", GPSDevice.ErrorMissingHuaweiDll, GPSDevice.ErrorCannotGetStreamingStatus)]
        public void MissingVendorLibraryGivesItsCodeWithoutRetries(string sPid, int iStateCode, int iInfoCode)
        {
            string sDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(sDir);
            try
            {
                // Every file of the test's base folder is copied except .so files, so the example
                // runs with the managed assemblies but none of the native libraries.
                foreach (string sFile in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
                {
                    if (!sFile.EndsWith(".so"))
                    {
                        File.Copy(sFile, Path.Combine(sDir, Path.GetFileName(sFile)));
                    }
                }
                // The child process inherits CASL_WIRELESS_STATE, so the example reads this
                // document.
                using (new CaslDocument(CaslDocument.Gps(sPid)))
                {
                    ProcessStartInfo startInfo = new ProcessStartInfo("mono", "calviVik.Support.Example.exe");
                    startInfo.WorkingDirectory = sDir;
                    startInfo.UseShellExecute = false;
                    startInfo.RedirectStandardOutput = true;
                    using (Process example = Process.Start(startInfo))
                    {
                        // A child still running after 5 s is killed before the assert, so it
                        // cannot outlive the test.
                        bool bExited = example.WaitForExit(5000);
                        if (!bExited)
                        {
                            example.Kill();
                        }
                        Assert.True(bExited);
                        string sOutput = example.StandardOutput.ReadToEnd();
                        // The trailing "\n" and "," stop a code from matching only the start of a
                        // longer one; for PID_4E1D this needs "GetGPSInfoWrapper = " followed by
                        // ErrorCannotGetStreamingStatus and then the line end.
                        Assert.Contains("GetGPSInfoWrapper = " + iInfoCode + "\n", sOutput);
                        Assert.Contains("GPSState = " + iStateCode + ",", sOutput);
                    }
                }
            }
            finally
            {
                // Runs even when an assert fails, so no copied folder is left behind.
                Directory.Delete(sDir, true);
            }
        }
    }
}
