/*
 * Builds the positions sheet: a title and hint, headers from the shared invoice line headings plus
 * a net total, and a named table with one sample row whose total formula, money formats and
 * dropdowns draw on the Listen sheet.
 */
using Galnofen.Shared;

namespace Galnofen.ExcelAddIn
{
    public partial class Connect : IDTExtensibility2, IRibbonExtensibility
    {
        private void BuildPositions(dynamic wb, dynamic pos)
        {
            pos.Range["A1"].Value2 = "Positionen";
            pos.Range["A1"].Font.Size = 20;
            pos.Range["A1"].Font.Bold = true;
            pos.Range["A1"].Font.Color = Rgb(67, 48, 196);
            pos.Range["A2"].Value2 = "Eine Zeile je Position. Preise netto, ohne Umsatzsteuer. Neue Zeilen unten in der Tabelle ergänzen.";
            pos.Range["A2"].Font.Color = Rgb(109, 105, 144);

            var heads = InvoiceForm.LineHeads;
            for (var ci = 0; ci < heads.Length; ci++)
                pos.Cells[4, ci + 1].Value2 = heads[ci];
            // The total heading takes the column after the last shared heading.
            pos.Cells[4, heads.Length + 1].Value2 = "Gesamt netto";

            pos.Range["A5"].Value2 = "";

            // Type 1 builds the table from a range, and the final 1 makes row 4 its header row, so
            // row 5 is the first data row.
            dynamic listObj = pos.ListObjects.Add(1, pos.Range["A4", "G5"], System.Type.Missing, 1);
            listObj.Name = "Positionen";
            listObj.TableStyle = "TableStyleMedium2";

            pos.Range["A5"].Value2 = "Beispiel: Beratungsleistung";
            pos.Range["B5"].Value2 = 1;
            pos.Range["C5"].Value2 = "Stunde";
            pos.Range["D5"].Value2 = 100;
            pos.Range["E5"].Value2 = 19;
            pos.Range["F5"].Value2 = "S";
            // The total stays blank while quantity is empty; otherwise it is quantity times price
            // rounded to two places, e.g. 1 × 100 gives 100.00.
            pos.Range["G5"].Formula = "=IF(B5=\"\",\"\",ROUND(B5*D5,2))";
            pos.Range["D5"].NumberFormatLocal = MoneyFormat();
            pos.Range["G5"].NumberFormatLocal = MoneyFormat();

            pos.Columns["A"].ColumnWidth = 46;
            pos.Columns["B"].ColumnWidth = 10;
            pos.Columns["C"].ColumnWidth = 16;
            pos.Columns["D"].ColumnWidth = 18;
            pos.Columns["E"].ColumnWidth = 12;
            pos.Columns["F"].ColumnWidth = 18;
            pos.Columns["G"].ColumnWidth = 16;

            // Type 3 is a list check that rejects entries not found in the named cells.
            pos.Range["C5"].Validation.Add(3, 1, 1, "=Listen!$A$1:$A$10");
            pos.Range["F5"].Validation.Add(3, 1, 1, "=Listen!$E$1:$E$7");
        }
    }
}
