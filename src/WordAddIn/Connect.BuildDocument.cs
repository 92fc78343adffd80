/*
 * Writes an invoice template into a Word document through late-bound calls. It adds a title and
 * instructions, then one section per heading in InvoiceForm.Layout, then a styled line-item table
 * with a sample row, and ends with a closing note. Layout is a flat sequence of heading strings
 * and Field objects, and the fields after each heading are gathered and passed to Section.
 */
using System;
using System.Collections.Generic;
using Galnofen.Shared;

namespace Galnofen.WordAddIn
{
    public partial class Connect : IDTExtensibility2, IRibbonExtensibility
    {
        private void BuildDocument(dynamic doc)
        {
            Paragraph(doc, "Rechnung für Galnofen", 20, true, Indigo, 0, 2);
            Paragraph(doc, "Füllen Sie die Felder (* = Pflicht) und die Positionen aus. Dann im Reiter \u201EGalnofen\u201C auf \u201EE-Rechnung erstellen\u201C klicken.",
                10, false, Grey, 0, 6);

            // pending is the heading whose fields are still being gathered; any Field items before
            // the first heading are discarded when that heading starts a new group.
            string pending = null;
            var group = new List<Field>();
            foreach (var item in InvoiceForm.Layout)
            {
                var section = item as string;
                if (section == null)
                {
                    group.Add((Field)item);
                    continue;
                }
                if (pending != null) Section(doc, pending, group);
                pending = section;
                group = new List<Field>();
            }
            // The loop emits a section only when the next heading arrives, so the last heading is
            // flushed here.
            if (pending != null) Section(doc, pending, group);

            Paragraph(doc, "Positionen", 12, true, Indigo, 12, 2);
            // Takes only the first five unit labels, so UnitLabels needs at least five entries.
            Paragraph(doc, "Eine Zeile je Position, Preise netto (ohne Umsatzsteuer). Neue Zeile: in der letzten Zelle die Tabulatortaste drücken. Einheit z. B. " +
                String.Join(", ", InvoiceForm.UnitLabels, 0, 5) +
                "; Steuerkategorie S (Regelsteuersatz), Z, E, AE, K, G oder O.",
                9, false, Grey, 0, 4);

            string[] heads = InvoiceForm.LineHeads;
            // Two rows: header and one sample row.
            dynamic tbl = Table(doc, 2, heads.Length);
            // A failing Title assignment is swallowed so the rest of the table still gets built.
            try { tbl.Title = LinesTitle; } catch { }
            tbl.Borders.Enable = 1;
            // -1 is the COM true value and makes row 1 a repeating heading row.
            tbl.Rows.Item(1).HeadingFormat = -1;
            tbl.Rows.Item(1).Shading.BackgroundPatternColor = Indigo;
            tbl.Rows.Item(1).Range.Font.Bold = 1;
            tbl.Rows.Item(1).Range.Font.Color = Rgb(255, 255, 255);
            string[] sample = { "Beispiel: Beratungsleistung", "1", "Stunde", "100,00", "19", "S" };
            // sample and widths have six entries indexed by column, so LineHeads must not exceed
            // six.
            float[] widths = { 170, 45, 60, 75, 55, 70 };
            for (int c = 0; c < heads.Length; c++)
            {
                tbl.Columns.Item(c + 1).Width = widths[c];
                tbl.Cell(1, c + 1).Range.Text = heads[c];
                tbl.Cell(2, c + 1).Range.Text = sample[c];
                // Right-aligns columns 2, 4 and 5, which hold quantity, price and tax rate in the
                // sample row.
                if (c == 1 || c == 3 || c == 4)
                    for (int r = 1; r <= 2; r++)
                        tbl.Cell(r, c + 1).Range.ParagraphFormat.Alignment = wdAlignParagraphRight;
            }
            Paragraph(doc, "Erstellt mit Galnofen. Summen und Umsatzsteuer berechnet Galnofen in der Vorschau.", 9, false, Grey, 8, 0);
        }
    }
}
