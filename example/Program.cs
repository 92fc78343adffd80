// The example plays the Office host: it loads an add-in into the stand-in Excel or Word, shows
// its ribbon, types what a user would type and clicks the ribbon's buttons.
//   Galnofen.Example excel|word STEP...
// A step is a button id (exvTemplate, exvCreate, exvOpen, exvArchive), json or documentjson (what
// the add-in object's BuildJson / BuildDocumentJson give), or what is typed:
//   Excel: NAME=TEXT, TEXT typed into the cell NAME (A1, Sheet!A1 or a workbook name);
//   Word:  TAG=TEXT into the content control tagged TAG; body:TEXT, header:TEXT, footer:TEXT,
//          textbox:TEXT add that text; row:A|B|C adds a row to the last table (a new table at
//          the end where there is none).
// Message boxes are the add-in's own and wait for a click.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

public static class Program
{
    static int Main(string[] args)
    {
        bool word = args.Length > 0 && args[0] == "word";
        if (args.Length == 0 || !word && args[0] != "excel")
        {
            Console.Error.WriteLine("Aufruf: Galnofen.Example excel|word SCHRITT...");
            return 2;
        }
        var excel = word ? null : new Excel.Application();
        var wordApp = word ? new Word.Application() : null;
        dynamic addIn = word ? new Galnofen.WordAddIn.Connect() : (object)new Galnofen.ExcelAddIn.Connect();
        var comAddIn = new Office.COMAddIn();
        Array custom = new object[0];
        addIn.OnConnection((object)excel ?? wordApp, 0, comAddIn, ref custom);

        XNamespace ui = "http://schemas.microsoft.com/office/2009/07/customui";
        string ribbon = addIn.GetCustomUI(word ? "Microsoft.Word.Document" : "Microsoft.Excel.Workbook");
        var buttons = XDocument.Parse(ribbon).Descendants(ui + "button").ToList();
        foreach (var button in buttons)
        {
            string getImage = (string)button.Attribute("getImage");
            Console.WriteLine("Menüband: " + button.Attribute("id").Value + " „" + button.Attribute("label").Value + "“"
                + (getImage == null ? "" : ", Bild: " + (Callback(addIn, getImage, button.Attribute("id").Value) ?? "keins")));
        }

        foreach (string step in args.Skip(1))
        {
            Console.WriteLine("> " + step);
            var button = buttons.FirstOrDefault(b => b.Attribute("id").Value == step);
            int eq = step.IndexOf('=');
            if (button != null) Callback(addIn, button.Attribute("onAction").Value, step);
            else if (step == "json") Console.WriteLine(((dynamic)comAddIn.Object).BuildJson());
            else if (step == "documentjson") Console.WriteLine(((dynamic)comAddIn.Object).BuildDocumentJson());
            else if (word && Type(wordApp.ActiveDocument, step)) { }
            else if (!word && eq > 0) Cell(excel, step.Substring(0, eq)).Value2 = step.Substring(eq + 1);
            else
            {
                Console.Error.WriteLine("Unbekannter Schritt: " + step);
                return 2;
            }
        }
        addIn.OnDisconnection(0, ref custom);
        return 0;
    }

    // A ribbon callback, called as Office calls it: with the control whose Id is the button id.
    static object Callback(object addIn, string method, string id)
    {
        return addIn.GetType().GetMethod(method).Invoke(addIn, new object[] { new Office.RibbonControl(id) });
    }

    // The cell NAME: A1, Sheet!A1 or a workbook name.
    public static Excel.Range Cell(Excel.Application excel, string name)
    {
        var book = excel.ActiveWorkbook;
        int bang = name.IndexOf('!');
        if (bang > 0) return book.Worksheets.Cast<Excel.Worksheet>().First(s => s.Name == name.Substring(0, bang)).Range[name.Substring(bang + 1)];
        return Regex.IsMatch(name, "^[A-Za-z]{1,3}[0-9]+$") ? excel.ActiveSheet.Range[name] : book.Names.Item(name).RefersToRange;
    }

    // A Word step typed into the document; false for one that is none.
    public static bool Type(Word.Document doc, string step)
    {
        string kind = new[] { "body", "header", "footer", "textbox", "row" }.FirstOrDefault(k => step.StartsWith(k + ":"));
        string text = kind == null ? null : step.Substring(kind.Length + 1);
        int eq = step.IndexOf('=');
        if (kind == "body" || kind == "header" || kind == "footer")
        {
            var section = doc.Sections.Item(1);
            var range = kind == "body" ? doc.Content : (kind == "header" ? section.Headers : section.Footers).Item(1).Range;
            range.Collapse(0);
            range.InsertAfter(text);
            range.InsertParagraphAfter();
        }
        else if (kind == "textbox") doc.Shapes.AddTextbox(1, 0, 0, 200, 50).TextFrame.TextRange.Text = text;
        else if (kind == "row")
        {
            string[] cells = text.Split('|');
            var table = doc.Tables.Cast<Word.Table>().LastOrDefault();
            if (table != null) table.Rows.Add();
            else
            {
                var end = doc.Content;
                end.Collapse(0);
                table = doc.Tables.Add(end, 1, cells.Length);
            }
            for (int i = 0; i < cells.Length; i++) table.Cell(table.Rows.Count, i + 1).Range.Text = cells[i];
        }
        else if (eq > 0) doc.SelectContentControlsByTag(step.Substring(0, eq)).Item(1).Range.Text = step.Substring(eq + 1);
        else return false;
        return true;
    }
}
