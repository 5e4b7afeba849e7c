using System;

namespace calviVik
{
	/// <summary>
	/// Carries one NMEA sentence, as received from the port, to NMEADataEvent's listeners.
	/// </summary>
	public class NMEADataEventArgs : EventArgs
	{
		public NMEADataEventArgs(string strNMEASentence)
		{
			NMEASentence = strNMEASentence;
		}

		public string NMEASentence { get; }
	}
}
