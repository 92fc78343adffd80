/*
 * Adds an invoice template to the current workbook unless a sheet named "Rechnung" already exists,
 * in which case that sheet is activated and the user is told. Otherwise it writes a hidden lookup
 * sheet, then builds the positions and invoice sheets through helper methods, leaving the invoice
 * sheet active.
 */
using System.Windows.Forms;

namespace Galnofen.ExcelAddIn
{
    public partial class Connect : Shared.IDTExtensibility2, Shared.IRibbonExtensibility
    {
        private void InsertTemplate()
        {
            dynamic wb = Workbook();
            dynamic existing = FindSheet(wb, "Rechnung");
            // Returning here also avoids giving a second sheet the name "Rechnung", which Excel
            // rejects.
            if (existing != null)
            {
                existing.Activate();
                MessageBox.Show("Die Vorlage ist in dieser Arbeitsmappe bereits vorhanden.",
                    "Galnofen", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // The finally block turns screen updating back on even if building a sheet throws.
            app.ScreenUpdating = false;
            try
            {
                dynamic sheet = wb.Worksheets.Add();
                sheet.Name = "Listen";
                string[] labels = Shared.InvoiceForm.UnitLabels;
                for (int r = 0; r < labels.Length; r++) sheet.Cells[r + 1, 1].Value2 = labels[r];
                string[][] dropdowns = {
                    Shared.InvoiceForm.ListValues("JaNein"),
                    Shared.InvoiceForm.ListValues("Empfaenger"),
                    Shared.InvoiceForm.ListValues("Format")
                };
                for (int c = 0; c < dropdowns.Length; c++)
                    for (int i = 0; i < dropdowns[c].Length; i++) sheet.Cells[i + 1, c + 2].Value2 = dropdowns[c][i];
                string[] categories = Shared.InvoiceForm.Categories;
                for (int h = 0; h < categories.Length; h++) sheet.Cells[h + 1, 5].Value2 = categories[h];
                // A value of 0 corresponds to Excel's xlSheetHidden.
                sheet.Visible = 0;

                dynamic positions = wb.Worksheets.Add();
                positions.Name = "Positionen";
                BuildPositions(wb, positions);

                dynamic invoice = wb.Worksheets.Add();
                invoice.Name = "Rechnung";
                BuildInvoiceSheet(wb, invoice);
                invoice.Activate();
                invoice.Range["B4"].Select();
            }
            finally { app.ScreenUpdating = true; }
        }
    }
}
