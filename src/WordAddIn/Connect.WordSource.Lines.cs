/*
 * Reads invoice line items from a Word table into one object array per row, using FindTable to
 * locate the table and Clean on each cell's text. On a missing or too narrow table it adds a
 * German message to problems and returns null, so callers must check for null.
 */
using System.Collections.Generic;
using Galnofen.Shared;

namespace Galnofen.WordAddIn
{
    public partial class Connect : IDTExtensibility2, IRibbonExtensibility
    {
        private sealed partial class WordSource : IInvoiceSource
        {
            public List<object[]> Lines(List<string> problems)
            {
                dynamic table = FindTable();
                if (table == null) { problems.Add("Die Positionstabelle fehlt."); return null; }
                int need = InvoiceForm.LineHeads.Length;
                // Extra columns are allowed; only the first need columns are read.
                if ((int)table.Columns.Count < need)
                {
                    problems.Add("Die Positionstabelle braucht " + need + " Spalten (" + string.Join(", ", InvoiceForm.LineHeads) + ").");
                    return null;
                }
                var rows = new List<object[]>();
                // Rows start at 2, skipping the first row, so a table of 5 rows yields 4 arrays.
                for (int last = table.Rows.Count, r = 2; r <= last; r++)
                {
                    var row = new object[need];
                    for (int c = 1; c <= need; c++)
                    {
                        // Word cells are 1-based while the array is 0-based; a cell that throws on
                        // reading leaves null in its slot instead of aborting the table.
                        try { row[c - 1] = Clean((string)table.Cell(r, c).Range.Text); }
                        catch { row[c - 1] = null; }
                    }
                    rows.Add(row);
                }
                return rows;
            }
        }
    }
}
