/*
 * Builds wireless-state XML from string pieces and, while an instance lives, publishes one
 * document through a temporary file named by the CASL_WIRELESS_STATE environment variable. Gps and
 * Wwan each give one Device element, Wrap nests them under
 * WirelessGlobalChanged/Output/Data/Devices, and the constructor joins GPS then WWAN. The variable
 * is process-wide, so only one instance should be live at a time.
 */
using System;
using System.IO;

namespace calviVik.Support.Tests
{
    /// <summary>
    /// Writes a CASL wireless-state document to a temporary file and points the CASL stand-in at
    /// it, as CASL_WIRELESS_STATE does for a run.
    /// </summary>
    sealed class CaslDocument : IDisposable
    {
        /// <summary>
        /// GetTempFileName already creates an empty file, so the path exists before the constructor
        /// fills it.
        /// </summary>
        public readonly string Path = System.IO.Path.GetTempFileName();

        /// <summary>
        /// Passing "" for sGpsDevice gives a document with no GPS device.
        /// </summary>
        public CaslDocument(string sGpsDevice, string sWwanDevice = "")
        {
            File.WriteAllText(Path, Wrap(sGpsDevice + sWwanDevice));
            Environment.SetEnvironmentVariable("CASL_WIRELESS_STATE", Path);
        }

        public static string Wrap(string sDevices)
        {
            return "<WirelessGlobalChanged xmlns=\"schemas-hp-com.casl\"><Output><Data><Devices>" +
                sDevices + "</Devices></Data></Output></WirelessGlobalChanged>";
        }

        /// <summary>
        /// Passing "" for sRequested drops LastRequestedState entirely. With the escaped
        /// ampersands, sPid "PID_251D" parses to USB\VID_1234&amp;PID_251D&amp;MI_03.
        /// </summary>
        public static string Gps(string sPid, string sState = "on", string sPowerSource = "2",
            string sRequested = "<LastRequestedState><WMI>on</WMI><F10>off</F10><HardwareButton>on</HardwareButton></LastRequestedState>")
        {
            return "<Device><TechnologyType>GPS</TechnologyType><CurrentState>" + sState + "</CurrentState>" +
                "<PowerSource>" + sPowerSource + "</PowerSource>" + sRequested +
                "<DeviceManager><Device><State>enabled</State><PortName>/dev/ttyGPS0</PortName>" +
                "<PNPID>USB\\VID_1234&amp;" + sPid + "&amp;MI_03</PNPID><FriendlyName>GPS Port</FriendlyName></Device></DeviceManager></Device>";
        }

        public static string Wwan(string sState = "on", string sPowerSource = "2")
        {
            return "<Device><TechnologyType>WWAN</TechnologyType><CurrentState>" + sState + "</CurrentState>" +
                "<PowerSource>" + sPowerSource + "</PowerSource><WWANFeatures><SIMCardAccess>true</SIMCardAccess></WWANFeatures></Device>";
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("CASL_WIRELESS_STATE", null);
            File.Delete(Path);
        }
    }
}
