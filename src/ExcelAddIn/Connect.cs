/*
 * Implements an Excel COM add-in that adds a ribbon tab and turns its button clicks into invoice
 * actions. OnConnection stores the host application object, which Run, BuildJson and the workbook
 * helpers reach through late-bound reflection, so those calls depend on a prior connection. Ribbon
 * callbacks named in the XML are resolved by name. OnAction reads the clicked control's id and
 * hands it to Run, which dispatches inside Ui.Run.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;
using Galnofen.Shared;

namespace Galnofen.ExcelAddIn
{
    [ComVisible(true)]
    [Guid("7C1E4A52-3B8D-4F0E-9A57-2D6B1C8E0F31")]
    [ProgId("Galnofen.ExcelAddIn")]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    public partial class Connect : IDTExtensibility2, IRibbonExtensibility
    {
        /// <summary>
        /// The getImage and onAction values must match public method names here, and each button id
        /// must equal a string that Run compares against, or the click does nothing.
        /// </summary>
        const string RibbonXml =
            "<customUI xmlns=\"http://schemas.microsoft.com/office/2009/07/customui\">"
            + "<ribbon><tabs><tab id=\"exvTab\" label=\"Galnofen\">"
            + "<group id=\"exvGroup\" label=\"E-Rechnung\">"
            + "<button id=\"exvCreate\" label=\"E-Rechnung erstellen\" size=\"large\""
            + " getImage=\"GetImage\" onAction=\"OnAction\""
            + " screentip=\"E-Rechnung erstellen\""
            + " supertip=\"Erzeugt aus diesem Blatt eine E-Rechnung (ZUGFeRD/XRechnung) in Galnofen"
            + " – aus der Galnofen-Vorlage oder aus Ihrer eigenen Rechnung.\"/>"
            + "<button id=\"exvTemplate\" label=\"Vorlage einfügen\" size=\"large\" imageMso=\"TableInsert\""
            + " onAction=\"OnAction\""
            + " screentip=\"Vorlage einfügen\""
            + " supertip=\"Legt die Blätter Rechnung und Positionen in dieser Arbeitsmappe an.\"/>"
            + "<button id=\"exvOpen\" label=\"Galnofen öffnen\" size=\"normal\" imageMso=\"FileOpen\" onAction=\"OnAction\"/>"
            + "<button id=\"exvArchive\" label=\"Ablageort festlegen\" size=\"normal\" imageMso=\"FolderOpen\" onAction=\"OnAction\""
            + " screentip=\"Ablageort festlegen\""
            + " supertip=\"Legt fest, in welchem Ordner Galnofen Ihre fertigen Rechnungen ablegt."
            + " Bisherige Rechnungen werden mitgenommen.\"/>"
            + "</group></tab></tabs></ribbon></customUI>";

        /// <summary>
        /// Host application from OnConnection. It is reset to null on disconnection, after which
        /// any call that touches it has no host.
        /// </summary>
        dynamic app;

        public void OnConnection(object application, int connectMode, object addInInst, ref Array custom)
        {
            app = application;
            // Setting the add-in's Object property lets other COM callers obtain this instance. A
            // failure is ignored so the connection still completes.
            try { addInInst.GetType().InvokeMember("Object", BindingFlags.SetProperty, null, addInInst, new object[] { this }); }
            catch { }
        }

        public void OnDisconnection(int removeMode, ref Array custom) { app = null; }
        public void OnAddInsUpdate(ref Array custom) { }
        public void OnStartupComplete(ref Array custom) { }
        public void OnBeginShutdown(ref Array custom) { }

        public string GetCustomUI(string ribbonId) { return RibbonXml; }

        public object GetImage(object control)
        {
            return Logo.Picture();
        }

        public void OnAction(object control)
        {
            string id = "";
            // If Id cannot be read, id stays empty and Run matches no branch.
            try { id = (string)control.GetType().InvokeMember("Id", BindingFlags.GetProperty, null, control, null); }
            catch { }
            Run(id);
        }

        public void Run(string id)
        {
            Ui.Run(delegate ()
            {
                if (id == "exvTemplate") { InsertTemplate(); return; }
                if (id == "exvCreate")
                {
                    // The cursor is changed only for CreateInvoice, and the finally restores it
                    // even when CreateInvoice throws. Cursor errors are swallowed so they cannot
                    // abort or mask the invoice step.
                    try { app.GetType().InvokeMember("Cursor", BindingFlags.SetProperty, null, app, new object[] { 2 }); }
                    catch { }
                    try { CreateInvoice(); }
                    finally { try { app.GetType().InvokeMember("Cursor", BindingFlags.SetProperty, null, app, new object[] { -4143 }); } catch { } }
                    return;
                }
                if (id == "exvOpen") { Handover.StartGalnofen(null); return; }
                if (id == "exvArchive") { Handover.ArchiveDir(); }
            });
        }

        public string BuildJson()
        {
            // Evaluated under Ui.Eval. Through Workbook() this may create a new workbook when none
            // is active.
            return Ui.Eval(delegate ()
            {
                return Handover.Preview(new ExcelSource(Workbook()), "excel");
            });
        }

        /// <summary>
        /// Red occupies the lowest byte, for example Rgb(0,112,192) = 0 + 28672 + 12582912 =
        /// 12611584. No clamping is done, so values above 255 spill into the next channel.
        /// </summary>
        static int Rgb(int r, int g, int b)
        {
            return r + (g * 256) + (b * 65536);
        }

        object Workbook()
        {
            object workbook = app.GetType().InvokeMember("ActiveWorkbook", BindingFlags.GetProperty, null, app, null);
            // With no active workbook, a new one from Workbooks.Add is returned instead of null.
            if (workbook == null)
                workbook = app.GetType().InvokeMember("Add", BindingFlags.InvokeMethod, null,
                    app.GetType().InvokeMember("Workbooks", BindingFlags.GetProperty, null, app, null), null);
            return workbook;
        }

        static object FindSheet(object workbook, string name)
        {
            object sheets = workbook.GetType().InvokeMember("Worksheets", BindingFlags.GetProperty, null, workbook, null);
            // Returns the first sheet whose name equals the argument using case-sensitive ==, so
            // "rechnung" will not find "Rechnung". Returns null when no sheet matches.
            foreach (object sheet in (IEnumerable)sheets)
            {
                if ((string)sheet.GetType().InvokeMember("Name", BindingFlags.GetProperty, null, sheet, null) == name)
                    return sheet;
            }
            return null;
        }
    }
}
