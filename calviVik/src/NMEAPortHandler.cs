/*
 * Opens a serial port to an NMEA source and turns the text it receives into whole sentences,
 * raised one at a time through NMEADataEvent. SetupToReadFromPort checks the port name and baud
 * rate, then CreateNewSerialPort creates the port if none exists, opens it and wires
 * OnGPSDataReceived to its DataReceived event. That handler adds each read to the text held back
 * from the previous read, splits on LF, strips CR and raises the event for each non-empty line.
 * The port and the read flag are static, so every instance shares them, while the held-back text
 * belongs to each instance. StopReadFromPort, or any read error, closes the port and clears the
 * shared reference.
 */
using System;
using System.Linq;
using System.Threading;

using System.Xml.Serialization;
using System.IO.Ports;

namespace calviVik
{
	public class NMEAPortHandler
	{
		/// <summary>
		/// Raised once per complete, non-empty sentence with its CR and LF removed; subscribers run
		/// on the thread SerialPort uses to raise DataReceived, not on the caller's thread.
		/// </summary>
		public event EventHandler<NMEADataEventArgs> NMEADataEvent;

		protected virtual void OnNMEADataAvailable(NMEADataEventArgs e)
		{
            // Copying to a local first means a handler that unsubscribes between the null check
            // and the call cannot cause a NullReferenceException.
            EventHandler<NMEADataEventArgs> handler = NMEADataEvent;
			if (handler != null)
			{
				handler(this, e);
			}
		}

        protected const int READ_GPS_DATA_EVERY_MILLISECONDS = 250;

        /// <summary>
        /// Static, so a second instance reuses the port an earlier instance created, and data from
        /// it still goes to the handler of the instance that created it.
        /// </summary>
        private static SerialPort serialPort = null;

        private Thread readThread = null;

        /// <summary>
        /// Set only after a successful open, and cleared on every failure path and in
        /// CloseSerialPort.
        /// </summary>
        private static bool bContinueToRead = false;

        /// <summary>
        /// The text after the last LF of the reads so far: the start of a sentence whose rest is
        /// still to come.
        /// </summary>
        private string strPartialSentence = string.Empty;

		/// <summary>
		/// Returns 0 on success and 1 on any failure: empty name, zero baud rate, or an exception
		/// while creating or opening the port. If the shared port already exists, the new name and
		/// baud rate are ignored and the port is only opened if it is closed.
		/// </summary>
		public long CreateNewSerialPort(string strComPortName, int iBaudRate)
		{
            long lRetCode = 0;

            Global.log.TraceIn("strComPortName = {0}, iBaudRate = {1}", strComPortName, iBaudRate.ToString());

            if(string.IsNullOrEmpty(strComPortName))
            {
                serialPort = null;
                lRetCode = 1;
                bContinueToRead = false;
                Global.log.Error("Cannot create new SerialPort with empty Com Port Name");
            }
            else if (iBaudRate == 0)
            {
                serialPort = null;
                lRetCode = 1;
                bContinueToRead = false;
                Global.log.Error("Cannot create new SerialPort with 0 baudrate");
            }

            if (lRetCode == 0)
            {
                // Create a new SerialPort object.
                if (serialPort == null)
                {
                    Global.log.Verbose("create new instance of serial port");
                    try
                    {
                        // 8 data bits, no parity, one stop bit and no flow control, with DTR and
                        // RTS raised. A negative baud rate passes the check above but makes the
                        // BaudRate setter throw, which the catch below turns into a return of 1.
                        serialPort = new SerialPort(strComPortName);
                        serialPort.BaudRate = iBaudRate;
                        serialPort.Parity = Parity.None;
                        serialPort.StopBits = StopBits.One;
                        serialPort.DataBits = 8;
                        serialPort.Handshake = Handshake.None;
                        serialPort.DtrEnable = true;
                        serialPort.RtsEnable = true;

                        // The handler is attached only when the port object is created, so
                        // reopening an existing port does not add a second subscription.
                        serialPort.DataReceived += new SerialDataReceivedEventHandler(OnGPSDataReceived);
                    }
                    catch (Exception e)
                    {
                        serialPort = null;
                        lRetCode = 1;
                        bContinueToRead = false;
                        Global.log.Error("new SerialPort generates exception, error = {0}", e.Message);
                    }
                }

                if (serialPort != null)
                {
                    try
                    {
                        // Open the port for communications
                        if (serialPort.IsOpen == false)
                        {
                            Global.log.Verbose("Serial port is not opened.");
                            try
                            {
                                Global.log.Verbose("Open serial port.");

                                Thread.Sleep(500);
                                serialPort.Open();
                                // Both buffers and any partial sentence are cleared right after
                                // opening, so only sentences arriving from this point on are reported.
                                serialPort.DiscardOutBuffer();
                                serialPort.DiscardInBuffer();
                                strPartialSentence = string.Empty;

                                Global.log.Verbose("Return from Open serial port.");
                                //process data in OnGPSDataReceived (SerialDataReceivedEventHandler)
                                bContinueToRead = true;
                            }
                            catch (Exception e)
                            {
                                // The port object is dropped here, so the next call builds a new
                                // one and attaches its handler afresh.
                                serialPort = null;
                                lRetCode = 1;
                                bContinueToRead = false;
                                Global.log.Error("Exception when open port:  error: {0}", e.Message);
                            }
                        }
                        else
                        {
                            Global.log.Verbose("serial port has already been opened");
                        }
                    }
                    catch (Exception e)
                    {
                        serialPort = null;
                        lRetCode = 1;
                        bContinueToRead = false;
                        Global.log.Error("serialPort.IsOpen generates exception,  error: {0}", e.Message);
                    }
                }
                else
                {
                    lRetCode = 1;
                    bContinueToRead = false;
                    Global.log.Error("serialPort = null, clear bContinueToRead flag ");
                }
            }

            Global.log.TraceOut("lRetCode = " + lRetCode.ToString());
			return lRetCode;
		}

        /// <summary>
        /// Always ends with serialPort null, even when Close throws, so the next
        /// CreateNewSerialPort creates a new port; the handler is detached only when Close
        /// succeeds.
        /// </summary>
        private void CloseSerialPort()
        {
            Global.log.TraceIn();

            if (bContinueToRead)
            {
                bContinueToRead = false;
            }

            if (serialPort != null)
            {
                try
                {
                    if (serialPort.IsOpen)
                    {
                        try
                        {
                            serialPort.Close();
                            //remove the handler when close serial port
                            serialPort.DataReceived -= new SerialDataReceivedEventHandler(OnGPSDataReceived);
                        }
                        catch (Exception e)
                        {
                            serialPort = null;

                            Global.log.Error("serialPort.Close() generates exception,  error: {0}", e.Message);
                        }
                    }
                }
                catch (Exception e)
                {
                    serialPort = null;

                    Global.log.Error("serialPort.IsOpen generates exception,  error: {0}", e.Message);
                }
                serialPort = null;
            }

            Global.log.TraceOut();

        }
        //serialPort.DataReceived event handler
        private void OnGPSDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            ////if we receive a new line we process it.
            char[] trimNewLine = { '\n' };
            char[] trimCarriageReturn = { '\r' };
            if (serialPort != null)
            { 
                try
                {
                    // Read all data available at once, then split based on LF
                    string strNMEAData = strPartialSentence + serialPort.ReadExisting();

                    // ReadExisting can end mid-sentence, so the last piece, which has no LF yet, is
                    // kept and completed by the next read.
                    string[] lines = strNMEAData.Split(trimNewLine);
                    // Example: held text "$GPGGA,1" plus a read of ",2\r\n$GPRMC" gives
                    // ["$GPGGA,1,2\r", "$GPRMC"]; "$GPGGA,1,2" is raised and "$GPRMC" is held. A
                    // read with no LF gives a single piece, which is held whole and raises
                    // nothing.
                    strPartialSentence = lines[lines.Length - 1];
                    foreach (string line in lines.Take(lines.Length - 1))
                    {
                        // Only CR is trimmed, from both ends; a blank line such as "\r" becomes
                        // empty and is skipped by the length check below.
                        string strNMEASentence = line.Trim(trimCarriageReturn);

                        if (strNMEASentence.Length > 0)
                        {
                            // Send Data to Parser
                            OnNMEADataAvailable(new NMEADataEventArgs(strNMEASentence));
                        }
                    }
                }
                catch (Exception ex)
                {
                    Global.log.Error("serialPort.ReadExisting generates exception,  error: {0}", ex.Message);
                    // OnNMEADataAvailable runs inside this try, so an exception thrown by an event
                    // subscriber also lands here and closes the port.
                    CloseSerialPort();
                }
            }
            else
            {
                Global.log.Error("serialPort is null");
            }
        }

	    /// <summary>
	    /// Returns -1 without touching the port when the name is empty or the baud rate is 0, where
	    /// CreateNewSerialPort would return 1 for the same input; otherwise returns
	    /// CreateNewSerialPort's result.
	    /// </summary>
	    public long SetupToReadFromPort(string strComPortName, int iBaudRate)
		{
            Global.log.TraceIn();

            long lRet = -1;

            if (false == string.IsNullOrEmpty(strComPortName))
            {
                //Open Serial port
                if (iBaudRate != 0)
                {
                    lRet = CreateNewSerialPort(strComPortName, iBaudRate);
                }
            }

            Global.log.TraceOut("lRet = " + lRet.ToString());
            return lRet;
		}

	    /// <summary>
	    /// Closing the shared static port stops data for every instance, not just this one.
	    /// </summary>
	    public void StopReadFromPort()
		{
            Global.log.TraceIn();

            CloseSerialPort();
            if (readThread != null)
            {
                readThread.Join(); 
                readThread = null;
            }
            
            Global.log.TraceOut();
		}
	}
}
