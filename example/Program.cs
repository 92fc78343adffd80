// The example plays the Office host: it loads an add-in into the stand-in Excel, shows its
// ribbon, types what a user would type and clicks the ribbon's buttons.
//   Galnofen.Example excel STEP...
// A step is a button id (exvTemplate, exvCreate, exvOpen, exvArchive), json or documentjson (what
// the add-in object's BuildJson / BuildDocumentJson give), or NAME=TEXT: TEXT typed into the cell
// NAME (A1, Sheet!A1 or a workbook name). Message boxes are the add-in's own and wait for a click.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length == 0 || args[0] != "excel")
        {
            Console.Error.WriteLine("Aufruf: Galnofen.Example excel SCHRITT...");
            return 2;
        }
        var excel = new Excel.Application();
        dynamic addIn = new Galnofen.ExcelAddIn.Connect();
        var comAddIn = new Office.COMAddIn();
        Array custom = new object[0];
        addIn.OnConnection(excel, 0, comAddIn, ref custom);

        XNamespace ui = "http://schemas.microsoft.com/office/2009/07/customui";
        var buttons = XDocument.Parse((string)addIn.GetCustomUI("Microsoft.Excel.Workbook")).Descendants(ui + "button").ToList();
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
            else if (eq > 0) Cell(excel, step.Substring(0, eq)).Value2 = step.Substring(eq + 1);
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

    static Excel.Range Cell(Excel.Application excel, string name)
    {
        var book = excel.ActiveWorkbook;
        int bang = name.IndexOf('!');
        if (bang > 0) return book.Worksheets.Cast<Excel.Worksheet>().First(s => s.Name == name.Substring(0, bang)).Range[name.Substring(bang + 1)];
        return Regex.IsMatch(name, "^[A-Za-z]{1,3}[0-9]+$") ? excel.ActiveSheet.Range[name] : book.Names.Item(name).RefersToRange;
    }
}
