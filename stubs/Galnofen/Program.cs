// Stand-in for the Galnofen desktop program (Galnofen.exe), which is not part of this project.
// It answers only the three forms the add-ins' Handover starts it in:
//   Galnofen.exe                                    (a bare start)
//   Galnofen.exe --import FILE                      (an invoice or document from the inbox)
//   Galnofen.exe --archive-dir info|choose RESULTFILE
// Every start is appended to LocalApplicationData/Galnofen/galnofen.log and printed.
// The folder dialog of "choose" is answered by the setting GALNOFEN_ARCHIVE_CHOICE, and
// GALNOFEN_ARCHIVE_FIXED stands for an archive folder fixed by the IT.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.Script.Serialization;

static class Program
{
    static readonly string Home = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Galnofen");
    static readonly string Settings = Path.Combine(Home, "ablageort.txt");

    static int Main(string[] args)
    {
        Directory.CreateDirectory(Home);
        string line = ("Galnofen " + string.Join(" ", args)).TrimEnd();
        File.AppendAllText(Path.Combine(Home, "galnofen.log"), line + Environment.NewLine);
        Console.WriteLine(line);
        if (args.Length == 2 && args[0] == "--import") return Import(args[1]);
        if (args.Length == 3 && args[0] == "--archive-dir")
        {
            var result = args[1] == "info" ? Info() : Choose();
            File.WriteAllText(args[2], new JavaScriptSerializer().Serialize(result), new UTF8Encoding(false));
        }
        return 0;
    }

    static int Import(string file)
    {
        if (!File.Exists(file)) { Console.WriteLine("Importdatei nicht gefunden: " + file); return 1; }
        Dictionary<string, object> root;
        try { root = new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.DeserializeObject(File.ReadAllText(file, Encoding.UTF8)) as Dictionary<string, object>; }
        catch (ArgumentException) { root = null; }
        if (root == null) { Console.WriteLine("Importdatei ist kein gültiges JSON-Objekt: " + file); return 1; }
        var invoice = Get(root, "invoice") as Dictionary<string, object>;
        var counts = new[] { "lines", "cells", "blocks" }
            .Select(key => new { key, items = (key == "lines" && invoice != null ? Get(invoice, key) : Get(root, key)) as ICollection })
            .Where(c => c.items != null).Select(c => c.items.Count + " " + c.key);
        Console.WriteLine("Import: schema " + Get(root, "schema") + ", source " + Get(root, "source") + ", " + string.Join(", ", counts));
        return 0;
    }

    static Dictionary<string, object> Info()
    {
        return new Dictionary<string, object> { { "path", ArchiveDir() }, { "fixed", Fixed() } };
    }

    static Dictionary<string, object> Choose()
    {
        string choice = Environment.GetEnvironmentVariable("GALNOFEN_ARCHIVE_CHOICE");
        if (string.IsNullOrEmpty(choice)) return Answer("error", "cancelled");
        if (Fixed()) return Answer("error", "archive-fixed");
        string old = Full(ArchiveDir()), chosen = Full(choice);
        if (old == chosen) return Answer("error", "archive-same");
        if (chosen.StartsWith(old + Path.DirectorySeparatorChar) || old.StartsWith(chosen + Path.DirectorySeparatorChar))
            return Answer("error", "archive-nested");
        var files = Directory.Exists(old) ? Directory.GetFiles(old, "*", SearchOption.AllDirectories).Select(f => f.Substring(old.Length + 1)).ToList() : new List<string>();
        if (files.Any(f => File.Exists(Path.Combine(chosen, f)))) return Answer("error", "archive-conflict");
        try
        {
            Directory.CreateDirectory(chosen);
            string probe = Path.Combine(chosen, ".galnofen-probe");
            File.WriteAllText(probe, "");
            File.Delete(probe);
        }
        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) { return Answer("error", "archive-write"); }
        foreach (string f in files)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(chosen, f)));
            File.Copy(Path.Combine(old, f), Path.Combine(chosen, f));
        }
        if (files.Any(f => !File.ReadAllBytes(Path.Combine(old, f)).SequenceEqual(File.ReadAllBytes(Path.Combine(chosen, f)))))
            return Answer("error", "archive-verify");
        File.WriteAllText(Settings, chosen);
        return new Dictionary<string, object> { { "path", chosen }, { "copied", files.Count } };
    }

    static string ArchiveDir()
    {
        return File.Exists(Settings) ? File.ReadAllText(Settings).Trim() : Path.Combine(Home, "Rechnungen");
    }

    static bool Fixed()
    {
        return !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GALNOFEN_ARCHIVE_FIXED"));
    }

    static string Full(string dir)
    {
        return Path.GetFullPath(dir).TrimEnd(Path.DirectorySeparatorChar);
    }

    static Dictionary<string, object> Answer(string key, object value)
    {
        return new Dictionary<string, object> { { key, value } };
    }

    static object Get(Dictionary<string, object> d, string key)
    {
        object value;
        return d.TryGetValue(key, out value) ? value : null;
    }
}
