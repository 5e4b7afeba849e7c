/*
 * Holds one snapshot of GPS and WWAN state as a mutable value type, where each property simply
 * reads or writes its own private field with no checks or conversions. Because it is a struct, it
 * is copied on assignment and when passed by value, so setting a property on a copy leaves the
 * original unchanged. A default instance has false, null strings and zero numeric values.
 */
namespace calviVik.Support
{
    public struct gpsInfoClass
    {
        private bool bIsPresent;
        private string sPowerState;
        private byte byPowerSource;
        private string sWMIState;
        private string sF10State;
        private string sHardwareButtonState;
        private string sDeviceManagerState;
        private string sSIMExposeState;
        private string sPortName;
        private string sPnPID;
        private string sFriendlyName;
        private uint uiStreamingState;
        private GPSType gpsType;
        private string sCurrentWWANPowerState;
        private byte byWWANPowerSource;

        public bool IsGPSPresent
        {
            get { return bIsPresent; }
            set { bIsPresent = value; }
        }
        public string GPSPowerState
        {
            get { return sPowerState; }
            set { sPowerState = value; }
        }

        /// <summary>
        /// The power source is a byte, the same type that GPSCASLIntf.TurnOnGPSPower takes as its
        /// power source argument.
        /// </summary>
        public byte GPSPowerSource
        {
            get { return byPowerSource; }
            set { byPowerSource = value; }
        }

        public string GPSWMIState
        {
            get { return sWMIState; }
            set { sWMIState = value; }
        }
        public string GPSF10State
        {
            get { return sF10State; }
            set { sF10State = value; }
        }
        public string GPSHardwareButtonState
        {
            get { return sHardwareButtonState; }
            set { sHardwareButtonState = value; }
        }

        public string GPSDeviceManagerState
        {
            get { return sDeviceManagerState; }
            set { sDeviceManagerState = value; }
        }

        public string GPSSIMExposeState
        {
            get { return sSIMExposeState; }
            set { sSIMExposeState = value; }
        }

        public string GPSPortName
        {
            get { return sPortName; }
            set { sPortName = value; }
        }

        public string GPSPnPID
        {
            get { return sPnPID; }
            set { sPnPID = value; }
        }

        public string GPSFriendlyName
        {
            get { return sFriendlyName; }
            set { sFriendlyName = value; }
        }

        /// <summary>
        /// This property exposes the sCurrentWWANPowerState field under a name without Current.
        /// </summary>
        public string GPSWWANPowerState
        {
            get { return sCurrentWWANPowerState; }
            set { sCurrentWWANPowerState = value; }
        }

        /// <summary>
        /// The value is a uint stored exactly as given, with no range check.
        /// </summary>
        public uint GPSStreamingState
        {
            get { return uiStreamingState; }
            set { uiStreamingState = value; }
        }

        public GPSType GPSModuleType
        {
            get { return gpsType; }
            set { gpsType = value; }
        }

        public byte WWANPowerSource
        {
            get { return byWWANPowerSource; }
            set { byWWANPowerSource = value; }
        }
    };
}
