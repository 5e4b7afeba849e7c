/*
 * xUnit makes one instance per test, so each test gets its own socat process linking two ptys
 * under a new temporary folder. The handler opens the "port" end and Send writes to the "receiver"
 * end. The listener added by Listen collects sentences under a lock, because events can arrive on
 * another thread. Dispose kills socat and removes the folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace calviVik.Tests
{
    /// <summary>
    /// Each test makes its own pty pair with socat: the handler opens one end as the GPS port, and
    /// sentences are written to the other.
    /// </summary>
    public sealed class NMEAPortHandlerTests : IDisposable
    {
        readonly string sDir = Directory.CreateTempSubdirectory("nmea").FullName;
        readonly Process socat;
        readonly List<string> sentences = new List<string>();

        public NMEAPortHandlerTests()
        {
            // raw and echo=0 pass bytes through unchanged without echoing them back; link= names
            // each pty with a symlink in the folder.
            socat = Process.Start("socat", "pty,raw,echo=0,link=" + Port + " pty,raw,echo=0,link=" + Receiver);
            // socat makes the links after it starts, so this waits up to 50 × 100 ms = 5 s for
            // both to appear.
            for (int i = 0; i < 50 && !(File.Exists(Port) && File.Exists(Receiver)); i++)
            {
                Thread.Sleep(100);
            }
        }

        string Port => Path.Combine(sDir, "port");
        string Receiver => Path.Combine(sDir, "receiver");

        public void Dispose()
        {
            socat.Kill();
            socat.WaitForExit();
            Directory.Delete(sDir, true);
        }

        void Send(string sData, int iExpectedCount)
        {
            using (FileStream receiver = new FileStream(Receiver, FileMode.Open, FileAccess.Write))
            {
                byte[] data = System.Text.Encoding.ASCII.GetBytes(sData);
                receiver.Write(data, 0, data.Length);
            }
            // Polls up to 5 s for the expected count; with iExpectedCount 0 the loop ends at once
            // because Count() < 0 is never true.
            for (int i = 0; i < 50 && Count() < iExpectedCount; i++)
            {
                Thread.Sleep(100);
            }
        }

        int Count()
        {
            lock (sentences)
            {
                return sentences.Count;
            }
        }

        NMEAPortHandler Listen(int iFirstListenerMilliseconds = 0)
        {
            NMEAPortHandler handler = new NMEAPortHandler();
            handler.NMEADataEvent += (sender, e) =>
            {
                lock (sentences)
                {
                    sentences.Add(e.NMEASentence);
                }
                // Count() is read after the add, so only the first event sees 1 and sleeps;
                // Listen(1000) holds that first listener call for a second.
                Thread.Sleep(Count() == 1 ? iFirstListenerMilliseconds : 0);
            };
            return handler;
        }

        [Fact]
        public void RaisesOneEventPerSentenceAndReopensAfterStop()
        {
            NMEAPortHandler handler = Listen();

            Assert.Equal(0, handler.SetupToReadFromPort(Port, 4800));
            // The blank line between sentences must raise no event, and the CR LF endings must not
            // appear in the sentences.
            Send("$GPGGA,123519,4807.038,N\r\n\r\n$GPRMC,123519,A\r\n", 2);
            handler.StopReadFromPort();

            // The same handler must open the port again after StopReadFromPort; sentences keeps
            // collecting across both runs.
            Assert.Equal(0, handler.SetupToReadFromPort(Port, 4800));
            Send("$GPGSV,3,1,11\r\n", 3);
            handler.StopReadFromPort();

            Assert.Equal(new[] { "$GPGGA,123519,4807.038,N", "$GPRMC,123519,A", "$GPGSV,3,1,11" }, sentences);
        }

        [Fact]
        public void SentenceSplitAcrossReadsIsRaisedWhole()
        {
            NMEAPortHandler handler = Listen();

            Assert.Equal(0, handler.SetupToReadFromPort(Port, 4800));
            Send("$GPGGA,123519,", 0);
            // The 500 ms pause makes the two halves arrive in separate reads.
            Thread.Sleep(500);
            Send("4807.038,N\r\n", 1);
            handler.StopReadFromPort();

            Assert.Equal(new[] { "$GPGGA,123519,4807.038,N" }, sentences);
        }

        [Fact]
        public void SentenceArrivingWhileListenerRunsIsKept()
        {
            NMEAPortHandler handler = Listen(1000);

            Assert.Equal(0, handler.SetupToReadFromPort(Port, 4800));
            Send("$GPGGA,123519,4807.038,N\r\n", 1);
            // Sent while the first listener call is still sleeping; the sentence must not be lost.
            Send("$GPRMC,123519,A\r\n", 2);
            handler.StopReadFromPort();

            Assert.Equal(new[] { "$GPGGA,123519,4807.038,N", "$GPRMC,123519,A" }, sentences);
        }

        [Fact]
        public void BadArgumentsOrPortGiveTheirCodes()
        {
            NMEAPortHandler handler = new NMEAPortHandler();

            // An empty port name or a zero baud rate is expected to give -1, and a port that does
            // not exist 1.
            Assert.Equal(-1, handler.SetupToReadFromPort("", 4800));
            Assert.Equal(-1, handler.SetupToReadFromPort(Port, 0));
            Assert.Equal(1, handler.SetupToReadFromPort(Path.Combine(sDir, "missing"), 4800));
        }
    }
}
