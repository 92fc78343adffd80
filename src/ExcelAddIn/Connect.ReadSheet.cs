/*
 * Reads the used range of an Excel worksheet through late-bound COM calls and turns each non-blank
 * cell into an entry. Each entry holds an A1-style id, the sheet, row and column, a typed value,
 * the displayed text, and optional date and merge-area fields. The entries go into a document from
 * Handover.NewDocument, named for the workbook. IsBlank filters cells and ColumnName supplies the
 * column letters of each id.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Galnofen.Shared;

namespace Galnofen.ExcelAddIn {
    public partial class Connect: IDTExtensibility2, IRibbonExtensibility {
        private static Dictionary<string, object> ReadSheet(dynamic workbook, dynamic sheet) {
            List<object> cells = new List<object>();
            string sheetName = Convert.ToString(sheet.Name);
            dynamic usedRange = sheet.UsedRange;
            int firstRow = (int) usedRange.Row, firstCol = (int) usedRange.Column, rowCount = (int) usedRange.Rows.Count, colCount = (int) usedRange.Columns.Count;
            dynamic values = usedRange.Value2;
            object[,] grid = values as object[,];
            bool checkMerged = true;
            try {
                dynamic merged = usedRange.MergeCells;
                // MergeCells is false only when no cell in the range is merged; a non-bool result
                // or a failed read keeps the per-cell merge check on.
                checkMerged = !(merged is bool) || (bool) merged;
            } catch {}
            // Both loops stop once MaxItems entries are collected, so a large used range yields
            // only the first MaxItems non-blank cells in row order.
            for(int rowIndex = 0; rowIndex < rowCount && cells.Count < Handover.MaxItems; rowIndex++) {
                for(int colIndex = 0; colIndex < colCount && cells.Count < Handover.MaxItems; colIndex++) {
                    // Indexing adds the array's lower bounds, so the offsets work whether the
                    // array starts at 0 or 1.
                    object value = grid != null ? grid[grid.GetLowerBound(0) + rowIndex, grid.GetLowerBound(1) + colIndex] : values;
                    if (IsBlank(value)) continue;
                    int row = firstRow + rowIndex, col = firstCol + colIndex;
                    dynamic cell = sheet.Cells[row, col];
                    string text = "";
                    try {
                        text = Convert.ToString(cell.Text);
                    } catch {}
                    Dictionary<string, object> entry = new Dictionary<string, object>();
                    entry["id"] = sheetName + "!" + ColumnName(col) + row;
                    entry["sheet"] = sheetName;
                    entry["row"] = row;
                    entry["col"] = col;
                    if (value is double) {
                        double number = (double) value;
                        entry["value"] = number;
                        // Text that is empty or only '#' characters carries no digits, so the
                        // invariant form of the number is used instead.
                        if (text.Length == 0 || text.Trim(new char[]{'#'}).Length == 0) text = number.ToString(CultureInfo.InvariantCulture);
                        // A number becomes a date only if its displayed text matches DateText and
                        // it lies strictly between 20000 and 80000.
                        if (DateText.IsMatch(text) && number > 20000 && number < 80000)
                            entry["date"] = DateTime.FromOADate(number).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                    } else if (value is bool) {
                        entry["value"] = value;
                    } else if (value is string) {
                        entry["value"] = Handover.Clip((string) value);
                    }
                    // Values of other types store no value, and their text falls back to the
                    // value's invariant string.
                    if (text.Length == 0) text = Convert.ToString(value, CultureInfo.InvariantCulture);
                    entry["text"] = Handover.Clip(text);
                    if (checkMerged) {
                        try {
                            if (Convert.ToBoolean(cell.MergeCells)) entry["merged"] = Convert.ToString(cell.MergeArea.Address(false, false));
                        } catch {}
                    }
                    cells.Add(entry);
                }
            }
            Dictionary<string, object> document = Handover.NewDocument("excel", Convert.ToString(workbook.Name));
            document["cells"] = cells;
            return document;
        }

        // An empty cell or one holding only whitespace is not read.
        private static bool IsBlank(object value) {
            return value == null || value is string && ((string) value).Trim().Length == 0;
        }

        // 1 -> A, 26 -> Z, 27 -> AA: the letters of a 1-based column number.
        private static string ColumnName(int col) {
            string name = "";
            // For 28: (27 % 26) gives 'B', then col becomes 1, (0 % 26) gives 'A', then col
            // becomes 0, so the result is "AB".
            for(; col > 0; col = (col - 1) / 26) name = (char) ('A' + (col - 1) % 26) + name;
            return name;
        }
    }
}
