/*
 * Works with the system wireless command layer for GPS. GetGPSInfo fetches the current wireless
 * state as an XmlDocument under the name given by Global.WirelessEventName. TurnOnGPSPower sends
 * an XML request asking for the device on a given power source to be switched on. Exceptions from
 * the command calls and from XML handling are turned into return codes instead of propagating.
 */
using System;
using System.Xml;
using hpCasl;

namespace calviVik.Support
{
    class GPSCASLIntf
    {
        public enReturnCode GetGPSInfo(ref XmlDocument xdocWirelessInfo)
        {
            Global.log.TraceIn();

            enReturnCode eRetCode = enReturnCode.RETCODE_SUCCESS;

            try
            {
                // Without a GPS device, Command.Get is never called and the result is
                // RETCODE_NO_SUCH_EVENT. An exception from this check gives
                // RETCODE_UNSPECIFIED_ERROR.
                if (Wireless.GPS.Present)
                {
                    object obj = null;
                    // The data comes back as a plain object. Only a success code leads to the cast
                    // below; otherwise xdocWirelessInfo keeps the caller's value.
                    eRetCode = Command.Get(Global.WirelessEventName, ref obj);
                    if (eRetCode == enReturnCode.RETCODE_SUCCESS)
                    {
                        try
                        {
                            // A null obj casts without error, so success can come paired with a
                            // null document. Any object other than an XmlDocument gives
                            // RETCODE_DATA_NOT_SERIALIZABLE.
                            xdocWirelessInfo = (XmlDocument)obj;
                        }
                        catch (InvalidCastException e)
                        {
                            xdocWirelessInfo = null;
                            eRetCode = enReturnCode.RETCODE_DATA_NOT_SERIALIZABLE;
                            Global.log.Error("InvalidCastException has occurred.  error message = " + e.Message);
                        }
                        catch (Exception e)
                        {
                            eRetCode = enReturnCode.RETCODE_UNSPECIFIED_ERROR;
                            xdocWirelessInfo = null;
                            Global.log.Error("Exception has occurred.  error message = " + e.Message);
                        }
                    }
                    else
                    {
                        Global.log.Error("Command Get returns eRetCode = {0}", eRetCode);
                    }
                }
                else
                {
                    Global.log.Warning("Wireless.GPS.Present returns false");
                    eRetCode = enReturnCode.RETCODE_NO_SUCH_EVENT;
                }
            }
            catch (Exception e)
            {
                eRetCode = enReturnCode.RETCODE_UNSPECIFIED_ERROR;
                Global.log.Error(e.Message);
            }

            Global.log.TraceOut("[eRetCode = {0}]", eRetCode);

            return eRetCode;
        }

        /// <summary>
        /// Returns 1 when the request XML fails to load, otherwise the CASL return code cast to
        /// Int64; an exception from Command.Set gives RETCODE_UNSPECIFIED_ERROR.
        /// </summary>
        public Int64 TurnOnGPSPower(byte byPowerSource)
        {
            Global.log.TraceIn();
            Int64 lRet = 0;
            // The byte is written as decimal text, so 2 becomes <PowerSource>2</PowerSource>.
            // RequestedState is fixed to on, so this method can only switch power on.
            string sXml = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>" +
                           "<SetWirelessStateInput xmlns=\"schemas-hp-com.casl\">" +
                           "<Input><Data><PowerSource>" + byPowerSource.ToString() + "</PowerSource>" +
                           "<RequestedState>on</RequestedState></Data></Input></SetWirelessStateInput>";

            XmlDocument xdoc = new XmlDocument();
            if (xdoc != null)
            {
                try
                {
                    xdoc.LoadXml(sXml);
                }
                catch (Exception e)
                {
                    lRet = 1;//return error
                    Global.log.Error("LoadXml failed: " + e.Message);
                }
            }

            if (lRet == 0)
            {
                try
                {
                    // The request is sent only when the XML loaded. Otherwise the method returns 1
                    // without calling the wireless layer.
                    lRet = (Int64)Command.Set("Wireless.SetDeviceState", xdoc);
                }
                catch (Exception e)
                {
                    lRet = (Int64)enReturnCode.RETCODE_UNSPECIFIED_ERROR;
                    Global.log.Error("Command.Set failed: " + e.Message);
                }
            }

            Global.log.TraceOut("[lRet = {0}]", lRet);
 
            return lRet;
        }
    }
}
