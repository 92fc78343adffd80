// Stand-in for Excel's object model, which these machines lack: public members under exactly the
// names the Excel add-in calls (it binds late, by name), holding the workbooks in memory. It types
// a value in as a German Excel takes it and grows a table by a row typed directly below it. It
// computes no formulas, and its formatting only holds what is set. Not Excel.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Excel
{
    public class Application
    {
        public Application()
        {
            Workbooks = new Workbooks(this);
            Workbooks.Add();
        }

        public Workbooks Workbooks { get; }
        public Workbook ActiveWorkbook { get; internal set; }
        public Worksheet ActiveSheet => ActiveWorkbook?.ActiveSheet;
        public Window ActiveWindow { get; } = new Window();
        public bool ScreenUpdating { get; set; } = true;
        public int Cursor { get; set; } = -4143;

        // As a German Excel answers xlDecimalSeparator, xlThousandsSeparator, xlYearCode,
        // xlMonthCode and xlDayCode.
        public Dictionary<int, string> International { get; } =
            new Dictionary<int, string> { { 3, "," }, { 4, "." }, { 19, "J" }, { 20, "M" }, { 21, "T" } };
    }

    public class Window
    {
        public bool DisplayGridlines { get; set; } = true;
    }

    public class Workbooks
    {
        readonly Application app;
        int count;

        internal Workbooks(Application app) { this.app = app; }

        public Workbook Add()
        {
            return app.ActiveWorkbook = new Workbook("Mappe" + ++count);
        }
    }

    public class Workbook
    {
        internal Workbook(string name)
        {
            Name = name;
            Worksheets = new Worksheets(this);
            Names = new Names(this);
            Worksheets.Add();
        }

        public string Name { get; }
        public Worksheets Worksheets { get; }
        public Names Names { get; }
        internal Worksheet ActiveSheet { get; set; }
    }

    public class Worksheets : IEnumerable
    {
        readonly Workbook book;
        readonly List<Worksheet> sheets = new List<Worksheet>();

        internal Worksheets(Workbook book) { this.book = book; }

        // A new sheet goes in before the active one and becomes the active one.
        public Worksheet Add()
        {
            var sheet = new Worksheet(book, "Tabelle" + (sheets.Count + 1));
            sheets.Insert(book.ActiveSheet == null ? 0 : sheets.IndexOf(book.ActiveSheet), sheet);
            sheet.Activate();
            return sheet;
        }

        internal Worksheet Find(string name) => sheets.FirstOrDefault(s => s.Name == name);

        public IEnumerator GetEnumerator() => sheets.GetEnumerator();
    }

    public class Names
    {
        readonly Workbook book;
        readonly Dictionary<string, Name> names = new Dictionary<string, Name>(StringComparer.OrdinalIgnoreCase);

        internal Names(Workbook book) { this.book = book; }

        // refersTo as "=Rechnung!$B$5".
        public Name Add(string name, string refersTo)
        {
            return names[name] = new Name(book, refersTo);
        }

        // Throws for a name that is not there, as Excel does.
        public Name Item(string name)
        {
            Name found;
            if (!names.TryGetValue(name, out found)) throw new ArgumentException("Der Name " + name + " ist nicht definiert.");
            return found;
        }
    }

    public class Name
    {
        readonly Workbook book;
        readonly string sheet, address;

        internal Name(Workbook book, string refersTo)
        {
            this.book = book;
            var parts = refersTo.TrimStart('=').Split('!');
            sheet = parts[0];
            address = parts[1];
        }

        public Range RefersToRange => book.Worksheets.Find(sheet).Range[address];
    }

    public class Worksheet
    {
        internal const int MaxRows = 1048576;
        internal readonly Workbook Book;
        internal readonly Dictionary<(int, int), Cell> Store = new Dictionary<(int, int), Cell>();
        internal readonly Dictionary<(int, int, int, int), Look> Looks = new Dictionary<(int, int, int, int), Look>();

        internal Worksheet(Workbook book, string name)
        {
            Book = book;
            Name = name;
            ListObjects = new ListObjects(this);
        }

        public string Name { get; set; }
        public int Visible { get; set; } = -1;
        public ListObjects ListObjects { get; }

        // The whole sheet: Cells[row, col], Range["A1"], Range["A1", "G5"], Columns["A"].
        public Range Cells => new Range(this, 1, 1, MaxRows, 16384);
        public Range Range => Cells;
        public Range Columns => Cells;

        // The smallest block that holds every value and formula; A1 on an empty sheet.
        public Range UsedRange
        {
            get
            {
                var used = Store.Where(c => c.Value.Value != null || c.Value.Formula != null).Select(c => c.Key).ToList();
                if (used.Count == 0) return new Range(this, 1, 1, 1, 1);
                return new Range(this, used.Min(c => c.Item1), used.Min(c => c.Item2), used.Max(c => c.Item1), used.Max(c => c.Item2));
            }
        }

        public void Activate() { Book.ActiveSheet = this; }

        internal Cell CellAt(int row, int col)
        {
            Cell cell;
            if (!Store.TryGetValue((row, col), out cell)) Store[(row, col)] = cell = new Cell();
            return cell;
        }
    }

    class Cell
    {
        public object Value;
        public string Formula;
        public string Format;
    }

    // The formatting set on one range, kept by its address.
    class Look
    {
        public readonly Office.Font Font = new Office.Font();
        public readonly Interior Interior = new Interior();
        public readonly Borders Borders = new Borders();
        public readonly Validation Validation = new Validation();
        public object HorizontalAlignment, ColumnWidth;
    }

    public class Range
    {
        static readonly CultureInfo German = new CultureInfo("de-DE");
        readonly Worksheet sheet;
        internal readonly int Top, Left, Bottom, Right;

        internal Range(Worksheet sheet, int top, int left, int bottom, int right)
        {
            this.sheet = sheet;
            Top = top; Left = left; Bottom = bottom; Right = right;
        }

        public Range this[int row, int col] => new Range(sheet, Top + row - 1, Left + col - 1, Top + row - 1, Left + col - 1);
        public Range this[string address] => this[address, address];
        public Range this[string from, string to]
        {
            get
            {
                int[] a = Parse(from), b = Parse(to);
                return new Range(sheet, Math.Max(a[0], 1), a[1], b[0] == 0 ? Worksheet.MaxRows : b[0], b[1]);
            }
        }

        public int Row => Top;
        public int Column => Left;
        public Extent Rows => new Extent(Bottom - Top + 1);
        public Extent Columns => new Extent(Right - Left + 1);
        public bool MergeCells => false;

        // One cell's value, or a 1-based object[,] for several cells.
        public object Value2
        {
            get
            {
                if (Top == Bottom && Left == Right) return Peek(Top, Left)?.Value;
                var values = (object[,])Array.CreateInstance(typeof(object), new[] { Bottom - Top + 1, Right - Left + 1 }, new[] { 1, 1 });
                for (int r = Top; r <= Bottom; r++)
                    for (int c = Left; c <= Right; c++) values[r - Top + 1, c - Left + 1] = Peek(r, c)?.Value;
                return values;
            }
            set
            {
                for (int r = Top; r <= Bottom; r++)
                    for (int c = Left; c <= Right; c++)
                    {
                        var cell = sheet.CellAt(r, c);
                        Type(cell, value);
                        if (cell.Value != null) sheet.ListObjects.Grow(r, c);
                    }
            }
        }

        // What the cell shows: a date serial as a date where the cell has a date format.
        public string Text
        {
            get
            {
                var cell = Peek(Top, Left);
                object value = cell?.Value;
                if (!(value is double)) return Convert.ToString(value, German);
                double number = (double)value;
                string format = cell.Format ?? "";
                if (Regex.IsMatch(format, "TT|JJ|dd|yy")) return DateTime.FromOADate(number).ToString("dd.MM.yyyy", German);
                return format.Contains("0,00") || format.Contains("0.00") ? number.ToString("#,##0.00", German) : number.ToString(German);
            }
        }

        public string Formula
        {
            get => Peek(Top, Left)?.Formula;
            set { var cell = sheet.CellAt(Top, Left); cell.Formula = value; cell.Value = null; }
        }

        public string NumberFormat
        {
            get => Peek(Top, Left)?.Format;
            set { for (int r = Top; r <= Bottom; r++) for (int c = Left; c <= Right; c++) sheet.CellAt(r, c).Format = value; }
        }

        public string NumberFormatLocal { get => NumberFormat; set => NumberFormat = value; }

        public Office.Font Font => Look.Font;
        public Interior Interior => Look.Interior;
        public Borders Borders => Look.Borders;
        public Validation Validation => Look.Validation;
        public object HorizontalAlignment { get => Look.HorizontalAlignment; set => Look.HorizontalAlignment = value; }
        public object ColumnWidth { get => Look.ColumnWidth; set => Look.ColumnWidth = value; }

        public void Select() { }

        Look Look
        {
            get
            {
                var key = (Top, Left, Bottom, Right);
                Look look;
                if (!sheet.Looks.TryGetValue(key, out look)) sheet.Looks[key] = look = new Look();
                return look;
            }
        }

        Cell Peek(int row, int col)
        {
            Cell cell;
            return sheet.Store.TryGetValue((row, col), out cell) ? cell : null;
        }

        // "B5" as {5, 2}; a column alone ("A") as {0, 1}.
        static int[] Parse(string address)
        {
            var m = Regex.Match(address.Replace("$", "").ToUpperInvariant(), "^([A-Z]+)([0-9]*)$");
            if (!m.Success) throw new ArgumentException("Ungültiger Bezug: " + address);
            int col = m.Groups[1].Value.Aggregate(0, (n, ch) => n * 26 + ch - 'A' + 1);
            return new[] { m.Groups[2].Length == 0 ? 0 : int.Parse(m.Groups[2].Value), col };
        }

        // A string is taken as typed into the cell: text stays text in a cell formatted as text
        // ("@"); else a German date becomes its serial, in a date format where the cell has none,
        // and a German number the number.
        static void Type(Cell cell, object value)
        {
            DateTime date;
            double number;
            var s = (value as string)?.Trim();
            cell.Formula = null;
            if (value is int || value is long || value is float || value is decimal) value = Convert.ToDouble(value);
            else if (Equals(value, "")) value = null;
            else if (s == null || cell.Format == "@") { }
            else if (DateTime.TryParseExact(s, new[] { "d.M.yyyy", "d.M.yy", "yyyy-M-d" }, German, DateTimeStyles.None, out date))
            {
                value = date.ToOADate();
                cell.Format = cell.Format ?? "TT.MM.JJJJ";
            }
            else if (double.TryParse(s, NumberStyles.Number, German, out number)) value = number;
            cell.Value = value;
        }
    }

    // Rows and Columns of a range, as far as the add-in asks: how many.
    public class Extent
    {
        internal Extent(int count) { Count = count; }
        public int Count { get; }
    }

    public class Interior
    {
        public object Color { get; set; }
    }

    public class Borders
    {
        public object LineStyle { get; set; }
        public object Color { get; set; }
    }

    public class Validation
    {
        internal string List;

        // Type 3 is xlValidateList; the formula names the list's cells.
        public void Add(int type, int alertStyle, int op, string formula) { List = formula; }
    }

    public class ListObjects
    {
        readonly Worksheet sheet;
        readonly List<ListObject> tables = new List<ListObject>();

        internal ListObjects(Worksheet sheet) { this.sheet = sheet; }

        // sourceType 1 is xlSrcRange, hasHeaders 1 is xlYes: the first row holds the headings.
        public ListObject Add(int sourceType, Range source, object linkSource, int hasHeaders)
        {
            var table = new ListObject(sheet, source);
            tables.Add(table);
            return table;
        }

        public ListObject this[string name] => tables.First(t => t.Name == name);

        // A value typed directly below a table makes its row part of the table.
        internal void Grow(int row, int col)
        {
            foreach (var t in tables)
                if (row == t.Bottom + 1 && col >= t.Left && col <= t.Right) t.Bottom++;
        }
    }

    public class ListObject
    {
        readonly Worksheet sheet;
        internal readonly int Top, Left, Right;
        internal int Bottom;

        internal ListObject(Worksheet sheet, Range source)
        {
            this.sheet = sheet;
            Top = source.Top; Left = source.Left; Right = source.Right; Bottom = source.Bottom;
        }

        public string Name { get; set; }
        public object TableStyle { get; set; }

        // The rows under the headings; null for a table with none.
        public Range DataBodyRange => Bottom > Top ? new Range(sheet, Top + 1, Left, Bottom, Right) : null;
    }
}
