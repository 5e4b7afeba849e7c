/*
 * Wraps a native connection-management library through P/Invoke so callers can read and set
 * automatic port tracking, which SetState and GetState use as the GPS on/off switch. Each of those
 * two methods opens a session with Connect, makes one native call only if Connect returned 0, and
 * then closes the session with DisConnect, so callers never handle the session themselves. Results
 * are UInt32 codes where 0 means success. A missing library or entry point is turned into a fixed
 * code instead of an exception. No state is kept between calls.
 */
using System;
using System.Runtime.InteropServices;

namespace calviVik.Support
{
    class AcadiaGobiApi
    {
        /// <summary>
        /// Connect returns this when the entry point is missing or any other exception is thrown,
        /// as distinct from a missing library file.
        /// </summary>
        public const int ERROR_DO_NOT_RETRY = 9999;
        /// <summary>
        /// Connect returns 1993 when the library file itself cannot be loaded, so a caller can tell
        /// this case apart from ERROR_DO_NOT_RETRY.
        /// </summary>
        public const int ERROR_MISSING_ACADIA_GOBIAPI_DLL = 1993;

        /// <summary>
        /// Each declaration binds by its EntryPoint name, and the library is loaded on first call,
        /// so a missing file shows up as DllNotFoundException at call time rather than at startup.
        /// </summary>
        internal static class NativeMethods
        {
            [DllImport("GobiLT4211ConnectionMgmt.dll", EntryPoint = "SetPDSState")]
            public static extern UInt32 SetPDSState(
                UInt32 enable);

            [DllImport("GobiLT4211ConnectionMgmt.dll", EntryPoint = "GetPortAutomaticTracking")]
            public static extern UInt32 GetPortAutomaticTracking(
                ref UInt32 pbAuto);

            [DllImport("GobiLT4211ConnectionMgmt.dll", EntryPoint = "SetPortAutomaticTracking")]
            public static extern UInt32 SetPortAutomaticTracking(
                UInt32 bAuto);

            [DllImport("GobiLT4211ConnectionMgmt.dll", EntryPoint = "QCWWANConnect")]
            public static extern UInt32 QCWWANConnect();

            [DllImport("GobiLT4211ConnectionMgmt.dll", EntryPoint = "QCWWANDisconnect")]
            public static extern UInt32 QCWWANDisconnect();
        }


        //Called before calling SetPDSState, GetPortAutomaticTracking, and SetPortAutomaticTracking
        public UInt32 Connect()
        {
            Global.log.TraceIn();
            UInt32 ret = 0;
            try
            {
                // Zero means the session is open, and SetState and GetState go on to their native
                // call only when this is 0.
                ret = NativeMethods.QCWWANConnect();
            }
            catch (DllNotFoundException e)
            {
                ret = ERROR_MISSING_ACADIA_GOBIAPI_DLL;
                Global.log.Error("DllNotFoundException : " + e.Message);
            }
            catch (EntryPointNotFoundException e)
            {
                ret = ERROR_DO_NOT_RETRY;
                Global.log.Error("EntryPointNotFoundException : " + e.Message);
            }
            catch (Exception e)
            {
                // Any other exception also yields 9999, so a failure in the native call never
                // leaves Connect as an exception.
                ret = ERROR_DO_NOT_RETRY;
                Global.log.Error("Exception : " + e.Message);
            }
            Global.log.TraceOut("[uiRet = {0}]", ret);
            return ret;
        }

        //Called after calling SetPDSState, GetPortAutomaticTracking, and SetPortAutomaticTracking
        public UInt32 DisConnect()
        {
            Global.log.TraceIn();
            UInt32 ret = 0;
            try
            {
                // The native result is passed through unchanged, and SetState and GetState use it
                // only when their own call succeeded.
                ret = NativeMethods.QCWWANDisconnect();
            }
            catch (DllNotFoundException e)
            {
                // A missing library and a missing entry point both give 1 here, unlike Connect's
                // separate codes, and any other exception type propagates to the caller.
                ret = 1;
                Global.log.Error("DllNotFoundException : " + e.Message);
            }
            catch (EntryPointNotFoundException e)
            {
                ret = 1;//return a 1 if any error occurred
                Global.log.Error("EntryPointNotFoundException : " + e.Message);
            }
            Global.log.TraceOut("[uiRet = {0}]", ret);
            return ret;

        }

        //Called to turn on or off GPS
        public UInt32 SetState(UInt32 uiNewState)
        {
            Global.log.TraceIn("enable = {0}", uiNewState);
            UInt32 uiRet = 0;

            // A nonzero Connect code is returned as is, and neither the native call nor DisConnect
            // runs, because no session was opened.
            uiRet = Connect();//open connection to device
            if (uiRet == 0)
            {
                try
                {
                    // uiNewState goes straight to the native call as its bAuto argument, with no
                    // range check here.
                    uiRet = NativeMethods.SetPortAutomaticTracking(uiNewState);
                    Global.log.TraceOut("[SetPDSState returns uiRet = {0}]", uiRet);
                }
                catch (DllNotFoundException e)
                {
                    // Each catch only sets 1 and logs, so control still reaches DisConnect below
                    // and the session is closed after a failed call.
                    uiRet = 1;
                    Global.log.Error("DllNotFoundException - SetPDSState : " + e.Message);
                }
                catch (EntryPointNotFoundException e)
                {
                    uiRet = 1;
                    Global.log.Error("EntryPointNotFoundException - SetPDSState: " + e.Message);
                }
                catch (Exception e)
                {
                    uiRet = 1;
                    Global.log.Error("EntryPointNotFoundException- SetPDSState : " + e.Message);
                }

                //close connection
                UInt32 uiDisconRet = DisConnect();
                // The first failure wins. If the set returns 0 and DisConnect returns 1, the
                // result is 1. If the set returns 5 and DisConnect returns 1, the result is 5.
                if (uiRet == 0)
                {
                    uiRet = uiDisconRet;
                }
            }

            Global.log.TraceOut("[uiRet = {0}]", uiRet);
            return uiRet;
        }

        //Called to get the current state of GPS
        public UInt32 GetState(ref UInt32 uiEnabledStatus)
        {
            Global.log.TraceIn();
            UInt32 uiRet = 0;

            uiRet = Connect();//open connection to device
            if (uiRet == 0)
            {
                try
                {
                    // On success the native code fills uiEnabledStatus. If the call throws, the
                    // caller's value is left as it was.
                    uiRet = NativeMethods.GetPortAutomaticTracking(ref uiEnabledStatus);
                    if (uiRet == 0)
                    {
                        Global.log.Verbose("[GetPortAutomaticTracking passed, uiEnabledStatus = {0} ]", uiEnabledStatus); 
                    }
                    else
                    {
                        Global.log.Warning("[GetPortAutomaticTracking failed, uiRet = {0}]", uiRet);
                    }
                }
                catch (DllNotFoundException e)
                {
                    uiRet = 1;
                    Global.log.Error("DllNotFoundException : " + e.Message);
                }
                catch (EntryPointNotFoundException e)
                {
                    uiRet = 1;//return a 1 if any error occurred
                    Global.log.Error("EntryPointNotFoundException: " + e.Message);
                }
                //close connection
                UInt32 uiDisconRet = DisConnect();
                // The precedence is the same as in SetState: a failed get keeps its own code, and
                // otherwise DisConnect's code becomes the result.
                if (uiRet == 0)
                {
                    uiRet = uiDisconRet;
                }
            }
            else
            {
                // The Connect code is returned unchanged, and uiEnabledStatus is not touched.
                Global.log.Error("Connect API failed");
            }

            Global.log.TraceOut("[uiRet = {0}]", uiRet);
            return uiRet;
        }
    }
}
