/*
 * Starts socat to link two ptys through symbolic links in a fresh temporary folder. Near and Far
 * are the paths to open as serial ports, and Dispose kills socat and deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace GARBENEX.Configure.Tests
{
    /// <summary>
    /// Two linked ptys made by socat: what is written on one end arrives on the other
    /// </summary>
    public class SerialPair : IDisposable
    {
        private readonly String _Folder = Path.Combine(Path.GetTempPath(), "pair_" + Guid.NewGuid().ToString("N"));
        private readonly Process _Socat;

        public String Near { get; }
        public String Far { get; }

        public SerialPair()
        {
            Directory.CreateDirectory(_Folder);
            Near = Path.Combine(_Folder, "near");
            Far = Path.Combine(_Folder, "far");
            _Socat = Process.Start(new ProcessStartInfo("socat", String.Format("pty,raw,echo=0,link={0} pty,raw,echo=0,link={1}", Near, Far)) { UseShellExecute = false });
            // socat makes the links some time after it starts. This waits up to 100 × 50 ms, or 5
            // s, and goes on without an error if they never appear.
            for (Int32 i = 0; i < 100 && !(File.Exists(Near) && File.Exists(Far)); i++) { Thread.Sleep(50); }
        }

        public void Dispose()
        {
            _Socat.Kill();
            _Socat.WaitForExit();
            Directory.Delete(_Folder, true);
        }
    }
}
