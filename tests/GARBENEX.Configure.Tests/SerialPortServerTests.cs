/*
 * SerialPortServer is run against a plain SerialPort on the far end of a SerialPair. The first
 * test checks that text passes both ways unchanged, and the second checks that Dispose closes only
 * once and that a failed open closes with its reason.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using WXJ.SerialPort;
using Xunit;

namespace GARBENEX.Configure.Tests
{
    public class SerialPortServerTests
    {
        [Fact]
        public void RunDeliversWhatArrivesAndWriteSendsTextUnchanged()
        {
            using (SerialPair pair = new SerialPair())
            using (System.IO.Ports.SerialPort far = new System.IO.Ports.SerialPort(pair.Far, 115200))
            {
                far.Open();
                SerialPortServer server = new SerialPortServer(pair.Near, 115200);
                Boolean isRunning = false;
                StringBuilder received = new StringBuilder();
                server.OnRunning += () => isRunning = true;
                server.OnRevData += data => { lock (received) { received.Append(data); } };
                server.Run();
                // Run raises OnRunning on the calling thread right after the port opens, so the
                // flag is already set here.
                Assert.True(isRunning);

                far.Write("*000000,003#");
                // The reader thread may deliver the text in several pieces, so this waits until
                // all 12 characters have arrived or 5 s have passed.
                for (Int32 i = 0; i < 100; i++)
                {
                    lock (received) { if (received.Length >= 12) { break; } }
                    Thread.Sleep(50);
                }
                lock (received) { Assert.Equal("*000000,003#", received.ToString()); }

                server.Write("FFF");
                far.ReadTimeout = 5000;
                Byte[] buffer = new Byte[3];
                // A Read may return fewer bytes than asked for, so this keeps reading until all
                // three have come.
                for (Int32 count = 0; count < 3;) { count += far.Read(buffer, count, 3 - count); }
                Assert.Equal("FFF", Encoding.ASCII.GetString(buffer));
                // After a pause nothing more should be waiting, which shows Write adds no line
                // ending.
                Thread.Sleep(200);
                Assert.Equal(0, far.BytesToRead);
                server.Dispose("");
            }
        }

        [Fact]
        public void DisposeClosesOnceAndAFailedOpenClosesWithItsReason()
        {
            using (SerialPair pair = new SerialPair())
            {
                SerialPortServer server = new SerialPortServer(pair.Near, 115200);
                List<String> reasons = new List<String>();
                server.OnClosed += reasons.Add;
                server.Run();
                // The second call finds _IsClosed set and returns, so OnClosed fires only once,
                // with "".
                server.Dispose("");
                server.Dispose("");
                Assert.Equal(new[] { "" }, reasons);
            }

            // Open fails on a path that does not exist. Run then calls Dispose with the exception
            // message and neither starts the reader nor raises OnRunning.
            SerialPortServer missing = new SerialPortServer("/tmp/no_such_port_" + Guid.NewGuid().ToString("N"), 115200);
            Boolean isRunning = false;
            String reason = null;
            missing.OnRunning += () => isRunning = true;
            missing.OnClosed += a => reason = a;
            missing.Run();
            Assert.False(isRunning);
            Assert.False(String.IsNullOrEmpty(reason));
        }
    }
}
