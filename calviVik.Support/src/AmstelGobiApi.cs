/*
 * Wraps a second native connection-management library through P/Invoke, with the same calls and
 * flow as AcadiaGobiApi but a different library file and missing-library code. SetState and
 * GetState each open a session with Connect, make one native call only if Connect returned 0, and
 * close with DisConnect, so no session outlives a method call. Results are UInt32 codes where 0
 * means success. A missing library or entry point becomes a fixed code instead of an exception.
 */
using System;
using System.Runtime.InteropServices;

namespace calviVik.Support
{
    class AmstelGobiApi
    {
        /// <summary>
        /// Connect returns this when the entry point is missing or any other exception is thrown,
        /// rather than a missing library file.
        /// </summary>
        public const int ERROR_DO_NOT_RETRY = 9999;
        /// <summary>
        /// Connect returns 1992 when the library file cannot be loaded, so a caller can tell it
        /// from 9999 and from the other wrapper's 1993.
        /// </summary>
        public const int ERROR_MISSING_AMSTEL_GOBIAPI_DLL = 1992;

        /// <summary>
        /// The bindings are resolved by EntryPoint name when first called, so a missing library
        /// surfaces as DllNotFoundException during a call and not when the class loads.
        /// </summary>
        internal static class NativeMethods
        {
            [DllImport("GobiLT4120ConnectionMgmt.dll", EntryPoint = "SetPDSState")]
            public static extern UInt32 SetPDSState(
                UInt32 enable);

            [DllImport("GobiLT4120ConnectionMgmt.dll", EntryPoint = "GetPortAutomaticTracking")]
            public static extern UInt32 GetPortAutomaticTracking(
                ref UInt32 pbAuto);

            [DllImport("GobiLT4120ConnectionMgmt.dll", EntryPoint = "SetPortAutomaticTracking")]
            public static extern UInt32 SetPortAutomaticTracking(
                UInt32 bAuto);

            [DllImport("GobiLT4120ConnectionMgmt.dll", EntryPoint = "QCWWANConnect")]
            public static extern UInt32 QCWWANConnect();

            [DllImport("GobiLT4120ConnectionMgmt.dll", EntryPoint = "QCWWANDisconnect")]
            public static extern UInt32 QCWWANDisconnect();
        }


        //Called before calling SetPDSState, GetPortAutomaticTracking, and SetPortAutomaticTracking
        public UInt32 Connect()
        {
            Global.log.TraceIn();
            UInt32 ret = 0;
            try
            {
                // A result of 0 opens the session, and only then do SetState and GetState make
                // their native call.
                ret = NativeMethods.QCWWANConnect();
            }
            catch (DllNotFoundException e)
            {
                ret = ERROR_MISSING_AMSTEL_GOBIAPI_DLL;
                Global.log.Error("DllNotFoundException : " + e.Message);
            }
            catch (EntryPointNotFoundException e)
            {
                ret = ERROR_DO_NOT_RETRY;
                Global.log.Error("EntryPointNotFoundException : " + e.Message);
            }
            catch (Exception e)
            {
                ret = ERROR_DO_NOT_RETRY;
                // Catching every remaining exception type means no failure of the native call
                // escapes Connect.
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
                // The native code is returned unchanged, and it becomes the caller's result only
                // when the main native call succeeded.
                ret = NativeMethods.QCWWANDisconnect();
            }
            catch (DllNotFoundException e)
            {
                // Both load failures map to 1 here rather than to Connect's distinct codes, and
                // other exception types are not caught and reach the caller.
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

            // When Connect fails, its code is returned directly, and DisConnect is skipped because
            // nothing was opened.
            uiRet = Connect();//open connection to device
            if (uiRet == 0)
            {
                try
                {
                    // uiNewState is handed to the native call as bAuto without any check of its
                    // value.
                    uiRet = NativeMethods.SetPortAutomaticTracking(uiNewState);
                    Global.log.TraceOut("[SetPDSState returns uiRet = {0}]", uiRet);
                }
                catch (DllNotFoundException e)
                {
                    // The catches only record 1, so DisConnect below still runs and closes the
                    // session even when this call threw.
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
                // The first failure is kept. A set result of 0 with a DisConnect result of 1 gives
                // 1, and a set result of 5 with a DisConnect result of 1 gives 5.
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
                    // The native call writes the tracking state into uiEnabledStatus on success,
                    // and a throw leaves the caller's value in place.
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
                // The get's own failure code takes precedence, and only a successful get is
                // replaced by DisConnect's code.
                if (uiRet == 0)
                {
                    uiRet = uiDisconRet;
                }
            }
            else
            {
                // The failing Connect code is returned, and uiEnabledStatus keeps the caller's
                // value.
                Global.log.Error("Connect API failed");
            }

            Global.log.TraceOut("[uiRet = {0}]", uiRet);
            return uiRet;
        }
    }
}
