/*
 * Checks how GPSDevice fills gpsInfoClass from wireless-state XML, either read through
 * GetGPSInfoWrapper from the file named by CASL_WIRELESS_STATE or passed straight to
 * ReadDataFromXMLFile. Success is expected as 0. A document without a GPS device is expected to
 * give ErrorCannotGetCASLGPSInfo from the wrapper and 1 from ReadDataFromXMLFile. The assembly
 * attribute turns off parallel runs for the whole test assembly, because CaslDocument changes a
 * process-wide environment variable.
 */
using System;
using System.IO;
using System.Xml;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace calviVik.Support.Tests
{
    public class GPSInfoTests
    {
        /// <summary>
        /// Parses a string so tests can hand documents to ReadDataFromXMLFile and compare them by
        /// OuterXml.
        /// </summary>
        static XmlDocument Load(string sXml)
        {
            XmlDocument xdoc = new XmlDocument();
            xdoc.LoadXml(sXml);
            return xdoc;
        }

        [Fact]
        public void GetGPSInfoWrapperFillsGpsInfoFromCasl()
        {
            using (CaslDocument casl = new CaslDocument(CaslDocument.Gps("PID_251D", "off"), CaslDocument.Wwan("off")))
            {
                GPSDevice device = new GPSDevice();

                // Reading the GetGPSInfoWrapper property is what makes the device load the file,
                // so it must come before the GpsInfo checks.
                Assert.Equal(0, device.GetGPSInfoWrapper);

                gpsInfoClass info = device.GpsInfo;
                Assert.True(info.IsGPSPresent);
                Assert.Equal("off", info.GPSPowerState);
                Assert.Equal(2, info.GPSPowerSource);
                Assert.Equal("/dev/ttyGPS0", info.GPSPortName);
                Assert.Equal("USB\\VID_1234&PID_251D&MI_03", info.GPSPnPID);
                Assert.Equal("GPS Port", info.GPSFriendlyName);
                Assert.Equal("enabled", info.GPSDeviceManagerState);
                Assert.Equal("off", info.GPSF10State);
                Assert.Equal("on", info.GPSWMIState);
                Assert.Equal("on", info.GPSHardwareButtonState);
                // Both devices use power source 2 here, and the SIM and WWAN values are expected
                // to come from the WWAN element.
                Assert.Equal("true", info.GPSSIMExposeState);
                Assert.Equal("off", info.GPSWWANPowerState);
                Assert.Equal(2, info.WWANPowerSource);
                Assert.Equal(GPSType.Gobi2000, info.GPSModuleType);
                // Compared through OuterXml because XmlDocument has no value equality; both sides
                // are parsed the same way.
                Assert.Equal(Load(File.ReadAllText(casl.Path)).OuterXml, device.GpsDataFromCASL.OuterXml);
            }
        }

        [Fact]
        public void WwanOnAnotherPowerSourceLeavesSimAndWwanStateOut()
        {
            GPSDevice device = new GPSDevice();

            // The GPS device is on power source 2 and the WWAN device on 3.
            Assert.Equal(0, device.ReadDataFromXMLFile(Load(CaslDocument.Wrap(CaslDocument.Gps("PID_521D", "on", "2") + CaslDocument.Wwan("on", "3")))));

            Assert.Equal(3, device.GpsInfo.WWANPowerSource);
            Assert.Equal("false", device.GpsInfo.GPSSIMExposeState);
            // With the WWAN device on another power source, the SIM and WWAN state are expected to
            // keep these defaults, while WWANPowerSource is still read.
            Assert.Equal("unkown", device.GpsInfo.GPSWWANPowerState);
            Assert.Equal(GPSType.Wranger, device.GpsInfo.GPSModuleType);
        }

        [Fact]
        public void MissingOrBadValuesGiveDefaults()
        {
            GPSDevice device = new GPSDevice();

            // The power source "300", the missing LastRequestedState, the absent WWAN device and
            // the unmatched PID each test a different default.
            Assert.Equal(0, device.ReadDataFromXMLFile(Load(CaslDocument.Wrap(CaslDocument.Gps("PID_0000", "on", "300", "")))));

            Assert.Equal(0, device.GpsInfo.GPSPowerSource);
            Assert.Null(device.GpsInfo.GPSF10State);
            // With no WWAN device in the document, WWANPowerSource is expected to stay 0xFF.
            Assert.Equal(0xFF, device.GpsInfo.WWANPowerSource);
            Assert.Equal(GPSType.Unknown, device.GpsInfo.GPSModuleType);
        }

        [Fact]
        public void DocumentWithoutGpsGivesCaslErrorAndLogsIt()
        {
            string sLog = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "HP GPS and Location", "calviVikLib.log");
            // The current length is recorded so that only entries written during this test are
            // searched.
            long lLogLength = File.Exists(sLog) ? new FileInfo(sLog).Length : 0;

            using (new CaslDocument("", CaslDocument.Wwan()))
            {
                GPSDevice device = new GPSDevice();

                Assert.Equal(GPSDevice.ErrorCannotGetCASLGPSInfo, device.GetGPSInfoWrapper);
                Assert.Null(device.GpsDataFromCASL);
                Assert.Equal(1, device.ReadDataFromXMLFile(Load(CaslDocument.Wrap(CaslDocument.Wwan()))));
            }

            // FileMode.Open throws if the failed read wrote no log. FileShare.ReadWrite lets the
            // file open while a writer may still hold it.
            using (FileStream log = new FileStream(sLog, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                log.Seek(lLogLength, SeekOrigin.Begin);
                Assert.Contains("[Error] failed to get GPS info from CASL", new StreamReader(log).ReadToEnd());
            }
        }

        [Fact]
        public void TurnOnGPSDevicePowerSwitchesTheGpsPowerSourceOn()
        {
            using (CaslDocument casl = new CaslDocument(CaslDocument.Gps("PID_251D", "off", "4"), CaslDocument.Wwan("off", "4")))
            {
                GPSDevice device = new GPSDevice();
                // Only the getter's side effect matters; ToString just discards the value.
                device.GetGPSInfoWrapper.ToString();

                Assert.Equal(0, device.TurnOnGPSDevicePower());

                // Reading again must show both GPS and WWAN on, so the power change has to reach
                // the document that CASL_WIRELESS_STATE names.
                device.GetGPSInfoWrapper.ToString();
                Assert.Equal("on", device.GpsInfo.GPSPowerState);
                Assert.Equal("on", device.GpsInfo.GPSWWANPowerState);
            }
        }
    }
}
