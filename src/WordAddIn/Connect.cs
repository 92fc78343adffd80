/*
 * Adds a Word COM add-in with a "Galnofen" ribbon tab of four buttons and routes their clicks to
 * invoice actions. Word calls OnConnection first, which stores the application object in app; the
 * other members read it until OnDisconnection clears it. A click reaches OnAction, which reads the
 * button id and passes it to Run. Run does its work inside Ui.Run. BuildJson and
 * InsertTemplateForTest use Ui.Eval, which returns a string to the caller.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Galnofen.WordAddIn;

// Der Galnofen-Tab in Word.
[ComVisible(true), Guid("98D8CA25-12FE-4938-A385-4A7BF69C837E"), ProgId("Galnofen.WordAddIn"),
 ClassInterface(ClassInterfaceType.AutoDispatch)]
public partial class Connect : Galnofen.Shared.IDTExtensibility2, Galnofen.Shared.IRibbonExtensibility
{
    /// <summary>
    /// The callback names GetImage and OnAction must match the public methods below, and the button
    /// ids must match the strings that Run compares. Only exvCreate uses getImage for a custom
    /// picture; the other buttons use built-in imageMso icons.
    /// </summary>
    private const string RibbonXml =
        "<customUI xmlns=\"http://schemas.microsoft.com/office/2009/07/customui\">" +
        "<ribbon><tabs><tab id=\"exvTab\" label=\"Galnofen\">" +
        "<group id=\"exvGroup\" label=\"E-Rechnung\">" +
        "<button id=\"exvCreate\" label=\"E-Rechnung erstellen\" size=\"large\" getImage=\"GetImage\" " +
            "onAction=\"OnAction\" screentip=\"E-Rechnung erstellen\" " +
            "supertip=\"Erzeugt aus diesem Dokument eine E-Rechnung " +
            "(ZUGFeRD/XRechnung) in Galnofen – aus dem Galnofen-Formular oder aus Ihrer eigenen " +
            "Rechnung.\"/>" +
        "<button id=\"exvTemplate\" label=\"Vorlage einfügen\" size=\"large\" imageMso=\"TableInsert\" " +
            "onAction=\"OnAction\" screentip=\"Vorlage einfügen\" " +
            "supertip=\"Legt ein Rechnungsformular mit Eingabefeldern und Positionstabelle an.\"/>" +
        "<button id=\"exvOpen\" label=\"Galnofen öffnen\" size=\"normal\" imageMso=\"FileOpen\" " +
            "onAction=\"OnAction\"/>" +
        "<button id=\"exvArchive\" label=\"Ablageort festlegen\" size=\"normal\" " +
            "imageMso=\"FolderOpen\" onAction=\"OnAction\" " +
            "screentip=\"Ablageort festlegen\" " +
            "supertip=\"Legt fest, in welchem Ordner Galnofen Ihre fertigen Rechnungen ablegt. " +
            "Bisherige Rechnungen werden mitgenommen.\"/>" +
        "</group></tab></tabs></ribbon></customUI>";

    private const string LinesTitle = "Galnofen-Positionen";
    /// <summary>
    /// Word enumeration values are written as plain ints so they can be passed through late-bound
    /// dynamic calls.
    /// </summary>
    private const int wdCollapseEnd = 0;
    private const int wdCharacter = 1;
    private const int wdContentControlText = 1;
    private const int wdContentControlDropdownList = 4;
    private const int wdContentControlDate = 6;
    private const int wdAlignParagraphRight = 2;
    private const int wdColorAutomatic = -16777216;
    private const int wdLanguageGerman = 1031;

    /// <summary>
    /// Holds the late-bound Word Application. It is null before OnConnection and after
    /// OnDisconnection.
    /// </summary>
    private dynamic? app;

    public void OnConnection(object application, int connectMode,
        object addInInst, ref Array? custom)
    {
        app = application;
        // Setting Object exposes this instance to COM callers through the add-in object. Any
        // failure is ignored so that loading still completes.
        try { ((dynamic)addInInst).Object = this; }
        catch { }
    }
    public void OnDisconnection(int removeMode, ref Array? custom) { app = null; }
    public void OnAddInsUpdate(ref Array custom) { }
    public void OnStartupComplete(ref Array custom) { }
    public void OnBeginShutdown(ref Array custom) { }

    // ----- IRibbonExtensibility -----

    public string GetCustomUI(string ribbonId) => RibbonXml;

    public object GetImage(object control) => Galnofen.Shared.Logo.Picture();

    public void OnAction(object control)
    {
        string id = "";
        // The ribbon control is read late-bound through reflection. If reading Id fails, id stays
        // empty and Run matches no branch, so nothing happens.
        try { id = (string)control.GetType().InvokeMember("Id",
            BindingFlags.GetProperty, null, control, null); }
        catch { }
        Run(id);
    }

    /// <summary>
    /// Unknown ids fall through every check and do nothing. Because Run is public, actions can be
    /// triggered without a ribbon click.
    /// </summary>
    public void Run(string id)
    {
        Galnofen.Shared.Ui.Run(() =>
        {
            if (id == "exvTemplate") { InsertTemplate(); return; }
            if (id == "exvCreate")
            {
                // Cursor 0 is Word's wait cursor; the finally block always resets it to 2, the
                // normal cursor, even when CreateInvoice throws.
                try { app.System.Cursor = 0; } catch { }
                try { CreateInvoice(); }
                finally { try { app.System.Cursor = 2; } catch { } }
                return;
            }
            if (id == "exvOpen") { Galnofen.Shared.Handover.StartGalnofen(null); return; }
            if (id == "exvArchive") { Galnofen.Shared.Handover.ArchiveDir(); }
        });
    }

    public string BuildJson() => Galnofen.Shared.Ui.Eval(delegate
    {
        // Documents.Count is checked first because Word's ActiveDocument raises an error when no
        // document is open.
        if (app.Documents.Count == 0) return "FEHLER:\nKein Dokument geöffnet.";
        return Galnofen.Shared.Handover.Preview(new WordSource(app.ActiveDocument), "word");
    });

    public string InsertTemplateForTest() => Galnofen.Shared.Ui.Eval(delegate
    { InsertTemplate(); return "OK"; });

    /// <summary>
    /// Packs the colour the way Word expects, with red in the lowest byte. For example, Rgb(1,2,3)
    /// = 1 + 512 + 196608 = 197121.
    /// </summary>
    private static int Rgb(int r, int g, int b)
    {
        return r + g * 256 + b * 65536;
    }

    /// <summary>
    /// Returns the first content control with this tag. Word collections start at index 1. When no
    /// control has the tag, the method returns null.
    /// </summary>
    private static dynamic FindControl(dynamic document, string tag)
    {
        dynamic controls = document.SelectContentControlsByTag(tag);
        if (!(controls.Count > 0)) return null;
        return controls.Item(1);
    }

    /// <summary>
    /// A control tagged Verk_Name is taken as the sign that the template form is present.
    /// </summary>
    private static bool HasTemplate(object doc)
    {
        return FindControl(doc, "Verk_Name") != null;
    }
}
