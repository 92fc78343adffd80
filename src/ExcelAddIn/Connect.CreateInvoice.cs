/*
 * Sends an invoice request onward from the workbook: one with a "Rechnung" sheet and a "Verk_Name"
 * name goes to Handover whole, otherwise the active sheet is read and submitted. If that sheet is
 * blank, the user is offered the template instead. BuildDocumentJson reads the active sheet the
 * same way.
 */
using System;
using System.Windows.Forms;
using Galnofen.Shared;

namespace Galnofen.ExcelAddIn
{
    public partial class Connect : IDTExtensibility2, IRibbonExtensibility
    {
        private void CreateInvoice()
        {
            dynamic workbook = Workbook();
            // Both checks must pass, so a "Rechnung" sheet without the name falls through to the
            // active sheet.
            if (FindSheet(workbook, "Rechnung") != null && HasNames(workbook))
            { Handover.Submit(new ExcelSource(workbook), "excel"); return; }
            dynamic active = app.ActiveSheet;
            if (active == null || this.IsEmpty(active))
            {
                if (MessageBox.Show("Dieses Blatt ist leer.\n\nJetzt die Galnofen-Rechnungsvorlage einfügen?",
                        "Galnofen", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                { this.InsertTemplate(); }
                return;
            }
            Handover.SubmitDocument(ReadSheet(workbook, active));
        }

        public string BuildDocumentJson()
        {
            return Ui.Eval(() => Handover.ToJson(ReadSheet(this.Workbook(), app.ActiveSheet)));
        }

        private static bool HasNames(dynamic workbook)
        {
            // Any exception from the lookup yields false.
            try { return workbook.Names.Item("Verk_Name") != null; } catch { return false; }
        }

        private bool IsEmpty(dynamic sheet)
        {
            // Read like ReadSheet reads it: Value2 of the used range, a 2-D array or one value.
            object values = sheet.UsedRange.Value2;
            // A scalar is wrapped so that a single value is scanned too.
            foreach (object value in values as Array ?? new[] { values })
                if (!IsBlank(value)) return false;
            return true;
        }
    }
}
