/*
 * Reads invoice data from an Excel workbook reached through late-bound COM calls. ExcelSource
 * wraps the workbook: Value returns the raw Value2 behind a defined name, and Lines copies the
 * "Positionen" table on the sheet of the same name into six-cell rows. A missing sheet is reported
 * through the caller's problems list.
 */
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace Galnofen.ExcelAddIn
{
    public partial class Connect : Galnofen.Shared.IDTExtensibility2, Galnofen.Shared.IRibbonExtensibility
    {
        // Datumszellen: Excel liefert ein Datums-/Textgemisch unterschiedlicher Formate.

        private static readonly Regex DateText = new Regex(
            @"^\s*(\d{1,2}\.\s?\d{1,2}\.\s?\d{2,4}|\d{4}-\d{2}-\d{2}|\d{1,2}/\d{1,2}/\d{2,4}|\d{1,2}\.\s?[A-Za-zäöüÄÖÜ]+\.?\s+\d{4})\s*$");

        private sealed class ExcelSource : Galnofen.Shared.IInvoiceSource
        {
            private readonly object wb;

            public ExcelSource(object workbook) { wb = workbook; }

            public object Value(string name)
            {
                try
                {
                    return ((dynamic)wb).Names.Item(name).RefersToRange.Value2;
                }
                catch { return null; }
            }

            public List<object[]> Lines(List<string> problems)
            {
                dynamic sheet = Connect.FindSheet(wb, "Positionen");
                if (sheet == null)
                {
                    problems.Add("Das Blatt „Positionen“ fehlt.");
                    // Null marks a missing sheet, whereas an empty table yields an empty list.
                    return null;
                }
                List<object[]> rows = new List<object[]>();
                dynamic range = sheet.ListObjects["Positionen"].DataBodyRange;
                // Value2 arrays are 1-based, and a single-cell body gives a scalar, which the cast
                // turns into null.
                object[,] values = range == null ? null : range.Value2 as object[,];
                if (values == null) return rows;
                int lastRow = values.GetLength(0);
                for (int r = 1; r <= lastRow; r++)
                {
                    // The table needs at least six columns, taken in sheet order.
                    rows.Add(new object[] { values[r, 1], values[r, 2], values[r, 3], values[r, 4], values[r, 5], values[r, 6] });
                }
                return rows;
            }
        }
    }
}
