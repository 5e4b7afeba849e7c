/*
 * Main makes one GPSDevice and prints its wrapper flag, every field of GpsInfo, and GPSState
 * before it changes anything. Then the first argument picks at most one action. After a numeric
 * change the state is printed again; after "power" it is not.
 */
using System;
using calviVik.Support;

namespace calviVik.Support.Example
{
    /// <summary>
    /// Prints what GPSDevice reads from CASL and the module; "power" turns the GPS power on, a
    /// number sets the streaming state.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            GPSDevice device = new GPSDevice();
            Console.WriteLine("GetGPSInfoWrapper = " + device.GetGPSInfoWrapper);

            gpsInfoClass info = device.GpsInfo;
            Console.WriteLine("Present = " + info.IsGPSPresent);
            Console.WriteLine("PowerState = " + info.GPSPowerState + ", PowerSource = " + info.GPSPowerSource);
            Console.WriteLine("Port = " + info.GPSPortName + ", PnPID = " + info.GPSPnPID);
            Console.WriteLine("FriendlyName = " + info.GPSFriendlyName + ", ModuleType = " + info.GPSModuleType);
            Console.WriteLine("DeviceManager = " + info.GPSDeviceManagerState + ", F10 = " + info.GPSF10State
                + ", WMI = " + info.GPSWMIState + ", Button = " + info.GPSHardwareButtonState);
            Console.WriteLine("SIM = " + info.GPSSIMExposeState + ", WWANPowerState = " + info.GPSWWANPowerState);
            // The streaming state is read through device.GpsInfo again, not through the info
            // variable taken earlier.
            Console.WriteLine("GPSState = " + device.GPSState + ", StreamingState = " + device.GpsInfo.GPSStreamingState);

            uint uiNewState;
            // "power" is checked first. With no argument, or one UInt32.TryParse rejects, such as
            // "-1" or "on", the program only prints.
            if (args.Length > 0 && args[0] == "power")
            {
                Console.WriteLine("TurnOnGPSDevicePower = " + device.TurnOnGPSDevicePower());
            }
            else if (args.Length > 0 && UInt32.TryParse(args[0], out uiNewState))
            {
                Console.WriteLine("SetGPSState(" + uiNewState + ") = " + device.SetGPSState(uiNewState));
                // The same two values as before are printed again so the result of SetGPSState can
                // be compared with them.
                Console.WriteLine("GPSState = " + device.GPSState + ", StreamingState = " + device.GpsInfo.GPSStreamingState);
            }
        }
    }
}
