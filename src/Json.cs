/*
 * Converts objects to indented JSON text and back through the JsonFx library, using the same pair
 * of static calls as LuaFile.
 */
using System.Text;

public class Json
{
    public static string SaveTo(object obj)
    {
        StringBuilder sb = new StringBuilder();
        JsonFx.Json.JsonWriterSettings settings = new JsonFx.Json.JsonWriterSettings();
        // A fixed "\n" line break keeps the output independent of the platform's default.
        settings.PrettyPrint = true;
        settings.Tab = "    ";
        settings.NewLine = "\n";
        JsonFx.Json.JsonWriter writer = new JsonFx.Json.JsonWriter(sb, settings);
        writer.Write(obj);
        return sb.ToString();
    }

    public static T RestoreFrom<T>(string content)
    {
        return JsonFx.Json.JsonReader.Deserialize<T>(content);
    }
}
