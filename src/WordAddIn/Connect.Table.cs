using Galnofen.Shared;

namespace Galnofen.WordAddIn
{
    public partial class Connect : IDTExtensibility2, IRibbonExtensibility
    {
        static dynamic Table(dynamic doc, int rows, int cols) {
            dynamic r = doc.Tables.Add(EndRange(doc), rows, cols);
            r.Range.Font.Size = 10;
            // Explicit zero, so the new table never inherits Bold from the text at the insertion
            // point.
            r.Range.Font.Bold = 0;               // crucial: reset Bold
            r.Range.Font.Color = wdColorAutomatic;
            r.Range.ParagraphFormat.SpaceBefore = 0;
            r.Range.ParagraphFormat.SpaceAfter = 0;
            return r;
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
