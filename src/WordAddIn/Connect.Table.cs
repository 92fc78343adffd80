using Galnofen.Shared;

namespace Galnofen.WordAddIn
{
    public partial class Connect : IDTExtensibility2, IRibbonExtensibility
    {
        static dynamic Table(dynamic doc, int rows, int cols) {
            dynamic table = doc.Tables.Add(EndRange(doc), rows, cols);
            table.Range.Font.Size = 10;
            // Explicit zero, so the new table never inherits Bold from the text at the insertion
            // point.
            table.Range.Font.Bold = 0;
            table.Range.Font.Color = wdColorAutomatic;
            table.Range.ParagraphFormat.SpaceBefore = 0;
            table.Range.ParagraphFormat.SpaceAfter = 0;
            return table;
        }

        static dynamic CellRange(dynamic table, int row, int col) {
            dynamic r = table.Cell(row, col).Range;
            // Shrinks the range end by one character, so the returned text excludes the cell's
            // end-of-cell marker.
            r.MoveEnd(wdCharacter, -1);
            return r;
        }
    }
}
