// Stand-in for the CASL service client. The machine's wireless state is the XML document in the
// file that the environment variable CASL_WIRELESS_STATE names (WirelessState.xml beside this file
// is a sample with one GPS and one WWAN device): Command.Get of the wireless event reads it, and
// Command.Set of Wireless.SetDeviceState switches the devices on one power source and writes it back.
using System;
using System.IO;
using System.Xml;

namespace hpCasl
{
    public enum enReturnCode
    {
        RETCODE_SUCCESS = 0,
        RETCODE_NO_SUCH_EVENT,
        RETCODE_DATA_NOT_SERIALIZABLE,
        RETCODE_UNSPECIFIED_ERROR,
        RETCODE_PERMISSION_DENIED
    }

    public static class Command
    {
        const string WirelessEventName = "Wireless.GlobalChanged.2.0";
        const string SetDeviceStateName = "Wireless.SetDeviceState";

        public static enReturnCode Get(string sName, ref object oData)
        {
            if (sName != WirelessEventName)
            {
                return enReturnCode.RETCODE_NO_SUCH_EVENT;
            }
            XmlDocument xdocState = null;
            enReturnCode eRetCode = WirelessState.Load(ref xdocState);
            if (eRetCode == enReturnCode.RETCODE_SUCCESS)
            {
                oData = xdocState;
            }
            return eRetCode;
        }

        /// <summary>
        /// Sets CurrentState to the input's RequestedState on every device whose PowerSource is the
        /// input's PowerSource.
        /// </summary>
        public static enReturnCode Set(string sName, XmlDocument xdocInput)
        {
            if (sName != SetDeviceStateName)
            {
                return enReturnCode.RETCODE_NO_SUCH_EVENT;
            }
            XmlNode powerSource = xdocInput.GetElementsByTagName("PowerSource")[0];
            XmlNode requestedState = xdocInput.GetElementsByTagName("RequestedState")[0];
            if (powerSource == null || requestedState == null)
            {
                return enReturnCode.RETCODE_DATA_NOT_SERIALIZABLE;
            }

            XmlDocument xdocState = null;
            enReturnCode eRetCode = WirelessState.Load(ref xdocState);
            if (eRetCode == enReturnCode.RETCODE_SUCCESS)
            {
                string sNamespace = xdocState.DocumentElement.NamespaceURI;
                foreach (XmlElement device in xdocState.GetElementsByTagName("Device", sNamespace))
                {
                    XmlElement devicePowerSource = device["PowerSource", sNamespace];
                    XmlElement currentState = device["CurrentState", sNamespace];
                    if (devicePowerSource != null && currentState != null &&
                        devicePowerSource.InnerText.Trim() == powerSource.InnerText.Trim())
                    {
                        currentState.InnerText = requestedState.InnerText.Trim();
                    }
                }
                eRetCode = WirelessState.Save(xdocState);
            }
            return eRetCode;
        }
    }

    public static class Wireless
    {
        public static class GPS
        {
            /// <summary>
            /// True when the wireless state lists a device of TechnologyType GPS.
            /// </summary>
            public static bool Present
            {
                get
                {
                    XmlDocument xdocState = null;
                    if (WirelessState.Load(ref xdocState) != enReturnCode.RETCODE_SUCCESS)
                    {
                        return false;
                    }
                    foreach (XmlNode technology in xdocState.GetElementsByTagName("TechnologyType", xdocState.DocumentElement.NamespaceURI))
                    {
                        if (technology.InnerText.Trim() == "GPS")
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }
        }
    }

    internal static class WirelessState
    {
        private static string FilePath
        {
            get { return Environment.GetEnvironmentVariable("CASL_WIRELESS_STATE"); }
        }

        public static enReturnCode Load(ref XmlDocument xdocState)
        {
            if (String.IsNullOrEmpty(FilePath))
            {
                return enReturnCode.RETCODE_UNSPECIFIED_ERROR;
            }
            try
            {
                XmlDocument xdoc = new XmlDocument();
                xdoc.Load(FilePath);
                xdocState = xdoc;
                return enReturnCode.RETCODE_SUCCESS;
            }
            catch (UnauthorizedAccessException)
            {
                return enReturnCode.RETCODE_PERMISSION_DENIED;
            }
            catch (Exception e) when (e is IOException || e is XmlException)
            {
                return enReturnCode.RETCODE_UNSPECIFIED_ERROR;
            }
        }

        public static enReturnCode Save(XmlDocument xdocState)
        {
            try
            {
                xdocState.Save(FilePath);
                return enReturnCode.RETCODE_SUCCESS;
            }
            catch (UnauthorizedAccessException)
            {
                return enReturnCode.RETCODE_PERMISSION_DENIED;
            }
            catch (IOException)
            {
                return enReturnCode.RETCODE_UNSPECIFIED_ERROR;
            }
        }
    }
}
