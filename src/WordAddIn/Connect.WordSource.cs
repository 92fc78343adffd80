using Galnofen.Shared;

namespace Galnofen.WordAddIn
{
    public partial class Connect : IDTExtensibility2, IRibbonExtensibility
    {
        // ---------------------------------------------------------------------
        // Invoice source: reads values out of the active Word document.
        // ---------------------------------------------------------------------
        private sealed partial class WordSource : IInvoiceSource
        {
            public object Value(string name)
            {
                dynamic cc = Connect.FindControl(doc, name);
                // a control still showing its placeholder text means "unset" –
                // treat it as empty.
                if (cc == null || (bool)cc.ShowingPlaceholderText) return null;

                return Clean((string)cc.Range.Text);
            }

            /// <summary>
            /// Word marks the end of every row/cell with control characters and
            /// keeps line breaks inside cells.  Flatten all of that back to single
            /// spaces.
            /// </summary>
            private static string Clean(string s)
            {
                if (s == null) return "";
                s = s.Replace("\r\u0007", "").Replace('\u0007', ' ')
                     .Replace('\r', ' ').Replace('\u000b', ' ').Replace('\n', ' ');
                return s.Trim();
            }

            private object FindTable()
            {
                // prefer the table with the title
                foreach (dynamic t in doc.Tables)
                {
                    string title = "";
                    // Reading Title can throw for some tables; such a table counts as untitled and
                    // the search goes on.
                    try { title = t.Title; } catch { }
                    if (title == LinesTitle) return t;
                }
                // fall back to the table whose first cell reads the first line heading
                foreach (dynamic t in doc.Tables)
                {
                    try
                    {
                        // Cell(1, 1) throws on some table layouts; those tables are skipped rather
                        // than ending the search.
                        if (Clean(t.Cell(1, 1).Range.Text) == InvoiceForm.LineHeads[0]) return t;
                    }
                    catch { }
                }
                // Null when neither the title nor the first heading matches any table.
                return null;
            }
        }
    }
}
