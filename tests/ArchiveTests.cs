/*
 * Tests the add-ins' open and archive ribbon actions in the per-test home that GalnofenHome sets
 * up. Environment variables pick the folder taken as chosen, mark the archive as fixed or repoint
 * GALNOFEN_EXE before each action. MessageBoxes.Answer answers the boxes, and the tests check
 * their texts, the copied invoices and whether the archive folder exists.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Galnofen.Tests
{
    public class ArchiveTests : GalnofenHome
    {
        /// <summary>
        /// The Excel add-in is called through Run directly, without OnConnection.
        /// </summary>
        readonly ExcelAddIn.Connect excel = new ExcelAddIn.Connect();

        // E5 / W5: "Galnofen öffnen" starts Galnofen with no arguments.
        [Fact]
        public void OpenStartsGalnofen()
        {
            // No box is expected, and Starts(1) then waits for the single start line in
            // galnofen.log.
            Assert.Empty(MessageBoxes.Answer(() => excel.Run("exvOpen")));
            Assert.Equal(new[] { "Galnofen" }, Starts(1));
        }

        // E6 / W6: Ja, a folder chosen: the invoices are copied there and it is the archive now.
        [Fact]
        public void ArchiveMovesToTheChosenFolder()
        {
            Directory.CreateDirectory(Path.Combine(Home, "Rechnungen"));
            File.WriteAllText(Path.Combine(Home, "Rechnungen", "R-1.pdf"), "R-1");
            string chosen = Path.Combine(Data, "Ablage");
            Environment.SetEnvironmentVariable("GALNOFEN_ARCHIVE_CHOICE", chosen);

            // The Word add-in moves the archive; the Yes answers the first box, which names the
            // current folder.
            var boxes = MessageBoxes.Answer(() => new WordAddIn.Connect().Run("exvArchive"), DialogResult.Yes);

            Assert.Contains(Path.Combine(Home, "Rechnungen"), boxes[0]);
            Assert.StartsWith("Der Ablageort ist jetzt:\n\n" + chosen + "\n\nBisherige Rechnungen wurden kopiert (1 Dateien)", boxes[1]);
            Assert.Equal("R-1", File.ReadAllText(Path.Combine(chosen, "R-1.pdf")));
            // The Excel add-in, a separate object, now reports the chosen folder, so the location
            // lives in the shared home; Cancel leaves it unchanged.
            Assert.Contains(chosen, MessageBoxes.Answer(() => excel.Run("exvArchive"), DialogResult.Cancel)[0]);
        }

        // The paths ArchiveDir rests on: the boxes each case shows, the last one's text, and
        // whether the archive folder was created.
        [Theory]
        [InlineData("cancelled", DialogResult.Yes, 1, "Hier legt Galnofen Ihre fertigen Rechnungen ab:", false)]
        [InlineData("fixed", DialogResult.Yes, 1, "Der Ablageort ist von Ihrer IT festgelegt und kann hier nicht geändert werden:", false)]
        [InlineData("conflict", DialogResult.Yes, 2, "Im neuen Ordner liegt bereits eine andere Datei mit demselben Namen.", true)]
        [InlineData("no", DialogResult.No, 1, "Hier legt Galnofen Ihre fertigen Rechnungen ab:", true)]
        [InlineData("abort", DialogResult.Cancel, 1, "Hier legt Galnofen Ihre fertigen Rechnungen ab:", false)]
        [InlineData("not found", DialogResult.Yes, 1, "Galnofen wurde nicht gefunden.", false)]
        [InlineData("unreadable", DialogResult.Yes, 1, "Der Ablageort konnte nicht gelesen werden.", false)]
        public void ArchiveErrorPaths(string situation, DialogResult answer, int count, string lastBox, bool archiveExists)
        {
            string archive = Path.Combine(Home, "Rechnungen"), chosen = Path.Combine(Data, "Ablage");
            if (situation == "fixed") Environment.SetEnvironmentVariable("GALNOFEN_ARCHIVE_FIXED", "1");
            // Setting null removes the variable for this test only, since the base constructor
            // sets it again.
            if (situation == "not found") Environment.SetEnvironmentVariable("GALNOFEN_EXE", null);
            // /bin/true stands where Galnofen.exe is expected.
            if (situation == "unreadable") Environment.SetEnvironmentVariable("GALNOFEN_EXE", "/bin/true");
            // A same-named file with different content in both folders makes the copy conflict.
            if (situation == "conflict")
            {
                Directory.CreateDirectory(archive);
                Directory.CreateDirectory(chosen);
                File.WriteAllText(Path.Combine(archive, "R-1.pdf"), "alt");
                File.WriteAllText(Path.Combine(chosen, "R-1.pdf"), "fremd");
                Environment.SetEnvironmentVariable("GALNOFEN_ARCHIVE_CHOICE", chosen);
            }

            var boxes = MessageBoxes.Answer(() => excel.Run("exvArchive"), answer);

            Assert.Equal(count, boxes.Count);
            // Only the prefix of the last box is compared, so its tail may vary.
            Assert.StartsWith(lastBox, boxes[count - 1]);
            Assert.Equal(archiveExists, Directory.Exists(archive));
            // No case may leave ablageort.txt in the home.
            Assert.False(File.Exists(Path.Combine(Home, "ablageort.txt")));
        }
    }
}
