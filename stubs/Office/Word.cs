// Stand-in for Word's object model, which these machines lack: public members under exactly the
// names the Word add-in calls (it binds late, by name), and the few the example and the tests
// type with (Rows.Add, Shapes.AddTextbox, a header's or footer's Range, Document.Close), holding the
// documents in memory. Its text is Word's: a paragraph ends in "\r"; a table cell and a table row
// each end in a mark that Text shows as "\r\a" and that counts as one position in Start and End;
// every Range follows the edits made before and inside it. A new content control shows its
// placeholder until text is put into it or an entry is selected. Formatting only holds what is
// set. Not Word.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Word
{
    public class Application
    {
        public Application()
        {
            Documents = new Documents(this);
            Documents.Add();
        }

        public Documents Documents { get; }
        public Document ActiveDocument { get; internal set; }
        public bool ScreenUpdating { get; set; } = true;
    }

    // A Word collection: Count, Item(index) from 1, and foreach.
    public class Items<T> : IEnumerable
    {
        internal readonly List<T> List;

        internal Items(List<T> list) { List = list; }

        public int Count => List.Count;
        public T Item(int index) => List[index - 1];
        public IEnumerator GetEnumerator() => List.GetEnumerator();
    }

    public class Documents : Items<Document>
    {
        readonly Application app;
        int made;

        internal Documents(Application app) : base(new List<Document>()) { this.app = app; }

        // The new document becomes the active one.
        public Document Add()
        {
            var doc = new Document(this, "Dokument" + ++made);
            List.Add(doc);
            return app.ActiveDocument = doc;
        }

        internal void Close(Document doc)
        {
            List.Remove(doc);
            app.ActiveDocument = List.LastOrDefault();
        }
    }

    public class Document
    {
        readonly Documents documents;
        readonly Story body = new Story(1);
        // Primary, first page and even pages header and footer stories, in Word's story types.
        readonly HeaderFooter[] headers = { new HeaderFooter(7), new HeaderFooter(10), new HeaderFooter(6) };
        readonly HeaderFooter[] footers = { new HeaderFooter(9), new HeaderFooter(11), new HeaderFooter(8) };
        internal readonly List<ContentControl> Controls = new List<ContentControl>();

        internal Document(Documents documents, string name)
        {
            this.documents = documents;
            Name = name;
            ContentControls = new ContentControls(this);
            Sections = new Items<Section>(new List<Section> { new Section(headers, footers) });
        }

        public string Name { get; }
        public Range Content => body.All;
        public Tables Tables => Content.Tables;
        public ContentControls ContentControls { get; }
        public Shapes Shapes { get; } = new Shapes();
        public Items<Section> Sections { get; }

        // The main text (story type 1), then the header and footer stories the document has.
        public Items<Range> StoryRanges => new Items<Range>(new[] { body }.Concat(headers.Concat(footers).Select(h => h.Story)).Where(s => s != null).Select(s => s.All).ToList());

        public Items<ContentControl> SelectContentControlsByTag(string tag)
        {
            return new Items<ContentControl>(Controls.Where(c => c.Tag == tag).OrderBy(c => c.Range.Start).ToList());
        }

        public void Close() { documents.Close(this); }
    }

    // One story's text: '\a' stands for a cell's or a row's end mark.
    class Story
    {
        internal readonly int Type;
        internal readonly StringBuilder Text = new StringBuilder("\r");
        internal readonly List<Range> Ranges = new List<Range>();
        internal readonly List<Table> Tables = new List<Table>();

        internal Story(int type) { Type = type; }

        internal Range All => new Range(this, 0, Text.Length);

        // Ranges from the insertion point on move behind the new text; one that ends there does
        // not take it in, and a table keeps its start when text goes into its first cell.
        internal void Insert(int at, string text, Range actor)
        {
            Text.Insert(at, text);
            foreach (var r in Ranges.Where(r => r != actor))
            {
                bool moves = r.Start > at || r.Start == at && !r.KeepsStart;
                if (r.End > at || r.End == at && moves) r.End += text.Length;
                if (moves) r.Start += text.Length;
            }
        }

        internal void Remove(int at, int length, Range actor)
        {
            Text.Remove(at, length);
            foreach (var r in Ranges.Where(r => r != actor))
            {
                r.Start = r.Start > at + length ? r.Start - length : Math.Min(r.Start, at);
                r.End = r.End > at + length ? r.End - length : Math.Min(r.End, at);
            }
        }

        internal int NextMark(int from)
        {
            while (Text[from] != '\a') from++;
            return from;
        }
    }

    public class Range
    {
        internal readonly Story Story;
        internal bool KeepsStart;
        internal ContentControl Control;

        internal Range(Story story, int start, int end)
        {
            Story = story;
            Start = start;
            End = end;
            story.Ranges.Add(this);
        }

        public int Start { get; internal set; }
        public int End { get; internal set; }
        public int StoryType => Story.Type;
        public Range NextStoryRange => null;
        public Office.Font Font { get; } = new Office.Font();
        public ParagraphFormat ParagraphFormat { get; } = new ParagraphFormat();

        public string Text
        {
            get => Story.Text.ToString(Start, End - Start).Replace("\a", "\r\a");
            set
            {
                // A cell's or row's end mark and the story's last paragraph mark stay.
                int end = End;
                if (end > Start && (Story.Text[end - 1] == '\a' || end == Story.Text.Length)) end--;
                Story.Remove(Start, end - Start, this);
                Story.Insert(Start, value, this);
                End = Start + value.Length;
                if (Control != null) Control.ShowingPlaceholderText = false;
            }
        }

        // 0 is wdCollapseEnd, which stays before the story's last paragraph mark; else the start.
        public void Collapse(int direction)
        {
            if (direction != 0) End = Start;
            else Start = End = Math.Min(End, Story.Text.Length - 1);
        }

        public void InsertAfter(string text)
        {
            Story.Insert(End, text, this);
            End += text.Length;
        }

        public void InsertParagraphAfter() { InsertAfter("\r"); }

        // Unit 1 is wdCharacter.
        public void MoveEnd(int unit, int count) { End = Math.Max(Start, End + count); }

        public void Select() { }

        public Tables Tables => new Tables(Story, Story.Tables.Where(t => t.Start >= Start && t.Start < End).OrderBy(t => t.Start).ToList());

        public Items<Cell> Cells => new Items<Cell>(Story.Tables.SelectMany(t => t.AllCells).Where(c => c.Range.Start >= Start && c.Range.End <= End).ToList());

        // Each paragraph ends in "\r" or in a cell's or row's end mark.
        public Items<Paragraph> Paragraphs
        {
            get
            {
                var list = new List<Paragraph>();
                for (int from = Start, i = Start; i < End; i++)
                    if (Story.Text[i] == '\r' || Story.Text[i] == '\a' || i == End - 1)
                    {
                        list.Add(new Paragraph(new Range(Story, from, i + 1)));
                        from = i + 1;
                    }
                return new Items<Paragraph>(list);
            }
        }
    }

    public class Paragraph
    {
        internal Paragraph(Range range) { Range = range; }
        public Range Range { get; }
    }

    public class Tables : Items<Table>
    {
        readonly Story story;

        internal Tables(Story story, List<Table> tables) : base(tables) { this.story = story; }

        // The table takes the place of the range's start: each cell and each row ends in a mark.
        public Table Add(Range range, int rows, int cols)
        {
            int at = range.Start;
            story.Insert(at, new string('\a', rows * (cols + 1)), null);
            var table = new Table(story, at, rows, cols);
            story.Tables.Add(table);
            return table;
        }
    }

    public class Table
    {
        internal readonly Story Story;
        readonly Range start;
        readonly List<Column> columns;
        readonly Dictionary<(int, int), Cell> cells = new Dictionary<(int, int), Cell>();
        internal readonly List<Row> RowList = new List<Row>();

        internal Table(Story story, int at, int rows, int cols)
        {
            Story = story;
            start = new Range(story, at, at) { KeepsStart = true };
            columns = Enumerable.Range(1, cols).Select(c => new Column()).ToList();
            for (int r = 1; r <= rows; r++) RowList.Add(new Row(this, r));
        }

        internal int Start => start.Start;
        internal int End => Span(RowList.Count, columns.Count).Item2 + 1;

        public string Title { get; set; }
        public Borders Borders { get; } = new Borders();
        public Range Range => new Range(Story, Start, End);
        public Rows Rows => new Rows(this);
        public Items<Column> Columns => new Items<Column>(columns);

        public Cell Cell(int row, int col)
        {
            if (row > RowList.Count || col > columns.Count) throw new ArgumentException("Die Zelle gibt es nicht.");
            Cell cell;
            if (!cells.TryGetValue((row, col), out cell)) cells[(row, col)] = cell = new Cell(this, row, col);
            return cell;
        }

        internal IEnumerable<Cell> AllCells => RowList.SelectMany(r => columns.Select((c, i) => Cell(r.Index, i + 1)));

        // A cell's start and end, its end mark taken in.
        internal Tuple<int, int> Span(int row, int col)
        {
            int pos = Start;
            for (int r = 1; ; r++, pos++)
                for (int c = 1; c <= columns.Count; c++)
                {
                    int mark = Story.NextMark(pos);
                    if (r == row && c == col) return Tuple.Create(pos, mark + 1);
                    pos = mark + 1;
                }
        }

        internal Range RangeOf(int row, int fromCol, int toCol, int extra)
        {
            return new Range(Story, Span(row, fromCol).Item1, Span(row, toCol).Item2 + extra);
        }
    }

    public class Rows : Items<Row>
    {
        readonly Table table;

        internal Rows(Table table) : base(table.RowList) { this.table = table; }

        // A row added at the end of the table.
        public Row Add()
        {
            table.Story.Insert(table.End, new string('\a', table.Columns.Count + 1), null);
            var row = new Row(table, List.Count + 1);
            List.Add(row);
            return row;
        }
    }

    public class Row
    {
        readonly Table table;
        internal readonly int Index;

        internal Row(Table table, int index)
        {
            this.table = table;
            Index = index;
        }

        public Range Range => table.RangeOf(Index, 1, table.Columns.Count, 1);
        public Shading Shading { get; } = new Shading();
        public int HeadingFormat { get; set; }
    }

    public class Column
    {
        public float Width { get; set; }
    }

    public class Cell
    {
        readonly Table table;

        internal Cell(Table table, int row, int col)
        {
            this.table = table;
            RowIndex = row;
            ColumnIndex = col;
        }

        public int RowIndex { get; }
        public int ColumnIndex { get; }
        public Range Range => table.RangeOf(RowIndex, ColumnIndex, ColumnIndex, 0);
        public Shading Shading { get; } = new Shading();
    }

    public class ContentControls
    {
        readonly Document doc;

        internal ContentControls(Document doc) { this.doc = doc; }

        // Type 1 is wdContentControlText, 4 wdContentControlDropdownList, 6 wdContentControlDate.
        public ContentControl Add(int type, Range range)
        {
            var control = new ContentControl(type, range);
            doc.Controls.Add(control);
            return control;
        }
    }

    public class ContentControl
    {
        internal ContentControl(int type, Range at)
        {
            Range = new Range(at.Story, at.Start, at.End);
            DropdownListEntries = new DropdownListEntries(this);
            if (at.Start == at.End)
            {
                Range.Text = type == 4 ? "Wählen Sie ein Element aus." : type == 6 ? "Klicken oder tippen Sie, um ein Datum einzugeben." : "Klicken oder tippen Sie hier, um Text einzugeben.";
                ShowingPlaceholderText = true;
            }
            Range.Control = this;
        }

        public string Tag { get; set; }
        public string Title { get; set; }
        public Range Range { get; }
        public bool ShowingPlaceholderText { get; internal set; }
        public DropdownListEntries DropdownListEntries { get; }
        public string DateDisplayFormat { get; set; }
        public int DateDisplayLocale { get; set; }
        public bool LockContentControl { get; set; }
    }

    public class DropdownListEntries : Items<ListEntry>
    {
        readonly ContentControl control;

        internal DropdownListEntries(ContentControl control) : base(new List<ListEntry>()) { this.control = control; }

        public ListEntry Add(string text, string value)
        {
            var entry = new ListEntry(control, text);
            List.Add(entry);
            return entry;
        }
    }

    public class ListEntry
    {
        readonly ContentControl control;

        internal ListEntry(ContentControl control, string text)
        {
            this.control = control;
            Text = text;
        }

        public string Text { get; }
        public void Select() { control.Range.Text = Text; }
    }

    public class Section
    {
        internal Section(HeaderFooter[] headers, HeaderFooter[] footers)
        {
            Headers = new Items<HeaderFooter>(headers.ToList());
            Footers = new Items<HeaderFooter>(footers.ToList());
        }

        public Items<HeaderFooter> Headers { get; }
        public Items<HeaderFooter> Footers { get; }
    }

    // A section's header or footer: its story is made once asked for.
    public class HeaderFooter
    {
        readonly int type;
        internal Story Story;

        internal HeaderFooter(int type) { this.type = type; }

        public Range Range => (Story = Story ?? new Story(type)).All;
        public Shapes Shapes { get; } = new Shapes();
    }

    public class Shapes : Items<Shape>
    {
        internal Shapes() : base(new List<Shape>()) { }

        public Shape AddTextbox(int orientation, float left, float top, float width, float height)
        {
            var shape = new Shape();
            List.Add(shape);
            return shape;
        }
    }

    public class Shape
    {
        public TextFrame TextFrame { get; } = new TextFrame();
    }

    // A text box's own story (type 5, wdTextFrameStory).
    public class TextFrame
    {
        readonly Story story = new Story(5);

        public int HasText => story.Text.ToString().Trim('\r').Length > 0 ? -1 : 0;
        public Range TextRange => story.All;
    }

    public class ParagraphFormat
    {
        public object SpaceBefore { get; set; }
        public object SpaceAfter { get; set; }
        public object Alignment { get; set; }
    }

    public class Shading
    {
        public object BackgroundPatternColor { get; set; }
    }

    public class Borders
    {
        public object Enable { get; set; }
    }
}
