/*
 * Writes one form section into a Word document: a heading, then a borderless three-column table
 * with one row per field for its label, an input control in the shaded middle cell, and an
 * optional hint.
 */
using System.Collections.Generic;
using Galnofen.Shared;

namespace Galnofen.WordAddIn
{
    public partial class Connect : IDTExtensibility2, IRibbonExtensibility
    {
        private void Section(dynamic doc, string title, List<Field> fields)
        {
            Paragraph(doc, title, 12, true, Indigo, 12, 2);
            dynamic tbl = Table(doc, fields.Count, 3);
            tbl.Borders.Enable = 0;
            tbl.Columns.Item(1).Width = 140;
            tbl.Columns.Item(2).Width = 185;
            tbl.Columns.Item(3).Width = 128;
            // Word table rows are 1-based, so list index i maps to row i + 1.
            for (int i = 0; i < fields.Count; i++)
            {
                var f = fields[i];
                // Required fields get a trailing asterisk, so Name becomes Name *.
                tbl.Cell(i + 1, 1).Range.Text = f.Label + (f.Required ? " *" : "");
                tbl.Cell(i + 1, 2).Shading.BackgroundPatternColor = Lilac;
                if (f.Hint.Length > 0)
                {
                    var c3 = tbl.Cell(i + 1, 3).Range;
                    c3.Text = f.Hint;
                    c3.Font.Size   = 8;
                    c3.Font.Italic = 1;
                    c3.Font.Color  = Grey;
                }
                AddControl(doc, CellRange(tbl, i + 1, 2), f);
            }
        }
    }
}
