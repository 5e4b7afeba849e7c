// Stand-in for the Mobile Broadband Module device API, a device that isn't here. It keeps the GPS
// mode and the auto-sensing config for the process; EnableGPS switches the mode and raises the
// mode-changed callback of every interface that started notification for it.
using System;
using System.Collections.Generic;

namespace Ericsson.MBM
{
    public enum EventType
    {
        EventGPSModeChanged
    }

    public enum GPSMode
    {
        modeNoNetwork = 1,
        modeWithNetwork = 2
    }

    public struct GpsAutoSensingConfig
    {
        public GPSMode gpsMode;
        public int fixInterrval;
        public bool isAutoSensingEnabled;
    }

    public struct GpsSupport
    {
        public bool standAlone;
    }

    public class GPSModeChangedEventArgs : EventArgs
    {
        public GPSModeChangedEventArgs(GPSMode mode, int iFixInterval, int iErrorCode)
        {
            Mode = mode;
            FixInterval = iFixInterval;
            ErrorCode = iErrorCode;
        }

        public GPSMode Mode { get; }
        public int FixInterval { get; }
        public int ErrorCode { get; }
    }

    public delegate void GPSModeChangedEventhandler(object sender, GPSModeChangedEventArgs e);

    public interface IDevice
    {
        int Open();
        int Close();
        GpsSupport GetGpsSupport(ref int iError);
        int EnableGPS(GPSMode mode, int iFixInterval);
        GpsAutoSensingConfig GetGpsAutoSensingConfig(ref int iError);
        int SetGpsAutoSensingConfig(GpsAutoSensingConfig config);
        int RegisterCallback(EventType eventType, GPSModeChangedEventhandler handler);
        int StartNotify(EventType eventType);
        int StopNotify(EventType eventType);
    }

    public static class Device
    {
        public static IDevice GetDeviceInterface()
        {
            return new DeviceInterface();
        }

        private class DeviceInterface : IDevice
        {
            const int ERROR_NOT_OPEN = 1;

            static readonly object stateLock = new object();
            static readonly List<DeviceInterface> notified = new List<DeviceInterface>();
            static GpsAutoSensingConfig autoSensingConfig;

            GPSModeChangedEventhandler modeChangedHandler;
            bool bOpen;

            public int Open()
            {
                bOpen = true;
                return 0;
            }

            public int Close()
            {
                bOpen = false;
                return 0;
            }

            public GpsSupport GetGpsSupport(ref int iError)
            {
                iError = bOpen ? 0 : ERROR_NOT_OPEN;
                return new GpsSupport { standAlone = true };
            }

            public int EnableGPS(GPSMode mode, int iFixInterval)
            {
                if (!bOpen)
                {
                    return ERROR_NOT_OPEN;
                }
                DeviceInterface[] listeners;
                lock (stateLock)
                {
                    autoSensingConfig.gpsMode = mode;
                    autoSensingConfig.fixInterrval = iFixInterval;
                    listeners = notified.ToArray();
                }
                foreach (DeviceInterface listener in listeners)
                {
                    listener.modeChangedHandler?.Invoke(this, new GPSModeChangedEventArgs(mode, iFixInterval, 0));
                }
                return 0;
            }

            public GpsAutoSensingConfig GetGpsAutoSensingConfig(ref int iError)
            {
                iError = bOpen ? 0 : ERROR_NOT_OPEN;
                lock (stateLock)
                {
                    return autoSensingConfig;
                }
            }

            public int SetGpsAutoSensingConfig(GpsAutoSensingConfig config)
            {
                if (!bOpen)
                {
                    return ERROR_NOT_OPEN;
                }
                lock (stateLock)
                {
                    autoSensingConfig = config;
                }
                return 0;
            }

            public int RegisterCallback(EventType eventType, GPSModeChangedEventhandler handler)
            {
                modeChangedHandler = handler;
                return 0;
            }

            public int StartNotify(EventType eventType)
            {
                lock (stateLock)
                {
                    notified.Add(this);
                }
                return 0;
            }

            public int StopNotify(EventType eventType)
            {
                lock (stateLock)
                {
                    notified.Remove(this);
                }
                return 0;
            }
        }
    }
}
