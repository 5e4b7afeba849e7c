using System;

namespace calviVik.Example
{
	/// <summary>
	/// Prints each NMEA sentence from the port until Enter: calviVik.Example &lt;port&gt; &lt;baud rate&gt;
	/// </summary>
	class Program
	{
		static void Main(string[] args)
		{
			NMEAPortHandler handler = new NMEAPortHandler();
			handler.NMEADataEvent += (sender, e) => Console.WriteLine(e.NMEASentence);

			long lRet = handler.SetupToReadFromPort(args[0], Int32.Parse(args[1]));
			Console.WriteLine("SetupToReadFromPort = " + lRet);
			if (lRet == 0)
			{
				Console.ReadLine();
				handler.StopReadFromPort();
			}
		}
	}
}
