/*
 * Reads the first worksheet of a spreadsheet into either a dictionary or a list of row
 * dictionaries. ParseExcel walks the rows in order and fills a Context as it goes. The first
 * meaningful row's first cell holds a JSON header giving the format, the next row gives column
 * types, the next gives column names, and each later row becomes a dictionary from column name to
 * value. Blank rows, and rows whose first cell starts with "#", are skipped wherever they appear.
 * RestoreFrom returns the collected Value cast to the caller's type.
 */
using ExcelLibrary;
using System.Collections.Generic;
using System.IO;

public class Excel
{
    /// <summary>
    /// Parse state for one sheet. Format, Types and Names stay null until their header row is read,
    /// and that null check decides how ParseExcel treats each row.
    /// </summary>
    private class Context
    {
        public string Key;
        public string Format;
        public string Name;
        public int Length;
        public string[] Names;
        public string[] Types;
        public object Value;
    }

    /// <summary>
    /// T must match what the header's format builds: Dictionary&lt;object, object&gt; for "map" or
    /// List&lt;object&gt; for "array". For any other format, Value stays null.
    /// </summary>
    public static T RestoreFrom<T>(string path)
    {
        path = PathUtil.Normalize(path);
        var context = ParseExcel(path);
        return (T)context.Value;
    }

    private static Context ParseExcel(string path)
    {
        var context = new Context();

        context.Name = Path.GetFileNameWithoutExtension(path);

        var workbook = new Workbook();
        workbook.Open(path);

        var rows = new List<Sheet>(workbook.Sheets)[0].Rows;
        foreach (var row in new List<Row>(rows))
        {
            var cells = new List<Cell>(row.Cells);

            if (IsBlankLine(cells))
            {
                continue;
            }

            // cells[0] exists here because an empty row was already skipped as blank.
            if (cells[0].Value.StartsWith("#"))
            {
                continue;
            }

            if (context.Format == null)
            {
                ParseKeyAndFormat(context, cells[0]);
                continue;
            }

            if (context.Types == null)
            {
                ParseTypes(context, cells);
                continue;
            }

            if (context.Names == null)
            {
                ParseNames(context, cells);
                continue;
            }

            ParseObject(context, cells);
        }

        return context;
    }

    private static bool IsBlankLine(List<Cell> cells)
    {
        if (cells.Count == 0)
        {
            return true;
        }

        foreach (var e in cells)
        {
            if (e.Value.Trim() != "")
            {
                return false;
            }
        }

        return true;
    }

    private static void ParseKeyAndFormat(Context context, Cell cell)
    {
        // The cell holds a JSON object such as {"format":"map","key":"id"}; "key" is read only for
        // map and names the column whose value keys each row.
        var d = Json.RestoreFrom<Dictionary<string, object>>(cell.Value);

        context.Format = (string)d["format"];

        if (context.Format == "map")
        {
            context.Key = (string)d["key"];
        }

        if (context.Format == "map")
        {
            context.Value = new Dictionary<object, object>();
        }
        else if (context.Format == "array")
        {
            context.Value = new List<object>();
        }
        else
        {
            UnityEngine.Debug.LogFormat("Unkown format when parse excel file({0}), format={1}",
                    context.Name, context.Format);
        }
    }

    private static void ParseTypes(Context context, List<Cell> cells)
    {
        var n = cells.Count;

        // Length, the number of cells in the types row, sets how many columns each data row is
        // given.
        context.Length = n;
        context.Types = new string[n];

        for (var i = 0; i < cells.Count; ++i)
        {
            context.Types[i] = cells[i].Value;
        }
    }

    private static void ParseNames(Context context, List<Cell> cells)
    {
        context.Names = new string[cells.Count];
        for (var i = 0; i < cells.Count; ++i)
        {
            context.Names[i] = cells[i].Value;
        }
    }

    private static void ParseObject(Context context, List<Cell> cells)
    {
        var dict = new Dictionary<string, object>();

        // Every column starts as null, so a cell the row lacks still appears as a key with a null
        // value.
        for (var i = 0; i < context.Length; ++i)
        {
            var colName = context.Names[i];
            dict[colName] = null;
        }

        foreach (var cell in cells)
        {
            // Column.Index is treated as one-based; subtracting one gives the position in Names
            // and Types.
            var index = cell.Column.Index - 1;
            var colName = context.Names[index];
            var colType = context.Types[index];
            var val = ParseValue(context, colType, cell);
            dict[colName] = val;
        }

        if (context.Format == "map")
        {
            var map = ((Dictionary<object, object>)context.Value);
            // A row whose key value repeats an earlier one replaces it in the map.
            var keyval = dict[context.Key];
            map[keyval] = dict;
        }
        else if (context.Format == "array")
        {
            ((List<object>)context.Value).Add(dict);
        }
    }

    private static object ParseValue(Context context, string type, Cell cell)
    {
        if (cell == null)
        {
            return null;
        }

        long longValue;
        double realValue;
        var value = cell.Value;
        try
        {
            // The checks run in order: "3" becomes long 3, "3.5" fails the long parse and becomes
            // double 3.5, and "abc" stays a string; a leading brace or bracket is parsed as JSON.
            if (value.StartsWith("{"))
            {
                return Json.RestoreFrom<Dictionary<string, object>>(value);
            }
            else if (value.StartsWith("["))
            {
                return Json.RestoreFrom<object[]>(value);
            }
            else if (long.TryParse(value, out longValue))
            {
                return longValue;
            }
            else if (double.TryParse(value, out realValue))
            {
                return realValue;
            }
            else
            {
                return value;
            }
        }
        catch (System.Exception e)
        {
            // A JSON parse failure is logged, and the raw cell text is returned instead.
            UnityEngine.Debug.LogError(e.ToString());
        }
        return value;
    }
}
