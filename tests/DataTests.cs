/*
 * Exercises the Json, LuaFile, LuaLexer, LuaTextReader and Excel readers and writers, through
 * round trips and hand-written input. The enum and the two record classes are targets that give
 * the serializers one field of each supported kind: Unity structs, a nested record, arrays, lists
 * and dictionaries. Each test writes or supplies text, reads it back into a typed or untyped
 * target, and compares the result field by field. Tests that expect logged errors run inside a
 * TestHost so those lines can be checked.
 */
using System.Collections.Generic;
using System.IO;
using ClosedXML.Excel;
using UnityEngine;
using Xunit;

public enum LuaFileFruit
{
    Apple,
    Pear,
}

public class LuaFileRecord
{
    public int id;
    public float speed;
    public string name;
    /// <summary>
    /// Never set, so the round trip shows that a null string field comes back null.
    /// </summary>
    public string missing;
    public char grade;
    public bool alive;
    public LuaFileFruit fruit;
    public int[] scores;
    public List<string> tags;
    public Dictionary<string, int> counts;
    /// <summary>
    /// Nesting the same type exercises recursion; the child's own child stays null.
    /// </summary>
    public LuaFileRecord child;
    public Vector2 v2;
    public Vector3 v3;
    public Vector4 v4;
    public Quaternion rotation;
    public Color color;
    public Color32 color32;
    public Rect rect;
    public Bounds bounds;
    public Plane plane;
    public Ray ray;
    public Ray2D ray2;
    public Matrix4x4 matrix;
}

public class JsonHero
{
    public string name;
    public int level;
    public int[] items;
    public LuaFileFruit kind;
}

public class DataTests
{
    [Fact]
    public void JsonSavesAndRestoresNestedData()
    {
        // The values cover string escaping, an int, a long past int range, a double, a bool, a
        // null, and a mixed list that holds a dictionary.
        var data = new Dictionary<string, object>
        {
            { "name", "a\"b" }, { "count", 3 }, { "big", 10000000000L }, { "rate", 1.5 }, { "on", true }, { "none", null },
            { "list", new object[] { 1, "x", new Dictionary<string, object> { { "k", 2 } } } },
        };
        var text = Json.SaveTo(data);
        // Output is pretty-printed with newlines and four-space indents, and the quote inside the
        // name is escaped.
        Assert.StartsWith("{\n    \"name\": \"a\\\"b\",\n", text);
        var back = Json.RestoreFrom<Dictionary<string, object>>(text);
        Assert.Equal("a\"b", back["name"]);
        // Whole numbers come back sized to fit: 3 as an int, and 10000000000 as a long because it
        // exceeds 2147483647. 1.5 comes back as a double.
        Assert.Equal(3, back["count"]);
        Assert.Equal(10000000000L, back["big"]);
        Assert.Equal(1.5, back["rate"]);
        Assert.Equal(true, back["on"]);
        Assert.Null(back["none"]);
        // Untyped arrays come back as object[] and untyped objects as Dictionary<string, object>.
        var list = (object[])back["list"];
        Assert.Equal(new object[] { 1, "x" }, new[] { list[0], list[1] });
        Assert.Equal(2, ((Dictionary<string, object>)list[2])["k"]);

        // Json can restore straight into a Dbase. Nested objects inside it stay plain
        // dictionaries, which a new Dbase then wraps.
        var manifest = Json.RestoreFrom<Dbase>(File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "StreamingAssets/assets_manifest.json")));
        var bundle = new Dbase((Dictionary<string, object>)manifest.Get<object[]>("bundles")[0]);
        Assert.Equal("lua", bundle.Get<string>("name"));
        Assert.Empty(bundle.Get<int[]>("deps"));
        Assert.Equal(0, manifest.Get<Dbase>("assets").Get<int>("Assets/Media/Lua/64bit/Bootstrap.lua.bytes"));
    }

    [Fact]
    public void JsonRestoresTypedTargets()
    {
        var text = Json.SaveTo(new JsonHero { name = "ann", level = 3, items = new[] { 4, 5 }, kind = LuaFileFruit.Pear });
        // Enums are written by name, not by number.
        Assert.Contains("\"Pear\"", text);
        var back = Json.RestoreFrom<JsonHero>(text);
        Assert.Equal(new object[] { "ann", 3, LuaFileFruit.Pear }, new object[] { back.name, back.level, back.kind });
        Assert.Equal(new[] { 4, 5 }, back.items);
        // Top-level arrays and dictionaries of a fixed value type are read too; the whole number 1
        // becomes 1.0 for a double target.
        Assert.Equal(new[] { 1, 2 }, Json.RestoreFrom<int[]>("[1, 2]"));
        Assert.Equal(1.0, Json.RestoreFrom<Dictionary<string, double>>("{\"a\": 1}")["a"]);
    }

    [Fact]
    public void LuaFileRoundTripsEveryKindOfValue()
    {
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        // German culture uses a comma as the decimal separator. The round trip therefore fails if
        // floats are written or parsed with the current culture.
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        try
        {
            RoundTrip();
        }
        finally
        {
            System.Globalization.CultureInfo.CurrentCulture = culture;
        }
        // An enum value with no name, here 5, still round-trips.
        Assert.Equal((LuaFileFruit)5, LuaFile.RestoreFrom<LuaFileFruit>(LuaFile.SaveTo((LuaFileFruit)5)));
        // An unknown key such as gone is skipped along with its table value, and reading goes on
        // to id.
        Assert.Equal(3, LuaFile.RestoreFrom<LuaFileRecord>("{ [\"gone\"] = { 1, }, [\"id\"] = 3, }").id);
    }

    static void RoundTrip()
    {
        var matrix = new Matrix4x4();
        // Distinct values in off-diagonal slots, one of them a negative fraction, let the
        // comparison catch swapped rows and columns.
        matrix.m00 = 1; matrix.m13 = -2.5f; matrix.m33 = 4;
        var record = new LuaFileRecord
        {
            id = -7, speed = 0.25f, name = "say \"hi\"\n\\path\t\u0001end", grade = '"', alive = true, fruit = LuaFileFruit.Pear,
            scores = new[] { 3, 1 }, tags = new List<string> { "x", "y" }, counts = new Dictionary<string, int> { { "gold", 12 } },
            child = new LuaFileRecord { id = 2, name = "kid" },
            v2 = new Vector2(1, 2), v3 = new Vector3(1, -2, 3), v4 = new Vector4(1, 2, 3, 4), rotation = new Quaternion(0, 0.6f, 0, 0.8f),
            color = new Color(0.5f, 0.25f, 1, 1), color32 = new Color32(1, 2, 3, 255), rect = new Rect(1, 2, 30, 40),
            bounds = new Bounds(new Vector3(1, 2, 3), new Vector3(4, 6, 8)), plane = new Plane(new Vector3(0, 1, 0), 5),
            ray = new Ray(new Vector3(1, 1, 1), new Vector3(0, 0, 1)), ray2 = new Ray2D(new Vector2(1, 1), new Vector2(1, 0)), matrix = matrix,
        };
        var text = LuaFile.SaveTo(record);
        var back = LuaFile.RestoreFrom<LuaFileRecord>(text);
        Assert.Equal(-7, back.id);
        Assert.Equal(0.25f, back.speed);
        Assert.Equal(record.name, back.name);
        Assert.Null(back.missing);
        Assert.Equal('"', back.grade);
        Assert.True(back.alive);
        Assert.Equal(LuaFileFruit.Pear, back.fruit);
        Assert.Equal(record.scores, back.scores);
        Assert.Equal(record.tags, back.tags);
        Assert.Equal(record.counts, back.counts);
        Assert.Equal("kid", back.child.name);
        Assert.Null(back.child.child);
        Assert.Equal(record.v2, back.v2);
        Assert.Equal(record.v3, back.v3);
        Assert.Equal(record.v4, back.v4);
        Assert.Equal(record.rotation, back.rotation);
        Assert.Equal(record.color, back.color);
        Assert.Equal(record.color32, back.color32);
        Assert.Equal(record.rect, back.rect);
        Assert.Equal(record.bounds, back.bounds);
        Assert.Equal(record.plane, back.plane);
        Assert.Equal(record.ray, back.ray);
        Assert.Equal(record.ray2, back.ray2);
        Assert.Equal(record.matrix, back.matrix);
    }

    [Fact]
    public void LuaLexerReadsEscapesCommentsAndLongStrings()
    {
        using (var host = new TestHost())
        {
            // The input mixes several cases. It has line comments, including --[ which does not
            // open a block, and strings in both quote styles with escapes. It also has a level-2
            // long bracket that contains ]] and quotes, and a block comment followed by --. Lua
            // decimal escapes take at most three digits, so \0661 reads as \066 followed by 1, and
            // the second string becomes AB1.
            var text = "-- a line comment\n--[ also a line comment\n{ 'it\\'s', \"\\65\\0661\\a\\'\", [==[long ]] \"text\"]==], --[[ block ]]-- 'x', }";
            var values = LuaFile.RestoreFrom<string[]>(text);
            Assert.Equal(new[] { "it's", "AB1\a'", "long ]] \"text\"", "x" }, values);
            Assert.Empty(host.Errors);
            // An unclosed string logs Unfinished string instead of throwing.
            LuaFile.RestoreFrom<string>("\"open");
            host.AssertLogged("Unfinished string");
        }
    }

    [Fact]
    public void LuaTextReaderReadsUntypedValuesAndCreatedObjects()
    {
        // Without a target type, the reader returns a bool as-is and a number as a double.
        var reader = new LuaTextReader("true -2.5");
        Assert.Equal(new object[] { true, -2.5 }, new[] { reader.Read(), reader.Read() });
        var lexer = new LuaLexer("a ~= b");
        // ~= lexes as a single TK_NE token, and the end of input gives TK_EOF.
        Assert.Equal(new[] { LuaToken.TK_NAME, LuaToken.TK_NE, LuaToken.TK_NAME, LuaToken.TK_EOF }, new[] { lexer.Next(), lexer.Next(), lexer.Next(), lexer.Next() });
        // An untyped table of positional entries becomes object[], with nil kept as null. A keyed
        // table becomes Dictionary<object, object>.
        var values = new LuaTextReader("{ true, -2.5, 'x', nil, { ['k'] = false } }").Read() as object[];
        Assert.Equal(new object[] { true, -2.5, "x", null }, new[] { values[0], values[1], values[2], values[3] });
        Assert.Equal(false, ((Dictionary<object, object>)values[4])["k"]);

        // create_object names the type to build, and an enum value can be written as Type.Member.
        var created = new LuaTextReader("create_object(\"LuaFileRecord\") { [\"id\"] = 5, [\"fruit\"] = LuaFileFruit.Apple, }").Read();
        Assert.Equal(5, Assert.IsType<LuaFileRecord>(created).id);
    }

    [Fact]
    public void LuaLexerReadsWholeNumbersPastIntAndHexAsLong()
    {
        using (var host = new TestHost())
        {
            // 5000000000 exceeds int range, so it survives only because it is read as a long.
            var text = LuaFile.SaveTo(new Dictionary<string, long> { { "big", 5000000000L } });
            Assert.Equal(5000000000L, LuaFile.RestoreFrom<Dictionary<string, long>>(text)["big"]);
            // 0x1E reads as 30 and 0x100000000 as 4294967296. The exponent form 1e3 still lands in
            // a long target as 1000, and the negative value past int range stays exact.
            Assert.Equal(new[] { 30L, 4294967296L, 1000L, -5000000000L }, LuaFile.RestoreFrom<long[]>("{ 0x1E, 0x100000000, 1e3, -5000000000, }"));
            Assert.Empty(host.Errors);
        }
    }

    [Fact]
    public void LuaTextReaderEndsOnCutOffTablesAndUnexpectedTokens()
    {
        using (var host = new TestHost())
        {
            // A table cut off at the end of input keeps the entries read so far.
            Assert.Equal(new[] { 1, 2 }, LuaFile.RestoreFrom<int[]>("{ 1, 2"));
            Assert.Equal(1, LuaFile.RestoreFrom<Dictionary<string, int>>("{ [\"a\"] = 1,")["a"]);
            // The nested child is cut off too. Both ids survive, and the missing closing brace is
            // logged.
            var record = LuaFile.RestoreFrom<LuaFileRecord>("{ [\"id\"] = 3, [\"child\"] = { [\"id\"] = 4,");
            Assert.Equal(new[] { 3, 4 }, new[] { record.id, record.child.id });
            host.AssertLogged("Expected token TK_BRACE_CLOSE, got TK_EOF");
            // Operators are not part of the format. 1 + 2 yields 1.0, then null for the stray
            // token, then 2.0, so reading resumes after a bad token; a semicolon separator is
            // handled the same way and is logged.
            Assert.Equal(new object[] { 1.0, null, 2.0 }, new LuaTextReader("{ 1 + 2, }").Read());
            Assert.Equal(new object[] { 1.0, null, 2.0 }, new LuaTextReader("{ 1; 2 }").Read());
            host.AssertLogged("Unexpected token(TK_SEMICOLON)");
        }
    }

    [Fact]
    public void ExcelReadsMapAndArraySheets()
    {
        using (var host = new TestHost())
        {
            // The same workbook path is written twice, with different format headers.
            var path = Path.Combine(host.Dir, "items.xlsx");
            Write(path, "{\"format\":\"map\",\"key\":\"id\"}");
            // A map sheet is keyed by its key column, and integer ids come back as the long keys 1
            // and 2.
            var map = Excel.RestoreFrom<Dictionary<object, object>>(path);
            Assert.Equal(2, map.Count);
            var sword = (Dictionary<string, object>)map[1L];
            Assert.Equal("sword", sword["name"]);
            // json cells are parsed, so {"atk":5} becomes a dictionary and [1,2] an object[]. An
            // empty float cell gives null.
            Assert.Equal(5, ((Dictionary<string, object>)sword["data"])["atk"]);
            Assert.Equal(1.5, sword["rate"]);
            var shield = (Dictionary<string, object>)map[2L];
            Assert.Equal(new object[] { 1, 2 }, shield["data"]);
            Assert.Null(shield["rate"]);

            Write(path, "{\"format\":\"array\"}");
            // The array format lists the records in sheet order.
            var list = Excel.RestoreFrom<List<object>>(path);
            Assert.Equal(2, list.Count);
            Assert.Equal("shield", ((Dictionary<string, object>)list[1])["name"]);
        }
    }

    /// <summary>
    /// Row 1 holds the format JSON in A1, row 2 the column types and row 3 the column names. Row 4
    /// is empty and row 5 starts with #. Rows 6 and 7 hold the two items, and the counts of 2 show
    /// that rows 4 and 5 give no records.
    /// </summary>
    static void Write(string path, string format)
    {
        using (var workbook = new XLWorkbook())
        {
            var sheet = workbook.AddWorksheet("items");
            sheet.Cell(1, 1).Value = format;
            string[] types = { "int", "string", "json", "float" };
            string[] names = { "id", "name", "data", "rate" };
            for (int i = 0; i < 4; i++)
            {
                sheet.Cell(2, i + 1).Value = types[i];
                sheet.Cell(3, i + 1).Value = names[i];
            }
            sheet.Cell(5, 1).Value = "# retired items";
            sheet.Cell(6, 1).Value = 1;
            sheet.Cell(6, 2).Value = "sword";
            sheet.Cell(6, 3).Value = "{\"atk\":5}";
            sheet.Cell(6, 4).Value = 1.5;
            sheet.Cell(7, 1).Value = 2;
            sheet.Cell(7, 2).Value = "shield";
            // The shield row leaves its rate cell empty.
            sheet.Cell(7, 3).Value = "[1,2]";
            workbook.SaveAs(path);
        }
    }
}
