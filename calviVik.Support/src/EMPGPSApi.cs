/*
 * Controls a broadband modem's GPS through a device interface, reading the auto-sensing
 * configuration and switching GPS mode, and confirms each switch by waiting for the device's
 * mode-changed event. The constructor obtains the device interface, creates an auto-reset event
 * and registers OnGPSModeChangedEvent with the device. That callback stores the latest event args
 * and then signals the event, which ChangeGPSMode waits on after calling EnableGPS. FixInterval,
 * ErrorCode and GpsMode read the stored args. Device operations bracket their work with Open and
 * Close, and once StopEventNotification clears the interface they return without touching the
 * device.
 */
using System;
using System.Threading;
using Ericsson.MBM;

namespace calviVik.Support
{
    class EMPGPSApi : IDisposable
    {
        public const int ERROR_DO_NOT_RETRY = 9999;
        /// <summary>
        /// This field is null when GetDeviceInterface threw or after StopEventNotification, and
        /// every device method checks it before doing anything.
        /// </summary>
        private IDevice myDeviceIntf;

        /// <summary>
        /// Holds the delegate registered with the device for mode-changed events for as long as
        /// this object lives.
        /// </summary>
        protected GPSModeChangedEventhandler eGPSModeChangedEventHandler;
        /// <summary>
        /// Holds the args of the most recent mode-changed event and is null until the first one
        /// arrives. OnGPSModeChangedEvent writes it, and the properties below read it.
        /// </summary>
        protected GPSModeChangedEventArgs _MostRecentModeChangedArgs;
        /// <summary>
        /// It is auto-reset, so each Set releases one WaitOne in ChangeGPSMode and then clears
        /// itself. It stays null if creation failed.
        /// </summary>
        protected AutoResetEvent _EventModeChangedCallback = null;

        // The number of seconds between GPS fixes computed (only used when gpsMode == 1)
        public int FixInterval
        {
            get
            {
                // The getter returns -1 until the first mode-changed event has been stored, and
                // after that the interval reported by the latest event.
                Int32 i = 0;
                if (_MostRecentModeChangedArgs == null)
                {
                    i = -1;
                }
                else
                {
                    i = _MostRecentModeChangedArgs.FixInterval;
                }
                return i;
            }
        }

        public Int32 ErrorCode
        {
            get
            {
                // The value is -1 until an event is stored, and ChangeGPSMode logs it in hex after
                // each event it receives.
                Int32 iReturn = 0;
                if (_MostRecentModeChangedArgs == null)
                {
                    iReturn = -1;
                }
                else
                {
                    iReturn = _MostRecentModeChangedArgs.ErrorCode;
                }
                return iReturn;
            }
        }

        public GPSMode GpsMode
        {
            get
            {
                // With no stored event this returns a default-constructed GPSMode, and
                // ChangeGPSMode compares that result with the requested mode.
                GPSMode mode = new GPSMode();
                if (_MostRecentModeChangedArgs != null)
                {
                    mode = _MostRecentModeChangedArgs.Mode;
                }
                return mode;
            }
        }

        /// <summary>
        /// The finalizer runs only when Dispose was not called, because Dispose suppresses
        /// finalization. It stops notification but does not close the wait event.
        /// </summary>
        ~EMPGPSApi()
        {
            Global.log.TraceIn();
            Global.log.Verbose("Enter destructor");

            StopEventNotification();

            Global.log.TraceOut();
        }

        public void StopEventNotification()
        {
            Global.log.TraceIn();
            
            if (myDeviceIntf != null)
            {
                // Setting the field to null makes a repeated call do nothing and turns later
                // device operations into no-ops.
                myDeviceIntf.StopNotify(EventType.EventGPSModeChanged);
                myDeviceIntf = null;
            }

            Global.log.TraceOut();
        }

        /// <summary>
        /// Each setup step logs its failure and leaves its field null instead of throwing, so
        /// construction succeeds even with no device.
        /// </summary>
        public EMPGPSApi()
        {
            Global.log.TraceIn();

            //2008-01-10: setup for event for mode changed, when Mobile Broadband Modem API is v1.0
            try
            {
                // A COMException and any other exception are handled the same way: the interface
                // stays null, and SetupEvents then only logs a warning.
                myDeviceIntf = Device.GetDeviceInterface();
            }
            catch (System.Runtime.InteropServices.COMException e) 
            { 
                Global.log.Error("IDevice throws exception:" + e.Message);
                myDeviceIntf = null;
            }
            catch (Exception e) 
            {
                Global.log.Error("IDevice throws exception:" + e.Message);
                myDeviceIntf = null; 
            }

            try
            {
                // The event is created unsignalled, so the first wait blocks until a real mode
                // event arrives.
                _EventModeChangedCallback = new AutoResetEvent(false);
            }
            catch(Exception e)
            {
                Global.log.Error("new AutoResetEvent(false) throws exception:" + e.Message);
                _EventModeChangedCallback = null;
            }
            //subscribe to events
            SetupEvents();

            Global.log.TraceOut();
        }

        public void OnGPSModeChangedEvent(object sender, GPSModeChangedEventArgs e)
        {
            Global.log.TraceIn();

            //Set the current args in critical region, thinking that concurrency scenario not likely happening
            Thread.BeginCriticalRegion();
                // The args are stored before the event is Set below, so a waiter woken in
                // ChangeGPSMode reads this event's mode through GpsMode. BeginCriticalRegion only
                // tells the runtime host that a failure here could affect other code, and it does
                // not lock out a concurrent callback.
                _MostRecentModeChangedArgs = e;
                Global.log.Verbose("  FixInterval: " + e.FixInterval.ToString());
                Global.log.Verbose("  Mode: " + e.Mode.ToString());
                Global.log.Verbose("  ErrorCode: " + e.ErrorCode.ToString());
            Thread.EndCriticalRegion();

            //Set the event after setting the volatile member.
            if (_EventModeChangedCallback != null)
            {
                // If the event could not be created, the args are stored but no waiter is
                // released.
                _EventModeChangedCallback.Set();
            }

            Global.log.TraceOut();
        }

        //2008-01-10: Minor changes to usage pattern of MBM - specifically need to open & close interface
        //  around use (getAutoSensingConfig, enableGPS)
        public void SetupEvents()
        {
            Global.log.TraceIn();

            if (myDeviceIntf != null)
            {
                try
                {
                    this.eGPSModeChangedEventHandler = new GPSModeChangedEventhandler(OnGPSModeChangedEvent);
                    if (this.eGPSModeChangedEventHandler != null)
                    {
                        // The RegisterCallback and StartNotify results are only logged in hex. If
                        // either fails, no event arrives and ChangeGPSMode's wait ends by its
                        // 60000 ms timeout.
                        Int32 iEventResult = myDeviceIntf.RegisterCallback(EventType.EventGPSModeChanged, this.eGPSModeChangedEventHandler);
                        Global.log.Verbose("iEventResult == 0x" + iEventResult.ToString("X"));

                        Int32 iStartNotifyResult = myDeviceIntf.StartNotify(EventType.EventGPSModeChanged);
                        Global.log.Verbose("iStartNotifyResult == 0x" + iStartNotifyResult.ToString("X"));
                    }
                }
                catch (System.Runtime.InteropServices.COMException e) 
                {
                    Global.log.Error("SetupEvents for Mode change throws exception:" + e.Message);
                }
                catch (Exception e) 
                {
                    Global.log.Error("SetupEvents for Mode change throws exception:" + e.Message);
                }
            }
            else
            {
                Global.log.Warning("myDeviceIntf is null");
            }
            Global.log.TraceOut();
        }

        /// <summary>
        /// iError is in-out. It holds the code from Open or GetGpsAutoSensingConfig, becomes
        /// ERROR_DO_NOT_RETRY when Open fails or anything throws, and keeps the caller's value when
        /// there is no device interface. The returned config is a new default instance unless
        /// GetGpsAutoSensingConfig ran.
        /// </summary>
        public GpsAutoSensingConfig _GetGpsAutoSensingConfig (ref Int32 iError)
        {
            Global.log.TraceIn();
            GpsAutoSensingConfig gpsAutoSensingConfig = new GpsAutoSensingConfig();

            try
            {
                if (myDeviceIntf != null)
                {
                    //open comm port - assumes that IObject::Open & IObject::Close take most of the CPU time
                    iError = myDeviceIntf.Open();

                    if (iError == 0)
                    {
                        //Now do require operation
                        gpsAutoSensingConfig = myDeviceIntf.GetGpsAutoSensingConfig(ref iError);
                        if (iError != 0)
                        {
                            Global.log.Error("myDeviceIntf.GetGpsAutoSensingConfig failed, iError = " + iError.ToString());
                        }
                        else
                        {
                            Global.log.Verbose("autoSensing.fixInterrval = " + gpsAutoSensingConfig.fixInterrval.ToString());
                            Global.log.Verbose("autoSensing.gpsMode = " + gpsAutoSensingConfig.gpsMode.ToString());
                            Global.log.Verbose("autoSensing.isAutoSensingEnabled = " + gpsAutoSensingConfig.isAutoSensingEnabled.ToString());
                        }

                        //close comm port
                        Global.log.Verbose("close interface");
                        // Close runs whether or not the read succeeded, but only after a
                        // successful Open.
                        myDeviceIntf.Close();
                    }
                    else
                    {
                        Global.log.Error("myDeviceIntf.Open failed, iError = " + iError.ToString());
                        // Open's own code is logged and then replaced, so the caller sees 9999 for
                        // any Open failure.
                        iError = ERROR_DO_NOT_RETRY;
                    }
                }
            }
            catch (Exception e)
            {
                iError = ERROR_DO_NOT_RETRY;
                Global.log.Error("Exception occurred, error = {0}", e.Message);
            }

            Global.log.TraceOut();
            return gpsAutoSensingConfig;
        }

        //2008-01-10: I changed pattern - Open(), DeviceOperation(), Close() to bracket only required API
        public Int32 ChangeGPSMode(GPSMode newMode, Int32 iInterval, out bool bStateSet)
        {
            // The method returns SetGpsAutoSensingConfig's code when a matching mode event
            // confirmed the change, and -1 otherwise. The result is also -1 if Close throws.
            // bStateSet reports whether that confirming event arrived.
            Global.log.TraceIn("mode = {0}, interval = {1}", newMode, iInterval);
            // Starting at -1 makes a null device interface report failure without any device call.
            Int32 iError = -1;

            bStateSet = false;

            try
            {
                if (myDeviceIntf != null)
                {
                    //open comm port - AT command send to device now
                    iError = myDeviceIntf.Open();

                    if (iError == 0)
                    {
                        // The support check runs before EnableGPS, so a no-network request on a
                        // device without standAlone support is refused before any mode change is
                        // sent.
                        GpsSupport gpsSupportInfo = myDeviceIntf.GetGpsSupport(ref iError);
                        if (iError != 0)
                        {
                            Global.log.Error("GetGpsSupport failed, iError = {0}", iError);
                        }
                        else
                        {
                            //only standAlone (mode = 1) can indicate that no network is required
                            if (newMode == GPSMode.modeNoNetwork && !gpsSupportInfo.standAlone)
                            {
                                Global.log.Error("Standalone mode is not supportted.  Cannot change mode to standAlone."); 
                                iError = -1;
                            }
                        }

                        if (iError == 0)
                        {
                            // A mode event left signalled from before must not answer this change.
                            if (_EventModeChangedCallback != null)
                            {
                                _EventModeChangedCallback.Reset();
                            }
                            // iInterval is passed unchanged, and the same value is stored as
                            // fixInterrval once the change is confirmed.
                            iError = myDeviceIntf.EnableGPS(newMode, iInterval);

                            if (iError != 0)
                            {
                                Global.log.Error("EnableGPS failed, iError = {0}", iError);
                            }
                            else
                            {
                                Global.log.Verbose("EnableGPS returns iError = {0}", iError);
                            }
                        }
                    }
                    else
                    {
                        Global.log.Error("Open failed, iError = {0}", iError);
                    }

                    if (iError == 0)
                    {
                        // The loop waits in rounds of up to 60000 ms each. An event with the
                        // requested mode ends it with bStateSet true, an event with another mode
                        // starts another round, and a timeout ends it with bStateSet false. For
                        // example, if modeNoNetwork is requested and the first event reports a
                        // different mode while the second reports modeNoNetwork, the loop runs two
                        // rounds and ends with bStateSet true.
                        bool bContinueWaiting = true;
                        do
                        {
                            if (_EventModeChangedCallback != null)
                            {
                                bool bCallbackResult = _EventModeChangedCallback.WaitOne(60000);
                                if (bCallbackResult)
                                {
                                    // GpsMode returns the args that OnGPSModeChangedEvent stored
                                    // just before it signalled.
                                    GPSMode eNewGPSmode = this.GpsMode;
                                    if (eNewGPSmode == newMode)
                                    {
                                        bStateSet = true;
                                        bContinueWaiting = false;
                                    }
                                    Global.log.Verbose("_EventModeChangedCallback.WaitOne returned. Event was set.");
                                    Global.log.Verbose("GpsMode: " + this.GpsMode.ToString());
                                    Global.log.Verbose("FixInterval: " + this.FixInterval.ToString());
                                    Global.log.Verbose("ErrorCode: 0x" + this.ErrorCode.ToString("X"));
                                }
                                else
                                {
                                    Global.log.Warning("_EventModeChangedCallback.WaitOne returned. Event was NOT set.");
                                    bContinueWaiting = false;
                                    bStateSet = false; // nothing changed  
                                }
                            }
                        } while (bContinueWaiting);
                    }

                    // Only a confirmed change is written to the auto-sensing config. Any earlier
                    // failure, such as Open, GetGpsSupport, EnableGPS or a timeout, goes to the
                    // else branch and becomes -1.
                    if (bStateSet)
                    {
                        GpsAutoSensingConfig autoSensingNewVal = new GpsAutoSensingConfig();

                        try
                        {
                            autoSensingNewVal.gpsMode = newMode;
                            autoSensingNewVal.fixInterrval = iInterval;

                            // modeWithNetwork turns auto-sensing off and modeNoNetwork turns it
                            // on. Any other mode keeps the isAutoSensingEnabled of a newly
                            // constructed GpsAutoSensingConfig.
                            if (newMode == GPSMode.modeWithNetwork)
                            {
                                autoSensingNewVal.isAutoSensingEnabled = false;
                            }
                            else if (newMode == GPSMode.modeNoNetwork)
                            {
                                autoSensingNewVal.isAutoSensingEnabled = true;
                            }

                            // This code becomes the method's result unless Close below throws.
                            iError = myDeviceIntf.SetGpsAutoSensingConfig(autoSensingNewVal);
                        }
                        catch (Exception e)
                        {
                            Global.log.Error("SetGpsAutoSensingConfig throws exception: " + e.Message);
                            iError = -1;
                        }
                    }
                    else
                    {
                        Global.log.Error("Change mode failed.");
                        iError = -1;
                    }
                    //close comm port
                    try
                    {
                        // Close is reached on every path that had a device interface, after both
                        // success and failure. A throw here overrides the result with -1.
                        myDeviceIntf.Close();
                    }
                    catch (Exception e)
                    {
                        Global.log.Error("myDeviceIntf.Close() failed: " + e.Message);
                        iError = -1;
                    }
                }
            }
            catch (Exception e)
            {
                Global.log.Error("Exception occurred, error = {0}", e.Message);
                // This catches throws from Open, GetGpsSupport, EnableGPS or the wait, and
                // bStateSet keeps whatever value it had reached.
                iError = -1;
            }

            Global.log.TraceOut("iError = {0}", iError);

            return iError;
        }

        /// <summary>
        /// disposing is true only when called from Dispose(). The finalizer calls
        /// StopEventNotification directly instead, so the wait event is closed only on explicit
        /// disposal.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // The finalizer is suppressed, so notification is stopped here before the event closes.
            StopEventNotification();
            if (disposing)
            {
                _EventModeChangedCallback.Close();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
