/*
 * Finds an embedded GPS through the CASL interface and reads or changes its data streaming state
 * through an API class chosen for the module type. GetGPSInfo, reached through GetGPSInfoWrapper,
 * resets the cached gpsInfoClass, asks CASL for an XML device report, parses it in
 * ReadDataFromXMLFile and works out the module type from the PnP ID. GetStreamingState (also
 * behind GPSState) and SetGPSState then dispatch on that cached module type to per-module
 * routines; the read routines retry a bounded number of times with sleeps between attempts. The
 * routines report numeric codes, with 0 as success. Each read and set also writes into the shared
 * m_gpsInfo, so a device query must come first or every state call sees module type Unknown.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;
using HP.Mobile.Shared;
using Ericsson.MBM;

namespace calviVik.Support
{
	/// <summary>
	/// Contains methods that can be used to discover the presence of an embedded
	/// GPS within the computer and its state.If a GPS is present, the class also
	/// supports modifications to its power state via CASL or via the PM API
	/// (if available). 
	/// </summary>
	public class GPSDevice
	{
		#region Private Members

		/// <summary>
		/// path to gps default file, 
		/// This file name is defined in CASH server, we should not change the file name.
		/// </summary>
		const string gpsDataFileName = @"\HP GPS and Location\hpSetGPSDefaultFile.ini";
		/// <summary>
		/// Cached description of the GPS device; GetGPSInfo resets and refills it, and every state
		/// read or successful set writes its streaming state. It is created only when the CASL
		/// interface exists.
		/// </summary>
		private gpsInfoClass m_gpsInfo;	
		/// <summary>
		/// CASL interface used for the XML device report and for powering the GPS on; GetGPSInfo
		/// checks it for null, but TurnOnGPSDevicePower uses it directly.
		/// </summary>
		private GPSCASLIntf m_caslIntf;
		/// <summary>
		/// Last XML report that CASL returned successfully. InitGPSInfo does not clear it, so after
		/// a failed CASL call it still holds the earlier document, or null if no call has ever
		/// succeeded.
		/// </summary>
		private System.Xml.XmlDocument m_xdocGpsData;

		#endregion

        /// <summary>
        /// Error definition for missing QCBWIP1.dll
        /// </summary>
        public const int ErrorMissingQCDll = 1999;
        /// <summary>
        /// Error definition for missing QCBWIP6.dll
        /// </summary>
        public const int ErrorMissingGobiConnectionMgmtDll = 1998;
        /// <summary>
        /// Error definition for missing ErGPSSP1.dll
        /// </summary>
        public const int ErrorMissingEricssonDll = 1997;
        /// <summary>
        /// Error definition for missing HWQ4.dll
        /// </summary>
        public const int ErrorMissingHuaweiDll = 1996;
		/// <summary>
		/// Error definition for missing HWF2.dll
		/// </summary>
		public const int ErrorMissingPathFinderDll = 1995;
		/// <summary>
		/// Error definition for missing QCBWIP5.dll
		/// </summary>
		public const int ErrorMissingTahoeDll = 1994;
        /// <summary>
        /// Error definition for missing QCBWIP4.dll
        /// </summary>
        public const int ErrorMissingAcadiaDll = 1993;
        /// <summary>
        /// Error definition for missing QCBWIP3.dll
        /// </summary>
        public const int ErrorMissingAmstelDll = 1992;
        /// <summary>
        /// Error definition when module isn't supported
        /// </summary>
        public const int ErrorModuleNotSupported = 2999;
        /// <summary>
        /// Error definition for can not get streaming status 
        /// </summary>
        public const int ErrorCannotGetStreamingStatus = 3999;
        /// <summary>
        /// Error definition for Error_Can_Not_Get_GPS_Info
        /// </summary>
        public const int ErrorCannotGetGPSInfo = 4999;
		/// <summary>
		/// Error definition for Error_Can_Not_Get_GPS_Info
		/// </summary>
		public const int ErrorCannotGetCASLGPSInfo = 4950;

		/// <summary>
		/// Error definition for change gps mode failed and return WWAN code
		/// </summary>
		public const int ErrorUnknownCannotChangeGPSMode = 5999;
        /// <summary>
        /// Error definition for Error_Module_Stopped_Responding
        /// </summary>
        public const int ErrorDoNotRetry = 9999;
        /// <summary>
        /// Error definition for Unknown module error
        /// </summary>
        public const int ErrorUnknownModuleError = 1003;


		#region Public Methods
		 /// <summary>
        /// Constructor
        /// </summary>
        public GPSDevice()
        {
            // Creates the CASL interface and, only when that reference is non-null, the info
            // object with its placeholder values. No device query happens here, so callers must
            // read GetGPSInfoWrapper before state calls can reach a module-specific routine.
            Global.log.TraceIn();

            // Create an interface object so we can invoke CASL 
            // methods to determine system state
            m_caslIntf = new GPSCASLIntf();
            if (m_caslIntf == null)
            {
                Global.log.Error("Failed to create an instance of GPSCASLIntf");
            }
            else
            {
                m_gpsInfo = new gpsInfoClass();
                InitGPSInfo();
            }

            Global.log.TraceOut();
        }

		/// <summary>
		/// Resets every cached field: strings to the text "unkown" (spelled as in the code, so any
		/// comparison with it must match that spelling), streaming state to unknown, module type to
		/// Unknown and both power sources to 0xFF. GetGPSInfo runs this first so that values from
		/// an earlier device read never survive into a new one.
		/// </summary>
		private void InitGPSInfo()
		{
			Global.log.TraceIn();

			m_gpsInfo.IsGPSPresent			= false;
			m_gpsInfo.GPSPowerState				= "unkown";
			m_gpsInfo.GPSFriendlyName			= "unkown";
			m_gpsInfo.GPSPortName				= "unkown";
			m_gpsInfo.GPSPnPID				= "unkown";
			m_gpsInfo.GPSDeviceManagerState	= "unkown";
			m_gpsInfo.GPSF10State				= "unkown";
			m_gpsInfo.GPSHardwareButtonState	= "unkown";
			m_gpsInfo.GPSWMIState				= "unkown";
			m_gpsInfo.GPSSIMExposeState		= "unkown";
			m_gpsInfo.GPSStreamingState		= (uint)gpsStreamingStatus.unknown;
			m_gpsInfo.GPSModuleType			= GPSType.Unknown;
			m_gpsInfo.GPSWWANPowerState		= "unkown";
			// 0xFF marks a power source not taken from the report. WWANPowerSource keeps this
			// value when the report lists no WWAN device, because ReadDataFromXMLFile assigns it
			// only inside the WWAN branch.
			m_gpsInfo.GPSPowerSource			= 0xFF;
			m_gpsInfo.WWANPowerSource			= 0xFF;

			Global.log.TraceOut();
		}

		/// <summary>
		/// Returns the cached info as last filled by GetGPSInfo, a state read or SetGPSState. It is
		/// null if the constructor did not get a CASL interface.
		/// </summary>
		public gpsInfoClass GpsInfo 
		{
			get
			{
				return m_gpsInfo;
			}
		}

		/// <summary>
		/// XML report from the last successful CASL query, stored by GetGPSInfoFromCASL before
		/// parsing. It is available even when parsing that report then failed.
		/// </summary>
		public System.Xml.XmlDocument GpsDataFromCASL
		{
			get
			{
				return m_xdocGpsData;
			}
		}

        /// <summary>
        /// GPS info wrapper property
        /// The properties/ methods are created due to some automation problems with .Net DLLs
        /// </summary>
        public long GetGPSInfoWrapper
        {
            // Each read of this property runs a full device query through GetGPSInfo, including
            // streaming state reads that can retry and sleep for many seconds.
            get 
            {
                return GetGPSInfo();
            }   
        }

		/// <summary>
		/// Result codes: 0 on success; 4950 when the CASL step fails for any reason, since its own
		/// code is replaced; 4999 when the device is marked absent or the CASL interface is null.
		/// With power "on", the streaming read's code passes through only for 0, 1003, 2999, 1999
		/// and 1998, and any other code becomes 3999. Example: a Tahoe module whose API reports
		/// 1994 yields 3999 here.
		/// </summary>
		private long GetGPSInfo()
		{
			Global.log.TraceIn();
			// This starting value is what gets returned when m_caslIntf is null, since that branch
			// only logs.
			long lRet = ErrorCannotGetGPSInfo;

			// Reset before querying so that a failed query leaves placeholders in the cache rather
			// than the previous device's values.
			InitGPSInfo();

            if (m_caslIntf != null)
            {
                // GetGPSInfoFromCASL returns 0 only when CASL succeeded, the report held a GPS
                // device, and both the friendly name and the port name were found.
                lRet = GetGPSInfoFromCASL();

                if (0 == lRet)
                {
					Global.log.Verbose("GetGPSInfoFromCASL return lRet = " + lRet.ToString());

                    if (m_gpsInfo.IsGPSPresent == true)
                    {
                        // The power state is compared with the exact lowercase texts "on" and
                        // "off". Any other text, including the placeholder, leaves lRet at 0
                        // without a streaming read.
                        if (m_gpsInfo.GPSPowerState == "on")
                        {
                            // For a Gobi2000 module, a successful read here can also disable
                            // streaming and delete the default data file through
                            // SetDefaultStreamingstate.
                            lRet = GetStreamingState();

                            if (lRet != 0 &&
                                lRet != ErrorUnknownModuleError &&
                                lRet != ErrorModuleNotSupported &&
                                lRet != ErrorMissingQCDll &&
                                lRet != ErrorMissingGobiConnectionMgmtDll)
                            {
                                lRet = ErrorCannotGetStreamingStatus;
                            }
                        }
                        //Gobi3 GPS state will read when GPS power state is off.
                        else if (m_gpsInfo.GPSPowerState == "off")
                        {
                            // Only a Gobi3000 module is read while powered off. Its code is
                            // returned unmapped, unlike in the "on" branch, so for example 1998 or
                            // any other code reaches the caller unchanged.
                            if (m_gpsInfo.GPSModuleType == GPSType.Gobi3000)
                            {
                                Global.log.Verbose("GPS/WWAN Power State is off.  Attempt to get GPS status anyway for Gobi 3.");
                                lRet = GetStreamingState();
                                Global.log.Verbose("_GetGPSState return lRet = " + lRet.ToString());
                            }
                            else
                            {
                                Global.log.Verbose("GPS Power State is off.");
                                // For other modules a powered-off GPS is a success, and the
                                // streaming state keeps the unknown value set by InitGPSInfo.
                                lRet = 0;
                            }
                        }
                    }
                    else
                    {
                        Global.log.Verbose("Device is either not present or driver is not" 
                            + " loaded or device information cannot be obtained by CASL");
						lRet = ErrorCannotGetGPSInfo;
                    }	
                }
                else
                {
					// Any nonzero result from the CASL step, including a raw CASL return code,
					// collapses to 4950 here.
					lRet = ErrorCannotGetCASLGPSInfo;
                    Global.log.Verbose("GetGPSInfoFromCASL: GPS is not present or driver is not loaded.");
                }
            }
            else
            {
                Global.log.Error("m_caslIntf is null");
            }

			Global.log.TraceOut("lRet = {0}", lRet);
			return lRet;
		}

		/// <summary>
		/// Starts by assuming the device is present and clears that flag only in specific failures.
		/// It returns the CASL return code cast to long when the CASL call fails, 1 when
		/// ReadDataFromXMLFile finds no GPS device, 4950 when the friendly name or port name is
		/// missing, and 0 otherwise.
		/// </summary>
		private long GetGPSInfoFromCASL()
		{
			long lRet = 0;
			Global.log.TraceIn();

			// Default is "present" so a value can be set to NOT present 
			// if we run across one that is not valid.
			hpCasl.enReturnCode eRetCode = hpCasl.enReturnCode.RETCODE_SUCCESS;
			m_gpsInfo.IsGPSPresent = true;

			XmlDocument xdocGpsInfo = new XmlDocument();

			if (xdocGpsInfo != null)
			{
				// Call CASL to get GPS info
				eRetCode = m_caslIntf.GetGPSInfo(ref xdocGpsInfo);

				// On a CASL failure this cast enum value becomes the return value, although
				// GetGPSInfo replaces any nonzero result with 4950.
				lRet = (long)eRetCode;
				if (eRetCode == hpCasl.enReturnCode.RETCODE_SUCCESS)
				{
					// Stored before parsing, so GpsDataFromCASL exposes the report even when the
					// parse below fails.
					m_xdocGpsData = xdocGpsInfo;

					lRet = ReadDataFromXMLFile(xdocGpsInfo);
					if (lRet != 0)
					{
						Global.log.Error("failed to read data from XML file");
						// A report without a GPS device entry marks the device absent, which
						// GetGPSInfo then reports as 4950.
						m_gpsInfo.IsGPSPresent = false;

					}
					else
					{
						// Both names are required. When one is missing, the device is marked
						// absent only if its power state is "on"; a powered-off device stays
						// present, but the result is still 4950.
						if (String.IsNullOrEmpty(m_gpsInfo.GPSFriendlyName) ||
							String.IsNullOrEmpty(m_gpsInfo.GPSPortName))
                        {
                            Global.log.Error("Cannot get GPS friendly name and port name from CASL call.");

                            if (m_gpsInfo.GPSPowerState == "on")
                            {
                                m_gpsInfo.IsGPSPresent = false;
                            }
							lRet = ErrorCannotGetCASLGPSInfo;
							Global.log.Verbose("Dump content of XML file for debugging");
							Global.log.Verbose(xdocGpsInfo.InnerXml);
						}
					}
				}
				else
				{
					Global.log.Error("failed to get GPS info from CASL, lRet = " + lRet.ToString());
					// Only a permission denial marks the device absent. Other CASL failures leave
					// IsGPSPresent true in GpsInfo even though GetGPSInfo returns 4950.
					if (eRetCode == hpCasl.enReturnCode.RETCODE_PERMISSION_DENIED)
					{
						m_gpsInfo.IsGPSPresent = false;
					}
				}
			}
			
			Global.log.TraceOut();

			return lRet;
		}

		/// <summary>
		/// Passes the GPS power source taken from the last report. Without an earlier
		/// GetGPSInfoWrapper read, the 0xFF placeholder set by InitGPSInfo is passed instead. The
		/// CASL result is returned as a long.
		/// </summary>
		public long TurnOnGPSDevicePower()
		{
			return m_caslIntf.TurnOnGPSPower(m_gpsInfo.GPSPowerSource);

		}

		/// <summary>
		/// Returns the result code of a state read, not the state itself; the state is written to
		/// GpsInfo.GPSStreamingState. Before any device query the module type is Unknown, so this
		/// returns 2999.
		/// </summary>
		public uint GPSState
		{
			get
			{
				return GetStreamingState();
			}

		}

        /// <summary>
        /// Acts only for Gobi2000. When the default data file exists, it disables streaming unless
        /// the cached state is already disable, then deletes the file. If disabling fails, the file
        /// stays, so the next successful read tries again, and the method returns false. A failed
        /// delete is only logged and still returns true. With no file, nothing changes and it
        /// returns true.
        /// </summary>
        private bool SetDefaultStreamingstate()
        {
            Global.log.TraceIn();

            bool bRet = true;

			if (m_gpsInfo.GPSModuleType == GPSType.Gobi2000)
			{

				string gpsDataPath = GetGPSDataPath;
				// If the default streaming state file exist, delete it
				if (System.IO.File.Exists(gpsDataPath))
				{
					// The cached state was just filled by GetGobiGPSState, so this decides whether
					// a disable call to the device is needed before the file goes.
					if (m_gpsInfo.GPSStreamingState != (uint)gpsStreamingStatus.disable)
					{
						// Goes through SetGPSState, so when the setter returns 0 the cached
						// streaming state also becomes disable.
						uint uiRet = SetGPSState((uint)gpsStreamingStatus.disable);
						if (uiRet == 0)
						{
							Global.log.Verbose("Disable GPS Data Streaming passed.  Delete GPSDataFile.");
							try
							{
								System.IO.File.Delete(gpsDataPath);
							}
							catch (Exception e)
							{
								Global.log.Error("Cannot delete file" + e.Message);
							}
						}
						else
						{
							Global.log.Verbose("Disable GPS Data Streaming failed");
							bRet = false;
						}
					}
					else
					{
						Global.log.Verbose("GPS Data Streaming has been disabled.  Delete GPSDataFile.");
						try
						{
							System.IO.File.Delete(gpsDataPath);
						}
						catch (Exception e)
						{
							Global.log.Error("Cannot delete file" + e.Message);
						}
					}
				}
			}
			else
            {
                Global.log.Verbose("WWAN device is not Gobi2000.  It is "
                    +m_gpsInfo.GPSModuleType.ToString());
            }

            Global.log.TraceOut("SetDefaultStreamingstate returns " + bRet.ToString());
            return bRet;
        }

        public static string GetGPSDataPath
        {
            get
            {
                Global.log.TraceIn();
                // An empty path makes File.Exists return false, so SetDefaultStreamingstate then
                // does nothing.
                string gpsDataPath = string.Empty;

                // ExpandEnvironmentVariables leaves an undefined variable's text as it is, so the
                // path then starts with the literal %allusersprofile% token rather than throwing.
                try
                {
                    // The path is the all-users profile folder, then Velvito-Packard, then the
                    // fixed file name. It is empty only if building it throws a SecurityException.
                    gpsDataPath = Environment.ExpandEnvironmentVariables("%allusersprofile%")
                        + @"\Hewlett-Packard" + gpsDataFileName;
                }
                catch (System.Security.SecurityException ex)
                {
                    Global.log.Error("Could not get path to common application data"
                                     + ex.Message);
                }

                Global.log.TraceOut("gpsDataPath = " + gpsDataPath);
                return gpsDataPath;
            }
        }    

		/// <summary>
		/// Dispatches on the module type cached from the last report. Each branch writes
		/// GPSStreamingState as a side effect: the reported state on success, 0 after a failed
		/// retried read, and disable for a failed GPSType.Ericsson read. Unknown or unlisted types
		/// return 2999 and leave the state untouched.
		/// </summary>
		private uint GetStreamingState()
		{
            Global.log.TraceIn();
            uint uiRet = 0;

            if (m_gpsInfo.GPSModuleType == GPSType.Amstel)
            {
                Global.log.Verbose("Get Amstel module state");
                uiRet = this.GetGobiAmstelGPSState();
            }
            else if (m_gpsInfo.GPSModuleType == GPSType.Acadia)
            {
                Global.log.Verbose("Get Acadia module state");
                uiRet = this.GetGobiAcadiaGPSState();
            }
            else if (m_gpsInfo.GPSModuleType == GPSType.Gobi2000)
            {
                Global.log.Verbose("Get Gobi2 state");
                uiRet = this.GetGobiGPSState();
                // Runs only after a successful Gobi2000 read. Its bool result is ignored, so a
                // read can also change device state and delete the default file without the caller
                // learning whether that worked.
                if (uiRet == 0)
                {
                    // Set the last state that was known prior to reboot/hibernation.
                    SetDefaultStreamingstate();
                }
            }
            else if (m_gpsInfo.GPSModuleType == GPSType.Ericsson)
            {
                Global.log.Verbose("Get Ericsson state");
                uiRet = this.GetEricssonGPSState();
            }
			else if (m_gpsInfo.GPSModuleType == GPSType.Gobi3000)
			{
				Global.log.Verbose("Get Gobi3 state");
				uiRet = this.GetGobi3GPSState();
			}
			else if (m_gpsInfo.GPSModuleType == GPSType.GobiLTE)
			{
				Global.log.Verbose("Get Gobi LTE state");
				uiRet = this.GetGobiLTEGPSState();
			}
			else if (m_gpsInfo.GPSModuleType == GPSType.Wranger)
			{
				Global.log.Verbose("Get Huawei Wrangler MU736 state");
				uiRet = this.GetWranglerGPSState();
			}
            else if (m_gpsInfo.GPSModuleType == GPSType.Flex)
            {
                Global.log.Verbose("Get Huawei Wrangler ME736 state");
                uiRet = this.GetFlexGPSState();
			}
			else if (m_gpsInfo.GPSModuleType == GPSType.Pathfinder)
			{
				Global.log.Verbose("Get PathFinder/ME906E module state");
				uiRet = this.GetGobiPathFinderGPSState();
			}
			else if (m_gpsInfo.GPSModuleType == GPSType.Tahoe)
			{
				Global.log.Verbose("Get Tahoe/EM7355 module state");
				uiRet = this.GetGobiTahoeGPSState();
			}
            else
            {
                Global.log.Error("Unknown module type, cannot get state");
                uiRet = ErrorModuleNotSupported;
            }

            Global.log.TraceOut("uiRet = " + uiRet.ToString());
            return uiRet;
		}

        /// <summary>
        /// Makes up to 10 GetState calls. Every nonzero code except 2999, 9999 and 1994 sleeps 3
        /// seconds and tries again. Trace: ten failures in a row move retryCount from 1 to 11, the
        /// loop ends after about 30 seconds of sleeping, and the last code is returned. On success
        /// the reported state is stored in the cache.
        /// </summary>
        private uint GetGobiTahoeGPSState()
        {
            Global.log.TraceIn();
            uint uiRet = 0;

            TahoeGobiApi tahoeApi = new TahoeGobiApi();
            if (tahoeApi != null)
            {
                int retryCount = 1;
                // Make retry to resolve intermittent result code like Huawei MBB team requested.
                bool retry = true;
                uint ulReturnstate = 0;
                do
                {
                    Global.log.Verbose("GetState, attempt # {0} ", retryCount);
                    uiRet = tahoeApi.GetState(ref ulReturnstate);
                    if (uiRet != 0)
                    {
                        Global.log.Verbose("GetState returns uiRet = {0}", uiRet);
                        switch (uiRet)
                        {
                            case ErrorModuleNotSupported:
                            case ErrorDoNotRetry:
                            case ErrorMissingTahoeDll:
                                retry = false;
                                break;
                            default:
                                retryCount = retryCount + 1;
                                System.Threading.Thread.Sleep(3000); // delay 3 seconds
                                break;
                        }
                    }
                    else
                    {
                        retry = false;
                    }
                }
                while (retryCount <= 10 && retry != false);

                if (uiRet != 0)
                {
                    // A failed read stores 0 as the streaming state, so callers reading GpsInfo
                    // must check the returned code to tell a failure from a reported 0.
                    m_gpsInfo.GPSStreamingState = 0;
                    Global.log.Error("cannot get GPS state,[uiRet = {0}]", uiRet);
                }
                else
                {
                    m_gpsInfo.GPSStreamingState = ulReturnstate;
                }
            }

            Global.log.TraceOut("[uiRet = {0}]", uiRet);
            return uiRet;
        }

        /// <summary>
        /// Same bounded retry as the Tahoe read: up to 10 calls with 3 seconds between failures.
        /// The stop codes are 2999, 9999 and 1993, which is this module's missing-library code.
        /// </summary>
        private uint GetGobiAcadiaGPSState()
        {
            Global.log.TraceIn();
            uint uiRet = 0;

            AcadiaGobiApi acadiaApi = new AcadiaGobiApi();
            if (acadiaApi != null)
            {
                int retryCount = 1;
                // Make retry to resolve intermittent result code like Huawei MBB team requested.
                bool retry = true;
                uint ulReturnstate = 0;
                do
                {
                    Global.log.Verbose("GetState, attempt # {0} ", retryCount);
                    uiRet = acadiaApi.GetState(ref ulReturnstate);
                    if (uiRet != 0)
                    {
                        Global.log.Verbose("GetState returns uiRet = {0}", uiRet);
                        switch (uiRet)
                        {
                            case ErrorModuleNotSupported:
                            case ErrorDoNotRetry:
                            case ErrorMissingAcadiaDll:
                                retry = false;
                                break;
                            default:
                                retryCount = retryCount + 1;
                                System.Threading.Thread.Sleep(3000); // delay 3 seconds
                                break;
                        }
                    }
                    else
                    {
                        retry = false;
                    }
                }
                while (retryCount <= 10 && retry != false);

                if (uiRet != 0)
                {
                    m_gpsInfo.GPSStreamingState = 0;
                    Global.log.Error("cannot get GPS state,[uiRet = {0}]", uiRet);
                }
                else
                {
                    m_gpsInfo.GPSStreamingState = ulReturnstate;
                }
            }

            Global.log.TraceOut("[uiRet = {0}]", uiRet);
            return uiRet;
        }


        /// <summary>
        /// Up to 10 calls with 3 second sleeps. Unlike the Tahoe, Acadia and Amstel reads, only
        /// 2999 and 1995 stop retrying, so 9999 is retried here.
        /// </summary>
        private uint GetGobiPathFinderGPSState()
        {
            Global.log.TraceIn();
            uint uiRet = 0;
            QCGobiHPFConnectionMgmtApi HPFgobiAPI = new QCGobiHPFConnectionMgmtApi();
            if (HPFgobiAPI != null)
            {
                int retryCount = 1;
                // Make retry to resolve intermittent result code like Huawei MBB team requested.
                bool retry = true;
                uint ulReturnstate = 0;
                do
                {
                    Global.log.Verbose("GetState, attempt # {0} ", retryCount);
                    uiRet = HPFgobiAPI.GetState(ref ulReturnstate);
                    if (uiRet != 0)
                    {
                        Global.log.Verbose("GetState returns uiRet = {0}", uiRet);
                        if (uiRet == ErrorModuleNotSupported ||
                            uiRet == ErrorMissingPathFinderDll)
                        {
                            retry = false;
                        }
                        else
                        {
                            retryCount = retryCount + 1;
                            System.Threading.Thread.Sleep(3000);// delay 3 seconds
                        }
                    }
                    else
                    {
                        retry = false;
                    }
                }
                while (retryCount <= 10 && retry != false);

                if (uiRet != 0)
                {
                    m_gpsInfo.GPSStreamingState = 0;
                    Global.log.Error("cannot get GPS state,[uiRet = {0}]", uiRet);
                }
                else
                {
                    m_gpsInfo.GPSStreamingState = ulReturnstate;
                }
            }

            Global.log.TraceOut("[uiRet = {0}]", uiRet);
            return uiRet;
        }

        /// <summary>
        /// Same bounded retry as the Tahoe read: up to 10 calls with 3 second sleeps. Retrying
        /// stops early on 2999, 9999 and 1992.
        /// </summary>
        private uint GetGobiAmstelGPSState()
        {
            Global.log.TraceIn();
            uint uiRet = 0;

            AmstelGobiApi gobiAmstelApi = new AmstelGobiApi();
            if (gobiAmstelApi != null)
            {
                int retryCount = 1;
                // Make retry to resolve intermittent result code like Huawei MBB team requested.
                bool retry = true;
                uint ulReturnstate = 0;
                do
                {
                    Global.log.Verbose("GetState, attempt # {0} ", retryCount);
                    uiRet = gobiAmstelApi.GetState(ref ulReturnstate);
                    if (uiRet != 0)
                    {
                        Global.log.Verbose("GetState returns uiRet = {0}", uiRet);
                        switch (uiRet)
                        {
                            case ErrorModuleNotSupported:
                            case ErrorDoNotRetry:
                            case ErrorMissingAmstelDll:
                                retry = false;
                                break;
                            default:
                                retryCount = retryCount + 1;
                                System.Threading.Thread.Sleep(3000); // delay 3 seconds
                                break;
                        }
                    }
                    else
                    {
                        retry = false;
                    }
                }
                while (retryCount <= 10 && retry != false);

                if (uiRet != 0)
                {
                    m_gpsInfo.GPSStreamingState = 0;
                    Global.log.Error("cannot get GPS state,[uiRet = {0}]", uiRet);
                }
                else
                {
                    m_gpsInfo.GPSStreamingState = ulReturnstate;
                }
            }

            Global.log.TraceOut("[uiRet = {0}]", uiRet);
            return uiRet;
        }
    

        /// <summary>
        /// Turns on or off the GPS streaming state. The streaming state can only be changed 
        /// if the aplication is running with administrator privileges.
        /// </summary>
        /// <param name="uiNewState"></param>
        /// <returns>number that indicates success or an error. Error codes are listed at the 
        /// begining of this class.</returns>
        public uint SetGPSState(uint uiNewState)
        {
            // uiRet starts at 1, but every branch below assigns it before use.
            Global.log.TraceIn();
            uint uiRet = 1;

            if (m_gpsInfo.GPSModuleType == GPSType.Amstel)
            {
                Global.log.Verbose("Module type: Foxconn Amstel");
                uiRet = SetAmstelGPSState(uiNewState);
            }
            else if (m_gpsInfo.GPSModuleType == GPSType.Acadia)
            {
                Global.log.Verbose("Module type: Foxconn Acadia");
                uiRet = SetAcadiaGPSState(uiNewState);
            }
            else if (m_gpsInfo.GPSModuleType == GPSType.Gobi2000)
            {
                Global.log.Verbose("GPSType.Gobi2000");
                uiRet = SetGobiGPSState(uiNewState);
            }
            else if (m_gpsInfo.GPSModuleType == GPSType.Ericsson)
            {
                uiRet = SetEricssonGPSState(uiNewState);
           }
			else if (m_gpsInfo.GPSModuleType == GPSType.Gobi3000)
			{
				Global.log.Verbose("GPSType.Gobi3000");
				uiRet = SetGobi3GPSState(uiNewState);
			}
			else if (m_gpsInfo.GPSModuleType == GPSType.GobiLTE)
			{
				Global.log.Verbose("GPSType.GobiLTE");
				uiRet = SetGobiLTEGPSState(uiNewState);
			}
			else if (m_gpsInfo.GPSModuleType == GPSType.Wranger)
			{
				Global.log.Verbose("Module type: Huawei MU736");
				uiRet = SetWranglerGPSState(uiNewState);
			}
            else if (m_gpsInfo.GPSModuleType == GPSType.Flex)
            {
                Global.log.Verbose("Module type: Huawei ME936");
                uiRet = SetFlexGPSState(uiNewState);
			}
			else if (m_gpsInfo.GPSModuleType == GPSType.Pathfinder)
			{
				Global.log.Verbose("Module type: Huawei PathFinder ME906E");
				uiRet = SetPathFinderGPSState(uiNewState);
			}
			else if (m_gpsInfo.GPSModuleType == GPSType.Tahoe)
			{
				Global.log.Verbose("Module type: Tahoe EM7355");
				uiRet = SetTahoeGPSState(uiNewState);
			}
            else
            {
                // Without a recognised module type, which includes the state before any device
                // query, nothing is sent to the device.
                uiRet = ErrorModuleNotSupported;
                Global.log.Error("Unknown module type, cannot change state");
            }

            // The cache is updated only when the module routine returns 0. For modules whose
            // setter verifies by re-reading, that re-read has already written the device's
            // reported state into the cache.
            if (uiRet == 0)
            {
                m_gpsInfo.GPSStreamingState = uiNewState;
            }

            Global.log.TraceOut("uiRet = " + uiRet.ToString());
            return uiRet;
        }

        /// <summary>
        /// Sets the state, then verifies it with GetGobiTahoeGPSState, which may itself retry for
        /// up to about 30 seconds. A nonzero SetState code is returned unchanged. If the re-read
        /// fails, the result stays 0 from SetState even though the failed read stored 0 in the
        /// cache. Otherwise the result is success or failure depending on whether the re-read state
        /// equals the request: for example, requesting 1 when the device then reports 0 gives
        /// failure.
        /// </summary>
        private uint SetTahoeGPSState(uint uiNewState)
        {
            Global.log.TraceIn();
            uint uiRet = 0;

            TahoeGobiApi tahoeApi = new TahoeGobiApi();
            if (tahoeApi != null)
            {
                uiRet = tahoeApi.SetState(uiNewState);
                if (uiRet != 0)
                {
                    Global.log.Error("failed to set GPS state to {0},[uiRet = {1}]", uiNewState, uiRet);
                }
                else
                {
                    uint uiGetRet = GetGobiTahoeGPSState();
                    if (uiGetRet == 0)
                    {
                        Global.log.Verbose("Get GPS state return [uiGetRet = {0}]",uiGetRet);
                        if (m_gpsInfo.GPSStreamingState == uiNewState)
                        {
                            Global.log.Verbose("Set GPS state to {0} passed", uiNewState);
                            uiRet = (uint)gpsStreamingStatus.success;
                        }
                        else
                        {
                            uiRet = (uint)gpsStreamingStatus.failure;
                            Global.log.Verbose("Set GPS state to {0} failed", uiNewState);
                        }
                    }
                }
            }
            Global.log.TraceOut("[uiRet = {0}]", uiRet);

            return uiRet;
        }

        /// <summary>
        /// Same set-then-verify sequence as SetTahoeGPSState, with the verifying read done by
        /// GetGobiAcadiaGPSState.
        /// </summary>
        private uint SetAcadiaGPSState(uint uiNewState)
        {
            Global.log.TraceIn();
            uint uiRet = 0;

            AcadiaGobiApi acadiaApi = new AcadiaGobiApi();
            if (acadiaApi != null)
            {
                uiRet = acadiaApi.SetState(uiNewState);
                if (uiRet != 0)
                {
                    Global.log.Error("failed to set GPS state to {0},[uiRet = {1}]", uiNewState, uiRet);
                }
                else
                {
                    uint uiGetRet = GetGobiAcadiaGPSState();
                    if (uiGetRet == 0)
                    {
                        Global.log.Verbose("Get GPS state return [uiGetRet = {0}]",uiGetRet);
                        if (m_gpsInfo.GPSStreamingState == uiNewState)
                        {
                            Global.log.Verbose("Set GPS state to {0} passed", uiNewState);
                            uiRet = (uint)gpsStreamingStatus.success;
                        }
                        else
                        {
                            uiRet = (uint)gpsStreamingStatus.failure;
                            Global.log.Verbose("Set GPS state to {0} failed", uiNewState);
                        }
                    }
                }
            }
            Global.log.TraceOut("[uiRet = {0}]", uiRet);

            return uiRet;
        }


        /// <summary>
        /// Same set-then-verify sequence as SetTahoeGPSState, verified through
        /// GetGobiPathFinderGPSState, whose retries do not stop on 9999.
        /// </summary>
        private uint SetPathFinderGPSState(uint uiNewState)
        {
            Global.log.TraceIn();
            uint uiRet = 0;

            QCGobiHPFConnectionMgmtApi HPFgobiAPI = new QCGobiHPFConnectionMgmtApi();
            if (HPFgobiAPI != null)
            {
                uiRet = HPFgobiAPI.SetState(uiNewState);
                if (uiRet != 0)
                {
                    Global.log.Error("failed to set GPS state to {0},[uiRet = {1}]", uiNewState, uiRet);
                }
                else
                {
                    uint uiGetRet = GetGobiPathFinderGPSState();
                    if (uiGetRet == 0)
                    {
                        Global.log.Verbose("Get GPS state return [uiGetRet = {0}]", uiGetRet);
                        if (m_gpsInfo.GPSStreamingState == uiNewState)
                        {
                            Global.log.Verbose("Set GPS state to {0} passed", uiNewState);
                            uiRet = (uint)gpsStreamingStatus.success;
                        }
                        else
                        {
                            uiRet = (uint)gpsStreamingStatus.failure;
                            Global.log.Verbose("Set GPS state to {0} failed", uiNewState);
                        }
                    }
                }
            }
            Global.log.TraceOut("[uiRet = {0}]", uiRet);

            return uiRet;
        }

        /// <summary>
        /// Same set-then-verify sequence as SetTahoeGPSState, verified through
        /// GetGobiAmstelGPSState.
        /// </summary>
        private uint SetAmstelGPSState(uint uiNewState)
        {
            Global.log.TraceIn();
            uint uiRet = 0;

            AmstelGobiApi gobiAmstelApi = new AmstelGobiApi();
            if (gobiAmstelApi != null)
            {
                uiRet = gobiAmstelApi.SetState(uiNewState);
                if (uiRet != 0)
                {
                    Global.log.Error("failed to set GPS state to {0},[uiRet = {1}]", uiNewState, uiRet);
                }
                else
                {
                    uint uiGetRet = GetGobiAmstelGPSState();
                    if (uiGetRet == 0)
                    {
                        Global.log.Verbose("Get GPS state return [uiGetRet = {0}]",uiGetRet);
                        if (m_gpsInfo.GPSStreamingState == uiNewState)
                        {
                            Global.log.Verbose("Set GPS state to {0} passed", uiNewState);
                            uiRet = (uint)gpsStreamingStatus.success;
                        }
                        else
                        {
                            uiRet = (uint)gpsStreamingStatus.failure;
                            Global.log.Verbose("Set GPS state to {0} failed", uiNewState);
                        }
                    }
                }
            }
            Global.log.TraceOut("[uiRet = {0}]", uiRet);

            return uiRet;
        }


		/// <summary>
		/// Fills the cached fields from a CASL XML report. Each XPath query picks a child of the
		/// Devices/Device element whose TechnologyType is 'GPS', or 'WWAN' for the WWAN values. It
		/// returns 1 when there is no GPS device entry or XmlEdit cannot be created, and 0
		/// otherwise. It does not touch IsGPSPresent or the streaming state.
		/// </summary>
		public long ReadDataFromXMLFile(System.Xml.XmlDocument xdocWirelessInfo)
		{
			long lRet = 0;

			Global.log.TraceIn();

			XmlEdit xmlEdit = new XmlEdit(xdocWirelessInfo);

			if (xmlEdit != null)
			{
				Global.log.Verbose("Reading GPS info from XML file...");

				string sGPSTechnology = xmlEdit.GetString("//Output/Data/Devices/Device/" +
					"TechnologyType[../TechnologyType='GPS']");

				// A null result means the report has no GPS device entry, and none of the fields
				// below are read.
				if (sGPSTechnology != null)
				{
					m_gpsInfo.GPSPowerState				= xmlEdit.GetString(
						"//Output/Data/Devices/Device/CurrentState[../TechnologyType='GPS']");
					m_gpsInfo.GPSPowerSource				= xmlEdit.GetByte("//Output/Data/Devices/Device" +
						"/PowerSource[../TechnologyType='GPS']");

					string sWWANTechnology = xmlEdit.GetString("//Output/Data/Devices/Device/" +
						"TechnologyType[../TechnologyType='WWAN']");
					byte byWWANPowerSource = 0xFF;
					// With no WWAN device entry, WWANPowerSource, the SIM expose state and the
					// WWAN power state keep their earlier values, which are the placeholders after
					// InitGPSInfo.
					if (sWWANTechnology != null)
					{
						byWWANPowerSource = xmlEdit.GetByte("//Output/Data/Devices/Device" +
							"/PowerSource[../TechnologyType='WWAN']");
						m_gpsInfo.WWANPowerSource = byWWANPowerSource;

						// The WWAN device's SIM access and power state are copied only when GPS
						// and WWAN report the same power source. Different sources set the SIM
						// expose state to "false" and leave the WWAN power state as it was.
						if (m_gpsInfo.WWANPowerSource == m_gpsInfo.GPSPowerSource)
						{
							m_gpsInfo.GPSSIMExposeState = xmlEdit.GetString(
								"//Output/Data/Devices/Device/WWANFeatures/" +
								"SIMCardAccess[../../TechnologyType='WWAN']");
							m_gpsInfo.GPSWWANPowerState = xmlEdit.GetString(
								"//Output/Data/Devices/Device/CurrentState" +
								"[../TechnologyType='WWAN']");
						}
						else
						{
							m_gpsInfo.GPSSIMExposeState = "false";
						}
					}

					m_gpsInfo.GPSWMIState = xmlEdit.GetString("//Output/Data/Devices/Device" +
						"/LastRequestedState/WMI[../../TechnologyType='GPS']");
					m_gpsInfo.GPSF10State = xmlEdit.GetString("//Output/Data/Devices/Device" +
						"/LastRequestedState/F10[../../TechnologyType='GPS']");
					m_gpsInfo.GPSHardwareButtonState = xmlEdit.GetString("//Output/Data/Devices/Device"
						+ "/LastRequestedState/HardwareButton[../../TechnologyType='GPS']");
					m_gpsInfo.GPSDeviceManagerState = xmlEdit.GetString(
						"//Output/Data/Devices/Device/DeviceManager" +
						"/Device/State[../../../TechnologyType='GPS']");
					m_gpsInfo.GPSPortName = xmlEdit.GetString(
						"//Output/Data/Devices/Device/DeviceManager" +
						"/Device/PortName[../../../TechnologyType='GPS']");
					m_gpsInfo.GPSPnPID = xmlEdit.GetString(
						"//Output/Data/Devices/Device/DeviceManager" +
						"/Device/PNPID[../../../TechnologyType='GPS']");
					m_gpsInfo.GPSFriendlyName = xmlEdit.GetString(
						"//Output/Data/Devices/Device/DeviceManager" +
						"/Device/FriendlyName[../../../TechnologyType='GPS']");

					// Every later state read or set dispatches on this module type, so a missing
					// or unmatched PnP ID makes those calls return 2999.
					m_gpsInfo.GPSModuleType = GetGpsType(m_gpsInfo.GPSPnPID);

					Global.log.Verbose("GPS info:");
					Global.log.Verbose("[bIsPresent = {0}]", m_gpsInfo.IsGPSPresent);
					Global.log.Verbose("[sFriendlyName = {0}]", m_gpsInfo.GPSFriendlyName);
					Global.log.Verbose("[sPnPID = {0}]", m_gpsInfo.GPSPnPID);
					Global.log.Verbose("[sPortName = {0}]", m_gpsInfo.GPSPortName);
					Global.log.Verbose("[byPowerSource = {0}]", m_gpsInfo.GPSPowerSource);
					Global.log.Verbose("[gpsType = {0}]", m_gpsInfo.GPSModuleType); 
					Global.log.Verbose("[sCurrentPowerState = {0}]", m_gpsInfo.GPSPowerState);
					Global.log.Verbose("[sDeviceManagerState = {0}]", m_gpsInfo.GPSDeviceManagerState);
					Global.log.Verbose("[sF10State = {0}]", m_gpsInfo.GPSF10State);
					Global.log.Verbose("[sHardwareButtonState = {0}]", m_gpsInfo.GPSHardwareButtonState);
					Global.log.Verbose("[sWMIState = {0}]", m_gpsInfo.GPSWMIState);
					Global.log.Verbose("[sSIMExposeState = {0}]", m_gpsInfo.GPSSIMExposeState);
					// This logs the streaming state as it was before parsing, which is the
					// placeholder after InitGPSInfo, because the report does not supply it.
					Global.log.Verbose("[streamingState = {0}]", m_gpsInfo.GPSStreamingState);
					Global.log.Verbose("End GPS info");
				}
				else
				{
					Global.log.Error("Cannot find GPS sGPSTechnology in output data");
					lRet = 1;
				}
			}
			else
			{
				Global.log.Error("Fail to instantiate XmlEdit ");
				lRet = 1;
			}

			Global.log.TraceOut();
			return lRet;
		}

		/// <summary>
		/// Matches PID tokens in the upper-cased PnP ID, so the match ignores case. The tests run
		/// in order and the first match wins; a null or empty ID, or no match, gives Unknown.
		/// Example: an ID containing "&amp;pid_371d&amp;" upper-cases to contain "PID_371D" and
		/// yields Gobi3000. GobiLTE has two tokens, Ericsson four and Pathfinder three.
		/// </summary>
		private static GPSType GetGpsType(string sPnpId)
		{
			Global.log.TraceIn("sPnpId = " + sPnpId);
			GPSType retGpsType = GPSType.Unknown;

			if (!String.IsNullOrEmpty(sPnpId))
			{
                if (sPnpId.ToUpperInvariant().Contains("PID_9D1D"))
                {
                    retGpsType = GPSType.Amstel;
                }
                else if (sPnpId.ToUpperInvariant().Contains("PID_911D"))
                {
                    retGpsType = GPSType.Acadia;
                }
				else if (sPnpId.ToUpperInvariant().Contains("PID_251D"))
				{
					retGpsType = GPSType.Gobi2000;
				}
				else if (sPnpId.ToUpperInvariant().Contains("PID_371D"))
				{
					retGpsType = GPSType.Gobi3000;
				}
				else if (sPnpId.ToUpperInvariant().Contains("PID_421D") ||
					sPnpId.ToUpperInvariant().Contains("PID_411D"))
				{
					retGpsType = GPSType.GobiLTE;
				}
				else if (sPnpId.ToUpperInvariant().Contains("PID_261D") ||
					sPnpId.ToUpperInvariant().Contains("PID_271D") ||
					sPnpId.ToUpperInvariant().Contains("PID_3A1D") ||
					sPnpId.ToUpperInvariant().Contains("PID_3D1D"))
				{
					retGpsType = GPSType.Ericsson;
				}
				else if (sPnpId.ToUpperInvariant().Contains("PID_521D"))
				{
					retGpsType = GPSType.Wranger;
				}
				else if (sPnpId.ToUpperInvariant().Contains("PID_931D"))
				{
					retGpsType = GPSType.Flex;
				}
				else if (sPnpId.ToUpperInvariant().Contains("PID_581D") ||
					sPnpId.ToUpperInvariant().Contains("PID_641D") ||
					sPnpId.ToUpperInvariant().Contains("PID_631D"))
				{
					retGpsType = GPSType.Pathfinder;
					Global.log.Verbose("Path finder found");
				}
				else if (sPnpId.ToUpperInvariant().Contains("PID_4E1D"))
				{
					retGpsType = GPSType.Tahoe;
				}
			}

			Global.log.TraceOut("{0}", retGpsType.ToString());

			return retGpsType;
		}

		/// <summary>
		/// The counter starts at 0 and the loop tests retryCount &lt; 10, so there are at most 10
		/// calls with 2 seconds of sleep after each other code. Trace: ten failures end with
		/// retryCount at 10 after about 20 seconds. The stop codes are success, 1003, 2999 and
		/// 1999; 9999 is retried here.
		/// </summary>
		private uint GetGobiGPSState()
		{
            Global.log.TraceIn();
            uint uiRet = 0;
			/* For Gobi2000, the USB mass storage driver can take over the HP GPS device.
			 * Especially during the driver upgrade from via dll or PM plugin,
			 * the Gobi USB serial driver may be not be loaded.
			 * It causes GetState hangs.
			*/
			QCGPSAPI _Gobiapi = new QCGPSAPI();
            if (_Gobiapi != null)
            {
				int retryCount = 0;
				bool retry = true;
                uint ulReturnstate = 0;
				do
				{
                    uiRet = _Gobiapi.GetState(ref ulReturnstate);
                    switch (uiRet)
                    {
						case (uint)gpsStreamingStatus.success:
						case ErrorUnknownModuleError:
						case ErrorModuleNotSupported:
						case ErrorMissingQCDll:
						{
							retry = false;
							break;
						}
						default:
						{
							retryCount++;
							Thread.Sleep(2000);
							break;
						}
					}
				}
				while (retryCount < 10 && retry != false);


                if (uiRet != 0)
                {
                    m_gpsInfo.GPSStreamingState = 0;
                    Global.log.Error("cannot get GPS state,[uiRet = {0}]", uiRet);
                }
                else
                {
                    m_gpsInfo.GPSStreamingState = ulReturnstate;
                }
            }

			Global.log.TraceOut("[uiRet = {0}]", uiRet);
			return uiRet;
		}


		/// <summary>
		/// Up to 10 calls with 2 seconds of sleep after each failure. Only 2999 and 1998 stop
		/// retrying early.
		/// </summary>
		private uint GetGobi3GPSState()
		{
			Global.log.TraceIn();
			uint uiRet = 0;

			QCGobiConnectionMgmtApi _Gobiapi = new QCGobiConnectionMgmtApi();
			if (_Gobiapi != null)
			{
				int retryCount = 1;
				bool retry = true;
				uint ulReturnstate = 0;

				do
				{
					Global.log.Verbose("GetState, attempt # {0} ", retryCount);
					uiRet = _Gobiapi.GetState(ref ulReturnstate);
					if (uiRet != 0)
					{
						Global.log.Verbose("GetState returns uiRet = {0}", uiRet);

						if (uiRet == ErrorModuleNotSupported ||
							uiRet == ErrorMissingGobiConnectionMgmtDll)
						{
							retry = false;
						}
						else
						{
							retryCount++;
							Thread.Sleep(2000);
						}

					}
					else
					{
						retry = false;
					}
				}
				while (retryCount <= 10 && retry != false);


				if (uiRet != 0)
				{
					m_gpsInfo.GPSStreamingState = 0;
					Global.log.Error("cannot get GPS state,[uiRet = {0}]", uiRet);
				}
				else
				{
					m_gpsInfo.GPSStreamingState = ulReturnstate;
				}
			}

			Global.log.TraceOut("[uiRet = {0}]", uiRet);
			return uiRet;
		}

		/// <summary>
		/// Up to 10 calls with 3 second sleeps. Retrying stops early on 2999 and on 1999, the same
		/// missing-library code that the Gobi2000 read uses.
		/// </summary>
		private uint GetGobiLTEGPSState()
		{
			Global.log.TraceIn();
			uint uiRet = 0;

			QCGobiLTEConnectionMgmtApi _Gobiapi = new QCGobiLTEConnectionMgmtApi();
			if (_Gobiapi != null)
			{
				int retryCount = 1;
				bool retry = true;
				uint ulReturnstate = 0;

				do
				{
                    Global.log.Verbose("GetState, attempt # {0} ", retryCount);
                    uiRet = _Gobiapi.GetState(ref ulReturnstate);
                    if (uiRet != 0)
                    {
                        Global.log.Verbose("GetState returns uiRet = {0}", uiRet);

						if (uiRet == ErrorModuleNotSupported ||
							uiRet == ErrorMissingQCDll)
						{
							retry = false;
						}
						else
						{
							retryCount = retryCount + 1;
							Thread.Sleep(3000);
						}

                    }
                    else
                    {
                        retry = false;
                    }
                }
				while (retryCount <= 10 && retry != false);
                
				if (uiRet != 0)
				{
					m_gpsInfo.GPSStreamingState = 0;
					Global.log.Error("cannot get GPS state,[uiRet = {0}]", uiRet);
				}
				else
				{
					m_gpsInfo.GPSStreamingState = ulReturnstate;
				}
			}

			Global.log.TraceOut("[uiRet = {0}]", uiRet);
			return uiRet;
		}

        /// <summary>
        /// A single read with no retry. The state is enable only when the mode is with-network or
        /// no-network and auto sensing is on; any other configuration, or a failed call, stores
        /// disable. The int return code is cast to uint, so a negative code such as -1 becomes
        /// 4294967295.
        /// </summary>
        private uint GetEricssonGPSState()
		{
            Global.log.TraceIn();
			uint uiRet = 0;

			int returnCode = 0;

			using (EMPGPSApi _empAPI = new EMPGPSApi())
			{
				if (_empAPI != null)
				{
					// returnCode is filled by reference, and it alone decides whether the returned
					// configuration is used.
					GpsAutoSensingConfig gpsConfig = _empAPI._GetGpsAutoSensingConfig(ref returnCode);

					if (returnCode == 0)
					{
						Global.log.Verbose("_GetGpsAutoSensingConfig passed");

						// if GPS streaming mode is assisted or stand alone and auto sensing is on,
						// then, State is Enabled; otherwise is set to Disabled
						if ((gpsConfig.gpsMode == GPSMode.modeWithNetwork ||
							gpsConfig.gpsMode == GPSMode.modeNoNetwork) && gpsConfig.isAutoSensingEnabled)
						{
							m_gpsInfo.GPSStreamingState = (uint)gpsStreamingStatus.enable;
						}
						else
						{
							m_gpsInfo.GPSStreamingState = (uint)gpsStreamingStatus.disable;
						}
					}
					else
					{
						Global.log.Verbose("_GetGpsAutoSensingConfig failed.  Return code = " + returnCode.ToString());
						m_gpsInfo.GPSStreamingState = (uint)gpsStreamingStatus.disable;
					}
					// Unsubscribe the state from the notifier manager
					_empAPI.StopEventNotification();
				}
			}

            uiRet = (uint)returnCode;

            Global.log.TraceOut();
            return uiRet;
		}

        /// <summary>
        /// One SetState call with no verifying read, unlike the Tahoe or GobiLTE setters. The raw
        /// module code is returned.
        /// </summary>
        private uint SetGobiGPSState(uint uiNewState)
        {
            Global.log.TraceIn();
            uint uiRet = 0;

            QCGPSAPI _Gobiapi = new QCGPSAPI();
            if (_Gobiapi != null)
            {
                uiRet = _Gobiapi.SetState(uiNewState);
                if (uiRet != 0)
                {
                    Global.log.Error("failed to set GPS state,[uiRet = {0}]", uiRet);
                }
            }

            Global.log.TraceOut("[uiRet = {0}]", uiRet);
            return uiRet;
        }

		/// <summary>
		/// One SetState call with no verification. SetGPSState caches the requested state when this
		/// returns 0.
		/// </summary>
		private uint SetGobi3GPSState(uint uiNewState)
		{
			Global.log.TraceIn();
			uint uiRet = 0;

			QCGobiConnectionMgmtApi _Gobiapi = new QCGobiConnectionMgmtApi();
			if (_Gobiapi != null)
			{
				uiRet = _Gobiapi.SetState(uiNewState);
				if (uiRet != 0)
				{
					Global.log.Error("failed to set GPS state,[uiRet = {0}]", uiRet);
				}
			}

			Global.log.TraceOut("[uiRet = {0}]", uiRet);
			return uiRet;
		}

		/// <summary>
		/// Same set-then-verify sequence as SetTahoeGPSState. The verifying GetGobiLTEGPSState can
		/// take up to 10 attempts with 3 second sleeps.
		/// </summary>
		private uint SetGobiLTEGPSState(uint uiNewState)
		{
			Global.log.TraceIn();
			uint uiRet = 0;

			QCGobiLTEConnectionMgmtApi _Gobiapi = new QCGobiLTEConnectionMgmtApi();
			if (_Gobiapi != null)
			{
				uiRet = _Gobiapi.SetState(uiNewState);
				if (uiRet != 0)
				{
					Global.log.Error("failed to set GPS state to {0},[uiRet = {1}]",
						uiNewState, uiRet);
				}
				else
				{
					uint uiGetRet = GetGobiLTEGPSState();
					if (uiGetRet == 0)
					{
						Global.log.Verbose("Get GPS state return [uiGetRet = {0}]",
							uiGetRet);
						if (m_gpsInfo.GPSStreamingState == uiNewState)
						{
							Global.log.Verbose("Set GPS state to {0} passed",uiNewState);
							uiRet = (uint)gpsStreamingStatus.success;
						}
						else
						{
							uiRet = (uint)gpsStreamingStatus.failure;
							Global.log.Verbose("Set GPS state to {0} failed",uiNewState);
						}
					}
				}
			}

			Global.log.TraceOut("[uiRet = {0}]", uiRet);
			return uiRet;
		}

        /// <summary>
        /// Translates the requested state into a GPS mode and maps the result to a uint code:
        /// success on 0, otherwise the int code cast to uint.
        /// </summary>
        private uint SetEricssonGPSState(uint uiNewState)
        {
            Global.log.TraceIn();
            uint uiRet = 0;

			int returnCode = 0;
			GPSMode gpsMode;
			bool gpsModeChanged;

			// Passed as the latency argument of ChangeGPSMode, in seconds as the name states.
			const int MIN_GPS_LATENCY_SEC = 10;

			// Only 0 selects modeNoNetwork; any other value, for example 1 or 2, selects
			// modeWithNetwork.
			if (uiNewState == 0)
			{
				gpsMode = GPSMode.modeNoNetwork;
			}
			else
			{
				gpsMode = GPSMode.modeWithNetwork;
			}

			using (EMPGPSApi _empAPI = new EMPGPSApi())
			{
				if (_empAPI != null)
				{
					returnCode = _empAPI.ChangeGPSMode(gpsMode, MIN_GPS_LATENCY_SEC, out gpsModeChanged);
					// A call that reports 0 but says the mode was not changed is turned into 5999,
					// so SetGPSState does not cache a state the device did not take.
					if (!gpsModeChanged && returnCode == 0)
					{
						returnCode = ErrorUnknownCannotChangeGPSMode;
					}

					_empAPI.StopEventNotification();
				}
				else
				{
					// -1 is cast to uint below, so this case is returned as 4294967295.
					returnCode = -1;
					Global.log.Error("failed to create new instance of EMPGPSApi.");
				}
			}
			
			if (returnCode != 0)
			{
				uiRet = (uint)returnCode;
				Global.log.Error("failed to set GPS state,[uiRet = {0}]", uiRet);
			}
			else
			{
				// Success is reported through the streaming status enum rather than the raw code
				// 0.
				uiRet = (uint)gpsStreamingStatus.success;
			}

            Global.log.TraceOut("[uiRet = {0}]", uiRet);
            return uiRet;
        }

        /// <summary>
        /// Up to 3 calls with 3 seconds of sleep after each failure. Trace: three failures end with
        /// retryCount at 4 after about 9 seconds. Only 2999 and 1996 stop retrying early.
        /// </summary>
        private uint GetWranglerGPSState()
        {
            Global.log.TraceIn();
            uint uiRet = 0;

            HWConnectionMgmtApi HWWranglerapi = new HWConnectionMgmtApi();
            if (HWWranglerapi != null)
            {
                int retryCount = 1;
				// Make retry to resolve intermittent result code like Huawei MBB team requested.
				bool retry = true;
                uint ulReturnstate = 0;
                do
                {
                    Global.log.Verbose("GetState, attempt # {0} ", retryCount);
                    uiRet = HWWranglerapi.GetState(ref ulReturnstate);
                    if (uiRet != 0)
                    {
                        Global.log.Verbose("GetState returns uiRet = {0}", uiRet);
                        // Discontinue retry for the bad return code.
                        if (uiRet == ErrorModuleNotSupported ||
                            uiRet == ErrorMissingHuaweiDll)
                        {
                            retry = false;
                        }
                        else
                        {
                            retryCount = retryCount + 1;
			                System.Threading.Thread.Sleep(3000);// delay 3 seconds
                        }
                    }
                    else
                    {
                        retry = false;
                    }
				}
				while (retryCount <= 3 && retry != false);


                if (uiRet != 0)
                {
					m_gpsInfo.GPSStreamingState = 0;
                    Global.log.Error("cannot get GPS state,[uiRet = {0}]", uiRet);
                }
                else
                {
                    m_gpsInfo.GPSStreamingState = ulReturnstate;
                }
            }

            Global.log.TraceOut("[uiRet = {0}]", uiRet);
            return uiRet;
        }

        /// <summary>
        /// One SetState call with no verifying read; the raw module code is returned.
        /// </summary>
        private uint SetWranglerGPSState(uint uiNewState)
        {
            Global.log.TraceIn();
            uint uiRet = 0;

            HWConnectionMgmtApi HWWranglerapi = new HWConnectionMgmtApi();
            if (HWWranglerapi != null)
            {
                uiRet = HWWranglerapi.SetState(uiNewState);
                if (uiRet != 0)
                {
                    Global.log.Error("failed to set GPS state,[uiRet = {0}]", uiRet);
                }
            }

            Global.log.TraceOut("[uiRet = {0}]", uiRet);
            return uiRet;
        }

        /// <summary>
        /// Same 3-attempt retry as the Wrangler read, using the same 1996 missing-library stop
        /// code.
        /// </summary>
        private uint GetFlexGPSState()
        {
            Global.log.TraceIn();
            uint uiRet = 0;

            HWFlexApi HWFApi = new HWFlexApi();
            if (HWFApi != null)
            {
                int retryCount = 1;
				// Make retry to resolve intermittent result code like Huawei MBB team requested.
				bool retry = true;
                uint ulReturnstate = 0;
                do
                {
                    Global.log.Verbose("GetState, attempt # {0} ", retryCount);
                    uiRet = HWFApi.GetState(ref ulReturnstate);
                    if (uiRet != 0)
                    {
                        Global.log.Verbose("GetState returns uiRet = {0}", uiRet);
                        // Discontinue retry for the bad return code.
                        if (uiRet == ErrorModuleNotSupported ||
                            uiRet == ErrorMissingHuaweiDll)
                        {
                            retry = false;
                        }
                        else
                        {
                            retryCount = retryCount + 1;
			                System.Threading.Thread.Sleep(3000);// delay 3 seconds
                        }
                    }
                    else
                    {
                        retry = false;
                    }
				}
				while (retryCount <= 3 && retry != false);


                if (uiRet != 0)
                {
					m_gpsInfo.GPSStreamingState = 0;
                    Global.log.Error("cannot get GPS state,[uiRet = {0}]", uiRet);
                }
                else
                {
                    m_gpsInfo.GPSStreamingState = ulReturnstate;
                }
            }

			Global.log.TraceOut("[uiRet = {0}]", uiRet);
			return uiRet;
        }

		/// <summary>
		/// One SetState call with no verification. On a 0 result, SetGPSState records the requested
		/// state as the cached streaming state.
		/// </summary>
		private uint SetFlexGPSState(uint uiNewState)
		{
			Global.log.TraceIn();

			uint uiRet = 0;

			HWFlexApi HWFApi = new HWFlexApi();
			if (HWFApi != null)
			{
				uiRet = HWFApi.SetState(uiNewState);
				if (uiRet != 0)
				{
					Global.log.Error("failed to set GPS state,[uiRet = {0}]", uiRet);
				}
			}

            Global.log.TraceOut("[uiRet = {0}]", uiRet);
			return uiRet;
		}
		#endregion
	}
}
