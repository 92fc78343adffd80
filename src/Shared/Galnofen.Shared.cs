/*
 * Hands invoice data to the separate program Galnofen.exe and lets the user view or move its
 * folder of finished invoices from a host application's menus. An invoice is built and checked by
 * InvoiceBuilder, turned into JSON, written as a uniquely named file in a per-user inbox folder,
 * and that path is passed to Galnofen.exe with --import. The folder dialog works by starting
 * Galnofen.exe in an --archive-dir mode that writes its answer to a temporary JSON file, which is
 * read back and then deleted. Ui wraps menu and button actions so that they run under en-US
 * culture and report exceptions instead of throwing them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace Galnofen.Shared
{
    /// <summary>
    /// Übergabe an Galnofen: Eingangsdatei, Start von Galnofen.exe und Ablageort.
    /// </summary>
    internal static class Handover
    {
        public const int MaxItems = 20000;
        /// <summary>
        /// Length limit enforced by Clip.
        /// </summary>
        public const int MaxText = 5000;

        /// <summary>
        /// Null becomes an empty string, and longer text is cut to its first MaxText characters.
        /// For example, a 6000-character note keeps characters 0 to 4999.
        /// </summary>
        public static string Clip(string s)
        {
            if (s == null) return "";
            return s.Length <= MaxText ? s : s.Substring(0, MaxText);
        }

        /// <summary>
        /// The fileName key is left out entirely when the name is null or empty, rather than being
        /// stored empty.
        /// </summary>
        public static Dictionary<string, object> NewDocument(string source, string fileName)
        {
            var root = new Dictionary<string, object>();
            root["schema"] = "galnofen-document/1";
            root["source"] = source;
            if (!string.IsNullOrEmpty(fileName)) root["fileName"] = fileName;
            return root;
        }

        public static string ToJson(Dictionary<string, object> root)
        {
            // This raises the serializer's size limit to 16 × 1024 × 1024 = 16,777,216 characters.
            // Larger output makes Serialize throw InvalidOperationException.
            var ser = new JavaScriptSerializer { MaxJsonLength = 16 * 1024 * 1024 };
            return ser.Serialize(root);
        }

        /// <summary>
        /// Runs the same build as Submit but returns text instead of handing anything over. On
        /// success the text is the JSON; otherwise it is the error list after a "FEHLER:" line,
        /// which lets the caller tell the two apart.
        /// </summary>
        public static string Preview(IInvoiceSource src, string source)
        {
            var errors = new List<string>();
            var root = InvoiceBuilder.Build(src, source, errors);
            return errors.Count == 0 ? ToJson(root) : "FEHLER:\n" + string.Join("\n", errors.ToArray());
        }

        /// <summary>
        /// If Build reports any error, nothing is written and Galnofen is not started. The user
        /// instead sees each error as one bullet line.
        /// </summary>
        public static void Submit(IInvoiceSource src, string source)
        {
            var errors = new List<string>();
            var root = InvoiceBuilder.Build(src, source, errors);
            if (errors.Count > 0)
            {
                MessageBox.Show("Bitte ergänzen Sie noch:\n\n• " + string.Join("\n• ", errors.ToArray()),
                    "Galnofen – Angaben unvollständig", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            StartGalnofen(WriteInbox(ToJson(root)));
        }

        /// <summary>
        /// Skips InvoiceBuilder validation and sends the given dictionary as it is, for example one
        /// created with NewDocument.
        /// </summary>
        public static void SubmitDocument(Dictionary<string, object> document)
        {
            StartGalnofen(WriteInbox(ToJson(document)));
        }

        private static string WriteInbox(string json)
        {
            // The inbox lives under the user's local application data folder; CreateDirectory does
            // nothing if it already exists.
            var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Galnofen", "inbox");
            Directory.CreateDirectory(dir);
            // Local time to the second, plus the first six hex characters of a new GUID, so two
            // submissions within the same second still get different names.
            var file = Path.Combine(dir, DateTime.Now.ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture) + "-" + Guid.NewGuid().ToString("N").Substring(0, 6) + ".json");
            // UTF-8 without a byte order mark.
            File.WriteAllText(file, json, new UTF8Encoding(false));
            return file;
        }

        /// <summary>
        /// Search order: the GALNOFEN_EXE variable, then next to this assembly, then one and two
        /// folders above it, then the per-user Programs\Galnofen folder. The first existing file
        /// wins, and null means none was found.
        /// </summary>
        private static string FindGalnofen()
        {
            var env = Environment.GetEnvironmentVariable("GALNOFEN_EXE");
            // An GALNOFEN_EXE that names a file that does not exist is ignored, and the normal
            // search follows.
            if (!string.IsNullOrEmpty(env) && File.Exists(env)) return env;
            var dir = Path.GetDirectoryName(typeof(Handover).Assembly.Location);
            var candidates = new[] { Path.Combine(dir, "Galnofen.exe"), Path.Combine(dir, @"..\Galnofen.exe"), Path.Combine(dir, @"..\..\Galnofen.exe"), Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Programs\Galnofen\Galnofen.exe") };
            // GetFullPath resolves the ..\ parts, so callers get an absolute path without them.
            foreach (var c in candidates) if (File.Exists(c)) return Path.GetFullPath(c);
            return null;
        }

        // ---------- Ablageort ändern ----------

        public static void ArchiveDir()
        {
            // First asks Galnofen for the current folder. Only if it is not fixed does it offer to
            // open the folder or choose a new one.
            var exe = FindGalnofen();
            if (exe == null)
            {
                MessageBox.Show("Galnofen wurde nicht gefunden.", "Galnofen",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            var info = RunArchiveMode(exe, "info");
            if (info == null)
            {
                MessageBox.Show("Der Ablageort konnte nicht gelesen werden.",
                    "Galnofen – Ablageort", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            var path = Text(info, "path");
            // Flag accepts only a real boolean true, so a missing or malformed "fixed" value
            // allows a change.
            if (Flag(info, "fixed"))
            {
                MessageBox.Show("Der Ablageort ist von Ihrer IT festgelegt und kann hier nicht geändert werden:\n\n" + path,
                    "Galnofen – Ablageort", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            var choice = MessageBox.Show(
                "Hier legt Galnofen Ihre fertigen Rechnungen ab:\n\n" + path +
                "\n\nJa = anderen Ordner wählen\nNein = Ordner im Explorer öffnen\nAbbrechen = nichts ändern",
                "Galnofen – Ablageort", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
            if (choice == DialogResult.No)
            {
                // The folder is created first so Explorer has something to open. Any failure here
                // is ignored silently.
                try { Directory.CreateDirectory(path); Process.Start("explorer.exe", "\"" + path + "\""); } catch { }
                return;
            }
            // Cancel, or closing the dialog, leaves everything unchanged.
            if (choice != DialogResult.Yes) return;
            var result = RunArchiveMode(exe, "choose");
            if (result == null)
            {
                MessageBox.Show("Der Ablageort konnte nicht geändert werden.",
                    "Galnofen – Ablageort", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // Text yields "" for a missing key, so an answer without "error" counts as success.
            // "cancelled" means the user closed the folder dialog and needs no message.
            var error = Text(result, "error");
            if (error == "cancelled") return;
            if (error != "")
            {
                MessageBox.Show(ArchiveError(error) + "\n\nDer Ablageort wurde nicht geändert.",
                    "Galnofen – Ablageort", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            MessageBox.Show("Der Ablageort ist jetzt:\n\n" + Text(result, "path") +
                "\n\nBisherige Rechnungen wurden kopiert (" + Text(result, "copied") + " Dateien) und geprüft. " +
                "Neue Rechnungen werden hier abgelegt. Die Dateien im bisherigen Ordner bleiben unverändert.",
                "Galnofen – Ablageort", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Maps Galnofen's error codes to user messages; an unknown code is shown with the raw code
        /// in parentheses.
        /// </summary>
        private static string ArchiveError(string code)
        {
            switch (code)
            {
                case "archive-fixed": return "Der Ablageort ist von Ihrer IT festgelegt.";
                case "archive-same": return "Dieser Ordner ist bereits der Ablageort.";
                case "archive-nested": return "Der neue Ordner darf nicht innerhalb des bisherigen Ordners liegen (und umgekehrt).";
                case "archive-conflict": return "Im neuen Ordner liegt bereits eine andere Datei mit demselben Namen. Es wird nichts überschrieben. Bitte einen leeren Ordner wählen.";
                case "archive-verify": return "Die kopierten Rechnungen haben die Prüfung nicht bestanden.";
                case "archive-root": return "Bitte keinen ganzen Datenträger wählen, sondern einen Ordner darauf.";
                case "archive-write": return "In den gewählten Ordner kann nicht geschrieben werden.";
                case "archive-dialog": return "Der Ordnerdialog von Windows konnte nicht geöffnet werden.";
                default: return "Der Ablageort konnte nicht geändert werden (" + code + ").";
            }
        }

        /// <summary>
        /// A missing key or null value gives "". Other values are formatted with invariant culture,
        /// so 3.5 becomes "3.5" under any user locale.
        /// </summary>
        private static string Text(Dictionary<string, object> d, string key)
        {
            object value;
            return d.TryGetValue(key, out value) && value != null
                ? Convert.ToString(value, CultureInfo.InvariantCulture) : "";
        }

        /// <summary>
        /// Only a stored bool true counts; a string "true" or the number 1 gives false.
        /// </summary>
        private static bool Flag(Dictionary<string, object> d, string key)
        {
            object value;
            return d.TryGetValue(key, out value) && value is bool && (bool)value;
        }

        /// <summary>Galnofen.exe --archive-dir info|choose ERGEBNISDATEI.</summary>
        private static Dictionary<string, object> RunArchiveMode(string exe, string action)
        {
            // A random eight-hex-character name keeps concurrent runs from sharing one result
            // file.
            var stateDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Galnofen", "state");
            var resultFile = Path.Combine(stateDir, "archiv-ergebnis-" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".json");
            try
            {
                Directory.CreateDirectory(stateDir);
                // The result path is quoted because the local application data path may contain
                // spaces.
                var psi = new ProcessStartInfo(exe, "--archive-dir " + action + " \"" + resultFile + "\"");
                psi.UseShellExecute = false;
                psi.CreateNoWindow = true;
                using (var p = Process.Start(psi))
                {
                    // 'choose' wartet auf den Ordnerdialog; der Mensch schaut ihn an.
                    if (!p.WaitForExit(action == "info" ? 30000 : 600000))
                    {
                        // The wait limit is 30 seconds for info and 10 minutes for choose. On
                        // timeout the process is killed and null is returned, which callers report
                        // as failure.
                        try { p.Kill(); } catch { }
                        return null;
                    }
                }
                // No result file, or JSON that is not an object, also yields null. The finally
                // block deletes the file in every case, including timeouts and exceptions.
                if (!File.Exists(resultFile)) return null;
                return new JavaScriptSerializer().DeserializeObject(File.ReadAllText(resultFile, Encoding.UTF8)) as Dictionary<string, object>;
            }
            catch { return null; }
            finally { try { File.Delete(resultFile); } catch { } }
        }

        /// <summary>
        /// With a null importFile, Galnofen is just started without arguments. If Galnofen is not
        /// found, the message shows where the inbox file lies so the data can still be reached.
        /// </summary>
        public static void StartGalnofen(string importFile)
        {
            var exe = FindGalnofen();
            if (exe == null)
            {
                MessageBox.Show("Galnofen wurde nicht gefunden." + (importFile != null ? "\n\nDie Rechnungsdaten liegen hier:\n" + importFile : ""),
                    "Galnofen", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            var psi = new ProcessStartInfo(exe);
            if (importFile != null) psi.Arguments = "--import \"" + importFile + "\"";
            // Runs Galnofen from its own folder. Process.Start returns without waiting for it to
            // exit.
            psi.WorkingDirectory = Path.GetDirectoryName(exe);
            Process.Start(psi);
        }
    }

    /// <summary>
    /// Rahmen von Menüpunkten und Buttons.
    /// </summary>
    internal static class Ui
    {
        /// <summary>
        /// Switches the thread to en-US for the action and restores the previous culture in
        /// finally, even after an exception. Exceptions are shown to the user rather than passed
        /// on. A TargetInvocationException is unwrapped so the message comes from the inner
        /// exception.
        /// </summary>
        public static void Run(Action action)
        {
            var restore = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            try { action(); }
            catch (Exception e)
            {
                var inner = (e is System.Reflection.TargetInvocationException) && e.InnerException != null ? e.InnerException : e;
                MessageBox.Show("Die Aktion konnte nicht ausgeführt werden:\n\n" + inner.Message, "Galnofen",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally { Thread.CurrentThread.CurrentCulture = restore; }
        }

        /// <summary>
        /// Works like Run but returns the function's string. A failure is returned as text starting
        /// with "AUSNAHME:" followed by the message and stack trace, so the caller never sees an
        /// exception.
        /// </summary>
        public static string Eval(Func<string> func)
        {
            var restore = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            try { return func(); }
            catch (Exception e) {
                var ex = (e is System.Reflection.TargetInvocationException) && e.InnerException != null ? e.InnerException : e;
                return "AUSNAHME: " + ex.Message + "\n" + ex.StackTrace;
            }
            finally { Thread.CurrentThread.CurrentCulture = restore; }
        }
    }
}
