using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Galnofen.Tests
{
    // Gives each test its own LocalApplicationData (Mono takes it from XDG_DATA_HOME) and points
    // GALNOFEN_EXE at the built stand-in of Galnofen.exe.
    public abstract class GalnofenHome : IDisposable
    {
        protected readonly string Data = Path.Combine(Path.GetTempPath(), "galnofen-test-" + Guid.NewGuid().ToString("N"));
        protected string Home => Path.Combine(Data, "Galnofen");
        protected static readonly string GalnofenExe = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)
            .Replace(Path.Combine("tests", "bin"), Path.Combine("stubs", "Galnofen", "bin")) + Path.DirectorySeparatorChar + "Galnofen.exe";

        protected GalnofenHome()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Data);
            Environment.SetEnvironmentVariable("GALNOFEN_EXE", GalnofenExe);
            Environment.SetEnvironmentVariable("GALNOFEN_ARCHIVE_CHOICE", null);
            Environment.SetEnvironmentVariable("GALNOFEN_ARCHIVE_FIXED", null);
        }

        // The lines galnofen.log holds once Galnofen has been started that often: Handover does
        // not wait for it.
        protected string[] Starts(int count)
        {
            string log = Path.Combine(Home, "galnofen.log");
            for (int i = 0; i < 200 && (!File.Exists(log) || File.ReadAllLines(log).Length < count); i++) Thread.Sleep(50);
            return File.Exists(log) ? File.ReadAllLines(log) : new string[0];
        }

        // The one file handed over: Galnofen was started once, with it. Its JSON.
        protected string HandedOver()
        {
            string file = Assert.Single(Inbox());
            Assert.Equal("Galnofen --import " + file, Assert.Single(Starts(1)));
            return File.ReadAllText(file);
        }

        protected string[] Inbox()
        {
            string inbox = Path.Combine(Home, "inbox");
            return Directory.Exists(inbox) ? Directory.GetFiles(inbox).ToArray() : new string[0];
        }

        public void Dispose()
        {
            try { Directory.Delete(Data, true); } catch (IOException) { }
        }
    }
}
