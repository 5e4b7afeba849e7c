/*
 * Provides process-wide logging and the wireless event name shared by the support classes. The
 * static constructor builds the log before the first use of any member. A trace listener is always
 * added, and errors then go either to the event log or to a log file, depending on the LoggingType
 * policy.
 */
using HP.Mobile.Shared;
using calviVik.Support.Resource;

namespace calviVik
{
	internal class Global
	{
        public static  hpLog log { get; private set; }

        static Global()
        {
            InitializeLogging();
        }

        private static void InitializeLogging()
        {
            log = new hpLog();
            Policy globalConfig = new Policy(PolicyResource.Policies.ToString());
            string sLogFileType = "EventLog";
            enPolicyType ePolicyType = enPolicyType.PolicyTypePreferred;

            // sLogFileType starts as EventLog, so the event log is used if the policy does not
            // overwrite it. Any value other than exactly EventLog selects the file listener.
            globalConfig.Get("LoggingType", ref sLogFileType, ref ePolicyType);
            log.Listeners.Add(new LogListenerTrace(Level.NONE));

            if (sLogFileType == "EventLog")
            {
                log.Listeners.Add(new LogListenerEvent(Level.Error, "calviVikLib", "HP GPS and Location", "MinLogLevel", "MaxLogSize"));
            }
            else
            {
                log.Listeners.Add(new LogListenerFile(Level.Error, "HP GPS and Location", "MinLogLevel", "calviVikLib.log", "MaxLogSize"));
            }
            
        }

        public static string WirelessEventName
        {
            get
            {
                // GPSCASLIntf.GetGPSInfo passes this name to Command.Get as the key of the data to
                // fetch.
                return "Wireless.GlobalChanged.2.0";
            }
        }
	}
}
