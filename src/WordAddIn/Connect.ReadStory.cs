/*
 * Flattens one Word story, read through late-bound dynamic calls, into block dictionaries added to
 * a ReadState that carries over between calls. Table cells are first collected with their
 * character ranges and sorted by start, so each paragraph's start position can be matched to its
 * cell by binary search. Each paragraph becomes one block per line-break segment, and the story
 * closes with an empty end block.
 */
using System;
using System.Collections.Generic;

namespace Galnofen.WordAddIn
{
    public partial class Connect : Shared.IDTExtensibility2, Shared.IRibbonExtensibility
    {
        static readonly int Indigo = Rgb(67, 48, 196);
        static readonly int Grey = Rgb(109, 105, 144);
        static readonly int Lilac = Rgb(243, 241, 254);

        /* ---------- reading ---------- */

        sealed class ReadState
        {
            /// <summary>
            /// Running counter shared across stories, so order values keep rising over every story
            /// read with the same state.
            /// </summary>
            public int Order;
            /// <summary>
            /// Incremented once per ReadStory call and used as the s prefix of every block id.
            /// </summary>
            public int Story;
            public readonly List<object> Blocks = new List<object>();
            /// <summary>
            /// Table numbers come from this dictionary's count, so they run on across stories:
            /// after three tables, the next story's first table is 4.
            /// </summary>
            public readonly Dictionary<string, int> Tables = new Dictionary<string, int>();
            public readonly HashSet<string> SeenStories = new HashSet<string>();
        }

        static void ReadStory(dynamic story, string area, ReadState st)
        {
            st.Story += 1;

            List<CellInfo> cells = new List<CellInfo>();
            // Any failure during the table scan is swallowed; cells gathered before it stay, and
            // later paragraphs are treated as outside tables.
            try
            {
                foreach (dynamic table in story.Tables)
                {
                    int tableIndex = st.Tables.Count + 1;
                    st.Tables[st.Story + ":" + tableIndex] = tableIndex;
                    foreach (dynamic cell in table.Range.Cells)
                    {
                        dynamic cellRange = cell.Range;
                        cells.Add(new CellInfo(
                            (int)cellRange.Start, (int)cellRange.End,
                            tableIndex, (int)cell.RowIndex, (int)cell.ColumnIndex));
                        // Caps the cell index at about MaxItems entries, and this break leaves only
                        // the current table's cell loop, so later tables are still scanned and
                        // each can add cells.
                        if (cells.Count > Shared.Handover.MaxItems) break;
                    }
                }
            }
            catch { }
            cells.Sort(delegate(CellInfo a, CellInfo b) { return a.Start.CompareTo(b.Start); });

            CellInfo current = null;
            int para = 0;
            int serial = 0;
            foreach (dynamic p in story.Paragraphs)
            {
                // Checked only before each paragraph, so one paragraph's segments can pass
                // MaxItems; returning here also skips the end block.
                if (st.Blocks.Count >= Shared.Handover.MaxItems) return;
                dynamic r = p.Range;
                string whole = Convert.ToString(r.Text) ?? "";
                int start = (int)r.Start;
                CellInfo cell = FindCell(cells, start);
                if (cell == null && whole == "\r\u0007") continue;
                string text = whole.TrimEnd('\r', '\u0007');

                // Cells are compared by reference, so the in-cell paragraph counter restarts at 0
                // on each new cell.
                if (cell != current) { current = cell; para = 0; }

                string[] parts = text.Split(new char[] { '\u000b', '\n' });
                foreach (string part in parts)
                {
                    Dictionary<string, object> block = new Dictionary<string, object>();
                    // Story 2, table 1, row 3, column 2, second segment gives s2t1r3c2p1; outside
                    // tables serial counts every segment of the story, cells included, e.g. s2p5.
                    block["id"] = cell != null
                        ? "s" + st.Story + "t" + cell.Table + "r" + cell.Row + "c" + cell.Col + "p" + para
                        : "s" + st.Story + "p" + serial;
                    block["text"] = Shared.Handover.Clip(part.Replace('\u0007', ' ').Replace('\r', ' '));
                    block["area"] = area;
                    block["order"] = st.Order++;
                    if (cell != null)
                    {
                        block["table"] = cell.Table;
                        block["row"] = cell.Row;
                        block["col"] = cell.Col;
                        block["paraInCell"] = para++;
                    }
                    st.Blocks.Add(block);
                    serial++;
                }
            }

            // Marks the story's close with an empty text block such as s2end.
            Dictionary<string, object> end = new Dictionary<string, object>();
            end["id"] = "s" + st.Story + "end";
            end["text"] = "";
            end["area"] = area;
            end["order"] = st.Order++;
            st.Blocks.Add(end);
        }

        /// <summary>
        /// Binary search for the last cell whose Start is at most pos, requiring cells sorted by
        /// Start; with cells [10,20) and [20,35), pos 20 gives the second and pos 35 gives null.
        /// </summary>
        static CellInfo FindCell(List<CellInfo> cells, int pos)
        {
            CellInfo best = null;
            int lo = 0, hi = cells.Count - 1;
            while (lo <= hi)
            {
                int mid = (lo + hi) / 2;
                if (cells[mid].Start <= pos) { best = cells[mid]; lo = mid + 1; }
                else hi = mid - 1;
            }
            if (best == null || pos >= best.End) return null;
            return best;
        }

        sealed class CellInfo
        {
            public readonly int Start, End, Table, Row, Col;
            public CellInfo(int start, int end, int table, int row, int col)
            {
                Start = start; End = end; Table = table; Row = row; Col = col;
            }
        }

        sealed partial class WordSource : Shared.IInvoiceSource
        {
            readonly dynamic doc;
            /// <summary>
            /// Kept as dynamic so calls on the document are resolved at run time.
            /// </summary>
            public WordSource(object document) { this.doc = document; }
        }
    }
}
