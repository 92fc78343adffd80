/*
 * Builds the invoice entry sheet by walking InvoiceForm.Layout from row 4: each string item starts
 * a colored section header row, and every other item is cast to Field and becomes one labeled,
 * formatted input row. Each input cell is registered as a workbook name pointing into a sheet
 * called Rechnung, so ws must carry that name for the names to reach these cells.
 */
using System;
using Galnofen.Shared;

namespace Galnofen.ExcelAddIn
{
    public partial class Connect : IDTExtensibility2, IRibbonExtensibility
    {
        // Builds the invoice entry sheet: labels in column A, input cells in column B
        // (each registered as a workbook name), hints in column C.
        private void BuildInvoiceSheet(dynamic wb, dynamic ws)
        {
            // Gridlines are hidden on the active window, so ws should be the active sheet when
            // this runs.
            app.ActiveWindow.DisplayGridlines = false;
            ws.Columns["A"].ColumnWidth = 34;
            ws.Columns["B"].ColumnWidth = 40;
            ws.Columns["C"].ColumnWidth = 62;
            ws.Range["A1"].Value2 = "Rechnung für Galnofen";
            dynamic font = ws.Range["A1"].Font; font.Size = 20; font.Bold = true; font.Color = Rgb(67, 48, 196);
            ws.Range["A2"].Value2 = "Füllen Sie die Felder (* = Pflicht) und die Positionen aus. Dann im Reiter „Galnofen“ auf „E-Rechnung erstellen“ klicken.";
            ws.Range["A2"].Font.Color = Rgb(109, 105, 144);

            int row = 4;
            foreach (object item in InvoiceForm.Layout)
            {
                string header = item as string;
                if (header != null)
                {
                    // Example: header at row 4 and fields in rows 5–7 leave row at 8; the next
                    // header moves to 9, keeping row 8 blank.
                    if (row > 4) row++;     // a blank row before each further section
                    dynamic range = ws.Range["A" + row, "C" + row];
                    range.Interior.Color = Rgb(67, 48, 196);
                    range.Font.Color = Rgb(255, 255, 255);
                    range.Font.Bold = true;
                    ws.Range["A" + row].Value2 = header;
                    row++;
                    continue;
                }

                // Any Layout item that is not a string must be a Field, or this cast throws.
                Field f = (Field)item;
                ws.Range["A" + row].Value2 = f.Label + (f.Required ? " *" : "");
                dynamic input = ws.Range["B" + row];
                input.Interior.Color = Rgb(243, 241, 254);
                input.Borders.LineStyle = 1;                 // xlContinuous
                input.Borders.Color = Rgb(201, 194, 251);
                input.HorizontalAlignment = -4131;           // xlLeft
                // Text format keeps entries such as leading-zero numbers exactly as typed.
                if (f.Date) input.NumberFormatLocal = LocalDateFormat(); else input.NumberFormat = "@";
                if (f.Default.Length > 0) input.Value2 = f.Default;          // preset value
                // Overrides any default with today's OLE date serial, which the date format
                // displays.
                if (f.Date && f.Name == "Re_Datum") input.Value2 = DateTime.Today.ToOADate(); // today, editable
                // With no list, or when ListRange returns null, the cell gets no validation.
                string code = f.List == null ? null : ListRange(f.List);
                if (code != null) input.Validation.Add(3, 1, 1, code);       // xlValidateList / xlValidAlertStop / xlBetween
                if (f.Hint.Length > 0) { ws.Range["C" + row].Value2 = f.Hint; ws.Range["C" + row].Font.Color = Rgb(109, 105, 144); ws.Range["C" + row].Font.Italic = true; }
                wb.Names.Add(f.Name, "=Rechnung!$B$" + row);
                row++;
            }
        }
    }
}
