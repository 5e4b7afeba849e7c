using System;
using System.Runtime.InteropServices;

namespace calviVik.Support
{
    /// <summary>
    /// Wrapper over GobiHPFConnectionMgmt.dll, the PathFinder module's connection-management library.
    /// Every state operation opens a modem session with QCWWANConnect and closes it again,
    /// returning 0 on success and a nonzero code otherwise.
    /// </summary>
    class QCGobiHPFConnectionMgmtApi
    {
        /// <summary>
        /// Connect returns this when the library loads but the call still fails, so callers can
        /// tell it apart from a missing library.
        /// </summary>
        public const int ERROR_DO_NOT_RETRY = 9999;
        /// <summary>
        /// Connect returns this only when GobiHPFConnectionMgmt.dll itself cannot be loaded.
        /// </summary>
        public const int ERROR_MISSING_GOBIHPFCONNECTIONMGMT_DLL = 1995;
        internal static class NativeMethods
        {
            [DllImport("GobiHPFConnectionMgmt.dll", EntryPoint = "SetPDSState")]
            public static extern uint SetPDSState(uint enable);

            [DllImport("GobiHPFConnectionMgmt.dll", EntryPoint = "GetPortAutomaticTracking")]
            public static extern uint GetPortAutomaticTracking(ref uint pbAuto);

            [DllImport("GobiHPFConnectionMgmt.dll", EntryPoint = "SetPortAutomaticTracking")]
            public static extern uint SetPortAutomaticTracking(uint bAuto);

            [DllImport("GobiHPFConnectionMgmt.dll", EntryPoint = "QCWWANConnect")]
            public static extern uint QCWWANConnect();

            [DllImport("GobiHPFConnectionMgmt.dll", EntryPoint = "QCWWANDisconnect")]
            public static extern uint QCWWANDisconnect();
        }
        /// <summary>
        /// Opens a session. The native return value is passed through unchanged, so 0 means
        /// connected.
        /// </summary>
        public uint Connect()
        {
            Global.log.TraceIn();
            uint uiRet = 0;
            try
            {
                uiRet = NativeMethods.QCWWANConnect();
            }
            catch (DllNotFoundException ex)
            {
                uiRet = ERROR_MISSING_GOBIHPFCONNECTIONMGMT_DLL;
                Global.log.Error("DllNotFoundException : " + ex.Message);
            }
            catch (EntryPointNotFoundException ex)
            {
                uiRet = ERROR_DO_NOT_RETRY;
                Global.log.Error("EntryPointNotFoundException : " + ex.Message);
            }
            catch (Exception ex)
            {
                uiRet = ERROR_DO_NOT_RETRY;
                Global.log.Error("Exception : " + ex.Message);
            }
            Global.log.TraceOut("[uiRet = {0}]", uiRet);
            return uiRet;
        }

        /// <summary>
        /// Closes a session. A missing DLL or entry point is reported as 1.
        /// </summary>
        public uint DisConnect()
        {
            Global.log.TraceIn();
            uint uiRet = 0;
            try
            {
                uiRet = NativeMethods.QCWWANDisconnect();
            }
            catch (DllNotFoundException ex)
            {
                uiRet = 1;
                Global.log.Error("DllNotFoundException : " + ex.Message);
            }
            catch (EntryPointNotFoundException ex)
            {
                uiRet = 1;
                Global.log.Error("EntryPointNotFoundException : " + ex.Message);
            }

            Global.log.TraceOut("[uiRet = {0}]", uiRet);
            return uiRet;
        }
        /// <summary>
        /// A nonzero value turns tracking on. SetPDSState is called only when enabling, and
        /// SetPortAutomaticTracking only after it succeeded. For 0, only SetPortAutomaticTracking runs.
        /// </summary>
        public uint SetState(uint uiNewState)
        {
            Global.log.TraceIn("enable = {0}", uiNewState);
            uint uiRet = 0;

            // If Connect fails nothing else runs and its code is returned as is, for example 1995
            // when the DLL is missing.
            uiRet = Connect();
            if (uiRet == 0)
            {
                try
                {
                    if (uiNewState != 0)
                    {
                        uiRet = NativeMethods.SetPDSState(uiNewState);
                        Global.log.Verbose("[SetPDSState returns uiRet = {0}]", uiRet);
                    }

                    // A SetPDSState error is kept, and tracking is then left as it is.
                    if (uiRet == 0)
                    {
                        uiRet = NativeMethods.SetPortAutomaticTracking(uiNewState);
                        Global.log.Verbose("[SetPDSState returns uiRet = {0}]", uiRet);
                    }
                }
                catch (DllNotFoundException ex)
                {
                    uiRet = 1;
                    Global.log.Error("DllNotFoundException - SetPDSState : " + ex.Message);
                }
                catch (EntryPointNotFoundException ex)
                {
                    uiRet = 1;
                    Global.log.Error("EntryPointNotFoundException - SetPDSState: " + ex.Message);
                }
                catch (Exception ex)
                {
                    uiRet = 1;
                    Global.log.Error("EntryPointNotFoundException- SetPDSState : " + ex.Message);
                }

                //Disconnect from the modem
                uint uiDisconRet = DisConnect();

                //If SetPDSState succeeds return the Disconnect  return value
                if (uiRet == 0)
                {
                    // Disconnect runs whenever Connect succeeded. Its code becomes the result only
                    // when the tracking calls returned 0, so an earlier error is kept.
                    uiRet = uiDisconRet;
                }
            }

            Global.log.TraceOut("[uiRet = {0}]", uiRet);
            return uiRet;
        }

        /// <summary>
        /// Reads the automatic tracking flag into uiEnabledStatus. The argument is left unchanged
        /// when Connect fails.
        /// </summary>
        public uint GetState(ref uint uiEnabledStatus)
        {
            Global.log.TraceIn();
            uint uiRet = 0;

            uiRet = Connect();
            if (uiRet == 0)
            {
                try
                {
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
                catch (DllNotFoundException ex)
                {
                    uiRet = 1;
                    Global.log.Error("DllNotFoundException : " + ex.Message);
                }
                catch (EntryPointNotFoundException ex)
                {
                    uiRet = 1;
                    Global.log.Error("EntryPointNotFoundException: " + ex.Message);
                }

                //Only disconnect if the Connect API succeeded
                //Disconnect before checking the return value
                uint uiDisconRet = DisConnect();

                //If API calls succeeded, set the diconnect return value as the overall return value.
                if (uiRet == 0)
                {
                    // A failing read keeps its own code; otherwise the Disconnect code decides
                    // success.
                    uiRet = uiDisconRet;
                }
            }
            else
                Global.log.Error("Connect API failed");


            Global.log.TraceOut("[uiRet = {0}]", uiRet);
            return uiRet;
        }
    }
}
